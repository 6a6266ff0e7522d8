/*
 * Holds a name and a thumbprint plus a list of certificate entries, and each entry has its own
 * name and thumbprint.
 */
using System.Collections.Generic;

namespace Belverel.DataSync.Studio.Actions
{
    class ActionToolsEncryptionKeyCertificatesInstall
    {
        public string Name { get; set; }

        public string Thumbprint { get; set; }

        public IList<ActionToolsEncryptionKeyCertificates> Certificates { get; set; }
    }
}
