namespace TACLibrary.GeneList
{
	/// <summary>
	/// Name and origin of a gene list.
	/// </summary>
	public class TACGeneListInfo
	{
		public string Name { get; set; }

		/// <summary>Number of genes in the list.</summary>
		public int Count { get; set; }

		public string ArrayType { get; set; }

		/// <summary>Annotation file the list's IDs refer to.</summary>
		public string Annotation { get; set; }
	}
}
