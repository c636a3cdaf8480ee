// Replacement for the outside library Microsoft.Msagl.Drawing: the viewer interface and its mouse
// event arguments, written from the callers (src/TargetMapping/NetworkView.xaml.cs).
using System;

namespace Microsoft.Msagl.Drawing
{
	/// <summary>
	/// A control that shows a graph.
	/// </summary>
	public interface IViewer
	{
		event EventHandler<MsaglMouseEventArgs> MouseMove;
	}

	/// <summary>
	/// The state of the mouse as a viewer reports it.
	/// </summary>
	public class MsaglMouseEventArgs : EventArgs
	{
		public MsaglMouseEventArgs(bool leftButtonIsPressed)
		{
			LeftButtonIsPressed = leftButtonIsPressed;
		}

		public bool LeftButtonIsPressed { get; }
	}
}
