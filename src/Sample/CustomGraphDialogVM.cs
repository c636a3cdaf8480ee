/*
 * Drives a dialog in which columns are picked in click order to build a named custom graph, and
 * stores graph definitions as text. CustomGraphDialogVM wraps each column in a CustomGraphColumnVM
 * whose SelectionIndex is its position in SelectedItems, or -1 when it is not selected. Select and
 * Unselect keep that list and the indices in step. When OK is pressed, OnWindowClosing checks the
 * name and the selection and keeps the window open on a failure. CustomGraphInfo records a plot's
 * title, type and column keys, and converts lists of these to and from Base64-encoded XML.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using TACLibrary;
using TACLibrary.Analysis;
using TACLibrary.Config;
using TACLibrary.NetAffx;
using TACLibrary.Table;
using TACResources;
using TACResources.Table;
using TACResources.ViewModels;

namespace TACViewerLibrary.Sample
{
    public class CustomGraphDialogVM : DialogVM
    {
        /// <summary>
        /// These names are compared against GraphName on OK, ignoring case.
        /// </summary>
        private readonly List<string> _existingGraphNames;
        private string _graphName;
        public List<CustomGraphColumnVM> Columns { get; private set; }
        public List<CustomGraphColumnVM> SelectedItems { get; private set; }
        public ICommand UnselectAllCommand { get; private set; }

        public string GraphName
        {
            get { return _graphName; }
            set
            {
                this.SetField(ref _graphName, value);
            }
        }

        public CustomGraphDialogVM(List<ColumnVM> columns, string title, string initialGraphName, List<string> existingGraphNames)
            : base(title, new Size(400,500), 
                new DialogWindowOptions(DialogButton.OKCancel, resizable: true, showTitleBar: false, hideMinimize: false, hideMaximize: true, hideClose: true))
        {
            // Each column is wrapped once, and every wrapper starts unselected with SelectionIndex
            // -1.
            this.Columns = columns.Select(c => new CustomGraphColumnVM(c)).ToList();
            this.SelectedItems = new List<CustomGraphColumnVM>();
            this.UnselectAllCommand = new GenericCommand(UnselectAll);
            this._graphName = initialGraphName;
            this._existingGraphNames = existingGraphNames;
        }
        
        private void UnselectAll()
        {
            // Each selected wrapper is reset to -1 before the list is cleared, so none of them
            // still reports as selected.
            foreach (var col in this.SelectedItems)
            {
                col.SelectionIndex = -1;
            }
            this.SelectedItems.Clear();
        }

        protected override FrameworkElement CreateNewView()
        {
            return new CustomGraphDialog();
        }

        /// <summary>
        /// Appending makes the selection order the click order. A null column or one that is
        /// already selected is left unchanged.
        /// </summary>
        public void Select(CustomGraphColumnVM col)
        {
            if (col == null || col.IsSelected) return;
            this.SelectedItems.Add(col);
            this.UpdateSelectionIndex();
        }
        public void Unselect(CustomGraphColumnVM col)
        {
            if (col == null || !col.IsSelected) return;
            // The index is reset before removal because UpdateSelectionIndex only renumbers the
            // items still in the list.
            col.SelectionIndex = -1;
            this.SelectedItems.Remove(col);
            this.UpdateSelectionIndex();
        }

        /// <summary>
        /// Renumbers from zero by list position. Example: selecting A, B and C gives 0, 1 and 2;
        /// unselecting B leaves A at 0 and C at 1, shown as (1) and (2).
        /// </summary>
        private void UpdateSelectionIndex()
        {
            for (int i = 0; i < this.SelectedItems.Count; i++)
            {
                this.SelectedItems[i].SelectionIndex = i;
            }
        }


        public override void OnWindowClosing(CancelEventArgs e)
        {
            // Checks run only when the dialog is accepted; any other close proceeds without
            // checks.
            if (this.DialogResult != true) return;

            // The trimmed name is written back through the setter, so the later checks and the
            // caller see the trimmed value.
            if (this.GraphName != null)
                this.GraphName = this.GraphName.Trim();

            if (string.IsNullOrWhiteSpace(this.GraphName))
            {
                DialogService.Instance.ShowMessage("Please specify the graph name.");
                // Setting Cancel keeps the dialog open so the input can be corrected; the checks
                // stop at the first failure.
                e.Cancel = true;
                return;
            }

            if (this.SelectedItems.Count == 0)
            {
                DialogService.Instance.ShowMessage("No column selected.");
                e.Cancel = true;
                return;
            }
            char badChar;
            if (!Utils.CheckForIllegalCharacter(GraphName, out badChar))
            {
                DialogService.Instance.ShowMessage(string.Format("The graph name \"{0}\" contains illegal character {1}.", this.GraphName, badChar));
                e.Cancel = true;
                return;
            }
            // The comparison ignores case, so "Graph1" clashes with an existing "graph1".
            if (_existingGraphNames.Any(g => g.Equals(GraphName, StringComparison.OrdinalIgnoreCase)))
            {
                DialogService.Instance.ShowMessage(string.Format("The name \"{0}\" already exists. Please choose a different graph name.", this.GraphName));
                e.Cancel = true;
                return;
            }
        }
    }


    // Item wrapper for easy selection
    public class CustomGraphColumnVM : BaseVM
    {
        /// <summary>
        /// -1 means unselected; any value of 0 or more is the position in the dialog's selection
        /// order.
        /// </summary>
        private int _selectionIndex = -1;
        public bool IsSelected { get { return _selectionIndex >= 0; } }
        public ColumnVM Column { get; private set; }
        public CustomGraphColumnVM(ColumnVM col)
        {
            this.Column = col;
        }
        public string ColumnName
        {
            get { return this.Column.ColumnName; }
        }
        public string SelectionNumber
        {
            get
            {
                if (_selectionIndex <= -1) return string.Empty;
                // The number is shown one-based, so index 0 displays as "(1)".
                return string.Format("({0})", _selectionIndex + 1);
            }
        }
    
public int SelectionIndex
{
    get { return _selectionIndex; }
    set 
    { 
        if (_selectionIndex == value) return;
        _selectionIndex = value;
        this.OnPropertyChanged("SelectionIndex");
        // IsSelected and SelectionNumber are derived from the index, so change notifications are
        // raised for them as well.
        this.OnPropertyChanged("IsSelected", "SelectionNumber");
    }
}
    }

    /// <summary>
    /// Stores a graph as its title, type and column keys; Serialize writes this form and
    /// Deserialize reads it back.
    /// </summary>
    [Serializable]
    public class CustomGraphInfo
    {
        public string[] Columns { get; set; }
        public string Title { get; set; }
        public Graph.GraphType Type { get; set; }
        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create instances during
        /// Deserialize.
        /// </summary>
        public CustomGraphInfo()
        {

        }
        public CustomGraphInfo(Graph.LinePlot.LinePlotVM plot)
        {
            this.Title = plot.Title;
            this.Type = plot.GraphType;
            // Only the key of each column is kept; the contrast index part of ColumnID is not
            // stored.
            this.Columns = plot.Columns.Select(c => c.ColumnID.ColumnKey).ToArray();
        }

        public static string Serialize(List<CustomGraphInfo> infos)
        {
            // A null or empty list yields null rather than an encoded empty list, and Deserialize
            // turns null back into null.
            if (infos == null || infos.Count == 0) return null;
            XmlSerializer serializer = new XmlSerializer(typeof(List<CustomGraphInfo>));
            using (MemoryStream ms = new MemoryStream())
            {
                serializer.Serialize(ms, infos);
                // The XML bytes are Base64-encoded so the result can be kept as a plain string.
                return Convert.ToBase64String(ms.ToArray());
            }
        }
        public static List<CustomGraphInfo> Deserialize(string s)
        {
            try
            {
                if (!string.IsNullOrEmpty(s))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(List<CustomGraphInfo>));
                    // DTDs are rejected and no resolver is set, so the reader does not load
                    // external entities.
                    XmlReaderSettings readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                    using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(s)))
                    using (XmlReader reader = XmlReader.Create(ms, readerSettings))
                        return serializer.Deserialize(reader) as List<CustomGraphInfo>;
                }
                return null;
            }
            catch
            {
                // Any failure, such as invalid Base64 or XML that does not match the type, yields
                // null. A null or empty input also yields null.
                return null;
            }
        }
    }


}
