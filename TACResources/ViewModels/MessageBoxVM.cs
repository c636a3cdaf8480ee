/*
 * Builds a message dialog's content: a 32-pixel system icon docked left (error or question, by the
 * flag) beside the wrapped message, with any details in a read-only text box below. The
 * constructor writes the yes and no labels into the options object that the base constructor made,
 * so the dialog's buttons use them.
 */
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using Size = System.Windows.Size;

namespace TACResources.ViewModels
{
	/// <summary>
	/// Message dialog whose buttons can be relabelled through DialogOptions (e.g. Yes/No as two choices).
	/// Shows an error icon when isError, and the details, if any, below the message.
	/// </summary>
	public class MessageBoxVM : DialogVM
	{
		private readonly string _message;
		private readonly bool _isError;
		private readonly string _details;

		public MessageBoxVM(string title, string message, bool isError, string details, DialogButton buttons, string yesButtonText, string noButtonText)
			: base(title, new Size(400, 180), new DialogWindowOptions(buttons, showTitleBar: false))
		{
			_message = message;
			_isError = isError;
			_details = details;
			DialogOptions.YesButtonText = yesButtonText;
			DialogOptions.NoButtonText = noButtonText;
		}

		protected override FrameworkElement CreateNewView()
		{
			DockPanel panel = new DockPanel();
			Icon icon = _isError ? SystemIcons.Error : SystemIcons.Question;
			// Converts the GDI icon handle to a WPF bitmap; Int32Rect.Empty takes the whole icon.
			System.Windows.Controls.Image image = new System.Windows.Controls.Image
			{
				Source = Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions()),
				Width = 32,
				Height = 32,
				Margin = new Thickness(0, 0, 10, 0),
				VerticalAlignment = VerticalAlignment.Top
			};
			DockPanel.SetDock(image, Dock.Left);
			panel.Children.Add(image);
			StackPanel texts = new StackPanel();
			texts.Children.Add(new TextBlock { Text = _message, TextWrapping = TextWrapping.Wrap });
			// With null or empty details, no text box is added and the message stands alone.
			if (!string.IsNullOrEmpty(_details))
				texts.Children.Add(new TextBox { Text = _details, IsReadOnly = true, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 8, 0, 0) });
			panel.Children.Add(texts);
			return panel;
		}
	}
}
