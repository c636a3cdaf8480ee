namespace TACResources
{
	/// <summary>
	/// Kind of folder a file dialog opens in; the dialog service remembers the last folder used per kind.
	/// </summary>
	public enum FolderType
	{
		Reports
	}
}
