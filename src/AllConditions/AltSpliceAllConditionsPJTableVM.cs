/*
 * Extends the alternative splicing table for a factor contrast by adding columns from pairwise
 * contrasts. For each subgroup it finds a pairwise contrast comparing that subgroup with the
 * baseline and appends four "_as" columns, labelled "subgroup vs baseline". Before each reload
 * triggered by the contrast, inverse or baseline changing, it snapshots the visibility and order
 * of other-contrast columns and restores them afterwards, matched by column key. Without a
 * snapshot, only splice_index_as stays visible. The default view filters ExpressedInAtleastOne_as
 * to "T" and applies exon cutoffs from the algorithm settings; non-factor contrasts get an
 * all-columns view.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using TACLibrary;
using TACLibrary.Analysis;
using TACLibrary.Table;
using TACLibrary.Config;

using TACResources.Graph;
using TACResources.Table;

using TACViewerLibrary.AltSplice;

namespace TACViewerLibrary.AllConditions
{
    public class AltSpliceAllConditionsPJTableVM : AltSpliceTableVM
    {
        /// <summary>
        /// The current contrast as a FactorContrastVM, or null otherwise; null skips the event
        /// wiring, the snapshots, the visibility restore and the extra columns.
        /// </summary>
        protected FactorContrastVM _currentFactorContrast;

        public AltSpliceAllConditionsPJTableVM(TACResult tacResult, ITableAccessor tableAccessor, RowVM tcRow, ViewerSetting settings, ContrastVM currentContrast, List<ContrastVM> allContrasts)
            : base(tacResult, tableAccessor, tcRow, settings, currentContrast, allContrasts)
        {
            // Prefixing the inherited type string with "AllConditions." keeps this table's type
            // distinct from the plain splice table's.
            this.TableType = "AllConditions." + TableType;
            _currentFactorContrast = currentContrast as FactorContrastVM;

            AttachFactorContrastEvents();
        }

        #region FactorContrast Events & Methods

        private void AttachFactorContrastEvents()
        {
            if (_currentFactorContrast != null)
            {
                _currentFactorContrast.InverseFactorChanged += OnInverseFactorChanged;
                _currentFactorContrast.BaseLineChanged += OnBaseLineChanged;
            }
        }

        private void DetachFactorContrastEvents()
        {
            if (_currentFactorContrast != null)
            {
                _currentFactorContrast.InverseFactorChanged -= OnInverseFactorChanged;
                _currentFactorContrast.BaseLineChanged -= OnBaseLineChanged;
            }
        }

        /// <summary>
        /// The snapshot is taken before the field changes, so it excludes columns of the previous
        /// factor contrast. The old handlers are removed before the new contrast is attached.
        /// </summary>
        protected override void OnCurrentContrastChanged()
        {
            var baseLineSetting = GetBaselineColumnSettings();

            DetachFactorContrastEvents();
            _currentFactorContrast = this.CurrentContrast as FactorContrastVM;
            AttachFactorContrastEvents();
            base.OnCurrentContrastChanged();

            UpdateBaseLineColumnsVisibility(baseLineSetting);
        }

        /// <summary>
        /// The snapshot must come before Save and Reload, because afterwards the previous layout
        /// would no longer be available. OnBaseLineChanged repeats the same order.
        /// </summary>
        private void OnInverseFactorChanged(object sender, EventArgs e)
        {
            var baseLineSetting = GetBaselineColumnSettings();

            this.Save();
            Reload();

            UpdateBaseLineColumnsVisibility(baseLineSetting);
        }
        private void OnBaseLineChanged(object sender, EventArgs e)
        {
            var baseLineSetting = GetBaselineColumnSettings();

            this.Save();
            Reload();

            UpdateBaseLineColumnsVisibility(baseLineSetting);
        }

        /// <summary>
        /// Captures one ColumnSetting per column bound to a contrast other than the current one, in
        /// AllColumns order. It returns null when there is no factor contrast or contrast list, and
        /// an empty list when no such columns exist.
        /// </summary>
        private List<ColumnSetting> GetBaselineColumnSettings()
        {
            if (_currentFactorContrast == null || this.AllContrasts == null) return null;

            List<ColumnSetting> baseLineColumnSettings = new List<ColumnSetting>();
            foreach (ColumnVM col in this.AllColumns)
            {
                if (col.ColumnID.ContrastIndex != null && col.ColumnID.ContrastIndex != _currentFactorContrast.ContrastIndex)
                {
                    baseLineColumnSettings.Add(new ColumnSetting(col, _currentFactorContrast.ContrastIndex));
                }
            }
            return baseLineColumnSettings;
        }

        /// <summary>
        /// A null or empty snapshot falls back to showing only splice_index_as among other-contrast
        /// columns. Otherwise each such column copies visibility and order from the first remaining
        /// entry with its key. Columns with no remaining entry keep their state.
        /// </summary>
        private void UpdateBaseLineColumnsVisibility(List<ColumnSetting> baseLineColumnSettings)
        {
            if (_currentFactorContrast == null || this.AllContrasts == null) return;

            foreach (ColumnVM col in this.AllColumns)
            {
                if (col.ColumnID.ContrastIndex != null && col.ColumnID.ContrastIndex != _currentFactorContrast.ContrastIndex)
                {
                    if (baseLineColumnSettings == null || baseLineColumnSettings.Count == 0)
                    {
                        col.IsVisible = (col.ColumnID.ColumnKey == "splice_index_as");
                    }
                    else
                    {
                        var baseLineCopyOriginalSetting = baseLineColumnSettings.FirstOrDefault(c => c.ColumnKey == col.ColumnID.ColumnKey);
                        if (baseLineCopyOriginalSetting != null)
                        {
                            col.IsVisible = baseLineCopyOriginalSetting.IsVisible;
                            col.ColumnOrderIndex = baseLineCopyOriginalSetting.ColumnOrderIndex;
                            // Removing the used entry lets repeated keys pair up in order. For
                            // example, two contrasts' splice_index_as columns take the first and
                            // second saved entries respectively.
                            baseLineColumnSettings.Remove(baseLineCopyOriginalSetting);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The extra columns are added only when a factor contrast, contrast list, accessor and
        /// non-empty baseline exist and the baseline names a subgroup. In every other case the base
        /// columns come back unchanged.
        /// </summary>
        protected override List<ColumnVM> LoadColumns()
        {
            List<ColumnVM> columns = base.LoadColumns();

            if (_currentFactorContrast == null || this.AllContrasts == null || TableAccessor == null || string.IsNullOrEmpty(_currentFactorContrast.BaseLine)) return columns;

            //Find the _currentFactorContrast g1 and g2 and find other contrasts which contain the same g1 & g2
            //Find the base line index
            int baseIndex = -1;
            // The baseline index is the first subgroup whose name equals BaseLine.
            for (int i = 0; i < _currentFactorContrast.SubGroupCount; i++)
            {
                if (_currentFactorContrast.GetSubGroupName(i) == _currentFactorContrast.BaseLine)
                {
                    baseIndex = i;
                    break;
                }
            }
            if (baseIndex == -1) return columns;

            // For each subgroup, only the first pairwise contrast that matches in either direction
            // is used, because of the break.
            for (int i = 0; i < _currentFactorContrast.SubGroupCount; i++)
            {
                foreach (ContrastVM col in this.AllContrasts)
                {
                    if (col.ContrastType != ContrastType.Pairwise) continue;

                    bool isSameComparison = false;
                    bool inverse = false;
                    // When the pairwise contrast has the baseline as its first group and subgroup
                    // i as its second, its direction is opposite to "i vs baseline", so its
                    // Inverse flag is negated. In the reverse order the flag is kept.
                    if (AllConditionsTCTableVM.Match(_currentFactorContrast, col, baseIndex, i))
                    {
                        isSameComparison = true;
                        inverse = !col.Inverse;
                    }
                    else if (AllConditionsTCTableVM.Match(_currentFactorContrast, col, i, baseIndex))
                    {
                        isSameComparison = true;
                        inverse = col.Inverse;
                    }

                    if (isSameComparison)
                    {
                        // InverseFactor flips both the values' direction and the label, giving
                        // "baseline vs i" instead of "i vs baseline". Example: with baseline
                        // "Ctrl" and subgroup "Drug", the label becomes "Ctrl vs Drug".
                        if (_currentFactorContrast.InverseFactor) inverse = !inverse;

                        string comparisonName = _currentFactorContrast.InverseFactor ? string.Concat(_currentFactorContrast.BaseLine, " vs ", _currentFactorContrast.GetSubGroupName(i)) : string.Concat(_currentFactorContrast.GetSubGroupName(i), " vs ", _currentFactorContrast.BaseLine);

                        // Each of the four keys is added only if the accessor has that column for
                        // the matched contrast.
                        AddOtherContrastColumnIfExist(columns, "fold_change_as", col.ContrastIndex, comparisonName, inverse);
                        AddOtherContrastColumnIfExist(columns, "splice_index_as", col.ContrastIndex, comparisonName, inverse);
                        AddOtherContrastColumnIfExist(columns, "contrast_pval_as", col.ContrastIndex, comparisonName, inverse);
                        AddOtherContrastColumnIfExist(columns, "contrast_pval_adj_as", col.ContrastIndex, comparisonName, inverse);
                        break;
                    }
                }
            }

            return columns;
        }

        /// <summary>
        /// The null-conditional call turns a missing accessor into a skipped column rather than an
        /// exception. The header is the comparison name followed by the column name.
        /// </summary>
        private void AddOtherContrastColumnIfExist(List<ColumnVM> columns, string colKey, int contrastIndex, string comparisonName, bool inverse)
        {
            ColumnInfo ci = TableAccessor?.GetColumnInfo(new ColumnIdentifier(colKey, contrastIndex), false);
            if (ci != null)
            {
                columns.Add(new ColumnVM(TableAccessor, ci, string.Concat(comparisonName, " ", ci.ColumnName), CopyColumn, AllContrasts, inverse));
            }
        }

        #endregion

        #region View Settings

        /// <summary>
        /// A custom default view is built only for a factor contrast. Each column starts hidden,
        /// unfiltered and sorted descending, unless it is an ID or system column.
        /// </summary>
        protected override List<TableViewSetting> GetDefaultViewSettings()
        {
            List<TableViewSetting> settings = new List<TableViewSetting>();

            var cc = this.CurrentContrast;
            
            if (cc != null && cc.ContrastType == ContrastType.Factor)
            {
                //Default ViewSetting for Factor Comparisons
                TableViewSetting defaultView = new TableViewSetting("Default View", true, false);

                for (int i = 0; i < this.AllColumns.Count; i++)
                {
                    ColumnVM col = this.AllColumns[i];
                    ColumnSetting setting = new ColumnSetting();

                    setting.ColumnKey = col.ColumnID.ColumnKey;
                    setting.FilterMode = ColumnFilterMode.None;
                    setting.SortDirection = ColumnSortDirection.Descending;
                    setting.IsVisible = col.IsIDColumn || col.ColumnType == TableColumnType.System;
                    setting.ContrastIndex = col.ColumnID.ContrastIndex;

                    // Settings for the current contrast's columns store -1 instead of its index;
                    // other columns keep their own contrast index or null.
                    if (col.ColumnID.ContrastIndex == cc.ContrastIndex)
                    {
                        setting.ContrastIndex = -1;
                    }

                    // ExpressedInAtleastOne_as is shown with an Equals filter on "T", whether or
                    // not it has a contrast index.
                    if (col.ColumnID.ColumnKey == "ExpressedInAtleastOne_as")
                    {
                        setting.IsVisible = true;
                        setting.Filters.Add("T");
                        setting.FilterSelectedModes.Add("Equals");
                    }
                    else if(col.ColumnID.ContrastIndex != null)
                    {
                        string ck = col.ColumnID.ColumnKey;
                        // Group averages, both factor p-values and splice_index_as are shown. Only
                        // the p-value chosen by ExonUseFDR gets a "<" cutoff and an ascending
                        // sort. Example: when ExonUseFDR is true and ExonPFDRCutOff is 0.05,
                        // factor_pval_adj_as gets the filter "0.05".
                        if (ColumnKeys_Analysis.Group_Avg.IsGroupAvgColumn(ck))
                        {
                            setting.IsVisible = true;
                        }
                        else if (ck == "factor_pval_as")
                        {
                            setting.IsVisible = true;
                            if (_tacResult.AlgorithmSetting.ExonUseFDR == false)
                            {
                                setting.Filters.Add(_tacResult.AlgorithmSetting.ExonPCutOff.ToString(Utils.EnglishCulture));
                                setting.FilterSelectedModes.Add("<");
                                setting.SortDirection = ColumnSortDirection.Ascending;
                            }
                        }
                        else if (ck == "factor_pval_adj_as")
                        {
                            setting.IsVisible = true;
                            if (_tacResult.AlgorithmSetting.ExonUseFDR == true)
                            {
                                setting.Filters.Add(_tacResult.AlgorithmSetting.ExonPFDRCutOff.ToString(Utils.EnglishCulture));
                                setting.FilterSelectedModes.Add("<");
                                setting.SortDirection = ColumnSortDirection.Ascending;
                            }
                        }
                        else if (ck == "splice_index_as")
                        {
                            setting.IsVisible = true;
                        }
                    }

                    // Order follows the position in AllColumns, and width comes from the column's
                    // default.
                    setting.ColumnOrderIndex = i;
                    setting.ColumnWidth = col.DefaultWidth;
                    defaultView.Columns.Add(setting);
                }

                settings.Add(defaultView);
            }

            // Used when there is no current contrast or it is not a factor contrast.
            if (settings.Count == 0)
            {
                settings.Add(CreateAllColumnsView("All Columns View"));
            }

            return settings;
        }

        #endregion
        /// <summary>
        /// Handlers are removed before the field is cleared, so the contrast holds no reference to
        /// the disposed table.
        /// </summary>
        protected override void OnDispose()
        {
            if (_currentFactorContrast != null)
            {
                DetachFactorContrastEvents();
                _currentFactorContrast = null;
            }

            base.OnDispose();
        }
    }
}
