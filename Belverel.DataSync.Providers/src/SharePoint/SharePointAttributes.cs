/*
 * Carries a version string, a moderation flag and two folder strings as settable properties,
 * without checks.
 */
using System;

namespace Belverel.DataSync.Providers.SharePoint
{
    public class SharePointAttributes
    {
        public string Version { get; set; }
        public bool ModerationEnabled { get; set; }
        
        public string ListFolder { get; set; }

        public string RootFolder { get; set; }
    }
}
