/*
 * Exports table rows to a tab-separated text file with "#%" metadata lines, the chosen table
 * columns, optional per-sample signal and DABG columns, and optional exon sub-row lines under each
 * parent row. Row choice, input checks, column layout and the opening of sample readers happen on
 * the calling thread. The file is then written in the background through TaskHelper.RunAsync while
 * progress and cancellation go through DialogService. The completion callback resets that progress
 * state, reports cancellation or errors and deletes the partial file, or else opens it. The
 * readers are disposed in a finally block however the writing ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using TACLibrary;
using TACLibrary.Analysis;
using TACLibrary.SampleData;
using TACLibrary.Table;
using TACResources;
using TACResources.Table;

namespace TACViewerLibrary.Export
{
	public class TableExporter
	{
		/// <summary>
		/// Only the two column options that include table columns export them; the sample-signals
		/// option exports the ID column alone.
		/// </summary>
		private static ColumnVM[] GetColumns(TableVM table,
								 ExportColumnOption columnOption, bool allCols)
		{
			if (columnOption == ExportColumnOption.BothColumnsAndSignals ||
				columnOption == ExportColumnOption.ColumnsOnly)
			{
				if (allCols)
					return table.AllColumns.ToArray();
				else
					return table.CurrentColumns.ToArray();
			}
			else
			{
				// First throws when no column is marked IsIDColumn.
				return new ColumnVM[] { table.AllColumns.First(c => c.IsIDColumn) };
			}
		}

		public static void Export(TableVM table, TACResult tacResult,
			TableVM sampleTable,
			bool selectionOnly, bool allRows, bool allColumns,
			ExportColumnOption columnOption,
			bool includeDabg,
			bool includeAllSamples,
			bool includeExonLevel,
			bool includeAllPrecision,
			bool isExonTable)
		{
			RowVM[] rows;
			// Selection wins over allRows. Otherwise allRows picks FullCollection, and without it
			// the current, possibly filtered, collection is used.
			if (selectionOnly)
			{
				rows = table.Collection.SelectedRows.ToArray();
			}
			else
			{
				rows = allRows ? table.FullCollection
							: ((List<RowVM>)table.Collection).ToArray();
			}
			// The empty check comes before the save dialog, so the user is never asked for a path
			// that would get no rows.
			if (rows.Length == 0)
			{
				DialogService.Instance.ShowMessage("There are no rows to export.", "Export");
				return;
			}

			string filePath;
			if (!DialogService.Instance.ShowSaveFileDialog("Export", ".txt", out filePath))
				return;

			// An exon table writes no separate exon level, so sub-row columns and exon readers are
			// never set up for it.
			if (isExonTable)
				includeExonLevel = false;

			ColumnVM[] columns = GetColumns(table, columnOption, allColumns);
			// Signals are read for both the combined option and the signals-only option.
			bool useSignalReader =
						(columnOption == ExportColumnOption.BothColumnsAndSignals ||
						columnOption == ExportColumnOption.SampleSignalsOnly);

			RowVM[] sampleRows;
			if (useSignalReader)
			{
				// These throws happen on the calling thread, before any progress state is set, so
				// the completion callback never sees them.
				if (tacResult.SampleReader == null)
					throw new Exception("Sample reader is not availble");

				if (sampleTable == null)
					throw new Exception("Sample Table must be set if exporting sample level information");

				// Each sample index i becomes a RowVM with RowIndex i, which later indexes the
				// reader's Samples array. A SampleCount of 4 gives rows 0 to 3.
				if (includeAllSamples)
				{
					// Get sample rows based on the sample_table
					// Get values for all samples, whether they are viewable or not
					ITableAccessor sampleTableAccessor = tacResult.TableManager.GetTableAccessor("sample_table");
					var sampleIDIdentifier = new ColumnIdentifier(sampleTableAccessor.IDColumnKey);
					var sampleIDRetriever = sampleTableAccessor.GetColumn<string>(sampleIDIdentifier);
					sampleRows = new RowVM[tacResult.SampleReader.SampleCount];
					for (int i = 0; i < sampleRows.Length; ++i)
						sampleRows[i] = new RowVM(sampleIDRetriever.GetValue(i, string.Empty), i);
				}
				else
					sampleRows = ((List<RowVM>)sampleTable.Collection).ToArray();
			}
			else
				sampleRows = new RowVM[0];

			SubRowColumnVM[] exonColumns;
			if (includeExonLevel)
			{
				// Sub-row columns are moved out of the parent columns, so they follow every parent
				// column in the header.
				exonColumns =
					columns.Where(c => c.IsSubRowColumn)
						.Select(c => (SubRowColumnVM)c).ToArray();
				columns = columns.Where(c => !c.IsSubRowColumn).ToArray();

				// PSRJunctionID is put first when missing, so every exon line carries its
				// identifier. For example, [A, B] becomes [PSRJunctionID, A, B].
				if (!exonColumns.Any(c => c.ColumnID.ColumnKey == "PSRJunctionID"))
				{
					var psrcCol = table.AllColumns.FirstOrDefault(c => c.ColumnID.ColumnKey == "PSRJunctionID")
						as SubRowColumnVM;
					if (psrcCol != null)
					{
						List<SubRowColumnVM> tmp = new List<SubRowColumnVM>(exonColumns.Length + 1);
						tmp.Add(psrcCol);
						tmp.AddRange(exonColumns);
						exonColumns = tmp.ToArray();
					}
				}
			}
			else
				exonColumns = new SubRowColumnVM[0];

			IProbesetRowReader<float> signalReader = null;
			IProbesetRowReader<float> dabgReader = null;
			IProbesetRowReader<float> exonSignalReader = null;
			IProbesetRowReader<float> exonDabgReader = null;
			// With no sample rows, no readers are opened and no signal or DABG columns appear.
			if (useSignalReader && sampleRows.Length != 0)
			{
				// In these calls, the first argument follows the exon level and the second chooses
				// DABG over signal.
				if (isExonTable)
				{
					signalReader = tacResult.SampleReader
												.GetProbesetRowReader(true, false);
					if (includeDabg)
						dabgReader = tacResult.SampleReader
												.GetProbesetRowReader(true, true);
				}
				else
				{
					signalReader = tacResult.SampleReader
												.GetProbesetRowReader(false, false);
					if (includeDabg)
						dabgReader = tacResult.SampleReader
												.GetProbesetRowReader(false, true);

					if (includeExonLevel)
					{
						exonSignalReader = tacResult.SampleReader
													.GetProbesetRowReader(true, false);
						if (includeDabg)
							exonDabgReader = tacResult.SampleReader
													  .GetProbesetRowReader(true, true);
					}
				}
			}
			// Progress is switched on before the background work starts and reset only in the
			// completion callback.
			DialogService.Instance.ShowProgress = true;
			DialogService.Instance.Progress = 0;
			DialogService.Instance.IsCancellable = true;
			DialogService.Instance.BeginProcess();

			TaskHelper.RunAsync(	// Non-UI thread work
			() =>	// DoWork
			{
				try
				{
					var valRetievers =
									columns.Select(s => s.GetStringValueRetriever(includeAllPrecision)).ToArray();
					var exonValRetievers =
									exonColumns.Select(s => s.GetStringSubRowRetriever(includeAllPrecision)).ToArray();

					using (StreamWriter toFile = new StreamWriter(filePath))
					{
						//================== write library information ===========
						toFile.WriteLine("#%result_name=" + tacResult.ResultName);
						toFile.WriteLine("#%array_type=" + tacResult.ArrayType);
						if (!string.IsNullOrEmpty(tacResult.TranscriptAnnotationFileName))
						{
							toFile.WriteLine("#%annotation=" + tacResult.TranscriptAnnotationFileName);
						}
						if (table.CurrentContrast != null &&
							table.CurrentContrast.ContrastType != ContrastType.NotAnalyzed)
						{
							toFile.WriteLine("#%comparison=" + table.CurrentContrast.ContrastName);
						}

						//================== write column headers ================ 
						List<string> headers = new List<string>();
						foreach (ColumnVM col in columns)
							headers.Add(col.ColumnName);
						foreach (ColumnVM col in exonColumns)
							headers.Add(col.ColumnName);
						// Exon lines reuse these Signal and Dabg columns. Exon readers are opened
						// only together with the gene-level ones and under the same includeDabg
						// flag.
						if (signalReader != null)
						{
							foreach (var row in sampleRows)
								headers.Add(row.ID + " Signal");
						}
						if (dabgReader != null)
						{
							foreach (var row in sampleRows)
								headers.Add(row.ID + " Dabg");
						}
						toFile.WriteLine(string.Join("\t", headers));



						//=================== Write rows =====================		
						double lastProgress = 0;
						for (int i = 0; i < rows.Length; i++)
						{
							// Cancellation works by throwing, and the callback tells it apart from
							// a real error by the IsCancelling flag.
							if (DialogService.Instance.IsCancelling)
								throw new Exception("Cancelled");

							// The array has one cell per header, and cells are filled in header
							// order through itemIndex.
							string[] item = new string[headers.Count];
							int itemIndex = 0;

							RowVM row = rows[i];

							//======== write row columns ============ 
							foreach (var valRetriver in valRetievers)
							{
								string val;
								if (!valRetriver.TryGetValue(row, out val))
									val = string.Empty;
								item[itemIndex++] = val;
							}
							// A parent line shows "N/A" in every exon column.
							foreach (var valRetriever in exonValRetievers)
								item[itemIndex++] = "N/A";

							//========= write signals, DABG ============ 
							if (signalReader != null)
							{
								// Seek positions the reader on this row, then each selected
								// sample's value is read by its RowIndex.
								signalReader.Seek(row.RowIndex);
								if (includeAllPrecision)
								{
									foreach (var sampleRow in sampleRows)
										item[itemIndex++] =
												signalReader.Current.Samples[sampleRow.RowIndex].ToString();
								}
								else
								{
									// Without full precision, values are rounded to two decimals,
									// so 7.12345 becomes 7.12. DABG values are never rounded.
									foreach (var sampleRow in sampleRows)
										item[itemIndex++] =
												Math.Round(signalReader.Current.Samples[sampleRow.RowIndex], 2).ToString();
								}
							}
							if (dabgReader != null)
							{
								dabgReader.Seek(row.RowIndex);
								foreach (var sampleRow in sampleRows)
									item[itemIndex++] =
												dabgReader.Current.Samples[sampleRow.RowIndex].ToString();
							}

							//============ write line ============  
							toFile.WriteLine(string.Join("\t", item));

							//========= write exon rows data ======= 
							if (includeExonLevel)
							{
								// Only ParentRowVM rows have sub-rows; other rows get just their
								// own line.
								ParentRowVM prow = row as ParentRowVM;
								if (prow != null)
								{
									IEnumerable<IRow> subRows;
									if (allRows)
										subRows = prow.FullSubRows;
									else
										subRows = prow.FilteredSubRows;

									foreach (var subRow in subRows)
									{
										// The parent cells are skipped rather than cleared, so
										// each exon line repeats the parent's column values from
										// the array that is still filled.
										itemIndex = 0;
										foreach (var valRetriver in valRetievers)
											itemIndex++;
										foreach (var valRetriver in exonValRetievers)
										{
											string val;
											if (!valRetriver.TryGetValue(subRow, out val))
												val = string.Empty;
											item[itemIndex++] = val;
										}

										//========= write signals, DABG ============ 
										if (exonSignalReader != null)
										{
											exonSignalReader.Seek(subRow.RowIndex);
											if (includeAllPrecision)
											{
												foreach (var sampleRow in sampleRows)
													item[itemIndex++] =
															exonSignalReader.Current.Samples[sampleRow.RowIndex].ToString();
											}
											else
											{
												foreach (var sampleRow in sampleRows)
													item[itemIndex++] =
														Math.Round(exonSignalReader.Current.Samples[sampleRow.RowIndex], 2).ToString();
											}
										}
										if (exonDabgReader != null)
										{
											exonDabgReader.Seek(subRow.RowIndex);
											foreach (var sampleRow in sampleRows)
												item[itemIndex++] =
														exonDabgReader.Current.Samples[sampleRow.RowIndex].ToString();
										}
										toFile.WriteLine(string.Join("\t", item));
									}
								}
							}
							//============= Update progress =========== 
							{ //A scope to define currProgress
								// Progress is pushed only after a gain of more than 0.5%. With
								// 1000 rows, that is every 6 rows.
								double currProgress = (double)i / (double)rows.Length;
								if (currProgress - lastProgress > 0.005) // 0.5%
								{
									DialogService.Instance.Progress = currProgress;
									lastProgress = currProgress;
								}
							}
						}
					}
				}
				finally
				{
					// Close readers
					if (signalReader != null)
						signalReader.Dispose();
					// Disposal in the finally block covers success, cancellation and failure,
					// because the readers were opened outside the background work.
					if (dabgReader != null)
						dabgReader.Dispose();
					if (exonSignalReader != null)
						exonSignalReader.Dispose();
					if (exonDabgReader != null)
						exonDabgReader.Dispose();
				}
			},

			// UI thread after DoWork finished
			(Exception ex) =>
			{
				// The flag is read before it is reset below, so it still reflects a cancellation.
				bool cancelled = DialogService.Instance.IsCancelling;
				DialogService.Instance.ShowProgress = false;
				DialogService.Instance.Progress = 0;
				DialogService.Instance.IsCancelling = false;
				DialogService.Instance.IsCancellable = false;
				DialogService.Instance.EndProcess();

				if (ex != null)
				{
					if (cancelled)
						DialogService.Instance.ShowMessage("Export Cancelled");
					else
						DialogService.Instance.ShowMessage(ex.Message, "Export Error");
					// Both a cancelled export and a failed one delete the partly written file.
					Utils.TryDelete(filePath);
				}
				else
					Utils.OpenFilesOrFoldersInExplorer(filePath);
			},
			true);
		}
	}


}
