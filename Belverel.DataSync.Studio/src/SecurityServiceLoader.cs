/*
 * Picks a security service for a data source URL. It looks for a key file named from the URL's
 * authority, first in the per-user keys folder, then in the shared keys folder, then at a default
 * path under the common application directory. If no file is found, it returns an unkeyed
 * DefaultSecurityService. A found file is parsed as XML, and one node's attribute and text build
 * an AesDataSyncPassword.
 */
using System;
using System.IO;
using System.Xml;
using Belverel.DataSync;
using Belverel.DataSync.Interfaces;

internal sealed class SecurityServiceLoader
{
    public SecurityServiceLoader()
    {
    }

    public static IDataSourceSecurityService GetSecurityService(string url)
    {
        // A null or empty url skips both folder lookups. Otherwise url must be absolute, or new
        // Uri throws.
        if (!string.IsNullOrEmpty(url))
        {
            string str = string.Format(StringLookup.o(-85469244), FileCache.UrlToFilePath(new Uri(url).Authority));
            string text = Path.Combine(ProductInfo.UserEncryptionKeysFolder, str);
            if (File.Exists(text))
            {
                return SecurityServiceLoader.LoadSecurityService(text);
            }
            text = Path.Combine(ProductInfo.EncryptionKeysFolder, str);
            if (File.Exists(text))
            {
                return SecurityServiceLoader.LoadSecurityService(text);
            }
        }

        if (File.Exists(SecurityServiceLoader.GetDefaultKeyFilePath()))
        {
            return SecurityServiceLoader.LoadSecurityService(SecurityServiceLoader.GetDefaultKeyFilePath());
        }

        return new DefaultSecurityService();
    }

    private static IDataSourceSecurityService LoadSecurityService(string path)
    {
        // A null XmlResolver stops loading from fetching external resources such as referenced
        // DTDs.
        XmlDocument xmlDocument = new XmlDocument
        {
            XmlResolver = null
        };
        xmlDocument.Load(path);
        XmlNode xmlNode = xmlDocument.SelectSingleNode(StringLookup.o(-85470130));
        // A missing attribute gives a null key name. If no node matches, xmlNode is null and this
        // line throws.
        string keyName = xmlNode.Attributes[StringLookup.o(-85470161)]?.Value;
        string keyXml = xmlNode.InnerText;
        return new DefaultSecurityService(new AesDataSyncPassword(keyName, keyXml));
    }

    private static string GetDefaultKeyFilePath()
    {
        return Path.Combine(ProductInfo.CommonApplicationDirectory, StringLookup.o(-85470146));
    }
}
