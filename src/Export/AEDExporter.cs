/*
 * Writes the rows of a table's current collection as a tab-separated AED file: one typed header
 * line, a few metadata lines, then one line per row with its position, ID, fold-change category
 * and shading colour. Columns are found by ColumnKey, with p-value and fold change taken for the
 * table's current contrast. A first pass over the rows fixes a symmetric log fold-change range,
 * and a second pass uses it to scale each row's colour. Any exception inside the try is shown to
 * the user and the partly written file is deleted. On success the path is passed to
 * Utils.OpenFilesOrFoldersInExplorer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TACLibrary;
using TACResources;
using TACResources.Table;

namespace TACViewerLibrary.Export
{
	public static class AEDExporter
	{
		public static void Export(TACResult tacResult, TableVM table)
		{
			string filePath;
			// If the save dialog is cancelled, no file is created and nothing is written.
			if (!DialogService.Instance.ShowSaveFileDialogWithFilter("Export AED",
				"Zensaro Extensible Data(*.aed)|*.aed", out filePath))
				return;

			try
			{
				using (StreamWriter toFile = new StreamWriter(filePath))
				{
					// Chromosome, start and stop are required, and their lookup happens only after
					// the StreamWriter has already created the file.
					ColumnVM chrCol = table.AllColumns.FirstOrDefault(
									c => c.ColumnID.ColumnKey == "Chromosome");
					ColumnVM startCol = table.AllColumns.FirstOrDefault(
									   c => c.ColumnID.ColumnKey == "Start");
					ColumnVM stopCol = table.AllColumns.FirstOrDefault(
									   c => c.ColumnID.ColumnKey == "Stop");

					// This throw is caught below, so the empty file just created is deleted again.
					if (chrCol == null || startCol == null || stopCol == null)
						throw new Exception("Cannot export AED because genomic position information is not available.");

					var chrValRetriever = chrCol.GetStringValueRetriever(false);
					var startValRetriever = startCol.GetLongValueRetriever();
					var stopValRetriever = stopCol.GetLongValueRetriever();
					// Gene symbol is optional: a null retriever drops both its header column and
					// its row cell.
					var geneSymbolCol = table.AllColumns.FirstOrDefault(
										c => c.ColumnID.ColumnKey == "GeneSymbol");
					var geneSymbolRetriever = geneSymbolCol != null ?
							geneSymbolCol.GetStringValueRetriever(false) : null;

					// Only the column whose ContrastIndex equals the table's CurrentContrastIndex
					// is used, so values always belong to the selected contrast.
					var pvalCol = table.AllColumns.FirstOrDefault(c =>
						c.ColumnID.ColumnKey == "contrast_pval" &&
						c.ColumnID.ContrastIndex == table.CurrentContrastIndex);
					var pvalValRetriever = pvalCol?.GetFloatValueRetriever();
					var foldChangeCol = table.AllColumns.FirstOrDefault(c =>
						c.ColumnID.ColumnKey == "fold_change" &&
						c.ColumnID.ContrastIndex == table.CurrentContrastIndex);
					if (foldChangeCol == null)
						throw new Exception("Cannot export AED because no fold change information is available.");
					var foldChangeValRetriever = foldChangeCol.GetFloatValueRetriever();

					//========= write column headers =========
					List<string> columns = new List<string>();
					columns.Add("bio:sequence(aed:String)");
					columns.Add("bio:start(aed:Integer)");
					columns.Add("bio:end(aed:Integer)");
					columns.Add("aed:name(aed:String)");
					columns.Add("aed:value(aed:String)");
					columns.Add("aed:category(aed:String)");
					columns.Add("bio:state(aed:Rational)");
					columns.Add("bio:markerCount(aed:Integer)");
					columns.Add("style:color(aed:Color)");
					columns.Add("bio:confidence(aed:Rational)");
					columns.Add("bio:meanMarkerDistance(aed:Integer)");
					columns.Add("bio:confidenceMarkerCount(aed:Integer)");
					//custom columns
					columns.Add("tac:foldChange(aed:Rational)");
					// Optional header columns are appended in the same order as the optional row
					// cells at the end of each line, so the two stay aligned.
					if (pvalValRetriever != null)
						columns.Add("tac:pValue(aed:Rational)");
					if (geneSymbolRetriever != null)
						columns.Add("tac:geneSymbol(aed:String)");

					toFile.WriteLine(string.Join("\t", columns));

					// Each metadata line leaves three fields empty, then puts the property name in
					// the fourth field and its value in the fifth, padded with trailing tabs.
					toFile.WriteLine("\t\t\tnamespace:ixmelor(aed:URI)\thttp://zensaro.com/ontology/\t\t\t\t\t\t\t");
					toFile.WriteLine(string.Format(
						"\t\t\tnamespace:tac(aed:URI)\t{0}\t\t\t\t\t\t\t", "http://zensaro.com/ontology/products/tac/"));
					if (!string.IsNullOrEmpty(tacResult.GenomeVersion))
					{
						toFile.WriteLine(string.Format(
							"\t\t\tixmelor:ucscGenomeVersion(aed:String)\t{0}\t\t\t\t\t\t\t",
							tacResult.GenomeVersion));
					}
					toFile.WriteLine(string.Format(
						"\t\t\taed:application(aed:String)\t{0}\t\t\t\t\t\t\t",
						"TAC " + Utils.GetApplicationVersion()));
					// Created and modified share one local timestamp with milliseconds and UTC
					// offset. The cast of table.Collection below requires it to be a List<RowVM>.
					string dateTime = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss.fffzzz");
					toFile.WriteLine(string.Format(
						"\t\t\taed:created(aed:DateTime)\t{0}\t\t\t\t\t\t\t", dateTime));
					toFile.WriteLine(string.Format(
						"\t\t\taed:modified(aed:DateTime)\t{0}\t\t\t\t\t\t\t", dateTime));

					#region FindExtreme fold change
					// First pass: only rows with a non-NaN fold change count toward the log range.
					float minFoldChaneLog = float.MaxValue, maxFoldChangeLog = float.MinValue;
					foreach (RowVM collectionRow in (List<RowVM>)table.Collection)
					{
						float foldChangeVal;
						if (foldChangeValRetriever.TryGetValue(collectionRow, out foldChangeVal)
							&& !float.IsNaN(foldChangeVal))
						{
							foldChangeVal = Utils.LinearToLog(foldChangeVal);
							minFoldChaneLog = Math.Min(foldChangeVal, minFoldChaneLog);
							maxFoldChangeLog = Math.Max(foldChangeVal, maxFoldChangeLog);
						}
					}
					// The range is widened to at least ±2 and made symmetric. For logs from -1 to
					// 5, the max stays 5 and the min becomes -2, then both become ±5. With no
					// valid rows, it ends up as ±2.
					if (maxFoldChangeLog < 2)
						maxFoldChangeLog = 2;
					if (minFoldChaneLog > -2)
						minFoldChaneLog = -2;
					maxFoldChangeLog = Math.Max(Math.Abs(maxFoldChangeLog), Math.Abs(minFoldChaneLog));
					minFoldChaneLog = -maxFoldChangeLog;
					#endregion

					List<string> row = new List<string>(15);
					foreach (RowVM table1row in (List<RowVM>)table.Collection)
					{
						float foldChangeVal;
						// Rows without a usable fold change are skipped entirely and produce no
						// line.
						if (foldChangeValRetriever.TryGetValue(table1row, out foldChangeVal)
							&& !float.IsNaN(foldChangeVal))
						{
							float pValue;
							if (pvalValRetriever == null ||
								!pvalValRetriever.TryGetValue(table1row, out pValue))
							{
								pValue = float.NaN;
							}
							string geneSymbol;
							if (geneSymbolRetriever == null ||
								!geneSymbolRetriever.TryGetValue(table1row, out geneSymbol))
							{
								geneSymbol = string.Empty;
							}
							string chrom;
							long start, stop;
							// Rows lacking a non-blank chromosome, a start or a stop are also
							// skipped.
							if (chrValRetriever.TryGetValue(table1row, out chrom) && !string.IsNullOrWhiteSpace(chrom) &&
								startValRetriever.TryGetValue(table1row, out start) &&
								stopValRetriever.TryGetValue(table1row, out stop))
							{
								string category, value;
								// For a log value of 2.5 with a range of ±5: 2.5 / 5 × 225 =
								// 112.5, truncated to 112, giving rgb(113,113,255). Larger changes
								// give deeper blue.
								if (foldChangeVal > 0)
								{
									uint intensity = (uint)(Utils.LinearToLog(foldChangeVal)
										/ maxFoldChangeLog * 225f);
									intensity = Math.Min(intensity, 255);
									category = "UpRegulated";
									value = string.Format("rgb({0},{0},255)",
												225u - intensity);
								}
								else if (foldChangeVal < 0)
								{
									// Dividing by the negative minimum makes the ratio positive. A
									// log of -2.5 with min -5 gives 112, so the colour is
									// rgb(255,113,113).
									uint intensity = (uint)(Utils.LinearToLog(foldChangeVal)
										/ minFoldChaneLog * 225f);
									intensity = Math.Min(intensity, 255);
									category = "DownRegulated";
									value = string.Format("rgb(255,{0},{0})",
												225u - intensity);
								}
								else
								{
									// Exactly zero gets a fixed dark colour and no scaling.
									category = "NoChange";
									value = "rgb(10,10,10)";
								}
								// Chromosome "7" becomes "chr7", while "Chr7" or "chr7" is kept as
								// is.
								if (chrom != null && !chrom.StartsWith("chr", StringComparison.OrdinalIgnoreCase))
									chrom = "chr" + chrom;

								// The list is reused for every line, so it is cleared before each
								// row is filled.
								row.Clear();
								row.Add(chrom);
								row.Add(start.ToString(Utils.EnglishCulture));
								row.Add(stop.ToString(Utils.EnglishCulture));
								row.Add(table1row.ID);							//tab or exon ID
								row.Add(string.Empty);							//name
								row.Add("foldchange/" + category);
								row.Add(string.Empty);							//state
								row.Add(string.Empty);							//markerCount
								row.Add(value);
								row.Add(string.Empty);							//confidence
								row.Add(string.Empty);							//meanMarkerDistance
								row.Add(string.Empty);							//conf marker count
								row.Add(foldChangeVal.ToString(Utils.EnglishCulture));
								// Each column is added only when its source is present. The
								// p-value cell is left empty when the value is NaN, which keeps
								// that line aligned with the header.
								if (pvalValRetriever != null)
									row.Add(float.IsNaN(pValue) ? string.Empty : pValue.ToString(Utils.EnglishCulture));
								if (geneSymbolRetriever != null)
									row.Add(geneSymbol);

								toFile.WriteLine(string.Join("\t", row));
							}
						}
					}
				}

				// This runs after the using block has closed the writer, so the file is complete
				// when it is opened.
				Utils.OpenFilesOrFoldersInExplorer(filePath);
			}
			catch (Exception ex)
			{
				DialogService.Instance.ShowException(ex, "Export AED Error", ex.Message);
				Utils.TryDelete(filePath);
			}
		}
	}
}
