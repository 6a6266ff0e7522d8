using System.Collections.Generic;
using Belverel.DataSync.Interfaces;

namespace Belverel.DataSync
{
    /// <summary>
    /// Pairs a provider's raw settings with the reader that validates them; neither property is set
    /// by the constructor, so both start null.
    /// </summary>
    public class DataTransformSource
    {
        public DataTransformSource() { }

        /// <summary>
        /// Provider configuration settings.
        /// </summary>
        public Dictionary<string, string> Settings { get; set; }

        /// <summary>
        /// Used to validate that the setting is valid, get the setting schema and get a new instance of the provider.
        /// </summary>
        public IDataSourceReader Reader { get; set; }
    }
}
