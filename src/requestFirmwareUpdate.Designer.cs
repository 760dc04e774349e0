using System.Xml.Serialization;

/// <remarks/>
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
[System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
public class requestFirmwareUpdate {
    private string statusField;
    private string requestIdentifierField;
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string status { get { return this.statusField; } set { this.statusField = value; } }
    /// <remarks/>
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string requestIdentifier { get { return this.requestIdentifierField; } set { this.requestIdentifierField = value; } }
}
