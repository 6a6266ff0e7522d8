/*
 * Describes a lookup: a match between a source column and a target column, reached through its own
 * connection library entry and provider parameters. It also builds the comparison expression text.
 * The copy constructor gives DataSyncStepData a duplicate whose display values can be changed
 * without altering the stored lookup.
 */
using Belverel.DataSync.Providers;
using System;
using System.Collections.Generic;

namespace Belverel.Console.Handlers
{
    public class DataSyncLookupInfo
    {
        public string Name { get; set; }
        public string FromColumn { get; set; }
        public string FromColumnDisplayName { get; set; }
        public string ToColumn { get; set; }
        public string ToColumnDisplayName { get; set; }
        public Type DataType { get; set; }
        public string RegistryKey { get; set; }
        public string ProviderType { get; set; }

        public string Expression
        {
            // Built from Type.Name, not the full name, so DataType must be set; for example Int32
            // with display names "Id" and "CustomerId" gives "(Int32)[Source.Id] ==
            // (Int32)[Target.CustomerId]".
            get { return "(" + DataType.Name + ")[Source." + FromColumnDisplayName + "] == (" + DataType.Name + ")[Target." + ToColumnDisplayName + "]"; }
        }
        public List<ProviderParameter> Parameters { get; set; }

        public DataSyncLookupInfo()
        {
            Parameters = new List<ProviderParameter>();
        }

        public DataSyncLookupInfo(DataSyncLookupInfo copy)
        {
            Name = copy.Name;
            FromColumn = copy.FromColumn;
            FromColumnDisplayName = copy.FromColumnDisplayName;
            ToColumn = copy.ToColumn;
            ToColumnDisplayName = copy.ToColumnDisplayName;
            DataType = copy.DataType;
            RegistryKey = copy.RegistryKey;
            ProviderType = copy.ProviderType;

            // A new list holding the same items, so adding to or removing from the copy's list
            // leaves the original's list as it was.
            Parameters = new List<ProviderParameter>(copy.Parameters);
        }

        public ProviderParameter GetParameter(string name)
        {
            // Same exact, case-sensitive, first-match search as
            // DataSyncDataSourceInfo.GetParameter; returns null on a miss.
            foreach(ProviderParameter p in Parameters)
            {
                if (p.Name.Equals(name)) return p;
            }
            return null;
        }
    }
}
