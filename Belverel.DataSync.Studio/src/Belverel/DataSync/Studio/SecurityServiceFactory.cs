/*
 * Chooses the security service for a data-source URL by looking for an XML key file. It checks the
 * per-user keys folder first, then the deployment keys folder, using a file named after the URL's
 * authority in both. Next it checks a shared Studio key file. It falls back to a
 * DefaultSecurityService created without a key.
 */
using System.IO;
using System.Xml;
using Belverel.DataSync.Interfaces;

namespace Belverel.DataSync.Studio
{
    class SecurityServiceFactory
    {
        public static IDataSourceSecurityService GetService(string url)
        {
            if (!string.IsNullOrEmpty(url))
            {
                // The authority is the host plus any non-default port; UrlToFilePath turns it into
                // a file name, and a string that is not an absolute URI makes the Uri constructor
                // throw.
                var proposedKeyFile = string.Format("{0}.key", Belverel.DataSync.Utility.FileCache.UrlToFilePath(new System.Uri(url).Authority));

                var userKeyFile = System.IO.Path.Combine(ProductInfo.UserEncryptionKeysFolder, proposedKeyFile);
                if (System.IO.File.Exists(userKeyFile))
                {
                    return GetAesService(userKeyFile);
                }

                var deploymentKeyFile = Path.Combine(ProductInfo.EncryptionKeysFolder, proposedKeyFile);
                if (File.Exists(deploymentKeyFile))
                {
                    return GetAesService(deploymentKeyFile);
                }
            }

            if (File.Exists(PreferredKeyFileName))
            {
                return GetAesService(PreferredKeyFileName);
            }

            return new DefaultSecurityService();
        }

        private static IDataSourceSecurityService GetAesService(string keyFileName)
        {
            var xmlDoc = new XmlDocument
            {
                XmlResolver = null
            };

            xmlDoc.Load(keyFileName);
            // Expects a root element named Key.
            var keyNode = xmlDoc.SelectSingleNode("Key");

            // The thumbprint attribute is optional and is null when absent; the element text
            // becomes the key passed to AesDataSyncPassword.
            var thumbprint = keyNode.Attributes["thumbprint"]?.Value;
            var keyPart1 = keyNode.InnerText;

            return new DefaultSecurityService(new AesDataSyncPassword(thumbprint, keyPart1));
        }

        private static string PreferredKeyFileName {
            get { return System.IO.Path.Combine(ProductInfo.CommonApplicationDirectory, "Belverel.DataSync.Studio.key"); }
        }
    }
}
