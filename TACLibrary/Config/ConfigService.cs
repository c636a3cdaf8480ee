using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace TACLibrary.Config
{
	/// <summary>
	/// Application-wide settings, kept in "settings.xml" under the user's application data folder
	/// (subfolder "TACViewer"). Values are stored like <see cref="ViewerSetting"/> values (a section is a
	/// sub-config); the recent-results list is kept as &lt;RecentAnalysisResult&gt; elements.
	/// </summary>
	public class ConfigService
	{
		private const int MaxRecentResults = 10;
		private const string RecentElement = "RecentAnalysisResult";

		private static readonly Lazy<ConfigService> _instance = new Lazy<ConfigService>(() => new ConfigService());

		private readonly string _folder;
		private readonly string _filePath;
		private readonly ViewerSetting _values;
		private XElement[] _recent;

		private ConfigService()
		{
			_folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TACViewer");
			_filePath = Path.Combine(_folder, "settings.xml");
			if (File.Exists(_filePath))
			{
				var root = XElement.Load(_filePath);
				_values = ViewerSetting.FromXml(root);
				_recent = root.Elements(RecentElement).ToArray();
			}
			else
			{
				_values = new ViewerSetting();
				_recent = new XElement[0];
			}
		}

		public static ConfigService Instance
		{
			get { return _instance.Value; }
		}

		/// <summary>Folder of the library files (map, cytobands, annotation CSVs and their configs).</summary>
		public string LibraryPath
		{
			get { return _values.Get("LibraryPath", Path.Combine(_folder, "Library")); }
		}

		/// <summary>Default folder for analysis results.</summary>
		public string AnalysisResultsDirectory
		{
			get { return _values.Get("AnalysisResultsDirectory", Path.Combine(_folder, "Results")); }
		}

		/// <summary>Folder of the cached pathway files.</summary>
		public string PathwayPath
		{
			get { return _values.Get("PathwayPath", Path.Combine(_folder, "Pathways")); }
		}

		/// <summary>
		/// Full path of a library file (rooted names are kept as they are); with
		/// <paramref name="mustExist"/>, a missing file throws <see cref="FileNotFoundException"/>.
		/// </summary>
		public string GetLibraryFilePath(string fileName, bool mustExist)
		{
			var path = Path.Combine(LibraryPath, fileName);
			if (mustExist && !File.Exists(path))
			{
				throw new FileNotFoundException($"The library file \"{fileName}\" was not found in the library folder \"{LibraryPath}\".", path);
			}
			return path;
		}

		/// <summary>
		/// The annotation level of an annotation CSV, taken from its file name "&lt;array&gt;.….&lt;type&gt;.csv"
		/// (e.g. "transcript" or "probeset").
		/// </summary>
		public string GetAnnotationFileType(string annotationFilePath)
		{
			var name = Path.GetFileNameWithoutExtension(annotationFilePath);
			return name.Substring(name.LastIndexOf('.') + 1);
		}

		/// <summary>The column configuration of an annotation type: "&lt;type&gt;.annotation_config.xml" in the library folder.</summary>
		public string GetAnnotationConfigFilePath(string annotationFileType)
		{
			return Path.Combine(LibraryPath, annotationFileType + ".annotation_config.xml");
		}

		/// <summary>A stored bool; <paramref name="section"/> null means the top level.</summary>
		public bool GetConfigValueBool(string key, string section, bool defaultValue)
		{
			return (section == null ? _values : _values.GetSubConfig(section)).Get(key, defaultValue);
		}

		/// <summary>Stores a top-level value and writes the settings file.</summary>
		public void SetConfigValue<T>(string key, T value)
		{
			_values.Set(key, value);
			Write();
		}

		/// <summary>A web client that goes through the system proxy with the user's credentials.</summary>
		public WebClient GetWebClient()
		{
			var client = new WebClient();
			client.Proxy = WebRequest.GetSystemWebProxy();
			client.Proxy.Credentials = CredentialCache.DefaultCredentials;
			return client;
		}

		/// <summary>Puts the result first in the recent-results list (at most 10, one entry per path) and writes the settings file.</summary>
		public void AddToRecentAnalysisResults(string filePath, DateTime created, string arrayType, string analysisTypeName, string[] factorNames)
		{
			var entry = new XElement(RecentElement,
				new XAttribute("path", filePath),
				new XAttribute("created", created.ToString("o", CultureInfo.InvariantCulture)),
				new XAttribute("arrayType", arrayType ?? string.Empty),
				new XAttribute("analysisType", analysisTypeName ?? string.Empty),
				new XAttribute("factors", string.Join(";", factorNames ?? new string[0])));
			lock (_values)
			{
				_recent = new[] { entry }
					.Concat(_recent.Where(e => !string.Equals((string)e.Attribute("path"), filePath, StringComparison.OrdinalIgnoreCase)))
					.Take(MaxRecentResults).ToArray();
			}
			Write();
		}

		private void Write()
		{
			lock (_values)
			{
				var root = _values.WriteXml(new XElement("Settings"));
				root.Add(_recent);
				Directory.CreateDirectory(_folder);
				root.Save(_filePath);
			}
		}
	}
}
