using System.Collections.Generic;
using System.IO;
using System.Text;

namespace TACLibrary
{
	/// <summary>
	/// Signal percentiles of each sample at each processing step (part sample_data_percentiles.bin),
	/// shown by the signal box plot.
	/// Format (little-endian, BinaryWriter): int32 step count, that many strings (step names,
	/// length-prefixed UTF-8), int32 sample count, then per sample (sample_table row order) and per
	/// step one byte 1 followed by 11 float32 (Min, LowerWhisker, Percentile_1, _10, _25, _50, _75,
	/// _90, _99, UpperWhisker, Max), or one byte 0 when the step has no values for that sample.
	/// </summary>
	public class PercentilesInfoTable
	{
		public string[] StepNames { get; private set; }

		/// <summary>Per sample-table row, one entry per step (null where missing).</summary>
		public IList<PercentilesInfo[]> Samples { get; private set; }

		/// <summary>Reads the part.</summary>
		public static PercentilesInfoTable Deserialize(Stream stream)
		{
			using (var reader = new BinaryReader(stream, Encoding.UTF8))
			{
				var table = new PercentilesInfoTable();
				table.StepNames = new string[reader.ReadInt32()];
				for (int i = 0; i < table.StepNames.Length; i++)
				{
					table.StepNames[i] = reader.ReadString();
				}
				int sampleCount = reader.ReadInt32();
				table.Samples = new List<PercentilesInfo[]>(sampleCount);
				for (int s = 0; s < sampleCount; s++)
				{
					var infos = new PercentilesInfo[table.StepNames.Length];
					for (int i = 0; i < infos.Length; i++)
					{
						if (reader.ReadByte() != 0)
						{
							infos[i] = new PercentilesInfo
							{
								Index = i,
								Min = reader.ReadSingle(),
								LowerWhisker = reader.ReadSingle(),
								Percentile_1 = reader.ReadSingle(),
								Percentile_10 = reader.ReadSingle(),
								Percentile_25 = reader.ReadSingle(),
								Percentile_50 = reader.ReadSingle(),
								Percentile_75 = reader.ReadSingle(),
								Percentile_90 = reader.ReadSingle(),
								Percentile_99 = reader.ReadSingle(),
								UpperWhisker = reader.ReadSingle(),
								Max = reader.ReadSingle()
							};
						}
					}
					table.Samples.Add(infos);
				}
				return table;
			}
		}
	}

	/// <summary>
	/// Signal percentiles of one sample at one step.
	/// </summary>
	public class PercentilesInfo
	{
		/// <summary>Index of the step in <see cref="PercentilesInfoTable.StepNames"/>.</summary>
		public int Index { get; set; }

		public float Min { get; set; }
		public float LowerWhisker { get; set; }
		public float Percentile_1 { get; set; }
		public float Percentile_10 { get; set; }
		public float Percentile_25 { get; set; }
		public float Percentile_50 { get; set; }
		public float Percentile_75 { get; set; }
		public float Percentile_90 { get; set; }
		public float Percentile_99 { get; set; }
		public float UpperWhisker { get; set; }
		public float Max { get; set; }

		/// <summary>True when the box can be drawn: whiskers and quartiles are numbers in order.</summary>
		public bool IsValid()
		{
			return LowerWhisker <= Percentile_25 && Percentile_25 <= Percentile_50 && Percentile_50 <= Percentile_75 && Percentile_75 <= UpperWhisker;
		}
	}
}
