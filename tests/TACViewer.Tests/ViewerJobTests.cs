/*
 * Tests viewer library jobs that run without any window: reading cytobands from the example
 * library CSV, combining per-group expressed columns, fetching DNA through a WebClient subclass,
 * and round-tripping custom graph settings. The WebClient subclass returns a fixed DAS document
 * through a chain of client, request and response, and records the address it was asked for, so no
 * network is used. A small in-memory column answers TryGetValue from nullable booleans, treating
 * null as a missing value.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using TACLibrary;
using TACLibrary.Table;
using TACViewerLibrary;
using TACViewerLibrary.Graph.ChrSummary;
using TACViewerLibrary.Sample;
using Xunit;

namespace TACViewer.Tests
{
	/// <summary>
	/// Jobs of the viewer library (src/) whose paths touch no WPF type.
	/// </summary>
	public class ViewerJobTests
	{
		private static string Examples([CallerFilePath] string sourceFile = null)
		{
			// Two ".." steps from this file's folder reach the repository root, and then its
			// examples folder.
			return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(sourceFile), "..", "..", "examples"));
		}

		[Fact]
		public void CytobandsAreReadFromTheLibraryCsv()
		{
			var bands = Cytoband.Read(Path.Combine(Examples(), "library", "example.cytobands.csv"));
			var first = bands.First();
			Assert.Equal(0, first.Start);
			Assert.Equal(120400000, first.Stop);
			Assert.Equal(GieStain.gneg, first.Stain);
			// The first chromosome in the file has exactly two acen bands.
			Assert.Equal(2, bands.Count(b => b.Chromosome == bands[0].Chromosome && b.Stain == GieStain.acen));
		}

		/// <summary>
		/// "Expressed in Both" needs every group expressed, "in At least One" any; a missing source
		/// value makes the computed value missing.
		/// </summary>
		[Theory]
		[InlineData(true, true, false, false)]
		[InlineData(false, true, true, false)]
		public void ExpressedColumnsCombineTheGroupColumns(bool allMustBeExpressed, bool row0, bool row1, bool row2)
		{
			// The column type is loaded by its full name from the library assembly and built with
			// Activator, with the arguments in constructor order.
			var type = typeof(TACViewerLibrary.TC.GeneResultTabManager).Assembly.GetType("TACViewerLibrary.TC.DynamicIsExpressedColumn");
			var info = new ColumnInfo(new ColumnIdentifier("ExpressedInBoth", 0), "Expressed", TableColumnType.Analysis, TableValueType.Boolean, true);
			// Row 0 is true in both groups. Row 1 is true and false, so "Both" is false and "At
			// least One" is true. Row 2 is false in both. Row 3 is missing in group 1, so the
			// result is missing.
			var group1 = new Column(new bool?[] { true, true, false, null });
			var group2 = new Column(new bool?[] { true, false, false, true });
			var column = (ITableColumn<bool>)Activator.CreateInstance(type, info, allMustBeExpressed, new ITableColumn<bool>[] { group1, group2 });

			Assert.Equal(new[] { row0, row1, row2 }, Enumerable.Range(0, 3).Select(i => column.GetValue(i)).ToArray());
			Assert.False(column.TryGetValue(3, out _));
		}

		/// <summary>
		/// Copy DNA asks the DAS server for the region without "chr" and gives the reverse complement
		/// for the minus strand.
		/// </summary>
		[Fact]
		public void DnaOfAMinusStrandRegionIsTheReverseComplement()
		{
			var client = new DasClient("<DASDNA><SEQUENCE id=\"7\" start=\"100\" stop=\"105\"><DNA length=\"6\">\naacgtn\n</DNA></SEQUENCE></DASDNA>");
			Assert.True(ExternalLinkHelper.GetSequence("chr7", "hg19", Strand.Minus, 100, 105, client, out string sequence, out string error), error);
			// The server text aacgtn is uppercased to AACGTN and, for the minus strand, reversed
			// and complemented to NACGTT, with N staying N.
			Assert.Equal("NACGTT", sequence);
			Assert.Equal("http://genome.ucsc.edu/cgi-bin/das/hg19/dna?segment=chr7:100,105", client.Url.ToString());

			// A chromosome given as 7 without its prefix also succeeds, and the plus strand
			// returns the sequence uppercased but otherwise unchanged.
			Assert.True(ExternalLinkHelper.GetSequence("7", "hg19", Strand.Plus, 100, 105, client, out sequence, out error));
			Assert.Equal("AACGTN", sequence);
			// A blank chromosome name makes GetSequence return false.
			Assert.False(ExternalLinkHelper.GetSequence(" ", "hg19", Strand.Plus, 100, 105, client, out sequence, out error));
		}

		[Fact]
		public void CustomGraphsSurviveTheirSettingString()
		{
			var graphs = new List<CustomGraphInfo> { new CustomGraphInfo { Title = "QC", Columns = new[] { "a", "b" }, Type = TACViewerLibrary.Graph.GraphType.BarPlot } };
			var read = CustomGraphInfo.Deserialize(CustomGraphInfo.Serialize(graphs)).Single();
			Assert.Equal("QC", read.Title);
			Assert.Equal(new[] { "a", "b" }, read.Columns);
			Assert.Equal(TACViewerLibrary.Graph.GraphType.BarPlot, read.Type);
			// Text that is not valid base64 deserializes to null rather than throwing.
			Assert.Null(CustomGraphInfo.Deserialize("not base64"));
		}

		/// <summary>
		/// Serves one document and remembers the address asked for.
		/// </summary>
		private class DasClient : WebClient
		{
			private readonly string _document;
			public Uri Url { get; private set; }
			public DasClient(string document) { _document = document; }

			protected override WebRequest GetWebRequest(Uri address)
			{
				// The address is recorded before answering, so the test can check the URL that
				// GetSequence built.
				Url = address;
				return new DocumentRequest(_document);
			}
		}

		private class DocumentRequest : WebRequest
		{
			private readonly string _document;
			public DocumentRequest(string document) { _document = document; }
			public override WebResponse GetResponse() { return new DocumentResponse(_document); }
		}

		private class DocumentResponse : WebResponse
		{
			private readonly string _document;
			public DocumentResponse(string document) { _document = document; }
			/// <summary>
			/// A new stream is created on each call, so the document can be read more than once.
			/// </summary>
			public override Stream GetResponseStream() { return new MemoryStream(Encoding.UTF8.GetBytes(_document)); }
		}

		private class Column : ITableColumn<bool>
		{
			private readonly bool?[] _values;
			public Column(bool?[] values) { _values = values; }
			public string ColumnName { get { return null; } }
			public void Save() { }
			public void RemoveValue(int rowIndex) { }
			public void SetValue(int rowIndex, bool value) { }
			public void SetValues(bool[] values) { }
			public bool TryGetValue(int rowIndex, out bool value)
			{
				// A null entry reads as false but reports no value, and the combined column turns
				// that into a missing result.
				value = _values[rowIndex] ?? false;
				return _values[rowIndex].HasValue;
			}
		}
	}
}
