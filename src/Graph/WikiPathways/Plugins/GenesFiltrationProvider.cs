/*
 * Watches the table's row collection. On any change, it first refreshes the index's passed-gene
 * set and then raises FilterChanged, followed by FilteringComplete. IsFilteredOut answers from the
 * index: a gene counts as filtered out only when the index knows it but it is not among the passed
 * genes. Dispose unsubscribes from the table.
 */
using System;
using System.Collections.Specialized;
using TACResources.Table;

namespace TACViewerLibrary.Graph.WikiPathways.Plugins
{
    public sealed class GenesFiltrationProvider : IDisposable
    {
        private TableVM _table;
        private readonly AnalisysResultsTableIndex _index;

        public GenesFiltrationProvider(TableVM table, AnalisysResultsTableIndex index)
        {
            _table = table;
            _index = index;
            _table.Collection.CollectionChanged += TableCollectionChanged;
        }

        private void TableCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The index is refreshed first, so handlers of both events see the new passed set.
            _index.UpdatePassedGenes();
            OnFilterChanged();
            OnFilteringComplete();
        }

        public bool IsFilteredOut(string gene)
        {
            if (!_index.AllGenes.Contains(gene))
            {
                // Genes the index does not know are never reported as filtered out.
                return false;
            }
            return !_index.PassedGenes.ContainsKey(gene);
        }

        public event EventHandler FilteringComplete;

        private void OnFilteringComplete()
        {
            FilteringComplete?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler FilterChanged;

        /// <summary>
        /// Public, so callers can make listeners refresh without any table change.
        /// </summary>
        public void OnFilterChanged()
        {
            FilterChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            if (_table != null)
            {
                _table.Collection.CollectionChanged -= TableCollectionChanged;
                _table = null;
            }
        }
    }
}
