/*
 * A view model for a sample-by-sample distance plot that reuses the clustering plot with the
 * sample table on both axes. The full distance matrix is read once, at construction, from
 * cluster_distance_matrix.txt in the TAC result and sized by the sample table's full collection.
 * GetData then pairs that matrix with the current table rows as both rows and columns. A click on
 * a cell selects the two samples it relates, and a click on a row or column header selects one
 * sample.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Media;
using TACResources.ViewModels;
using TACResources.Table;
using TACResources;
using TACResources.Windows;
using TACLibrary;
using TACLibrary.Config;
using TACPCALibrary.PCA;
using TACPCALibrary.Config;
using TACViewerLibrary.Graph.ClusteringPlot;


namespace TACViewerLibrary.Graph.DistanceMatrixPlot
{
    public class DistanceMatrixPlotVM : ClusteringPlotVM
    {
        private readonly float[,] _allDistances;
        public DistanceMatrixPlotVM(TACResult tacResult, TableVM sampleTable, ViewerSetting settings, string title = "Distance Matrix")
            : base(tacResult, sampleTable, sampleTable, settings, title)
        {
            ValueLabelName = "Distance";
            ColumnLabelName = "Sample 1";
            RowLabelName = "Sample 2";

            // Both dimensions come from FullCollection, so the file needs one line per sample with
            // one value per sample.
            _allDistances = ReadDistances(tacResult.GetStreamByName("cluster_distance_matrix.txt", FileMode.Open, FileAccess.Read), 
                sampleTable.FullCollection.Length, sampleTable.FullCollection.Length);
        }
        public override GraphType GraphType
        {
            get { return GraphType.DistanceMatrix; }
        }
        private float[,] ReadDistances(Stream stream, int rowCount, int colCount)
        {
            float[,] distances = new float[rowCount, colCount];
            using (StreamReader sr = new StreamReader(stream))
            {
                for (int i = 0; i < rowCount; i++)
                {
                    string line = sr.ReadLine();
                    string[] ws = line.Split('\t');
                    // Each line must split into exactly colCount tab-separated fields, or the
                    // whole read fails.
                    if (ws.Length != colCount)
                        throw new Exception("Bad cluster_distance_matrix.txt");

                    for (int j = 0; j < colCount; j++)
                    {
                        float? d = Utils.ParseFloat_EN(ws[j]);
                        // Any field for which Utils.ParseFloat_EN returns null aborts the read
                        // with the same exception.
                        if (d == null)
                            throw new Exception("Bad cluster_distance_matrix.txt");
                        distances[i, j] = d.Value;
                    }
                }
            }
            return distances;
        }
        public override void OnItemClicked(int rowIndex, int colIndex)
        {
            if (Data == null || Table == null || SampleTable == null)
                return;
            if (rowIndex >= 0)
            {
                if (colIndex >= 0)
                {
                    var row = Data.GetRow(rowIndex);
                    var col = Data.GetCol(colIndex);
                    if (row != null && col != null)
                    {
                        // With Control or Shift held, the pair toggles: if both samples are
                        // already selected both are removed, otherwise both are added to the
                        // current selection.
                        if (ResourceUtils.IsControlPressed || ResourceUtils.IsShiftPressed)
                        {
                            if (row.IsSelected && col.IsSelected)
                            {
                                var rows = Table.Collection.SelectedRows.ToList();
                                rows.Remove(row);
                                rows.Remove(col);
                                Table.Collection.Select(rows);
                            }
                            else
                            {
                                var rows = Table.Collection.SelectedRows.ToList();
                                rows.Add(row);
                                rows.Add(col);

                                // The set drops duplicate entries, such as a row already selected
                                // or a diagonal cell where row and col are the same object.
                                HashSet<RowVM> rows_set = new HashSet<RowVM>();
                                foreach (var r in rows)
                                    rows_set.Add(r);
                                Table.Collection.Select(rows_set);
                            }
                        }
                        else
                        {
                            // A plain click replaces the selection with just the two samples and
                            // scrolls the table to them.
                            Table.Collection.Select(new RowVM[] { row, col });
                            Table.ScrollToSelection();
                        }
                        // Returns after handling a cell; if either lookup gave null, nothing is
                        // selected.
                        return;
                    }
                }
                else
                {
                    ClusteringPlotVM.SelectRowInTable(Data.GetRow(rowIndex), Table);
                }
            }
            else if (colIndex >= 0)
            {
                ClusteringPlotVM.SelectRowInTable(Data.GetCol(colIndex), Table);
            }
        }

        protected override HierarchicalClusteringData GetData()
        {
            // The current table rows serve as both the row and column items, matching the square
            // distance matrix.
            var rows = Table.Collection.ToArray();
            return new HierarchicalClusteringData(_allDistances, rows, rows);
        }
    }
}
