/*
 * Graph tab for the cluster coordinate plot: it owns an EGAClusterControlVM and, whenever the
 * table's row collection changes, builds one PCADataRow per visible row and reloads the control
 * synchronously. On the first opening of a result it makes the first factor column the colour
 * column. It turns off all the base tab's axis, column and range features, because the control
 * plots its own three fixed axes. Save and dispose go to the control before the base class.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using TACLibrary;
using TACLibrary.Config;
using TACPCALibrary;
using TACResources.Graph;
using TACResources.Table;

namespace TACViewerLibrary.Graph.EGACluster
{
    public class EGAClusterPlotVM : GraphTabVM
    {
        private readonly TACResult _tacResult;
        public EGAClusterControlVM Control { get; private set; }

        /// <summary>
        /// The sample table's factor columns, the ones Control.ColorByColumn can colour by.
        /// </summary>
        public IEnumerable<ColumnVM> ColorByColumns
        {
            get { return Table.AllColumns.Where(c => c.ColumnType == TACLibrary.Table.TableColumnType.FactorText); }
        }

        public EGAClusterPlotVM(TableVM table, TACResult tacResult, ViewerSetting settings):
            base("Cluster Plot", table, null, null, null, null, settings, null)
        {
            _tacResult = tacResult;
            // Control must exist before Update runs at the end of the constructor.
            Control = new EGAClusterControlVM(tacResult, table, settings);

            // The default colour column is chosen only on first opening; otherwise the control
            // keeps whatever colour column it already holds.
            if (tacResult.FirstTimeOpen)
            {
                // Pick a default color column
                string factorColKey = tacResult.FactorColumnKeys.FirstOrDefault();
                if (!string.IsNullOrEmpty(factorColKey))
                {
                    // The key must match an existing table column; if it does not, no default
                    // colour column is set.
                    var ci = table.AllColumns.FirstOrDefault(c => c.ColumnID.ColumnKey == factorColKey);
                    if (ci != null)
                    {
                        Control.ColorByColumn = ci.ColumnID.ColumnKey;
                    }
                }
            }
            Update();
        }

        /// <summary>
        /// With no X or Y column in use, the base IsGraphColumnsValid always returns true for this
        /// tab.
        /// </summary>
        public override bool HasRangeX { get { return false; } }

        public override bool HasRangeY { get { return false; } }

        public override bool HasColX { get { return false; } }

        public override bool HasColY { get { return false; } }

        public override bool IsColXNumeric { get { return false; } }

        public override bool IsColYNumeric { get { return false; } }

        public override GraphType GraphType
        {
            get { return GraphType.EGAClusterPlot; }
        }

        protected override System.Windows.FrameworkElement CreateNewView()
        {
            return new EGAClusterPlotView();
        }

        /// <summary>
        /// The base handler is replaced, not called, so auto ranges are not recomputed; a pure sort
        /// reloads the control as well.
        /// </summary>
        protected override void OnTableCollectionChanged(bool sortOnly)
        {
            Update();
        }

        private void Update()
        {
            // The cast needs Table.Collection to be a List<RowVM>; the array is a snapshot in the
            // current display order.
            var rows = ((List<RowVM>) Table.Collection).ToArray();
            var pcaRows = new PCADataRow[rows.Length];
            for (int i = 0; i < rows.Length; i++)
            {
                var row = rows[i];
                // pcaRows is built parallel to rows with the same length, which is what the
                // control's Load checks before plotting.
                pcaRows[i] = new PCADataRow_TACResult(row.ID, row.RowIndex, _tacResult, loadFactors: true);
            }
            Control.Load(rows, pcaRows, loadInBackground: false);
        }

        protected override void OnSave()
        {
            if (Control != null)
            {
                Control.Save();
            }
            base.OnSave();
        }
        protected override void OnDispose()
        {
            if (Control != null)
            {
                Control.Dispose();
                // Control is set to null after disposal, and OnSave checks for null before using
                // it.
                Control = null;
            }
            base.OnDispose();
        }
    }

}
