/*
 * Code-behind for the pathways view. It starts the view model and pathway plot the first time the
 * view becomes visible, then keeps the view model's outdated flag and document-loaded state in
 * sync with plot and list-item events. It also handles user actions: comments, metrics export,
 * updating outdated pathways, image export, print preview and license. Save dialogs are run here
 * on the view model's request through FileDialogEventArgs.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using GPML;
using Microsoft.Win32;
using Pathways.Elements;
using PathwaysViewer;
using TACLibrary;
using TACLibrary.Config;
using TACResources;
using TACViewerLibrary.Graph.WikiPathways.Export;
using WikiPathways;

namespace TACViewerLibrary.Graph.WikiPathways {
    /// <summary>
    /// Interaction logic for WikiPathwaysView.xaml
    /// </summary>
    public partial class WikiPathwaysView : UserControl {
        private WikiPathwaysGraphVM ViewModel => DataContext as WikiPathwaysGraphVM;

        /// <summary>
        /// Looks up the legend in the control's resources, so it is shared by the screen, image
        /// export and print preview.
        /// </summary>
        private FoldChangeLegend FoldChangeLegendControl {
            get {
                return (FoldChangeLegend)this.Resources["FoldChangeLegend"];
            }
        }

        public WikiPathwaysView () {
            InitializeComponent();
            IsVisibleChanged += WikiPathwaysView_IsVisibleChanged;
        }

        #region Event handlers

        private bool _initialized;

        /// <summary>
        /// Setting the flag before awaiting means showing the view again during initialization does
        /// not start a second run.
        /// </summary>
        private async void WikiPathwaysView_IsVisibleChanged (object sender, DependencyPropertyChangedEventArgs e) {
            if (!_initialized && IsVisible) {
                _initialized = true;
                await InitializeViewModel();
            }
        }

        /// <summary>
        /// Order matters: the view-model handlers and plot load handlers are attached before the
        /// pathway list loads. Per-item handlers are attached only after ListPathwaysAsync, because
        /// DisplayedPathways is populated by then. The outdated flag is computed last from the
        /// loaded list.
        /// </summary>
        private async Task InitializeViewModel () {
            if (ViewModel == null || ViewModel.Disposed) {
                return;
            }

            SubscribeToViewModelEvents();
            FoldChangeLegendControl.SetColors(ViewModel.FoldChangeColorScale);

            ConfigurePathwaysPlot();
            await PathwaysPlot.ListPathwaysAsync();

            SubscribeToChangeStateEvents();

            SetHasOutdatedPathways();
        }

        private void SetHasOutdatedPathways () {
            // True when at least one listed pathway is outdated or deleted. Items of other types
            // are ignored.
            ViewModel.HasOutdatedPathways = PathwaysPlot.DisplayedPathways.OfType<PathwayListItemViewModel>().Any(vm => vm.IsOutdated || vm.IsDeleted);
        }

        private void SubscribeToChangeStateEvents () {
            foreach (var pathwayListItemViewModel in PathwaysPlot.DisplayedPathways.OfType<PathwayListItemViewModel>()) {
                pathwayListItemViewModel.StateChanged += PathwayListItemOnStateChanged;
                pathwayListItemViewModel.Deleted += PathwayListItemOnDeleted;
            }
        }

        private void PathwayListItemOnDeleted (object sender, EventArgs e) {
            // List items raise Deleted and StateChanged on whatever thread they run on.
            // Dispatcher.Invoke runs the plot and view-model updates on the UI thread and blocks
            // the caller until they finish.
            Dispatcher.Invoke(() => DeletePathwayHistogramItem((IPathwayListItem)sender));
        }

        private void DeletePathwayHistogramItem (IPathwayListItem item) {
            PathwaysPlot.DeleteItem(item);
        }

        private void PathwayListItemOnStateChanged (object sender, EventArgs eventArgs) {
            Dispatcher.Invoke(SetHasOutdatedPathways);
        }

        private void SubscribeToViewModelEvents () {
            ViewModel.ProvideFileName += ViewModelOnProvideFileName;
            ViewModel.ItemsHighlighted += ViewModelOnItemsHighlighted;
        }

        private void ViewModelOnItemsHighlighted (object sender, ItemsHighlightedEventArgs e) {
            // Only the first highlighted item is scrolled into view; an empty highlight set
            // changes nothing.
            if (!e.Items.Any()) {
                return;
            }

            PathwaysPlot.EnsureVisible(e.Items.First());
        }

        private void ViewModelOnProvideFileName (object sender, FileDialogEventArgs fileDialogEventArgs) {
            // The view model raises ProvideFileName to get a path from the user. The chosen name
            // is written back into the same event args, which the view model reads once the
            // handler returns.
            ExecuteFileSaveDialog(CreateSaveFileDialog(fileDialogEventArgs), fileDialogEventArgs);
        }

        #endregion

        #region helpers

        private void ConfigurePathwaysPlot () {
            PathwaysPlot.PathwayDocumentLoaded += PathwaysPlotOnPathwayDocumentLoaded;
            PathwaysPlot.PathwayDocumentUnloaded += PathwaysPlotOnPathwayDocumentUnloaded;

            // The view model configures the plot after the load handlers are attached and before
            // any pathway is listed.
            ViewModel.Configure(PathwaysPlot.Configuration);
        }

        private void PathwaysPlotOnPathwayDocumentUnloaded (object sender, EventArgs eventArgs) {
            ViewModel.IsDocumentLoaded = false;
        }

        private void PathwaysPlotOnPathwayDocumentLoaded (object sender, EventArgs eventArgs) {
            ViewModel.IsDocumentLoaded = true;
            // The color auto-scale is recalculated for each newly loaded document.
            ViewModel.UpdateColorAutoScale();
        }
        #endregion


        private void ShowCommentsButton_Click (object sender, RoutedEventArgs e) {
            if (PathwaysPlot.Document == null) {
                return;
            }

            var comments = PathwaysPlot.Document.Comments;
            var references = PathwaysPlot.Document.BiopaxReferenceManager.GetAll();
            var content = new CommentsViewer(comments, references);
            DialogService.Instance.ShowDialog("Pathway comments", content,
                                              minimumContentSize: new Size(600, 400));
        }

        private void ExportButton_Click (object sender, RoutedEventArgs e) {
            ViewModel.ExportPathwaysMetrix(PathwaysPlot.DisplayedPathways);
        }

        private async void UpdateAll_Click (object sender, RoutedEventArgs e) {
            // Starts an update for every outdated or deleted pathway at once and awaits them
            // together. If any update fails, the failure surfaces from WhenAll in this async void
            // handler.
            var updates = PathwaysPlot.DisplayedPathways
                                      .OfType<PathwayListItemViewModel>()
                                      .Where(i => i.IsOutdated || i.IsDeleted)
                                      .Select(i => i.UpdatePathwayAsync())
                                      .ToArray();
            await Task.WhenAll(updates);
        }

        private ExportParameters RequestExportParameters (ExportType type) {
            var content = new ExportParametersEditor(type) { MinWidth = 300, MinHeight = 250 };
            var showDialog = DialogService.Instance
                                          .ShowDialog("Export parameters", content,
                                                      DialogButton.OKCancel,
                                                      new Size(320, 320));

            // A cancelled or closed dialog yields null, which callers treat as "abort".
            return showDialog == true ? content.GetExportParameters() : null;
        }

        private async void ExportImageButton_Click (object sender, RoutedEventArgs e) {
            const string imageFileFilter = "PNG|*.png|" +
                                           "JPEG|*.jpg|" +
                                           "Tagged Image File Format|*.tif|" +
                                           "GIF|*.gif|" +
                                           "Bitmap picture|*.bmp";
            FileDialogEventArgs fileDialogEventArgs = new FileDialogEventArgs(imageFileFilter, "*.png");
            // Export parameters are asked for first, so cancelling either this dialog or the save
            // dialog ends the export before any work is done.
            var exportParameters = RequestExportParameters(ExportType.Image);
            if (exportParameters == null) {
                return;
            }

            ExecuteFileSaveDialog(CreateSaveFileDialog(fileDialogEventArgs), fileDialogEventArgs);
            if (!fileDialogEventArgs.IsFileNameProvided) {
                return;
            }

            // The export runs on a worker thread inside the dialog service scope. Any failure,
            // including saving the file, is shown as an error dialog instead of propagating.
            using (DialogService.Instance.Begin(true)) {
                try {
                    await Task.Run(() => ExportPathwayToImage(exportParameters, fileDialogEventArgs));
                    Utils.OpenFilesOrFoldersInExplorer(fileDialogEventArgs.FileName);
                }
                catch (Exception exception) {
                    DialogService.Instance.ShowException(exception, "Export Error", exception.Message, DialogButton.Ok);
                }
            }
        }

        private void ExportPathwayToImage (ExportParameters exportParameters, FileDialogEventArgs fileDialogEventArgs) {
            var data = PathwaysPlot.ExportCurrentPathway();
            var dpi = exportParameters.ImageParameters.Dpi;
            var pathwayBitmap = data.GetPathwayBitmap(dpi, exportParameters.ExportPathwayZoomed);
            var overlayBitmap = data.GetOverlayBitmap(dpi, exportParameters.ExportPathwayZoomed);
            var histogramBitmap = data.GetHistogramBitmap(dpi);
            var legend = FoldChangeLegendControl;
            // The legend is a live control, so rendering it to a bitmap has to happen on the UI
            // thread.
            var legendBitmap = Dispatcher.Invoke(() => GraphicsExportHelper.CreateControlBitmap(legend, legend.ActualWidth, legend.ActualHeight, dpi,
                                                                        dpi));


            // Each bitmap is frozen through the UI dispatcher so the worker thread can combine
            // them below.
            AllowCrossThreadAccess(legendBitmap);
            AllowCrossThreadAccess(pathwayBitmap);
            AllowCrossThreadAccess(overlayBitmap);
            AllowCrossThreadAccess(histogramBitmap);


            // The legend, pathway, overlay and histogram bitmaps are combined with the document
            // name into one image, and that single image is written to the chosen file.
            var bitmap = PathwayImageExport.CreateBitmap(legendBitmap, pathwayBitmap, overlayBitmap, histogramBitmap, PathwaysPlot.Document.Name,
                                                         exportParameters);

            BitmapSaver saver = new BitmapSaver(fileDialogEventArgs.FileName, BitmapSaver.Multipage);
            saver.AddBitmap(bitmap);
            saver.Save();
        }

        private void AllowCrossThreadAccess (Freezable item) {
            Dispatcher.Invoke(item.Freeze);
        }

        /// <summary>
        /// Unlike image export, the print document is built synchronously on the UI thread, and the
        /// legend is passed as a drawing rather than a bitmap.
        /// </summary>
        private void PrintPreviewButton_Click (object sender, RoutedEventArgs e)
        {
            var exportParameters = RequestExportParameters(ExportType.Print);
            if (exportParameters == null)
            {
                return;
            }

            // Create document
            var data = PathwaysPlot.ExportCurrentPathway();
            var legendControl = FoldChangeLegendControl;
            var legendBitmap = GraphicsExportHelper.CreateControlGrapthics(legendControl).Drawing;

            var fixedDocument = DocumentExport.Export(data, legendBitmap, PathwaysPlot.Document.Name, exportParameters);

            CustomDocumentViewer viewer = new CustomDocumentViewer { Document = fixedDocument };
            DialogService.Instance.ShowDialog("Pathway print preview", viewer,
                                              DialogButton.CloseAutoPrint,
                                              null, true, true, WindowState.Maximized);
        }

        private static void ExecuteFileSaveDialog (FileDialog dialog, FileDialogEventArgs result) {
            // Only a confirmed dialog sets FileName; cancelling leaves the args unchanged for the
            // caller to check.
            var dialogResult = dialog.ShowDialog();
            if (dialogResult == true) {
                result.FileName = dialog.FileName;
            }
        }

        private SaveFileDialog CreateSaveFileDialog (FileDialogEventArgs result) {
            return new SaveFileDialog {
                                          AddExtension = true,
                                          CheckPathExists = true,
                                          DefaultExt = result.DefaultExtension,
                                          Filter = result.Filter,
                                          InitialDirectory = ConfigService.Instance.AnalysisResultsDirectory
                                      };
        }

        private void LicenseButton_Click (object sender, RoutedEventArgs e) {
            System.Diagnostics.Process.Start("https://www.wikipathways.org/index.php/WikiPathways:License_Terms");
        }

        /// <summary>
        /// Every loading failure is logged. Only validation and load exceptions are reported to the
        /// user; any other type is just logged.
        /// </summary>
        private void PathwaysPlot_OnLoadingFailed (Exception exception) {
            Logger.LogException(exception);

            if (exception is PathwayDocumentValidationException) {
                DialogService.Instance.ShowException(exception,
                                                     message: "Pathway document has invalid format.");
            }

            if (exception is PathwayDocumentLoadException) {
                // For load failures the inner exception is shown, since the wrapper adds only the
                // context given in the message.
                DialogService.Instance.ShowException(exception.InnerException,
                                                     message: "There was an error reading pathway document.");
            }
        }
    }
}
