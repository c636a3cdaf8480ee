using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using TACLibrary;
using TACResources.Table;
using TACViewerLibrary.Graph.ClusteringPlot;
using Xunit;

namespace TACViewer.Tests
{
	public class ClusteringTests
	{
		/// <summary>
		/// Samples A, C, B, D (table rows 0 to 3): A-B and C-D are close pairs, so A and B, then C and D
		/// merge, and the tree shows A, B, C, D. Average linkage puts the root at the mean of the four
		/// cross distances (5, 6, 5.5, 6.5), where single linkage would take their minimum.
		/// </summary>
		[Fact]
		public void DistanceMatrix_ClustersPairsAndOrdersLeaves()
		{
			float[,] distances =
			{
				{ 0, 5, 1, 6 },
				{ 5, 0, 5.5f, 2 },
				{ 1, 5.5f, 0, 6.5f },
				{ 6, 2, 6.5f, 0 },
			};
			var rows = new[] { new RowVM("A", 0), new RowVM("C", 1), new RowVM("B", 2), new RowVM("D", 3) };

			var data = new HierarchicalClusteringData(distances, rows, rows);

			Assert.Equal(new[] { 0, 2, 1, 3 }, data.ColLeaves);
			Assert.Equal(new[] { "A", "B", "C", "D" }, Enumerable.Range(0, 4).Select(i => data.GetRow(i).ID));
			Assert.Equal(new[] { 1, 2, 5.75 }, data.RowLinkageInfos.Select(l => l.X));
			Assert.Equal(1, data.GetValue(0, 1));
			Assert.Equal(0, data.Min);
			Assert.Equal(6.5f, data.Max);
		}

		/// <summary>
		/// Genes G1 (0, 5, 0), G2 (10, 10, 10), G3 (1, 1, 1) over samples S1, S2, S3: G1 and G3 merge
		/// before G2 joins them, and S1 and S3 (equal) before S2, so both trees show the lone one first.
		/// </summary>
		[Fact]
		public void Signals_ClusterGenesAndSamples()
		{
			var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".tacx");
			using (var zip = new ZipArchive(File.Create(path), ZipArchiveMode.Create))
			using (var writer = new StreamWriter(zip.CreateEntry("signals_gene.txt").Open()))
			{
				writer.Write("ID\tS1\tS2\tS3\nG1\t0\t5\t0\nG2\t10\t10\t10\nG3\t1\t1\t1\n");
			}
			var genes = new[] { new RowVM("G1", 0), new RowVM("G2", 1), new RowVM("G3", 2) };
			var samples = new[] { new RowVM("S1", 0), new RowVM("S2", 1), new RowVM("S3", 2) };

			using (var result = new TACResult(path))
			{
				var data = new HierarchicalClusteringData(result.SampleReader, samples, genes);

				Assert.Equal(new[] { 1, 0, 2 }, data.RowLeaves);
				Assert.Equal(new[] { 1, 0, 2 }, data.ColLeaves);
				Assert.Equal("S2", data.GetCol(0).ID);
				Assert.Equal(10, data.GetValue(0, 0));
				Assert.Equal(5, data.GetValue(1, 0));
			}
		}
	}
}
