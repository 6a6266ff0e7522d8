namespace Belverel.BDC.Studio.ActivationWS {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.1433")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://belverel.net/webservices/")]
    public enum KeyType {
        None,
        Trial,
        Full,
        Site,
        Free,
    }
}
