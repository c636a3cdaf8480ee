/*
 * Keeps the selected table rows and the selected pathway shapes in step in both directions,
 * converting rows to genes and back through the index. A table selection change, or any change to
 * the table's rows, selects the shapes labeled with the selected genes and raises
 * TableSelectionChanged. A document selection change selects every shape sharing the selected
 * labels, then selects and scrolls to the matching table rows. The two suspension flags stop these
 * handlers from triggering each other: each side sets the other side's flag while it pushes its
 * selection across. The document is attached in OnSubscribe and detached in OnUnsubscribe or
 * Dispose.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Pathways;
using PathwaysViewer.Plugins;
using TACResources.Table;

namespace TACViewerLibrary.Graph.WikiPathways.Plugins
{
    public sealed class GenesSelectionSynchronizer : DocumentModelPluginBase, IDisposable
    {
        private TableVM _table;
        private PathwayDocument _document;
        /// <summary>
        /// True while this class is changing the document selection itself, so
        /// DocumentOnSelectionChanged ignores those changes.
        /// </summary>
        private bool _documentSelectionHandlingSuspended;
        /// <summary>
        /// True while this class is changing the table selection itself, so
        /// TcCollectionOnSelectionChanged ignores those changes.
        /// </summary>
        private bool _tableSelectionHandlingSuspended;
        private readonly AnalisysResultsTableIndex _index;

        public event EventHandler<GenesSelectionEventArgs> TableSelectionChanged;

        private void OnTableSelectionChanged(GenesSelectionEventArgs e)
        {
            var handler = TableSelectionChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public GenesSelectionSynchronizer(TableVM table, AnalisysResultsTableIndex index)
        {
            _table = table;
            _index = index;
            _table.Collection.CollectionChanged += TcCollectionOnCollectionChanged;
            _table.Collection.SelectionChanged += TcCollectionOnSelectionChanged;
        }

        protected override void OnSubscribe(PathwayDocument document)
        {
            _document = document;
            _document.SelectionChanged += DocumentOnSelectionChanged;
            // A newly attached document immediately takes on the table's current selection.
            SelectElementsInDocument();
        }

        private void SelectElementsInDocument()
        {
            _documentSelectionHandlingSuspended = true;
            var selectedSymbols = GetSelectedGenesFromTableSelectedRows().ToArray();
            SelectElementsInDocument(selectedSymbols);
            _documentSelectionHandlingSuspended = false;
        }

        protected override void OnUnsubscribe(PathwayDocument document)
        {
            if (_document == null)
            {
                return;
            }

            _document.SelectionChanged -= DocumentOnSelectionChanged;
            _document = null;
        }

        private void TcCollectionOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            // Added or removed rows can change which genes are selected, so a row change re-runs
            // the selection sync. The null arguments are not read by that handler.
            TcCollectionOnSelectionChanged(null, null);
        }

        private void TcCollectionOnSelectionChanged(object sender, EventArgs eventArgs)
        {
            if (_tableSelectionHandlingSuspended)
            {
                return;
            }
            // Set so that the SelectionChanged events raised by the document edits below are not
            // echoed back to the table.
            _documentSelectionHandlingSuspended = true;
            var selectedSymbols = GetSelectedGenesFromTableSelectedRows().ToArray();
            // Raised even when no document is attached, because only the document update returns
            // early.
            NotifyTableSelectionChanged(selectedSymbols);

            SelectElementsInDocument(selectedSymbols);
            _documentSelectionHandlingSuspended = false;
        }

        private void NotifyTableSelectionChanged(string[] selectedGenes)
        {
            OnTableSelectionChanged(new GenesSelectionEventArgs(selectedGenes));
        }

        private void SelectElementsInDocument(IEnumerable<string> selectedGenes)
        {
            // Table events that arrive before OnSubscribe, or after OnUnsubscribe, do nothing to
            // the document.
            if (_document == null)
            {
                return;
            }
            // The old selection is replaced, not extended, with the shapes found for each gene.
            _document.ClearSelection();
            foreach (string selectedGene in selectedGenes)
            {
                _document.AddToSelection(_document.FindShapeElementsByTextLabel(selectedGene));
            }
        }

        private IEnumerable<string> GetSelectedGenesFromTableSelectedRows()
        {
            return _index.GetGenesByRows(_table.Collection.SelectedRows);
        }

        private void DocumentOnSelectionChanged(object sender, EventArgs eventArgs)
        {
            if (_documentSelectionHandlingSuspended)
            {
                return;
            }
            _tableSelectionHandlingSuspended = true;
            var selected = GetSelectedGenesFromPathwayDocument().ToArray();
            // Example: selecting one shape labeled "G1" also selects every other shape labeled
            // "G1". The rows for "G1" are then selected in the table.
            SelectSameGenesInDocument(selected);
            SelectRowsInTable(selected);
            _tableSelectionHandlingSuspended = false;
        }

        private void SelectSameGenesInDocument(string[] selected)
        {
            // The flag is already set by the caller. It is cleared here at the end, before
            // SelectRowsInTable runs.
            _documentSelectionHandlingSuspended = true;
            _document.SelectedElements.Clear();
            var elementsToSelect = _document.ChildElements.OfType<Pathways.Elements.IShapeElement>()
                .Where(element => selected.Contains(element.TextLabel));
            _document.SelectedElements.AddRange(elementsToSelect);
            _documentSelectionHandlingSuspended = false;
        }

        private void SelectRowsInTable(string[] symbols)
        {
            SelectTableRowsContaining(symbols);
        }

        private void SelectTableRowsContaining(string[] symbols)
        {
            // Rows are looked up from the gene symbols, then selected and brought into view.
            var selected = _index.GetRowsByGenes(symbols);
            _table.Collection.Select(selected);
            _table.ScrollToSelection();
        }

        private string[] GetSelectedGenesFromPathwayDocument()
        {
            // Selected elements that are not shapes are ignored.
            return _document.SelectedElements.OfType<Pathways.Elements.IShapeElement>().Select(element => element.TextLabel).ToArray();
        }

        public void Dispose()
        {
            if (_document != null)
            {
                _document.SelectionChanged -= DocumentOnSelectionChanged;
                _document = null;
            }
            if (_table != null)
            {
                _table.Collection.CollectionChanged -= TcCollectionOnCollectionChanged;
                _table.Collection.SelectionChanged -= TcCollectionOnSelectionChanged;
            }
        }
    }
}
