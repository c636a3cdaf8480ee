/*
 * Extends the TC table for a factor contrast by adding columns from pairwise contrasts. For each
 * subgroup of the current factor contrast, it finds a pairwise contrast comparing that subgroup
 * with the baseline subgroup. It then appends that contrast's fold change and p-value columns,
 * labelled "subgroup vs baseline". The table subscribes to the factor contrast's inverse and
 * baseline change events; each event saves, reloads, then hides every other-contrast column except
 * fold_change. The default view for a factor contrast shows ID, annotation, group average, p-value
 * and fold change columns, with a cutoff filter on one p-value; other contrasts get an all-columns
 * view.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using TACLibrary;
using TACLibrary.Analysis;
using TACLibrary.Config;
using TACLibrary.Table;

using TACResources.Graph;
using TACResources.Table;

using TACViewerLibrary.TC;

namespace TACViewerLibrary.AllConditions
{
    public class AllConditionsTCTableVM : TCTableVM
    {
        /// <summary>
        /// The current contrast as a FactorContrastVM, or null when it is not one; a null value
        /// makes the event wiring, the extra columns and the visibility update do nothing.
        /// </summary>
        protected FactorContrastVM _currentFactorContrast;

        public AllConditionsTCTableVM(TACResult tacResult, ITableAccessor tableAccessor, ViewerSetting settings, ContrastVM currentContrast, List<ContrastVM> allContrasts)
            : base(tacResult, tableAccessor, settings, currentContrast, allContrasts)
        {
            // Prefixing the inherited type string with "AllConditions." keeps this table's type
            // distinct from the plain TC table's.
            this.TableType = "AllConditions." + TableType;
            _currentFactorContrast = currentContrast as FactorContrastVM;

            AttachFactorContrastEvents();
        }

        #region FactorContrast Events & Methods

        /// <summary>
        /// Both events are wired together, and the same instance must later be passed to the detach
        /// method, so the field must not be reassigned between attach and detach.
        /// </summary>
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
        /// The old contrast is detached before the field is reassigned; otherwise the previous
        /// contrast would keep calling this table's handlers. Visibility is adjusted after the base
        /// call so it acts on the columns that result from the switch.
        /// </summary>
        protected override void OnCurrentContrastChanged()
        {
            DetachFactorContrastEvents();
            _currentFactorContrast = this.CurrentContrast as FactorContrastVM;
            AttachFactorContrastEvents();
            base.OnCurrentContrastChanged();

            UpdateBaseLineColumnsVisibility();
        }

        /// <summary>
        /// Settings are saved before the reload, so the current layout is not lost, and visibility
        /// is reapplied afterwards. OnBaseLineChanged follows the same three steps.
        /// </summary>
        private void OnInverseFactorChanged(object sender, EventArgs e)
        {
            this.Save();
            Reload();

            UpdateBaseLineColumnsVisibility();
        }
        private void OnBaseLineChanged(object sender, EventArgs e)
        {
            this.Save();
            Reload();

            UpdateBaseLineColumnsVisibility();
        }

        /// <summary>
        /// Only columns bound to a contrast other than the current one are touched; each stays
        /// visible only if its key is "fold_change". For example, another contrast's contrast_pval
        /// column is hidden and its fold_change column is shown. Columns with no contrast index, or
        /// with the current contrast's index, keep their state.
        /// </summary>
        private void UpdateBaseLineColumnsVisibility()
        {
            if (_currentFactorContrast == null || this.AllContrasts == null) return;

            foreach (ColumnVM col in this.AllColumns)
            {
                if (col.ColumnID.ContrastIndex != null && col.ColumnID.ContrastIndex != _currentFactorContrast.ContrastIndex)
                {
                    col.IsVisible = col.ColumnID.ColumnKey == "fold_change";
                }
            }
        }

        /// <summary>
        /// Returns the base columns unchanged when there is no factor contrast, no contrast list,
        /// no accessor, or an empty baseline, and also when the baseline matches no subgroup name.
        /// </summary>
        protected override List<ColumnVM> LoadColumns()
        {
            List<ColumnVM> columns = base.LoadColumns();
            
            if (_currentFactorContrast == null || this.AllContrasts == null || TableAccessor == null || string.IsNullOrEmpty(_currentFactorContrast.BaseLine)) return columns;

            //Find the _currentFactorContrast g1 and g2 and find other contrasts which contain the same g1 & g2
            //Find the base line index
            int baseIndex = -1;
            // Takes the first subgroup whose name equals BaseLine.
            for (int i = 0; i < _currentFactorContrast.SubGroupCount; i++)
            {
                if (_currentFactorContrast.GetSubGroupName(i) == _currentFactorContrast.BaseLine)
                {
                    baseIndex = i;
                    break;
                }
            }
            if (baseIndex == -1) return columns;

            // Every subgroup is tried, including the baseline itself, and the first matching
            // pairwise contrast wins because of the break. Each subgroup therefore adds at most
            // one contrast's set of columns.
            for (int i = 0; i < _currentFactorContrast.SubGroupCount; i++)
            {
                foreach (ContrastVM col in this.AllContrasts)
                {
                    if (col.ContrastType != ContrastType.Pairwise) continue;

                    bool isSameComparison = false;
                    bool inverse = false;
                    // When the pairwise contrast has the baseline as its first group and subgroup
                    // i as its second, its direction is opposite to "i vs baseline", so its
                    // Inverse flag is negated. In the reverse order the flag is kept as it is.
                    if (Match(_currentFactorContrast, col, baseIndex, i))
                    {
                        isSameComparison = true;
                        inverse = !col.Inverse;
                    }
                    else if (Match(_currentFactorContrast, col, i, baseIndex))
                    {
                        isSameComparison = true;
                        inverse = col.Inverse;
                    }

                    if(isSameComparison)
                    {
                        // InverseFactor flips both the inverse flag and the label order, so the
                        // values and the label stay consistent.
                        if (_currentFactorContrast.InverseFactor) inverse = !inverse;

                        // Example: with baseline "Ctrl" and subgroup "Drug", the label is "Drug vs
                        // Ctrl", or "Ctrl vs Drug" when InverseFactor is set.
                        string comparisonName = _currentFactorContrast.InverseFactor ? string.Concat(_currentFactorContrast.BaseLine, " vs ", _currentFactorContrast.GetSubGroupName(i)) : string.Concat(_currentFactorContrast.GetSubGroupName(i), " vs ", _currentFactorContrast.BaseLine);
                        AddOtherContrastColumnIfExist(columns, "fold_change", col.ContrastIndex, comparisonName, inverse, false);
                        AddOtherContrastColumnIfExist(columns, "contrast_pval", col.ContrastIndex, comparisonName, inverse, false);
                        AddOtherContrastColumnIfExist(columns, "contrast_pval_adj", col.ContrastIndex, comparisonName, inverse, false);
                        break;
                    }
                }
            }

            return columns;
        }

        /// <summary>
        /// Nothing is added when the chosen accessor is null or has no column for this key and
        /// contrast index. The header is the comparison name followed by the column's own name, and
        /// sub-row columns get ColorIndex 1. Every call in this class passes false, so only the
        /// main accessor is used.
        /// </summary>
        private void AddOtherContrastColumnIfExist(List<ColumnVM> columns, string colKey,  int contrastIndex, string comparisonName, bool inverse, bool subRowColumn)
        {
            ITableAccessor accessor = subRowColumn ? SubTableAccessor : TableAccessor;
            if (accessor == null) return;

            ColumnInfo col2 = accessor.GetColumnInfo(new ColumnIdentifier(colKey, contrastIndex), false);
            if (col2 != null)
            {
                if (subRowColumn)
                {
                    columns.Add(new SubRowColumnVM(accessor, col2, string.Concat(comparisonName, " ", col2.ColumnName), CopyColumn, AllContrasts, inverse)
                    {
                        ColorIndex = 1
                    });
                }
                else
                {
                    columns.Add(new ColumnVM(accessor, col2, string.Concat(comparisonName, " ", col2.ColumnName), CopyColumn, AllContrasts, inverse));
                }
            }
        }

        /// <summary>
        /// True when the pairwise contrast's groups 0 and 1 have the same names as the factor's
        /// subgroups g1 and g2, and the same sample index sets.
        /// </summary>
        public static bool Match(FactorContrastVM factorContrast, ContrastVM contrast, int g1, int g2)
        {
            if (contrast.GetSubGroupName(0) != factorContrast.GetSubGroupName(g1) || contrast.GetSubGroupName(1) != factorContrast.GetSubGroupName(g2)) return false;

            return Match(contrast.GetSubGroupIndices(0), factorContrast.GetSubGroupIndices(g1)) && Match(contrast.GetSubGroupIndices(1), factorContrast.GetSubGroupIndices(g2));
        }

        /// <summary>
        /// Compares by length and membership only, ignoring order; for example {1,2,3} and {3,1,2}
        /// match. Because duplicates are not counted, {1,1,2} and {1,2,2} also match.
        /// </summary>
        public static bool Match(int[] a, int[] b)
        {
            if (a.Length != b.Length) return false;
            
            var set = new HashSet<int>(a);
            foreach(int ind  in b)
            {
                if (!set.Contains(ind)) return false;
            }
            return true;
        }

        #endregion

        #region View Settings

        /// <summary>
        /// A custom default view is built only for a factor contrast, with one setting per column
        /// in AllColumns order. Every column starts hidden, with no filter and a descending sort,
        /// unless it is an ID or system column.
        /// </summary>
        protected override List<TableViewSetting> GetDefaultViewSettings()
        {
            List<TableViewSetting> settings = new List<TableViewSetting>();

            var cc = this.CurrentContrast;
            bool hasPValue = _tacResult.HasPValue;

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

                    // Settings for the current contrast's columns store -1 instead of that
                    // contrast's index. Other contrasts keep their index, and columns with no
                    // contrast keep null.
                    if (col.ColumnID.ContrastIndex == cc.ContrastIndex)
                    {
                        setting.ContrastIndex = -1;
                    }

                    // Columns with no contrast index are shown only for the four annotation keys
                    // below.
                    if (col.ColumnID.ContrastIndex == null)
                    {
                        switch (col.ColumnID.ColumnKey)
                        {
                            case "GeneSymbol":
                            case "Description":
                            case "Group":
                            case "TargetBuckets":
                                setting.IsVisible = true;

                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        string ck = col.ColumnID.ColumnKey;
                        // Group average columns are always shown, and both factor p-value columns
                        // are shown when the result has p-values. Only the p-value chosen by
                        // GeneUseFDR gets a "<" cutoff filter and an ascending sort.
                        if (ColumnKeys_Analysis.Group_Avg.IsGroupAvgColumn(ck))
                        {
                            setting.IsVisible = true;
                        }
                        else if (hasPValue && ck == "factor_pval")
                        {
                            setting.IsVisible = true;
                            // Example: GeneUseFDR is false and GenePCutOff is 0.05, so factor_pval
                            // gets the filter "0.05" with "<". factor_pval_adj is shown without a
                            // filter. The number is formatted with Utils.EnglishCulture.
                            if (_tacResult.AlgorithmSetting.GeneUseFDR == false)
                            {
                                setting.Filters.Add(_tacResult.AlgorithmSetting.GenePCutOff.ToString(Utils.EnglishCulture));
                                setting.FilterSelectedModes.Add("<");
                                setting.SortDirection = ColumnSortDirection.Ascending;
                            }
                        }
                        else if (hasPValue && ck == "factor_pval_adj")
                        {
                            setting.IsVisible = true;
                            if (_tacResult.AlgorithmSetting.GeneUseFDR == true)
                            {
                                setting.Filters.Add(_tacResult.AlgorithmSetting.GenePFDRCutOff.ToString(Utils.EnglishCulture));
                                setting.FilterSelectedModes.Add("<");
                                setting.SortDirection = ColumnSortDirection.Ascending;
                            }
                        }
                        else if (ck == "fold_change")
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
        /// Event handlers are removed before the field is cleared, so the contrast holds no
        /// reference to a disposed table.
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
