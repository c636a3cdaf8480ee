// Replacement for the outside library Pathways (assembly PathwaysViewer): only the members the
// project calls, written from the callers.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Pathways
{
	/// <summary>
	/// Describes one pathway of a source; Source gives its GPML bytes.
	/// </summary>
	public interface IPathwayInfo
	{
		string Id { get; }
		string Name { get; }
		string Url { get; }
		string Species { get; }
		int Revision { get; }
		IPathwaySource Source { get; }
	}

	/// <summary>
	/// Supplies the GPML bytes of one pathway.
	/// </summary>
	public interface IPathwaySource
	{
		Task<byte[]> GetPathwayAsync();
	}

	/// <summary>
	/// What a pathway list needs to know of a document without drawing it: its gene symbols.
	/// </summary>
	public sealed class PathwayDocumentInfo
	{
		internal PathwayDocumentInfo(IPathwayInfo pathwayInfo, List<GeneSymbol> geneSymbols)
		{
			PathwayInfo = pathwayInfo;
			GeneSymbols = geneSymbols;
		}

		public IPathwayInfo PathwayInfo { get; }
		public List<GeneSymbol> GeneSymbols { get; }
	}

	/// <summary>
	/// A data-node label with the databases its cross-references name (e.g. "Entrez Gene").
	/// </summary>
	public sealed class GeneSymbol
	{
		internal GeneSymbol(string name, List<string> dataBases)
		{
			Name = name;
			DataBases = dataBases;
		}

		public string Name { get; }
		public List<string> DataBases { get; }
	}
}
