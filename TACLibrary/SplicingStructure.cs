using System;
using System.Collections.Generic;

namespace TACLibrary
{
	/// <summary>
	/// Splicing structure of one transcript cluster: its probe-set regions and junctions
	/// (<see cref="PC"/>) and its known transcripts (<see cref="TC"/>).
	/// </summary>
	public class SplicingStructure
	{
		public SplicingStructure(PsrCluster pc, TranscriptCluster tc)
		{
			PC = pc;
			TC = tc;
		}

		public PsrCluster PC { get; }

		public TranscriptCluster TC { get; }
	}

	/// <summary>
	/// The probe-selection regions (PSRs) and junctions of a transcript cluster.
	/// </summary>
	public class PsrCluster
	{
		public PsrCluster(GenomicPosition position, Strand strand)
		{
			Position = position;
			Strand = strand;
		}

		public GenomicPosition Position { get; }

		public Strand Strand { get; }

		public List<Psr> Psrs { get; } = new List<Psr>();

		public List<Junction> Junctions { get; } = new List<Junction>();
	}

	/// <summary>
	/// Kind of a PSR; <see cref="Exonic"/> for an ordinary exon region.
	/// </summary>
	public enum PsrType
	{
		Exonic,
		Intronic,
		SpliceJunction,
		NotExpressed,
		CryptScore,
		UnknownTCID
	}

	/// <summary>
	/// A probe-selection region; ordered by position.
	/// </summary>
	public class Psr : IComparable<Psr>
	{
		public Psr(string id, GenomicPosition position, PsrType type)
		{
			ID = id;
			Position = position;
			Type = type;
		}

		public string ID { get; }

		/// <summary>Display order, assigned by the view after sorting.</summary>
		public int Index { get; set; }

		public GenomicPosition Position { get; }

		public PsrType Type { get; }

		public int CompareTo(Psr other)
		{
			return Position.CompareTo(other.Position);
		}
	}

	/// <summary>
	/// A splice junction between two PSRs (either end may be unknown).
	/// </summary>
	public class Junction
	{
		public Junction(string id, Psr psr5, Psr psr3)
		{
			ID = id;
			PSR_5 = psr5;
			PSR_3 = psr3;
		}

		public string ID { get; }

		public Psr PSR_5 { get; }

		public Psr PSR_3 { get; }
	}

	/// <summary>
	/// The known transcripts of a transcript cluster.
	/// </summary>
	public class TranscriptCluster
	{
		public List<Transcript> Transcripts { get; } = new List<Transcript>();
	}

	/// <summary>
	/// A known transcript: its exons and its IDs in public databases.
	/// </summary>
	public class Transcript
	{
		public Transcript(string id)
		{
			ID = id;
		}

		public string ID { get; }

		public List<Exon> Exons { get; } = new List<Exon>();

		public ICollection<TranscriptPublicID> PublicIDs { get; } = new List<TranscriptPublicID>();
	}

	/// <summary>
	/// Database of a transcript's public ID.
	/// </summary>
	public enum TranscriptSource
	{
		Other,
		Ensembl,
		RefSeq
	}

	/// <summary>
	/// ID of a transcript in a public database.
	/// </summary>
	public class TranscriptPublicID
	{
		public TranscriptPublicID(string id, TranscriptSource source)
		{
			ID = id;
			Source = source;
		}

		public string ID { get; }

		public TranscriptSource Source { get; }
	}

	/// <summary>
	/// An exon of a transcript; ordered by position.
	/// </summary>
	public class Exon : IComparable<Exon>
	{
		public Exon(string id, GenomicPosition position)
		{
			ID = id;
			Position = position;
		}

		public string ID { get; }

		public GenomicPosition Position { get; }

		public int CompareTo(Exon other)
		{
			return Position.CompareTo(other.Position);
		}
	}
}
