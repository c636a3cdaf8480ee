using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using TACLibrary.Table;

namespace TACLibrary.Threshold
{
	/// <summary>
	/// A threshold made of sub-thresholds (nested Threshold elements): a sample passes when it
	/// passes every sub-threshold it has a value for, and has no value when it has none.
	/// </summary>
	public class CategorySampleThreshold : SampleThreshold
	{
		internal CategorySampleThreshold(XElement e) : base(e)
		{
			Thresholds = e.Elements("Threshold").Select(SampleThresholdTable.CreateThreshold).ToList();
		}

		public IEnumerable<SampleThreshold> Thresholds { get; }

		internal override bool AppliesTo(ITableAccessor sampleTable)
		{
			return Thresholds.Any(t => t.AppliesTo(sampleTable));
		}

		internal override Func<int, bool?> Evaluate(ITableAccessor sampleTable)
		{
			var parts = Thresholds.Select(t => t.Evaluate(sampleTable)).ToList();
			return row =>
			{
				bool? result = null;
				foreach (var part in parts)
				{
					bool? pass = part(row);
					if (pass.HasValue)
					{
						result = (result ?? true) && pass.Value;
					}
				}
				return result;
			};
		}
	}
}
