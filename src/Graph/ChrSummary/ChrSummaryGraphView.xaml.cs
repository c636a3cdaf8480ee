/*
 * Builds a per-chromosome summary graph. The view model reads cytoband bands from a CSV file and
 * groups them into one ChromosomeVM for each named chromosome with a non-zero number. It then
 * places each table row that has chromosome, start and stop values into the data of its
 * chromosome. The view sizes chromosome rows to fit the list box and turns clicks on data points
 * into table row selection. It zooms through CurrentPercentageToShow, either with buttons or by
 * dragging a rectangle across the dock panel. Cytobands load in the constructor, before Initialize
 * fills the data, and colour and cut-off choices are read from and saved to ViewerSetting keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using TACLibrary;
using TACViewerLibrary.Graph;
using TACViewerLibrary.Graph.ChrSummary;
using TACViewerLibrary.Graph.ClusteringPlot;

namespace TACViewerLibrary.Graph.ChrSummary {
    public partial class ChrSummaryGraphView : UserControl {

        public ChrSummaryGraphView() {
            InitializeComponent();
        }

        /// <summary>
        /// Set only once the mouse has moved past the system drag threshold with the left button
        /// held and capture succeeded. A plain click therefore never starts a zoom selection.
        /// </summary>
        private bool _isDragging;
        /// <summary>
        /// Backing field for Adorner. Assign through the property so the old rectangle is taken off
        /// the adorner layer.
        /// </summary>
        private ZoomRectAdorner _adorner;
        /// <summary>
        /// (-1, -1) means no button-down position is recorded. DockPanel_MouseMove will not start a
        /// drag while either coordinate holds this value.
        /// </summary>
        private Point _dragStart = new Point(-1, -1);

        /// <summary>
        /// Shares the list box height evenly among chromosomes after reserving 4 px per item and 15
        /// px overall, with a 10 px floor. For example, a height of 500 with 20 chromosomes gives
        /// (500 - 80 - 15) / 20 = 20.25, while 200 with 24 gives a negative result that is raised
        /// to 10.
        /// </summary>
        private void ListBox_SizeChanged(object sender, SizeChangedEventArgs e) {
            if ((sender is not ListBox listBox) || (DataContext is not ChrSummaryGraphVM vm) || (vm.Chromosomes == null) || (vm.Chromosomes.Count == 0)) {
                return;
            }
            double height = (listBox.ActualHeight - (vm.Chromosomes.Count * 4) - 15) / vm.Chromosomes.Count;
            if (height < 10) {
                height = 10;
            }
            // Setting the inherited attached property on the list box lets every chromosome item
            // inside it read the same height.
            listBox.SetValue(ChromosomeItemHeightBehavior.ChromosomeItemHeightProperty, height);
        }

        private void ZoomFit_Click(object sender, RoutedEventArgs e) {
            e.Handled = true;
            if (DataContext is ChrSummaryGraphVM vm) {
                // Restores the zoom factor to 1.0, the same value the view model sets whenever a
                // different chromosome is chosen.
                vm.CurrentPercentageToShow = 1.0;
            }
        }

        private void ZoomOut_Click(object sender, RoutedEventArgs e) {
            e.Handled = true;
            if (DataContext is ChrSummaryGraphVM vm) {
                // Multiplies the current factor, so repeated clicks compound: 1.0 becomes 1.075,
                // then about 1.1556.
                vm.CurrentPercentageToShow *= 1 + .075;
            }
        }

        private void ZoomIn_Click(object sender, RoutedEventArgs e) {
            e.Handled = true;
            if (DataContext is ChrSummaryGraphVM vm) {
                // Multiplies by 0.925, so two clicks from 1.0 give about 0.8556. No bound is
                // applied here.
                vm.CurrentPercentageToShow *= 1 - .075;
            }
        }

        private void ChromosomeControl_ItemClicked(object sender, RoutedEventArgs e) {
            // Only data points report a ChrDataVM as OriginalSource; clicks on any other element
            // are ignored.
            if (e == null || e.OriginalSource == null || e.OriginalSource is not ChrDataVM data) {
                return;
            }
            if (DataContext is ChrSummaryGraphVM vm) {
                vm.OnDataPointClicked(data);
            }
        }

        /// <summary>
        /// Replacing the adorner first removes the previous one from the dock panel's adorner layer
        /// and then adds the new one. Assigning null simply clears the rectangle. If the panel has
        /// no adorner layer, both steps are skipped.
        /// </summary>
        private ZoomRectAdorner Adorner {
            get {
                return _adorner;
            }
            set {
                if (_adorner != null) {
                    // remove the old adorner
                    AdornerLayer layer = AdornerLayer.GetAdornerLayer(_dockPanel);
                    if (layer != null) {
                        layer.Remove(_adorner);
                    }
                }
                _adorner = value;
                if (_adorner != null) {
                    // add the new adorner and force the mouse selection to redraw
                    AdornerLayer layer = AdornerLayer.GetAdornerLayer(_dockPanel);
                    if (layer != null) {
                        layer.Add(_adorner);
                    }
                }
            }
        }

        /// <summary>
        /// Finishes a drag by turning the rectangle into a zoom. It needs a control wider than 10
        /// px, a selection at least 10 px wide, and a width ratio above one millionth. Whatever the
        /// outcome, it clears the adorner and releases capture.
        /// </summary>
        private void DockPanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            e.Handled = true;
            if (_isDragging) {
                _isDragging = false;
                this._dragStart = new Point(-1, -1);
                if (DataContext is ChrSummaryGraphVM vm) {
                    if (Adorner != null && _currentChromosomeControl != null && _currentChromosomeControl.ActualWidth > 10.0) {
                        // Worked case: X1 = 100 and X2 = 299 give diff = 200; with a control 1000
                        // px wide, the percentage is 0.2 and the offset 0.1.
                        double diff = Adorner.X2 - Adorner.X1 + 1;
                        if (diff >= 10.0) {
                            double percentage = diff / _currentChromosomeControl.ActualWidth;
                            if (percentage > 0.000001) {
                                double offset = Adorner.X1 / _currentChromosomeControl.ActualWidth;
                                vm.CurrentPercentageToShow = percentage;
                                // The scroll is queued at Background priority so it runs after
                                // layout has applied the new zoom. ExtentWidth then reflects the
                                // resized content, and the left edge of the selection lands at the
                                // left of the viewport.
                                Dispatcher.BeginInvoke(new Action(() => {
                                    _scrollViewer.ScrollToHorizontalOffset(_scrollViewer.ExtentWidth * offset);
                                }), DispatcherPriority.Background);
                            }
                        }
                    }
                }
                Adorner = null;
                if (_dockPanel != null) {
                    _dockPanel.ReleaseMouseCapture();
                }
            }
        }

        // Start Drag to zoom selection.
        private void DockPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            // Only records where the press happened. Dragging starts later, in
            // DockPanel_MouseMove, once the mouse has moved far enough.
            e.Handled = true;
            if (_dockPanel != null) {
                // A press outside any recorded drag keeps the sentinel until this point; from here
                // on, DockPanel_MouseMove can compare movement against this start.
                _dragStart = e.GetPosition(_dockPanel);
            }
        }

        // Track mouse movements for drag to zoom selection.
        private void DockPanel_MouseMove(object sender, MouseEventArgs e) {
            e.Handled = true;
            if (_dockPanel == null) {
                return;
            }
            // Only the X coordinates are passed to the adorner, so the selection always spans the
            // full panel height.
            if (e.LeftButton == MouseButtonState.Pressed) {
                var position = e.GetPosition(_dockPanel);
                if (!_isDragging) {
                    // Prevent single clicks from turning into little adorners
                    if (
                        _dragStart.X != -1 && _dragStart.Y != -1 &&
                        (
                            Math.Abs(position.X - _dragStart.X) >= SystemParameters.MinimumHorizontalDragDistance ||
                            Math.Abs(position.Y - _dragStart.Y) >= SystemParameters.MinimumVerticalDragDistance
                        ) && _dockPanel.CaptureMouse()) {
                        // The drag begins only when mouse capture succeeds, so the release is
                        // still received if the pointer leaves the panel.
                        _isDragging = true;
                        Adorner = new ZoomRectAdorner(_dockPanel);
                        Adorner.SetPoints(this._dragStart.X, position.X);
                    }
                }
                else {
                    if (Adorner != null) {
                        Adorner.SetPoints(this._dragStart.X, position.X);
                    }
                }
            }
            else {
                // If the button is released without a MouseLeftButtonUp reaching this panel, the
                // next move ends the drag without zooming.
                if (_isDragging) {
                    _isDragging = false;
                    this._dragStart = new Point(-1, -1);
                    Adorner = null;
                    this.ReleaseMouseCapture();
                }
            }
        }

        private void PrintMainListBox_Click(object sender, RoutedEventArgs e) {
            // Sends the whole chromosome list to the print helper.
            TACResources.Print.PrintHelper.Print(MainListBox, "TAC");
        }

        private void SaveMainListBox_Click(object sender, RoutedEventArgs e) {
            if (sender is not MenuItem menuItem) {
                return;
            }
            // The target format or path string comes from the menu item's Tag; a non-string Tag is
            // passed on as null.
            TACResources.Print.SaveImageHelper.SaveImage(MainListBox, menuItem.Tag as string, 0, 50);
        }

        private void PrintSelectedItem_Click(object sender, RoutedEventArgs e) {
            // Prints only the element named SelectedListBoxItem rather than the full list.
            TACResources.Print.PrintHelper.Print(SelectedListBoxItem, "TAC");
        }

        private void SaveSelectedItem_Click(object sender, RoutedEventArgs e) {
            if (sender is not MenuItem menuItem) {
                return;
            }
            TACResources.Print.SaveImageHelper.SaveImage(SelectedListBoxItem, menuItem.Tag as string, 0, 50);
        }

    }
    //Attached property are inherited to child VisualElement and the property defaults to 10.
    //View - Chromosome height of data points.
    public static class ChromosomeItemHeightBehavior {

        /// <summary>
        /// Registered with Inherits, so a value set on the list box flows down the visual tree to
        /// each chromosome item. The default is 10, matching the floor used in ListBox_SizeChanged.
        /// </summary>
        public static readonly DependencyProperty ChromosomeItemHeightProperty = DependencyProperty.RegisterAttached(
                "ChromosomeItemHeight",
                typeof(double),
                typeof(ChromosomeItemHeightBehavior),
                new FrameworkPropertyMetadata((double)10, FrameworkPropertyMetadataOptions.Inherits)
            );

        public static void SetChromosomeItemHeight(UIElement element, string value) {
            element.SetValue(ChromosomeItemHeightBehavior.ChromosomeItemHeightProperty, value);
        }

        public static string GetChromosomeItemHeight(UIElement element) {
            return element.GetValue(ChromosomeItemHeightBehavior.ChromosomeItemHeightProperty) as string;
        }
    }
}

namespace TACViewerLibrary.Graph.ChrSummary {
    /// <summary>
    /// View model for the chromosome summary tab. It owns the chromosomes loaded from the cytoband
    /// file, fills them with table rows, and exposes colours, the fold-change cut-off and the zoom
    /// state to the view.
    /// </summary>
    public class ChrSummaryGraphVM : ContrastGraphTabVM {
        /// <summary>
        /// Keyed by the chromosome name with any leading "chr" removed, for example "7" or "X".
        /// Both OnTableCollectionChanged and the cytoband grouping look chromosomes up by this key.
        /// </summary>
        public Dictionary<string, ChromosomeVM> ChromosomesDict {
            get;
            private set;
        }
        /// <summary>
        /// The same chromosomes as ChromosomesDict, ordered by ChrNumber, so 22 comes before X
        /// (23), Y (24) and M (25). Null when the cytobands could not be loaded.
        /// </summary>
        public List<ChromosomeVM> Chromosomes {
            get;
            private set;
        }

        private ChromosomeVM _currentChromosome;
        //Keep the selected item.
        public ChromosomeVM CurrentChromosome {
            get {
                return this._currentChromosome;
            }
            // Changing the chromosome recomputes the padded display range and always resets the
            // zoom factor to 1.0. Assigning the same chromosome again does nothing.
            set {
                if(this._currentChromosome == value) {
                    return;
                }
                this._currentChromosome = value;
                OnPropertyChanged("CurrentChromosome");
                if(this._currentChromosome != null) {
                    SetCurrentChromosomeRange();
                }
                this.CurrentPercentageToShow = 1.0;
            }
        }
        private GenomicPosition _position;
        /// <summary>
        /// Span from the smallest chromosome start to the largest chromosome end, recomputed each
        /// time the table data is rebuilt.
        /// </summary>
        public GenomicPosition Position {
            get {
                return this._position;
            }
            private set {
                if(this._position == value) {
                    return;
                }
                this._position = value;
                OnPropertyChanged("Position");
            }
        }

        private TACLibrary.Table.ITableColumn<float> _fcColumn;
        /// <summary>
        /// Fold-change column for the current contrast, read with the contrast's Inverse flag; null
        /// when no contrast is selected.
        /// </summary>
        public TACLibrary.Table.ITableColumn<float> FCColumn {
            get {
                return this._fcColumn;
            }
            private set {
                if(this._fcColumn == value) {
                    return;
                }
                this._fcColumn = value;
                OnPropertyChanged("FCColumn");
            }
        }

        /// <summary>
        /// Palette offered for the colour pickers, taken from the shared resources.
        /// </summary>
        public Color[] SupportedColors {
            get {
                return TACResources.ResourceUtils.SupportedColors;
            }
        }

        public Color UpColor {
            get {
                return this._upColor;
            }
            set {
                if(this._upColor == value) {
                    return;
                }
                this._upColor = value;
                OnPropertyChanged("UpColor");
            }
        }

        public Color DownColor {
            get {
                return this._downColor;
            }
            set {
                if(this._downColor == value) {
                    return;
                }
                this._downColor = value;
                OnPropertyChanged("DownColor");
            }
        }
        
        /// <summary>
        /// Holds the last valid value; invalid text entered through FCCutOffString leaves it
        /// unchanged.
        /// </summary>
        public float FCCutOff {
            get {
                return this._fcCutOff;
            }
            set {
                if(this._fcCutOff == value) {
                    return;
                }
                this._fcCutOff = value;
                OnPropertyChanged("FCCutOff");
            }
        }
        /// <summary>
        /// Current chromosome extent padded by 2.5% of its length on each side; see
        /// SetCurrentChromosomeRange.
        /// </summary>
        public GenomicPosition CurrentChromosomeRange {
            get {
                return this._currentChromosomeRange;
            }
            private set {
                if(this._currentChromosomeRange == value) {
                    return;
                }
                this._currentChromosomeRange = value;
                OnPropertyChanged("CurrentChromosomeRange");
            }
        }
        /// <summary>
        /// Zoom factor read by the view. Buttons scale it by 7.5% per click, a drag sets it to the
        /// selected width ratio, and fit or a chromosome change reset it to 1.0.
        /// </summary>
        public double CurrentPercentageToShow {
            get {
                return this._currentPercentageToShow;
            }
            set {
                if(this._currentPercentageToShow == value) {
                    return;
                }
                this._currentPercentageToShow = value;
                OnPropertyChanged("CurrentPercentageToShow");
            }
        }

        private bool _colorByStrand;
        public bool ColorByStrand {
            get {
                return this._colorByStrand;
            }
            set {
                SetField(ref _colorByStrand, value);
            }
        }

        public Color PosColor {
            get {
                return this._posColor;
            }
            set {
                if(this._posColor == value) {
                    return;
                }
                this._posColor = value;
                OnPropertyChanged("PosColor");
            }
        }

        public Color NegColor {
            get {
                return this._negColor;
            }
            set {
                if(this._negColor == value) {
                    return;
                }
                this._negColor = value;
                OnPropertyChanged("NegColor");
            }
        }

        private bool _useLog2;
        public bool UseLog2 {
            get {
                return this._useLog2;
            }
            set {
                SetField(ref _useLog2, value);
            }
        }

        /// <summary>
        /// None of the axis range or column flags applies to this graph, so all six overrides
        /// report false.
        /// </summary>
        public override bool HasRangeX {
            get {
                return false;
            }
        }

        public override bool HasRangeY {
            get {
                return false;
            }
        }

        public override bool HasColX {
            get {
                return false;
            }
        }

        public override bool HasColY {
            get {
                return false;
            }
        }

        public override bool IsColXNumeric {
            get {
                return false;
            }
        }
        public override bool IsColYNumeric {
            get {
                return false;
            }
        }
        
        private GenomicPosition _currentChromosomeRange;
        /// <summary>
        /// Starts at 0 and first becomes 1.0 when a chromosome is assigned. With an empty
        /// chromosome list, FirstOrDefault yields null, the setter returns early, and this stays 0.
        /// </summary>
        private double _currentPercentageToShow;

        private Color _upColor = Colors.Red;
        private Color _downColor = Colors.Green;
        private float _fcCutOff = 4f;
        private Color _posColor = Colors.RoyalBlue;
        private Color _negColor = Colors.Orange;

        public ChrSummaryGraphVM(TACLibrary.TACResult tacResult, string cytobandFilePath,
                                 TACResources.Table.TableVM table, TACLibrary.Config.ViewerSetting settings) : base("Chr Summary", table,
                                 null, null, null, null, settings, null) {
            // The cut-off from the algorithm settings is only the fallback: the saved
            // ChrSummary_FCCutOff read below replaces it when present.
            this._fcCutOff = tacResult.AlgorithmSetting.GeneFCCutOff;
            // Each setting uses the current field value as its default. The constructor writes
            // fields directly, so no change notifications are raised during construction.
            this._colorByStrand = Settings.Get<bool>("ChrSummary_ColorByStrand", this._colorByStrand);
            this._posColor = Settings.Get<Color>("ChrSummary_PosColor", this._posColor);
            this._negColor = Settings.Get<Color>("ChrSummary_NegColor", this._negColor);
            this._upColor = Settings.Get<Color>("ChrSummary_UpColor", this._upColor);
            this._downColor = Settings.Get<Color>("ChrSummary_DownColor", this._downColor);
            this._fcCutOff = Settings.Get<float>("ChrSummary_FCCutOff", this._fcCutOff);
            this._useLog2 = Settings.Get<bool>("ChrSummary_UseLog2", this._useLog2);
            // Seeds the editable text from the final numeric cut-off, so the text box starts in a
            // valid state with no error.
            this._fcCutOffString = _fcCutOff.ToString();
            // Must run before Initialize, because OnTableCollectionChanged returns early while
            // Chromosomes is null.
            LoadCytobands(cytobandFilePath);
        }


        private string _fcCutOffString;
        /// <summary>
        /// The text is stored and announced even when invalid. The numeric FCCutOff changes only
        /// when ValidateFC returns no error: "2.5" updates it to 2.5, while "0" or "abc" set an
        /// error and keep the previous value.
        /// </summary>
        public string FCCutOffString {
            get {
                return this._fcCutOffString;
            }
            set {
                if(this._fcCutOffString == value) {
                    return;
                }
                this._fcCutOffString = value;
                OnPropertyChanged("FCCutOffString");
                this.FCCutOffError = ValidateFC(out float fcCutOff);
                if(this.FCCutOffError == null) {
                    this.FCCutOff = fcCutOff;
                }
            }
        }
        private string _fcCutOffError;
        public string FCCutOffError {
            get {
                return this._fcCutOffError;
            }
            set {
                SetField(ref _fcCutOffError, value);
            }
        }
        /// <summary>
        /// Returns an error message or null; fc is only meaningful when the result is null. It is
        /// NaN for blank text, and parsing uses the current culture.
        /// </summary>
        private string ValidateFC(out float fc) {
            fc = float.NaN;
            if(string.IsNullOrWhiteSpace(this._fcCutOffString)) {
                return "Cannot be blank";
            }
            if(!float.TryParse(this._fcCutOffString, out fc)) {
                return "Invalid value";
            }
            if(fc <= 0f) {
                return "Value must be greater than zero.";
            }
            return null;
        }

        /// <summary>
        /// Groups bands by chromosome name, creating each ChromosomeVM on its first band. Names
        /// that GetChromosomeNumber maps to 0 are skipped together with all their bands. Any
        /// exception is logged and leaves both collections null, which disables the size and data
        /// code that checks for null.
        /// </summary>
        private void LoadCytobands(string cytobandFilePath) {
            try {
                List<Cytoband> cytobands = Cytoband.Read(cytobandFilePath);
                Dictionary<string, ChromosomeVM> chromosomesDict = new Dictionary<string, ChromosomeVM>();
                foreach(Cytoband band in cytobands) {
                    if(!chromosomesDict.TryGetValue(band.Chromosome, out ChromosomeVM chr)) {
                        byte chrNumber = Cytoband.GetChromosomeNumber(band.Chromosome);
                        if(chrNumber == 0) {
                            continue;
                        }
                        chr = new ChromosomeVM(band.Chromosome, chrNumber);
                        chromosomesDict[band.Chromosome] = chr;
                    }
                    chr.Add(band);
                }
                ChromosomesDict = chromosomesDict;
                Chromosomes = ChromosomesDict.Values.OrderBy(c => c.ChrNumber).ToList();
                foreach(ChromosomeVM chr in Chromosomes) {
                    // Initialize runs only after every band has been added to its chromosome.
                    chr.Initialize();
                }
                // Selects the lowest-numbered chromosome, which also computes its padded range and
                // sets the zoom factor to 1.0.
                this.CurrentChromosome = Chromosomes.FirstOrDefault();
            }
            catch(Exception exc) {
                TACLibrary.Logger.Log(string.Format("Unable to load cytobands {0}: \n{1}", System.IO.Path.GetFileName(cytobandFilePath), exc.Message));
                ChromosomesDict = null;
                Chromosomes = null;
            }
        }

        private void SetCurrentChromosomeRange() {
            if(this.CurrentChromosome != null) {
                double extend = 0.025;
                // For a chromosome of length 1,000,000, diff is 25,000, so the range becomes Start
                // - 25,000 to End + 25,000. The cast truncates any fraction.
                long diff = (long)(this.CurrentChromosome.Position.Length * extend);
                this.CurrentChromosomeRange = new GenomicPosition(this.CurrentChromosome.Position.Start - diff, this.CurrentChromosome.Position.End + diff);
            }
        }
        
        /// <summary>
        /// Resolves the fold-change column first, then rebuilds the chromosome data, then lets the
        /// base class finish initializing.
        /// </summary>
        public override void Initialize() {
            if(CurrentContrast != null) {
                FCColumn = Table.TableAccessor.GetColumn<float>(new TACLibrary.Table.ColumnIdentifier("fold_change", CurrentContrast.ContrastIndex), CurrentContrast.Inverse);
            }
            else {
                FCColumn = null;
            }
            this.OnTableCollectionChanged(false);
            base.Initialize();
        }
        /// <summary>
        /// Rebuilds every chromosome's data from the rows currently in the table collection. A
        /// sort-only change keeps the same rows, so it is skipped, as is the case where the
        /// cytobands failed to load.
        /// </summary>
        protected override void OnTableCollectionChanged(bool sortOnly) {
            if(sortOnly || this.Chromosomes == null) {
                return;
            }
            foreach(ChromosomeVM chr in this.Chromosomes) {
                chr.ClearData();
            }
            // Columns are looked up by the fixed names Chromosome, Start, Stop and Strand. The end
            // position comes from the column named Stop.
            TACLibrary.Table.ITableColumn<string> chrColumn = Table.TableAccessor.GetColumn<string>(new TACLibrary.Table.ColumnIdentifier("Chromosome"), false);
            TACLibrary.Table.ITableColumn<long> startTableColumn = Table.TableAccessor.GetColumn<long>(new TACLibrary.Table.ColumnIdentifier("Start"), false);
            TACLibrary.Table.ITableColumn<long> endTableColumn = Table.TableAccessor.GetColumn<long>(new TACLibrary.Table.ColumnIdentifier("Stop"), false);
            TACLibrary.Table.ITableColumn<string> strandColumn = Table.TableAccessor.GetColumn<string>(new TACLibrary.Table.ColumnIdentifier("Strand"), false);
            this.ShowFilteredOnly = Table.ShowFilteredOnly;
            foreach(TACResources.Table.RowVM rowVM in this.Table.Collection) {
                int row = rowVM.RowIndex;
                // A row is used only if it has a chromosome, start and end, with start not after
                // end; all other rows are dropped.
                if(chrColumn.TryGetValue(row, out string chrName) && startTableColumn.TryGetValue(row, out long start) && endTableColumn.TryGetValue(row, out long end) && start <= end) {
                    Strand strand = Strand.Unknown;
                    // Only "-" marks the negative strand; "+" and missing or other values all
                    // become Unknown.
                    if(strandColumn.TryGetValue(rowVM.RowIndex, out string s) && s == "-") {
                        strand = Strand.Negative;
                    }
                    // Names are normalised to match the cytobands: "chr7" becomes "7" and "chrx"
                    // becomes "X". Upper-casing happens only when a lowercase character is
                    // present.
                    if(chrName.StartsWith("chr", StringComparison.OrdinalIgnoreCase)) {
                        chrName = chrName.Substring(3);
                    }
                    if(chrName.Any(c => Char.IsLower(c))) {
                        chrName = chrName.ToUpper();
                    }
                    // Rows whose chromosome has no cytoband entry are not shown.
                    if(ChromosomesDict.TryGetValue(chrName, out ChromosomeVM c)) {
                        c.DataCollection.Add(new ChrDataVM(rowVM, new GenomicPosition(start, end), strand));
                    }
                }
            }
            foreach(ChromosomeVM chr in Chromosomes) {
                // Data is added in table order, so each chromosome sorts its own data once every
                // row has been added.
                chr.SortData();
            }
            if(this.Chromosomes.Count > 0) {
                this.Position = new GenomicPosition(Chromosomes.Min(c => c.Position.Start), Chromosomes.Max(c => c.Position.End));
            }
            // Incrementing RefreshFlag signals that the chromosome data has been replaced.
            ++this.RefreshFlag;
        }
        public override GraphType GraphType {
            get {
                return GraphType.ChrSummary;
            }
        }
        protected override FrameworkElement CreateNewView() {
            return new ChrSummaryGraphView();
        }

        /// <summary>
        /// Writes the same keys the constructor reads, so the next tab starts with these choices.
        /// </summary>
        protected override void OnSave() {
            Settings.Set("ChrSummary_ColorByStrand", this.ColorByStrand);
            Settings.Set("ChrSummary_PosColor", this.PosColor);
            Settings.Set("ChrSummary_NegColor", this.NegColor);
            Settings.Set("ChrSummary_UpColor", this.UpColor);
            Settings.Set("ChrSummary_DownColor", this.DownColor);
            Settings.Set("ChrSummary_FCCutOff", this.FCCutOff);
            Settings.Set("ChrSummary_UseLog2", this.UseLog2);
            base.OnSave();
        }

        /// <summary>
        /// Maps a click onto table selection. With Ctrl or Shift, a selected row is removed and an
        /// unselected row is added to the selection. Without either key, an unselected row becomes
        /// the only selection and a selected row leaves the selection unchanged. In every case, the
        /// table scrolls to the row.
        /// </summary>
        public void OnDataPointClicked(ChrDataVM data) {
            TACResources.Table.RowVM row = data.Row;
            if(row.IsSelected) {
                if(TACResources.ResourceUtils.IsControlPressed || TACResources.ResourceUtils.IsShiftPressed) {
                    List<TACResources.Table.RowVM> selectedItems = this.Table.Collection.SelectedRows.ToList();
                    selectedItems.Remove(row);
                    this.Table.Collection.Select(selectedItems);
                }
            }
            else {
                if(TACResources.ResourceUtils.IsControlPressed || TACResources.ResourceUtils.IsShiftPressed) {
                    List<TACResources.Table.RowVM> selectedItems = this.Table.Collection.SelectedRows.ToList();
                    selectedItems.Add(row);
                    this.Table.Collection.Select(selectedItems);
                }
                else {
                    this.Table.Collection.Select(row);
                }
            }
            this.Table.RowToScrollTo = row;
        }
    }

    //Source: 
    // Data in each chromosome
    // http://genome-euro.ucsc.edu/cgi-bin/hgTables

    // gieStain,chr,start,stop,cytoband_id 
    // gpos100,chr1,0,2300000,1p36.33 
    // gpos50,chr1,2300000,5400000,1p36.32 
    // gpos75,chr1,5400000,7200000,1p36.31 
    // gvar,chr1,7200000,7400000,1p36.23 
    public class Cytoband {
        /// <summary>
        /// The numbers returned by GetChromosomeNumber for X, Y and M. They follow 22 so these
        /// chromosomes sort last.
        /// </summary>
        public const byte X_CHR = 23;
        public const byte Y_CHR = 24;
        public const byte MT_CHR = 25;

        /// <summary>
        /// Stored upper-case with any "chr" prefix removed, for example "1" or "X".
        /// </summary>
        public string Chromosome;
        public long Start;
        public long Stop; //End
        public string ID;//CytoBand
        public GieStain Stain;

        //Parses the csv cytoband file into a list of CytoBand
        public static List<Cytoband> Read(string cytobandFilePath) {
            List<Cytoband> data = new List<Cytoband>();
            using(Microsoft.VisualBasic.FileIO.TextFieldParser parser = new Microsoft.VisualBasic.FileIO.TextFieldParser(cytobandFilePath)) {
                parser.CommentTokens = new string[] { "#" };
                parser.SetDelimiters(",");
                parser.HasFieldsEnclosedInQuotes = true;
                int iChrIndex = -1;
                int iStartIndex = -1;
                int iStopIndex = -1;
                int iIdIndex = -1;
                int iStainIndex = -1;
                string[] headers = parser.ReadFields();
                for(int i = 0; i < headers.Length; i++) {
                    string s = headers[i];
                    if(!string.IsNullOrEmpty(s)) {
                        if("chr".Equals(s, StringComparison.OrdinalIgnoreCase)) {
                            iChrIndex = i;
                        }
                        else if("start".Equals(s, StringComparison.OrdinalIgnoreCase)) {
                            iStartIndex = i;
                        }
                        else if("stop".Equals(s, StringComparison.OrdinalIgnoreCase)) {
                            iStopIndex = i;
                        }
                        else if("cytoband_id".Equals(s, StringComparison.OrdinalIgnoreCase)) {
                            iIdIndex = i;
                        }
                        else if("gieStain".Equals(s, StringComparison.OrdinalIgnoreCase)) {
                            iStainIndex = i;
                        }
                    }
                }
                if(iChrIndex == -1) {
                    throw new Exception(string.Format("The column \"{0}\" is not found.", "chr"));
                }
                if(iStartIndex == -1) {
                    throw new Exception(string.Format("The column \"{0}\" is not found.", "start"));
                }
                if(iStopIndex == -1) {
                    throw new Exception(string.Format("The column \"{0}\" is not found.", "stop"));
                }
                if(iIdIndex == -1) {
                    throw new Exception(string.Format("The column \"{0}\" is not found.", "cytoband_id"));
                }
                if(iStainIndex == -1) {
                    throw new Exception(string.Format("The column \"{0}\" is not found.", "gieStain"));
                }
                while(!parser.EndOfData) {
                    string[] fields = parser.ReadFields();
                    // Rows shorter than the header are skipped, as are empty names, names that are
                    // only "chr", unparseable positions, and bands with stop before start. A band
                    // with stop equal to start is kept.
                    if(fields.Length >= headers.Length) {
                        string chr = fields[iChrIndex];
                        if(!string.IsNullOrEmpty(chr)) {
                            if(chr.StartsWith("chr", StringComparison.OrdinalIgnoreCase)) {
                                chr = chr.Substring(3);
                            }
                            if(!string.IsNullOrEmpty(chr)) {
                                // "chr1" becomes "1" and "chrx" becomes "X", the same form
                                // OnTableCollectionChanged produces for table rows.
                                chr = chr.ToUpper();
                                long? start = TACLibrary.Utils.ParseLong_EN(fields[iStartIndex]);
                                long? stop = TACLibrary.Utils.ParseLong_EN(fields[iStopIndex]);
                                if(start.HasValue && stop.HasValue && stop.Value >= start.Value) {
                                    string id = fields[iIdIndex];
                                    Cytoband band = new Cytoband() {
                                        Chromosome = chr,
                                        ID = id,
                                        Stain = Cytoband.GetStain(fields[iStainIndex]),
                                        Start = start.Value,
                                        Stop = stop.Value,
                                    };
                                    data.Add(band);
                                }
                            }
                        }
                    }
                }
            }
            return data;
        }


        //Converts string chromosome to int e.g. ("X" -> 23, "Y" -> 24, "M" -> 25)
        //Returns 0 only for invalid chromosome.
        public static byte GetChromosomeNumber(string chr) {
            if("X".Equals(chr, StringComparison.OrdinalIgnoreCase)) {
                return X_CHR;
            }
            if("Y".Equals(chr, StringComparison.OrdinalIgnoreCase)) {
                return Y_CHR;
            }
            if("M".Equals(chr, StringComparison.OrdinalIgnoreCase)) {
                return MT_CHR;
            }
            if(byte.TryParse(chr, out byte b)) {
                return b;
            }
            return 0;
        }
        /// <summary>
        /// Parses the stain name case-insensitively against GieStain. Null, empty or unmatched text
        /// falls back to GieStain.unkwown.
        /// </summary>
        public static GieStain GetStain(string s) {
            if(!string.IsNullOrEmpty(s)) {
                // Enum.TryParse also accepts numeric text, so a value such as "3" parses to that
                // underlying number.
                if(Enum.TryParse(s, true, out GieStain r)) {
                    return r;
                }
            }
            return GieStain.unkwown;
        }
    }
}
