/*
 * Links two result tables through dictionaries that map row IDs to MappingNode objects, so that
 * picking rows in either full table or sub table loads a set of nodes into a network view.
 * Selections and row opens in the four tables all end in SetNodes, which marks the current nodes,
 * picks the last one as SelectedNode and rebuilds both sub tables from that node and its links.
 * Collection changes in a full table recompute its fold change and p-value columns, filter flags,
 * the other table's bucket counts and the color scale range, then reload the current nodes. The
 * guard flags and counter below stop the handlers from re-entering each other. Earlier node sets
 * are kept on undo and redo stacks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using TACLibrary;
using TACLibrary.Config;
using TACLibrary.Helpers;
using TACLibrary.Table;
using TACResources;
using TACResources.ColorScale;
using TACResources.Helpers;
using TACResources.Table;
using TACResources.ViewModels;
using TACViewerLibrary.TC;

namespace TACViewerLibrary.TargetMapping
{
    public class NetworkVM : DisposableVM
    {
        /// <summary>
        /// Set while this class itself changes sub table selection or rows, so
        /// OnSubTableSelectionChanged ignores the selection events that causes.
        /// </summary>
        bool _ignoreTableSelectionChanged = false;
        /// <summary>
        /// Set while full table selection is changed from here, so the full table selection
        /// handlers do not react to their own clearing.
        /// </summary>
        bool _ignoreFullTableSelectionChanged = false;
        /// <summary>
        /// A counter rather than a flag, so nested increments from the FullTable2 handlers still
        /// hold; while above zero, OnSelectedNodeChanged leaves the active tab alone.
        /// </summary>
        int _preventTabSelectionChange = 0;
        readonly bool _ismiRNAFirst;
        public bool IsmiRNAFirst { get { return _ismiRNAFirst; } }

        readonly TACResult _result1;
        readonly TACResult _result2;
        /// <summary>
        /// Map row IDs of the first and second table to their nodes; SetNodes(string[]) looks an ID
        /// up in the first dictionary before the second.
        /// </summary>
        readonly Dictionary<string, MappingNode> _nodeDictionary1;
        readonly Dictionary<string, MappingNode> _nodeDictionary2;
        public TCTableVM FullTable1 { get; private set; }
        public TCTableVM FullTable2 { get; private set; }
        public BucketColumnVM BucketColumn1 { get; private set; }
        public BucketColumnVM BucketColumn2 { get; private set; }
        public SubTableVM SubTable1 { get; private set; }
        public SubTableVM SubTable2 { get; private set; }
        public TableTabVM SubTableTab1 { get; private set; }
        public TableTabVM SubTableTab2 { get; private set; }
        public TableTabVM FullTable2Tab { get; private set; }
        public bool HasValidatedContent { get; private set; }
        /// <summary>
        /// The value lives in the ViewProperty passed to the constructor; the setter writes through
        /// to it and raises a change only when the value differs.
        /// </summary>
        readonly ViewProperty<bool> _validatedContent;
        public bool ValidatedContent
        {
            get { return _validatedContent.Property; }
            set
            {
                if (_validatedContent.Property == value) return;
                _validatedContent.Property = value;
                OnPropertyChanged("ValidatedContent");
            }
        }

        public FloatColorScaleVM ColorScale { get; private set; }

        bool _showFilteredOnly = true;
        public bool ShowFilteredOnly
        {
            get { return _showFilteredOnly; }
            set
            {
                if (_showFilteredOnly == value) return;
                _showFilteredOnly = value;
                OnPropertyChanged("ShowFilteredOnly");
                OnShowFilteredChanged();
            }
        }

        bool _showSubnetwork = false;
        public bool ShowSubnetwork
        {
            get { return _showSubnetwork; }
            set
            {
                if (_showSubnetwork == value) return;
                _showSubnetwork = value;
                OnPropertyChanged("ShowSubnetwork");
                OnShowSubnetworkChanged();
            }
        }

        public event EventHandler<DatabindableEventArgs> NodesLoaded;
        public event EventHandler<DatabindableEventArgs> ShowSubnetworkChanged;
        public event EventHandler<DatabindableEventArgs> ColorScaleChanged;
        public event EventHandler<DatabindableEventArgs> HighlightChanged;

        /// <summary>
        /// Nodes whose IsHighlighted flag is currently set, kept so ClearHighlights can reset
        /// exactly those nodes.
        /// </summary>
        readonly HashSet<MappingNode> _highlightedNodes = new HashSet<MappingNode>();
        public IEnumerable<MappingNode> HighlightedNodes { get { return _highlightedNodes; } }

        /// <summary>
        /// Each entry is a copy of an earlier current node list; SetNodes(string[]) and ReloadNodes
        /// empty both stacks.
        /// </summary>
        readonly Stack<List<MappingNode>> _undoStack = new Stack<List<MappingNode>>();
        readonly Stack<List<MappingNode>> _redoStack = new Stack<List<MappingNode>>();
        public event EventHandler<DatabindableEventArgs> CanUndoRedoChanged;

        public ContrastSelectionVM ContrastSelection2 { get; private set; }

        public string TargetFileName { get { return Path.GetFileName(_result2.FilePath); } }

        bool _isHorizontalSplit = false;
        public bool IsHorizontalSplit
        {
            get { return _isHorizontalSplit; }
            set
            {
                if (_isHorizontalSplit == value) return;
                _isHorizontalSplit = value;
                OnPropertyChanged("IsHorizontalSplit");
            }
        }

        /// <summary>
        /// Star sizes for the split view panes; the constructor may replace them from settings and
        /// Save writes them back.
        /// </summary>
        GridLength _row1Height = new GridLength(99, GridUnitType.Star);
        public GridLength Row1Height { get { return _row1Height; } set { _row1Height = value; OnPropertyChanged("Row1Height"); } }
        GridLength _row2Height = new GridLength(100, GridUnitType.Star);
        public GridLength Row2Height { get { return _row2Height; } set { _row2Height = value; OnPropertyChanged("Row2Height"); } }
        GridLength _col1Width = new GridLength(99, GridUnitType.Star);
        public GridLength Col1Width { get { return _col1Width; } set { _col1Width = value; OnPropertyChanged("Col1Width"); } }
        GridLength _col2Width = new GridLength(100, GridUnitType.Star);
        public GridLength Col2Width { get { return _col2Width; } set { _col2Width = value; OnPropertyChanged("Col2Width"); } }

        /// <summary>
        /// Yields the two sub table tabs and the full table 2 tab, in that order.
        /// </summary>
        public IEnumerable<TabVM> Tabs
        {
            get
            {
                yield return SubTableTab1;
                yield return SubTableTab2;
                yield return FullTable2Tab;
            }
        }

        MappingNode _selectedNode = null;
        /// <summary>
        /// Has no equality check, so assigning the same node still rebuilds both sub tables through
        /// OnSelectedNodeChanged.
        /// </summary>
        public MappingNode SelectedNode
        {
            get { return _selectedNode; }
            set
            {
                _selectedNode = value;
                OnSelectedNodeChanged();
                OnPropertyChanged("SelectedNode");
            }
        }

        bool _enableToolTip = true;
        public bool EnableToolTip
        {
            get { return _enableToolTip; }
            set
            {
                if (_enableToolTip == value) return;
                _enableToolTip = value;
                OnPropertyChanged("EnableToolTip");
            }
        }
        /// <summary>
        /// Columns read by the name helpers; each may stay null when TryGetColumn finds no such
        /// column in that table.
        /// </summary>
        ITableColumn<string> _geneSymbolCol1;
        ITableColumn<string> _geneSymbolCol2;
        ITableColumn<string> _accessionCol1;
        ITableColumn<string> _accessionCol2;
        ITableColumn<string> _transcriptIDArrayDesign1;
        ITableColumn<string> _transcriptIDArrayDesign2;
        /// <summary>
        /// Set per current contrast by UpdateOnTableCollectionChanged; null when the table has no
        /// current contrast, which makes fold change and p-value lookups return NaN.
        /// </summary>
        ITableColumn<float> _fcCol1;
        ITableColumn<float> _fcCol2;
        ITableColumn<float> _pValCol1;
        ITableColumn<float> _pValCol2;
        readonly ViewerSetting _settings;
        FrameworkElement _view;
        /// <summary>
        /// The view is created on first access with this object as its DataContext; after disposal
        /// OnDispose drops it and, once Disposed is set, none is created again.
        /// </summary>
        public FrameworkElement View
        {
            get
            {
                if (_view == null && !Disposed)
                {
                    _view = new TargetMapping.NetworkView() { DataContext = this };
                }
                return _view;
            }
        }

        #region Constructor

        /// <summary>
        /// The order of steps matters: columns, node dictionaries, sub tables and tabs must exist
        /// before the collection change handlers are run by hand, since those reach SetNodes and
        /// OnSelectedNodeChanged.
        /// </summary>
        public NetworkVM(TCTableVM table1,
                         TCTableVM table2,
                         ContrastSelectionVM contrastSelection2,
                         TACResult result1,
                         TACResult result2,
                         Dictionary<string, MappingNode> nodeDictionary1,
                         Dictionary<string, MappingNode> nodeDictionary2,
                         FloatColorScaleVM colorScale,
                         bool ismiRNAFirst,
                         ViewerSetting settings,
                         bool hasValidatedContent,
                         ViewProperty<bool> validatedContent
                         )
        {
            ContrastSelection2 = contrastSelection2;
            ContrastSelection2.CurrentContrastChanged += ContrastSelection2_CurrentContrastChanged;
            _settings = settings;
            HasValidatedContent = hasValidatedContent;
            _validatedContent = validatedContent;
            double val;
            // A stored size is used only when present and greater than zero; otherwise the
            // defaults of 99 and 100 star remain.
            if (_settings.Get("SplitView_Row1Height", out val) && val > 0)
            {
                _row1Height = new GridLength(val, GridUnitType.Star);
            }
            if (_settings.Get("SplitView_Row2Height", out val) && val > 0)
            {
                _row2Height = new GridLength(val, GridUnitType.Star);
            }
            if (_settings.Get("SplitView_Col1Width", out val) && val > 0)
            {
                _col1Width = new GridLength(val, GridUnitType.Star);
            }
            if (_settings.Get("SplitView_Col2Width", out val) && val > 0)
            {
                _col2Width = new GridLength(val, GridUnitType.Star);
            }
            // Keeps each pair of star values unequal; for example stored heights of 100 and 100
            // become 100 and 99.
            if (_row1Height.Value == _row2Height.Value) _row2Height = new GridLength(_row2Height.Value * 0.99, GridUnitType.Star);
            if (_col1Width.Value == _col2Width.Value) _col2Width = new GridLength(_col2Width.Value * 0.99, GridUnitType.Star);
            // The split orientation and the filtered-only flag are written to the fields directly,
            // so no change notification or OnShowFilteredChanged runs during construction.
            _isHorizontalSplit = settings.Get("Interaction_IsHorizontalSplit", _isHorizontalSplit);
            _showFilteredOnly = settings.Get("Interaction_FilteredOnly", _showFilteredOnly);

            ColorScale = colorScale;
            ColorScale.ColorScaleChanged += OnColorChanged;

            _result1 = result1;
            _result2 = result2;

            _ismiRNAFirst = ismiRNAFirst;

            FullTable1 = table1;
            // Holds one Buckets slot per row of the full collection at this time;
            // UpdateBucketColumn fills the slots later.
            BucketColumn1 = new BucketColumnVM(new Buckets[FullTable1.FullCollection.Length], FullTable1.CopyColumn, FullTable1.AllContrasts);
            FullTable1.AddExternalColumn(BucketColumn1);

            FullTable2 = table2;
            BucketColumn2 = new BucketColumnVM(new Buckets[FullTable2.FullCollection.Length], FullTable2.CopyColumn, FullTable2.AllContrasts);
            FullTable2.AddExternalColumn(BucketColumn2);

            // LoadColumns must run after both full tables are assigned, because it reads their
            // TableAccessor.
            LoadColumns();

            FullTable2Tab = new TableTabVM(FullTable2, ismiRNAFirst ? "Full Gene Table" : "Full miRNA Table");


            _nodeDictionary1 = nodeDictionary1;
            _nodeDictionary2 = nodeDictionary2;

            // Each sub table gets its own sub-config from the settings; Save later asks both sub
            // tables to save themselves.
            SubTable1 = new SubTableVM(_result1, FullTable1, settings.GetSubConfig("Interaction_SubTable1"));
            SubTable2 = new SubTableVM(_result2, FullTable2, settings.GetSubConfig("Interaction_SubTable2"));

            SubTable1.Initialize();
            SubTable2.Initialize();

            SubTable1.RowOpened += SubTable1_RowOpenEvent;
            SubTable1.Collection.SelectionChanged += SubTable1_SelectionChanged;
            SubTable2.RowOpened += SubTable2_RowOpenEvent;
            SubTable2.Collection.SelectionChanged += SubTable2_SelectionChanged;
            SubTableTab1 = new TableTabVM(SubTable1, _ismiRNAFirst ? "miRNA Table" : "Gene Table") { IsActive = false };
            SubTableTab2 = new TableTabVM(SubTable2, _ismiRNAFirst ? "Gene Table" : "miRNA Table") { IsActive = true };

            // The handlers are also called once by hand so fold change columns, filter flags,
            // bucket counts and the color scale are set up before any event arrives.
            FullTable1.Collection.CollectionChanged += FullTable1_CollectionChanged;
            FullTable2.Collection.CollectionChanged += FullTable2_CollectionChanged;
            FullTable1_CollectionChanged(FullTable1, EventArgs.Empty);
            FullTable2_CollectionChanged(FullTable2, EventArgs.Empty);

            FullTable1.RowOpened += FullTable1_RowOpened;
            FullTable1.Collection.SelectionChanged += FullTable1_SelectionChanged;
            FullTable2.RowOpened += FullTable2_RowOpened;
            FullTable2.Collection.SelectionChanged += FullTable2_SelectionChanged;
            // Starts the network from whatever is already selected in FullTable1; with no
            // selection SetNodes gets no IDs and the node set is empty.
            FullTable1_SelectionChanged(FullTable1, EventArgs.Empty);
        }

        /// <summary>
        /// Passes the contrast chosen in ContrastSelection2 to FullTable2; after disposal both are
        /// null and the call does nothing.
        /// </summary>
        private void ContrastSelection2_CurrentContrastChanged(ContrastVM arg1, ContrastVM arg2)
        {
            if ((FullTable2 != null) && (ContrastSelection2 != null))
            {
                FullTable2.CurrentContrast = ContrastSelection2.CurrentContrast;
            }
        }

        /// <summary>
        /// A selection change in FullTable1 clears FullTable2's selection and shows the first
        /// selected row's node; the guard stops FullTable2's handler from reacting to that
        /// clearing.
        /// </summary>
        void FullTable1_SelectionChanged(object sender, EventArgs e)
        {
            if (_ignoreFullTableSelectionChanged) return;
            _ignoreFullTableSelectionChanged = true;
            OnFullTableSelectionChanged(FullTable1, FullTable2);
            _ignoreFullTableSelectionChanged = false;
        }
        /// <summary>
        /// Opening rows sets the guard without checking it, then loads every selected row of
        /// FullTable1 as a node.
        /// </summary>
        void FullTable1_RowOpened(RowVM arg1, RowOpenAction arg2)
        {
            _ignoreFullTableSelectionChanged = true;
            OnFullTableRowOpened(FullTable1, FullTable2);
            _ignoreFullTableSelectionChanged = false;
        }

        /// <summary>
        /// Like the FullTable1 handler, but also raises the tab counter so the full table 2 tab
        /// stays active while the node changes.
        /// </summary>
        private void FullTable2_SelectionChanged(object sender, EventArgs e)
        {
            if (_ignoreFullTableSelectionChanged) return;
            _ignoreFullTableSelectionChanged = true;
            _preventTabSelectionChange++;
            OnFullTableSelectionChanged(FullTable2, FullTable1);
            _preventTabSelectionChange--;
            _ignoreFullTableSelectionChanged = false;
        }
        private void FullTable2_RowOpened(RowVM arg1, RowOpenAction arg2)
        {
            _ignoreFullTableSelectionChanged = true;
            _preventTabSelectionChange++;
            OnFullTableRowOpened(FullTable2, FullTable1);
            _preventTabSelectionChange--;
            _ignoreFullTableSelectionChanged = false;
        }

        /// <summary>
        /// Clears the other table's selection and loads all selected rows of table1;
        /// SetNodes(string[]) drops IDs that are in neither node dictionary.
        /// </summary>
        private void OnFullTableRowOpened(TableVM table1, TableVM table2)
        {
            if (table1 == null || table2 == null) return;
            table2.Collection.ClearSelection();
            SetNodes(table1.Collection.SelectedRows.Select(r => r.ID).ToArray());
        }

        /// <summary>
        /// Uses only the first selected row; with no selection, SetNodes runs with no IDs and the
        /// current node set is emptied.
        /// </summary>
        void OnFullTableSelectionChanged(TableVM table1, TableVM table2)
        {
            if (table1 == null || table2 == null) return;
            table2.Collection.ClearSelection();
            RowVM row = table1.Collection.SelectedRows.FirstOrDefault();
            if (row != null)
            {
                SetNodes(row.ID);
            }
            else
            {
                SetNodes();
            }
        }

        /// <summary>
        /// Looks the descriptive columns up by name in both full tables; a missing column leaves
        /// null, and the name helpers then skip that source.
        /// </summary>
        void LoadColumns()
        {
            _geneSymbolCol1 = FullTable1.TableAccessor.TryGetColumn<string>(new ColumnIdentifier(@"GeneSymbol"));
            _geneSymbolCol2 = FullTable2.TableAccessor.TryGetColumn<string>(new ColumnIdentifier(@"GeneSymbol"));
            _accessionCol1 = FullTable1.TableAccessor.TryGetColumn<string>(new ColumnIdentifier(@"Accession"));
            _accessionCol2 = FullTable2.TableAccessor.TryGetColumn<string>(new ColumnIdentifier(@"Accession"));
            _transcriptIDArrayDesign1 = FullTable1.TableAccessor.TryGetColumn<string>(new ColumnIdentifier(@"TranscriptID_ArrayDesign"));
            _transcriptIDArrayDesign2 = FullTable2.TableAccessor.TryGetColumn<string>(new ColumnIdentifier(@"TranscriptID_ArrayDesign"));
        }

        #endregion

        #region Private events

        /// <summary>
        /// Ignores the event when there is no row or no selected row; otherwise every selected
        /// row's ID becomes a node of the new set.
        /// </summary>
        void SubTable1_RowOpenEvent(RowVM row, RowOpenAction action)
        {
            if (row == null) return;
            if (SubTable1 == null) return;
            if (SubTable1.Collection.SelectedRows.Count <= 0) return;

            SetNodes(SubTable1.Collection.SelectedRows.Select(tc => tc.ID).ToArray());
        }
        void SubTable2_RowOpenEvent(RowVM row, RowOpenAction action)
        {
            if (row == null) return;
            if (SubTable2 == null) return;
            if (SubTable2.Collection.SelectedRows.Count <= 0) return;

            SetNodes(SubTable2.Collection.SelectedRows.Select(tc => tc.ID).ToArray());
        }

        #endregion
        #region Bucket Column

        /// <summary>
        /// Maps a fold change to one of nine bucket indexes 0 to 8. For example, -10 gives 1, -2
        /// and 2 both give 4, 3 gives 5, 16 gives 7 and 17 gives 8.
        /// </summary>
        int GetBucketIndex(float foldChange)
        {
            if (foldChange < -16)
            {
                return 0;
            }
            if (foldChange < -8)
            {
                return 1;
            }
            if (foldChange < -4)
            {
                return 2;
            }
            if (foldChange < -2)
            {
                return 3;
            }
            // Reached only for values from -2 up, so this test picks the closed range -2 to 2 for
            // the middle bucket.
            if (foldChange >= -2 && foldChange <= 2)
            {
                return 4;
            }
            if (foldChange <= 4)
            {
                return 5;
            }
            if (foldChange <= 8)
            {
                return 6;
            }
            if (foldChange <= 16)
            {
                return 7;
            }
            return 8;
        }

        /// <summary>
        /// Finds the bucket column by its "TargetBuckets" key and does nothing if the table has
        /// none.
        /// </summary>
        void UpdateBucketColumn(TableVM table, Dictionary<string, MappingNode> nodeDictionary)
        {
            // For each row with a node, counts that node's links that are not filtered out by the
            // fold change bucket of each link.
            BucketColumnVM bucketColumn = table.ExternalColumns.FirstOrDefault(c => c.ColumnID.ColumnKey == "TargetBuckets") as BucketColumnVM;
            if (bucketColumn == null) return;
            Buckets[] buckets = bucketColumn.Data;
            for (int i = 0; i < buckets.Length; i++)
            {
                RowVM row = table.FullCollection[i];
                MappingNode node;
                if (nodeDictionary.TryGetValue(row.ID, out node))
                {
                    Buckets counter = new Buckets();
                    // Each link's fold change comes from the column of its own side, chosen by
                    // IsFirst, so the counts depend on the other table's current contrast and
                    // filter flags.
                    foreach (MappingNode link in node.Links.Where(n => !n.IsFilteredOut))
                    {
                        int index = GetBucketIndex(GetFoldChange(link));
                        counter.Values[index]++;
                    }
                    buckets[i] = counter;
                }
                else
                {
                    // Rows without a node get null instead of an empty counter.
                    buckets[i] = null;
                }
            }

            // The array is filled in place, so the counter is bumped to mark the column as
            // changed.
            bucketColumn.RefreshFlag++;
        }
        #endregion

        #region Eventhandlers
        /// <summary>
        /// Refreshes the fold change and p-value columns of table1 for its current contrast through
        /// the ref parameters, then its filter flags, then the bucket counts shown in table2.
        /// </summary>
        void UpdateOnTableCollectionChanged(TCTableVM table1, TCTableVM table2,
            ref ITableColumn<float> fcCol,
            ref ITableColumn<float> pValCol,
            Dictionary<string, MappingNode> dict1, Dictionary<string, MappingNode> dict2)
        {
            int? contrastIndex = table1.CurrentContrastIndex;

            if (contrastIndex != null)
            {
                // Passes the contrast's Inverse flag to TryGetColumn together with the contrast
                // index, so the columns read follow the contrast's direction.
                bool inverse = table1.CurrentContrast.Inverse;

                fcCol = table1.TableAccessor.TryGetColumn<float>(new ColumnIdentifier("fold_change", contrastIndex.Value), inverse);
                pValCol = table1.TableAccessor.TryGetColumn<float>(new ColumnIdentifier("contrast_pval", contrastIndex.Value), inverse);
            }
            else
            {
                fcCol = null;
                pValCol = null;
            }
            // Filter flags are synced before the buckets are rebuilt, because UpdateBucketColumn
            // skips links whose IsFilteredOut is set.
            SyncFilters(table1, dict1);
            UpdateBucketColumn(table2, dict2);
        }

        void FullTable1_CollectionChanged(object sender, EventArgs e)
        {
            UpdateOnTableCollectionChanged(FullTable1, FullTable2, ref _fcCol1, ref _pValCol1, _nodeDictionary1, _nodeDictionary2);
            ReloadNodes();
        }
        /// <summary>
        /// Raises the tab counter only around the column update; ReloadNodes runs after it is
        /// lowered, so reloading may switch tabs.
        /// </summary>
        void FullTable2_CollectionChanged(object sender, EventArgs e)
        {
            _preventTabSelectionChange++;
            UpdateOnTableCollectionChanged(FullTable2, FullTable1, ref _fcCol2, ref _pValCol2,
                _nodeDictionary2, _nodeDictionary1);
            _preventTabSelectionChange--;
            ReloadNodes();
        }

        /// <summary>
        /// Re-applies a copy of the current node set so filter and column changes reach the sub
        /// tables, then empties both history stacks and notifies listeners.
        /// </summary>
        void ReloadNodes()
        {
            SetNodes(_currentNodes.ToList(), false);
            _undoStack.Clear();
            _redoStack.Clear();
            if (CanUndoRedoChanged != null) CanUndoRedoChanged(this, DatabindableEventArgs.Empty);
        }

        /// <summary>
        /// Marks every node as filtered out first, then clears the flag for nodes whose rows are in
        /// PassedCollection, so nodes without a passing row stay filtered out.
        /// </summary>
        void SyncFilters(TableVM table, Dictionary<string, MappingNode> nodeDictionary)
        {
            foreach (MappingNode node in nodeDictionary.Values)
            {
                node.IsFilteredOut = true;
            }
            foreach (RowVM row in table.PassedCollection)
            {
                MappingNode node;
                if (nodeDictionary.TryGetValue(row.ID, out node))
                {
                    node.IsFilteredOut = false;
                }
            }
            // Highlights are dropped without raising HighlightChanged, and the color scale range
            // is recomputed for the new flags.
            ClearHighlights(false);
            OnNodesLoaded();
        }

        #endregion

        #region Nodes

        List<MappingNode> _currentNodes = new List<MappingNode>(0);
        public List<MappingNode> CurrentNodes { get { return _currentNodes; } }
        /// <summary>
        /// Replaces the current node set: old nodes are collapsed and unbolded, new ones expanded
        /// and bolded, and sub table rows are bolded by ID. The list passed in becomes the current
        /// list itself.
        /// </summary>
        public void SetNodes(List<MappingNode> nodes, bool updateHistory)
        {
            // A progress indicator is shown only for more than two nodes, and only while
            // FullTable1 exists; the finally block ends it even when a step throws.
            bool isLarge = nodes.Count > 2;
            try
            {
                if (isLarge && FullTable1 != null) DialogService.Instance.BeginProcess(false);
                // Copied before _currentNodes is replaced, so the undo stack keeps the earlier
                // set.
                List<MappingNode> oldNodes = _currentNodes.ToList();
                foreach (MappingNode node in _currentNodes)
                {
                    node.IsExpanded = false;
                    node.Data.IsBolded = false;
                }
                _currentNodes = nodes;
                foreach (MappingNode node in _currentNodes)
                {
                    node.IsExpanded = true;
                    node.Data.IsBolded = true;
                }
                ClearHighlights(false);

                // The last node of the list becomes the selected one, and its setter rebuilds both
                // sub tables; an empty list gives null and plain table titles.
                SelectedNode = _currentNodes.LastOrDefault();

                // Splits the node IDs by side, so rows of the first sub table are bolded only for
                // first-side nodes and rows of the second only for second-side nodes.
                HashSet<string> firstIDs = new HashSet<string>(_currentNodes.Where(n => n.IsFirst).Select(n => n.Data.ID).ToList());
                HashSet<string> secondIDs = new HashSet<string>(_currentNodes.Where(n => !n.IsFirst).Select(n => n.Data.ID).ToList());
                foreach (RowVM row in SubTable1.Collection)
                {
                    row.IsBolded = firstIDs.Contains(row.ID);
                }
                foreach (RowVM row in SubTable2.Collection)
                {
                    row.IsBolded = secondIDs.Contains(row.ID);
                }

                // History is recorded only when asked and only when an earlier set existed; a new
                // entry empties the redo stack.
                if (oldNodes.Count > 0 && updateHistory)
                {
                    _undoStack.Push(oldNodes);
                    _redoStack.Clear();
                    if (CanUndoRedoChanged != null) CanUndoRedoChanged(this, DatabindableEventArgs.Empty);
                }
                OnPropertyChanged("CurrentNodes");
                OnNodesLoaded();
            }
            finally
            {
                if (isLarge && FullTable1 != null) DialogService.Instance.EndProcess(false);
            }
        }

        #region Undo & Redo

        public bool CanUndo { get { return _undoStack.Count > 0; } }
        public bool CanRedo { get { return _redoStack.Count > 0; } }

        /// <summary>
        /// Moves a copy of the current set to the redo stack and restores the popped set with
        /// history off, so the restore does not push onto the undo stack again.
        /// </summary>
        public void Undo()
        {
            if (CanUndo)
            {
                List<MappingNode> nodes = _undoStack.Pop();
                _redoStack.Push(_currentNodes.ToList());
                SetNodes(nodes, false);
                if (CanUndoRedoChanged != null) CanUndoRedoChanged(this, DatabindableEventArgs.Empty);
            }
        }
        /// <summary>
        /// Mirror of Undo: the current set moves to the undo stack and the popped redo set is
        /// restored.
        /// </summary>
        public void Redo()
        {
            if (CanRedo)
            {
                List<MappingNode> nodes = _redoStack.Pop();
                _undoStack.Push(_currentNodes.ToList());
                SetNodes(nodes, false);
                if (CanUndoRedoChanged != null) CanUndoRedoChanged(this, DatabindableEventArgs.Empty);
            }
        }
        #endregion

        /// <summary>
        /// Turns row IDs into the new root node set and starts a fresh history; IDs found in
        /// neither dictionary are skipped.
        /// </summary>
        public void SetNodes(params string[] tcIDs)
        {
            List<string> ids = tcIDs.ToList();
            List<MappingNode> nodes = new List<MappingNode>(tcIDs.Length);
            for (int i = 0; i < ids.Count; i++)
            {
                MappingNode node;
                // An ID found in the first dictionary is removed from the list, so it is never
                // looked up in the second one.
                if (_nodeDictionary1.TryGetValue(ids[i], out node))
                {
                    nodes.Add(node);
                    ids.RemoveAt(i--);
                }
            }
            for (int i = 0; i < ids.Count; i++)
            {
                MappingNode node;
                if (_nodeDictionary2.TryGetValue(ids[i], out node))
                {
                    nodes.Add(node);
                    ids.RemoveAt(i--);
                }
            }
            // With fewer than two nodes the subnetwork flag is turned off through the field, which
            // skips OnShowSubnetworkChanged.
            if (nodes.Count < 2)
            {
                _showSubnetwork = false;
                OnPropertyChanged("ShowSubnetwork");
            }
            else if (nodes.Count >= 10)
            {
                // From ten nodes on, the user is asked first; only a false answer stops here, and
                // any other answer, null included, goes on.
                bool? result = DialogService.Instance.ShowMessage(
                    string.Format(@"It might take a while to load {0} nodes, do you want to continue?", nodes.Count),
                    "Network Interaction",
                    DialogButton.YesNoCancel);
                if (result == false)
                {
                    return;
                }
            }

            // Earlier root nodes lose their flag before the new ones are marked, so only nodes of
            // the latest set are roots.
            if (_rootNodes.Count > 0)
            {
                foreach (MappingNode node in _rootNodes)
                {
                    node.IsRootNode = false;
                }
                _rootNodes.Clear();
            }

            foreach (MappingNode node in nodes)
            {
                node.IsRootNode = true;
                _rootNodes.Add(node);
            }

            // History is cleared after the set is applied, so Undo never goes back past a set
            // chosen from a table.
            SetNodes(nodes, false);
            _undoStack.Clear();
            _redoStack.Clear();
            if (CanUndoRedoChanged != null) CanUndoRedoChanged(this, DatabindableEventArgs.Empty);
        }

        /// <summary>
        /// Nodes of the latest set built from row IDs; Undo and Redo change the current nodes but
        /// not this list.
        /// </summary>
        readonly List<MappingNode> _rootNodes = new List<MappingNode>();

        public float GetFoldChange(MappingNode node)
        {
            return GetColumnValueFloat(node, _fcCol1, _fcCol2);
        }

        public float GetANOVAPValue(MappingNode node)
        {
            return GetColumnValueFloat(node, _pValCol1, _pValCol2);
        }

        static string GetColumnValueString(MappingNode node, ITableColumn<string> col1, ITableColumn<string> col2)
        {
            var col = node.IsFirst ? col1 : col2;
            if (col == null) return null;
            return col.GetValue(node.Data.RowIndex, null);
        }
        /// <summary>
        /// Picks the column of the node's side by IsFirst and reads the node's row index; a missing
        /// column or value gives NaN.
        /// </summary>
        static float GetColumnValueFloat(MappingNode node, ITableColumn<float> col1, ITableColumn<float> col2)
        {
            var col = node.IsFirst ? col1 : col2;
            if (col == null) return float.NaN;
            return col.GetValue(node.Data.RowIndex, float.NaN);
        }

        public string GetGeneSymbol(MappingNode node)
        {
            return GetColumnValueString(node, _geneSymbolCol1, _geneSymbolCol2);
        }
        public string GetAccession(MappingNode node)
        {
            return GetColumnValueString(node, _accessionCol1, _accessionCol2);
        }
        public string GetTranscriptID_ArrayDesign(MappingNode node)
        {
            return GetColumnValueString(node, _transcriptIDArrayDesign1, _transcriptIDArrayDesign2);
        }

        /// <summary>
        /// Tries gene symbol, then transcript ID, then accession, and falls back to the row ID when
        /// all are empty. A name holding ';' or ',' is cut to its first part, for example "ABC;DEF"
        /// becomes "ABC...".
        /// </summary>
        public string GetNodeName(MappingNode node)
        {
            string name = GetGeneSymbol(node);
            if (string.IsNullOrEmpty(name)) name = GetTranscriptID_ArrayDesign(node);
            if (string.IsNullOrEmpty(name)) name = GetAccession(node);
            if (!string.IsNullOrEmpty(name))
            {
                string[] parts = name.Split(new char[] { ';', ',', });
                if (parts.Length > 1)
                {
                    return parts[0] + @"...";
                }
                else
                {
                    return name;
                }
            }
            else
            {
                return node.Data.ID;
            }
        }
        #endregion

        #region Highlight

        /// <summary>
        /// Does nothing when no node is highlighted, so no event is raised then even when asked.
        /// </summary>
        public void ClearHighlights(bool raiseEvent = false)
        {
            if (_highlightedNodes.Count > 0)
            {
                foreach (MappingNode node in _highlightedNodes)
                {
                    node.IsHighlighted = false;
                }
                _highlightedNodes.Clear();
                if (raiseEvent && HighlightChanged != null) HighlightChanged(this, DatabindableEventArgs.Empty);
            }
        }

        /// <summary>
        /// Replaces the highlight set; with syncSelectionWithTables the matching rows of both sub
        /// tables are selected too. HighlightChanged is raised even for an empty list.
        /// </summary>
        public void HighlightNodes(IEnumerable<MappingNode> nodes, bool syncSelectionWithTables)
        {
            ClearHighlights();
            List<RowVM> rows1 = new List<RowVM>();
            List<RowVM> rows2 = new List<RowVM>();
            foreach (MappingNode node in nodes)
            {
                node.IsHighlighted = true;
                _highlightedNodes.Add(node);
                if (syncSelectionWithTables)
                {
                    if (node.IsFirst)
                    {
                        RowVM row = SubTable1.Collection.FirstOrDefault(tc => tc.ID == node.Data.ID);
                        if (row != null) rows1.Add(row);
                    }
                    else
                    {
                        RowVM row = SubTable2.Collection.FirstOrDefault(tc => tc.ID == node.Data.ID);
                        if (row != null) rows2.Add(row);
                    }
                }
            }
            // Selecting rows here would call OnSubTableSelectionChanged, which would highlight
            // again, so the guard is set around it.
            if (syncSelectionWithTables)
            {
                _ignoreTableSelectionChanged = true;
                SubTable1.Collection.Select(rows1);
                SubTable2.Collection.Select(rows2);
                if (rows1.Count>0)SubTable1.ScrollToSelection();
                if (rows2.Count>0)SubTable2.ScrollToSelection();
                _ignoreTableSelectionChanged = false;
            }
            if(HighlightChanged != null)HighlightChanged(this, DatabindableEventArgs.Empty);
            // Highlighting also drops any selection in both full tables, under their own guard.
            ClearFullTableSelection();
        }
        #endregion

        #region Updating

        void SubTable1_SelectionChanged(object sender, EventArgs e)
        {
            OnSubTableSelectionChanged(SubTable1, SubTable2);
        }

        private void SubTable2_SelectionChanged(object sender, EventArgs e)
        {
            OnSubTableSelectionChanged(SubTable2, SubTable1);
        }

        /// <summary>
        /// Turns a sub table selection into highlights: a single row equal to the selected node
        /// highlights that node, otherwise selected rows are matched to its links by ID.
        /// </summary>
        void OnSubTableSelectionChanged(SubTableVM subTable1, SubTableVM subTable2)
        {
            if (_ignoreTableSelectionChanged) return;


            List<MappingNode> selectedNodes = new List<MappingNode>();
            // With no selected node nothing is matched, so any selection here clears the
            // highlights.
            if (SelectedNode != null)
            {
                if (subTable1.Collection.SelectedRows.Count == 1 && subTable1.Collection.SelectedRows[0].ID == SelectedNode.Data.ID)
                {
                    selectedNodes.Add(SelectedNode);
                }
                else
                {
                    foreach (RowVM tc in subTable1.Collection.SelectedRows)
                    {
                        MappingNode node = SelectedNode.Links.FirstOrDefault(n => n.Data.ID == tc.ID);
                        if (node != null)
                        {
                            selectedNodes.Add(node);
                        }
                    }
                }
            }

            // The other sub table's selection is cleared under the guard so its handler does not
            // clear these highlights again.
            _ignoreTableSelectionChanged = true;
            subTable2.Collection.ClearSelection();
            _ignoreTableSelectionChanged = false;

            HighlightNodes(selectedNodes, false);
        }

        void ClearFullTableSelection()
        {
            _ignoreFullTableSelectionChanged = true;
            FullTable1.Collection.ClearSelection();
            FullTable2.Collection.ClearSelection();
            _ignoreFullTableSelectionChanged = false;
        }

        /// <summary>
        /// The filtered-only flag changes which links are listed and counted, so both the sub
        /// tables and the color range are rebuilt.
        /// </summary>
        void OnShowFilteredChanged()
        {
            OnSelectedNodeChanged();
            OnNodesLoaded();
        }

        /// <summary>
        /// Sets the color scale to a range symmetric around zero, from the largest value among the
        /// current nodes' fold changes and the absolute fold changes of their shown links.
        /// </summary>
        void OnNodesLoaded()
        {
            float maxValue = float.MinValue;
            foreach (MappingNode node in this.CurrentNodes)
            {
                float nodeValue = GetFoldChange(node);
                if (!float.IsNaN(nodeValue)) maxValue = Math.Max(maxValue, nodeValue);
                // When ShowFilteredOnly is off, filtered-out links are counted as well.
                foreach (MappingNode link in node.Links.Where(n => !_showFilteredOnly || !n.IsFilteredOut))
                {
                    float linkValue = Math.Abs(GetFoldChange(link));
                    if (!float.IsNaN(linkValue)) maxValue = Math.Max(maxValue, linkValue);
                }
            }
            // NaN values are skipped above, so maxValue stays at the starting value only when no
            // fold change was found.
            if (maxValue == float.MinValue) maxValue = 16;
            // Values above 1 are rounded, for example 5.6 gives a range of -6 to 6, while 0.7
            // stays as is.
            if (maxValue > 1) maxValue = (float)Math.Round(maxValue);
            ColorScale.UpdateAutoMinAndMax(-maxValue, maxValue);
            if (NodesLoaded != null) NodesLoaded(this, DatabindableEventArgs.Empty);
        }
        /// <summary>
        /// Fills the selected node's own side table with that node and the other side table with
        /// its links; with no selected node both tables are emptied and get plain titles.
        /// </summary>
        void OnSelectedNodeChanged()
        {
            SubTableVM tables1 = SubTable1;
            SubTableVM tables2 = SubTable2;
            List<RowVM> tcs1 = new List<RowVM>();
            List<RowVM> tcs2 = new List<RowVM>();

            string symbol1 = IsmiRNAFirst ? @"miRNA" : @"Gene";
            string symbol2 = IsmiRNAFirst ? @"Gene" : @"miRNA";

            if (_selectedNode != null)
            {
                TabVM tab1 = SubTableTab1;
                TabVM tab2 = SubTableTab2;
                // A second-side node swaps tables, tabs and row lists, so the node always lands in
                // its own side's table.
                if (!_selectedNode.IsFirst)
                {
                    tables1 = SubTable2;
                    tables2 = SubTable1;
                    tab1 = SubTableTab2;
                    tab2 = SubTableTab1;

                    List<RowVM> listHolder = tcs1;
                    tcs1 = tcs2;
                    tcs2 = listHolder;
                }

                // Rows from ShallowClone get PassedFilter from the node's flag, and links failing
                // the filter are left out when ShowFilteredOnly is on.
                RowVM main = _selectedNode.Data.ShallowClone();
                main.PassedFilter = !_selectedNode.IsFilteredOut;
                tcs1.Add(main);
                foreach (MappingNode link in _selectedNode.Links)
                {
                    RowVM tc = link.Data.ShallowClone();
                    tc.PassedFilter = !link.IsFilteredOut;
                    if (!ShowFilteredOnly || tc.PassedFilter)
                    {
                        tcs2.Add(tc);
                    }
                }
                // Switches to the tab listing the links, unless a FullTable2 handler raised the
                // counter.
                if (_preventTabSelectionChange == 0)
                {
                    FullTable2Tab.IsActive = false;
                    tab1.IsActive = false;
                    tab2.IsActive = true;
                }
                tab1.Title = GetNodeName(_selectedNode);
                // For example, with genes as the first side, a selected gene named ABC and three
                // shown links, the other tab reads "miRNAs associated with ABC (3)".
                tab2.Title = string.Format(@"{0}s associated with {1} ({2})", _selectedNode.IsFirst ? symbol2 : symbol1, tab1.Title, tcs2.Count);
            }
            else
            {
                SubTableTab1.Title = symbol1 + @" Table";
                SubTableTab2.Title = symbol2 + @" Table";
            }

            // SetRows is done under the guard so replacing rows does not count as a user selection
            // change.
            _ignoreTableSelectionChanged = true;
            tables1.SetRows(tcs1.ToArray());
            tables2.SetRows(tcs2.ToArray());
            _ignoreTableSelectionChanged = false;
        }

        /// <summary>
        /// Leaving or entering the subnetwork view drops highlights and both sub table selections
        /// before listeners are told.
        /// </summary>
        void OnShowSubnetworkChanged()
        {
            ClearHighlights();
            _ignoreTableSelectionChanged = true;
            SubTable1.Collection.ClearSelection();
            SubTable2.Collection.ClearSelection();
            _ignoreTableSelectionChanged = false;
            if (ShowSubnetworkChanged != null) ShowSubnetworkChanged(this, DatabindableEventArgs.Empty);
        }

        void OnColorChanged()
        {
            if (ColorScaleChanged != null) ColorScaleChanged(this, DatabindableEventArgs.Empty);
        }
        #endregion
        #region Dispose
        /// <summary>
        /// Detaches every handler added in the constructor; only the two sub tables are disposed
        /// here, while the full tables, color scale and contrast selection are only detached and
        /// dropped.
        /// </summary>
        protected override void OnDispose()
        {
            IsDisposed = true;
            if (SubTable1 != null)
            {
                SubTable1.RowOpened -= SubTable1_RowOpenEvent;
                SubTable1.Collection.SelectionChanged -= SubTable1_SelectionChanged;
                SubTable1.Dispose();
                SubTable1 = null;
            }
            if (SubTable2 != null)
            {
                SubTable2.RowOpened -= SubTable2_RowOpenEvent;
                SubTable2.Collection.SelectionChanged -= SubTable2_SelectionChanged;
                SubTable2.Dispose();
                SubTable2 = null;
            }
            if (FullTable1 != null)
            {
                FullTable1.Collection.CollectionChanged -= FullTable1_CollectionChanged;
                FullTable1.RowOpened -= FullTable1_RowOpened;
                FullTable1.Collection.SelectionChanged -= FullTable1_SelectionChanged;
                FullTable1 = null;
            }
            if (FullTable2 != null)
            {
                FullTable2.Collection.CollectionChanged -= FullTable2_CollectionChanged;
                FullTable2.RowOpened -= FullTable2_RowOpened;
                FullTable2.Collection.SelectionChanged -= FullTable2_SelectionChanged;
                FullTable2 = null;
            }
            if (ColorScale != null)
            {
                ColorScale.ColorScaleChanged -= OnColorChanged;
                ColorScale = null;
            }
            if (ContrastSelection2 != null)
            {
                ContrastSelection2.CurrentContrastChanged -= ContrastSelection2_CurrentContrastChanged;
                ContrastSelection2 = null;
            }
            _view = null;
            base.OnDispose();
        }
        bool _isDiposed;
        public bool IsDisposed
        {
            get { return _isDiposed; }
            private set { _isDiposed = value; }
        }
        #endregion

        /// <summary>
        /// Writes the split sizes, split orientation and filtered-only flag to the settings, then
        /// lets each sub table that still exists save itself.
        /// </summary>
        public void Save()
        {
            _settings.Set("InteractionSubConfig", IsHorizontalSplit);
            _settings.Set("SplitView_Row1Height", Row1Height.Value);
            _settings.Set("SplitView_Row2Height", Row2Height.Value);
            _settings.Set("SplitView_Col1Width", Col1Width.Value);
            _settings.Set("SplitView_Col2Width", Col2Width.Value);
            _settings.Set("Interaction_IsHorizontalSplit", IsHorizontalSplit);
            _settings.Set("Interaction_FilteredOnly", ShowFilteredOnly);
            if (SubTable1 != null)
            {
                SubTable1.Save();
            }
            if (SubTable2 != null)
            {
                SubTable2.Save();
            }
        }
    }
}
