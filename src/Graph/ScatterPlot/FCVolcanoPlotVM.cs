/*
 * Builds a volcano plot for the current contrast. Y is a p-value column shown as -log10, X is the
 * fold_change column read through a log2 retriever, and points are coloured by fold_change. Y uses
 * the adjusted p-value column only when both UseAdjPValue and HasAdjPValue are true. UseAdjPValue
 * is read from and written to Settings under FCVolcanoPlot_UseAdjP, and HasAdjPValue is recomputed
 * by Initialize. Changing UseAdjPValue reruns Initialize, and the Y auto-scale range goes through
 * GraphHelper.CapRange with 0.
 */
using System.Linq;
using System.Windows;
using TACLibrary;
using TACLibrary.Config;
using TACResources.Graph;
using TACResources.Helpers;
using TACResources.Table;
using static TACLibrary.FeatureAnnotationConst;

namespace TACViewerLibrary.Graph.ScatterPlot
{
    public class FCVolcanoPlotVM : ContrastScatterPlotVM
    {
        public FCVolcanoPlotVM(TACResult tacResult, TableVM table, ViewerSetting settings) : base(tacResult, "Volcano Plot", table, null, null, settings, new DefaultGraphOptions
        {
            GraphShape = GraphShape.Rectangle,
            LabelSize = 5,
            NumOfTicksX = 11,
            NumOfTicksY = 11,
            ShowGridX = true,
            ShowGridY = true,
            ShowLegend = false
        })
        {
            ShowColorBy = false;
            ShowShapeBy = false;
            // Assigned to the field, not the property, so the setter's Initialize call does not
            // run from the constructor.
            _useAdjPValue = Settings.Get("FCVolcanoPlot_UseAdjP", false);
        }

        bool _hasAdjPValue;
        /// <summary>
        /// True when the table has a contrast_pval_adj column for the current contrast; set only by
        /// Initialize.
        /// </summary>
        public bool HasAdjPValue
        {
            get
            {
                return _hasAdjPValue;
            }
            private set
            {
                this.SetField(ref _hasAdjPValue, value);
            }
        }

        bool _useAdjPValue;
        /// <summary>
        /// Persisted preference that takes effect only when HasAdjPValue is true.
        /// </summary>
        public bool UseAdjPValue
        {
            get
            {
                return _useAdjPValue;
            }
            set
            {
                // An equal value returns early, so no notification and no rebuild happen.
                if (_useAdjPValue==value)
                    return;

                _useAdjPValue = value;
                OnPropertyChanged();
                // Rebuilds columns, labels, retrievers and range, so the Y axis switches between
                // raw and adjusted p-values at once.
                Initialize();
            }
        }

        public override void Initialize()
        {
            if (CurrentContrast != null)
            {
                HasAdjPValue = Table.AllColumns.Any(c => (c.ColumnID.ContrastIndex == CurrentContrast.ContrastIndex) &&
                                                         (c.ColumnID.ColumnKey == "contrast_pval_adj"));

                // Both conditions must hold. With UseAdjPValue true but no adjusted column, the
                // raw contrast_pval column and the header P-val are used instead.
                string yColKey = HasAdjPValue && UseAdjPValue ? "contrast_pval_adj" : "contrast_pval";
                var yColHeader = HasAdjPValue && UseAdjPValue ? "FDR P-val" : "P-val";

                var colY = Table.AllColumns.FirstOrDefault(c => (c.ColumnID.ContrastIndex == CurrentContrast.ContrastIndex) &&
                                                                (c.ColumnID.ColumnKey == yColKey));
                ColumnY = colY;
                ColumnX = Table.AllColumns.FirstOrDefault(c => (c.ColumnID.ContrastIndex == CurrentContrast.ContrastIndex) &&
                                                               (c.ColumnID.ColumnKey == "fold_change"));
                IsGraphValid = IsGraphColumnsValid();
                if (IsGraphValid)
                {
                    LabelY = ColumnY.ColumnName + " (-log10)";
                    LabelX = ColumnX.ColumnName;
                    GraphTitle = yColHeader + " vs Fold Change";
                    YRetriever = new NegativeLog10Retriever(ColumnY.GetFloatValueRetriever());
                    XRetriever = new Log2Retriever(ColumnX.GetFloatValueRetriever());
                    GraphRange rangeX, rangeY;
					GetAutoScaleRange(out rangeX, out rangeY);
					SetRange(rangeX, rangeY, true);
                    ColorPicker.ColorColumn = Table.AllColumns.FirstOrDefault(c => (c.ColumnID.ColumnKey == "fold_change") &&
                                                              (c.ColumnID.ContrastIndex == CurrentContrast.ContrastIndex));
                }
            }
            else
            {
                ColumnX = ColumnY = null;
                IsGraphValid = false;
            }

            if (!IsGraphValid)
            {
                LabelX = LabelY = GraphTitle = null;
                YRetriever = XRetriever = null;
                ColorPicker.ColorColumn = null;
            }
            RefreshFlag++;
        }

        protected override void OnSave()
        {
            // Stores the preference so the next instance's constructor starts with it.
            Settings.Set("FCVolcanoPlot_UseAdjP", UseAdjPValue);
            base.OnSave();
        }

        protected override void GetAutoScaleRange(out GraphRange rangeX, out GraphRange rangeY)
        {
            base.GetAutoScaleRange(out rangeX, out rangeY);
            // Only Y is passed through CapRange with 0; X keeps the range the base computed.
            rangeY = GraphHelper.CapRange(rangeY, 0);
        }

        public override GraphType GraphType => GraphType.FCVolcanoPlot;
        protected override FrameworkElement CreateNewView() { return new FCVolcanoPlotView(); }
    }
}
