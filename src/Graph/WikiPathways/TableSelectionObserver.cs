/*
 * Turns selection changes in the results table into events that carry the selected gene names,
 * resolved through the shared analysis index.
 */
using System;
using System.Linq;
using TACResources.Table;

namespace TACViewerLibrary.Graph.WikiPathways
{
    public sealed class TableSelectionObserver : IDisposable
    {
        private TableVM _table;

        private readonly AnalisysResultsTableIndex _index;

        public event EventHandler<GenesSelectionEventArgs> GenesSelectionChanged;

        private void OnGenesSelectionChanged(GenesSelectionEventArgs e)
        {
            GenesSelectionChanged?.Invoke(this, e);
        }

        public TableSelectionObserver(TableVM table, AnalisysResultsTableIndex index)
        {
            _table = table;
            _index = index;
            _table.Collection.SelectionChanged += TcCollectionOnSelectionChanged;
        }

        private void TcCollectionOnSelectionChanged(object sender, EventArgs e)
        {
            var genes = GetSelectedGenes();
            OnGenesSelectionChanged(new GenesSelectionEventArgs(genes));
        }

        /// <summary>
        /// Mapping rows to genes is left to the index; subscribers receive this array snapshot.
        /// </summary>
        private string[] GetSelectedGenes()
        {
            return _index.GetGenesByRows(_table.Collection.SelectedRows)
                .ToArray();
        }

        /// <summary>
        /// Unsubscribes from the table once and drops it; later calls return immediately.
        /// </summary>
        public void Dispose()
        {
            if (_table == null)
            {
                return;
            }

            _table.Collection.SelectionChanged -= TcCollectionOnSelectionChanged;
            _table = null;
        }
    }
}
