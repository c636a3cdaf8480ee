using System.Windows;

namespace TACResources.ViewModels
{
	/// <summary>
	/// View model of a modal dialog: ShowDialog shows CreateNewView() above the buttons of the
	/// options and returns the result of the button pressed (null when closed otherwise).
	/// </summary>
	public abstract class DialogVM : TACWindowVM
	{
		public DialogWindowOptions DialogOptions { get; private set; }

		/// <summary>
		/// The result of the pressed button; already set while OnWindowClosing runs.
		/// </summary>
		public bool? DialogResult { get; private set; }

		protected DialogVM(string title, Size size, DialogWindowOptions options)
			: base(title, size)
		{
			DialogOptions = options;
		}

		public bool? ShowDialog()
		{
			DialogResult = null;
			// A view may accept the dialog itself by setting its window's DialogResult.
			if (OpenWindow().ShowDialog() == true)
				DialogResult = true;
			return DialogResult;
		}

		private protected override Window CreateWindow(string title, Size size, FrameworkElement view)
		{
			return new DialogWindow(title, view, DialogOptions, size, result => DialogResult = result);
		}
	}
}
