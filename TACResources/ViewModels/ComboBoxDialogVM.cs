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
	/// Asks to pick one of the items, or, when editable, to type a new one. The initial item and the
	/// chosen text are matched to the items by the given comparison; a match takes the item's spelling.
	/// </summary>
	public class ComboBoxDialogVM : DialogVM
	{
		private readonly string _prompt;
		private readonly StringComparison _comparison;
		private readonly bool _isEditable;
		private readonly List<string> _items;
		private string _text;

		public ComboBoxDialogVM(string title, string prompt, bool editable, List<string> items, string initialItem, StringComparison comparison)
			: base(title, new Size(360, 170), new DialogWindowOptions(DialogButton.OKCancel, showTitleBar: false))
		{
			_prompt = prompt;
			_comparison = comparison;
			_isEditable = editable;
			_items = items;
			_text = FindItem(initialItem) ?? (editable ? initialItem : items.FirstOrDefault());
		}

		public string Text
		{
			get { return _text; }
			set { SetField(ref _text, value); }
		}

		private string FindItem(string text)
		{
			return text == null ? null : _items.FirstOrDefault(i => string.Equals(i, text, _comparison));
		}

		public override void OnWindowClosing(CancelEventArgs e)
		{
			if (DialogResult == true)
				Text = FindItem(Text) ?? Text;
		}

		protected override FrameworkElement CreateNewView()
		{
			StackPanel panel = new StackPanel();
			panel.Children.Add(new TextBlock { Text = _prompt, Margin = new Thickness(0, 0, 0, 5) });
			ComboBox box = new ComboBox { IsEditable = _isEditable, ItemsSource = _items };
			box.SetBinding(ComboBox.TextProperty, new Binding("Text") { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
			box.Loaded += (s, e) => box.Focus();
			panel.Children.Add(box);
			return panel;
		}
	}
}
