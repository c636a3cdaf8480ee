/*
 * Tests the WikiPathways listing and its on-disk cache against a temporary folder. Each test
 * writes GPML files into a served organism subfolder, sets the WIKIPATHWAYS_FOLDER environment
 * variable to that folder to list online or clears it to list offline, and checks the CacheState
 * of each listed pathway as documents are read, revised, removed and deleted. Reading a document
 * through PathwayDocumentReader moves a listed entry from NotLoaded to New, and an offline listing
 * then shows it as Ok. The last test reaches the metrics writer by reflection and compares its
 * semicolon CSV output with its tab-separated output.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using GPML;
using Pathways;
using TACViewerLibrary.Graph.WikiPathways.Cache;
using Xunit;

namespace TACViewer.Tests
{
	/// <summary>
	/// The WikiPathways view's listing, cache and metrics export, on a local folder served by the
	/// stand-in WikiPathways client (WIKIPATHWAYS_FOLDER).
	/// </summary>
	public class PathwayTests : IDisposable
	{
		private const string Organism = "Homo sapiens";
		private const string Gpml =
			"<Pathway xmlns='http://pathvisio.org/GPML/2013a' Name='Test pathway' Organism='Homo sapiens'>" +
			"<DataNode TextLabel='TP53' GraphId='a' Type='GeneProduct'><Graphics CenterX='100' CenterY='50' Width='80' Height='20'/><Xref Database='Entrez Gene' ID='7157'/></DataNode>" +
			"<DataNode TextLabel='Glucose' GraphId='b' Type='Metabolite'><Graphics CenterX='200' CenterY='50' Width='80' Height='20'/><Xref Database='HMDB' ID='HMDB0000122'/></DataNode>" +
			"</Pathway>";

		/// <summary>
		/// Each test instance gets its own root folder, and xUnit creates a new instance per test,
		/// so tests share no served or cached files.
		/// </summary>
		private readonly string _root = Path.Combine(Path.GetTempPath(), "pathways_" + Guid.NewGuid().ToString("N"));
		private readonly string _served;
		private readonly string _cache;

		public PathwayTests()
		{
			_served = Path.Combine(_root, "served");
			_cache = Path.Combine(_root, "cache");
			// The served layout has one subfolder per organism name, and the listing for Organism
			// reads the files in that subfolder.
			Directory.CreateDirectory(Path.Combine(_served, Organism));
			Directory.CreateDirectory(_cache);
		}

		public void Dispose()
		{
			// The environment variable is process-wide, so it is cleared here before the next test
			// runs; the recursive delete removes both the served files and the cached files.
			Environment.SetEnvironmentVariable("WIKIPATHWAYS_FOLDER", null);
			Directory.Delete(_root, true);
		}

		private void Serve(string fileName)
		{
			File.WriteAllText(Path.Combine(_served, Organism, fileName), Gpml);
		}

		private async Task<CachedPathwayInfo[]> List(bool online)
		{
			// Setting the variable to null removes it, so the listing works offline. A new source
			// is built on each call, and the listed items are cast to CachedPathwayInfo so that
			// their cache state can be read.
			Environment.SetEnvironmentVariable("WIKIPATHWAYS_FOLDER", online ? _served : null);
			return (await new WikiPathwaysInfoSource(_cache, Organism).ListPathwaysAsync()).Cast<CachedPathwayInfo>().ToArray();
		}

		[Fact]
		public async Task ServedPathwayIsListedCachedOnFirstReadAndListedOfflineFromTheCache()
		{
			// The ID (WP1) and revision (5) that the listing reports match the last two parts of
			// this file name.
			Serve("Hs_Test_pathway_WP1_5.gpml");

			CachedPathwayInfo listed = (await List(true)).Single();
			Assert.Equal(new object[] { "WP1", "Test pathway", 5, CacheState.NotLoaded }, new object[] { listed.Id, listed.Name, listed.Revision, listed.State });

			// The two data nodes give the gene symbols in document order. After this read, the
			// same listed object reports New.
			PathwayDocumentInfo info = await new PathwayDocumentReader(listed).ReadDocumentInfoAsync();
			Assert.Equal(new[] { "TP53", "Glucose" }, info.GeneSymbols.Select(s => s.Name));
			Assert.Contains("Entrez Gene", info.GeneSymbols[0].DataBases);
			Assert.Equal(CacheState.New, listed.State);

			// Offline, the entry is listed from the cache as Ok, and its bytes equal the served
			// GPML.
			CachedPathwayInfo cached = (await List(false)).Single();
			Assert.Equal(new object[] { "WP1", CacheState.Ok }, new object[] { cached.Id, cached.State });
			Assert.Equal(Gpml, System.Text.Encoding.UTF8.GetString(await cached.Source.GetPathwayAsync()));
		}

		[Fact]
		public async Task NewerServedRevisionIsOutdatedAndUnservedCachedPathwayIsDeleted()
		{
			Serve("Hs_Test_pathway_WP1_5.gpml");
			await new PathwayDocumentReader((await List(true)).Single()).ReadDocumentInfoAsync();

			// Renaming the file to revision 6 makes the served revision newer than the cached
			// revision 5, so the cached entry becomes Outdated.
			File.Move(Path.Combine(_served, Organism, "Hs_Test_pathway_WP1_5.gpml"), Path.Combine(_served, Organism, "Hs_Test_pathway_WP1_6.gpml"));
			Assert.Equal(CacheState.Outdated, (await List(true)).Single().State);

			// Once no file is served, the cached pathway is still listed, but marked Deleted.
			File.Delete(Path.Combine(_served, Organism, "Hs_Test_pathway_WP1_6.gpml"));
			Assert.Equal(CacheState.Deleted, (await List(true)).Single().State);
		}

		[Fact]
		public async Task DeletedPathwayIsGoneWhenTheCacheIsReopened()
		{
			Serve("Hs_Test_pathway_WP1_5.gpml");
			await new PathwayDocumentReader((await List(true)).Single()).ReadDocumentInfoAsync();

			(await List(true)).Single().Delete();

			// The Delete call above removes the entry from the cache, so the offline listing here
			// finds nothing.
			Assert.Empty(await List(false));
		}

		[Fact]
		public async Task PathwaysWhoseNamesShareTheTextBeforeADotAreCachedApart()
		{
			// The two names differ only after their first dot ("Signaling 2" then ".0 of WP1" or
			// ".0 of WP2"). Both must end up as separate cached entries, each holding GPML that
			// contains its own name.
			foreach (string id in new[] { "WP1", "WP2" })
				File.WriteAllText(Path.Combine(_served, Organism, "Hs_" + id + "_1.gpml"), Gpml.Replace("Test pathway", "Signaling 2.0 of " + id));
			foreach (CachedPathwayInfo listed in await List(true))
				await new PathwayDocumentReader(listed).ReadDocumentInfoAsync();

			CachedPathwayInfo[] cached = await List(false);
			Assert.Equal(2, cached.Length);
			foreach (CachedPathwayInfo pathway in cached)
				Assert.Contains(pathway.Name, System.Text.Encoding.UTF8.GetString(await pathway.Source.GetPathwayAsync()));
		}

		[Fact]
		public async Task UnknownOrganismEndsInitializationWithAnErrorAndNoPathways()
		{
			// Only a Homo sapiens subfolder exists in the served folder, so Mus musculus is not
			// found.
			Environment.SetEnvironmentVariable("WIKIPATHWAYS_FOLDER", _served);
			var source = new WikiPathwaysInfoSource(_cache, "Mus musculus");
			InitializationEventArgs result = null;
			// The handler is attached before listing because the listing is what raises
			// EndInitialize with the result.
			source.EndInitialize += (s, e) => result = e;

			Assert.Empty(await source.ListPathwaysAsync());
			// The error comes back through InitializationException rather than being thrown, and
			// the listing is empty.
			Assert.False(result.IsOffline || result.IsSuccess);
			Assert.IsType<WikiPathwaysInfoSource.OrganismNotFoundException>(result.InitializationException);
		}

		[Theory]
		[InlineData("metrics.csv", "\"Pathway\";\"#Total\";\"#Up\";\"Up List\";\"#Down\";\"Down List\";\"Significance\";\"p-value\"", "\"Apoptosis\";\"3\";\"2\";\"TP53,BAX\";\"1\";\"BCL2\";\"2.35\";\"0.004500\"")]
		[InlineData("metrics.txt", "Pathway\t#Total\t#Up\tUp List\t#Down\tDown List\tSignificance\tp-value", "Apoptosis\t3\t2\tTP53,BAX\t1\tBCL2\t2.35\t0.004500")]
		public void MetricsAreWrittenAsCsvOrTsvByExtension(string fileName, string header, string row)
		{
			string file = Path.Combine(_root, fileName);
			// The writer type is loaded by its full name and each step is invoked by name.
			// CreateWriter chooses CSV or tab-separated output from the file extension.
			Type writerType = typeof(WikiPathwaysInfoSource).Assembly.GetType("TACViewerLibrary.Graph.WikiPathways.Export.PathwayMetrixWriter");
			object writer = writerType.GetMethod("CreateWriter").Invoke(null, new object[] { file });
			// A null argument makes the call with no parameters.
			Action<string, object> call = (name, argument) => writer.GetType().GetMethod(name).Invoke(writer, argument == null ? null : new[] { argument });

			call("BeginWrite", null);
			call("StartRow", null);
			call("WriteName", "Apoptosis");
			call("WriteTotalSets", 3);
			call("WriteUpSetsCount", 2);
			call("WriteUpSets", new[] { "TP53", "BAX" });
			call("WriteDownSetsCount", 1);
			call("WriteDownSets", new[] { "BCL2" });
			// In both formats, a significance of 2.3468 is written as 2.35 and a p-value of 0.0045
			// as 0.004500.
			call("WriteSignificance", 2.3468f);
			call("WritePValue", 0.0045);
			call("EndRow", null);
			call("EndWrite", null);

			// The CSV form quotes every field and separates fields with semicolons; the .txt form
			// uses tabs and no quotes. In both forms, the up and down lists are joined with
			// commas.
			Assert.Equal(new[] { header, row }, File.ReadAllLines(file));
		}
	}
}
