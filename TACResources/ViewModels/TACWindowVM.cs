using System;
using System.ComponentModel;
using System.Windows;

namespace TACResources.ViewModels
{
	/// <summary>
	/// View model of a window: shows CreateNewView() in a window of the given title and size, and
	/// disposes itself when the window closes if DisposeOnClosed is set. Disposing closes the window.
	/// </summary>
	public abstract class TACWindowVM : DisposableVM
	{
		private readonly string _title;
		private readonly Size _size;
		private Window _window;

		/// <summary>
		/// When set, closing the window disposes the view model.
		/// </summary>
		public bool DisposeOnClosed { get; set; }

		protected TACWindowVM(string title, Size size)
		{
			_title = title;
			_size = size;
		}

		protected abstract FrameworkElement CreateNewView();

		/// <summary>
		/// Called while the window closes; set e.Cancel to keep it open.
		/// </summary>
		public virtual void OnWindowClosing(CancelEventArgs e)
		{
		}

		/// <summary>
		/// Opens the window (not modal).
		/// </summary>
		public void Show()
		{
			OpenWindow().Show();
		}

		private protected Window OpenWindow()
		{
			FrameworkElement view = CreateNewView();
			view.DataContext = this;
			_window = CreateWindow(_title, _size, view);
			_window.Closing += Window_Closing;
			_window.Closed += Window_Closed;
			return _window;
		}

		private protected virtual Window CreateWindow(string title, Size size, FrameworkElement view)
		{
			return new Window { Title = title, Width = size.Width, Height = size.Height, Content = view, WindowStartupLocation = WindowStartupLocation.CenterScreen };
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			OnWindowClosing(e);
		}

		private void Window_Closed(object sender, EventArgs e)
		{
			Window window = (Window)sender;
			window.Closing -= Window_Closing;
			window.Closed -= Window_Closed;
			_window = null;
			if (DisposeOnClosed)
				Dispose();
		}

		protected override void OnDispose()
		{
			if (_window != null)
			{
				Window window = _window;
				_window = null;
				window.Closing -= Window_Closing;
				window.Closed -= Window_Closed;
				window.Close();
			}
			base.OnDispose();
		}
	}
}
