using System.Collections.Generic;
using Belverel.DataSync.ActiveDirectory.Interfaces;

namespace Belverel.DataSync.ActiveDirectory
{
    /// <summary>
    /// What a value parser gets: the raw attributes of the object being converted and the reader
    /// that can look up other directory objects.
    /// </summary>
    internal class ParserContext : IActiveDirectoryValueParserContext
    {
        public IReadOnlyDictionary<string, object> Properties { get; set; }
        public IActiveDirectoryValueParserReader Reader { get; set; }
    }
}
