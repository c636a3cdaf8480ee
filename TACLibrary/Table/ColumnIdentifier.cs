using System;

namespace TACLibrary.Table
{
	/// <summary>
	/// Identity of a table column: its key plus, for per-contrast columns, the contrast index.
	/// Two identifiers are equal when key and contrast index are equal.
	/// </summary>
	public sealed class ColumnIdentifier : IEquatable<ColumnIdentifier>
	{
		public ColumnIdentifier(string columnKey, int? contrastIndex = null)
		{
			ColumnKey = columnKey;
			ContrastIndex = contrastIndex;
		}

		public string ColumnKey { get; }

		/// <summary>Null for gene-level columns that belong to no contrast.</summary>
		public int? ContrastIndex { get; }

		/// <summary>
		/// Stable string form used as a persisted key: the column key for gene-level columns,
		/// "key#index" for per-contrast columns.
		/// </summary>
		public string ID
		{
			get { return ContrastIndex.HasValue ? ColumnKey + "#" + ContrastIndex.Value : ColumnKey; }
		}

		public bool Equals(ColumnIdentifier other)
		{
			return !ReferenceEquals(other, null) && ColumnKey == other.ColumnKey && ContrastIndex == other.ContrastIndex;
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as ColumnIdentifier);
		}

		public override int GetHashCode()
		{
			return (ColumnKey ?? string.Empty).GetHashCode() * 31 + (ContrastIndex ?? -1);
		}

		public static bool operator ==(ColumnIdentifier a, ColumnIdentifier b)
		{
			return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
		}

		public static bool operator !=(ColumnIdentifier a, ColumnIdentifier b)
		{
			return !(a == b);
		}

		public override string ToString()
		{
			return ID;
		}
	}
}
