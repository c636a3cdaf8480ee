using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace TACLibrary.GeneList
{
	/// <summary>
	/// The gene lists saved in a result, kept in the part "gene_lists.txt": a header line, then one
	/// tab-separated line per list: name, array type, annotation file, comma-separated tc_table row indices.
	/// </summary>
	public class GeneListManager
	{
		internal const string PartName = "gene_lists.txt";

		private readonly TACResult _result;
		private readonly List<TACResultGeneList> _geneLists = new List<TACResultGeneList>();

		internal GeneListManager(TACResult result)
		{
			_result = result;
			if (!result.PartExists(PartName))
			{
				return;
			}
			using (var reader = new StreamReader(result.GetStreamByName(PartName)))
			{
				reader.ReadLine();
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					var cells = line.Split('\t');
					if (cells.Length < 4)
					{
						continue;
					}
					var rows = Utils.DeserializeInts(cells[3]) ?? new int[0];
					_geneLists.Add(new TACResultGeneList(new TACGeneListInfo { Name = cells[0], ArrayType = cells[1], Annotation = cells[2] }, rows));
				}
			}
		}

		public event Action<TACResultGeneList> GeneListAdded;

		public event Action<TACResultGeneList> GeneListRemoved;

		public IList<TACResultGeneList> SavedGeneLists
		{
			get { return _geneLists.AsReadOnly(); }
		}

		/// <summary>The list with that name, or null.</summary>
		public TACResultGeneList FindGeneList(string name, StringComparison comparison)
		{
			return _geneLists.FirstOrDefault(g => string.Equals(g.Info.Name, name, comparison));
		}

		/// <summary>Adds a list of tc_table rows for this result's array type and annotation.</summary>
		public TACResultGeneList AddGeneList(string name, int[] rowIndices)
		{
			var geneList = new TACResultGeneList(new TACGeneListInfo { Name = name, ArrayType = _result.ArrayType, Annotation = _result.TranscriptAnnotationFileName }, rowIndices);
			_geneLists.Add(geneList);
			GeneListAdded?.Invoke(geneList);
			return geneList;
		}

		/// <summary>Removes the list with that exact name, if any.</summary>
		public void DeleteGeneList(string name)
		{
			var geneList = FindGeneList(name, StringComparison.Ordinal);
			if (geneList != null)
			{
				_geneLists.Remove(geneList);
				GeneListRemoved?.Invoke(geneList);
			}
		}

		internal void Save()
		{
			var text = new StringBuilder("Name\tArrayType\tAnnotation\tRows\n");
			foreach (var geneList in _geneLists)
			{
				var info = geneList.Info;
				text.Append($"{info.Name}\t{info.ArrayType}\t{info.Annotation}\t{Utils.SerializeInts(geneList.GetRows())}\n");
			}
			_result.WritePart(PartName, Encoding.UTF8.GetBytes(text.ToString()));
		}
	}
}
