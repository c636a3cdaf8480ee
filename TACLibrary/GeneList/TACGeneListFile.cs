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
			var ids = new List<string>();
			var symbols = new List<string>();
			int idColumn, symbolColumn;
			string name, arrayType, annotation;
			using (var reader = new StreamReader(path))
			{
				Dictionary<string, string> headers;
				var columns = (Utils.SkipHeaders(reader, out headers) ?? string.Empty).Split('\t');
				headers.TryGetValue("name", out name);
				headers.TryGetValue("array_type", out arrayType);
				headers.TryGetValue("annotation", out annotation);
				idColumn = Array.IndexOf(columns, "ID");
				symbolColumn = Array.IndexOf(columns, "GeneSymbol");
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal))
					{
						continue;
					}
					var cells = line.Split('\t');
					ids.Add(idColumn >= 0 && idColumn < cells.Length ? cells[idColumn] : string.Empty);
					symbols.Add(symbolColumn >= 0 && symbolColumn < cells.Length ? cells[symbolColumn] : string.Empty);
				}
			}
			IDs = idColumn >= 0 ? ids.ToArray() : null;
			Symbols = symbolColumn >= 0 ? symbols.ToArray() : null;
			if (string.IsNullOrEmpty(name))
			{
				name = Path.GetFileName(path);
				Utils.TrimEnd(Utils.EXT_TACGENELIST_TXT, ref name, StringComparison.OrdinalIgnoreCase);
			}
			Info = new TACGeneListInfo { Name = name, ArrayType = arrayType, Annotation = annotation, Count = ids.Count };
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
	}
}
