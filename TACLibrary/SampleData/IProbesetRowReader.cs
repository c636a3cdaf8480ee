using System;

namespace TACLibrary.SampleData
{
	/// <summary>
	/// Reads per-sample rows one after another (used when exporting).
	/// </summary>
	public interface IProbesetRowReader<T> : IDisposable
	{
		/// <summary>Moves to a table row; <see cref="Current"/> then holds its values.</summary>
		void Seek(int rowIndex);

		ProbesetRow<T> Current { get; }
	}
}
