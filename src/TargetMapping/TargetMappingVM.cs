/*
 * Links a caller-supplied TC table with a second TAC result file to build an interaction network
 * for this tab. Load first unloads any earlier state, then opens the second result and checks that
 * it is an expression analysis with a contrast matrix. It builds that result's table and calls
 * LoadMappings. LoadMappings takes target genes from whichever table has them (the first table is
 * tried first) and matches them by lowercased gene symbol against rows of the other table.
 * CreateNodes turns those matches into two dictionaries of cross-linked MappingNode objects.
 * Unload saves and disposes everything opened from the second file. The validated-content switch
 * reloads the same file, and OnSave persists that switch and the colour scale.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using TACLibrary;
using TACLibrary.Analysis;
using TACLibrary.Config;
using TACLibrary.Table;
using TACResources;
using TACResources.ColorScale;
using TACResources.Table;
using TACResources.ViewModels;
using TACViewerLibrary.TC;

namespace TACViewerLibrary.TargetMapping {
    public class TargetMappingVM : ResultTabVM
    {
        /// <summary>
        /// Owned by the caller. Unload only clears the bolding and the external column on it, while
        /// _table2 is saved and disposed.
        /// </summary>
        private TCTableVM _table1;
        private TCTableVM _table2;
        private ContrastSelectionVM _contrastSelection2;
        private TACResult _result1;
        private TACResult _result2;
        private NetworkVM _network;
        private readonly FloatColorScaleVM _colorScale;
        private readonly ViewerSetting _settings;

        public NetworkVM Network {
            get { return _network; }
            private set
            {
                _network = value;
                OnPropertyChanged("Network");
            }
        }

        public string TargetTACFilePath {
            get { return _result2 != null ? _result2.FilePath : null; }
        }

        public string TargetTACFileName {
            get {
                var filePath = TargetTACFilePath;
                return !string.IsNullOrWhiteSpace(filePath) ? Path.GetFileName(filePath) : null;
            }
        }

        private ViewProperty<bool> _validatedContent = new ViewProperty<bool>(true);

        public TargetMappingVM(TACResult result1, ViewerSetting settings) : base("Interaction Network") {
             _result1 = result1;
            _settings = settings;
            // The defaults are replaced by any colour scale setting string saved earlier by
            // OnSave.
            _colorScale = new FloatColorScaleVM(Colors.Red, Colors.White, Colors.Green, 0.5f, false, true, false, -16, 16, -16, 16, true);
            _colorScale.ApplySettings(settings.Get<string>("Interaction_ColorScale", null));
            // The config value (default true) sets the initial state, and the per-viewer setting
            // then overrides it when present.
            _validatedContent = new ViewProperty<bool>(ConfigService.Instance.GetConfigValueBool("InteractionUseValidatedContents", null, true));
            _validatedContent.Property = settings.Get("Interaction_ValidatedContent", _validatedContent.Property);
            // Unsubscribed in OnDispose so that a disposed tab does not reload.
            _validatedContent.PropertyChanged += _validatedContent_PropertyChanged;
            RemoveCommand = new GenericCommand(RemoveTab);
        }

        /// <summary>
        /// Closes the interaction tab (raises OnRemoved).
        /// </summary>
        public System.Windows.Input.ICommand RemoveCommand { get; private set; }

        /// <summary>
        /// Rebuilds the network using the other target column. Save runs first so the current
        /// network and table state is written before Load unloads it. _table1 is passed as an
        /// argument before Load calls Unload, which is why the reference survives that call. The
        /// choice is also stored as the global config default.
        /// </summary>
        void _validatedContent_PropertyChanged()
        {
            var path = TargetTACFilePath;
            if (!string.IsNullOrEmpty(path))
            {
                Save();
                Load(_table1, path);
            }
            ConfigService.Instance.SetConfigValue("InteractionUseValidatedContents", _validatedContent.Property); 
        }

        /// <summary>
        /// Unload runs first, so each call replaces any earlier mapping. On any failure Unload runs
        /// again to release partly opened objects, and the error is rethrown with the file name and
        /// the original as inner exception.
        /// </summary>
        public void Load(TCTableVM table1, string tacFilePath) {
            Unload();
            try {
                using (DialogService.Instance.Begin(false)) {
                    _table1 = table1;
                    _result2 = new TACResult(tacFilePath);
                    // Only EmpiricalBayes and AnOVa results are accepted.
                    if (_result2.AnalysisType != AnalysisType.EmpiricalBayes && _result2.AnalysisType != AnalysisType.AnOVa)
                        throw new Exception("Not expression analysis result");

                    var cm = _result2.ContrastMatrix;
                    if (cm == null)
                        throw new Exception("Unable to load contrast matrix");

                    _contrastSelection2 = new ContrastSelectionVM(cm.Contrasts, _result2.Settings) {HasFactorContrasts = false};
                    // A missing or factor-level current contrast is replaced by the first
                    // comparison contrast, which is null when there are none.
                    if (_contrastSelection2.CurrentContrast == null || _contrastSelection2.CurrentContrast.ContrastType == ContrastType.FactorLevel) _contrastSelection2.CurrentContrast = _contrastSelection2.ComparisonContrasts.FirstOrDefault();

                    var tableManager = _result2.TableManager;
                    var tableAccessor = tableManager.GetTableAccessor("tc_table");
                    _table2 = new TCTableVM(_result2, tableAccessor, _result2.Settings.GetSubConfig("GeneViewSubConfig").GetSubConfig("GeneViewTableSubConfig"), _contrastSelection2.CurrentContrast, _contrastSelection2.AllContrasts);
                    _table2.Initialize();
                    // May throw when neither table has a target-gene column, or when the other
                    // table lacks GeneSymbol. Load then cleans up.
                    Network = LoadMappings(_table1, _table2);
                    OnPropertyChanged("TargetTACFilePath", "TargetTACFileName");
                }
            }
            catch (Exception ex) {
                Unload();
                throw new Exception(string.Format("Unable to open {0}:\n{1}", Path.GetFileName(tacFilePath), ex.Message), ex);
            }
        }

        /// <summary>
        /// isTable1Fork records which table supplies the target genes. hasValidatedContent reflects
        /// the table whose column was finally used. CreateNodes always receives the target-gene
        /// table first, so the table arguments and out parameters are swapped when table2 is that
        /// table. This keeps nodeDictionary1 belonging to table1.
        /// </summary>
        private NetworkVM LoadMappings(TCTableVM table1, TCTableVM table2) {
            var isTable1Fork = true;
            bool hasValidatedContent;
            var miRNAMappings = GetmiRNAMappings(table1, _validatedContent.Property, out hasValidatedContent);
            if (miRNAMappings == null) {
                isTable1Fork = false;
                miRNAMappings = GetmiRNAMappings(table2, _validatedContent.Property, out hasValidatedContent);
            }
            if (miRNAMappings == null) {
                throw new Exception("Target Gene column is not found. Please select a different TAC result file.");    
            }
            Dictionary<string, MappingNode> nodeDictionary1, nodeDictionary2;
            if (isTable1Fork) {
                CreateNodes(GetMappings(miRNAMappings, table2), isTable1Fork, table1, table2, out nodeDictionary1, out nodeDictionary2);
            }
            else {
                CreateNodes(GetMappings(miRNAMappings, table1), isTable1Fork, table2, table1, out nodeDictionary2, out nodeDictionary1);
            }

            return new NetworkVM(table1, table2, _contrastSelection2
                , _result1, _result2, nodeDictionary1, nodeDictionary2, _colorScale, isTable1Fork, _settings, hasValidatedContent,_validatedContent);
        }

        /// <summary>
        /// Creates one node per row of the target-gene table and links it both ways to nodes of its
        /// matched rows. nodeDictionary2 shares one node per matched row ID, so a row hit by
        /// several target-gene rows gets a single node with several links. Unlinked target-gene
        /// rows are marked with SetToEmptyLinks. Rows of the other table that were never matched
        /// get a node built with the third argument set to true.
        /// </summary>
        private static void CreateNodes(Dictionary<string, HashSet<RowVM>> idToTCsMapping, bool ismiRNAFirst, TableVM table1, TableVM table2, out Dictionary<string, MappingNode> nodeDictionary1, out Dictionary<string, MappingNode> nodeDictionary2) {
            nodeDictionary1 = new Dictionary<string, MappingNode>();
            nodeDictionary2 = new Dictionary<string, MappingNode>();
            foreach (var miRNARow in table1.FullCollection) {
                var miRNANode = new MappingNode(miRNARow, ismiRNAFirst);
                HashSet<RowVM> tcRows;
                if (idToTCsMapping.TryGetValue(miRNARow.ID, out tcRows)) {
                    foreach (var tcRow in tcRows) {
                        MappingNode tcNode;
                        if (!nodeDictionary2.TryGetValue(tcRow.ID, out tcNode)) {
                            tcNode = new MappingNode(tcRow, !ismiRNAFirst);
                            nodeDictionary2[tcRow.ID] = tcNode;
                        }
                        miRNANode.Links.Add(tcNode);
                        tcNode.Links.Add(miRNANode);
                    }
                }
                nodeDictionary1[miRNARow.ID] = miRNANode;
                if (miRNANode.Links.Count <= 0) miRNANode.SetToEmptyLinks();
            }
            foreach (var tcRow in table2.FullCollection) {
                if (!nodeDictionary2.ContainsKey(tcRow.ID)) {
                    nodeDictionary2[tcRow.ID] = new MappingNode(tcRow, !ismiRNAFirst, true);
                }
            }
        }

        /// <summary>
        /// First indexes every row of the table by each gene symbol in its GeneSymbol cell, split
        /// on ';' and ',', trimmed and lowercased. For example, "ABC1; abc2,ABC1" indexes the row
        /// under "abc1" and "abc2". Each target-gene row ID then maps to the union of rows found
        /// for its genes. IDs with no match are left out.
        /// </summary>
        private static Dictionary<string, HashSet<RowVM>> GetMappings(Dictionary<string, HashSet<string>> miRNAMappings, TableVM table) {
            var tcGeneMappingColumn = new ColumnIdentifier("GeneSymbol");
            if (!table.TableAccessor.HasColumn(tcGeneMappingColumn)) {
                throw new Exception("No Gene Symbol Information found");    
            }
            var geneToTcMappings = new Dictionary<string, HashSet<RowVM>>();
            var tcGeneSymbolColumn = table.TableAccessor.GetColumn<string>(tcGeneMappingColumn, false);
            foreach (var tcRow in table.FullCollection) {
                string tcGeneSymbol;
                if (tcGeneSymbolColumn.TryGetValue(tcRow.RowIndex, out tcGeneSymbol) && !string.IsNullOrEmpty(tcGeneSymbol)) {
                    var symbols = tcGeneSymbol.Split(new [] {';', ','});
                    foreach (var s in symbols) {
                        var cleanedSymbol = s.Trim().ToLower();
                        if (cleanedSymbol != string.Empty) {
                            HashSet<RowVM> rowSet;
                            if (!geneToTcMappings.TryGetValue(cleanedSymbol, out rowSet)) {
                                rowSet = new HashSet<RowVM>();
                                geneToTcMappings[cleanedSymbol] = rowSet;
                            }
                            rowSet.Add(tcRow);
                        }
                    }
                }
            }
            var dic = new Dictionary<string, HashSet<RowVM>>();
            foreach (var kvp in miRNAMappings) {
                var tcSet = new HashSet<RowVM>();
                foreach (var miRNANeedle in kvp.Value) {
                    HashSet<RowVM> tcRowSet;
                    if (geneToTcMappings.TryGetValue(miRNANeedle, out tcRowSet)) {
                        foreach (var row in tcRowSet) tcSet.Add(row);
                    }
                }
                if (tcSet.Count > 0) dic[kvp.Key] = tcSet;
            }
            return dic;
        }

        /// <summary>
        /// Uses ValidatedGenes only when it is requested and present, otherwise TargetGenes. It
        /// returns null when the chosen column is missing, which LoadMappings uses to try the other
        /// table.
        /// </summary>
        private static Dictionary<String, HashSet<String>> GetmiRNAMappings(TableVM table, bool validatedContent, out bool hasValidatedContent) {
            hasValidatedContent = table.TableAccessor.HasColumn(new ColumnIdentifier("ValidatedGenes"));
            var target = validatedContent & hasValidatedContent ? "ValidatedGenes" : "TargetGenes";
            var targetColumnId = new ColumnIdentifier(target);
            if (!table.TableAccessor.HasColumn(targetColumnId)) {
                return null;    
            }
            var predictedTargetColumn = table.TableAccessor.GetColumn<string>(targetColumnId, false);
            var dic = new Dictionary<string, HashSet<String>>();
            foreach (var row in table.FullCollection) {
                string targets;
                if (predictedTargetColumn.TryGetValue(row.RowIndex, out targets) && !string.IsNullOrEmpty(targets)) {
                    var targetSet = new HashSet<String>();
                    // Split only on ';'. Values are trimmed and lowercased to match the keys built
                    // in GetMappings.
                    var splittedValidatedGenes = targets.Split(new [] {';'});
                    foreach (var target2 in splittedValidatedGenes) {
                        targetSet.Add(target2.Trim().ToLower());
                    }
                    if (targetSet.Count > 0) dic[row.ID] = targetSet;
                }
            }
            return dic;
        }

       /// <summary>
       /// Each step checks for null, so repeated calls are harmless. The network is disposed before
       /// the tables and result it was built from. Save and dispose failures of the second result
       /// are only logged, so cleanup still clears the reference and raises the path change
       /// notification.
       /// </summary>
       private void Unload() {
            if (Network != null) {
                Network.Dispose();
                Network = null;
            }
            if (_table1 != null) {
                foreach (var row in _table1.FullCollection) row.IsBolded = false;
                _table1.RemoveExternalColumn(new ColumnIdentifier("TargetBuckets"));
                _table1 = null;
            }
            if (_table2 != null) {
                _table2.RemoveExternalColumn(new ColumnIdentifier("TargetBuckets"));
                _table2.Save();
                _table2.Dispose();
                _table2 = null;
            }
            if (_contrastSelection2 != null) {
                _contrastSelection2.Save();
                _contrastSelection2.Dispose();
                _contrastSelection2 = null;
            }
            if (_result2 != null) {
                try {
                    _result2.Save();
                } catch (Exception ex) {
                    Logger.LogException(new Exception("saving target mapping result2 failed: " + ex.Message, ex));
                }

                try {
                    _result2.Dispose();
                } catch (Exception ex) {
                    Logger.LogException(new Exception("disposing target mapping result2 failed: " + ex.Message, ex));
                }
                _result2 = null;
            }
            OnPropertyChanged("TargetTACFilePath", "TargetTACFileName");
        }

        protected override FrameworkElement CreateNewView()
        {
            return new TargetMappingView();
        }

        protected override void OnDispose()
        {
            Unload();
            if (!Disposed) _validatedContent.PropertyChanged -= _validatedContent_PropertyChanged;
            base.OnDispose();
        }

        /// <summary>
        /// Writes the values that the constructor reads back under the same setting keys.
        /// </summary>
        protected override void OnSave() {
            _settings.Set("Interaction_ValidatedContent", _validatedContent.Property);
            _settings.Set("Interaction_ColorScale", _colorScale.GetSettingString());
            if(Network!=null)Network.Save();
            base.OnSave();
        }

    }
}
