using TACResources;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Net;

namespace TACViewerLibrary.Sequence {

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute("DASDNA", Namespace="", IsNullable=false)]
    public class DASDNA {
        
        private SEQUENCE[] sEQUENCEField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("SEQUENCE")]
        public SEQUENCE[] SEQUENCE {
            get {
                return this.sEQUENCEField;
            }
            set {
                this.sEQUENCEField = value;
            }
        }


        private const string UrlBase = @"http://genome.ucsc.edu/cgi-bin/das/{0}/dna?{1}";
        private const string SegmentSep = ";";
        private const string SegmentBase = "segment=chr{0}:{1},{2}";

        public static SEQUENCE[] GetTargetSequences(string genome, List<SegmentPosition> positions, WebClient webClient)
        {
            var segmentString = string.Empty;
            foreach (var seg in positions)
            {
                if(!string.IsNullOrEmpty(segmentString)) segmentString += SegmentSep;
                segmentString += string.Format(SegmentBase, seg.Chr, seg.Start, seg.Stop);
            }
            var url = string.Format(UrlBase, genome, segmentString);
            using (Stream dasStream = webClient.OpenRead(url)) {
                var serializer = new XmlSerializer(typeof(DASDNA)) ;
                var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
                DASDNA dasContent;
                using (var xmlReader = XmlReader.Create(dasStream, readerSettings)) {
                    dasContent = (DASDNA)serializer.Deserialize(xmlReader);
                }
                dasStream.Close();
                return dasContent.SEQUENCE;
            }
        }

        public static string GetDNASequence(SEQUENCE seq) {
            if(seq!=null && seq.DNA!=null) {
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
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute("SEQUENCE", Namespace="", IsNullable=false)]
    public class SEQUENCE {
        
        private DNA dNAField;
        
        private string idField;
        
        private string startField;
        
        private string stopField;
        
        private string versionField;
        
        /// <remarks/>
        public DNA DNA {
            get {
                return this.dNAField;
            }
            set {
                this.dNAField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string start {
            get {
                return this.startField;
            }
            set {
                this.startField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string stop {
            get {
                return this.stopField;
            }
            set {
                this.stopField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute("DNA", Namespace="", IsNullable=false)]
    public class DNA {
        
        private string lengthField;
        
        private string valueField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string length {
            get {
                return this.lengthField;
            }
            set {
                this.lengthField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }

    public class SegmentPosition
    {
        public string Chr { get; set; }
        public ulong Start { get; set; }
        public ulong Stop { get; set; }

        public SegmentPosition() {
         
        }

        public SegmentPosition(string chr, ulong start, ulong stop) {
            Chr = chr;
            Start = start;
            Stop = stop;
        }
    }


}
