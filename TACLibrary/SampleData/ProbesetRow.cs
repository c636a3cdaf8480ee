namespace TACLibrary.SampleData
{
	/// <summary>
	/// Values of one table row over all samples, indexed by sample (= sample_table row index).
	/// </summary>
	public class ProbesetRow<T>
	{
		public ProbesetRow(T[] samples)
		{
			Samples = samples;
		}

		public T[] Samples { get; }
	}
}
