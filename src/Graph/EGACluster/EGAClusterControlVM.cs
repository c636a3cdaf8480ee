/*
 * Loads a fixed table of three coordinates per sample from the result's "cluster_coord.txt" once,
 * at construction, and on each load hands the current rows' subset to the inherited plot machinery
 * instead of computing principal components. Load looks up each shown row's coordinates by its
 * RowIndex in the full table and wraps them in a PCAData with axes "X", "Y" and "Z". It then
 * rebuilds the inherited ID, colour, shape, selection and label maps, bumps RefreshFlag and raises
 * the loaded event. The PCA options are hidden because the coordinates are read from the file, not
 * calculated.
 */
using System;
using System.IO;
using TACLibrary;
using TACLibrary.Config;
using TACPCALibrary;
using TACResources.Graph;
using TACResources.Table;

namespace TACViewerLibrary.Graph.EGACluster
{
    public class EGAClusterControlVM : PCAControlVM
    {
        private readonly float[,] _allCoords;

        public EGAClusterControlVM(TACResult tacResult, TableVM table, ViewerSetting settings) : 
            base(table, settings)
        {
            // The file needs one line per row of the full, unfiltered collection, each holding
            // exactly three tab-separated numbers; row i of the result belongs to the table row
            // whose RowIndex is i.
            _allCoords = ReadCoords(tacResult.GetStreamByName("cluster_coord.txt",
                FileMode.Open, FileAccess.Read), table.FullCollection.Length, 3);
            base.ShowPCAOptions = false;
        }

        /// <summary>
        /// Parses rowCount lines of colCount tab-separated numbers with English number formatting.
        /// A line with a different field count, or any field that does not parse, throws. Lines
        /// past rowCount are never read.
        /// </summary>
        private float[,] ReadCoords(Stream stream, int rowCount, int colCount)
        {
            float[,] values = new float[rowCount, colCount];
            using (var sr = new StreamReader(stream))
            {
                for (int i = 0; i < rowCount; i++)
                {
                    var items = sr.ReadLine().Split('\t');
                    if (items.Length != colCount)
                    {
                        throw new Exception("Bad cluster_coord.txt");
                    }
                    for (int k = 0; k < colCount; k++)
                    {
                        var value = Utils.ParseFloat_EN(items[k]);
                        if (!value.HasValue)
                        {
                            throw new Exception("Bad cluster_coord.txt");
                        }
                        values[i, k] = value.Value;
                    }
                }
            }
            return values;
        }

        public override PCADataType CurrentDataType
        {
            get { return PCADataType.EGAClusterCoord; }
        }

        public override void Load(RowVM[] rows, PCADataRow[] pcaRows, bool loadInBackground = true)
        {        
            // CurrentRows and _currentPCARows are stored before the check, so even a rejected load
            // leaves them matching the arguments.
            base.CurrentRows = rows;
            _currentPCARows = pcaRows;

            // rows[i] and pcaRows[i] must describe the same sample; null arrays or a length
            // mismatch clear the plot rather than building one.
            if (rows == null || pcaRows == null || (rows.Length != pcaRows.Length))
            {
                base.ClearPCA();
                return;
            }

            var values = new float[base.CurrentRows.Length, 3];

            for (int i = 0; i < base.CurrentRows.Length; i++)
            {
                // Shown rows are addressed by RowIndex, not by position, so sorting or filtering
                // only reorders or subsets the plotted points. For example, a shown row at
                // position 0 with RowIndex 7 gets _allCoords[7, 0..2].
                int rowindex = base.CurrentRows[i].RowIndex;
                values[i, 0] = _allCoords[rowindex, 0];
                values[i, 1] = _allCoords[rowindex, 1];
                values[i, 2] = _allCoords[rowindex, 2];
            }

            base.PCA = new PCAData(values, "X", "Y", "Z", "Cluster Plot");
         
            base.UpdateIDMap();
            base.UpdateColorMap();
            base.UpdateShapeMap();
            base.UpdateSelectionMap(false);
            base.UpdateLabelMap();

            // The counter's value has no meaning; views redraw whenever it changes.
            base.RefreshFlag++;

            base.RaisePCALoadedEvent();
        }
    }
}
