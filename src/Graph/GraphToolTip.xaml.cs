/*
 * Tooltip that shows a list of strings in the items control defined in its XAML. It drops the
 * tooltip's own background, border and shadow, so the inner border supplies the look.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TACViewerLibrary.Graph
{
	public partial class GraphToolTip : ToolTip
	{
		private List<string> _data;

		public GraphToolTip()
		{
			this.InitializeComponent();

			this.Background = Brushes.Transparent;
			this.BorderThickness = new Thickness(0);
			this.Foreground = Brushes.Black;
			this.HasDropShadow = false;
		}

		public void SetBackground(Brush brush)
		{
			if(this._border != null)
			{
				this._border.Background = brush;
			}
		}

		public bool HasData
		{
			get { return this._data != null; }
		}

		public void SetData(List<string> data)
		{
			// Nothing happens before the XAML parts exist, or when the same list instance is
			// passed again, so edits inside an already-set list are not shown again. A null list
			// hides the border but keeps its layout space.
			if (this._border == null || this._itemsControl == null || this._data == data)
				return;
			this._data = data;
			this._itemsControl.ItemsSource = this._data;
			if (this._data == null)
			{
				this._border.Visibility = Visibility.Hidden;
			}
			else
			{
				this._border.Visibility = Visibility.Visible;
			}
		}
	}
}
