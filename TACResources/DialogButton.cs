namespace TACResources
{
	/// <summary>
	/// Buttons a dialog shows. OK (default), OKCancel and YesNo give true for OK/Yes and false for
	/// Cancel/No; YesNoCancel gives null for Cancel.
	/// </summary>
	public enum DialogButton
	{
		OK,
		Ok = OK,
		Cancel,
		OKCancel,
		YesNo,
		YesNoCancel,
		/// <summary>A Print button that prints the content (e.g. a document viewer) and a Close button.</summary>
		CloseAutoPrint
	}
}
