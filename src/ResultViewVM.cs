/*
 * Base view model for one result view. It tracks whether the view is active, builds its visual
 * only on first request, and exposes left and right regions for subclasses to fill. Activation can
 * come from SetActiveCommand or the IsActive setter, and either way it raises a property change
 * and the IsActiveChanged event. Saving goes through an overridable OnSave hook.
 */
using System.Windows;
using System.Windows.Input;

using TACResources;
using TACResources.Table;
using TACResources.ViewModels;

namespace TACViewerLibrary
{
    public abstract class ResultViewVM
        : DisposableVM
    {
        private bool _isActive;
        private FrameworkElement _view;
        private FrameworkElement _leftRegion;
        private FrameworkElement _rightRegion;

        public string Title { get; protected set; }

        public event System.Action<ResultViewVM> IsActiveChanged;

        public bool IsActive
        {
            get
            {
                return _isActive;
            }
            set
            {
                // Setting the same value returns early, so the notifications and IsActiveChanged
                // fire only on a real change.
                if (_isActive == value)
                {
                    return;
                }
                _isActive = value;
                OnPropertyChanged("IsActive");
                if (IsActiveChanged != null)
                {
                    IsActiveChanged.Invoke(this);
                }
            }
        }

        public ResultViewVM(string title)
        {
            Title = title;
            // The command only ever sets IsActive to true; deactivation has to come from the
            // setter.
            SetActiveCommand = new GenericCommand(
                () =>
                {
                    IsActive = true;
                }
            );
        }

        public ICommand SetActiveCommand { get; private set; }

        public abstract void Initialize();

        public FrameworkElement View
        {
            get
            {
                // Lazy-loading: Only create the view when the first time the view is requested
                // This will help reduce memory usage
                if (_view == null)
                {
                    _view = CreateNewView();
                    // DataContext is set once, at creation, so bindings in the view resolve
                    // against this view model.
                    _view.DataContext = this;
                }
                return _view;
            }
        }

        protected abstract FrameworkElement CreateNewView();

        public FrameworkElement LeftRegion
        {
            get { return _leftRegion; }
            // Raises a change notification on every assignment, even when the value is the same.
            protected set
            {
                _leftRegion = value;
                OnPropertyChanged("LeftRegion");
            }
        }

        public FrameworkElement RightRegion
        {
            get { return _rightRegion; }
            protected set
            {
                _rightRegion = value;
                OnPropertyChanged("RightRegion");
            }
        }

        public void Save()
        {
            OnSave();
        }

        protected virtual void OnSave()
        {
            // Do nothing by default
        }
    }
}
