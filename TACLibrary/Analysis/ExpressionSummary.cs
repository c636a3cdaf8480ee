using System.Collections.Generic;
using System.IO;

namespace TACLibrary.Analysis
{
	/// <summary>
	/// Counts of differentially expressed genes of one contrast (part expression_summary.bin).
	/// Format (little-endian, BinaryWriter): int32 count, then per contrast four int32:
	/// ContrastIndex, Total, UpRegulated, DownRegulated.
	/// </summary>
	public class ExpressionSummary
	{
		public int ContrastIndex { get; private set; }
		public int Total { get; private set; }
		public int UpRegulated { get; private set; }
		public int DownRegulated { get; private set; }

		public static List<ExpressionSummary> Deserialize(Stream stream)
		{
			using (var reader = new BinaryReader(stream))
			{
				int count = reader.ReadInt32();
				var list = new List<ExpressionSummary>(count);
				for (int i = 0; i < count; i++)
				{
					list.Add(new ExpressionSummary
					{
						ContrastIndex = reader.ReadInt32(),
						Total = reader.ReadInt32(),
						UpRegulated = reader.ReadInt32(),
						DownRegulated = reader.ReadInt32()
					});
				}
				return list;
			}
		}
	}
}
