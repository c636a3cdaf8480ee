/*
 * Builds the TC contrast table: extra expression columns, row actions, toolbar buttons for
 * annotations and gene lists, and a default column view for the current contrast. The overrides
 * here load columns, list and run row actions, export, pick cell backgrounds and supply default
 * views. Each one adds to or falls back on the base behaviour. Gene list work goes through
 * GeneListHelper and the result's GeneListManager, and annotation customisation goes through a
 * dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TACLibrary;
using TACLibrary.Analysis;
using TACLibrary.Annotation;
using TACLibrary.Config;
using TACLibrary.GeneList;
using TACLibrary.Table;
using TACResources;
using TACResources.Table;
using TACResources.ViewModels;
using TACViewerLibrary.Annotations;
using TACViewerLibrary.Export;
using TACViewerLibrary.GeneList;
using FolderBrowserDialog = System.Windows.Forms.FolderBrowserDialog;
using IContainer = System.ComponentModel.IContainer;

namespace TACViewerLibrary.TC
{
    public class TCTableVM : ContrastTableVM
    {
        /// <summary>
        /// This is combined with the result's array type to form the table type key passed to the
        /// base, that is "TCContrastTableType." followed by the array type.
        /// </summary>
        public const string TC_TABLE_TYPE = "TCContrastTableType";
        protected readonly TACResult _tacResult;

        public TCTableVM(
            TACResult tacResult,
            ITableAccessor tableAccessor,
            ViewerSetting settings,
            ContrastVM currentContrast,
            List<ContrastVM> allContrasts)
            : base(TC_TABLE_TYPE + "." + tacResult.ArrayType, settings, currentContrast, allContrasts)
        {
            _tacResult = tacResult;
            this.TableAccessor = tableAccessor;

            // The button factory methods are registered here rather than created buttons.
            CustomButtons.Add(GetCustomizeAnnotationButton);
            CustomButtons.Add(GetGeneListButton);
        }

        protected override void ExportTable(bool allRows, bool allColumns)
        {
            // Exports columns only, using the caller's choice of all rows and all columns; the
            // remaining arguments are passed as null or false.
            TableExporter.Export(this, _tacResult, null, false, allRows, allColumns, ExportColumnOption.ColumnsOnly, false, false, false, false, false);
        }

        protected override List<ColumnVM> LoadColumns()
        {
            // Starts from the base column list and appends derived columns to it.
            List<ColumnVM> columns = base.LoadColumns();
            ContrastVM contrast = this.CurrentContrast;
            // Derived columns are added only when there is a base list, a current contrast and a
            // table accessor; otherwise the list is returned as it came from the base.
            if (columns != null && contrast != null && this.TableAccessor != null)
            {
                int contrastIndex = contrast.ContrastIndex;

                int subGroupCount = contrast.SubGroupCount;
                // Expression columns apply only to contrasts with at least two subgroups.
                if (subGroupCount >= 2)
                {
                    string[] keys = new string[subGroupCount];
                    string[] keysExpButNotAs = new string[subGroupCount];
                    // Just pre-generate the keys to the GroupX_expressed column
                    for (int i = 0; i < subGroupCount; i++)
                    {
                        // Example: with 3 subgroups, the keys are group1_expressed to
                        // group3_expressed, and the sub-row keys are group1_expressed_as to
                        // group3_expressed_as.
                        keys[i] = $"group{i + 1}_expressed";
                        keysExpButNotAs[i] = $"group{i + 1}_expressed_as";
                    }
                    // The derived column is added only if every group key exists for this contrast
                    // index in the main table.
                    if (HasColumns(keys, this.TableAccessor, contrastIndex))
                    {
                        // Two subgroups give the "Both" header, and three or more give the "All"
                        // header.
                        string header = (subGroupCount == 2) ? "Expressed in Both Conditions" : "Expressed in All Conditions";
                        columns.Add(
                            new IsExpressedColumnVM(TableAccessor, "ExpressedInBoth", header, contrastIndex, true, CopyColumn, this.AllContrasts, keys));
                    }
                    // The sub-row keys are checked against the sub-table, and the column is
                    // skipped when there is no sub-table.
                    if (this.SubTableAccessor != null && HasColumns(keysExpButNotAs, this.SubTableAccessor, contrastIndex))
                    {
                        string expInOneHeader = "Exon Expressed in At least One Condition";
                        columns.Add(
                            new IsExpressedSubRowColumnVM(this.SubTableAccessor, "ExpressedInAtleastOne_as", expInOneHeader, contrastIndex, false, CopyColumn, this.AllContrasts, keysExpButNotAs)
                                {
                                    ColorIndex = 1
                                });
                    }
                }
            }
            return columns;
        }

        /// <summary>
        /// Returns false at the first key that has no column for the given contrast index.
        /// </summary>
        static bool HasColumns(string[] keys, ITableAccessor tableAccessor, int contrastIndex)
        {
            for (int i = 0; i < keys.Length; i++)
            {
                if (!tableAccessor.HasColumn(new ColumnIdentifier(keys[i], contrastIndex)))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Actions are ordered as external lookups, sequence copy, gene list edits, then the base
        /// actions, with null entries yielded between the groups.
        /// </summary>
        protected override IEnumerable<TableRowAction> GetRowActions()
        {
            yield return new TableRowAction("Search NCBI Entrez Databases");
            yield return new TableRowAction("Search NCBI Gene Database");
            yield return new TableRowAction("Search Ensembl Databases");
            yield return new TableRowAction("View in UCSC Genome Browser");
            yield return new TableRowAction("Search NetAffx");

            yield return null;
            yield return new TableRowAction("Copy DNA Sequence (5' to 3')");

            yield return null;
            yield return new TableRowAction("Add selected row(s) to Gene List");
            yield return new TableRowAction("Remove selected row(s) from Gene List");

            yield return null;
            foreach (var action in base.GetRowActions())
                yield return action;
        }

        public override void ExecuteTableRowAction(RowVM row, TableRowAction action)
        {
            if (row == null || action == null)
                return;

            // Actions are matched by exact text, so these strings must stay identical to those
            // yielded in GetRowActions. Both gene list actions work on the current selection, not
            // only on the row passed in.
            if (action.ActionString == "Add selected row(s) to Gene List")
            {
                AddOrRemoveSelectionFromGeneList(false);
                return;
            }
            if (action.ActionString == "Remove selected row(s) from Gene List")
            {
                AddOrRemoveSelectionFromGeneList(true);
                return;
            }
            // ExternalLinkHelper returns true when it has handled the action, using the result's
            // genome version; anything it does not handle falls through to the base.
            if (ExternalLinkHelper.HandleTableRowAction(row, action.ActionString, TableAccessor, _tacResult.GenomeVersion))
                return;

            base.ExecuteTableRowAction(row, action);
        }

        /// <summary>
        /// This button allows the user to apply an external annotation file
        /// to their results.
        /// </summary>
        protected FrameworkElement GetCustomizeAnnotationButton()
        {
            return new Button()
            {
                Content = "Customize Annotations",
                Command = new GenericCommand(this.OnCustomizeAnnotations),
                Margin = new Thickness(5, 4, 0, 0),
                Height = 20,
                VerticalAlignment = VerticalAlignment.Center
            };
        }

        protected FrameworkElement GetGeneListButton()
        {
            // The gene list menu opens below the button.
            var button = new DropDownButton() { Margin = new Thickness(5, 4, 0, 0), Height = 20, Content = "Gene List" };
            var menu = new ContextMenu();
            menu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            menu.Items.Add(new MenuItem()
            {
                Header = "Save Current Table as Gene List",
                Command = new GenericCommand(this.SaveGeneList)
            });
            // One command serves both add and remove, and CommandParameter tells them apart.
            var command = new GenericCommand<bool>(this.AddOrRemoveSelectionFromGeneList);
            // false: add to gene list
            menu.Items.Add(new MenuItem() { Header = "Add Selected Row(s) to Gene List", Command = command, CommandParameter = false });
            // true: remove from gene list
            menu.Items.Add(new MenuItem() { Header = "Remove Selected Row(s) from Gene List", Command = command, CommandParameter = true });
            menu.Items.Add(new MenuItem()
            {
                Header = "Filter Table by Gene List",
                Command = new GenericCommand(this.FilterByGeneList)
            });
            button.ContextMenu = menu;
            return button;
        }

        private void FilterByGeneList()
        {
            // Nothing happens once the table is disposed.
            if (this.Disposed) return;
            TACResultGeneList entry = GeneListHelper.SelectGeneList(_tacResult, Settings, "Filter Table by Gene List");
            // If no list is chosen, the table is left unchanged.
            if (entry == null) return;
            if (entry.Info.Count == 0)
            {
                DialogService.Instance.ShowMessage(string.Format("There are no genes associated with the selected gene list \"{0}\".", entry.Info.Name), null);
                return;
            }
            // Gene list entries are row indexes, so they are mapped to row IDs through the table's
            // ID column.
            var idColumn = this.TableAccessor.GetColumn<string>(new ColumnIdentifier(TableAccessor.IDColumnKey), false);
            HashSet<string> ids = new HashSet<string>();
            foreach (int rowIndex in entry.GetRows())
            {
                string id;
                // Rows without an ID value are skipped, and repeated IDs collapse into one entry
                // in the set.
                if (idColumn.TryGetValue(rowIndex, out id))
                    ids.Add(id);
            }
            // If no ID is found, the table stays unfiltered and no message is shown.
            if (ids.Count > 0)
                base.OnFilterByIDs(ids);
        }

        private void AddOrRemoveSelectionFromGeneList(bool remove)
        {
            // GeneListHelper gets the currently selected rows; true removes them from a gene list
            // and false adds them.
            GeneListHelper.AddOrRemoveSelectionFromGeneList(remove, this.Collection.SelectedRows, _tacResult, this.Settings);
        }

        private void SaveGeneList()
        {
            try
            {
                // An empty table only shows a message; otherwise the RowIndex of every row in
                // Collection is saved.
                if (Collection.Count == 0)
                {
                    DialogService.Instance.ShowMessage("There are no rows in current table.", null);
                    return;
                }
                string newGeneListName;
                if (!GeneListHelper.GetNewGeneListName(_tacResult, out newGeneListName))
                    return;
                this._tacResult.GeneListManager.AddGeneList(newGeneListName, Collection.Select(r => r.RowIndex).ToArray());
                DialogService.Instance.ShowMessage(string.Format("Successfully saved the gene list \"{0}\".", newGeneListName), null);
                // The new name is recorded in settings under the key exactly as spelled here.
                this.Settings.Set("LastModifed_GeneList", newGeneListName);
            }
            catch (Exception ex)
            {
                // Any failure while saving is shown to the user instead of propagating.
                DialogService.Instance.ShowException(ex, "Save Gene List Error", "An error occurred while saving gene list: " + ex.Message);
            }
        }

        private void OnCustomizeAnnotations()
        {
            var annoVM = new CustomAnnotationsVM(this, _tacResult);
            var result = annoVM.ShowDialog();
            // Annotation columns are created only when the dialog returns true.
            if (result == true)
                annoVM.CreateAnnotationsColumns();
        }
        #region View Management

        /// <summary>
        /// Builds the default view. Every column gets a setting in its AllColumns order, with
        /// threshold filtering and a descending sort, but only the columns chosen below are
        /// visible.
        /// </summary>
        private TableViewSetting GetDefaultGeneView(string viewName = "Differentially Expressed Genes (Default)")
        {
            // To create the default view we don't rely only on the defaultViewSettings in TableAccessor.
            // We use the current contrast index as the filter to select columns to display by default.
            int? contrastIndex = this.CurrentContrastIndex;
            var view = new TableViewSetting(viewName, true);
            bool hasPValue = _tacResult.HasPValue;

            for (int i = 0; i < this.AllColumns.Count; i++)
            {
                var col = this.AllColumns[i];
                ColumnSetting settings = new ColumnSetting();
                settings.ColumnKey = col.ColumnID.ColumnKey;
                settings.FilterMode = ColumnFilterMode.Threshold;
                settings.SortDirection = ColumnSortDirection.Desc;
                // ID columns and external annotation columns are always visible; other columns
                // stay hidden unless a rule below shows them.
                settings.IsVisible = col.IsIDColumn || col.ColumnType == TableColumnType.ExternalAnnotation;
                settings.ContrastIndex = col.ColumnID.ContrastIndex;
                if (!col.ColumnID.ContrastIndex.HasValue)  // A column not related to any contrast
                {
                    // Of the columns not tied to a contrast, GeneSymbol, Description, Group and
                    // TargetBuckets are shown.
                    var key = col.ColumnID.ColumnKey;
                    if (key == "GeneSymbol" || key == "Description" || key == "Group" || key == "TargetBuckets")
                    {
                        // Visible by default
                        settings.IsVisible = true;
                    }
                }
                else if (col.ColumnID.ContrastIndex.HasValue && contrastIndex.HasValue && col.ColumnID.ContrastIndex.Value == contrastIndex.Value)
                {
                    // Only columns of the current contrast reach here. Columns of other contrasts
                    // keep their index and stay hidden, and when there is no current contrast
                    // index, no contrast column is shown by these rules.
                    var key = col.ColumnID.ColumnKey;
                    if (ColumnKeys_Analysis.Group_Avg.IsGroupAvgColumn(key))
                    {
                        // Visible by default
                        settings.IsVisible = true;
                    }
                    else if (this.CurrentContrast != null && this.CurrentContrast.ContrastType == ContrastType.SubContrast
                        && ColumnKeys_Analysis.SubContrast_FoldChange.IsSubContrastFoldChangeColumn_Gene(key))
                    {
                        // Visible by default for subcontrast
                        settings.IsVisible = true;
                    }
                    else if (key == "fold_change")
                    {
                        // Visible by default, and filter values out below/beyond FC cutofff
                        settings.IsVisible = true;
                        // Filters and FilterSelectedModes are filled in pairs at matching
                        // positions. Example: a cutoff of 2 adds "2" with ">" and "-2" with "<".
                        // Values are formatted with Utils.EnglishCulture rather than the current
                        // culture.
                        settings.Filters.Add(_tacResult.AlgorithmSetting.GeneFCCutOff.ToString(Utils.EnglishCulture));
                        settings.FilterSelectedModes.Add(">");
                        settings.Filters.Add("-" + _tacResult.AlgorithmSetting.GeneFCCutOff.ToString(Utils.EnglishCulture));
                        settings.FilterSelectedModes.Add("<");
                    }
                    else if (hasPValue && key == "contrast_pval")
                    {
                        // Visible by default, and filter values using P-Value
                        settings.IsVisible = true;
                        // The raw p-value gets a cutoff filter and an ascending sort only when FDR
                        // is not used; otherwise it is shown without a filter.
                        if (!_tacResult.AlgorithmSetting.GeneUseFDR)
                        {
                            settings.Filters.Add(_tacResult.AlgorithmSetting.GenePCutOff.ToString(Utils.EnglishCulture));
                            settings.FilterSelectedModes.Add("<");
                            settings.SortDirection = ColumnSortDirection.Asc;
                        }
                    }
                    else if (hasPValue && key == "contrast_pval_adj")
                    {
                        // Visible by default, and filter values using P-Value (FDR)
                        settings.IsVisible = true;
                        // The adjusted p-value is filtered, and sorted ascending, only when FDR is
                        // used, which is the opposite of the raw p-value rule above.
                        if (_tacResult.AlgorithmSetting.GeneUseFDR)
                        {
                            settings.Filters.Add(_tacResult.AlgorithmSetting.GenePFDRCutOff.ToString(Utils.EnglishCulture));
                            settings.FilterSelectedModes.Add("<");
                            settings.SortDirection = ColumnSortDirection.Asc;
                        }
                    }
                    // Current-contrast columns are stored with contrast index -1 instead of their
                    // own index.
                    settings.ContrastIndex = -1;
                }

                // The order follows the column's position in AllColumns, and the width is the
                // column's default.
                settings.ColumnOrderIndex = i;
                settings.ColumnWidth = col.DefaultWidth;
                view.Columns.Add(settings);
            }
            return view;
        }


        #region ViewManagement

        protected override List<TableViewSetting> GetDefaultViewSettings()
        {
            List<TableViewSetting> settings = new List<TableViewSetting>();

            // Exactly one view is returned: the gene view when a contrast is current, otherwise a
            // view of all columns.
            if (this.CurrentContrast != null)
            {
                settings.Add(GetDefaultGeneView());
            }
            if (settings.Count == 0)
            {
                TableViewSetting allCol = CreateAllColumnsView();
                settings.Add(allCol);
            }
            return settings;
        }
        #endregion ViewManagement
        #endregion

        public override CellBackgroundConverter GetCellBackgroundConverter(ColumnVM column)
        {
            // TC-specific backgrounds take precedence, and the base converter is used only when
            // the helper returns null.
            var converter = TCCellBackgroundHelper.GetBackground(column);
            if (converter != null)
                return converter;

            return base.GetCellBackgroundConverter(column);
        }

        protected override void OnDispose()
        {
            base.OnDispose();
        }
    }
}
