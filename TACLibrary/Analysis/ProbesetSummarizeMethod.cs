using System.IO;
using System.Xml.Linq;

namespace TACLibrary.Analysis
{
	/// <summary>
	/// The probe-set summarization method of the analysis (part summarize_method.xml:
	/// &lt;SummarizeMethod name="RMA"/&gt;).
	/// </summary>
	public class ProbesetSummarizeMethod
	{
		public string Name { get; private set; }

		/// <summary>The method, or null when the part names none.</summary>
		public static ProbesetSummarizeMethod ReadFromStream(Stream stream)
		{
			using (stream)
			{
				string name = (string)XDocument.Load(stream).Root.Attribute("name");
				return string.IsNullOrEmpty(name) ? null : new ProbesetSummarizeMethod { Name = name };
			}
		}
	}
}
