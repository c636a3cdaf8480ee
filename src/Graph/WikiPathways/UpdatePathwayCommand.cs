/*
 * Pathway-row command that is enabled only while the row is outdated and runs the row's
 * asynchronous update when executed.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;

namespace TACViewerLibrary.Graph.WikiPathways
{
    public sealed class UpdatePathwayCommand : ICommand
    {
        private readonly PathwayListItemViewModel _viewModel;

        public UpdatePathwayCommand(PathwayListItemViewModel viewModel)
        {
            _viewModel = viewModel;
            _viewModel.PropertyChanged += ViewModelOnPropertyChanged;
        }

        /// <summary>
        /// Only IsOutdated changes re-query CanExecute. UpdatePathwayAsync clears that flag first,
        /// which disables the command during the run.
        /// </summary>
        private void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsOutdated")
            {
                OnCanExecuteChanged();
            }
        }

        public bool CanExecute(object parameter)
        {
            return _viewModel.IsOutdated;
        }

        /// <summary>
        /// Being async void, it cannot be awaited by its caller.
        /// </summary>
        public async void Execute(object parameter)
        {
            await _viewModel.UpdatePathwayAsync();
        }

        public event EventHandler CanExecuteChanged;

        private void OnCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
