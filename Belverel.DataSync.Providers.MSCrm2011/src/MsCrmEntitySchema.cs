/*
 * A holder that pairs string-keyed attribute metadata with a primary key string, with no logic.
 */
using System.Collections.Generic;
using Microsoft.Xrm.Sdk.Metadata;

namespace Belverel.DataSync.Providers.MSCrm2011
{
    internal class MsCrmEntitySchema
    {
        public Dictionary<string, AttributeMetadata> Schema { get; set; }

        public string PrimaryKey { get; set; }
    }
}
