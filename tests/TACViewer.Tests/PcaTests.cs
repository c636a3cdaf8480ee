using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using TACLibrary;
using TACPCALibrary;
using Xunit;

namespace TACViewer.Tests
{
	public class PcaTests
	{
		/// <summary>
		/// Four samples, three genes. Centred, G1 is (-3, -1, 1, 3) and G2 is (1, -1, -1, 1): orthogonal,
		/// with variances 20 and 4, so they are PC1 and PC2. G3 has a missing signal and must be left out.
		/// </summary>
		private static string WriteResult()
		{
			var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".tacx");
			using (var zip = new ZipArchive(File.Create(path), ZipArchiveMode.Create))
			{
				Write(zip, "sample_table.txt", "ID\tGroup\n\t\nID\tGroup\nName\tFactorText\nString\tCharacter\nS1\tA\nS2\tA\nS3\tB\nS4\tB\n");
				Write(zip, "tc_table.txt", "ID\n\nID\nName\nString\nG1\nG2\nG3\n");
				Write(zip, "signals_gene.txt", "ID\tS1\tS2\tS3\tS4\nG1\t2\t4\t6\t8\nG2\t11\t9\t9\t11\nG3\t100\t\t-100\t50\n");
			}
			return path;
		}

		private static void Write(ZipArchive zip, string name, string content)
		{
			using (var writer = new StreamWriter(zip.CreateEntry(name).Open()))
			{
				writer.Write(content);
			}
		}

		/// <summary>
		/// The rows are given shuffled: each keeps its place in the result and its factors.
		/// </summary>
		[Fact]
		public void Compute_ShuffledRows_GiveKnownComponentsSharesAndFactors()
		{
			using (var result = new TACResult(WriteResult()))
			{
				int[] order = { 3, 1, 0, 2 };
				var rows = order.Select(i => new PCADataRow_TACResult("S" + (i + 1), i, result, loadFactors: true)).ToArray();
				var pca = PCAData.Compute(rows);

				double[] pc1 = { -3, -1, 1, 3 }, pc2 = { 1, -1, -1, 1 };
				// A component's sign is arbitrary; take it from the first row (sample S4).
				double sign1 = Math.Sign(pca.Values[0, 0]), sign2 = Math.Sign(pca.Values[0, 1]);
				for (int i = 0; i < order.Length; i++)
				{
					Assert.Equal(pc1[order[i]], sign1 * pca.Values[i, 0], 4);
					Assert.Equal(pc2[order[i]], sign2 * pca.Values[i, 1], 4);
					Assert.Equal(0, pca.Values[i, 2], 4);
				}
				Assert.Equal(new[] { "PC1 (83.3%)", "PC2 (16.7%)", "PC3 (0.0%)" }, new[] { pca.XLabel, pca.YLabel, pca.ZLabel });
				Assert.Equal(new[] { "B", "A", "A", "B" }, rows.Select(r => r.Factors["Group"]));
			}
		}
	}
}
