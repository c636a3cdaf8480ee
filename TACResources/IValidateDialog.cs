namespace TACResources
{
	/// <summary>
	/// Dialog content that checks its input before the dialog closes with OK.
	/// </summary>
	public interface IValidateDialog
	{
		/// <summary>
		/// Null when the input is valid, otherwise the message to show.
		/// </summary>
		string Validate();
	}
}
