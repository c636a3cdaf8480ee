/*
 * View model for a WikiPathways tab that connects the analysis results table with a pathways
 * viewer. Initialize builds one shared results index and the selection, filtration, tooltip and
 * fold-change helpers over it. Configure then hands those helpers to the viewer as plugins,
 * together with the list filters, sort keys and a data source whose items report counts and
 * significance back here. Table selection becomes highlighted pathway items, and filter changes
 * reset the running maxima, refresh the viewer's list and recompute the fold-change colour range.
 * Configure needs Initialize to have run first, and OnDispose unhooks what Initialize hooked.
 */
using Pathways;
using Pathways.Elements;
using PathwaysViewer;
using PathwaysViewer.Plugins;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Media;
using System.Xml.Serialization;
using TACLibrary.Config;
using TACLibrary.IO;
using TACLibrary.Resources;
using TACLibrary.Table;
using TACResources;
using TACResources.ColorScale;
using TACResources.Table;
using TACResources.Table.Views.Graph;
using TACResources.ViewModels;
using TACResources.Views;
using TACViewerLibrary.Graph.WikiPathways.Cache;
using TACViewerLibrary.Graph.WikiPathways.Export;
using TACViewerLibrary.Graph.WikiPathways.Plugins;

namespace TACViewerLibrary.Graph.WikiPathways
{
	public sealed class WikiPathwaysGraphVM : ContrastGraphTabVM
	{
		/// <summary>
		/// Running maximum of TotalSetsCount over the list items, rebuilt through
		/// PathwayHistogramItemOnPropertyChanged.
		/// </summary>
		private int _maximumSetsCount;
		/// <summary>
		/// Running maximum of Significance over the list items, rebuilt the same way as
		/// _maximumSetsCount.
		/// </summary>
		private float _maxSignificance;
		private bool _isInitializing;
		private bool _isDocumentLoaded;
		private WikiPathwaysView _view;
		private PathwaysViewerConfiguration _viewerConfiguration;
		private SelectionControlDecoratorPlugin _selectionControlDecoratorPlugin;
		private GenesSelectionSynchronizer _genesSelectionSynchronizer;
		private FiltrationControlDecoratorPlugin _filtrationControlDecoratorPlugin;
		private GenesFiltrationProvider _genesFiltrationProvider;
		private ToolTipControlDecorator _toolTipControlDecoratorPlugin;
		private TableSelectionObserver _selectionObserver;
		/// <summary>
		/// Gene index over the table, shared by every helper and plugin built in Initialize.
		/// </summary>
		private AnalisysResultsTableIndex _index;
		private GeneFoldChangeFillPlugin _geneFoldChangePlugin;
		private bool _hasOutdatedPathways;
		private readonly string _organism;
		/// <summary>
		/// Makes sure the helpers are built only once, even when Initialize is called again.
		/// </summary>
		private bool _loaded;

		/// <summary>
		/// This graph has no axes or plotted columns, so every range and column flag is false.
		/// </summary>
		public override bool HasRangeX
		{
			get { return false; }
		}

		public override bool HasRangeY
		{
			get { return false; }
		}

		public override bool HasColX
		{
			get { return false; }
		}

		public override bool HasColY
		{
			get { return false; }
		}

		public override bool IsColXNumeric
		{
			get { return false; }
		}

		public override bool IsColYNumeric
		{
			get { return false; }
		}

		public FloatColorScaleVM FoldChangeColorScale { get; private set; }

		public bool IsInitializing
		{
			get { return _isInitializing; }
			set { SetField(ref _isInitializing, value, "IsInitializing"); }
		}

		public bool IsDocumentLoaded
		{
			get { return _isDocumentLoaded; }
			set
			{
				if (value.Equals(_isDocumentLoaded)) return;
				_isDocumentLoaded = value;
				OnPropertyChanged("IsDocumentLoaded");
			}
		}

		public int MaximumSetsCount
		{
			get { return _maximumSetsCount; }
			set
			{
				if (value == _maximumSetsCount) return;
				_maximumSetsCount = value;
				OnMaximumSetsCountChanged();
				OnPropertyChanged("MaximumSetsCount");
			}
		}
		public event EventHandler MaximumSetsCountChanged;
		private void OnMaximumSetsCountChanged()
		{
			var handler = MaximumSetsCountChanged;
			if (handler != null) handler(this, EventArgs.Empty);
		}

		public float MaxSignificance
		{
			get { return _maxSignificance; }
			set
			{
				// float.Epsilon is the smallest positive float, so in practice this skips only
				// values exactly equal to the current one.
				if (Math.Abs(value - _maxSignificance) < float.Epsilon) return;
				_maxSignificance = value;
				OnMaxSignificanceChanged();
				OnPropertyChanged("MaxSignificance");
			}
		}

		public event EventHandler MaxSignificanceChanged;
		private void OnMaxSignificanceChanged()
		{
			var handler = MaxSignificanceChanged;
			if (handler != null) handler(this, EventArgs.Empty);
		}

		public bool HasOutdatedPathways
		{
			get { return _hasOutdatedPathways; }
			set
			{
				if (value.Equals(_hasOutdatedPathways)) return;
				_hasOutdatedPathways = value;
				OnPropertyChanged("HasOutdatedPathways");
			}
		}

		public override GraphType GraphType
		{
			get { return GraphType.WikiPathways; }
		}

		public event EventHandler<ItemsHighlightedEventArgs> ItemsHighlighted;
		private void OnItemsHighlighted(ItemsHighlightedEventArgs e)
		{
			EventHandler<ItemsHighlightedEventArgs> handler = ItemsHighlighted;
			if (handler != null) handler(this, e);
		}

		public event EventHandler<FileDialogEventArgs> ProvideFileName;
		private void OnProvideFileName(FileDialogEventArgs fileDialogResult)
		{
			EventHandler<FileDialogEventArgs> handler = ProvideFileName;
			if (handler != null) handler(this, fileDialogResult);
		}

		/// <summary>
		/// The colour scale runs red, white, green over -4..4 and is then overridden by any string
		/// saved under the same key that OnSave writes.
		/// </summary>
		public WikiPathwaysGraphVM(TableVM table, ViewerSetting settings, string organism)
			: base("WikiPathways", table, null, null, null, null, settings, null)
		{
			_organism = organism;
			FoldChangeColorScale = new FloatColorScaleVM(Colors.Red, Colors.White, Colors.Green, .5f, false, true, false, -4, 4, -4, 4, true);
			FoldChangeColorScale.ApplySettings(Settings.Get<string>("WikiPathway_ColorScale", null));
		}

		public override void Initialize()
		{
			// Setup waits until a contrast exists. The index is created first because every helper
			// after it is given it, and the filtration provider comes before the plugins that take
			// it.
			if (!_loaded && CurrentContrast != null)
			{
				_loaded = true;
				_index = new AnalisysResultsTableIndex(Table);
				_genesSelectionSynchronizer = new GenesSelectionSynchronizer(Table, _index);
				_genesSelectionSynchronizer.TableSelectionChanged += GenesSelectionSynchronizerOnTableSelectionChanged;
				_genesFiltrationProvider = new GenesFiltrationProvider(Table, _index);
				_genesFiltrationProvider.FilterChanged += GenesFiltrationProviderOnFilterChanged;
				_selectionObserver = new TableSelectionObserver(Table, _index);
				_selectionControlDecoratorPlugin = new SelectionControlDecoratorPlugin(_genesFiltrationProvider, _index);
				_filtrationControlDecoratorPlugin = new FiltrationControlDecoratorPlugin(_genesFiltrationProvider, _index);
				_toolTipControlDecoratorPlugin = new ToolTipControlDecorator(_index);
				_geneFoldChangePlugin = new GeneFoldChangeFillPlugin(_index, _genesFiltrationProvider, FoldChangeColorScale);
				Table.TableAccessor.ColumnsChanged += TableAccessor_ColumnsChanged;
			}
			// The base initialization runs on every call, including calls that skip the one-time
			// setup.
			base.Initialize();
		}

		/// <summary>
		/// Rebuilds the gene index only when a GeneSymbol column is inserted or deleted. The guards
		/// make this a no-op before Initialize or after OnDispose has cleared the provider.
		/// </summary>
		private void TableAccessor_ColumnsChanged(ITableAccessor table, List<TableAccessorColumnChangeEventArgs> changes)
		{
			if (table == null || changes == null || changes.Count == 0) return;
			if (_index == null) return;
			if (Disposed) return;
			if (_genesFiltrationProvider == null) return;

			bool update = false;
			foreach (var change in changes)
			{
				if (change.EventType == TableAccessorColumnEvent.InsertDelete && change.ID.ColumnKey == "GeneSymbol")
				{
					update = true;
					// One matching change is enough, because the rebuild covers all genes at once.
					break;
				}
			}

			if (update)
			{
				// All genes are reindexed before the passed genes, and the filtration provider is
				// told afterwards so that listeners see the updated index.
				_index.UpdateAllGenes();
				_index.UpdatePassedGenes();
				_genesFiltrationProvider.OnFilterChanged();
			}
		}

		/// <summary>
		/// Each helper is unsubscribed before it is disposed, so it cannot call back into this
		/// disposed object. Setting the fields to null also makes the ColumnsChanged guard return
		/// early.
		/// </summary>
		protected override void OnDispose()
		{
			if (_selectionObserver != null)
			{
				_selectionObserver.Dispose();
				_selectionObserver = null;
			}

			if (_genesFiltrationProvider != null)
			{
				_genesFiltrationProvider.FilterChanged -= GenesFiltrationProviderOnFilterChanged;
				_genesFiltrationProvider.Dispose();
				_genesFiltrationProvider = null;
			}

			if (_genesSelectionSynchronizer != null)
			{
				_genesSelectionSynchronizer.TableSelectionChanged -= GenesSelectionSynchronizerOnTableSelectionChanged;
				_genesSelectionSynchronizer.Dispose();
				_genesSelectionSynchronizer = null;
			}

			if (Table != null && Table.TableAccessor != null)
			{
				Table.TableAccessor.ColumnsChanged -= TableAccessor_ColumnsChanged;
			}

			base.OnDispose();
		}

		/// <summary>
		/// Makes the colour scale symmetric around zero, using the largest absolute fold change
		/// among passed genes shown in the current document. For example, fold changes -2.5 and 1.8
		/// give v = 2.5 and a range of -2.5..2.5. Shapes without a label or without passed gene
		/// data are skipped, as are NaN fold changes.
		/// </summary>
		public void UpdateColorAutoScale()
		{
			if (_view == null) return;
			if (_view.PathwaysPlot == null) return;
			if (_view.PathwaysPlot.Document == null) return;

			PathwayDocument document = _view.PathwaysPlot.Document;
			var minFc = float.MaxValue;
			var maxFc = float.MinValue;
			foreach (var element in document.ChildElements)
			{
				IShapeElement element1 = element as IShapeElement;
				if (element1 == null) continue;
				if (string.IsNullOrEmpty(element1.TextLabel)) continue;
				PathwayGeneVM genesData = _index.GetPassedGeneData(element1.TextLabel);
				if (genesData == null) continue;

				foreach (var row in genesData.Rows)
				{
					if (!float.IsNaN(row.FoldChange))
					{
						if (row.FoldChange < minFc)
						{
							minFc = row.FoldChange;
						}
						if (row.FoldChange > maxFc)
						{
							maxFc = row.FoldChange;
						}
					}
				}
			}

			float v;
			// If no fold change was found, the sentinels are never replaced and the range falls
			// back to -4..4, the constructor's default.
			if (maxFc == float.MinValue || minFc == float.MaxValue)
			{
				v = 4;
			}
			else
			{
				v = Math.Max(Math.Abs(minFc), Math.Abs(maxFc));
			}
			
			FoldChangeColorScale.UpdateAutoMinAndMax(-v, v);
		}

		/// <summary>
		/// Saves the colour scale under the key that the constructor reads back.
		/// </summary>
		protected override void OnSave()
		{
			if (FoldChangeColorScale != null)
			{
				Settings.Set("WikiPathway_ColorScale", FoldChangeColorScale.GetSettingString());
			}
			base.OnSave();
		}

		private void GenesSelectionSynchronizerOnTableSelectionChanged(object sender, GenesSelectionEventArgs e)
		{
			string[] genes = e.SelectedGenes;
			if (genes == null) return;
			if (_view == null) return;

			// The query is deferred, so the displayed pathways are only filtered when a handler
			// enumerates Items.
			ItemsHighlightedEventArgs eventArgs = new ItemsHighlightedEventArgs(
				from item in _view.PathwaysPlot.DisplayedPathways where IsItemShouldBeSelected(item, genes) select item);

			OnItemsHighlighted(eventArgs);
		}

		/// <summary>
		/// An item is selected if any of its gene symbols exactly matches a selected gene. Items
		/// whose document info or symbols are still null are never selected.
		/// </summary>
		private static bool IsItemShouldBeSelected(IPathwayListItem item, string[] genes)
		{
			return item.PathwayDocumentInfo == null ? false :
				item.PathwayDocumentInfo.GeneSymbols == null ? false :
				item.PathwayDocumentInfo.GeneSymbols.Any(symbol => genes.Contains(symbol.Name));
		}

		private void GenesFiltrationProviderOnFilterChanged(object sender, EventArgs e)
		{
			// Resetting to the minimum values lets the first item's Math.Max in
			// PathwayHistogramItemOnPropertyChanged replace the old maxima, so they are rebuilt
			// from the newly filtered items.
			MaximumSetsCount = int.MinValue;
			MaxSignificance = float.MinValue;
			if (_viewerConfiguration != null)
			{
				// The viewer is only refreshed once Configure has stored its configuration.
				_viewerConfiguration.PathwaysListFilters.NotifyFilteringParametersChanged();
				_viewerConfiguration.PathwaysListFilters.NotifyFilteringComplete();
			}

			UpdateColorAutoScale();
		}

		/// <summary>
		/// Depends on Initialize having created the plugins, because GetPlugins yields the fields
		/// as they are when AddRange enumerates them. The three filters are added in the order
		/// count, search text, then gene filtering. Sorting is by set count, then significance,
		/// then Id.
		/// </summary>
		public void Configure(PathwaysViewerConfiguration configuration)
		{
			if (Disposed) return;
			configuration.PathwaysListFilters.Filters.Add(ItemSetsCountIsNotZero);
			configuration.PathwaysListFilters.Filters.Add(ItemBySearchTextFilter);
			configuration.PathwaysListFilters.Filters.Add(IsGenesNotFilteredOut);
			configuration.Plugins.AddRange(GetPlugins());
			configuration.SortBy.Add(new SortByProperty("TotalSetsCount", System.ComponentModel.ListSortDirection.Descending, true, "Count"));
			configuration.SortBy.Add(new SortByProperty("Significance", System.ComponentModel.ListSortDirection.Descending, true, "Significance"));
			configuration.SortBy.Add(new SortByProperty("Id", System.ComponentModel.ListSortDirection.Descending, false, null));
			configuration.FilterBy.Add("Name");
			configuration.ViewerDataSource = GetPathwaysHistogramDataSource();
			configuration.BiopaxReferenceDisplayFunc = BiopaxReferenceDisplayFunc;
			// CreateHistogramItem and the filter-change handler read this field when they run.
			_viewerConfiguration = configuration;
		}

		private static void BiopaxReferenceDisplayFunc(BiopaxReference[] biopaxReferences)
		{
			DialogService.Instance.ShowDialog("Biopax references", new BiopaxReferencesViewer(biopaxReferences), 
				default(DialogButton), new Size(600, 400), true, true, WindowState.Normal);
		}

		private WikiPathwaysInfoSource CreatePathwayInfoSource()
		{
			string pathwayCachePath = ConfigService.Instance.PathwayPath;
			WikiPathwaysInfoSource source = new WikiPathwaysInfoSource(pathwayCachePath, _organism);
			source.StartInitialize += InfoSourceOnStartInitialize;
			source.EndInitialize += InfoSourceOnEndInitialize;
			return source;
		}

		/// <summary>
		/// Clears the busy flag first, then shows one message. Offline with cached pathways gives a
		/// cache warning, and offline with none gives a no-pathways message. Online, a message
		/// appears only if initialization reported an exception.
		/// </summary>
		private void InfoSourceOnEndInitialize(object sender, InitializationEventArgs eventArgs)
		{
			IsInitializing = false;
			if (eventArgs.IsOffline)
			{
				if (eventArgs.HasPathways)
				{
					DialogService.Instance.ShowMessage("Failed to access WikiPathways website. Pathways will be loaded from local cache.", "Warning");
				}
				else
				{
					DialogService.Instance.ShowMessage("Failed to connect to WikiPathways website. No pathways found for current organism in local cache.");
				}
			}
			else
			{
				if (eventArgs.InitializationException != null)
				{
					DialogService.Instance.ShowException(eventArgs.InitializationException, "Error", "Failed to load pathways.");
				}
			}
		}

		private void InfoSourceOnStartInitialize(object sender, EventArgs eventArgs)
		{
			IsInitializing = true;
		}

		/// <summary>
		/// The plugins are passed to the viewer in this order. _genesSelectionSynchronizer is both
		/// a plugin and the source of table selection events.
		/// </summary>
		private IEnumerable<IPathwaysViewerPlugin> GetPlugins()
		{
			yield return _selectionControlDecoratorPlugin;
			yield return _genesSelectionSynchronizer;
			yield return _filtrationControlDecoratorPlugin;
			yield return _toolTipControlDecoratorPlugin;
			yield return _geneFoldChangePlugin;
		}

		/// <summary>
		/// The view is created once and reused, and _view is what UpdateColorAutoScale and the
		/// selection handler read.
		/// </summary>
		protected override FrameworkElement CreateNewView()
		{
			return _view ?? (_view = new WikiPathwaysView());
		}

		/// <summary>
		/// When no genes pass the table filter, every pathway is hidden. Items whose document info
		/// is not loaded yet are kept. Loaded items must be PathwayListItemViewModel instances with
		/// at least one gene.
		/// </summary>
		private bool IsGenesNotFilteredOut(IPathwayListItem itemViewModel, string searchText)
		{
			if (_index.PassedGenes.Count == 0)
			{
				return false;
			}

			if (itemViewModel.PathwayDocumentInfo == null)
			{
				return true;
			}

			PathwayListItemViewModel item = itemViewModel as PathwayListItemViewModel;
			if (item == null) return false;
			if (item.Genes == null) return false;
			return item.Genes.Count > 0;
		}

		/// <summary>
		/// An empty search shows everything. The name test is a case-insensitive substring match,
		/// while the gene test is a case-sensitive prefix match, so "tp5" matches the name "TP53
		/// pathway" but not the gene TP53.
		/// </summary>
		private static bool ItemBySearchTextFilter(IPathwayListItem itemViewModel, string searchText)
		{
			if (string.IsNullOrEmpty(searchText)) return true;
			if (itemViewModel == null) return false;
			return IsTextContains(itemViewModel.Name, searchText) || IsGenesContains(itemViewModel, searchText);
		}

		private static bool IsGenesContains(IPathwayListItem itemViewModel, string searchText)
		{
			return itemViewModel.PathwayDocumentInfo != null && itemViewModel.PathwayDocumentInfo.GeneSymbols != null && itemViewModel.PathwayDocumentInfo.GeneSymbols.Any(
				gene => gene.Name.StartsWith(searchText));
		}

		private static bool IsTextContains(string text, string search)
		{
			if (text == null) return false;
			if (search == null) return false;
			string source = text.ToLowerInvariant();
			string value = search.ToLowerInvariant();
			return source.Contains(value);
		}

		/// <summary>
		/// Items that are not loaded yet stay visible until their count is known. The cast throws
		/// for any item that is not a PathwayListItemViewModel.
		/// </summary>
		private static bool ItemSetsCountIsNotZero(IPathwayListItem item, string searchText)
		{
			PathwayListItemViewModel model = (PathwayListItemViewModel)item;
			if (!model.IsLoaded) return true;
			return model.TotalSetsCount > 0;
		}

		/// <summary>
		/// Each new item's property changes are routed to PathwayHistogramItemOnPropertyChanged so
		/// that the tab-wide maxima follow it.
		/// </summary>
		private IPathwayListItem CreateHistogramItem(IPathwayInfo pathwayInfo)
		{
			PathwayListItemViewModel itemViewModel = new PathwayListItemViewModel(this, pathwayInfo, _viewerConfiguration, _selectionObserver, _index, _genesFiltrationProvider);
			((BaseVM)itemViewModel).PropertyChanged += PathwayHistogramItemOnPropertyChanged;
			return itemViewModel;
		}

		/// <summary>
		/// Only raises the maxima. Lowering them happens only through the reset in
		/// GenesFiltrationProviderOnFilterChanged.
		/// </summary>
		private void PathwayHistogramItemOnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			PathwayListItemViewModel item = (PathwayListItemViewModel)sender;
			switch (e.PropertyName)
			{
				case "TotalSetsCount":
					MaximumSetsCount = Math.Max(item.TotalSetsCount, MaximumSetsCount);
					break;
				case "Significance":
					MaxSignificance = Math.Max(item.Significance, MaxSignificance);
					break;
			}
		}

		private IPathwayViewerDataSource GetPathwaysHistogramDataSource()
		{
			// The item factory and a fresh info source, whose start and end events drive
			// IsInitializing, are handed to the viewer.
			return new PathwayViewerHistogramDataSource(CreateHistogramItem, CreatePathwayInfoSource());
		}

		/// <summary>
		/// Asks subscribers for a target file through ProvideFileName, and exports only if a
		/// handler marked a file name as provided.
		/// </summary>
		public void ExportPathwaysMetrix(IEnumerable<IPathwayListItem> items)
		{
			FileDialogEventArgs fileDialogResult = new FileDialogEventArgs("Text Files (.txt)|*.txt|Comma separated values (.csv)|*.csv", "*.txt");
			OnProvideFileName(fileDialogResult);
			if (fileDialogResult.IsFileNameProvided)
			{
				ExportPathwaysMetrix(fileDialogResult.FileName, items);
			}
		}

		/// <summary>
		/// Any exception from creating the writer or exporting is shown as a message and is not
		/// rethrown.
		/// </summary>
		private void ExportPathwaysMetrix(string fileName, IEnumerable<IPathwayListItem> items)
		{
			try
			{
				PathwayMetrixExport.Export(items, PathwayMetrixWriter.CreateWriter(fileName));
			}
			catch (Exception e)
			{
				DialogService.Instance.ShowMessage(e.Message, "TAC");
			}
		}
	}
}
