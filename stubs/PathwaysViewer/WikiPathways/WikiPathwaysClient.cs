// Replacement for the outside library WikiPathways (the web-service client, assembly
// PathwaysViewer): only the members the project calls, written from the callers. This stand-in
// serves the .gpml files of a local folder instead of the web service: the folder named by the
// environment variable WIKIPATHWAYS_FOLDER holds one sub-folder per organism (e.g. "Homo sapiens").
// A file named like the service's downloads, "<anything>_<WPid>_<revision>.gpml", gives the
// pathway id and revision; any other file name is the id, with revision 0.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;
using WikiPathways.Client;

namespace WikiPathways
{
	/// <summary>
	/// Formats a pathway can be served in.
	/// </summary>
	public enum PathwayFormat
	{
		Gpml
	}

	/// <summary>
	/// A pathway as the service lists it.
	/// </summary>
	public sealed class PathwayInfo
	{
		public string Id { get; internal set; }
		public string Name { get; internal set; }
		public string Url { get; internal set; }
		public string Species { get; internal set; }
		public int Revision { get; internal set; }
	}

	/// <summary>
	/// The service: online while its folder exists.
	/// </summary>
	public sealed class WikiPathwaysClient
	{
		private readonly PathwayFolder _folder = new PathwayFolder(Environment.GetEnvironmentVariable(PathwayFolder.FolderVariable));

		public Task<bool> IsOnline()
		{
			return Task.FromResult(_folder.Exists);
		}

		public Task<string[]> ListOrganismsAsync()
		{
			return Task.Run(() => _folder.ListOrganisms());
		}

		public Task<PathwayInfo[]> ListPathwaysAsync(string organism)
		{
			return Task.Run(() => _folder.ListPathways(organism));
		}

		/// <summary>
		/// The pathway's current GPML, or no bytes when the service has no such pathway.
		/// </summary>
		public Task<byte[]> GetPathwayAsAsync(string id, int revision, PathwayFormat format)
		{
			return Task.Run(() => _folder.GetPathway(id));
		}
	}

	/// <summary>
	/// Organism names the service knows.
	/// </summary>
	public static class WikiPathwaysServiceMethods
	{
		private static readonly Dictionary<string, string> Organisms = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
		{
			{ "Human", "Homo sapiens" },
			{ "Mouse", "Mus musculus" },
			{ "Rat", "Rattus norvegicus" },
			{ "Zebrafish", "Danio rerio" },
			{ "Fruit fly", "Drosophila melanogaster" },
			{ "Worm", "Caenorhabditis elegans" },
			{ "Yeast", "Saccharomyces cerevisiae" },
			{ "Chicken", "Gallus gallus" },
			{ "Cow", "Bos taurus" },
			{ "Dog", "Canis familiaris" },
			{ "Pig", "Sus scrofa" },
			{ "Arabidopsis", "Arabidopsis thaliana" },
			{ "Rice", "Oryza sativa" }
		};

		/// <summary>
		/// Accepts a common or Latin name and gives the Latin name the service uses.
		/// </summary>
		public static bool IsOrganismSupported(string organism, out string bridgeDbOrganism)
		{
			string latin;
			bridgeDbOrganism = Organisms.TryGetValue(organism, out latin) ? latin
				: Organisms.Values.FirstOrDefault(v => string.Equals(v, organism, StringComparison.OrdinalIgnoreCase));
			return bridgeDbOrganism != null;
		}
	}
}

namespace WikiPathways.Client
{
	/// <summary>
	/// The local folder the stand-in service serves.
	/// </summary>
	internal sealed class PathwayFolder
	{
		public const string FolderVariable = "WIKIPATHWAYS_FOLDER";
		private static readonly Regex IdAndRevision = new Regex(@"_(WP\d+)_(\d+)$");
		private readonly string _root;

		public PathwayFolder(string root)
		{
			_root = root;
		}

		public bool Exists => !string.IsNullOrEmpty(_root) && Directory.Exists(_root);

		public string[] ListOrganisms()
		{
			return Directory.GetDirectories(_root).Select(Path.GetFileName).ToArray();
		}

		public PathwayInfo[] ListPathways(string organism)
		{
			return Files(organism).Select(f => ReadInfo(f, organism)).ToArray();
		}

		public byte[] GetPathway(string id)
		{
			string file = ListOrganisms().SelectMany(Files).FirstOrDefault(f => IdOf(f) == id);
			return file == null ? new byte[0] : File.ReadAllBytes(file);
		}

		private IEnumerable<string> Files(string organism)
		{
			string folder = Path.Combine(_root, organism);
			return Directory.Exists(folder) ? Directory.GetFiles(folder, "*.gpml") : new string[0];
		}

		private static string IdOf(string file)
		{
			string name = Path.GetFileNameWithoutExtension(file);
			Match match = IdAndRevision.Match(name);
			return match.Success ? match.Groups[1].Value : name;
		}

		/// <summary>
		/// Id and revision from the file name, name and species from the GPML root element.
		/// </summary>
		private static PathwayInfo ReadInfo(string file, string organism)
		{
			string name = Path.GetFileNameWithoutExtension(file);
			Match match = IdAndRevision.Match(name);
			using (XmlReader reader = XmlReader.Create(file))
			{
				reader.MoveToContent();
				return new PathwayInfo
				{
					Id = IdOf(file),
					Revision = match.Success ? int.Parse(match.Groups[2].Value) : 0,
					Url = new Uri(Path.GetFullPath(file)).AbsoluteUri,
					Name = reader.GetAttribute("Name") ?? name,
					Species = reader.GetAttribute("Organism") ?? organism
				};
			}
		}
	}
}
