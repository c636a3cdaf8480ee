namespace TACResources.Print
{
	/// <summary>
	/// Messages shown by the print and save-image helpers and their callers.
	/// </summary>
	public static class MessageResource
	{
		/// <summary>
		/// Shown when an image cannot be saved; {0} is the reason.
		/// </summary>
		public const string SaveImageFailed = "The image could not be saved: {0}";
	}
}
