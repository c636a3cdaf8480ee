/*
 * Abstract base for graph tabs over a table: it holds the axis columns, auto and custom ranges,
 * appearance flags and optional shape and colour pickers. Table, selection and picker events
 * become increments of RefreshFlag, the property views watch in order to redraw. Settings are
 * layered: a DefaultGraphOptions (a new one when null) is read first, then ViewerSetting values
 * under "GraphTab..." keys override it, and OnSave writes those keys back. Subclasses declare
 * which columns and ranges they use through the abstract flags and supply auto ranges through
 * GetAutoScaleRange, which Initialize and UpdateAutoScale pass to SetRange. OnDispose detaches the
 * table and picker events.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using TACLibrary;
using TACLibrary.Config;
using TACResources;
using TACResources.Graph;
using TACResources.Table;
using TACResources.ViewModels;

namespace TACViewerLibrary.Graph
{
    public abstract class GraphTabVM : ResultTabVM
    {
        /// <summary>
        /// Custom ranges come from the defaults, saved settings or the scale dialog; RangeX and
        /// RangeY use them only when auto scale is off.
        /// </summary>
        private GraphRange _customRangeX = GraphRange.Default;
        private GraphRange _customRangeY = GraphRange.Default;
        /// <summary>
        /// Auto ranges are protected so subclasses can read them; they are replaced through
        /// SetRange with values from GetAutoScaleRange.
        /// </summary>
        protected GraphRange _autoRangeX = GraphRange.Default;
        protected GraphRange _autoRangeY = GraphRange.Default;

        private ColumnVM _columnX;
        private ColumnVM _columnY;
        private int _labelSize = 10;
        protected int _numOfTicksX = 5;
        protected int _numOfTicksY = 5;
        private bool _showGridX;
        private bool _showGridY;
        private bool _autoScale = true;
        private bool _isGraphValid;
        private bool _showShapeBy;
        private bool _showColorBy;
        private string _graphTitle;
        protected bool _showFilteredOnly;
        protected bool _showToolTip = true;
        private bool _showLegend = true;
        /// <summary>
        /// Only changes to this counter matter; its value is never read for meaning.
        /// </summary>
        private int _refreshFlag;

        /// <summary>
        /// The steps run in order: defaults, then Settings, then pickers (which read Settings),
        /// then the table hooks, then the stored settings that override the defaults.
        /// </summary>
        public GraphTabVM(string tabName, TableVM table, ColumnVM colX, ColumnVM colY,
            ShapePickerVM shapePicker, ColorPickerVM colorPicker,
            ViewerSetting settings, DefaultGraphOptions defaultOptions)
            : base(tabName)
        {
            if (defaultOptions == null)
            {
                defaultOptions = new DefaultGraphOptions();
            }
            this.DefaultOptions = defaultOptions;

            // Read default settings
            this.DefaultGraphShape = this.DefaultOptions.GraphShape;
            _customRangeX = defaultOptions.CustomRangeX;
            _customRangeY = defaultOptions.CustomRangeY;
            // LabelSize is set through its property, so it raises a change; it is never read from
            // or written to Settings.
            this.LabelSize = defaultOptions.LabelSize;
            _numOfTicksX = defaultOptions.NumOfTicksX;
            _numOfTicksY = defaultOptions.NumOfTicksY;
            _showGridX = defaultOptions.ShowGridX;
            _showGridY = defaultOptions.ShowGridY;
            _autoScale = defaultOptions.AutoScale;
            _showFilteredOnly = defaultOptions.ShowFilteredOnly;
            _showLegend = defaultOptions.ShowLegend;


            // Processing Settings
            Settings = settings;

            // Generic Commands
            SetScaleCommand = new GenericCommand(SetScaleSettings);
            ClearSelectionCommand = new GenericCommand(OnClearSelection);

            // Shape, Color Options
            if (shapePicker != null)
            {
                _showShapeBy = true;
                ShapePicker = shapePicker;
                ShapePicker.Initialize(Settings.Get<string>("GraphTabShapeSettings"));
                ShapePicker.ShapeColumnChanged += ShapePicker_ShapeColumnChanged;
            }

            if (colorPicker != null)
            {
                _showColorBy = true;
                ColorPicker = colorPicker;
                ColorPicker.Initialize(Settings.Get<string>("GraphTabColorSettings"));
                ColorPicker.ColorPropertyChanged += ColorPicker_ColorPropertyChanged;
            }

            // Construct data source
            Table = table;
            // Table must be non-null here. Both handlers are removed in OnDispose, since the
            // collection's event lists would otherwise keep this tab reachable.
            Table.Collection.CollectionChanged += Table_CollectionChanged;
            Table.Collection.SelectionChanged += Table_SelectionChanged;
            ColumnX = colX;
            ColumnY = colY;

            // Readings Settings.
            _autoScale = Settings.Get("GraphTabScaleAutoScale", _autoScale);
            // The range from DefaultGraphOptions is passed to GraphRange.Parse along with the
            // stored string.
            _customRangeX = GraphRange.Parse(Settings.Get<string>("GraphTabScaleCustomRangeX"),
                _customRangeX);
            _customRangeY = GraphRange.Parse(Settings.Get<string>("GraphTabScaleCustomRangeY"),
                _customRangeY);
            _showFilteredOnly = Settings.Get("GraphTabShowFilteredOnly", _showFilteredOnly);
            _showGridX = Settings.Get("GraphTabShowGridX", _showGridX);
            _showGridY = Settings.Get("GraphTabShowGridY", _showGridY);
            _numOfTicksX = Settings.Get("GraphTabNumOfTicksX", _numOfTicksX);
            _numOfTicksY = Settings.Get("GraphTabNumOfTicksY", _numOfTicksY);
            _showToolTip = Settings.Get("GraphTabShowToolTip", _showToolTip);
            _showLegend = Settings.Get("GraphTabShowLegend", _showLegend);
        }

        
        public TableVM Table { get; private set; }
        #region Columns

        public ColumnVM ColumnX
        {
            get { return _columnX; }
            protected set
            {
                _columnX = value;
                OnPropertyChanged("ColumnX");
            }
        }
        public ColumnVM ColumnY
        {
            get { return _columnY; }
            protected set
            {
                _columnY = value;
                OnPropertyChanged("ColumnY");
            }
        }
        #endregion

        #region Picker
        /// <summary>
        /// Current template column that contains different information
        /// Like different shape or color of each point on each columns
        /// when graph created.
        /// </summary>
        public ShapePickerVM ShapePicker { get; private set; }
        /// <summary>
        /// Color Template Column for coloring dots
        /// </summary>
        public ColorPickerVM ColorPicker { get; private set; }

        protected ViewerSetting Settings { get; private set; }
        #endregion

        #region Scaling
        public GraphRange AutoRangeX { get { return _autoRangeX; } }
        public GraphRange AutoRangeY { get { return _autoRangeY; } }
        public GraphRange CustomRangeX { get { return _customRangeX; } }
        public GraphRange CustomRangeY { get { return _customRangeY; } }
        /// <summary>
        /// The active range follows AutoScale: with AutoScale true, RangeX is _autoRangeX; with it
        /// false, RangeX is _customRangeX.
        /// </summary>
        public GraphRange RangeX { get { return _autoScale ? _autoRangeX : _customRangeX; } }
        public GraphRange RangeY { get { return _autoScale ? _autoRangeY : _customRangeY; } }
        #endregion

        #region Appearance Settings
        public GraphShape DefaultGraphShape { get; protected set; }

        public int LabelSize
        {
            get { return _labelSize; }
            set
            {
                // An unchanged value raises no notification.
                if (_labelSize == value) return;
                _labelSize = value;
                OnPropertyChanged("LabelSize");
            }
        }
        public int NumOfTicksX
        {
            get { return _numOfTicksX; }
            set { SetField(ref _numOfTicksX, value, "NumOfTicksX"); }
        }

        public int NumOfTicksY
        {
            get { return _numOfTicksY; }
            set { SetField(ref _numOfTicksY, value, "NumOfTicksY"); }
        }

        public bool ShowGridX
        {
            get { return _showGridX; }
            set { SetField(ref _showGridX, value, "ShowGridX"); }
        }
        public bool ShowGridY
        {
            get { return _showGridY; }
            set { SetField(ref _showGridY, value, "ShowGridY"); }
        }

        public bool AutoScale
        {
            get { return _autoScale; }
            set
            {
                if (_autoScale == value)
                    return;
                _autoScale = value;
                // RangeX and RangeY are derived from AutoScale, so they are announced together
                // with it.
                OnPropertyChanged("AutoScale", "RangeX", "RangeY");
            }
        }
        public bool IsGraphValid
        {
            get { return _isGraphValid; }
            // Every assignment notifies, even when the value is unchanged.
            protected set
            {
                _isGraphValid = value;
                OnPropertyChanged("IsGraphValid");
            }
        }
        #endregion

        #region Commands
        public ICommand SetScaleCommand { get; private set; }
        public ICommand ClearSelectionCommand { get; private set; }
        #endregion

        #region ViewInfo
        public bool ShowShapeBy
        {
            get { return _showShapeBy; }
            protected set { SetField(ref _showShapeBy, value, "ShowShapeBy"); }
        }
        public bool ShowColorBy
        {
            get { return _showColorBy; }
            protected set { SetField(ref _showColorBy, value, "ShowColorBy"); }
        }
        public string GraphTitle
        {
            get { return _graphTitle; }
            protected set { SetField(ref _graphTitle, value, "GraphTitle"); }
        }

        public bool ShowFilteredOnly
        {
            get { return _showFilteredOnly; }
            set
            {
                if (_showFilteredOnly == value) return;
                _showFilteredOnly = value;
                OnPropertyChanged("ShowFilteredOnly");
                // Switching filtered-only mode asks the subclass for new auto ranges, then forces
                // a redraw.
                UpdateAutoScale();
                RefreshFlag++;
            }
        }
        public bool ShowToolTip
        {
            get { return _showToolTip; }
            set { SetField(ref _showToolTip, value, "ShowToolTip"); }
        }
        public bool ShowLegend
        {
            get { return _showLegend; }
            set { SetField(ref _showLegend, value, "ShowLegend"); }
        }
        #endregion


        #region abstarcts
        public abstract GraphType GraphType { get; }

        public abstract bool HasRangeX { get; }
        public abstract bool HasRangeY { get; }
        public abstract bool HasColX { get; }
        public abstract bool HasColY { get; }
        public abstract bool IsColXNumeric { get; }
        public abstract bool IsColYNumeric { get; }
        #endregion

        #region helper functions
        protected virtual void OnClearSelection()
        {
            if (Table != null)
            {
                Table.Collection.ClearSelection();
            }
        }

        /// <summary>
        /// Returns false only when an axis in use has no column, or has a non-numeric column where
        /// a numeric one is required. For example, HasColX true, IsColXNumeric true and a text
        /// ColumnX gives false. A tab with neither axis always gets true.
        /// </summary>
        protected virtual bool IsGraphColumnsValid()
        {
            if (HasColX)
            {
                if (ColumnX == null) return false;
                if (IsColXNumeric && !ColumnX.IsNumericColumn) return false;
            }

            if (HasColY)
            {
                if (ColumnY == null) return false;
                if (IsColYNumeric && !ColumnY.IsNumericColumn) return false;
            }
            return true;
        }
        public DefaultGraphOptions DefaultOptions { get; private set; }

        /// <summary>
        /// Auto ranges are computed only for a valid graph, but RefreshFlag is incremented either
        /// way, so views also redraw in the invalid state.
        /// </summary>
        public virtual void Initialize()
        {
            IsGraphValid = IsGraphColumnsValid();
            if (IsGraphValid)
            {
                GraphRange autoRangeX, autoRangeY;
                GetAutoScaleRange(out autoRangeX, out autoRangeY);
                SetRange(autoRangeX, autoRangeY, true);
            }
            RefreshFlag++;
        }

        /// <summary>
        /// Changes apply only when the dialog returns true; false or null leaves everything as it
        /// was.
        /// </summary>
        private void SetScaleSettings()
        {
            var dialog = new ScaleSettingDialog(this);
            var result = DialogService.Instance.ShowDialog("Scale Settings",
                dialog, DialogButton.OK, new Size(300, 250));

            if (result == true)
            {
                // AutoScale is set first, and custom ranges are taken from the dialog only when it
                // is off, so turning auto scale on keeps the previous custom ranges.
                AutoScale = dialog.ScaleSettings.AutoScale;
                if (!AutoScale)
                {
                    GraphRange customRangeX = dialog.ScaleSettings.RangeX.GetRange();
                    GraphRange customRangeY = dialog.ScaleSettings.RangeY.GetRange();
                    SetRange(customRangeX, customRangeY, false);
                }

                ShowGridX = dialog.ScaleSettings.ShowGridX;
                ShowGridY = dialog.ScaleSettings.ShowGridY;
            }
        }

        /// <summary>
        /// Sets the range of graph
        /// </summary>
        /// <param name="rangeX">X range to set</param>
        /// <param name="rangeY">Y range to set</param>
        /// <param name="autoScaleRange">
        /// a value indicating whether selected range is auto scale range or custom
        /// scale range. true indicates that range information is from auto scale.
        /// </param>
        protected virtual void SetRange(GraphRange rangeX, GraphRange rangeY, bool autoScaleRange)
        {
            if (autoScaleRange)
            {
                if ((_autoRangeX == rangeX) && (_autoRangeY == rangeY))
                    return;

                _autoRangeX = rangeX;
                _autoRangeY = rangeY;
            }
            else
            {
                if ((_customRangeX == rangeX) && (_customRangeY == rangeY))
                    return;

                _customRangeX = rangeX;
                _customRangeY = rangeY;
            }

            if (autoScaleRange == _autoScale)
            {
                OnPropertyChanged("RangeX", "RangeY");
            }
        }

        private void Table_SelectionChanged(object sender, EventArgs e)
        {
            OnTableSelectionChanged();
        }
        protected virtual void OnTableSelectionChanged()
        {
            RefreshFlag++;
        }
        /// <summary>
        /// The default gives GraphRange.Default for both axes; subclasses override it to fit their
        /// data.
        /// </summary>
        protected virtual void GetAutoScaleRange(out GraphRange rangeX, out GraphRange rangeY)
        {
            rangeX = GraphRange.Default;
            rangeY = GraphRange.Default;
        }
        private void Table_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // sortOnly comes from RowCollection.IsSortingOnly(sender); this base handler ignores
            // it, while overrides may use it.
            OnTableCollectionChanged(RowCollection.IsSortingOnly(sender));
        }
        protected virtual void OnTableCollectionChanged(bool sortOnly)
        {
            UpdateAutoScale();
            RefreshFlag++;
        }

        protected void UpdateAutoScale()
        {
            GraphRange autoRangeX, autoRangeY;
            GetAutoScaleRange(out autoRangeX, out autoRangeY);
            SetRange(autoRangeX, autoRangeY, true);
        }

        private void ColorPicker_ColorPropertyChanged(object sender, EventArgs e)
        {
            OnColorChanged();
        }
        private void ShapePicker_ShapeColumnChanged(object sender, EventArgs e)
        {
            OnShapeChanged();
        }

        protected virtual void OnColorChanged()
        {
            RefreshFlag++;
        }
        protected virtual void OnShapeChanged()
        {
            RefreshFlag++;
        }

        /// <summary>
        /// Every assignment notifies, so incrementing always raises a change, which views use to
        /// trigger a redraw.
        /// </summary>
        public int RefreshFlag
        {
            get { return _refreshFlag; }
            protected set
            {
                _refreshFlag = value;
                OnPropertyChanged("RefreshFlag");
            }
        }
        #endregion

        #region IDispose
        /// <summary>
        /// Writes back the keys the constructor reads, plus the picker settings, which are null
        /// when there is no picker. Custom ranges are saved with ToString and read again through
        /// GraphRange.Parse.
        /// </summary>
        protected override void OnSave()
        {
            Settings.Set("GraphTabNumOfTicksX", NumOfTicksX);
            Settings.Set("GraphTabNumOfTicksY", NumOfTicksY);
            Settings.Set("GraphTabShowGridX", ShowGridX);
            Settings.Set("GraphTabShowGridY", ShowGridY);
            Settings.Set("GraphTabScaleAutoScale", AutoScale);
            Settings.Set("GraphTabScaleCustomRangeX", CustomRangeX.ToString());
            Settings.Set("GraphTabScaleCustomRangeY", CustomRangeY.ToString());
            Settings.Set("GraphTabShowFilteredOnly", ShowFilteredOnly);
            Settings.Set("GraphTabShapeSettings",
                ShapePicker == null ? null : ShapePicker.GetSetting());
            Settings.Set("GraphTabColorSettings",
                ColorPicker == null ? null : ColorPicker.GetSettings());
            Settings.Set("GraphTabShowToolTip", ShowToolTip);
            Settings.Set("GraphTabShowLegend", ShowLegend);
            base.OnSave();
        }
        /// <summary>
        /// Each handler is removed before its source is released, and the references are set to
        /// null so a second call skips them.
        /// </summary>
        protected override void OnDispose()
        {
            if (ShapePicker != null)
            {
                ShapePicker.ShapeColumnChanged -= ShapePicker_ShapeColumnChanged;
                ShapePicker.Dispose();
                ShapePicker = null;
            }
            if (ColorPicker != null)
            {
                ColorPicker.ColorPropertyChanged -= ColorPicker_ColorPropertyChanged;
                ColorPicker.Dispose();
                ColorPicker = null;
            }
            if (Table != null)
            {
                Table.Collection.CollectionChanged -= Table_CollectionChanged;
                Table.Collection.SelectionChanged -= Table_SelectionChanged;
                Table = null;
            }

            base.OnDispose();
        }
        #endregion
    }
}
