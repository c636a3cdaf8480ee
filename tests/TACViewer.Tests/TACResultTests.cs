/*
 * Opens the example .tacx result kept in the repository and checks what TACResult reads from it:
 * analysis type, factors, contrasts, table rows and columns, sub-row indices and sample signals.
 * The test that saves works on a temporary copy, opens that copy again to confirm that settings,
 * gene lists and an added column persisted, and deletes it in a finally block. Other tests check
 * which lookups of missing items return false or null and which throw, and that a gene list text
 * file reads back what was written into it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using TACLibrary;
using TACLibrary.GeneList;
using TACLibrary.Table;
using Xunit;

namespace TACViewer.Tests
{
	public class TACResultTests
	{
		/// <summary>
		/// Resolved once for all tests from the compile-time path of this source file.
		/// </summary>
		private static readonly string ExamplePath = GetExamplePath();

		/// <summary>examples/Example.tacx at the repository root, found from this source file's path.</summary>
		private static string GetExamplePath([CallerFilePath] string sourceFile = null)
		{
			// The source file's folder is two levels below the repository root, so two ".." steps
			// reach the root.
			return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(sourceFile), "..", "..", "examples", "Example.tacx"));
		}

		private static string TempCopy()
		{
			// Save writes into the opened file, so the saving test works on a uniquely named copy
			// and leaves the example untouched.
			var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".tacx");
			File.Copy(ExamplePath, path);
			return path;
		}

		[Fact]
		public void OpenExample_ReadsTablesContrastsAndSamples()
		{
			using (var result = new TACResult(ExamplePath))
			{
				Assert.Equal(AnalysisType.Expression, result.AnalysisType);
				Assert.Equal(new[] { "Condition" }, result.FactorColumnKeys);
				Assert.Equal(3, result.ContrastMatrix.Contrasts.Count);
				Assert.True(result.HasPValue);

				var tc = result.TableManager.GetTableAccessor(TACResult.TABLENAME_MAIN);
				Assert.Equal(20, tc.RowCount);
				// The row index is looked up by probe set ID through the table's mappings and then
				// reused for every column read.
				int row = tc.GetMappings()["TC01000003.hg.1"];
				Assert.Equal("GAPDH", tc.GetColumn<string>(new ColumnIdentifier(ColumnNames.GeneSymbol)).GetValue(row));
				Assert.Equal(6534512L, tc.GetColumn<long>(new ColumnIdentifier("Start")).GetValue(row));

				// A reversed comparison flips the fold-change sign and swaps the group columns.
				var fc = tc.GetColumn<float>(new ColumnIdentifier("fold_change", 0));
				var fcInverse = tc.GetColumn<float>(new ColumnIdentifier("fold_change", 0), true);
				Assert.Equal(-fc.GetValue(row), fcInverse.GetValue(row));
				Assert.Equal(tc.GetColumn<float>(new ColumnIdentifier("group2_avg", 0)).GetValue(row),
					tc.GetColumn<float>(new ColumnIdentifier("group1_avg", 0), true).GetValue(row));

				var pj = result.TableManager.GetTableAccessor("pj_table");
				// Parent row 1 owns pj rows 8 to 12. Row 5 owns none and gets an empty collection,
				// not null.
				Assert.Equal(new[] { 8, 9, 10, 11, 12 }, pj.GetSubRowIndices(1));
				Assert.Empty(pj.GetSubRowIndices(5));

				Assert.Equal(6, result.SampleReader.SampleCount);
				// Reading row 12 yields one signal per sample, matching the SampleCount of 6.
				Assert.Equal(6, result.SampleReader.GetProbesetRow(true, true, 12).Samples.Length);
			}
		}

		[Fact]
		public void Save_KeepsSettingsGeneListsAndAddedColumnsOnReopen()
		{
			var path = TempCopy();
			try
			{
				using (var result = new TACResult(path))
				{
					// A copy that has never been saved opens as first-time. Save clears that flag,
					// and the reopened file keeps it cleared.
					Assert.True(result.FirstTimeOpen);
					result.Settings.Set("SelectedResultViewIndex", 2);
					// Keys and sub-configs have separate name spaces.
					result.Settings.Set("InteractionSubConfig", true);
					result.Settings.GetSubConfig("InteractionSubConfig").Set("Interaction_RelativePath", "a/b.tacx");
					// Row 4 is given twice, and the reopened list holds rows 1 and 4, once each
					// and in ascending order.
					result.GeneListManager.AddGeneList("Mine", new[] { 4, 1, 4 });
					// Removing the example's saved list leaves "Mine" as the only saved gene list
					// after reopening.
					result.GeneListManager.DeleteGeneList("Up in TreatA");
					var tc = result.TableManager.GetTableAccessor("tc_table");
					// Only row 3 receives a value, so after reopening, row 2 of the added column
					// reports no value.
					tc.AddColumn<string>(new ColumnInfo(new ColumnIdentifier("Comments"), "Comments", TableColumnType.Annotation, TableValueType.Text, true)).SetValue(3, "note");
					result.Save();
					Assert.False(result.FirstTimeOpen);
				}
				using (var result = new TACResult(path))
				{
					Assert.False(result.FirstTimeOpen);
					// The default of -1 would come back if the saved value had been lost.
					Assert.Equal(2, result.Settings.Get("SelectedResultViewIndex", -1));
					Assert.True(result.Settings.Get<bool>("InteractionSubConfig"));
					Assert.Equal("a/b.tacx", result.Settings.GetSubConfig("InteractionSubConfig").Get<string>("Interaction_RelativePath"));
					var geneList = Assert.Single(result.GeneListManager.SavedGeneLists);
					Assert.Equal("Mine", geneList.Info.Name);
					Assert.Equal(new[] { 1, 4 }, geneList.GetRows());
					var comments = result.TableManager.GetTableAccessor("tc_table").GetColumn<string>(new ColumnIdentifier("Comments"));
					Assert.Equal("note", comments.GetValue(3));
					Assert.False(comments.TryGetValue(2, out _));
				}
			}
			finally
			{
				File.Delete(path);
			}
		}

		[Fact]
		public void MissingTablePartOrColumn_IsReportedAsCallersExpect()
		{
			using (var result = new TACResult(ExamplePath))
			{
				// For a missing part, PartExists returns false while asking for its stream throws
				// FileNotFoundException.
				Assert.False(result.PartExists("ega_parameters.txt"));
				Assert.Throws<FileNotFoundException>(() => result.GetStreamByName("ega_parameters.txt"));
				Assert.Null(result.TableManager.GetTableAccessor("no_table"));
				var tc = result.TableManager.GetTableAccessor("tc_table");
				// Contrast index 7 is not present, so every lookup of this column misses: the
				// query methods return false or null, and only GetColumn throws
				// KeyNotFoundException.
				var missing = new ColumnIdentifier("fold_change", 7);
				Assert.False(tc.HasColumn(missing));
				Assert.Null(tc.TryGetColumn<float>(missing));
				Assert.Null(tc.GetColumnInfo(missing, false));
				Assert.Throws<KeyNotFoundException>(() => tc.GetColumn<float>(missing));
			}
		}

		[Fact]
		public void GeneListFile_WrittenAndReadBack()
		{
			var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + Utils.EXT_TACGENELIST_TXT);
			try
			{
				var info = new TACGeneListInfo { Name = "up", Count = 2, ArrayType = "ExampleArray-1_0" };
				using (var stream = File.Create(path))
				{
					// The second symbol is empty, and it must read back as an empty string.
					new TACGeneListFile(info, new[] { "TC1", "TC2" }, new[] { "A", "" }).WriteTo(stream);
				}
				var file = new TACGeneListFile(path);
				Assert.Equal("up", file.Info.Name);
				Assert.Equal("ExampleArray-1_0", file.Info.ArrayType);
				Assert.Equal(new[] { "TC1", "TC2" }, file.IDs);
				Assert.Equal(new[] { "A", "" }, file.Symbols);
			}
			finally
			{
				File.Delete(path);
			}
		}
	}
}
