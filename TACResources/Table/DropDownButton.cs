using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace TACResources.Table
{
	/// <summary>
	/// A button that opens its context menu below itself when clicked.
	/// </summary>
	public class DropDownButton : Button
	{
		protected override void OnClick()
		{
			base.OnClick();
			if (ContextMenu != null)
			{
				ContextMenu.PlacementTarget = this;
				ContextMenu.Placement = PlacementMode.Bottom;
				ContextMenu.IsOpen = true;
			}
		}
	}
}
