/*
 * Holds a certificate's name and thumbprint as two settable string properties.
 */
namespace Belverel.DataSync.Studio.Actions
{
    class ActionToolsEncryptionKeyCertificates
    {
        public string Name { get; set; }

        public string Thumbprint { get; set; }
    }
}
