using System.Xml.Serialization;
using NationalInstruments.Config.FirmwareUpdater.Resources;

namespace NationalInstruments.Config.FirmwareUpdater.Models {
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    public class firmwareUpdateState {
        private firmwareUpdateStateFirmwareVersion versionField;
        private firmwareUpdateStateProgress progressField;
        private string stateField;
        private string statusField;
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("version", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public firmwareUpdateStateFirmwareVersion version { get { return this.versionField; } set { this.versionField = value; } }
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("progress", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public firmwareUpdateStateProgress progress { get { return this.progressField; } set { this.progressField = value; } }
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string state { get { return this.stateField; } set { this.stateField = value; } }
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string status { get { return this.statusField; } set { this.statusField = value; } }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class firmwareUpdateStateFirmwareVersion {
        private string nameField;
        private string versionField;
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string name { get { return this.nameField; } set { this.nameField = value; } }
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string version { get { return parseVersion(this.versionField); } set { this.versionField = value; } }
        private string parseVersion(string palStyleVersion) {
            if (palStyleVersion == "simulated") return StringLibrary.VersionNotAvailable;
            uint number = uint.Parse(palStyleVersion.Substring(2), System.Globalization.NumberStyles.AllowHexSpecifier);
            uint major = (255 & (number >> 24));
            uint minor = (15 & (number >> 20));
            uint increment = (15 & (number >> 16));
            uint identifier = (3 & (number >> 14));
            uint build = (16383 & number);
            char identifierChar;
            switch (identifier) {
                case 0: identifierChar = 'd'; break;
                case 1: identifierChar = 'a'; break;
                case 2: identifierChar = 'b'; break;
                case 3: identifierChar = 'f'; break;
                default: identifierChar = 'x'; break;
            }
            return string.Format("{0}.{1}.{2}{3}{4}", major, minor, increment, identifierChar, build);
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    public class firmwareUpdateStateProgress {
        private string byteField;
        private string ofField;
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string @byte { get { return this.byteField; } set { this.byteField = value; } }
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string of { get { return this.ofField; } set { this.ofField = value; } }
    }
}
