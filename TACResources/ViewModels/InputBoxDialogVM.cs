using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace TACResources.ViewModels
{
	/// <summary>
	/// Asks for a text (e.g. a name). OK is refused while the text equals one of the existing names
	/// (by the given comparison), unless it is the text the dialog opened with.
	/// </summary>
	public class InputBoxDialogVM : DialogVM
	{
		private readonly string _prompt;
		private readonly List<string> _existingNames;
		private readonly StringComparison _comparison;
		private string _initialText;
		private string _text;

		public InputBoxDialogVM(string title, string prompt, IEnumerable<string> existingNames, StringComparison comparison)
			: base(title, new Size(360, 170), new DialogWindowOptions(DialogButton.OKCancel, showTitleBar: false))
		{
			_prompt = prompt;
			_existingNames = existingNames?.ToList() ?? new List<string>();
			_comparison = comparison;
		}

		public string Text
		{
			get { return _text; }
			set { SetField(ref _text, value); }
		}

		public override void OnWindowClosing(CancelEventArgs e)
		{
			if (DialogResult != true || string.Equals(Text, _initialText, _comparison))
				return;
			if (_existingNames.Any(n => string.Equals(n, Text, _comparison)))
			{
				DialogService.Instance.ShowMessage(string.Format("The name \"{0}\" already exists. Please choose a different name.", Text));
				e.Cancel = true;
			}
		}

		protected override FrameworkElement CreateNewView()
		{
			// The view is built each time the dialog opens: the text it opens with may be kept.
			_initialText = Text;
			StackPanel panel = new StackPanel();
			panel.Children.Add(new TextBlock { Text = _prompt, Margin = new Thickness(0, 0, 0, 5) });
			TextBox box = new TextBox();
			box.SetBinding(TextBox.TextProperty, new Binding("Text") { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
			box.Loaded += (s, e) => { box.Focus(); box.SelectAll(); };
			panel.Children.Add(box);
			return panel;
		}
	}
}
