using System;
using System.Linq;
using System.Xml;

namespace Belverel.DataSync
{
    /// <summary>
    /// What a hand-written SharePoint SOAP client answers: the element the call returned (Lists, List, listitems,
    /// Results, Views), as a generated proxy hands it back. Mono's client gives the ...Result wrapper around it.
    /// </summary>
    internal static class SoapAnswer
    {
        internal static XmlNode Of(object[] results)
        {
            var node = (XmlNode)results[0];

            if (node != null && node.LocalName.EndsWith("Result", StringComparison.Ordinal))
                return node.ChildNodes.OfType<XmlElement>().FirstOrDefault();

            return node;
        }
    }
}
