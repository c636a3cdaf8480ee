/*
 * Holds the current X and Y ranges of a graph as properties that raise a change notice only when
 * the new value differs under GraphRange's == operator; the constructor sets the fields directly,
 * so the first values raise no notice.
 */
using TACLibrary;
using TACResources;
using TACResources.Graph;
using TACResources.ViewModels;

namespace TACViewerLibrary.Graph
{
    public class ScaleVM : BaseVM
    {
        private GraphRange _rangeX;
        private GraphRange _rangeY;

        public GraphRange RangeX
        {
            get { return _rangeX; }
            set
            {
                if (_rangeX == value)
                    return;

                _rangeX = value;
                OnPropertyChanged("RangeX");
            }
        }

        public GraphRange RangeY
        {
            get { return _rangeY; }
            set
            {
                if (_rangeY == value)
                    return;

                _rangeY = value;
                OnPropertyChanged("RangeY");
            }
        }

        public ScaleVM(GraphRange initialRangeX, GraphRange initialRangeY)
        {
            _rangeX = initialRangeX;
            _rangeY = initialRangeY;
        }
    }
}
