/*
 * Defines the two-way conversion contract for directory attributes. ConvertValue turns a connector
 * value into a directory value, and ParseValue turns a directory value back. Both receive a
 * context holding the object's property bag and a reader that gives directory paths, cached
 * entries and live entries.
 */
using System.Collections.Generic;
using System.DirectoryServices;

namespace Belverel.DataSync.ActiveDirectory.Interfaces
{
    interface IActiveDirectoryValueParser
    {
        bool IsValidForCreate {get;}
        bool IsValidForUpdate { get; }
        object ConvertValue(IActiveDirectoryValueParserContext context, object value);
        object ParseValue(IActiveDirectoryValueParserContext context, object value);
    }

    interface IActiveDirectoryValueParserContext
    {
        IReadOnlyDictionary<string, object> Properties { get; set; }
        IActiveDirectoryValueParserReader Reader { get; set; }
    }

    interface IActiveDirectoryValueParserReader
    {
        string LDAPPath { get; }
        string LDAPRootPath { get; }
        IReadOnlyDictionary<string, object> GetDirectoryCacheEntry(string key);
        DirectoryEntry GetDirectoryEntry(string path);
    }
}
