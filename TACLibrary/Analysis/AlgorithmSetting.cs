using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace TACLibrary.Analysis
{
	/// <summary>
	/// Algorithm settings of a result (part algorithm_settings.xml):
	/// <code>
	/// &lt;AlgorithmSetting geneUseFDR="false" exonUseFDR="false" [eventAlgorithmOption="Cosi"]&gt;
	///   &lt;Parameter key="geneFCCutoff" name="Fold Change &lt; -{0} or Fold Change &gt; {0}" type="float" value="2"/&gt;
	///   …
	/// &lt;/AlgorithmSetting&gt;
	/// </code>
	/// The cut-offs come from the parameters geneFCCutoff, genePCutoff, geneFDRCutoff, exonSICutoff,
	/// exonPCutoff and exonFDRCutoff (English-format numbers; a missing one is 2 for fold change and
	/// splicing index, 0.05 for p-values). eventAlgorithmOption is an <see cref="EventAlgorithmOption"/>
	/// name; without it the result has no event columns.
	/// </summary>
	public class AlgorithmSetting
	{
		internal const string PartName = "algorithm_settings.xml";

		private readonly bool _hasEventAlgorithm;

		private AlgorithmSetting(XElement root)
		{
			Parameters = root.Elements("Parameter").ToDictionary(
				p => (string)p.Attribute("key"),
				p => new TACAlgorithmParameter((string)p.Attribute("name"), (string)p.Attribute("type"), (string)p.Attribute("value")));
			GeneUseFDR = (bool?)root.Attribute("geneUseFDR") ?? false;
			ExonUseFDR = (bool?)root.Attribute("exonUseFDR") ?? false;
			string option = (string)root.Attribute("eventAlgorithmOption");
			_hasEventAlgorithm = option != null;
			if (_hasEventAlgorithm)
			{
				EventAlgorithmOption = (EventAlgorithmOption)Enum.Parse(typeof(EventAlgorithmOption), option, true);
			}
			GeneFCCutOff = GetFloat("geneFCCutoff", 2f);
			GenePCutOff = GetFloat("genePCutoff", 0.05f);
			GenePFDRCutOff = GetFloat("geneFDRCutoff", 0.05f);
			ExonSICutOff = GetFloat("exonSICutoff", 2f);
			ExonPCutOff = GetFloat("exonPCutoff", 0.05f);
			ExonPFDRCutOff = GetFloat("exonFDRCutoff", 0.05f);
		}

		/// <summary>Parameters by key (e.g. "geneFCCutoff", "limma_anova_method").</summary>
		public IDictionary<string, TACAlgorithmParameter> Parameters { get; }

		/// <summary>Whether the gene-level p-value filter uses the FDR-adjusted p-value.</summary>
		public bool GeneUseFDR { get; }

		/// <summary>Whether the exon-level p-value filter uses the FDR-adjusted p-value.</summary>
		public bool ExonUseFDR { get; }

		public float GeneFCCutOff { get; }
		public float GenePCutOff { get; }
		public float GenePFDRCutOff { get; }
		public float ExonSICutOff { get; }
		public float ExonPCutOff { get; }
		public float ExonPFDRCutOff { get; }

		public EventAlgorithmOption EventAlgorithmOption { get; }

		/// <summary>
		/// pj_table keys of the event name (string), event score (float) and event id (int)
		/// columns of the event algorithm: "event_name_as", "event_score_as" and "event_id_as"
		/// prefixed "cosi_" for Cosi, "mxe_" for MXE, "pointer_" for the transcript-level algorithm
		/// only and nothing for the exon-level algorithm only. All null when the result has no event
		/// algorithm.
		/// </summary>
		public void GetEventAlgorithmColumnKeys(out string eventNameColKey, out string eventScoreColKey, out string eventIDColKey)
		{
			eventNameColKey = eventScoreColKey = eventIDColKey = null;
			if (!_hasEventAlgorithm)
			{
				return;
			}
			string prefix;
			switch (EventAlgorithmOption)
			{
				case EventAlgorithmOption.Cosi: prefix = "cosi_"; break;
				case EventAlgorithmOption.MXE: prefix = "mxe_"; break;
				case EventAlgorithmOption.Transcript_Level_Algorithm_Only: prefix = "pointer_"; break;
				default: prefix = string.Empty; break;
			}
			eventNameColKey = prefix + "event_name_as";
			eventScoreColKey = prefix + "event_score_as";
			eventIDColKey = prefix + "event_id_as";
		}

		internal static AlgorithmSetting Read(Stream stream)
		{
			return new AlgorithmSetting(XDocument.Load(stream).Root);
		}

		private float GetFloat(string key, float defaultValue)
		{
			TACAlgorithmParameter p;
			return Parameters.TryGetValue(key, out p) ? Utils.ParseFloat_EN(p.CurrentValue) ?? defaultValue : defaultValue;
		}
	}
}
