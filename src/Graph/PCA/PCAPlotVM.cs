/*
 * Graph tab for a PCA plot: it owns a PCAControlVM and gives it one PCADataRow per row of the
 * table's current collection. Loading runs at once and synchronously when the collection has fewer
 * than 200 rows. With 200 or more it only sets NeedLoading, and PerformPCACommand then starts a
 * background load whose PCALoaded event clears the flag. On the first opening of a result, the
 * first factor column becomes the colour column. The base tab's axis, column and range features
 * are turned off.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using TACLibrary;
using TACLibrary.Config;
using TACPCALibrary;
using TACResources;
using TACResources.Graph;
using TACResources.Table;

namespace TACViewerLibrary.Graph.PCA
{
    public class PCAPlotVM : GraphTabVM
    {
        private readonly TACResult _tacResult;
        private bool _needLoading;

        public PCAControlVM PCA { get; private set; }

        public bool NeedLoading
        {
            get { return _needLoading; }
            private set { SetField(ref _needLoading, value, "NeedLoading"); }
        }

        public ICommand PerformPCACommand { get; private set; }

        /// <summary>
        /// The sample table's factor columns, the ones PCA.ColorByColumn can colour by.
        /// </summary>
        public IEnumerable<ColumnVM> ColorByColumns
        {
            get { return Table.AllColumns.Where(c => c.ColumnType == TACLibrary.Table.TableColumnType.FactorText); }
        }

        public override bool HasRangeX { get { return false; } }

        public override bool HasRangeY { get { return false; } }

        public override bool HasColX { get { return false; } }

        public override bool HasColY { get { return false; } }

        public override bool IsColXNumeric { get { return false; } }

        public override bool IsColYNumeric { get { return false; } }

        public PCAPlotVM(TableVM table, TACResult tacResult, ViewerSetting settings)
            : base("PCA", table, null, null, null, null, settings, null)
        {
            PerformPCACommand = new GenericCommand(PerformPCA);

            _tacResult = tacResult;

            PCA = new PCAControlVM(table, settings);
            // The default colour column is chosen only on first opening and only if its key
            // matches an existing table column.
            if (tacResult.FirstTimeOpen)
            {
                // Pick a default color column
                string factorColKey = tacResult.FactorColumnKeys.FirstOrDefault();
                if (!string.IsNullOrEmpty(factorColKey))
                {
                    var ci = table.AllColumns.FirstOrDefault(c => c.ColumnID.ColumnKey == factorColKey);
                    if (ci != null)
                    {
                        PCA.ColorByColumn= ci.ColumnID.ColumnKey;
                    }
                }
            }

            // This runs before the PCALoaded subscription on the next line. For small tables
            // NeedLoading is still false; for large ones it is set true and waits for the command.
            UpdatePCAAutomatically();
            PCA.PCALoaded += OnPCALoaded;
        }

        private void OnPCALoaded(object sender, System.EventArgs e)
        {
            NeedLoading = false;
        }
        
        public override GraphType GraphType
        {
            get { return GraphType.PCAPlot; }
        }
      
        protected override System.Windows.FrameworkElement CreateNewView()
        {
            return new PCAPlotView();
        }

        /// <summary>
        /// The base handler is replaced, not called, so every collection change, a sort included,
        /// goes through the size check again.
        /// </summary>
        protected override void OnTableCollectionChanged(bool sortOnly)
        {
            UpdatePCAAutomatically();
        }

        private void UpdatePCAAutomatically()
        {
            // PCA is null after disposal, and a collection event arriving then does nothing.
            if (PCA == null)
            {
                return;
            }

            // With the threshold at 200, a collection of 150 rows is loaded at once, while one of
            // 250 rows only sets NeedLoading.
            if (Table.Collection.Count < 200)
            {
                LoadPCA(false);
            }
            else
            {
                NeedLoading = true;
            }
        }

        private void PerformPCA()
        {
            // The command does nothing unless a load is pending.
            if (!NeedLoading) return;
            LoadPCA(true);
        }

        /// <summary>
        /// Builds rows and pcaRows as parallel arrays in the current display order; async is passed
        /// to the control as loadInBackground.
        /// </summary>
        private void LoadPCA(bool async)
        {
            if (PCA != null)
            {
                var rows = ((List<RowVM>) Table.Collection).ToArray();
                var pcaRows = new PCADataRow[rows.Length];
                for (int i = 0; i < rows.Length; i++)
                {
                    var row = rows[i];
                    pcaRows[i] = new PCADataRow_TACResult(row.ID, row.RowIndex, _tacResult, loadFactors: true);
                }
                PCA.Load(rows, pcaRows, async);
            }
        }
        #region IDispose
        protected override void OnSave()
        {
            if (PCA != null)
            {
                PCA.Save();
            }
            base.OnSave();
        }
        protected override void OnDispose()
        {
            if (PCA != null)
            {
                // The handler is removed before disposal, and PCA is then set to null, which the
                // other methods check before use.
                PCA.PCALoaded -= OnPCALoaded;
                PCA.Dispose();
                PCA = null;
            }
            base.OnDispose();
        }
        #endregion
    }
}
