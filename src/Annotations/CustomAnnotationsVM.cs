/*
 * Builds a dialog for choosing an annotation file and the annotation columns to add from it to a
 * table. The constructor lists the files available for the current result and selects the first,
 * and each selection reads that file's header row. The header names are matched against an XML
 * configuration and turned into a tree of checkable nodes, grouped by category. Checking a node
 * spreads the change to its children and up to its parents, and reports back so AllChecked can
 * refresh. CreateAnnotationsColumns gathers the checked leaves and decides whether each column is
 * added or updated. It then builds the columns on a background task and raises the table's
 * column-change events only when that task succeeds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.XPath;
using TACLibrary;
using TACLibrary.Config;
using TACLibrary.Table;
using TACResources;
using TACResources.Table;
using TACResources.ViewModels;

namespace TACViewerLibrary.Annotations
{
    public class CustomAnnotationsVM : DialogVM
    {
        #region Fields (6) 

        private readonly TableVM _table;
        /// <summary>
        /// Top-level nodes: category groups, or column nodes that have no category. Only leaf nodes
        /// carry the column they stand for.
        /// </summary>
        private List<AnnotationNodeVM> _collection;

        private string _error;

        /// <summary>
        /// One flag backs both FirstAssignment and AllAssignments, so the two properties are always
        /// exact opposites.
        /// </summary>
        private bool _firstAssignmentOnly;

        /// <summary>
        /// Item1 is the library file name. Item2 is true only for the probeset file, which is
        /// loaded and applied at the sub-row level.
        /// </summary>
        private Tuple<string, bool> _selectedAnnotation;

        /// <summary>
        /// Raised while the AllChecked setter changes every top-level node, so that the per-node
        /// callbacks raise no change notice. The setter raises a single notice at the end.
        /// </summary>
        private bool _ignoreNodeChecked;

        #endregion Fields 

        #region Constructors (1) 

        public CustomAnnotationsVM(TableVM table, TACResult tacResult)
            : base("Customize Annotations", new Size(500.0, 650.0),
                  new DialogWindowOptions(DialogButton.Cancel, null, false, true, false, false, true, true))
        {
            _table = table;

            AnnotationFiles = new List<Tuple<string, bool>>();
            // The transcript file entry always has Item2 set to false.
            if (!string.IsNullOrEmpty(tacResult.TranscriptAnnotationFileName))
                AnnotationFiles.Add(new Tuple<string, bool>(tacResult.TranscriptAnnotationFileName, false));
            // The probeset entry is offered only when the analysis type passes IsExonLv, a file
            // name is present and the table has a sub-table accessor. Columns at that level are
            // written through SubTableAccessor.
            if (Utils.IsExonLv(tacResult.AnalysisType) && !string.IsNullOrEmpty(tacResult.ProbesetAnnotationFileName)
                && table.SubTableAccessor != null)
                AnnotationFiles.Add(new Tuple<string, bool>(tacResult.ProbesetAnnotationFileName, true));

            // Assigning through the property loads the file at once. With no files, FirstOrDefault
            // gives null and the setter installs an empty Collection.
            SelectedAnnotation = AnnotationFiles.FirstOrDefault();
        }

        #endregion Constructors 

        #region Properties (7) 

        /// <summary>
        /// The getter reads true only when every top-level node is checked, and a group counts as
        /// checked only when all its children are. An empty but non-null Collection also reads
        /// true, because All returns true on an empty list.
        /// </summary>
        public bool AllChecked
        {
            get
            {
                if (Collection != null)
                    return Collection.All(c => c.IsChecked);
                return false;
            }
            set
            {
                if (Collection != null)
                {
                    _ignoreNodeChecked = true;
                    // Each top-level node passes the value down to all of its descendants through
                    // SetIsChecked.
                    Collection.ForEach(c => c.IsChecked = value);
                    _ignoreNodeChecked = false;
                }
                OnPropertyChanged("AllChecked");
            }
        }

        public bool AllAssignments
        {
            get { return !_firstAssignmentOnly; }
            set
            {
                // When the value is unchanged, the setter returns without notifying. For example,
                // setting true while _firstAssignmentOnly is already false does nothing.
                if (_firstAssignmentOnly == !value)
                    return;
                _firstAssignmentOnly = !value;
                OnPropertyChanged(new string[] { "FirstAssignment", "AllAssignments" });
            }
        }

        public List<AnnotationNodeVM> Collection
        {
            get { return _collection; }
            private set { _collection = value; OnPropertyChanged("Collection"); }
        }

        public List<Tuple<string, bool>> AnnotationFiles { get; private set; }

        public string Error
        {
            get { return _error; }
            private set { SetField(ref _error, value, "Error"); }
        }

        public bool FirstAssignment
        {
            get { return _firstAssignmentOnly; }
            set
            {
                if (_firstAssignmentOnly == value)
                    return;
                _firstAssignmentOnly = value;
                OnPropertyChanged(new string[] { "FirstAssignment", "AllAssignments" });
            }
        }

        public Tuple<string, bool> SelectedAnnotation
        {
            get { return _selectedAnnotation; }
            set
            {
                _selectedAnnotation = value;
                // Any message left from the previous file is dropped, because
                // CreateAnnotationsColumns does nothing while Error is non-null.
                Error = null;
                if (_selectedAnnotation == null)
                {
                    Collection = new List<AnnotationNodeVM>(0);
                    Error = null;
                }
                else
                    Collection = LoadAnnotationFile(ConfigService.Instance.GetLibraryFilePath(_selectedAnnotation.Item1,
                                                                                              false),
                                                    _selectedAnnotation.Item2);
                OnPropertyChanged("SelectedAnnotation");
            }
        }

        #endregion Properties 

        #region Methods (7) 

        // Public Methods (1) 

        public void CreateAnnotationsColumns()
        {
            // Nothing is done when no file is selected or the selected file failed to load.
            if (SelectedAnnotation == null || Error != null)
                return;

            try
            {
                bool isExonLevel = SelectedAnnotation.Item2;
                string annotationFilePath = ConfigService.Instance.GetLibraryFilePath(SelectedAnnotation.Item1, true);

                List<AnnotationColumnVM> columns = new List<AnnotationColumnVM>();
                // Only checked leaves that carry a column contribute. If nothing is checked, the
                // method returns without any message.
                if (Collection != null)
                    Collection.ForEach(c => columns.AddRange(GetSelectedAnnotations(c)));
                if (columns.Count == 0)
                    return;

                List<AnnotationColumnInfo> annotations = new List<AnnotationColumnInfo>();
                List<TableAccessorColumnChangeEventArgs> changes = new List<TableAccessorColumnChangeEventArgs>();
                foreach (AnnotationColumnVM column in columns)
                {
                    // A table column matching by display name (ignoring case) and by level is
                    // reused under its existing key and reported as Updated. Any other column gets
                    // a new key and is reported as Added.
                    ColumnVM existingColumn = FindExistingColumn(column, isExonLevel);
                    string columnKey;
                    if (existingColumn != null)
                    {
                        columnKey = existingColumn.ColumnID.ColumnKey;
                        changes.Add(new TableAccessorColumnChangeEventArgs(new ColumnIdentifier(columnKey, null), 
                                                                           TableAccessorColumnEvent.Updated,
                                                                           TableColumnType.Annotation));
                    }
                    else
                    {
                        // Sub-row keys get a prefix so they stay apart from transcript-level ones.
                        // For example, display name "Gene" gives the key "_EXON_Gene" at that
                        // level and plain "Gene" otherwise.
                        columnKey = isExonLevel ? "_EXON_" + column.ColumnDisplayName : column.ColumnDisplayName;
                        changes.Add(new TableAccessorColumnChangeEventArgs(new ColumnIdentifier(columnKey, null),
                                                                           TableAccessorColumnEvent.Added,
                                                                           TableColumnType.Annotation));
                    }
                    // SubfieldIndex is -1 for a whole column, or the subfield's position from the
                    // configuration.
                    annotations.Add(new AnnotationColumnInfo(column.ColumnName, column.ColumnDisplayName, columnKey,
                                                             column.SubfieldIndex, -1, null));
                }

                ITableAccessor tableAccessor = isExonLevel ? _table.SubTableAccessor : _table.TableAccessor;

                // The changes list is complete before the task starts. The completion callback
                // always ends the progress state first, then either shows the error or raises the
                // change events.
                DialogService.Instance.BeginProcess(true);
                TaskHelper.RunAsync(() => AnnotationColumnCreator.CreateAnnotationColumns(tableAccessor,
                                                                                                  annotationFilePath,
                                                                                                  !isExonLevel,
                                                                                                  annotations,
                                                                                                  AllAssignments, 
                                                                                                  false),
                                    ex =>
                                    {
                                        DialogService.Instance.EndProcess(true);
                                        if (ex != null)
                                            DialogService.Instance.ShowException(ex, "Customize Annotations Error", "An error occurred while customizing annotations: " + ex.Message,
                                                DialogButton.OK);
                                        else
                                            tableAccessor.RaiseColumnsChangedEvent(changes);
                                    }, true);
            }
            catch (Exception ex)
            {
                // Catches failures that happen before the background task starts, such as path
                // lookup. Failures inside the task arrive through the callback's ex instead.
                DialogService.Instance.ShowException(ex, "Customize Annotations Error", "An error occurred while customizing annotations: " + ex.Message,
                    DialogButton.OK);
            }
        }

        // Private Methods (5) 

        private List<AnnotationColumnVM> GetSelectedAnnotations(AnnotationNodeVM node)
        {
            // Walks the tree depth first. A node with children contributes only through its
            // leaves, so its own IsChecked is ignored. A column node whose subfields are all
            // disabled ends up with no children and no Column, so it is skipped.
            List<AnnotationColumnVM> columns = new List<AnnotationColumnVM>();
            if (node.Children.Count > 0)
            {
                foreach (AnnotationNodeVM child in node.Children)
                    columns.AddRange(GetSelectedAnnotations(child));
            }
            else if (node.Column != null && node.IsChecked)
                columns.Add(node.Column);
            return columns;
        }

        private ColumnVM FindExistingColumn(AnnotationColumnVM column, bool isExonLevel)
        {
            // Requires both a case-insensitive name match against the display name and
            // IsSubRowColumn equal to the requested level. The same name at the other level is
            // treated as a new column.
            return _table.AllColumns.FirstOrDefault(
                                c => c.ColumnInfo.ColumnName.Equals(column.ColumnDisplayName,
                                                                    StringComparison.OrdinalIgnoreCase) &&
                                     c.IsSubRowColumn == isExonLevel);
        }

        private List<AnnotationNodeVM> LoadAnnotationFile(string annotationFilePath, bool isExonLevel)
        {
            // The configuration is read outside the try block below. A failure while reading it is
            // therefore not turned into Error; it propagates to whoever assigned
            // SelectedAnnotation, including the constructor.
            List<AnnotationColumnVM> annotationColumns = LoadAnnotationConfiguration(
                ConfigService.Instance.GetAnnotationConfigFilePath(ConfigService.Instance.GetAnnotationFileType(
                    annotationFilePath)));

            StreamReader sr = null;
            try
            {
                List<AnnotationNodeVM> groups = new List<AnnotationNodeVM>();

                sr = new StreamReader(new FileStream(annotationFilePath, FileMode.Open, FileAccess.Read, FileShare.Read));
                Dictionary<string, string> headerLines;
                // The line returned after the header lines are skipped holds the column names,
                // which are split on commas.
                List<string> columnNames = Utils.ParseLine(Utils.SkipHeaders(sr, out headerLines), ',');
                foreach (string columnName in columnNames)
                {
                    AnnotationColumnVM column = annotationColumns.FirstOrDefault(c => c.ColumnName.Equals(columnName,
                                                                                                           StringComparison.
                                                                                                               OrdinalIgnoreCase));
                    // A file column missing from the configuration is shown enabled, with no
                    // category and no subfields, under its own name.
                    if (column == null)
                        column = new AnnotationColumnVM(columnName, columnName, true, string.Empty, -1);
                    // Columns disabled in the configuration are left out of the tree entirely.
                    if (!column.IsEnabled)
                        continue;

                    AnnotationNodeVM node = new AnnotationNodeVM(column.ColumnDisplayName, OnAnnotationNodeIsCheckedChanged);
                    // A column with subfields becomes a parent whose children are its enabled
                    // subfields, each marked AddedAlready separately. The parent itself gets no
                    // Column.
                    if (column.Subfields.Count > 0)
                    {
                        foreach (AnnotationColumnVM subfield in column.Subfields)
                        {
                            if (subfield.IsEnabled)
                            {
                                node.AddChild(new AnnotationNodeVM(subfield.ColumnDisplayName, OnAnnotationNodeIsCheckedChanged)
                                {
                                    Column = subfield,
                                    AddedAlready = FindExistingColumn(subfield, isExonLevel) != null
                                });
                            }
                        }
                    }
                    else
                    {
                        node.Column = column;
                        node.AddedAlready = FindExistingColumn(column, isExonLevel) != null;
                    }

                    if (!string.IsNullOrWhiteSpace(column.Category))
                    {
                        // Groups are matched by exact, case-sensitive category name and created
                        // the first time a category appears. They therefore follow the order of
                        // the file's header.
                        AnnotationNodeVM group = groups.FirstOrDefault(n => n.Name.Equals(column.Category));
                        if (group == null)
                        {
                            group = new AnnotationNodeVM(column.Category, OnAnnotationNodeIsCheckedChanged);
                            groups.Add(group);
                        }
                        group.AddChild(node);
                    }
                    else
                        groups.Add(node);
                }
                return groups;
            }
            catch (Exception ex)
            {
                // On failure the dialog shows the message and an empty list. Error is cleared
                // whenever a selection is assigned, before the file is loaded.
                Error = ex.Message;
                return new List<AnnotationNodeVM>(0);
            }
            finally
            {
                // Runs on both the success and failure paths, so the file is closed before the
                // list or the empty fallback is returned.
                if (sr != null)
                    sr.Close();
            }
        }

        private List<AnnotationColumnVM> LoadAnnotationConfiguration(string annotationConfigFilePath)
        {
            List<AnnotationColumnVM> annotationColumns = new List<AnnotationColumnVM>();

            // Only Column elements with a non-blank columnName are kept. A missing or unparsable
            // isEnabled attribute counts as false, and a blank display name falls back to
            // columnName.
            XPathDocument doc = new XPathDocument(new FileStream(annotationConfigFilePath, FileMode.Open, FileAccess.Read,
                                                                 FileShare.Read));
            XPathNavigator nav = doc.CreateNavigator();
            foreach (XPathNavigator column in nav.Select("AnnotationConfig/Columns/Column"))
            {
                string columnName = column.GetAttribute("columnName", string.Empty);
                string columnDisplayName = column.GetAttribute("columnDisplayName", string.Empty);
                string category = column.GetAttribute("category", string.Empty);
                bool isEnabled;
                if (!bool.TryParse(column.GetAttribute("isEnabled", string.Empty), out isEnabled))
                    isEnabled = false;

                if (!string.IsNullOrWhiteSpace(columnName))
                {
                    if (string.IsNullOrWhiteSpace(columnDisplayName))
                        columnDisplayName = columnName;

                    AnnotationColumnVM annotationColumn = new AnnotationColumnVM(columnName, columnDisplayName, isEnabled, category, -1);
                    // The index counts every subfield, disabled ones included, so it stays equal
                    // to the subfield's position in the configuration. For example, with the
                    // second of three subfields disabled, the third still gets index 2.
                    int subfieldIndex = 0;
                    foreach (XPathNavigator subfield in column.Select("Subfields/Subfield"))
                    {
                        string subfieldDisplayName = subfield.GetAttribute("columnDisplayName", string.Empty);
                        if (string.IsNullOrWhiteSpace(subfieldDisplayName))
                            subfieldDisplayName = "Subfield" + (annotationColumn.Subfields.Count + 1);
                        bool isSubfieldEnabled;
                        if (!bool.TryParse(subfield.GetAttribute("isEnabled", string.Empty), out isSubfieldEnabled))
                            isSubfieldEnabled = false;

                        // Subfields carry the parent's columnName. They differ from the parent and
                        // from each other only by display name and SubfieldIndex.
                        annotationColumn.Subfields.Add(new AnnotationColumnVM(columnName, subfieldDisplayName,
                                                                              isSubfieldEnabled, string.Empty, subfieldIndex++));

                    }
                    annotationColumns.Add(annotationColumn);
                }
            }

            return annotationColumns;
        }

        /// <summary>
        /// Called for every node whose checked state actually changes, including parents updated by
        /// VerifyIsChecked.
        /// </summary>
        private void OnAnnotationNodeIsCheckedChanged(AnnotationNodeVM node)
        {
            if (_ignoreNodeChecked)
                return;
            OnPropertyChanged("AllChecked");
        }

        // Protected Methods (1) 

        protected override FrameworkElement CreateNewView()
        {
            return new CustomAnnotationsView();
        }

        #endregion Methods 
    }

    /// <summary>
    /// Immutable description of a file column or of one of its subfields. Whole columns use -1 for
    /// SubfieldIndex, and subfields have no category.
    /// </summary>
    public class AnnotationColumnVM
    {
        #region Fields (6) 

        public readonly string ColumnName;

        public readonly string ColumnDisplayName;

        public readonly bool IsEnabled;

        public readonly string Category;

        public readonly int SubfieldIndex;

        public readonly List<AnnotationColumnVM> Subfields = new List<AnnotationColumnVM>();

        #endregion Fields 

        #region Constructors (1) 

        public AnnotationColumnVM(string columnName, string columnDisplayName, bool isEnabled, string category,
                                  int subfieldIndex)
        {
            ColumnName = columnName;
            ColumnDisplayName = columnDisplayName;
            IsEnabled = isEnabled;
            Category = category;
            SubfieldIndex = subfieldIndex;
        }

        #endregion Constructors 
    }

    public class AnnotationNodeVM : BaseVM
    {
        #region Fields (3) 

        /// <summary>
        /// Set only by AddChild and used to re-evaluate the parent after this node changes.
        /// </summary>
        private AnnotationNodeVM _parent;

        private readonly Action<AnnotationNodeVM> _onIsCheckedChanged;

        private bool _isChecked;

        #endregion Fields 

        #region Constructors (1) 

        public AnnotationNodeVM(string name, Action<AnnotationNodeVM> onIsCheckedChanged)
        {
            Name = name;
            Children = new List<AnnotationNodeVM>();
            _onIsCheckedChanged = onIsCheckedChanged;
        }

        #endregion Constructors 

        #region Properties (5) 

        public List<AnnotationNodeVM> Children { get; private set; }

        public AnnotationColumnVM Column { get; set; }

        public bool AddedAlready { get; set; }

        public string Name { get; private set; }

        /// <summary>
        /// A change from outside goes both ways: down to all descendants and up through the
        /// ancestors.
        /// </summary>
        public bool IsChecked
        {
            get { return _isChecked; }
            set { SetIsChecked(value, true, true); }
        }

        #endregion Properties 

        #region Methods (3) 

        // Public Methods (1) 

        public void AddChild(AnnotationNodeVM child)
        {
            child._parent = this;
            Children.Add(child);
        }

        // Private Methods (2) 

        private void SetIsChecked(bool isChecked, bool updateParent, bool updateChildren)
        {
            // This early return ends the recursion: nodes whose value already matches stop the
            // spread and raise no callback or notice.
            if (isChecked == _isChecked)
                return;

            _isChecked = isChecked;
            if (updateChildren)
                Children.ForEach(c => c.SetIsChecked(_isChecked, false, true));
            // The parent is re-evaluated after the whole subtree has taken the new value. The
            // callback then fires for this node after its descendants have fired.
            if (updateParent && _parent != null)
                _parent.VerifyIsChecked();
            if (_onIsCheckedChanged != null)
                _onIsCheckedChanged(this);
            OnPropertyChanged("IsChecked");
        }

        private void VerifyIsChecked()
        {
            // A parent is checked exactly when all its children are checked. For example, with
            // three children, unchecking one clears the parent, and checking it again sets the
            // parent back. A node with no children evaluates to true.
            bool isChecked = !Children.Any(c => !c.IsChecked);
            // The result moves further up with updateChildren false, so the siblings of the
            // changed child are left as they are.
            SetIsChecked(isChecked, true, false);
        }

        #endregion Methods 
    }
}
