using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Xml.Serialization;

namespace TACViewerLibrary.AltSplice.Sequence
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute("DASDNA", Namespace = "", IsNullable = false)]
    public partial class DASDNA
    {
        private SEQUENCE[] sEQUENCEField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("SEQUENCE")]
        public SEQUENCE[] SEQUENCE
        {
            get
            {
                return this.sEQUENCEField;
            }
            set
            {
                this.sEQUENCEField = value;
            }
        }

        private const string UrlBase = "http://genome.ucsc.edu/cgi-bin/das/{0}/dna?{1}";
        private const string SegmentBase = "segment=chr{0}:{1},{2}";
        private const string SegmentSep = ";";

        public static SEQUENCE[] GetTargetSequences(string genome, List<SegmentPosition> positions, WebClient webClient)
        {
            string segment = string.Empty;

            foreach (SegmentPosition psr in positions)
            {
                if(!string.IsNullOrEmpty(segment))
                {
                    segment += SegmentSep;
                }
                segment += string.Format(SegmentBase, psr.Chr, psr.Start, psr.Stop);
            }

            string url = string.Format(UrlBase, genome, segment);

            using (Stream stream = webClient.OpenRead(new Uri(url)))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(DASDNA));
                DASDNA result = serializer.Deserialize(stream) as DASDNA;
                stream.Close();

                return result.SEQUENCE;
            }
        }

        public static string GetDNASequence(SEQUENCE seq)
        {
            if (seq != null && seq.DNA != null)
            {
                return seq.DNA.Value.Replace("\n", string.Empty).Trim();
            }
            return string.Empty;
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute("SEQUENCE", Namespace = "", IsNullable = false)]
    public partial class SEQUENCE
    {
        private DNA dNAField;

        private string idField;

        private string startField;

        private string stopField;

        private string versionField;

        /// <remarks/>
        public DNA DNA
        {
            get
            {
                return this.dNAField;
            }
            set
            {
                this.dNAField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string id
        {
            get
            {
                return this.idField;
            }
            set
            {
                this.idField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string start
        {
            get
            {
                return this.startField;
            }
            set
            {
                this.startField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string stop
        {
            get
            {
                return this.stopField;
            }
            set
            {
                this.stopField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string version
        {
            get
            {
                return this.versionField;
            }
            set
            {
                this.versionField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute("DNA", Namespace = "", IsNullable = false)]
    public partial class DNA
    {
        private string lengthField;

        private string valueField;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string length
        {
            get
            {
                return this.lengthField;
            }
            set
            {
                this.lengthField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value
        {
            get
            {
                return this.valueField;
            }
            set
            {
                this.valueField = value;
            }
        }
    }
}
