using System.Windows.Forms;
using Microsoft.Msagl.GraphViewerGdi;

namespace TACViewerLibrary.TargetMapping
{
	/// <summary>
	/// The Windows Forms control that NetworkView puts in its WindowsFormsHost: it fills itself with
	/// the graph viewer and reports right button presses on it, which open the view's context menu.
	/// </summary>
	public class NetworkGraphForm : UserControl
	{
		public NetworkGraphForm(GViewer viewer)
		{
			viewer.Dock = DockStyle.Fill;
			Controls.Add(viewer);
			viewer.MouseDown += (s, e) =>
			{
				if (e.Button == MouseButtons.Right)
					RightMouseDown?.Invoke(this, e);
			};
		}

		public event MouseEventHandler RightMouseDown;
	}
}
