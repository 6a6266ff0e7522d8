/*
 * Each connection setting is a pass-through to a SalesforceDataSourceReader, so reads and edits go
 * straight to the reader and nothing is stored here. The same reader is handed out by GetReader
 * and used to start OAuth authorisation.
 */
using Belverel.DataSync.OAuth;

namespace Belverel.DataSync.Providers.Salesforce
{
    internal class ConnectionProperties
    {
        private readonly SalesforceDataSourceReader _reader;

        public string ConsumerKey { get => _reader.ConsumerKey; set => _reader.ConsumerKey = value; }
        public string ConsumerSecret { get => _reader.ConsumerSecret; set => _reader.ConsumerSecret = value; }
        public bool IsSandboxUser { get => _reader.IsSandboxUser; set => _reader.IsSandboxUser = value; }
        public string ObjectName { get => _reader.ObjectName; set => _reader.ObjectName = value; }
        public int RedirectPort { get => _reader.RedirectPort; set => _reader.RedirectPort = value; }

        public ConnectionProperties(SalesforceDataSourceReader reader)
        {
            _reader = reader;
        }

        public SalesforceDataSourceReader GetReader()
        {
            return _reader;
        }

        /// <summary>
        /// The reader is cast to IOAuthConfigurationService and also passed in as the argument. A
        /// reader that does not implement the interface throws InvalidCastException here.
        /// </summary>
        public void BeginOAuthAuthorize()
        {
            ((IOAuthConfigurationService)_reader).BeginOAuthAuthorize(_reader);
        }
    }
}
