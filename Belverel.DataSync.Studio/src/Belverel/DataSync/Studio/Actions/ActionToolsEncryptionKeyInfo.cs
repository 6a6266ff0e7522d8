/*
 * Groups seven settable properties with no behavior of their own: name, URL, thumbprint, creation
 * time, file name, type and key hint.
 */
using System;
namespace Belverel.DataSync.Studio.Actions
{
    class ActionToolsEncryptionKeyInfo
    {
        public string Name { get; set; }

        public string Url { get; set; }

        public string Thumbprint { get; set; }

        public DateTime DateCreated { get; set; }

        public string FileName { get; set; }

        public string Type { get; set; }

        public string KeyHint { get; set; }
    }
}
