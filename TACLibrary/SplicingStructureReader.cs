using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace TACLibrary
{
	/// <summary>
	/// Reads splicing structures from a map file (a library file). The map file is tab-separated
	/// text; blank lines and lines starting with '#' are ignored. Each transcript cluster is a
	/// "TC" line followed by the lines of its parts, up to the next "TC" line:
	/// <code>
	/// TC          tcId          strand (+ or -)  start  end
	/// PSR         psrId         start  end  type (a PsrType name: Exonic, Intronic, SpliceJunction, …)
	/// JUC         junctionId    5' psrId  3' psrId   ("-" when unknown)
	/// TRANSCRIPT  transcriptId  publicIds ("Source:ID" joined by ';', Source Ensembl, RefSeq or other)
	/// EXON        exonId        start  end   (an exon of the preceding TRANSCRIPT)
	/// </code>
	/// IDs are the trimmed IDs of <see cref="Utils.GetTrimmedID"/>. The file is indexed on first
	/// use and each structure is read on demand.
	/// </summary>
	public class SplicingStructureReader
	{
		private readonly string _mapFilePath;
		private readonly object _lock = new object();
		private Dictionary<string, long> _offsets;

		public SplicingStructureReader(string mapFilePath)
		{
			_mapFilePath = mapFilePath;
		}

		/// <summary>The structure of a transcript cluster, or null when the map file does not have it (or there is no map file).</summary>
		public SplicingStructure GetStructure(string trimmedTcId)
		{
			lock (_lock)
			{
				if (trimmedTcId == null || string.IsNullOrEmpty(_mapFilePath) || !File.Exists(_mapFilePath))
				{
					return null;
				}
				if (_offsets == null)
				{
					_offsets = BuildIndex();
				}
				long offset;
				if (!_offsets.TryGetValue(trimmedTcId, out offset))
				{
					return null;
				}
				using (var stream = new FileStream(_mapFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
				{
					stream.Position = offset;
					using (var reader = new StreamReader(stream, Encoding.UTF8))
					{
						return ReadStructure(reader);
					}
				}
			}
		}

		/// <summary>Byte offset of each "TC" line, by transcript-cluster ID.</summary>
		private Dictionary<string, long> BuildIndex()
		{
			var offsets = new Dictionary<string, long>(StringComparer.Ordinal);
			using (var stream = new BufferedStream(new FileStream(_mapFilePath, FileMode.Open, FileAccess.Read, FileShare.Read), 1 << 16))
			{
				var line = new List<byte>();
				long lineStart = 0;
				long position = 0;
				int b;
				while (true)
				{
					b = stream.ReadByte();
					if (b < 0 || b == '\n')
					{
						if (line.Count > 3 && line[0] == 'T' && line[1] == 'C' && line[2] == '\t')
						{
							string[] fields = Encoding.UTF8.GetString(line.ToArray()).TrimEnd('\r').Split('\t');
							offsets[fields[1]] = lineStart;
						}
						if (b < 0)
						{
							break;
						}
						line.Clear();
						lineStart = position + 1;
					}
					else
					{
						line.Add((byte)b);
					}
					position++;
				}
			}
			return offsets;
		}

		/// <summary>Reads one cluster, starting at its "TC" line.</summary>
		private static SplicingStructure ReadStructure(StreamReader reader)
		{
			PsrCluster pc = null;
			var tc = new TranscriptCluster();
			Transcript transcript = null;
			var junctions = new List<string[]>();
			string line;
			while ((line = reader.ReadLine()) != null)
			{
				if (line.Length == 0 || line[0] == '#')
				{
					continue;
				}
				string[] f = line.Split('\t');
				switch (f[0])
				{
					case "TC":
						if (pc != null)
						{
							// The next cluster starts.
							return Finish(pc, tc, junctions);
						}
						pc = new PsrCluster(ParsePosition(f, 3), f[2] == "-" ? Strand.Minus : f[2] == "+" ? Strand.Plus : Strand.Unknown);
						break;
					case "PSR":
						pc.Psrs.Add(new Psr(f[1], ParsePosition(f, 2), (PsrType)Enum.Parse(typeof(PsrType), f[4], true)));
						break;
					case "JUC":
						junctions.Add(f);
						break;
					case "TRANSCRIPT":
						transcript = new Transcript(f[1]);
						if (f.Length > 2)
						{
							foreach (string publicId in f[2].Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
							{
								int colon = publicId.IndexOf(':');
								TranscriptSource source;
								if (colon < 0 || !Enum.TryParse(publicId.Substring(0, colon), true, out source))
								{
									source = TranscriptSource.Other;
								}
								transcript.PublicIDs.Add(new TranscriptPublicID(publicId.Substring(colon + 1), source));
							}
						}
						tc.Transcripts.Add(transcript);
						break;
					case "EXON":
						transcript.Exons.Add(new Exon(f[1], ParsePosition(f, 2)));
						break;
					default:
						throw new InvalidDataException("Unknown map file line: " + line);
				}
			}
			return Finish(pc, tc, junctions);
		}

		private static SplicingStructure Finish(PsrCluster pc, TranscriptCluster tc, List<string[]> junctions)
		{
			// Junctions are resolved last, so they may name PSRs listed after them.
			var psrs = pc.Psrs.ToDictionary(p => p.ID);
			foreach (string[] f in junctions)
			{
				Psr psr5, psr3;
				psrs.TryGetValue(f[2], out psr5);
				psrs.TryGetValue(f[3], out psr3);
				pc.Junctions.Add(new Junction(f[1], psr5, psr3));
			}
			return new SplicingStructure(pc, tc);
		}

		private static GenomicPosition ParsePosition(string[] fields, int startIndex)
		{
			return new GenomicPosition(long.Parse(fields[startIndex], Utils.EnglishCulture), long.Parse(fields[startIndex + 1], Utils.EnglishCulture));
		}
	}
}
