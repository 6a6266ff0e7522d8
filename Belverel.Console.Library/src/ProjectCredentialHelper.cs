/*
 * Converts project credentials to and from a single Credentials XML element. GetCredentialXml
 * writes the user name, the domain and a password encrypted by the given ISecurityService.
 * GetCredentials reads those attributes back from the first element named Credentials, in any
 * letter case, and leaves the password as stored, so it is still encrypted if it came from
 * GetCredentialXml.
 */
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;
using System;
using System.IO;
using System.Security;
using System.Xml;

namespace Belverel.Console.Library
{
    public static class ProjectCredentialHelper
    {
        /// <summary>
        /// Null or empty input, or XML without a Credentials element, returns a new
        /// ProjectCredential that parsing never touched.
        /// </summary>
        public static ProjectCredential GetCredentials(string credentials)
        {
            var cred = new ProjectCredential();

            if (!string.IsNullOrEmpty(credentials))
            {
                using (var xml = new StringReader(credentials))
                {
                    // DTDs are ignored and no resolver is set, so external entities named in the
                    // input are not fetched.
                    var r = new XmlTextReader(xml) { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };

                    while (r.Read())
                    {
                        if (r.NodeType != XmlNodeType.Element) continue;

                        if (!r.Name.Equals("Credentials", StringComparison.OrdinalIgnoreCase)) continue;

                        cred.UserName = XmlHelper.GetAttributeVal<string>(r, "username");
                        cred.Domain = XmlHelper.GetAttributeVal<string>(r, "domain");
                        cred.Password = XmlHelper.GetAttributeVal<string>(r, "password");

                        break;
                    }
                }
            }

            return cred;
        }

        public static string GetCredentialXml(ISecurityService securityService, ProjectCredential credentials)
        {
            // The user name and domain are XML-escaped so that quotes, ampersands and angle brackets
            // round-trip through GetCredentials.
            return $"<Credentials username=\"{SecurityElement.Escape(credentials.UserName)}\" domain=\"{SecurityElement.Escape(credentials.Domain)}\" password=\"{securityService.EncryptString(credentials.Password)}\" />";
        }
    }
}
