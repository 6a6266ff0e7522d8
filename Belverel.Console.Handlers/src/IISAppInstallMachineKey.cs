/*
 * Holds machine-key settings: two key strings plus algorithm names that default to AES and SHA1.
 */
namespace Belverel.Console.Handlers
{
    public class IISAppInstallMachineKey
    {
        public string DecryptionKey { get; set; }
        public string ValidationKey { get; set; }
        public string Decryption { get; set; } = "AES";
        public string Validation { get; set; } = "SHA1";

        public bool IsConfigured
        {
            // A key made only of whitespace counts as set, but either key being null or empty
            // makes this false.
            get { return !string.IsNullOrEmpty(ValidationKey) && !string.IsNullOrEmpty(DecryptionKey); }
        }
    }
}
