/*
 * Checks that an XML document holds exactly one signature that verifies against an RSA key, and
 * reads typed values from its nodes; BelverelLicenseValidator calls VerifyXml before it reads
 * fields with GetVal.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace Belverel.Console.Library
{
    internal class BelverelLicenseDefault
    {
        /// <summary>
        /// Returns true only when no Result element exists, there is exactly one Signature element,
        /// and that signature checks against Key. throwException decides whether a null argument or
        /// an error during checking raises an exception or returns false.
        /// </summary>
        protected static bool VerifyXml(XmlDocument Doc, RSA Key, bool throwException)
        {
            if (Doc == null)
            {
                if (throwException) throw new ArgumentException("Doc");
                return false;
            }
            if (Key == null)
            {
                if (throwException) throw new ArgumentException("Key");
                return false;
            }

            try
            {
                if (Doc.SelectSingleNode("//Result") != null) return false;

                // Create a new SignedXml object and pass it the XML document class.
                var signedXml = new SignedXml(Doc);

                // Find the "Signature" node and create a new XmlNodeList object.
                var nodeList = Doc.GetElementsByTagName("Signature");

                // Zero Signature elements fail, and so do two or more, so only a single signature
                // is ever loaded.
                if (nodeList.Count <= 0)
                    return false;

                if (nodeList.Count >= 2)
                    return false;

                // Load the signature node.
                signedXml.LoadXml((XmlElement)nodeList[0]);

                // Check the signature and return the result.
                return signedXml.CheckSignature(Key);
            }
            catch
            {
                if (throwException)
                    throw;

                return false;
            }
        }

        protected static T GetVal<T>(XmlNode node, string name)
        {
            XmlNode tmpnode = node.SelectSingleNode(name);
            string tmp = null;

            // A missing node leaves tmp null: the string case returns null, Convert.ToInt32
            // returns 0, and DateTime.Parse throws ArgumentNullException.
            if (tmpnode != null)
                tmp = tmpnode.InnerText;

            if (typeof(T) == typeof(String))
                return (T)(object)tmp;

            if (typeof(T) == typeof(Int32))
                return (T)(object)Convert.ToInt32(tmp);

            if (typeof(T) == typeof(DateTime))
                return (T)(object)DateTime.Parse(tmp);

            return (T)(object)tmp;
        }
    }
}
