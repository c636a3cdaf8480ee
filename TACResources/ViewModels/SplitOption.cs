namespace TACResources.ViewModels
{
	/// <summary>
	/// Layout of a split tab collection, stored by name in the settings. None puts every tab in one pane;
	/// the others keep two panes (each tab in the pane its TabIndex names) and tell the view how to
	/// arrange them: Horizontal one above the other (Row1Height/Row2Height), Vertical side by side
	/// (Col1Width/Col2Width); SplitAll, SplitCols and Separate are the defaults of the result views
	/// that show both panes.
	/// </summary>
	public enum SplitOption
	{
		None,
		Horizontal,
		Vertical,
		SplitAll,
		SplitCols,
		Separate
	}
}
