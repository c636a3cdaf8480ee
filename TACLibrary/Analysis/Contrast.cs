using System.Collections.Generic;

namespace TACLibrary.Analysis
{
	/// <summary>
	/// One contrast of the contrast matrix: its subgroups (conditions) with the sample_table row
	/// indices of their samples. For a comparison, subgroup 0 is group 1 and subgroup 1 is group 2.
	/// </summary>
	public class Contrast
	{
		private readonly List<KeyValuePair<string, int[]>> _subGroups;

		internal Contrast(int contrastIndex, string contrastName, ContrastType contrastType, bool internalSubContrast,
			bool inverse, string baseLine, bool inverseFactor, List<KeyValuePair<string, int[]>> subGroups)
		{
			ContrastIndex = contrastIndex;
			ContrastName = contrastName;
			ContrastType = contrastType;
			InternalSubContrast = internalSubContrast;
			Inverse = inverse;
			BaseLine = baseLine;
			InverseFactor = inverseFactor;
			_subGroups = subGroups;
			GroupNames = new[] { GetSubGroupName(0), GetSubGroupName(1) };
		}

		/// <summary>Index used in per-contrast column ids and the expression summary.</summary>
		public int ContrastIndex { get; }

		public string ContrastName { get; }

		public ContrastType ContrastType { get; }

		/// <summary>A sub-contrast used internally, left out of the summary.</summary>
		public bool InternalSubContrast { get; }

		/// <summary>Whether the comparison is shown reversed (group 2 against group 1) at first.</summary>
		public bool Inverse { get; }

		/// <summary>Baseline subgroup name of a factor contrast.</summary>
		public string BaseLine { get; }

		/// <summary>Whether a factor contrast's comparisons are shown reversed at first.</summary>
		public bool InverseFactor { get; }

		/// <summary>Names of group 1 and group 2 (null where the contrast has fewer subgroups).</summary>
		public string[] GroupNames { get; }

		public int SubGroupCount
		{
			get { return _subGroups.Count; }
		}

		public string GetSubGroupName(int index)
		{
			return index < _subGroups.Count ? _subGroups[index].Key : null;
		}

		/// <summary>sample_table row indices of the samples of a subgroup.</summary>
		public int[] GetSubGroupIndices(int index)
		{
			return index < _subGroups.Count ? _subGroups[index].Value : new int[0];
		}

		public int GetGroup1SampleCount()
		{
			return GetSubGroupIndices(0).Length;
		}

		public int GetGroup2SampleCount()
		{
			return GetSubGroupIndices(1).Length;
		}
	}
}
