namespace TACLibrary.Analysis
{
	/// <summary>
	/// One algorithm parameter as shown in the analysis summary.
	/// </summary>
	public class TACAlgorithmParameter
	{
		internal TACAlgorithmParameter(string name, string type, string currentValue)
		{
			Name = name;
			Type = type;
			CurrentValue = currentValue;
		}

		/// <summary>Display name; a "{0}" in it marks where the value goes.</summary>
		public string Name { get; }

		/// <summary>Value type; "float" values are English-format numbers.</summary>
		public string Type { get; }

		public string CurrentValue { get; }
	}
}
