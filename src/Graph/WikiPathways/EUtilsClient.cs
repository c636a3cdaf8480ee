/*
 * Talks to the NCBI E-utilities service over HTTP. InitializeAsync reads database names from the
 * einfo endpoint once, into a static list shared by all instances. If that never succeeds,
 * GetArticleUri falls back to a list holding only pubmed. GetArticleUri fills the article format
 * with a lowercased database name and an id, and returns an empty string for an unknown database.
 * GetAbstract returns a PubMed abstract as plain text, or an empty string if the request fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace TACViewerLibrary.Graph.WikiPathways
{
	public class EUtilsClient
	{
		private const string BaseUri = @"http://eutils.ncbi.nlm.nih.gov/entrez/eutils/";

		private const string EInfoMethodUri = @"http://eutils.ncbi.nlm.nih.gov/entrez/eutils/einfo.fcgi";
		private const string EFetchMethodUri = @"http://eutils.ncbi.nlm.nih.gov/entrez/eutils/efetch.fcgi?db=pubmed&id={0}&retmode=text&rettype=abstract";

		private const string ArticleUriFormat = @"http://www.ncbi.nlm.nih.gov/{0}/{1}";

		private static List<string> _databaseNames;

		private static bool _isInitialized = false;

		public async Task InitializeAsync()
		{
			// The flag is static, so one successful load serves every instance.
			if (_isInitialized)
				return;
			Stream stream = await GetResponseAsync(EInfoMethodUri);
			// On failure the flag stays false, so a later call tries again.
			if (stream == Stream.Null)
				return;
			ReadDatabaseNames(stream);
			_isInitialized = true;
		}

		private static void ReadDatabaseNames(Stream stream)
		{
			_databaseNames = XDocument.Load(stream)
				.Descendants("DbName")
				.Select(n => n.Value)
				.ToList();
		}

		private static async Task<Stream> GetResponseAsync(string uri)
		{
			HttpWebRequest request = WebRequest.CreateHttp(uri);
			HttpWebResponse response = null;
			try
			{
				// Non-success HTTP statuses and network errors surface as WebException; swallowing
				// it leaves response null, which GetStream turns into Stream.Null.
				response = (HttpWebResponse)await request.GetResponseAsync();
			}
			catch (WebException)
			{
			}

			return GetStream(response);
		}

		private static Stream GetStream(HttpWebResponse response)
		{
			// Only a 200 response yields its body; every other case yields Stream.Null, which
			// callers test for.
			return response != null && response.StatusCode == HttpStatusCode.OK
				? response.GetResponseStream()
				: Stream.Null;
		}

		public string GetArticleUri(string db, string id)
		{
			EnsureInitialized();
			// A null db becomes empty, which IsValidDatabase rejects; db "PubMed" with id "123"
			// fills the format with "pubmed" and "123".
			var databaseId = db == null ? string.Empty : db.ToLowerInvariant();
			var uri = string.Format(ArticleUriFormat, databaseId, id);
			return IsValidDatabase(databaseId) ? uri : string.Empty;
		}

		private static void EnsureInitialized()
		{
			// Fills the list only when it is null and leaves the flag alone, so a later
			// InitializeAsync can still replace the fallback.
			if (_databaseNames == null)
				_databaseNames = new List<string> {"pubmed"};
		}

		public async Task<string> GetAbstract(string id)
		{
			Stream stream = await GetResponseAsync(string.Format(EFetchMethodUri, id));
			if (stream == Stream.Null)
				return string.Empty;
			using (var reader = new StreamReader(stream))
			{
				// ConfigureAwait(false) lets the read finish off the caller's context; only the
				// string is returned from here.
				return await reader.ReadToEndAsync().ConfigureAwait(false);
			}
		}

		private static bool IsValidDatabase(string dbId)
		{
			return !string.IsNullOrEmpty(dbId) && _databaseNames.Contains(dbId);
		}
	}
}
