/*
 * Shows the saved gene lists of one analysis result as a selectable collection and lets the user
 * create, import, export, rename and delete them. The collection mirrors the result's gene list
 * manager: the constructor seeds it from the saved lists, and the manager's added and removed
 * events keep it in step afterwards. Commands therefore change the manager, and the view models
 * follow through those events. Selection is pushed into the Venn diagram, and into the table when
 * exactly one list is selected. Imports turn IDs or gene symbols into row indices of "tc_table"
 * through lookup maps and collect unmatched entries for a follow-up message.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows;
using TACLibrary;
using TACLibrary.Config;
using TACLibrary.GeneList;
using TACLibrary.Table;
using TACResources;
using TACResources.ViewModels;

namespace TACViewerLibrary.GeneList
{
    /// <summary>
    /// A result tab for gene lists and the Venn Diagram
    /// </summary>
    public class GeneListTabVM : ResultTabVM
    {
        /// <summary>
        /// The result whose gene list manager and tables every command reads and writes; its
        /// manager events are subscribed in the constructor and unsubscribed in OnDispose.
        /// </summary>
        readonly TACResult _tacResult;
        ViewerSetting _settings;

        /// <summary>
        /// A collection of gene lists
        /// </summary>
        public ObservableCollection<GeneListVM> Collection { get; private set; }

        /// <summary>
        /// Gets the remove selected command
        /// </summary>
        public GenericCommand RemoveSelectedCommand { get; private set; }

        /// <summary>
        /// Gets the load external gene list command
        /// </summary>
        public GenericCommand LoadExternalGeneListCommand { get; private set; }

        /// <summary>
        /// Gets the rename gene list command
        /// </summary>
        public GenericCommand RenameCommand { get; private set; }

        /// <summary>
        /// Gets the venn diagram vm
        /// </summary>
        public VennDiagramVM VennDiagram { get; private set; }

        /// <summary>
        /// Gets the export gene list command
        /// </summary>
        public GenericCommand ExportCommand { get; private set; }

        /// <summary>
        /// Gets the create new gene list command
        /// </summary>
        public GenericCommand CreateNewCommand { get; private set; }



        /// <summary>
        /// Starts as an empty array, and the setter turns null into an empty array, so Length
        /// checks in ShowTable and the commands never meet null.
        /// </summary>
        GeneListVM[] _selectedGeneLists = new GeneListVM[0];
        /// <summary>
        /// Get or sets the current gene list
        /// </summary>
        public GeneListVM[] SelectedGeneLists
        {
            get
            {
                return _selectedGeneLists;
            }
            set
            {
                if (value == null)
                {
                    value = new GeneListVM[0];
                }

                _selectedGeneLists = value;

                // notify
                OnPropertyChanged("SelectedGeneLists");

                // VennDiagram is null before the constructor assigns it and after OnDispose clears
                // it, so the selection is only forwarded while it exists.
                if (VennDiagram != null)
                {
                    VennDiagram.SelectedGeneLists = SelectedGeneLists;
                }

                if (Table != null)
                {
                    // With zero or several lists selected the table is given null, which matches
                    // ShowTable being false in those cases.
                    Table.CurrentGeneList = SelectedGeneLists.Length == 1 ? SelectedGeneLists[0] : null;
                }

                // ShowTable is derived from the selection, so its change is raised here rather
                // than from a setter of its own.
                OnPropertyChanged("ShowTable");
            }
        }

        /// <summary>
        /// Gets the gene list table vm
        /// </summary>
        public GeneListTableVM Table { get; private set; }

        /// <summary>
        /// Gets whether to show the table.
        /// </summary>
        public bool ShowTable { get { return SelectedGeneLists.Length == 1; } }

        /// <summary>
        /// Creates a new instance of GeneListTabVM
        /// </summary>
        /// <param name="tacResult">The result</param>
        public GeneListTabVM(TACResult tacResult, ViewerSetting settings)
            : base("Gene Lists and Venn Diagram")
        {
            _tacResult = tacResult;
            _settings = settings;

            this.Collection = new ObservableCollection<GeneListVM>();
            // Hooked before the saved lists are added so that every view model ever removed from
            // the collection is disposed by GeneListCollectionChanged.
            this.Collection.CollectionChanged += GeneListCollectionChanged;

            RemoveSelectedCommand = new GenericCommand(RemoveSelectedGeneLists);
            LoadExternalGeneListCommand = new GenericCommand(LoadExternalGeneList);
            RenameCommand = new GenericCommand(RenameGeneList);
            ExportCommand = new GenericCommand(ExportGeneList);
            CreateNewCommand = new GenericCommand(CreateNewGeneList);

            VennDiagram = new VennDiagramVM(_tacResult);
            // The table reads and writes its own "GeneLists_Table" section of the viewer settings;
            // OnSave calls Table.Save to persist it.
            Table = new GeneListTableVM(_tacResult, settings.GetSubConfig("GeneLists_Table"));
            Table.Initialize();

            // Seeds the collection with lists already stored in the result; lists added later
            // arrive through GeneListAdded.
            foreach (var savedGeneList in _tacResult.GeneListManager.SavedGeneLists)
            {
                var vm = new GeneListVM(savedGeneList);
                this.Collection.Add(vm);
            }

            // Subscribed only after seeding, so the saved lists are not added twice.
            _tacResult.GeneListManager.GeneListAdded += GeneListManager_GeneListAdded;

            _tacResult.GeneListManager.GeneListRemoved += GeneListManager_GeneListRemoved;
        }

        /// <summary>
        /// Asks for a typed list of entries and creates a list named "NewGeneList", or a suffixed
        /// form such as "NewGeneList_1" when that name is taken, matching entries as gene symbols
        /// or as IDs according to the dialog's choice.
        /// </summary>
        void CreateNewGeneList()
        {
            using (var vm = new CreateNewGeneListDialogVM())
            {
                var dialogResult = vm.ShowDialog();
                // ShowDialog returns a nullable bool; null and false both mean the user did not
                // confirm.
                if (dialogResult == true)
                {
                    try
                    {
                        using (DialogService.Instance.Begin())
                        {
                            var symbols = vm.GetList();
                            if (symbols.Count == 0)
                            {
                                DialogService.Instance.ShowMessage("Cannot create gene list because no entry specified.");
                                return;
                            }
                            if (vm.IsGeneSymbols)
                            {
                                CreateGeneListFromSymbols("NewGeneList", symbols.ToArray());
                            }
                            else
                            {
                                CreateGeneListFromIDs("NewGeneList", symbols.ToArray());
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors from the lookups, such as the missing gene symbol column thrown
                        // by GetGeneSymbolsToIndicesMapping, are shown here instead of escaping
                        // the command.
                        DialogService.Instance.ShowException(ex, dialogTitle: "Create New Gene List Error", dialogHeader: ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the single selected list to a gene list file holding one ID and one gene symbol
        /// per member row, then opens the written file in Explorer.
        /// </summary>
        void ExportGeneList()
        {
            var selected = GetSelectedGeneLists(true);
            if (selected.Length == 0)
            {
                return;
            }
            if (selected.Length > 1)
            {
                DialogService.Instance.ShowMessage("More than one gene list is selected. Please select only one gene list to export.");
                return;
            }

            var geneList = selected[0];
            // The list name is offered as the suggested file name only when every character passes
            // IsFileNameCharacter; otherwise no suggestion is passed.
            var suggestedFileName = geneList.Name.All(c => c.IsFileNameCharacter()) ? geneList.Name : null;
            string path;
            if (!DialogService.Instance.ShowSaveFileDialog("Export Gene List File", TACLibrary.Utils.FILTER_GeneList, out path, FolderType.Reports, suggestedFileName, true))
            {
                return;
            }

            // A gene list stores row indices, so IDs and symbols are read back from the main
            // table's columns at those rows.
            var table = _tacResult.TableManager.GetTableAccessor(TACResult.TABLENAME_MAIN);
            var idCol = table.GetColumn<string>(new ColumnIdentifier(table.IDColumnKey));
            // The symbol column is optional here; when it is absent every exported symbol is an
            // empty string.
            var symbolCol = table.TryGetColumn<string>(new ColumnIdentifier(ColumnNames.GeneSymbol));
            var annot = string.IsNullOrEmpty(_tacResult.TranscriptAnnotationFileName) ? string.Empty : _tacResult.TranscriptAnnotationFileName;

            try
            {
                // GetIDs returns row indices, not probeset IDs; each index is turned into its ID
                // and symbol, with empty string for a missing value.
                var indices = geneList.GetIDs();
                var ids = new string[indices.Length];
                var symbols = new string[indices.Length];
                for (var i = 0; i < indices.Length; ++i)
                {
                    var index = indices[i];
                    ids[i] = idCol.GetValue(index, string.Empty);
                    symbols[i] = symbolCol != null ? symbolCol.GetValue(index, string.Empty) : string.Empty;
                }

                // The name stored inside the file comes from the chosen file name, with the gene
                // list extension removed case-insensitively, not from the list's own name.
                var filename = Path.GetFileName(path);
                TACLibrary.Utils.TrimEnd(TACLibrary.Utils.EXT_TACGENELIST_TXT, ref filename, StringComparison.OrdinalIgnoreCase);

                // write to file
                var info = new TACGeneListInfo()
                {
                    Name = filename,
                    Count = indices.Length,
                    ArrayType = _tacResult.ArrayType,
                    Annotation = annot
                };

                var geneListFile = new TACGeneListFile(info, ids, symbols);

                // FileMode.Create replaces any existing file at the path, and FileShare.None keeps
                // it exclusive until the stream is closed.
                using (Stream outputStream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    geneListFile.WriteTo(outputStream);
                }

                // Runs after the using block, so the file is complete and closed when Explorer
                // opens it.
                TACLibrary.Utils.OpenFilesOrFoldersInExplorer(new string[] { path });
            }
            catch (Exception ex)
            {
                DialogService.Instance.ShowException(ex, errorMessage: ex.Message, dialogTitle: "Export Gene List Failed");
            }
        }

        /// <summary>
        /// Renames the single selected list through the manager; the list keeps its members.
        /// </summary>
        void RenameGeneList()
        {
            var selected = GetSelectedGeneLists(true);
            if (selected.Length == 0)
            {
                return;
            }
            if (selected.Length > 1)
            {
                DialogService.Instance.ShowMessage("More than one gene list is selected. Please select only one gene list to rename.");
                return;
            }

            var geneList = selected[0];

            string newGeneListName, oldGeneListName;
            // The names of all saved lists, compared case-insensitively, are handed to the input
            // box together with the title and prompt.
            using (var dialog = new InputBoxDialogVM("Rename Gene List", "New Gene List Name",
                _tacResult.GeneListManager.SavedGeneLists.Select(g => g.Info.Name).ToList(), StringComparison.OrdinalIgnoreCase))
            {
                dialog.Text = geneList.Name;

                var showDialogResult = dialog.ShowDialog();
                if (showDialogResult != true) // if not specified (null) or cancelled (false)
                {
                    return;
                }

                // Ordinal comparison, so changing only the letter case still counts as a rename.
                if (geneList.Name == dialog.Text)
                {
                    return; // no change
                }

                newGeneListName = dialog.Text;
            }
            oldGeneListName = geneList.Name;

            using (DialogService.Instance.Begin())
            {
                // Updating with the same row indices only changes the name; GeneListVM hears the
                // Updated event and raises Name and Count changes for the view.
                geneList.GeneList.Update(newGeneListName, geneList.GetIDs());
            }


            DialogService.Instance.ShowMessage($"Successfully renamed the gene list from \"{oldGeneListName}\" to \"{newGeneListName}\".");
        }

        /// <summary>
        /// Disposes each view model removed from the collection so it unsubscribes from its gene
        /// list's Updated event.
        /// </summary>
        void GeneListCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e == null) { return; }

            if (e.OldItems != null)
            {
                foreach (GeneListVM item in e.OldItems)
                {
                    item.Dispose();
                }
            }
        }

        /// <summary>
        /// Matches gene symbols against "tc_table" and creates the list; if no entry is non-empty,
        /// only a message is shown.
        /// </summary>
        void CreateGeneListFromSymbols(string geneListName, string[] symbols)
        {
            if (!symbols.Any(s => !string.IsNullOrEmpty(s)))
            {
                DialogService.Instance.ShowMessage("Unable to create gene list because there are no gene symbol(s) specified in the gene list.");
                return;
            }

            var table = _tacResult.TableManager.GetTableAccessor("tc_table");
            var symbolsToIndicesMapping = GetGeneSymbolsToIndicesMapping(table);
            var notFoundList = new List<string>();
            var indices = ConvertSymbolsToIndices(symbols, symbolsToIndicesMapping, notFoundList);

            CreateGeneListFromIndices(geneListName, indices, notFoundList);
        }

        /// <summary>
        /// Shared ending for typed and file imports: with no matched row nothing is created and all
        /// unmatched entries are listed; otherwise the list is added and any unmatched entries are
        /// reported afterwards.
        /// </summary>
        void CreateGeneListFromIndices(string geneListName, int[] indices, List<string> notFoundList)
        {
            if (indices == null || indices.Length == 0)
            {
                DialogService.Instance.ShowMessage($"Unable to create gene list because there are no associating probesets can be found for the following entries ({notFoundList.Count}):\n\n" + String.Join("\n", notFoundList),
                    "Import Gene List");
                return;
            }

            AddExternalGeneList_Indices(geneListName, indices);

            ShowNotFoundList(notFoundList);
        }

        /// <summary>
        /// Matches IDs against the ID-to-row map of "tc_table"; if every entry is null or empty,
        /// only a message is shown.
        /// </summary>
        void CreateGeneListFromIDs(string geneListName, string[] ids)
        {
            if (!ids.Any(s => !string.IsNullOrEmpty(s)))
            {
                DialogService.Instance.ShowMessage("Unable to create gene list because there are no probeset(s) specified in the gene list.");
                return;
            }

            var table = _tacResult.TableManager.GetTableAccessor("tc_table");
            var notFoundList = new List<string>();
            var indices = ConvertIDsToIndices(ids, table.GetMappings(), notFoundList);

            CreateGeneListFromIndices(geneListName, indices, notFoundList);
        }

        /// <summary>
        /// Shows nothing when every entry matched.
        /// </summary>
        private void ShowNotFoundList(List<string> notFoundList)
        {
            if (notFoundList == null || notFoundList.Count == 0)
            {
                return;
            }

            DialogService.Instance.ShowMessage($"Gene list imported, but the following entries ({notFoundList.Count}) are omitted because there are no associating probesets can be found:\n\n" + String.Join("\n", notFoundList),
                "Import Gene List");
        }

        /// <summary>
        /// Imports from a gene list text file, or copies every saved list out of another result
        /// file, matching by ID when the array types agree and by gene symbol otherwise.
        /// </summary>
        void LoadExternalGeneList()
        {
            string path;
            if (!DialogService.Instance.ShowSelectFileDialog("Select Gene List or TACX Result File",
                "Gene List (*.gene_list.txt, *.tacx)|*.gene_list.txt;*.tacx",
                out path, FolderType.Reports))
            {
                return;
            }

            using (DialogService.Instance.Begin())
            {
                try
                {
                    if (path.EndsWith(".gene_list.txt", StringComparison.OrdinalIgnoreCase))
                    {
                        var geneListFile = new TACGeneListFile(path);

                        // IDs are used only when the file's array type equals this result's and
                        // the file carries IDs; otherwise the file's gene symbols are matched.
                        if (geneListFile.Info.ArrayType == _tacResult.ArrayType && geneListFile.IDs != null)
                        {
                            CreateGeneListFromIDs(geneListFile.Info.Name, geneListFile.IDs);
                        }
                        else
                        {
                            CreateGeneListFromSymbols(geneListFile.Info.Name, geneListFile.Symbols);
                        }
                    }
                    else if (path.EndsWith(".tacx", StringComparison.OrdinalIgnoreCase))
                    {
                        var destTable = _tacResult.TableManager.GetTableAccessor("tc_table");

                        // The other result is opened only for reading its lists and is disposed
                        // once they are copied.
                        using (var sourceResult = new TACResult(path))
                        {
                            // Only Expression and FusionRPKM results are accepted; anything else
                            // is rejected with a message through the catch below.
                            if (sourceResult.AnalysisType != AnalysisType.Expression && sourceResult.AnalysisType != AnalysisType.FusionRPKM)
                            {
                                throw new Exception($"Unable to import \"{Path.GetFileName(path)}\" because it is not expression analysis result.");
                            }

                            if (sourceResult.GeneListManager.SavedGeneLists.Count == 0)
                            {
                                throw new Exception($"There are no gene list saved inside \"{Path.GetFileName(path)}\".");
                            }

                            var sourceTable = sourceResult.TableManager.GetTableAccessor("tc_table");
                            // Same array type, so the source rows' IDs are looked up in this
                            // result's ID map; unmatched IDs are dropped silently because no
                            // not-found list is passed.
                            if (sourceResult.ArrayType == _tacResult.ArrayType)
                            {
                                var idCol = sourceTable.GetColumn<string>(new ColumnIdentifier(sourceTable.IDColumnKey));
                                var idToIndicesMapping = destTable.GetMappings();
                                foreach (var savedGeneList in sourceResult.GeneListManager.SavedGeneLists)
                                {
                                    // could not use GetIDs() inside the loop because it's from another result
                                    var ids = GetColumnValues(savedGeneList.GetRows(), idCol);
                                    // A list whose IDs all fail to match is still added, with zero
                                    // rows, since AddExternalGeneList_Indices does not check for
                                    // empty input.
                                    AddExternalGeneList_Indices(savedGeneList.Info.Name, ConvertIDsToIndices(ids, idToIndicesMapping, null));
                                }
                            }
                            else
                            {
                                // A different array type needs gene symbols from the source
                                // result; without that column nothing is imported.
                                var symbolCol = sourceTable.TryGetColumn<string>(new ColumnIdentifier("GeneSymbol"));
                                if (symbolCol == null)
                                {
                                    throw new Exception($"Unable to import \"{Path.GetFileName(path)}\" because it does not have gene symbol information.");
                                }

                                var symbolToIndicesMapping = GetGeneSymbolsToIndicesMapping(destTable);
                                foreach (var savedGeneList in sourceResult.GeneListManager.SavedGeneLists)
                                {
                                    var symbols = GetColumnValues(savedGeneList.GetRows(), symbolCol);
                                    AddExternalGeneList_Indices(savedGeneList.Info.Name, ConvertSymbolsToIndices(symbols, symbolToIndicesMapping, null));
                                }
                            }
                        }
                    }
                    else
                    {
                        throw new Exception("Unknown file type. Please select a gene list or TACX result file.");
                    }
                }
                catch (Exception ex)
                {
                    DialogService.Instance.ShowException(ex, dialogTitle: "Import Gene List Error", dialogHeader: ex.Message);
                }
            }
        }

        /// <summary>
        /// Reads a column value for each row index, using an empty string when a cell has no value;
        /// the converters later skip those empty entries.
        /// </summary>
        private string[] GetColumnValues(int[] indices, ITableColumn<string> col)
        {
            var values = new string[indices.Length];
            for (var i = 0; i < indices.Length; ++i)
            {
                values[i] = col.GetValue(indices[i], string.Empty);
            }
            return values;
        }

        /// <summary>
        /// Builds a map from gene symbol to every row carrying it; cells holding several symbols
        /// separated by ';' are split and trimmed, so a row whose cell reads "A; B" is listed under
        /// both "A" and "B". Keys use the default case-sensitive comparer, and a symbol found on
        /// several rows collects all of them.
        /// </summary>
        private Dictionary<string, List<int>> GetGeneSymbolsToIndicesMapping(ITableAccessor table)
        {
            var symbolCol = table.TryGetColumn<string>(new ColumnIdentifier("GeneSymbol"));
            if (symbolCol == null)
            {
                throw new Exception("Cannot import gene list because there are no gene symbol information available in current result.");
            }

            var symbolsToIndicesMappings = new Dictionary<string, List<int>>();
            for (var index = 0; index < table.RowCount; ++index)
            {
                string symbol;
                // Rows whose value cannot be read or is null are left out of the map.
                if (symbolCol.TryGetValue(index, out symbol) && symbol != null)
                {
                    symbol = symbol.Trim();
                    if (symbol.Contains(';'))
                    {
                        var split = symbol.Split(';');
                        foreach (var s in split)
                        {
                            var s2 = s?.Trim();
                            if (!string.IsNullOrEmpty(s2))
                            {
                                List<int> list;
                                if (!symbolsToIndicesMappings.TryGetValue(s2, out list))
                                {
                                    list = new List<int>();
                                    symbolsToIndicesMappings[s2] = list;
                                }
                                list.Add(index);
                            }
                        }
                    }
                    else
                    {
                        List<int> list;
                        if (!symbolsToIndicesMappings.TryGetValue(symbol, out list))
                        {
                            list = new List<int>();
                            symbolsToIndicesMappings[symbol] = list;
                        }
                        list.Add(index);
                    }
                }
            }
            return symbolsToIndicesMappings;
        }

        /// <summary>
        /// Makes the name unique and adds the list to the manager, whose GeneListAdded event then
        /// puts a new view model into the collection.
        /// </summary>
        void AddExternalGeneList_Indices(string geneListName, int[] indices)
        {
            geneListName = GetNewGeneListName(geneListName);
            this._tacResult.GeneListManager.AddGeneList(geneListName, indices);
        }

        /// <summary>
        /// Maps each non-blank ID to its row index; blank entries are skipped, repeated IDs give
        /// repeated indices, and unmatched IDs go to notFoundList only when one is supplied.
        /// </summary>
        private int[] ConvertIDsToIndices(string[] ids, Dictionary<string, int> idToIndicesMappings, List<string> notFoundList)
        {
            var indices = new List<int>(ids.Length);
            for (var i = 0; i < ids.Length; ++i)
            {
                var id = ids[i];
                if (string.IsNullOrWhiteSpace(id))
                {
                    continue;
                }

                int index;
                if (idToIndicesMappings.TryGetValue(id, out index))
                {
                    indices.Add(index);
                }
                else
                {
                    if (notFoundList != null)
                    {
                        notFoundList.Add(id);
                    }
                }
            }
            return indices.ToArray();
        }

        /// <summary>
        /// Maps each non-blank symbol, or each part of a ';' separated entry, to all its rows,
        /// using a set so shared rows appear once: with "A" at rows 1 and 2 and "B" at rows 2 and
        /// 3, "A;B" yields 1, 2 and 3. An entry counts as found if any part matched, and the whole
        /// entry is reported otherwise.
        /// </summary>
        private int[] ConvertSymbolsToIndices(string[] symbols, Dictionary<string, List<int>> symbolsToIndicesMappings, List<string> notFoundList)
        {
            var indicesHash = new HashSet<int>();
            for (var i = 0; i < symbols.Length; ++i)
            {
                var symbol = symbols[i];
                if (string.IsNullOrWhiteSpace(symbol))
                {
                    continue;
                }

                var found = false;
                if (symbol.Contains(';'))
                {
                    var splitSymbols = symbol.Split(';');
                    foreach (var symbol2 in splitSymbols)
                    {
                        if (string.IsNullOrEmpty(symbol2))
                        {
                            continue;
                        }

                        var actualSymbol = symbol2.Trim();
                        List<int> mappedIndices;
                        if (symbolsToIndicesMappings.TryGetValue(actualSymbol, out mappedIndices))
                        {
                            foreach (var mappedIndex in mappedIndices)
                            {
                                indicesHash.Add(mappedIndex);
                            }
                            found = true;
                        }
                    }
                }
                else
                {
                    List<int> mappedIndices;
                    // A single symbol is looked up as given, without trimming, while parts of a
                    // split entry are trimmed first.
                    if (symbolsToIndicesMappings.TryGetValue(symbol, out mappedIndices))
                    {
                        foreach (var mappedIndex in mappedIndices)
                        {
                            indicesHash.Add(mappedIndex);
                        }
                        found = true;
                    }
                }

                if (!found && notFoundList != null)
                {
                    notFoundList.Add(symbol);
                }
            }
            // The set is converted directly, so the order of the returned indices is not sorted.
            return indicesHash.ToArray();
        }

        /// <summary>
        /// Appends "_1", "_2" and so on to the original name until no saved list matches
        /// case-insensitively: with "Up" and "up_1" saved, "Up" becomes "Up_2".
        /// </summary>
        private string GetNewGeneListName(string geneListName)
        {
            var newGeneListName = geneListName;
            int suffix = 1;
            while (_tacResult.GeneListManager.SavedGeneLists.Any(g => g.Info.Name.Equals(newGeneListName, StringComparison.OrdinalIgnoreCase)))
            {
                newGeneListName = geneListName + "_" + (suffix++);
            }
            return newGeneListName;
        }

        /// <summary>
        /// Deletes each selected list by name; the manager's GeneListRemoved event then removes and
        /// disposes the matching view models.
        /// </summary>
        void RemoveSelectedGeneLists()
        {
            var selectedGeneLists = GetSelectedGeneLists(true);
            if (selectedGeneLists.Length == 0)
            {
                return;
            }

            foreach (var gl in selectedGeneLists)
            {
                _tacResult.GeneListManager.DeleteGeneList(gl.Name);
            }
        }

        /// <summary>
        /// Returns the current selection, never null; by default it also tells the user when
        /// nothing is selected.
        /// </summary>
        public GeneListVM[] GetSelectedGeneLists(bool showNoRowsSelectedMessage = true)
        {
            var selected = this.SelectedGeneLists;
            if (selected.Length == 0 && showNoRowsSelectedMessage)
            {
                DialogService.Instance.ShowMessage("No gene list selected.");
            }
            return selected;
        }

        private void GeneListManager_GeneListAdded(TACResultGeneList obj)
        {
            Collection.Add(new GeneListVM(obj));
        }

        private void GeneListManager_GeneListRemoved(TACResultGeneList obj)
        {
            // Matched by reference to the manager's gene list object, not by name.
            var vm = Collection.FirstOrDefault(g => g.GeneList == obj);
            if (vm != null)
            {
                Collection.Remove(vm);
            }
        }

        /// <summary>
        /// Saves the table's settings before the base class does its own saving.
        /// </summary>
        protected override void OnSave()
        {
            if (Table != null)
            {
                Table.Save();
            }
            base.OnSave();
        }

        protected override FrameworkElement CreateNewView()
        {
            return new GeneListTabView();
        }

        protected override void OnDispose()
        {
            // Unsubscribes only on the first dispose so a repeated call does not run this step
            // again.
            if (!this.Disposed)
            {
                _tacResult.GeneListManager.GeneListAdded -= GeneListManager_GeneListAdded;
                _tacResult.GeneListManager.GeneListRemoved -= GeneListManager_GeneListRemoved;
            }

            if (VennDiagram != null)
            {
                VennDiagram.Dispose();
                // Set to null so the SelectedGeneLists setter skips the disposed diagram.
                VennDiagram = null;
            }

            if (Table != null)
            {
                Table.Dispose();
                Table = null;
            }

            if (this.Collection != null)
            {
                // Cleared while the handler is still attached, so removals raised during clearing
                // can still dispose their view models.
                ResourceUtils.ClearObservableCollection(this.Collection);
                this.Collection.CollectionChanged -= GeneListCollectionChanged;
                this.Collection = null;
            }

            base.OnDispose();
        }
    }
}
