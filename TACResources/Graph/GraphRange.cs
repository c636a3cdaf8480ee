using System;
using System.Globalization;

namespace TACResources.Graph
{
	/// <summary>
	/// Immutable data range of a graph axis, from Min to Max. ToString gives "min,max" in the
	/// invariant culture, which Parse reads back.
	/// </summary>
	public struct GraphRange : IEquatable<GraphRange>
	{
		/// <summary>
		/// The range used before any data is measured: 0 to 1.
		/// </summary>
		public static GraphRange Default { get; } = new GraphRange(0, 1);

		public GraphRange(double min, double max)
		{
			Min = min;
			Max = max;
		}

		public double Min { get; }
		public double Max { get; }

		#region Parse and ToString

		/// <summary>
		/// Reads a "min,max" string written by ToString; returns false for null or malformed text.
		/// </summary>
		public static bool Parse(string s, out GraphRange range)
		{
			range = Default;
			if (string.IsNullOrWhiteSpace(s))
				return false;

			string[] parts = s.Split(',');
			double min, max;
			if (parts.Length != 2 ||
				!double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out min) ||
				!double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out max))
				return false;

			range = new GraphRange(min, max);
			return true;
		}

		/// <summary>
		/// Reads a "min,max" string, or returns the fallback when it is missing or malformed.
		/// </summary>
		public static GraphRange Parse(string s, GraphRange fallback)
		{
			GraphRange range;
			return Parse(s, out range) ? range : fallback;
		}

		public override string ToString()
		{
			return Min.ToString("R", CultureInfo.InvariantCulture) + "," + Max.ToString("R", CultureInfo.InvariantCulture);
		}

		#endregion

		#region Equality

		public bool Equals(GraphRange other)
		{
			return Min.Equals(other.Min) && Max.Equals(other.Max);
		}

		public override bool Equals(object obj)
		{
			return obj is GraphRange && Equals((GraphRange)obj);
		}

		public override int GetHashCode()
		{
			return Min.GetHashCode() * 397 ^ Max.GetHashCode();
		}

		public static bool operator ==(GraphRange a, GraphRange b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(GraphRange a, GraphRange b)
		{
			return !a.Equals(b);
		}

		#endregion
	}
}
