using System;

namespace Belverel.DataSync.Providers.SharePoint
{
    /// <summary>
    /// Raised when a SharePoint list update batch fails; Xml holds the batch that was sent, so the
    /// caller can log it with the message.
    /// </summary>
    public class SharePointUpdateException : ApplicationException
    {
        public string Xml { get; }

        public SharePointUpdateException(Exception innerException, string message, string xml) : base(message, innerException)
        {
            Xml = xml;
        }
    }
}
