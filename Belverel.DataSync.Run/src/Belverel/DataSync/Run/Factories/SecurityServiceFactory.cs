/*
 * Chooses the data source security service. When Key.xml exists in the common application
 * directory, its key settings build an AES-backed service; otherwise a DefaultSecurityService
 * without a cipher is returned.
 */
using System.IO;
using System.Xml;
using Belverel.DataSync.Interfaces;


namespace Belverel.DataSync.Run.Factories
{
    class SecurityServiceFactory
    {
        private static string PreferredKeyFileName => Path.Combine(ProductInfo.CommonApplicationDirectory, @"Key.xml");

        public static IDataSourceSecurityService GetService()
        {
            return File.Exists(PreferredKeyFileName) ? GetAesService(PreferredKeyFileName) : new DefaultSecurityService();
        }

        static IDataSourceSecurityService GetAesService(string keyFileName)
        {
            // A null XmlResolver keeps the loader from fetching external resources referenced by
            // the file.
            var paramXml = new XmlDocument() { XmlResolver = null };
            paramXml.Load(keyFileName);
            // A missing /CipherService/Key element leaves element null and throws on the next
            // line; a missing Encoding attribute just yields a null encoding.
            var element = paramXml.SelectSingleNode(@"/CipherService/Key");
            var encoding = element.Attributes[@"Encoding"]?.Value;
            var key = element.InnerText;

            var crypto = new AesDataSyncPassword(encoding, key);

            return new DefaultSecurityService(crypto);
        }
    }
}
