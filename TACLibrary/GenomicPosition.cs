using System;
using System.Globalization;

namespace TACLibrary
{
	/// <summary>
	/// A genomic interval [Start, End]; ordered by Start, then End.
	/// </summary>
	public struct GenomicPosition : IComparable<GenomicPosition>, IEquatable<GenomicPosition>
	{
		public GenomicPosition(long start, long end)
		{
			Start = start;
			End = end;
		}

		public long Start { get; }

		public long End { get; }

		/// <summary>End - Start, the width used for layout.</summary>
		public long Length
		{
			get { return End - Start; }
		}

		/// <summary>True when <paramref name="other"/> lies wholly inside this interval.</summary>
		public bool Contains(GenomicPosition other)
		{
			return other.Start >= Start && other.End <= End;
		}

		/// <summary>True when the two intervals share at least one base.</summary>
		public bool Overlaps(GenomicPosition other)
		{
			return Start <= other.End && other.Start <= End;
		}

		public int CompareTo(GenomicPosition other)
		{
			int c = Start.CompareTo(other.Start);
			return c != 0 ? c : End.CompareTo(other.End);
		}

		public bool Equals(GenomicPosition other)
		{
			return Start == other.Start && End == other.End;
		}

		public override bool Equals(object obj)
		{
			return obj is GenomicPosition && Equals((GenomicPosition)obj);
		}

		public override int GetHashCode()
		{
			return Start.GetHashCode() * 31 + End.GetHashCode();
		}

		public static bool operator ==(GenomicPosition a, GenomicPosition b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(GenomicPosition a, GenomicPosition b)
		{
			return !a.Equals(b);
		}

		/// <summary>
		/// "chr:start-end(+)" for display and the clipboard, e.g. "chr7:1000-2000(-)"; the strand
		/// suffix is left out when it is unknown, the chromosome part when it is blank.
		/// </summary>
		public static string ToFormattedString(string chromosome, GenomicPosition pos, Strand strand)
		{
			string text = string.Format(CultureInfo.InvariantCulture, "{0}-{1}", pos.Start, pos.End);
			if (!string.IsNullOrWhiteSpace(chromosome))
			{
				text = chromosome + ":" + text;
			}
			if (strand == Strand.Plus)
			{
				text += "(+)";
			}
			else if (strand == Strand.Minus)
			{
				text += "(-)";
			}
			return text;
		}
	}
}
