/*
 * Builds the table view model for alternative-splicing transcript clusters on top of the TC table.
 * The constructor tags the table type with the result's array type and reads the event algorithm's
 * name, score and ID column keys from the algorithm settings. LoadRows keeps only parent rows that
 * have sub-rows. GetDefaultViewSettings supplies one default view, which GetDefaultAltSpliceView
 * builds from AllColumns. That view shows ID, list and gene annotation columns plus a chosen set
 * of current-contrast columns, with cut-off filters and a sort taken from the algorithm settings.
 */
using System.Collections.Generic;
using System.Linq;

using TACLibrary;
using TACLibrary.Analysis;
using TACLibrary.Config;
using TACLibrary.Table;
using TACResources.Table;

using TACViewerLibrary.TC;

namespace TACViewerLibrary.AltSplice
{
    public class AltSpliceTCTableVM : TCTableVM
    {
        /// <summary>
        /// Prefix of TableType: the constructor appends "." and the result's array type, so each
        /// array type gets its own table type string.
        /// </summary>
        public const string ALT_SPLICE_TC_TABLE_TYPE = "AltSpliceTCContrastTableType";
        /// <summary>
        /// These three keys are filled by the constructor through out parameters.
        /// GetDefaultAltSpliceView matches columns against them to show the event name column and
        /// to show and sort by the event score column.
        /// </summary>
        private readonly string _eventScoreColKey;
        private readonly string _eventIDColKey;
        private readonly string _eventNameColKey;
        public AltSpliceTCTableVM(TACResult tacResult, ITableAccessor tableAccessor, ITableAccessor subTableAccessor, ViewerSetting settings, ContrastVM currentContrast, List<ContrastVM> allContrasts)
            :base(tacResult, tableAccessor, settings, currentContrast, allContrasts)
        {
            // Only the main accessor is passed to the base constructor, so the sub-table accessor
            // has to be stored here.
            SubTableAccessor = subTableAccessor;
            TableType = ALT_SPLICE_TC_TABLE_TYPE + "." + tacResult.ArrayType;
            // The out parameters assign readonly fields directly, which C# allows only inside a
            // constructor.
            _tacResult.AlgorithmSetting.GetEventAlgorithmColumnKeys(out _eventNameColKey, out _eventScoreColKey, out _eventIDColKey);
        }

        /// <summary>
        /// Keeps only ParentRowVM rows whose FullSubRows has at least one entry. Plain rows and
        /// parents with an empty FullSubRows are dropped, so an empty base result gives an empty
        /// array.
        /// </summary>
        protected override RowVM[] LoadRows()
        {
            var rows = base.LoadRows();
            var pRows = new List<RowVM>();
            foreach (RowVM row in rows)
            {
                if (row is ParentRowVM)
                {
                    var pRow = row as ParentRowVM;
                    if (pRow.FullSubRows.Length > 0)
                        pRows.Add(row);
                }
            }

            return pRows.ToArray();
        }

        /// <summary>
        /// Creates one ColumnSetting per entry of AllColumns, in the same order (ColumnOrderIndex =
        /// i) and at the column's default width. Each setting starts unfiltered and unsorted; the
        /// branches below switch on visibility and add filters and a sort.
        /// </summary>
        protected TableViewSetting GetDefaultAltSpliceView(string viewName = "Alt-Spliced Genes (Default)")
        {
            int? currentContrastIndex = CurrentContrastIndex;
            var altView = new TableViewSetting(viewName, true, false);
            bool hasPvalue = _tacResult.HasPValue;
            for (int i = 0; i < AllColumns.Count; i++)
            {
                ColumnVM header = AllColumns[i];
                var setting = new ColumnSetting();
                setting.ColumnKey = header.ColumnID.ColumnKey;
                setting.FilterMode = ColumnFilterMode.NoFilter;
                setting.SortDirection = ColumnSortDirection.None;
                // Starting visibility: ID columns and list-type columns are shown and every other
                // column is hidden unless a branch below turns it on.
                setting.IsVisible = header.IsIDColumn || header.ColumnType == TableColumnType.List;
                setting.ContrastIndex = header.ColumnID.ContrastIndex;

                // Columns without a contrast index are per-gene columns, and only these three
                // annotation keys are turned on among them.
                if (header.ColumnID.ContrastIndex == null)
                {
                    switch (header.ColumnID.ColumnKey)
                    {
                        case "GeneSymbol":
                        case "Description":
                        case "Group":
                            setting.IsVisible = true;
                            break;
                    }
                }
                else if (header.ColumnID.ContrastIndex == currentContrastIndex)
                {
                    if (header.ColumnID.ColumnKey == "fold_change" || header.ColumnID.ColumnKey == _eventNameColKey)
                    {
                        setting.IsVisible = true;
                    }
                    else if (CurrentContrast != null && CurrentContrast.ContrastType == ContrastType.Splicing
                        && ColumnKeys_Analysis.SubContrast_SplicingIndex.IsSubContrastSplicingIndexColumn(header.ColumnID.ColumnKey))
                    {
                        setting.IsVisible = true;
                    }
                    else if (header.ColumnID.ColumnKey == "splice_index_as")
                    {
                        setting.IsVisible = true;
                        // Adds a paired filter on both sides of zero, formatted with
                        // Utils.EnglishCulture so the text does not depend on the current culture.
                        // With a cut-off of 2 this gives "2" with ">" and "-2" with "<". Filters
                        // and FilterSelectedModes are parallel lists, so each value and its mode
                        // are added together.
                        setting.Filters.Add(_tacResult.AlgorithmSetting.ExonSICutOff.ToString(Utils.EnglishCulture));
                        setting.FilterSelectedModes.Add(">");
                        setting.Filters.Add("-" + _tacResult.AlgorithmSetting.ExonSICutOff.ToString(Utils.EnglishCulture));
                        setting.FilterSelectedModes.Add("<");
                    }
                    else if (header.ColumnID.ColumnKey == "contrast_pval_as")
                    {
                        // The raw p-value column is shown only when the result has p-values, and
                        // it is filtered only when FDR is not used. It becomes the ascending sort
                        // only if no event score column exists; otherwise the score column
                        // supplies the sort.
                        if (hasPvalue)
                        {
                            setting.IsVisible = true;
                            if (!_tacResult.AlgorithmSetting.ExonUseFDR)
                            {
                                setting.Filters.Add(_tacResult.AlgorithmSetting.ExonPCutOff.ToString(Utils.EnglishCulture));
                                setting.FilterSelectedModes.Add("<");

                                if (!AllColumns.Any(c => c.ColumnID.ColumnKey == _eventScoreColKey))
                                {
                                    setting.SortDirection = ColumnSortDirection.Ascending;
                                }
                            }
                        }
                    }
                    else if (header.ColumnID.ColumnKey == "contrast_pval_adj_as")
                    {
                        if (hasPvalue)
                        {
                            setting.IsVisible = true;
                            // Mirrors the raw p-value case: the adjusted p-value is filtered, and
                            // sorted when there is no score column, only when FDR is used.
                            if (_tacResult.AlgorithmSetting.ExonUseFDR)
                            {
                                setting.Filters.Add(_tacResult.AlgorithmSetting.ExonPFDRCutOff.ToString(Utils.EnglishCulture));
                                setting.FilterSelectedModes.Add("<");
                                if (!AllColumns.Any(c => c.ColumnID.ColumnKey == _eventScoreColKey))
                                {
                                    setting.SortDirection = ColumnSortDirection.Ascending;
                                }
                            }
                        }
                    }
                    else if (header.ColumnID.ColumnKey == "ExpressedInBoth")
                    {
                        setting.IsVisible = true;
                        // Both expression flag columns are filtered to rows whose value equals
                        // "T".
                        setting.Filters.Add("T");
                        setting.FilterSelectedModes.Add("Equals");
                    }
                    else if (header.ColumnID.ColumnKey == "ExpressedInAtleastOne_as")
                    {
                        setting.IsVisible = true;
                        setting.Filters.Add("T");
                        setting.FilterSelectedModes.Add("Equals");
                    }
                    else if(header.ColumnID.ColumnKey == _eventScoreColKey)
                    {
                        setting.IsVisible = true;
                        // A Cosi event score sorts ascending and any other event algorithm sorts
                        // descending.
                        if(_tacResult.AlgorithmSetting.EventAlgorithmOption == EventAlgorithmOption.Cosi)
                        {
                            setting.SortDirection = ColumnSortDirection.Ascending;
                        }
                        else
                        {
                            setting.SortDirection = ColumnSortDirection.Descending;
                        }
                    }
                    // Every current-contrast column, whichever branch matched or none, ends with
                    // ContrastIndex -1, replacing the index copied from the header above.
                    setting.ContrastIndex = -1;
                }

                setting.ColumnOrderIndex = i;
                setting.ColumnWidth = header.DefaultWidth;
                altView.Columns.Add(setting);
            }
            return altView;
        }

        /// <summary>
        /// The returned list always holds exactly one view, the alt-splice default.
        /// </summary>
        protected override List<TableViewSetting> GetDefaultViewSettings()
        {
            var setting = new List<TableViewSetting>();
            var altDefaultView = GetDefaultAltSpliceView();
            setting.Add(altDefaultView);
            return setting;
        }
    }
}
