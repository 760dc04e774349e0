using System.Xml.Serialization;

/// <remarks/>
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
[System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
public class cancelFirmwareUpdate {
    private string statusField;
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string status { get { return this.statusField; } set { this.statusField = value; } }
}
