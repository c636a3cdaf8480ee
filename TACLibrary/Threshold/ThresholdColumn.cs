using System;
using TACLibrary.Table;

namespace TACLibrary.Threshold
{
	/// <summary>
	/// The computed, read-only pass/fail column of a threshold.
	/// </summary>
	internal class ThresholdColumn : ITableColumn<bool>
	{
		private readonly SampleThreshold _threshold;
		private readonly Func<int, bool?> _evaluate;

		public ThresholdColumn(SampleThreshold threshold, Func<int, bool?> evaluate)
		{
			_threshold = threshold;
			_evaluate = evaluate;
		}

		public string ColumnName
		{
			get { return _threshold.Name; }
		}

		public bool TryGetValue(int rowIndex, out bool value)
		{
			bool? pass = _evaluate(rowIndex);
			value = pass ?? false;
			return pass.HasValue;
		}

		public void Save()
		{
		}

		public void RemoveValue(int rowIndex)
		{
			throw new NotSupportedException("A threshold column is computed.");
		}

		public void SetValue(int rowIndex, bool value)
		{
			throw new NotSupportedException("A threshold column is computed.");
		}

		public void SetValues(bool[] values)
		{
			throw new NotSupportedException("A threshold column is computed.");
		}
	}
}
