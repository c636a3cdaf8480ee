using System;

namespace TACResources
{
	/// <summary>
	/// Event data carrying one object, e.g. the view model a view should show.
	/// </summary>
	public class DatabindableEventArgs : EventArgs
	{
		public static new readonly DatabindableEventArgs Empty = new DatabindableEventArgs(null);

		public object Content { get; private set; }

		public DatabindableEventArgs(object content)
		{
			Content = content;
		}
	}
}
