/*
 * Holds the settings for one side of a sync: provider type, connection library key,
 * add/update/delete switches, a filter and provider parameters. GetParameter finds a parameter by
 * name. GroupProviderType maps related reader type names to one shared name, so callers can tell
 * whether two providers can use the same connection library entry.
 */
using Belverel.Console.Library;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Interfaces;
using Belverel.DataSync;
using Belverel.DataSync.Providers;
using System;
using System.Collections.Generic;

namespace Belverel.Console.Handlers
{
    public class DataSyncDataSourceInfo
    {
        /// <summary>
        /// Set to "A" or "B" by the DataSyncStepData constructor.
        /// </summary>
        public string Side { get; set; }
        public string ProviderType { get; set; }
        /// <summary>
        /// Compared against each registry item's Key in DataSyncConnectionLibraryListItems to
        /// decide which dropdown entry is selected or must be added.
        /// </summary>
        public string RegistryKey { get; set; }
        public bool EnableAdd { get; set; }
        public bool EnableUpdate { get; set; }
        public bool EnableDelete { get; set; }
        public string FilterExpression { get; set; }
        public List<ProviderParameter> Parameters { get; set; }

        public DataSyncDataSourceInfo()
        {
            // Starts as an empty list so GetParameter and layout code can enumerate it without a
            // null check.
            Parameters = new List<ProviderParameter>();
        }

        public ProviderParameter GetParameter(string name)
        {
            // Linear scan that returns the first match; string.Equals here is ordinal and
            // case-sensitive, and null is returned when nothing matches.
            foreach (ProviderParameter p in Parameters)
            {
                if (p.Name.Equals(name)) return p;
            }
            return null;
        }

        /// <summary>
        /// Groups together different Reader types that use the same underlying connection to the same data source.
        /// </summary>
        public static string GroupProviderType(string type)
        {
            // Null or empty input is returned unchanged, so two unset types still compare equal
            // (null with null, "" with ""), but null and "" do not.
            if (string.IsNullOrEmpty(type))
                return type;

            // Matches only the exact assembly-qualified name; for example, the many-to-many reader
            // name on the first case line returns the plain data source reader name, so both land
            // in one group.
            switch (type)
            {
                case "Belverel.DataSync.Providers.MSCrm2011.MSCrmManyToManyDataSourceReader, Belverel.DataSync.Providers.MSCrm2011":
                case "Belverel.DataSync.Providers.MSCrm2011.MSCrmFetchXmlDataSourceReader, Belverel.DataSync.Providers.MSCrm2011":
                case "Belverel.DataSync.Providers.MSCrm2011.MSCrmDataSourceReader, Belverel.DataSync.Providers.MSCrm2011":
                    return "Belverel.DataSync.Providers.MSCrm2011.MSCrmDataSourceReader, Belverel.DataSync.Providers.MSCrm2011";
                case "Belverel.DataSync.Providers.Podio.PodioContactsDataSourceReader, Belverel.DataSync.Providers.Podio":
                case "Belverel.DataSync.Providers.Podio.PodioMembersDataSourceReader, Belverel.DataSync.Providers.Podio":
                case "Belverel.DataSync.Providers.Podio.PodioItemsDataSourceReader, Belverel.DataSync.Providers.Podio":
                    return "Belverel.DataSync.Providers.Podio.PodioItemsDataSourceReader, Belverel.DataSync.Providers.Podio";
                case "Belverel.DataSync.ActiveDirectory.ActiveDirectoryDataSourceReader, Belverel.DataSync.ActiveDirectory":
                case "Belverel.DataSync.ActiveDirectory.ActiveDirectoryGroupMemberDataSourceReader, Belverel.DataSync.ActiveDirectory":
                    return "Belverel.DataSync.ActiveDirectory.ActiveDirectoryDataSourceReader, Belverel.DataSync.ActiveDirectory";
            }

            // Any name not listed, including one with different spacing or assembly details, is
            // returned as is and only groups with itself.
            return type;
        }
    }
}
