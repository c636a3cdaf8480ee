using System;
using System.Threading.Tasks;
using Pathways.Elements;
using TACResources.ViewModels;

namespace TACViewerLibrary.Graph.WikiPathways
{
	/// <summary>
	/// A literature reference as the comments and references viewers show it; the PubMed abstract
	/// is fetched on demand.
	/// </summary>
	public sealed class BiopaxReferenceItem : BaseVM
	{
		private readonly BiopaxReference _reference;
		private readonly EUtilsClient _client;
		private string _abstract;

		public BiopaxReferenceItem(BiopaxReference reference, EUtilsClient client)
		{
			_reference = reference;
			_client = client;
		}

		public int Number => _reference.Number;
		public string Title => _reference.Title;
		public string Authors => string.Join(", ", _reference.Authors);
		public string Source => _reference.Source;
		public string Year => _reference.Year;
		public string ArticleUri => _client.GetArticleUri(_reference.Database, _reference.Id);

		public string Abstract
		{
			get { return _abstract; }
			private set { SetField(ref _abstract, value); }
		}

		/// <summary>
		/// Only PubMed references have an abstract; it is fetched once.
		/// </summary>
		public async Task LoadAbstractAsync()
		{
			if (Abstract != null)
				return;
			Abstract = string.Equals(_reference.Database, "PubMed", StringComparison.OrdinalIgnoreCase)
				? await _client.GetAbstract(_reference.Id)
				: string.Empty;
		}
	}
}
