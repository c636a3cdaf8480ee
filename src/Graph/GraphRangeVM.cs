/*
 * Edits one axis range as two text fields. Each change to Min or Max raises its notification and
 * then checks both fields again, setting ErrorMessage and the MinError and MaxError flags a view
 * can bind to. GetRange turns the text back into a GraphRange only while no error stands, and
 * otherwise returns GraphRange.Default.
 */
using TACLibrary;
using TACResources;
using TACResources.ViewModels;
using TACResources.Graph;

namespace TACViewerLibrary.Graph
{
    public class GraphRangeVM : BaseVM
    {
        private string _min;
        private string _max;

        private string _error;
        private bool _minError;
        private bool _maxError;

        #region Properties

        public string Min
        {
            get { return _min; }
            set
            {
                if (_min == value)
                    return;

                _min = value;

                OnPropertyChanged("Min");

                // Validation runs after the change notice, so the error properties describe the
                // text just stored.
                ValidateAndUpdate();
            }
        }

        public string Max
        {
            get { return _max; }
            set
            {
                if (_max == value)
                    return;

                _max = value;

                OnPropertyChanged("Max");

                ValidateAndUpdate();
            }
        }

        public string ErrorMessage
        {
            get { return _error; }
            private set
            {
                if (_error == value)
                    return;

                _error = value;

                OnPropertyChanged("ErrorMessage");
            }
        }

        public bool MinError
        {
            get { return _minError; }
            private set
            {
                if (_minError == value)
                    return;

                _minError = value;
                OnPropertyChanged("MinError");
            }
        }

        public bool MaxError
        {
            get { return _maxError; }
            private set
            {
                if (_maxError == value)
                    return;

                _maxError = value;
                OnPropertyChanged("MaxError");
            }
        }

        #endregion

        /// <summary>
        /// Min is assigned before Max, so an error can appear for a moment and then clear: moving
        /// from 0–1 to 5–10 first flags "Min cannot be greater than Max" while Max is still 1, and
        /// in the constructor Max is still null when Min is set.
        /// </summary>
        public void SetRange(GraphRange range)
        {
            Min = range.Min.ToString();
            Max = range.Max.ToString();
        }

        public GraphRange GetRange()
        {
            if (ErrorMessage != null)
                return GraphRange.Default;

            // Parsing succeeds here, because a null ErrorMessage means both texts passed
            // double.TryParse in the last validation.
            var min = Utils.RoundDouble(double.Parse(Min));
            var max = Utils.RoundDouble(double.Parse(Max));
            return new GraphRange(min, max);
        }

        private void ValidateAndUpdate()
        {
            // Each check starts clear. When both fields fail to parse, both flags stay set but the
            // Max message replaces the Min one, and the order check runs only when both texts
            // parsed.
            ErrorMessage = null;
            MinError = false;
            MaxError = false;

            double min, max;
            if (!double.TryParse(Min, out min))
            {
                ErrorMessage = "Please enter a valid number for Min.";
                MinError = true;
            }
            if (!double.TryParse(Max, out max))
            {
                ErrorMessage = "Please enter a valid number for Max.";
                MaxError = true;
            }

            if(ErrorMessage == null)
            {
                if(min > max)
                {
                    ErrorMessage = "Min cannot be greater than Max.";
                    MinError = true;
                    MaxError = true;
                    return;
                }
                else if(min == max)
                {
                    ErrorMessage = "Min cannot be equal to Max.";
                    MinError = true;
                    MaxError = true;
                    return;
                }
            }
        }

        public GraphRangeVM(GraphRange range)
        {
            SetRange(range);
        }
    }
}
