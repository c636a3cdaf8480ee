/*
 * Each listed pathway gets one PathwayListItemViewModel. It reads the pathway's document and maps
 * the pathway's gene symbols to analysis rows that passed filtering. From that map it derives up
 * and down counts, a Fisher's exact test p-value and a significance value. LoadAsync must fill the
 * document first; until then LoadGenes leaves an empty map and UpdateProperties returns early.
 * Events from the gene filter, list filters, table selection, parent graph view model, color scale
 * and pathway cache feed back into the same recompute steps. PathwayViewerHistogramDataSource
 * builds one such item per listed pathway through a supplied factory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Threading;
using CenterSpace.NMath.Stats;
using Pathways;
using PathwaysViewer;
using TACLibrary;
using TACResources;
using TACResources.ColorScale;
using TACResources.ViewModels;
using TACViewerLibrary.Graph.WikiPathways.Cache;
using TACViewerLibrary.Graph.WikiPathways.Plugins;

namespace TACViewerLibrary.Graph.WikiPathways
{
    public sealed class PathwayListItemViewModel : DisposableVM, IPathwayListItem
    {
        /// <summary>
        /// Shared index of analysis results, supplying passed-gene data per symbol and the gene
        /// totals used by the p-value.
        /// </summary>
        private readonly AnalisysResultsTableIndex _index;

        private readonly GenesFiltrationProvider _filtrationProvider;
        private readonly GPML.PathwayDocumentReader _documentReader;
        private readonly Dispatcher _dispatcher;

        private string _id;
        private string _name;
        private string _url;
        private int _upSetsCount;
        private int _downSetsCount;
        private int _totalSetsCount;
        private double _pValue;
        /// <summary>
        /// Starts true so the row shows as loading until UpdateProperties first completes.
        /// </summary>
        private bool _isLoading = true;
        private bool _isLoaded;
        private bool _isSelected;
        private bool _isNew;
        private bool _isOutdated;
        private bool _isDeleted;
        private bool _isError;
        private int _maximumSetsCount;

        private float _maxSignificance;
        private bool _isHighlighted;
        private Brush _upColor = ResourceUtils.UpRegulatedBrush;
        private Brush _downColor = ResourceUtils.DownRegulatedBrush;
        private Brush _significanceColor = Brushes.Orange;
        private float _significance;
        private FloatColorScaleVM _foldChangeColorScale;
        private System.Windows.Input.ICommand _updateCommand;
        private System.Windows.Input.ICommand _deleteCommand;
        /// <summary>
        /// Null rather than zero when none of this pathway's genes are selected.
        /// </summary>
        private int? _selectedGenesCount;

        public PathwayListItemViewModel(WikiPathwaysGraphVM parentViewModel, IPathwayInfo info,
            PathwaysViewerConfiguration configuration, TableSelectionObserver selectionObserver,
            AnalisysResultsTableIndex index, GenesFiltrationProvider filtrationProvider)
        {
            _index = index;
            _filtrationProvider = filtrationProvider;
            // Each subscription here leads back into LoadGenes, UpdateProperties or a single
            // property update.
            _filtrationProvider.FilterChanged += FiltrationProviderOnFilterChanged;
            selectionObserver.GenesSelectionChanged += SelectionInfoProviderOnGenesSelectionChanged;
            configuration.PathwaysListFilters.FilteringParametesChanged += PathwaysListFiltersOnFilteringParametesChanged;

            parentViewModel.MaximumSetsCountChanged += ParentViewModelOnMaximumSetsCountChanged;
            parentViewModel.MaxSignificanceChanged += ParentViewModelOnMaxSignificanceChanged;

            // Must be stored before UpdateColors runs, because UpdateColors reads its upper and
            // lower colors.
            _foldChangeColorScale = parentViewModel.FoldChangeColorScale;
            _foldChangeColorScale.ColorScaleChanged += FoldChangeColorScaleChanged;

            UpdateColors();

            Name = info.Name;
            Id = info.Id;
            Url = info.Url;

            ((CachedPathwayInfo) info).StateChanged += OnStateChanged;
            // Captured so LoadAsync and OnStateChanged can push work back onto the thread that
            // constructed this item.
            _dispatcher = Dispatcher.CurrentDispatcher;
            // Creating the reader does not read the document; LoadAsync does that.
            _documentReader = new GPML.PathwayDocumentReader(info);
        }

        private void FoldChangeColorScaleChanged()
        {
            UpdateColors();
        }

        /// <summary>
        /// Rebuilds the brushes from the shared fold-change scale, so a scale edit in the parent
        /// recolors every subscribed row. SignificanceColor is reset to orange on every call.
        /// </summary>
        private void UpdateColors()
        {
            UpColor = _foldChangeColorScale.UpperColor.ToBrush();
            DownColor = _foldChangeColorScale.LowerColor.ToBrush();
            SignificanceColor = Brushes.Orange;
        }

        /// <summary>
        /// A filter change alters what GetPassedGeneData returns, so the map is rebuilt before the
        /// counts are zeroed and recomputed.
        /// </summary>
        private void FiltrationProviderOnFilterChanged(object sender, EventArgs eventArgs)
        {
            LoadGenes();
            ResetProperties();
            UpdateProperties();
        }

        /// <summary>
        /// Replaces the map instead of clearing it, so earlier references from Genes keep the old
        /// map. Symbols with empty names or no passed data are skipped. For example, symbols TP53,
        /// "" and BRCA1, where only TP53 has passed data, give a map holding just TP53.
        /// </summary>
        private void LoadGenes()
        {
            _genes = new Dictionary<string, PathwayGeneVM>();

            if (PathwayDocumentInfo == null)
            {
                return;
            }

            foreach (var pathwayGeneSymbol in PathwayDocumentInfo.GeneSymbols)
            {
                if (string.IsNullOrEmpty(pathwayGeneSymbol.Name))
                {
                    continue;
                }

                var data = _index.GetPassedGeneData(pathwayGeneSymbol.Name);
                if (data == null)
                {
                    continue;
                }

                _genes[pathwayGeneSymbol.Name] = data;
            }
        }

        /// <summary>
        /// Counts the selected gene names that are keys in this pathway's map. With 3 selected
        /// genes of which 2 belong here, the count is 2 and the row is highlighted. A count of zero
        /// becomes null, and null &gt; 0 is false in C#, so the highlight clears. Events that
        /// arrive before the map exists are ignored.
        /// </summary>
        private void SelectionInfoProviderOnGenesSelectionChanged(object sender, GenesSelectionEventArgs e)
        {
            if (_genes == null || e == null || e.SelectedGenes == null)
            {
                return;
            }

            int selectedGenesCount = e.SelectedGenes.Count(_genes.ContainsKey);
            SelectedGenesCount = selectedGenesCount == 0 ? (int?) null : selectedGenesCount;
            IsHighlighted = SelectedGenesCount > 0;
        }

        public async Task LoadAsync()
        {
            IsLoading = true;
            // ConfigureAwait(false) means the document is read off the UI thread. The gene map and
            // bound properties are then updated on the thread that created this item.
            var documentInfo = await _documentReader.ReadDocumentInfoAsync().ConfigureAwait(false);

            // Invoke is synchronous, so the returned task completes only after the map, counts and
            // flags are set. If the reader returns null, the map stays empty and UpdateProperties
            // returns before clearing IsLoading.
            _dispatcher.Invoke(() =>
            {
                PathwayDocumentInfo = documentInfo;
                LoadGenes();
                UpdateProperties();
            });
        }

        /// <summary>
        /// Needs PathwayDocumentInfo from LoadAsync, because the cached info is taken from it.
        /// Clearing IsOutdated first raises PropertyChanged, which makes UpdatePathwayCommand
        /// report that it cannot execute while the update runs. A pathway in the deleted state is
        /// removed on a worker thread; any other state is refreshed through the cache entry's own
        /// update.
        /// </summary>
        public async Task UpdatePathwayAsync()
        {
            IsOutdated = false;
            IsLoading = true;
            var pathwayInfo = (CachedPathwayInfo) PathwayDocumentInfo.PathwayInfo;

            if (IsDeleted)
            {
                await Task.Run(() =>
                {
                    DeletePathway();
                });
            }
            else
            {
                await pathwayInfo.UpdateAsync();
            }

            IsLoading = false;
        }


        /// <summary>
        /// Removes the cache entry, then raises Deleted. When reached through UpdatePathwayAsync,
        /// both steps run on the Task.Run worker thread.
        /// </summary>
        public void DeletePathway()
        {
            ((CachedPathwayInfo) PathwayDocumentInfo.PathwayInfo).Delete();
            OnDeleted();
        }

        private void OnDeleted()
        {
            Deleted?.Invoke(this, EventArgs.Empty);
        }

        public PathwayDocumentInfo PathwayDocumentInfo { get; private set; }

        /// <summary>
        /// Same recompute as a gene-filter change, except the counts are zeroed before the map is
        /// rebuilt.
        /// </summary>
        private void PathwaysListFiltersOnFilteringParametesChanged(object sender, EventArgs eventArgs)
        {
            ResetProperties();
            LoadGenes();
            UpdateProperties();
        }

        /// <summary>
        /// Reads the state through the reader's pathway info rather than PathwayDocumentInfo, so it
        /// works before the document is loaded. At most one flag is set; any other state clears all
        /// four.
        /// </summary>
        private void UpdateStateTags()
        {
            var cachedPathwayInfo = (CachedPathwayInfo) _documentReader.PathwayInfo;
            IsError = cachedPathwayInfo.State == CacheState.Error;
            IsNew = cachedPathwayInfo.State == CacheState.New;
            IsDeleted = cachedPathwayInfo.State == CacheState.Deleted;
            IsOutdated = cachedPathwayInfo.State == CacheState.Outdated;
        }

        /// <summary>
        /// The flags are updated synchronously on the creating thread. StateChanged is then raised
        /// on the calling thread, with the cache entry, not this item, as sender.
        /// </summary>
        private void OnStateChanged(object sender, EventArgs eventArgs)
        {
            _dispatcher.Invoke(UpdateStateTags);
            NotifyPathwayStateChanged((CachedPathwayInfo) sender);
        }

        private void NotifyPathwayStateChanged(CachedPathwayInfo sender)
        {
            StateChanged?.Invoke(sender, new CachedPathwayInfoStateChangedEventArgs(sender));
        }

        public event EventHandler<CachedPathwayInfoStateChangedEventArgs> StateChanged;

        public event EventHandler Deleted;

        private void ParentViewModelOnMaximumSetsCountChanged(object sender, EventArgs eventArgs)
        {
            MaximumSetsCount = ((WikiPathwaysGraphVM) sender).MaximumSetsCount;
        }

        private void ParentViewModelOnMaxSignificanceChanged(object sender, EventArgs eventArgs)
        {
            MaxSignificance = ((WikiPathwaysGraphVM) sender).MaxSignificance;
        }

        /// <summary>
        /// The up and down counts enumerate the gene map, while the p-value uses the qualifying
        /// gene list, so the two can cover different genes. The state flags are refreshed before
        /// loading is marked finished.
        /// </summary>
        private void UpdateProperties()
        {
            if (PathwayDocumentInfo == null)
            {
                return;
            }

            UpSetsCount = UpSets.Count();
            DownSetsCount = DownSets.Count();
            TotalSetsCount = UpSetsCount + DownSetsCount;

            PValue = CalculatePValue();
            Significance = Utils.ConvertToNegLog10(PValue);

            UpdateStateTags();

            IsLoading = false;
            IsLoaded = true;
        }

        /// <summary>
        /// PValue is not touched here; it keeps its previous value until UpdateProperties
        /// recomputes it.
        /// </summary>
        private void ResetProperties()
        {
            UpSetsCount = 0;
            DownSetsCount = 0;
            TotalSetsCount = 0;
            Significance = 0.0f;
        }

        private List<string> _qualifyingGenes;

        /// <summary>
        /// Keeps only symbols whose DataBases include one of the three named databases. The list is
        /// built on the first call after a document is present and is reused on every later call.
        /// </summary>
        private List<string> GetQualifyingGenes()
        {
            if (PathwayDocumentInfo == null)
            {
                return new List<string>(0);
            }

            if (_qualifyingGenes == null)
            {
                _qualifyingGenes =
                    PathwayDocumentInfo.GeneSymbols.Where(symbol =>
                        symbol.DataBases.Contains("Entrez Gene") || symbol.DataBases.Contains("Ensembl") ||
                        symbol.DataBases.Contains("Uniprot-TrEMBL"))
                        .Select(symbol => symbol.Name).ToList();
            }

            return _qualifyingGenes;
        }

        /// <summary>
        /// Builds a 2x2 table for a two-sided Fisher's exact test. n11 is qualifying pathway genes
        /// that passed, n12 is qualifying pathway genes that did not, n21 is passed genes outside
        /// the pathway, and n22 is the rest. For example, 20000 genes, 500 passed and 40 qualifying
        /// with 10 passed give n11 = 10, n12 = 30, n21 = 490 and n22 = 20000 - 500 - 30 = 19470.
        /// </summary>
        private double CalculatePValue()
        {
            var allGeneCount = _index.AllGeneCount;
            var passedGeneCount = _index.PassedGenes.Count;
            var nonZeroGenes = GetQualifyingGenes();
            var nonZeroGeneCount = nonZeroGenes.Count;

            var geneCountInPathway = 0;
            foreach (var gene in nonZeroGenes)
            {
                if (_index.PassedGenes.ContainsKey(gene))
                {
                    geneCountInPathway++;
                }
            }

            var n11 = geneCountInPathway;
            var n12 = nonZeroGeneCount - geneCountInPathway;
            var n21 = passedGeneCount - geneCountInPathway;
            var n22 = allGeneCount - passedGeneCount - n12;

            // 1.0 is returned when n22 is zero or negative, and when the test throws, so such a
            // pathway reads as not significant.
            var result = 1.0;

            try
            {
                if (n22 > 0)
                {
                    result = StatsFunctions.FishersExactTest(n11, n12, n21, n22, HypothesisType.TwoSided);
                }
            }
            catch
            {
                result = 1.0;
            }

            return result;
        }

        public string Id
        {
            get { return _id; }
            set { SetField(ref _id, value); }
        }

        public string Name
        {
            get { return _name; }
            set { SetField(ref _name, value); }
        }

        public string Url
        {
            get { return _url; }
            set { SetField(ref _url, value); }
        }

        public int UpSetsCount
        {
            get { return _upSetsCount; }
            set { SetField(ref _upSetsCount, value); }
        }

        public int DownSetsCount
        {
            get { return _downSetsCount; }
            set { SetField(ref _downSetsCount, value); }
        }

        public int TotalSetsCount
        {
            get { return _totalSetsCount; }
            set { SetField(ref _totalSetsCount, value); }
        }

        public double PValue
        {
            get { return _pValue; }
            set { SetField(ref _pValue, value); }
        }

        public bool IsLoading
        {
            get { return _isLoading; }
            set { SetField(ref _isLoading, value); }
        }

        public bool IsLoaded
        {
            get { return _isLoaded; }
            set { SetField(ref _isLoaded, value); }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetField(ref _isSelected, value); }
        }

        public bool IsNew
        {
            get { return _isNew; }
            set { SetField(ref _isNew, value); }
        }

        public bool IsOutdated
        {
            get { return _isOutdated; }
            set { SetField(ref _isOutdated, value); }
        }

        public bool IsDeleted
        {
            get { return _isDeleted; }
            set { SetField(ref _isDeleted, value); }
        }

        public bool IsError
        {
            get { return _isError; }
            set { SetField(ref _isError, value); }
        }

        public int MaximumSetsCount
        {
            get { return _maximumSetsCount; }
            set { SetField(ref _maximumSetsCount, value); }
        }

        public float MaxSignificance
        {
            get { return _maxSignificance; }
            set
            {
                // Changes under 0.0001 raise no notification; moving from 2.0 to 2.00005 keeps the
                // old value.
                if (Math.Abs(value - _maxSignificance) < 0.0001)
                {
                    return;
                }

                _maxSignificance = value;
                OnPropertyChanged();
            }
        }

        public bool IsHighlighted
        {
            get { return _isHighlighted; }
            set { SetField(ref _isHighlighted, value); }
        }

        public Brush UpColor
        {
            get { return _upColor; }
            set { SetField(ref _upColor, value); }
        }

        public Brush DownColor
        {
            get { return _downColor; }
            set { SetField(ref _downColor, value); }
        }

        public Brush SignificanceColor
        {
            get { return _significanceColor; }
            set { SetField(ref _significanceColor, value); }
        }

        public float Significance
        {
            get { return _significance; }
            set
            {
                // Uses the same 0.0001 tolerance, so recomputing an unchanged p-value does not
                // re-notify bindings.
                if (Math.Abs(value - _significance) < 0.0001)
                {
                    return;
                }

                _significance = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Evaluated lazily against the current map on each enumeration, which requires LoadGenes
        /// to have run at least once.
        /// </summary>
        public IEnumerable<string> UpSets
        {
            get { return _genes.Where(g => g.Value.IsUpRegulated).Select(g => g.Key); }
        }

        public IEnumerable<string> DownSets
        {
            get { return _genes.Where(g => g.Value.IsDownRegulated).Select(g => g.Key); }
        }

        public System.Windows.Input.ICommand Update
        {
            // Created on first access and reused afterwards; the command subscribes to this item's
            // PropertyChanged once.
            get { return _updateCommand ?? (_updateCommand = new UpdatePathwayCommand(this)); }
        }

        public System.Windows.Input.ICommand Delete
        {
            get { return _deleteCommand ?? (_deleteCommand = new DeletePathwayCommand(this)); }
        }

        private Dictionary<string, PathwayGeneVM> _genes;

        public int? SelectedGenesCount
        {
            get { return _selectedGenesCount; }
            set
            {
                if (_selectedGenesCount == value)
                {
                    return;
                }

                _selectedGenesCount = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Returns the current dictionary. LoadGenes replaces it wholesale, so a reference taken
        /// earlier keeps the previous contents.
        /// </summary>
        public Dictionary<string, PathwayGeneVM> Genes
        {
            get { return _genes; }
        }
    }

    internal class PathwayViewerHistogramDataSource : IPathwayViewerDataSource
    {
        private readonly WikiPathwaysInfoSource _pathwayInfoSource;
        private readonly Func<IPathwayInfo, IPathwayListItem> _itemBuilderFunc;

        public PathwayViewerHistogramDataSource(
            Func<IPathwayInfo, IPathwayListItem> itemBuilderFunc,
            WikiPathwaysInfoSource pathwayInfoSource)
        {
            _itemBuilderFunc = itemBuilderFunc;
            _pathwayInfoSource = pathwayInfoSource;
        }

        /// <summary>
        /// An unknown organism yields an empty list instead of an exception; any other failure
        /// propagates to the caller.
        /// </summary>
        public async Task<IEnumerable<IPathwayListItem>> GetItemsAsync()
        {
            try
            {
                return await LoadPathwaysListItems();
            }
            catch (WikiPathwaysInfoSource.OrganismNotFoundException)
            {
                return Enumerable.Empty<IPathwayListItem>();
            }
        }

        private async Task<IEnumerable<IPathwayListItem>> LoadPathwaysListItems()
        {
            var pathways = await _pathwayInfoSource.ListPathwaysAsync();
            // ToList runs the builder once per pathway here, so enumerating the result again
            // returns the same items.
            return pathways.Select(_itemBuilderFunc).ToList();
        }
    }
}
