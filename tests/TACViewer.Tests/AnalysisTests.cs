/*
 * Checks that the TACLibrary readers give the expected values for the repository's examples: the
 * contrast matrix, sample threshold columns and missing event columns of Example.tacx, and the
 * splicing structures of the example map file. Each test finds the examples folder from this
 * source file's path. The tests that read Example.tacx each open their own TACResult in a using
 * block, so it is disposed even when an assertion fails.
 */
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using TACLibrary;
using TACLibrary.Analysis;
using TACLibrary.Table;
using TACLibrary.Threshold;
using Xunit;

namespace TACViewer.Tests
{
	public class AnalysisTests
	{
		/// <summary>The repository's examples folder, found from this source file (the build output may be elsewhere).</summary>
		private static string FindExamples([CallerFilePath] string sourceFile = null)
		{
			// CallerFilePath is filled in at compile time with this file's path. From its folder,
			// two ".." steps lead to the folder that holds examples.
			return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(sourceFile), "..", "..", "examples"));
		}

		[Fact]
		public void ContrastMatrixIsReadFromTheExample()
		{
			using (var result = new TACResult(Path.Combine(FindExamples(), "Example.tacx")))
			{
				var contrasts = result.ContrastMatrix.Contrasts;
				// Single throws when no contrast or more than one has this index, so the lookup
				// also checks that index 1 is unique.
				var pairwise = contrasts.Single(c => c.ContrastIndex == 1);
				Assert.Equal(ContrastType.Pairwise, pairwise.ContrastType);
				Assert.Equal(new[] { "TreatB", "Control" }, pairwise.GroupNames);
				Assert.Equal(new[] { 4, 5 }, pairwise.GetSubGroupIndices(0));
				Assert.Equal(2, pairwise.GetGroup2SampleCount());
				var all = contrasts.Single(c => c.ContrastType == ContrastType.AllConditions);
				Assert.Equal("Control", all.BaseLine);
				Assert.Equal(3, all.SubGroupCount);
			}
		}

		[Fact]
		public void ThresholdColumnsPassOrFailEachSample()
		{
			using (var result = new TACResult(Path.Combine(FindExamples(), "Example.tacx")))
			{
				var sampleTable = result.TableManager.GetTableAccessor("sample_table");
				var thresholds = new SampleThresholdTable(result.ConfigVersion, sampleTable);

				// Each threshold column answers per sample row; the example's sample table is read
				// at rows 0 to 5.
				var signal = thresholds.Thresholds.Single(t => t.Name == "Signal Threshold").GetColumn(sampleTable);
				Assert.Equal(new[] { true, true, false, true, true, true }, Enumerable.Range(0, 6).Select(i => signal.GetValue(i)).ToArray());

				// The AUC threshold sits inside a category, which fails a sample when one of its parts fails.
				Assert.Same(result.ConfigVersion.GetPosNegAUCThreshold(), thresholds.Mappings["pos_vs_neg_auc"]);
				var category = thresholds.Thresholds.Single(t => t.ThresholdType == TACThresholdType.Category).GetColumn(sampleTable);
				Assert.Equal(new[] { true, true, true, false, true, true }, Enumerable.Range(0, 6).Select(i => category.GetValue(i)).ToArray());
			}
		}

		[Fact]
		public void SplicingStructureIsReadFromTheMapFile()
		{
			var reader = new SplicingStructureReader(Path.Combine(FindExamples(), "library", "example.map.txt"));
			// This id goes through Utils.GetTrimmedID before the lookup, unlike the later
			// plus-strand lookup, which passes the bare id.
			var minus = reader.GetStructure(Utils.GetTrimmedID("TC01000002.hg.1"));
			Assert.Equal(new GenomicPosition(50000, 53000), minus.PC.Position);
			Assert.Equal(Strand.Minus, minus.PC.Strand);
			Assert.Equal(new[] { "PSR01000006", "PSR01000007", "PSR01000008" }, minus.PC.Psrs.Select(p => p.ID));

			var plus = reader.GetStructure("TC01000001");
			var junction = plus.PC.Junctions.Single(j => j.ID == "JUC01000003");
			Assert.Equal("PSR01000002", junction.PSR_5.ID);
			Assert.Equal("PSR01000005", junction.PSR_3.ID);
			var transcript = plus.TC.Transcripts.First();
			Assert.Equal(3, transcript.Exons.Count);
			Assert.Equal(new[] { TranscriptSource.Ensembl, TranscriptSource.RefSeq }, transcript.PublicIDs.Select(p => p.Source).ToArray());

			// An id with no structure gives null here rather than an exception.
			Assert.Null(reader.GetStructure("TC01000003"));
		}

		[Fact]
		public void EventColumnsOfAResultWithoutEventsAreMissingForAReversedComparisonToo()
		{
			using (var result = new TACResult(Path.Combine(FindExamples(), "Example.tacx")))
			{
				string name, score, id;
				result.AlgorithmSetting.GetEventAlgorithmColumnKeys(out name, out score, out id);
				Assert.Null(name);
				var pj = result.TableManager.GetTableAccessor("pj_table");
				// The key is built from the null column name read above. With the trailing true
				// flag set, TryGetColumn must still return null and not throw.
				Assert.Null(pj.TryGetColumn<string>(new ColumnIdentifier(name, 0), true));
				Assert.Null(pj.TryGetColumn<float>(new ColumnIdentifier(score, 0), true));
			}
		}
	}
}
