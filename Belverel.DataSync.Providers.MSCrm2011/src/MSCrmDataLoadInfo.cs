using System.Collections.Concurrent;
using System.Collections.Generic;
using Microsoft.Xrm.Sdk.Metadata;

namespace Belverel.DataSync.Providers.MSCrm2011
{
    /// <summary>
    /// What one read of an entity needs: the column mapping, the entity's attribute metadata and
    /// the option set labels fetched so far (shared by the workers of a threaded read).
    /// </summary>
    public class MSCrmDataLoadInfo
    {
        public MSCrmDataLoadInfo(DataSchemaMapping mapping, Dictionary<string, AttributeMetadata> schemaColumns)
        {
            Mapping = mapping;
            SchemaColumns = schemaColumns;
        }

        public DataSchemaMapping Mapping { get; }

        public Dictionary<string, AttributeMetadata> SchemaColumns { get; }

        public ConcurrentDictionary<string, Dictionary<int, string>> PicklistValues { get; } = new ConcurrentDictionary<string, Dictionary<int, string>>();
    }

    /// <summary>
    /// Which side of an N:N relationship the reader starts from.
    /// </summary>
    public enum MsCrmRelationshipRole
    {
        Referencing,
        Referenced
    }

    /// <summary>
    /// An option set attribute of an entity: its attribute name, and the global option set it
    /// uses, if any.
    /// </summary>
    public class MSCrmSchemaOptionSetName
    {
        public string Name { get; set; }
        public bool IsGlobal { get; set; }
        public string OptionSetName { get; set; }

        public override string ToString() => Name;
    }
}
