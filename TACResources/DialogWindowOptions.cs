namespace TACResources
{
	/// <summary>
	/// How a dialog window looks: its buttons, whether it can be resized, whether its title is shown as
	/// a header above the content, which caption buttons are hidden and where it opens.
	/// </summary>
	public class DialogWindowOptions
	{
		public DialogButton Buttons { get; private set; }
		public bool Resizable { get; private set; }
		public bool ShowTitleBar { get; private set; }
		public bool HideMinimize { get; private set; }
		public bool HideMaximize { get; private set; }
		public bool HideClose { get; private set; }
		public bool CenterOnOwner { get; private set; }

		/// <summary>Label of the OK button (default "OK").</summary>
		public string OkButtonText { get; set; }
		/// <summary>Label of the Yes button (default "Yes").</summary>
		public string YesButtonText { get; set; }
		/// <summary>Label of the No button (default "No").</summary>
		public string NoButtonText { get; set; }

		public DialogWindowOptions(DialogButton buttons, string okButtonText = null, bool resizable = false, bool showTitleBar = true,
			bool hideMinimize = true, bool hideMaximize = true, bool hideClose = false, bool centerOnOwner = true)
		{
			Buttons = buttons;
			OkButtonText = okButtonText;
			Resizable = resizable;
			ShowTitleBar = showTitleBar;
			HideMinimize = hideMinimize;
			HideMaximize = hideMaximize;
			HideClose = hideClose;
			CenterOnOwner = centerOnOwner;
		}
	}
}
