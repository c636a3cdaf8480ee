/*
 * View model for the sample table. Its type key joins SAMPLE_TABLE_TYPE and the array type. It
 * inserts one column per sample threshold after the id column and colours threshold-related cells
 * as pass or fail. It supplies built-in column views: default, one per threshold, attributes, and
 * QC metrics. A drop-down button starts reanalysis of chosen samples. Reanalysis writes a base64
 * payload of file paths and attribute values to config, then launches TACX.exe. On the first open
 * after analysis, the original clustering order is stored as the last sort order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

using TACLibrary;
using TACLibrary.Analysis;
using TACLibrary.Config;
using TACLibrary.Table;
using TACLibrary.Threshold;
using TACResources;
using TACResources.Table;
using TACResources.ViewModels;

namespace TACViewerLibrary.Sample
{
    public class SampleTableVM : TableVM
    {
        /// <summary>
        /// Joined to the array type with '.', so each array type keeps its own table type key.
        /// </summary>
        public const string SAMPLE_TABLE_TYPE = "SampleTableType";

        private readonly TACResult _tacResult;
        private readonly SampleThresholdTable _thresholdTable;
        /// <summary>
        /// Read by GetDefaultView to decide which factor text columns start visible; when it is
        /// null, no factor column is shown there.
        /// </summary>
        private readonly string[] _factorColumnKeys;

        public SampleTableVM(
            TACResult tacResult, SampleThresholdTable thresholdTable, ITableAccessor tableAccessor,
            string arrayType, ViewerSetting settings, ContrastVM currentContrast, List<ContrastVM> allContrasts
        ) : base(SAMPLE_TABLE_TYPE + '.' + arrayType, settings, currentContrast, allContrasts)
        {
            _tacResult = tacResult;
            _thresholdTable = thresholdTable;
            _factorColumnKeys = tacResult.FactorColumnKeys;

            TableAccessor = tableAccessor;
            
            // Passes the method itself as a delegate rather than an already built button.
            CustomButtons.Add(GetReanalyzeButton);

            if (tacResult.FirstTimeOpen)
            {
                // This is the first time the TAC table is being opened after analysis. We
                // want to save off and reuse the original hierarchical clustering ordering
                Settings.Set("TableLastSortOrder", Utils.SerializeInts(_tacResult.GetOriginalOrders()));
            }
        } // End of constructor

        protected FrameworkElement GetReanalyzeButton()
        {
            DropDownButton button = new DropDownButton {
                Margin = new Thickness(5.0, 4.0, 0.0, 0.0), Height = 20.0,
                Content = "Reanalyze Samples"
            };
            
            // All three items share one command and differ only in the CommandParameter string.
            // Reanalyze matches that string ignoring case. The menu opens below the button.
            ContextMenu menu = new ContextMenu();
            GenericCommand<string> command = new GenericCommand<string>(Reanalyze);
            menu.Placement = PlacementMode.Bottom;
            menu.Items.Add(new MenuItem { Header = "Selected Samples", Command = command, CommandParameter = "selected" });
            menu.Items.Add(new MenuItem { Header = "Excluding Selected Samples", Command = command, CommandParameter = "exclude" });
            menu.Items.Add(new MenuItem { Header = "All Samples", Command = command, CommandParameter = "all" });
            
            button.ContextMenu = menu;
            return button;
        }

        protected override List<ColumnVM> LoadColumns()
        {
            List<ColumnVM> columns = base.LoadColumns();
            
            // Threshold columns are added only when the base produced columns and an accessor is
            // set.
            if (columns != null && columns.Count > 0 && TableAccessor != null)
            {
                // Insert the threshold columns right after the id column. Iterate the list backwards
                // so that the columns appear in the order we want in the table
                for (int i = _thresholdTable.Thresholds.Count - 1; i >= 0; --i)
                {
                    SampleThreshold threshold = _thresholdTable.Thresholds[i];
                    // Inserting at index 1 keeps index 0 first. Walking backwards keeps the
                    // threshold order: for thresholds A, B, C, inserting C, then B, then A gives
                    // id, A, B, C.
                    columns.Insert(1, new ThresholdColumnVM(TableAccessor, threshold, CopyColumn, AllContrasts));
                }
            }
            
            return columns;
        }

        private void Reanalyze(string arg)
        {
            List<RowVM> rows;
            // Any argument other than "selected" or "exclude" falls through to every row in
            // Collection.
            if ("selected".Equals(arg, StringComparison.OrdinalIgnoreCase))
            {
                // Reanalyze on selected rows
                rows = Collection.SelectedRows.ToList();
            }
            else if ("exclude".Equals(arg, StringComparison.OrdinalIgnoreCase))
            {
                // Reanalyze on all  rows excluding the selected rows
                rows = Collection.Where(r => r.IsSelected == false).ToList();
            }
            else
            {
                // Reanalyze on all rows regardless whether they are selected or not
                rows = Collection.ToList();
            }

            // An empty set can come from "selected" with nothing selected or from "exclude" with
            // every row selected.
            if (rows.Count == 0)
            {
                DialogService.Instance.ShowMessage("There are no samples selected to reanalyze.");
                return;
            }

            bool useCel = true;
            // When cel_files.txt is absent, no question is asked and useCel stays true.
            if (_tacResult.PartExists("cel_files.txt"))
            {
                // Ask the user whetherf they want to use CEL files or CHP files
                using (var dialog = new MessageBoxVM(
                    "Reanalyze", "Do you want to reanalyze using CEL files or CHP files?",
                    false, null, DialogButton.YesNo, null, null
                ))
                {
                    dialog.DialogOptions.YesButtonText = "CEL Files";
                    dialog.DialogOptions.NoButtonText = "CHP Files";
                    bool? result = dialog.ShowDialog();
                    // A null result, meaning the dialog was dismissed without an answer, cancels
                    // the reanalysis.
                    if (result == null) return;
                    useCel = result == false;
                }
            }
            
            // Paths are collected in source row order, and a row's RowIndex picks its path when
            // the payload is built.
            List<string> files = new List<string>(FullCollection.Length);
            if (useCel)
            {
                // Need to load attribute table to get the file path
                using (Stream stream = _tacResult.GetStreamByName("attribute_table.xml"))
                {
                    // Each attribute table row contributes its FilePath, in the table's row order.
                    TACAttributeTable attTable = TACAttributeTable.Deserialize(stream);
                    foreach (TACAttributeRow attributeRow in attTable.Rows)
                    {
                        files.Add(attributeRow.FilePath);
                    }
                }
            }
            else
            {
                // Load the CEL file names to get the original labels used in the analysis command
                using (StreamReader reader = new StreamReader(_tacResult.GetStreamByName("cel_files.txt")))
                {
                    // Skip the header
                    reader.ReadLine();

                    while (reader.EndOfStream == false) files.Add(reader.ReadLine());
                }
            }
            
            // Need to convert all the attribute values to strings (we can assume all attributes are text, since TAC doesn't do the other attribute types)
            List<Tuple<ColumnVM, IValueRetriever<string>>> attributes = (
                from c in AllColumns
                    where c.ColumnType == TableColumnType.FactorText || c.ColumnType == TableColumnType.QCMetric
                    orderby c.IsVisible descending, c.ColumnOrderIndex
                    select new Tuple<ColumnVM, IValueRetriever<string>>(c, c.GetStringValueRetriever())
                ).ToList();

            // Columns lists the attribute column names in the query's order: visible columns
            // first, then by ColumnOrderIndex. Only FactorText and QCMetric columns qualify.
            var payload = new ReanalyzePayload
            {
                Rows = new List<ReanalyzeRow>(rows.Count),
                Columns = attributes.Select(c => c.Item1.ColumnName).ToList()
            };
            foreach (RowVM row in rows)
            {
                List<ReanalyzeAttribute> attrs = new List<ReanalyzeAttribute>();
                foreach (Tuple<ColumnVM, IValueRetriever<string>> columnPair in attributes)
                {
                    // A value the retriever cannot supply is skipped, so a row's KVPs can be
                    // shorter than Columns.
                    if (columnPair.Item2.TryGetValue(row, out string value) == false) continue;
                    attrs.Add(new ReanalyzeAttribute(columnPair.Item1.ColumnName, value));
                }

                // RowIndex picks the path from files, so the paths line up with the rows' indices,
                // not their display order.
                payload.Rows.Add(new ReanalyzeRow { FilePath = files[row.RowIndex], KVPs = attrs });
            }
            
            // Serialize the payload to config value
            ConfigService.Instance.SetConfigValue("ReanalyzeData", payload.SerializeToBase64());
            // The payload is stored under the "ReanalyzeData" config key before TACX.exe starts;
            // nothing is passed to the process on its command line.
            Process.Start(Utils.GetAssemblyFilePath("TACX.exe"));
        }

        protected virtual TableViewSetting GetDefaultView(string name = "Default View")
        {
            // Adds one setting per column in AllColumns, in list order. The id, threshold and QC
            // metric columns are shown, and factor text columns only when their key is in
            // _factorColumnKeys. Other columns keep the ColumnSetting default. Unlike the other
            // views, ContrastIndex is not set here.
            TableViewSetting defaultView = new TableViewSetting(name);

            for (int i = 0; i < AllColumns.Count; ++i)
            {
                ColumnVM column = AllColumns[i];

                ColumnSetting setting = new ColumnSetting();
                if (column.IsIDColumn)
                {
                    setting.IsVisible = true;
                }
                else if (column.ColumnType == TableColumnType.FactorText)
                {
                    setting.IsVisible = _factorColumnKeys != null && _factorColumnKeys.Contains(column.ColumnID.ColumnKey);
                }
                else if (column is ThresholdColumnVM || column.ColumnType == TableColumnType.QCMetric)
                {
                    setting.IsVisible = true;
                }

                setting.ColumnOrderIndex = i;
                setting.ColumnKey = column.ColumnID.ColumnKey;
                setting.FilterMode = ColumnFilterMode.Filter;
                setting.SortDirection = ColumnSortDirection.GroupHierarchicalCluster;
                setting.ColumnWidth = column.DefaultWidth;

                defaultView.Columns.Add(setting);
            }
            
            return defaultView;
        } // End of GetDefaultView()

        // This is overriden to support custom highlight
        public override CellBackgroundConverter GetCellBackgroundConverter(ColumnVM column)
        {
            // A text-valued threshold column is coloured from its own bool retriever. A column
            // that a threshold maps by key is coloured from that threshold's computed column, with
            // passing cells left transparent. Every other column uses the base converter.
            if (column is ThresholdColumnVM && column.ValueType == TableValueType.Text)
            {
                return new PassFailBackgroundConverter(column.GetBoolValueRetriever());
            }
            else if (TableAccessor != null && _thresholdTable.Mappings.TryGetValue(column.ColumnID.ColumnKey, out SampleThreshold threshold))
            {
                return new PassFailBackgroundConverter(new ValueRetriever<bool>(threshold.GetColumn(TableAccessor))) { PassBrush = Brushes.Transparent };
            }

            return base.GetCellBackgroundConverter(column);
        }

        protected TableViewSetting GetAttributeView(string name = "Attributes View")
        {
            TableViewSetting attributeView = new TableViewSetting(name);

            for (int i = 0; i < AllColumns.Count; ++i)
            {
                ColumnVM column = AllColumns[i];

                ColumnSetting setting = new ColumnSetting();
                // Shows only the id column and factor text columns; every other column keeps its
                // default visibility.
                if (column.IsIDColumn || column.ColumnType == TableColumnType.FactorText) setting.IsVisible = true;
                setting.ColumnOrderIndex = i;
                setting.ColumnKey = column.ColumnID.ColumnKey;
                setting.FilterMode = ColumnFilterMode.Filter;
                setting.SortDirection = ColumnSortDirection.GroupHierarchicalCluster;
                setting.ColumnWidth = column.DefaultWidth;
                setting.ContrastIndex = column.ColumnID.ContrastIndex;

                attributeView.Columns.Add(setting);
            }

            return attributeView;
        }

        protected TableViewSetting GetThresholdView(SampleThreshold threshold)
        {
            // Gathers the threshold's own column key, plus the non-empty Value1 and Value2 of each
            // sub-threshold for a category threshold, or the non-empty Value1 otherwise. These are
            // matched against ColumnID.ID below.
            HashSet<string> columns = new HashSet<string> { threshold.ColID.ColumnKey };
            if (threshold.ThresholdType == TACThresholdType.Category && threshold is CategorySampleThreshold t)
            {
                foreach (SampleThreshold eachThreshold in t.Thresholds)
                {
                    if (String.IsNullOrEmpty(eachThreshold.Value1) == false)
                        columns.Add(eachThreshold.Value1);
                    if (String.IsNullOrEmpty(eachThreshold.Value2) == false)
                        columns.Add(eachThreshold.Value2);
                }
            }
            else if (String.IsNullOrEmpty(threshold.Value1) == false)
            {
                columns.Add(threshold.Value1);
            }

            string name = threshold.Name;
            // The view name is the threshold name after TrimEnd is asked to drop a trailing "
            // Threshold" ignoring case, with " View" appended.
            Utils.TrimEnd(" Threshold", ref name, StringComparison.OrdinalIgnoreCase);
            name += " View";

            TableViewSetting thresholdView = new TableViewSetting(name);

            for (int i = 0; i < AllColumns.Count; ++i)
            {
                ColumnVM column = AllColumns[i];

                ColumnSetting setting = new ColumnSetting();
                if (column.IsIDColumn || columns.Contains(column.ColumnID.ID))
                { 
                    setting.IsVisible = true;
                }
                setting.ColumnOrderIndex = i;
                setting.ColumnKey = column.ColumnID.ColumnKey;
                setting.FilterMode = ColumnFilterMode.Filter;
                setting.SortDirection = ColumnSortDirection.GroupHierarchicalCluster;
                setting.ColumnWidth = column.DefaultWidth;
                setting.ContrastIndex = column.ColumnID.ContrastIndex;

                thresholdView.Columns.Add(setting);
            }

            return thresholdView;
        }

        protected TableViewSetting GetQCMetricView(string name = "QC Metrics View")
        {
            TableViewSetting qcView = new TableViewSetting(name);

            for (int i = 0; i < AllColumns.Count; ++i)
            {
                ColumnVM column = AllColumns[i];

                ColumnSetting setting = new ColumnSetting();
                // Shows the id column, Number-type columns and threshold columns.
                if (column.IsIDColumn || column.ColumnType == TableColumnType.Number || column is ThresholdColumnVM) setting.IsVisible = true;
                setting.ColumnOrderIndex = i;
                setting.ColumnKey = column.ColumnID.ColumnKey;
                setting.FilterMode = ColumnFilterMode.Filter;
                setting.SortDirection = ColumnSortDirection.GroupHierarchicalCluster;
                setting.ColumnWidth = column.DefaultWidth;
                setting.ContrastIndex = column.ColumnID.ContrastIndex;

                qcView.Columns.Add(setting);
            }

            return qcView;
        }

        protected override List<TableViewSetting> GetDefaultViewSettings()
        {
            // The order is: default view, one view per threshold, attributes view, QC view. The
            // attributes and QC views are built before the threshold loop but added after it.
            List<TableViewSetting> settings = new List<TableViewSetting>();
            
            // 1. Create a default view that shows all columns
            TableViewSetting defaultView = GetDefaultView();
            settings.Add(defaultView);
            
            // 2 Create a view that shows the id and factor columns
            TableViewSetting attributeView = GetAttributeView();

            // 3. Create views for threshold columns
            foreach (SampleThreshold threshold in _thresholdTable.Thresholds)
            {
                settings.Add(GetThresholdView(threshold));
            }

            // 4. Create a view for QC columns
            TableViewSetting qcView = GetQCMetricView();
            
            // These views add a setting for every column, so they are empty only when AllColumns
            // is empty.
            if (attributeView.Columns.Count > 0)
            {
                settings.Add(attributeView);
            }
            if (qcView.Columns.Count > 0)
            {
                settings.Add(qcView);
            }
            
            return settings;
        }

        protected TableViewSetting GetERCCView(string viewName, string searchString)
        {
            TableViewSetting viewSetting = new TableViewSetting(viewName);
            bool found = false;
            
            for (int i = 0; i < AllColumns.Count; ++i)
            {
                ColumnVM column = AllColumns[i];
                
                ColumnSetting setting = new ColumnSetting();

                // The id column is always shown but does not count as a match for the search.
                if (column.IsIDColumn)
                {
                    setting.IsVisible = true;
                }
                else if (column.ColumnID.ColumnKey.IndexOf(searchString, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    found = true;
                    setting.IsVisible = true;
                }
                
                setting.ColumnOrderIndex = i;
                setting.ColumnKey = column.ColumnID.ColumnKey;
                setting.FilterMode = ColumnFilterMode.Filter;
                setting.SortDirection = ColumnSortDirection.GroupHierarchicalCluster;
                setting.ColumnWidth = column.DefaultWidth;
                setting.ContrastIndex = column.ColumnID.ContrastIndex;

                viewSetting.Columns.Add(setting);
            }

            // Null signals that no column key contained the search string, so a caller can omit
            // the view.
            return found ? viewSetting : null;
        }
    } // End of class SampleTableVM
}
