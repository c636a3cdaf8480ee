using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using TACLibrary.Analysis;
using TACLibrary.Config;
using TACLibrary.GeneList;
using TACLibrary.SampleData;
using TACLibrary.Table;

namespace TACLibrary
{
	/// <summary>
	/// An analysis result file (.tacx): a zip archive of named parts. Result-level facts come from the
	/// part "result_info.txt" (lines "key&lt;TAB&gt;value[&lt;TAB&gt;value…]"); tables, settings, gene lists,
	/// sample data and analysis records are further parts, read on first use. <see cref="Save"/> writes
	/// the settings, the gene lists and changed tables back into the archive.
	/// </summary>
	public class TACResult : IDisposable
	{
		/// <summary>Name of the main (gene-level) table.</summary>
		public const string TABLENAME_MAIN = "tc_table";

		private const string InfoPartName = "result_info.txt";
		private const string SettingsPartName = "viewer_settings.xml";

		private readonly HashSet<string> _partNames;
		private readonly Dictionary<string, byte[]> _pendingParts = new Dictionary<string, byte[]>();
		private readonly Dictionary<string, string[]> _info = new Dictionary<string, string[]>();
		private readonly Lazy<ViewerSetting> _settings;
		private readonly Lazy<GeneListManager> _geneListManager;
		private readonly Lazy<SampleDataReader> _sampleReader;
		private readonly Lazy<ContrastMatrix> _contrastMatrix;
		private readonly Lazy<AlgorithmSetting> _algorithmSetting;
		private readonly Lazy<ConfigVersion> _configVersion;

		/// <summary>Opens a result file; the file is not kept open between reads.</summary>
		public TACResult(string filePath)
		{
			FilePath = Path.GetFullPath(filePath);
			using (var zip = OpenArchive())
			{
				_partNames = new HashSet<string>(zip.Entries.Select(e => e.FullName));
			}
			if (PartExists(InfoPartName))
			{
				using (var reader = new StreamReader(GetStreamByName(InfoPartName)))
				{
					string line;
					while ((line = reader.ReadLine()) != null)
					{
						var cells = line.Split('\t');
						if (cells.Length > 1)
						{
							_info[cells[0]] = cells.Skip(1).ToArray();
						}
					}
				}
			}
			FirstTimeOpen = !PartExists(SettingsPartName);
			TableManager = new TableManager(this);
			_settings = new Lazy<ViewerSetting>(LoadSettings);
			_geneListManager = new Lazy<GeneListManager>(() => new GeneListManager(this));
			_sampleReader = new Lazy<SampleDataReader>(() => PartExists(SampleDataReader.GetPartName(false, false)) ? new SampleDataReader(this) : null);
			_contrastMatrix = new Lazy<ContrastMatrix>(() => ReadPart(ContrastMatrix.PartName, ContrastMatrix.Read));
			_algorithmSetting = new Lazy<AlgorithmSetting>(() => ReadPart(AlgorithmSetting.PartName, AlgorithmSetting.Read));
			_configVersion = new Lazy<ConfigVersion>(() => ReadPart(ConfigVersion.PartName, ConfigVersion.Read) ?? ConfigVersion.Read(null));
		}

		#region Result info

		public string FilePath { get; }

		/// <summary>The "ResultName" info, or the file name without extension.</summary>
		public string ResultName
		{
			get { return GetInfo("ResultName") ?? Path.GetFileNameWithoutExtension(FilePath); }
		}

		/// <summary>The "DateCreated" info (ISO 8601).</summary>
		public DateTime DateCreated
		{
			get
			{
				var text = GetInfo("DateCreated");
				return text == null ? DateTime.MinValue : DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
			}
		}

		public string ArrayType
		{
			get { return GetInfo("ArrayType"); }
		}

		/// <summary>The "AnalysisType" info, an <see cref="TACLibrary.AnalysisType"/> name.</summary>
		public AnalysisType AnalysisType
		{
			get { return (AnalysisType)Enum.Parse(typeof(AnalysisType), GetInfo("AnalysisType"), true); }
		}

		public string GenomeVersion
		{
			get { return GetInfo("GenomeVersion"); }
		}

		public string GenomeSpecies
		{
			get { return GetInfo("GenomeSpecies"); }
		}

		public string Organism
		{
			get { return GetInfo("Organism"); }
		}

		/// <summary>Library file names, resolved under <see cref="ConfigService.LibraryPath"/>.</summary>
		public string TranscriptAnnotationFileName
		{
			get { return GetInfo("TranscriptAnnotationFileName"); }
		}

		public string ProbesetAnnotationFileName
		{
			get { return GetInfo("ProbesetAnnotationFileName"); }
		}

		public string MapFileName
		{
			get { return GetInfo("MapFileName"); }
		}

		public string CytobandsFileName
		{
			get { return GetInfo("CytobandsFileName"); }
		}

		/// <summary>Keys of the sample_table factor columns (<see cref="TableColumnType.FactorText"/>).</summary>
		public string[] FactorColumnKeys
		{
			get { return GetFactorColumns().Select(c => c.ColumnID.ColumnKey).ToArray(); }
		}

		/// <summary>Display names of the factor columns.</summary>
		public string[] FactorNames
		{
			get { return GetFactorColumns().Select(c => c.ColumnName).ToArray(); }
		}

		/// <summary>Whether the main table has contrast p-values.</summary>
		public bool HasPValue
		{
			get
			{
				var table = TableManager.GetTableAccessor(TABLENAME_MAIN);
				return table != null && table.Columns.Any(c => c.ColumnID.ColumnKey == "contrast_pval");
			}
		}

		/// <summary>True until the result has been saved once by the viewer (it has no viewer settings yet).</summary>
		public bool FirstTimeOpen { get; private set; }

		/// <summary>
		/// The clustering order of the sample_table rows: the "SampleOrder" info (comma-separated row
		/// indices), or the rows in table order.
		/// </summary>
		public int[] GetOriginalOrders()
		{
			var order = Utils.DeserializeInts(GetInfo("SampleOrder"));
			if (order != null)
			{
				return order;
			}
			var samples = TableManager.GetTableAccessor("sample_table");
			return Enumerable.Range(0, samples == null ? 0 : samples.RowCount).ToArray();
		}

		#endregion

		#region Content

		public TableManager TableManager { get; }

		/// <summary>Viewer settings (part "viewer_settings.xml").</summary>
		public ViewerSetting Settings
		{
			get { return _settings.Value; }
		}

		/// <summary>Null when the result has no contrasts.</summary>
		public ContrastMatrix ContrastMatrix
		{
			get { return _contrastMatrix.Value; }
		}

		/// <summary>May be null.</summary>
		public AlgorithmSetting AlgorithmSetting
		{
			get { return _algorithmSetting.Value; }
		}

		public ConfigVersion ConfigVersion
		{
			get { return _configVersion.Value; }
		}

		/// <summary>Null when the result has no sample signals.</summary>
		public SampleDataReader SampleReader
		{
			get { return _sampleReader.Value; }
		}

		public GeneListManager GeneListManager
		{
			get { return _geneListManager.Value; }
		}

		#endregion

		#region Parts

		public bool PartExists(string partName)
		{
			lock (_pendingParts)
			{
				return _pendingParts.ContainsKey(partName) || _partNames.Contains(partName);
			}
		}

		/// <summary>
		/// A copy of the part, for reading (throws <see cref="FileNotFoundException"/> when it is missing);
		/// callers pass FileMode.Open and FileAccess.Read.
		/// </summary>
		public Stream GetStreamByName(string partName, FileMode mode = FileMode.Open, FileAccess access = FileAccess.Read)
		{
			lock (_pendingParts)
			{
				byte[] pending;
				if (_pendingParts.TryGetValue(partName, out pending))
				{
					return new MemoryStream(pending, false);
				}
			}
			using (var zip = OpenArchive())
			{
				var entry = zip.GetEntry(partName);
				if (entry == null)
				{
					throw new FileNotFoundException($"The result \"{FilePath}\" has no part \"{partName}\".", partName);
				}
				var copy = new MemoryStream();
				using (var stream = entry.Open())
				{
					stream.CopyTo(copy);
				}
				copy.Position = 0;
				return copy;
			}
		}

		/// <summary>Replaces a part; it is stored in the file by <see cref="Save"/>.</summary>
		internal void WritePart(string partName, byte[] content)
		{
			lock (_pendingParts)
			{
				_pendingParts[partName] = content;
			}
		}

		/// <summary>Writes the settings, the gene lists, changed tables and written parts into the file.</summary>
		public void Save()
		{
			WritePart(SettingsPartName, Encoding.UTF8.GetBytes(Settings.WriteXml(new XElement("Settings")).ToString()));
			if (_geneListManager.IsValueCreated)
			{
				GeneListManager.Save();
			}
			TableManager.Save();
			lock (_pendingParts)
			{
				using (var file = new FileStream(FilePath, FileMode.Open, FileAccess.ReadWrite, FileShare.Read))
				using (var zip = new ZipArchive(file, ZipArchiveMode.Update))
				{
					foreach (var part in _pendingParts)
					{
						zip.GetEntry(part.Key)?.Delete();
						using (var stream = zip.CreateEntry(part.Key, CompressionLevel.NoCompression).Open())
						{
							stream.Write(part.Value, 0, part.Value.Length);
						}
					}
				}
				_partNames.UnionWith(_pendingParts.Keys);
				_pendingParts.Clear();
			}
			FirstTimeOpen = false;
		}

		/// <summary>Drops unsaved changes; the file is only open while a part is read or written.</summary>
		public void Dispose()
		{
			lock (_pendingParts)
			{
				_pendingParts.Clear();
			}
		}

		#endregion

		private ZipArchive OpenArchive()
		{
			return new ZipArchive(new FileStream(FilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), ZipArchiveMode.Read);
		}

		/// <summary>The part read by <paramref name="read"/>, or null when the part is missing.</summary>
		private T ReadPart<T>(string partName, Func<Stream, T> read) where T : class
		{
			if (!PartExists(partName))
			{
				return null;
			}
			using (var stream = GetStreamByName(partName))
			{
				return read(stream);
			}
		}

		private string GetInfo(string key)
		{
			string[] values;
			return _info.TryGetValue(key, out values) && values[0].Length > 0 ? values[0] : null;
		}

		private IEnumerable<ColumnInfo> GetFactorColumns()
		{
			var samples = TableManager.GetTableAccessor("sample_table");
			return samples == null ? Enumerable.Empty<ColumnInfo>() : samples.Columns.Where(c => c.ColumnType == TableColumnType.FactorText);
		}

		private ViewerSetting LoadSettings()
		{
			if (!PartExists(SettingsPartName))
			{
				return new ViewerSetting();
			}
			using (var stream = GetStreamByName(SettingsPartName))
			{
				return ViewerSetting.FromXml(XElement.Load(stream));
			}
		}
	}
}
