/*
 * XML-serializable record for one pathway, with its ID, URL, name, species and revision number.
 */
using System;
using System.Xml.Serialization;

namespace TACViewerLibrary.Graph.WikiPathways
{
	[XmlRoot(Namespace = "", IsNullable = false)]
	[Serializable]
	[XmlType(AnonymousType = true)]
	public class WikiPathwayInfo
	{
		public string ID { get; set; }
		public string URL { get; set; }
		public string Name { get; set; }
		public string Species { get; set; }
		public int Revision { get; set; }
	}
}
