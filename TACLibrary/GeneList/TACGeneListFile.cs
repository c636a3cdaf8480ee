using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace TACLibrary.GeneList
{
	/// <summary>
	/// A gene list file ("*.gene_list.txt"): header lines "#%name=…", "#%array_type=…",
	/// "#%annotation=…", "#%count=…", then a tab-separated table with the columns "ID" and "GeneSymbol".
	/// </summary>
	public class TACGeneListFile
	{
		/// <summary>Reads a file; <see cref="IDs"/> or <see cref="Symbols"/> is null when its column is absent.</summary>
		public TACGeneListFile(string path)
		{
			Info = new TACGeneListInfo();
			var ids = new List<string>();
			var symbols = new List<string>();
			int idColumn = -1, symbolColumn = -1;
			bool header = true;
			foreach (var line in File.ReadAllLines(path))
			{
				if (line.StartsWith("#%", StringComparison.Ordinal))
				{
					var separator = line.IndexOf('=');
					if (separator > 0)
					{
						SetHeader(line.Substring(2, separator - 2), line.Substring(separator + 1));
					}
					continue;
				}
				if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal))
				{
					continue;
				}
				var cells = line.Split('\t');
				if (header)
				{
					idColumn = Array.IndexOf(cells, "ID");
					symbolColumn = Array.IndexOf(cells, "GeneSymbol");
					header = false;
					continue;
				}
				ids.Add(idColumn >= 0 && idColumn < cells.Length ? cells[idColumn] : string.Empty);
				symbols.Add(symbolColumn >= 0 && symbolColumn < cells.Length ? cells[symbolColumn] : string.Empty);
			}
			IDs = idColumn >= 0 ? ids.ToArray() : null;
			Symbols = symbolColumn >= 0 ? symbols.ToArray() : null;
			if (string.IsNullOrEmpty(Info.Name))
			{
				var name = Path.GetFileName(path);
				Utils.TrimEnd(Utils.EXT_TACGENELIST_TXT, ref name, StringComparison.OrdinalIgnoreCase);
				Info.Name = name;
			}
			Info.Count = ids.Count;
		}

		/// <summary>A list to be written with <see cref="WriteTo"/>; ids and symbols are parallel arrays.</summary>
		public TACGeneListFile(TACGeneListInfo info, string[] ids, string[] symbols)
		{
			Info = info;
			IDs = ids;
			Symbols = symbols;
		}

		public TACGeneListInfo Info { get; }

		public string[] IDs { get; }

		public string[] Symbols { get; }

		public void WriteTo(Stream stream)
		{
			var writer = new StreamWriter(stream, new UTF8Encoding(false));
			writer.Write($"#%name={Info.Name}\n#%array_type={Info.ArrayType}\n#%annotation={Info.Annotation}\n#%count={Info.Count}\nID\tGeneSymbol\n");
			for (int i = 0; i < IDs.Length; i++)
			{
				writer.Write($"{IDs[i]}\t{(Symbols != null ? Symbols[i] : string.Empty)}\n");
			}
			writer.Flush();
		}

		private void SetHeader(string key, string value)
		{
			switch (key)
			{
				case "name":
					Info.Name = value;
					break;
				case "array_type":
					Info.ArrayType = value;
					break;
				case "annotation":
					Info.Annotation = value;
					break;
			}
		}
	}
}
