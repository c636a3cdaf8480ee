/*
 * Backs the scale settings dialog with an auto-scale flag, grid flags and one GraphRangeVM editor
 * per axis, plus flags for which options the graph offers and the axis captions. Turning AutoScale
 * on copies the automatic ranges into both editors. DefaultCommand restores the values of a
 * DefaultGraphOptions, and Validate reports the X editor's error before the Y editor's.
 */
using System.Windows.Input;
using TACLibrary;
using TACResources;
using TACResources.Graph;
using TACResources.ViewModels;

namespace TACViewerLibrary.Graph
{
    public class ScaleSettingVM : BaseVM
    {
        private bool _autoScale;
        private bool _showGridX;
        private bool _showGridY;

        /// <summary>
        /// The automatic ranges are fixed at construction and reused each time AutoScale is
        /// switched on.
        /// </summary>
        private readonly GraphRange _autoRangeX;
        private readonly GraphRange _autoRangeY;
        private readonly DefaultGraphOptions _defaultOptions;
        public ICommand DefaultCommand { get; private set; }

        public bool AutoScale
        {
            get { return _autoScale; }
            set
            {
                if (_autoScale == value)
                    return;

                _autoScale = value;
                // Switching AutoScale off leaves whatever text the editors hold.
                if (_autoScale)
                {
                    RangeX.SetRange(_autoRangeX);
                    RangeY.SetRange(_autoRangeY);
                }
                OnPropertyChanged("AutoScale");
            }
        }

        public GraphRangeVM RangeX { get; private set; }

        public GraphRangeVM RangeY { get; private set; }

        public bool HasRangeX { get; private set; }
        public bool HasRangeY { get; private set; }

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

        public bool HasShowGridX { get; private set; }
        public bool HasShowGridY { get; private set; }

        public string LabelX { get; private set; }
        public string LabelY { get; private set; }

        /// <summary>
        /// HasRangeX and HasRangeY are passed both as the grid-option flags and as the range flags.
        /// The graph type then adjusts the captions, or hides the Y grid option for
        /// Splicing3DLinePlot.
        /// </summary>
        public ScaleSettingVM(GraphTabVM graph)
            : this(graph.AutoScale, graph.ShowGridX, graph.ShowGridY, graph.HasRangeX, graph.HasRangeY, graph.HasRangeX, graph.HasRangeY,
            graph.AutoRangeX, graph.AutoRangeY, graph.RangeX, graph.RangeY, graph.DefaultOptions, "X", "Y")
        {
            if (graph.GraphType == GraphType.FCVolcanoPlot)
            {
                LabelX = "X (log2)";
            }
            else if (graph.GraphType == GraphType.FCScatterPlot)
            {
                LabelX = "X (log2)";
                LabelY = "Y (log2)";
            }
            else if (graph.GraphType == GraphType.Splicing3DLinePlot)
            {
                HasShowGridY = false;
            }
        }

        public ScaleSettingVM(bool autoScale, bool showGridX, bool showGridY, bool hasShowGridX, bool hasShowGridY, bool hasRangeX, bool hasRangeY,
            GraphRange autoRangeX, GraphRange autoRangeY,
            GraphRange rangeX, GraphRange rangeY, DefaultGraphOptions defaultOptions, string labelX = "X", string labelY = "Y")
        {
            LabelX = labelX;
            LabelY = labelY;

            // Backing fields are set directly, so construction does not copy the automatic ranges
            // into the editors; the editors start from rangeX and rangeY instead.
            _autoScale = autoScale;
            _showGridX = showGridX;
            _showGridY = showGridY;
            HasRangeX = hasRangeX;
            HasRangeY = hasRangeY;
            _autoRangeX = autoRangeX;
            _autoRangeY = autoRangeY;
            _defaultOptions = defaultOptions;

            RangeX = new GraphRangeVM(rangeX);
            RangeY = new GraphRangeVM(rangeY);

            HasShowGridX = hasShowGridX;
            HasShowGridY = hasShowGridY;

            DefaultCommand = new GenericCommand(SetToDefault, null);
        }

        public string Validate()
        {
            if (RangeX.ErrorMessage != null)
                return RangeX.ErrorMessage;
            if (RangeY.ErrorMessage != null)
                return RangeY.ErrorMessage;

            return null;
        }

        /// <summary>
        /// AutoScale is applied first. If it turns on, its setter loads the automatic ranges, but
        /// if it was already on, the setter returns early and the editors keep their text. Only a
        /// default of manual scaling copies the custom ranges.
        /// </summary>
        private void SetToDefault()
        {
            AutoScale = _defaultOptions.AutoScale;
            ShowGridX = _defaultOptions.ShowGridX;
            ShowGridY = _defaultOptions.ShowGridY;

            if(!AutoScale)
            {
                RangeX.SetRange(_defaultOptions.CustomRangeX);
                RangeY.SetRange(_defaultOptions.CustomRangeY);
            }
        }
    }
}
