/*
 * Extends AltSpliceTCTableVM for an all-conditions table that adds comparison columns between each
 * subgroup of the current factor contrast and its chosen baseline subgroup. LoadColumns builds
 * those extra columns from matching contrasts in AllContrasts, and GetDefaultViewSettings picks a
 * default filtered view. The table subscribes to the factor contrast's inverse and baseline
 * events. On those events, or on a contrast switch, it snapshots the visibility and order of
 * columns tied to other contrasts, reloads, then reapplies the snapshot to the rebuilt columns.
 * Every baseline step is skipped when the current contrast is not a FactorContrastVM.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TACLibrary;
using TACLibrary.Table;
using TACViewerLibrary.AltSplice;
using TACLibrary.Config;
using TACResources.Table;
using TACLibrary.Analysis;

namespace TACViewerLibrary.AllConditions
{
    public class AltSpliceAllConditionsTCTableVM : AltSpliceTCTableVM
    {
        /// <summary>
        /// Current contrast cast to FactorContrastVM. It is null when the contrast is another kind,
        /// and every baseline method then returns early or leaves the base columns untouched.
        /// </summary>
        protected FactorContrastVM _currentFactorContrast;

        public AltSpliceAllConditionsTCTableVM(TACResult tacResult, ITableAccessor tableAccessor, ITableAccessor subTableAccessor, ViewerSetting settings, ContrastVM currentContrast, List<ContrastVM> allContrasts) : 
            base(tacResult, tableAccessor, subTableAccessor, settings, currentContrast, allContrasts)
        {
            TableType = "AllConditions." + TableType;

            _currentFactorContrast = currentContrast as FactorContrastVM;
            // The handlers must later be removed from this same instance, so the field is only
            // reassigned between a detach and an attach.
            AttachFactorContrastEvents();
        }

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
        /// The order matters. The snapshot is taken while the old contrast is still current. The
        /// handlers then move from the old FactorContrastVM to the new one before the base runs.
        /// Finally the snapshot is reapplied against the new contrast's index.
        /// </summary>
        protected override void OnCurrentContrastChanged()
        {
            //Save the baseline column states
            var baseLineColumnSettings = GetBaselineColumnSettings();

            DetachFactorContrastEvents();

            _currentFactorContrast = CurrentContrast as FactorContrastVM;

            AttachFactorContrastEvents();

            base.OnCurrentContrastChanged();

            UpdateBaseLineColumnsVisibility(baseLineColumnSettings);
        }

        /// <summary>
        /// Follows the same snapshot, save, reload and restore sequence as OnBaseLineChanged. The
        /// snapshot must come before Reload(false) because it reads the columns that exist now.
        /// </summary>
        private void OnInverseFactorChanged(object sender, EventArgs e)
        {
            //Save the baseline column states
            var baseLineColumnSettings = GetBaselineColumnSettings();
            Save();            // Save the user settings. size, filtering, sorting settings
            
            Reload(false);
            UpdateBaseLineColumnsVisibility(baseLineColumnSettings);
        }

        /// <summary>
        /// The extra columns built in LoadColumns depend on the baseline. The snapshot lets the
        /// rebuilt ones inherit the previous visibility and order by column key.
        /// </summary>
        private void OnBaseLineChanged(object sender, EventArgs e)
        {
            //Save the baseline column states
            var baseLineColumnSettings = GetBaselineColumnSettings();
            
            Save();        // Save the user settings. size, filtering, sorting settings
            
            Reload(false);

            UpdateBaseLineColumnsVisibility(baseLineColumnSettings);
        }

        /// <summary>
        /// Returns one setting per column bound to a contrast other than the current one, such as
        /// the comparison columns LoadColumns adds, in AllColumns order. It returns null when there
        /// is no factor contrast or contrast list, and an empty list when no such column exists.
        /// </summary>
        private List<ColumnSetting> GetBaselineColumnSettings()
        {
            if (_currentFactorContrast == null || AllContrasts == null)
                return null;

            List<ColumnSetting> baseLineColumnSettings = new List<ColumnSetting>();

            foreach (ColumnVM col in AllColumns)
            {
                if (col.ColumnID.ContrastIndex != null && col.ColumnID.ContrastIndex != _currentFactorContrast.ContrastIndex)
                    baseLineColumnSettings.Add(new ColumnSetting(col, _currentFactorContrast.ContrastIndex));
            }

            return baseLineColumnSettings;
        }

        //Hide all prev Baseline columns and show the new baseline columns
        private void UpdateBaseLineColumnsVisibility(List<ColumnSetting> baseLineColumnSettings)
        {
            // This checks the same condition as GetBaselineColumnSettings. A null snapshot can
            // still reach the loop, for example when switching from a non-factor contrast to a
            // factor one.
            if (_currentFactorContrast == null || AllContrasts == null)
                return;


            foreach (ColumnVM col in AllColumns)
            {
                // Baseline columns...
                if (col.ColumnID.ContrastIndex != null && col.ColumnID.ContrastIndex != _currentFactorContrast.ContrastIndex)
                {
                    // With no snapshot, only the splice_index_as columns of other contrasts are
                    // shown and all others of that kind are hidden.
                    if (baseLineColumnSettings == null || baseLineColumnSettings.Count == 0)
                    {
                        col.IsVisible = col.ColumnID.ColumnKey == "splice_index_as";
                    }
                    else
                    {
                        //Update the visibility only the the columns that were there before the change.
                        ColumnSetting settingsForColumn = baseLineColumnSettings.FirstOrDefault(c => c.ColumnKey == col.ColumnID.ColumnKey);
                        // Matching is by ColumnKey only, and each matched entry is removed, so
                        // repeated keys pair up in order. With two saved fold_change entries, the
                        // first fold_change column takes the first entry and the second column
                        // takes the second. Columns left without an entry keep their current
                        // state.
                        if (settingsForColumn != null)
                        {
                            col.IsVisible = settingsForColumn.IsVisible;
                            col.ColumnOrderIndex = settingsForColumn.ColumnOrderIndex;
                            baseLineColumnSettings.Remove(settingsForColumn);
                        }
                    }
                }
            }
        }        

        /// <summary>
        /// Comparison columns are appended only when a factor contrast, the contrast list, the main
        /// table accessor and a non-empty baseline name all exist. Otherwise, or when no subgroup
        /// name equals BaseLine, the base columns are returned unchanged.
        /// </summary>
        protected override System.Collections.Generic.List<ColumnVM> LoadColumns()
        {
            //Default allconditions table
            List<ColumnVM> columns = base.LoadColumns();

            if (_currentFactorContrast == null || AllContrasts == null || TableAccessor == null || string.IsNullOrEmpty(_currentFactorContrast.BaseLine))
                return columns;

            //Find the baseline subGroupIndex
            int baseLineGroupIndex = -1;
            // Takes the first subgroup whose name equals BaseLine. The string comparison is exact
            // and case-sensitive.
            for (int i = 0; i < _currentFactorContrast.SubGroupCount; i++)
            {
                if (_currentFactorContrast.GetSubGroupName(i) == _currentFactorContrast.BaseLine)
                {
                    baseLineGroupIndex = i;
                    break;
                }
            }

            if (baseLineGroupIndex == -1)
                return columns;
   
            //Add baseline compairsion columns

            //Loops subgroups
            for (int j = 0; j < _currentFactorContrast.SubGroupCount; j++)
            {
                //Loops all the contrasts
                foreach (ContrastVM contrastVM in AllContrasts)
                {
                    // Only contrasts whose ContrastType is the enum's default value are
                    // candidates.
                    if (contrastVM.ContrastType == default(ContrastType))
                    {
                        bool found = false;
                        bool inverse = false;

                        // The baseline can be either side of a stored contrast. Matching with the
                        // baseline index first sets inverse to the opposite of the contrast's
                        // Inverse flag; matching with the subgroup first keeps the flag.
                        if (AllConditionsTCTableVM.Match(_currentFactorContrast, contrastVM, baseLineGroupIndex, j))
                        {
                            found = true;
                            inverse = contrastVM.Inverse == false;
                        }
                        else if (AllConditionsTCTableVM.Match(_currentFactorContrast, contrastVM, j, baseLineGroupIndex))
                        {
                            found = true;
                            inverse = contrastVM.Inverse;
                        }

                        if (found)
                        {
                            //If the user inverse A and B 
                            if (_currentFactorContrast.InverseFactor)
                                inverse = inverse == false;

                            // Example: with subgroups A, B, C and baseline B, the names are "A vs
                            // B" and "C vs B". With InverseFactor set they become "B vs A" and "B
                            // vs C", and inverse is flipped to match.
                            string comparisonName = _currentFactorContrast.InverseFactor ? _currentFactorContrast.BaseLine + " vs " + _currentFactorContrast.GetSubGroupName(j) : _currentFactorContrast.GetSubGroupName(j) + " vs " + _currentFactorContrast.BaseLine;

                            // fold_change is looked up in the main table and the four _as keys in
                            // the sub table. Keys that are missing for this contrast are skipped
                            // without error.
                            AddOtherContrastColumnIfExist(columns, "fold_change", contrastVM.ContrastIndex, comparisonName, inverse, false);
                            AddOtherContrastColumnIfExist(columns, "fold_change_as", contrastVM.ContrastIndex, comparisonName, inverse, true);
                            AddOtherContrastColumnIfExist(columns, "splice_index_as", contrastVM.ContrastIndex, comparisonName, inverse, true);
                            AddOtherContrastColumnIfExist(columns, "contrast_pval_as", contrastVM.ContrastIndex, comparisonName, inverse, true);
                            AddOtherContrastColumnIfExist(columns, "contrast_pval_adj_as", contrastVM.ContrastIndex, comparisonName, inverse, true);

                            // Stops at the first matching contrast, so each subgroup gets at most
                            // one set of comparison columns.
                            break;
                        }
                    }
                }
            }

            return columns;
        }

        /// <summary>
        /// Looks the column up by key plus contrast index, in the sub table for sub-row columns and
        /// in the main table otherwise, and adds it only if found. The header is the comparison
        /// name, then " Exon " for sub-row columns or a space otherwise, then the table's column
        /// name. Sub-row columns also get ColorIndex 1.
        /// </summary>
        private void AddOtherContrastColumnIfExist(List<ColumnVM> columns, string colKey, int contrastIndex, string comparisonName, bool inverse, bool subRowColumn)
        {
            ITableAccessor table = subRowColumn ? SubTableAccessor : TableAccessor;
            if (table == null)
                return;

            ColumnInfo info = table.GetColumnInfo(new ColumnIdentifier(colKey, contrastIndex), false);
            
            if (info != null)
            {
                if (subRowColumn)
                {
                    columns.Add(new SubRowColumnVM(table, info, comparisonName + " Exon " + info.ColumnName, CopyColumn, AllContrasts, inverse) { ColorIndex = 1 });
                }
                else
                {
                    columns.Add(new ColumnVM(table, info, comparisonName + " " + info.ColumnName, CopyColumn, AllContrasts, inverse));
                }
            }
        }

        /// <summary>
        /// A Default View is built only when the current contrast is OneWayDisjoinedStatistics. For
        /// any other type, or no contrast, the single view returned is the All Columns View.
        /// </summary>
        protected override System.Collections.Generic.List<TableViewSetting> GetDefaultViewSettings()
        {
            List<TableViewSetting> views = new List<TableViewSetting>();
            ContrastVM factorContrast = CurrentContrast;

            if (factorContrast != null && factorContrast.ContrastType == ContrastType.OneWayDisjoinedStatistics)
            {
                TableViewSetting view = new TableViewSetting("Default View", true, false); 

                for (int j = 0; j < AllColumns.Count; j++)
                {
                    ColumnVM colDesc = AllColumns[j];

                    ColumnSetting colSetting = new ColumnSetting();
                    colSetting.ColumnKey = colDesc.ColumnID.ColumnKey;
                    // Every column starts with Remove filter mode and descending sort, and is
                    // hidden unless it is an ID or flag column. The branches below only turn
                    // visibility on and add filters.
                    colSetting.FilterMode = ColumnFilterMode.Remove;
                    colSetting.SortDirection = ColumnSortDirection.Descending;
                    colSetting.IsVisible = colDesc.IsIDColumn || colDesc.ColumnType == TableColumnType.FlagColumn; //All ID columns should be visible
                    colSetting.ContrastIndex = colDesc.ColumnID.ContrastIndex; //Match the contrast index

                    //For all conditions view focus on the main comparision contrastType
                    if (colDesc.ColumnID.ContrastIndex == factorContrast.ContrastIndex)
                        colSetting.ContrastIndex = -1;

                    // The two expression flag columns are tested before the contrast checks, so
                    // they are shown and filtered to "T" whatever contrast they belong to.
                    if (colDesc.ColumnID.ColumnKey == "ExpressedInBoth")
                    {
                        colSetting.IsVisible = true;
                        colSetting.Filters.Add("T");
                        colSetting.FilterSelectedModes.Add("Equals");
                    }
                    else if (colDesc.ColumnID.ColumnKey == "ExpressedInAtleastOne_as")
                    {
                        colSetting.IsVisible = true;
                        colSetting.Filters.Add("T");
                        colSetting.FilterSelectedModes.Add("Equals");
                    }
                    else if (colDesc.ColumnID.ContrastIndex == null)
                    {
                        //Default show all gene columns
                        if (colDesc.ColumnID.ColumnKey == "GeneSymbol" ||
                            colDesc.ColumnID.ColumnKey == "Description" ||
                            colDesc.ColumnID.ColumnKey == "Group" ||
                            colDesc.ColumnID.ColumnKey == "TargetBuckets")
                            colSetting.IsVisible = true;
                    }
                    else
                    {
                        if (ColumnKeys_Analysis.Group_Avg.IsGroupAvgColumn(colDesc.ColumnID.ColumnKey) && colDesc.IsSubRowColumn)
                        {
                                colSetting.IsVisible = true; //Show all the discriptive group columns
                        }
                        else if (colDesc.ColumnID.ColumnKey == "factor_pval_as")
                        {
                            colSetting.IsVisible = true;
                            // GeneUseFDR decides which of the two p-value columns gets a "<"
                            // filter and ascending sort. When it is false, the raw p-value is
                            // compared against GenePCutOff; when it is true, the adjusted p-value
                            // is compared against GenePFDRCutOff. The other column stays visible
                            // but unfiltered.
                            if (!_tacResult.AlgorithmSetting.GeneUseFDR)
                            {
                                colSetting.Filters.Add(_tacResult.AlgorithmSetting.GenePCutOff.ToString(Utils.EnglishCulture));
                                colSetting.FilterSelectedModes.Add("<");
                                colSetting.SortDirection = ColumnSortDirection.Ascending;
                            }
                        }
                        else if (colDesc.ColumnID.ColumnKey == "factor_pval_adj_as")
                        {
                            colSetting.IsVisible = true;
                            if (_tacResult.AlgorithmSetting.GeneUseFDR)
                            {
                                colSetting.Filters.Add(_tacResult.AlgorithmSetting.GenePFDRCutOff.ToString(Utils.EnglishCulture));
                                colSetting.FilterSelectedModes.Add("<");
                                colSetting.SortDirection = ColumnSortDirection.Ascending;
                            }
                        }
                        else if (colDesc.ColumnID.ColumnKey == "splice_index_as")
                            colSetting.IsVisible = true;
                    }

                    colSetting.ColumnOrderIndex = j;
                    colSetting.ColumnWidth = colDesc.DefaultWidth;
                    view.Columns.Add(colSetting);
                }
                views.Add(view);
            }


            if (views.Count == 0)
                views.Add(CreateAllColumnsView("All Columns View"));

            return views;
        }

        /// <summary>
        /// Unsubscribes from the factor contrast so its events no longer call into this table, then
        /// lets the base class dispose.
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
