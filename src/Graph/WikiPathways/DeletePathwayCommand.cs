using System;
using System.ComponentModel;
using System.Windows.Input;

namespace TACViewerLibrary.Graph.WikiPathways
{
	/// <summary>
	/// Removes a pathway that WikiPathways no longer lists from the local cache; enabled only
	/// while the item is marked deleted.
	/// </summary>
	public sealed class DeletePathwayCommand : ICommand
	{
		private readonly PathwayListItemViewModel _viewModel;

		public DeletePathwayCommand(PathwayListItemViewModel viewModel)
		{
			_viewModel = viewModel;
			_viewModel.PropertyChanged += ViewModelOnPropertyChanged;
		}

		private void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "IsDeleted")
			{
				CanExecuteChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		public bool CanExecute(object parameter)
		{
			return _viewModel.IsDeleted;
		}

		public void Execute(object parameter)
		{
			_viewModel.DeletePathway();
		}

		public event EventHandler CanExecuteChanged;
	}
}
