/*
 * Supplies a gene's fold changes from its rows that currently pass the filter. The filtration
 * provider's FilterChanged is re-raised as FoldChangesChanged, so consumers know the values may
 * now differ. Dispose unsubscribes from the filtration provider.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TACViewerLibrary.Graph.WikiPathways.Plugins
{
    public class FoldChangesProvider : IDisposable
    {
        private readonly AnalisysResultsTableIndex _index;
        private GenesFiltrationProvider _filtrationProvider;

        public event EventHandler FoldChangesChanged;

        /// <summary>
        /// The original sender is replaced by this provider.
        /// </summary>
        private void OnFoldChangesChanged(object sender, EventArgs e)
        {
            FoldChangesChanged?.Invoke(this, EventArgs.Empty);
        }

        public FoldChangesProvider(AnalisysResultsTableIndex index, GenesFiltrationProvider filtrationProvider)
        {
            _index = index;
            _filtrationProvider = filtrationProvider;
            _filtrationProvider.FilterChanged += OnFoldChangesChanged;
        }

        public IEnumerable<float> GetFoldChanges(string gene)
        {
            var geneData = _index.GetPassedGeneData(gene);
            if (geneData != null)
            {
                // Sorted highest first, so positive values come before negative ones. The LINQ
                // query is deferred and only runs when the caller enumerates it.
                return geneData.Rows.OrderByDescending(r => r.FoldChange).Select(r => r.FoldChange);
            }
            // A gene with no passed data yields an empty sequence rather than null.
            return Enumerable.Empty<float>();
        }

        public void Dispose()
        {
            if (_filtrationProvider != null)
            {
                _filtrationProvider.FilterChanged -= OnFoldChangesChanged;
                _filtrationProvider = null;
            }
        }
    }
}
