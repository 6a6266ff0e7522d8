using System;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace Belverel.SQLTools.Explorer
{
    /// <summary>
    /// A licence held in a signed XML document: &lt;License&gt; with child elements AppID, Key,
    /// Expires, LicenseType, FingerPrint, Name and Email, and an enveloped XML signature.
    /// </summary>
    class MySignedLicense : License
    {
        /// <summary>
        /// The RSA public key (XML form) licences are signed against. None ships with this build,
        /// so no signature verifies.
        /// </summary>
        internal static string PublicKeyXml = string.Empty;

        private readonly XmlDocument _document;

        protected MySignedLicense()
        {
        }

        public MySignedLicense(string xml)
        {
            _document = new XmlDocument();
            _document.PreserveWhitespace = true;
            _document.LoadXml(xml);
        }

        /// <summary>
        /// The text of the named licence field; a missing field throws.
        /// </summary>
        public string this[string name]
        {
            get
            {
                XmlNode node = _document == null ? null : _document.DocumentElement.SelectSingleNode(name);
                if (node == null)
                    throw new ArgumentException(string.Format("The licence has no {0} field.", name), "name");
                return node.InnerText;
            }
        }

        /// <summary>
        /// True when the document carries a signature made with the private key of PublicKeyXml.
        /// </summary>
        public bool Verify()
        {
            if (_document == null || string.IsNullOrEmpty(PublicKeyXml))
                return false;

            XmlNodeList signatures = _document.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
            if (signatures.Count != 1)
                return false;

            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(PublicKeyXml);
                SignedXml signedXml = new SignedXml(_document);
                signedXml.LoadXml((XmlElement)signatures[0]);
                return signedXml.CheckSignature(rsa);
            }
        }

        public override string LicenseKey
        {
            get { return this["Key"]; }
        }

        /// <summary>
        /// Whether the command may be used under this licence; every command by default.
        /// </summary>
        public virtual bool IsAvailable(MenuActionCommand command)
        {
            return true;
        }

        public override void Dispose()
        {
        }
    }
}
