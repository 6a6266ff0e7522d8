/*
 * Bundles a data sync step's configuration model with provider metadata and the select lists the
 * view renders: change set modes, two connection libraries and named lookups.
 */
using System.Collections.Generic;
using System.Web.Mvc;
using Belverel.DataSync;
using Belverel.DataSync.Engine;

namespace Belverel.Console.Web.Library.ViewModels
{
    public class DataSyncStepConfigurationViewModel<T> : ConfigurationViewModel<T>
    {
        public DataSyncProjectMetadata Metadata { get; set; }
        public SelectList ChangeSetModeList { get; set; }
        public SelectList ConnectionLibraryAList { get; set; }
        public SelectList ConnectionLibraryBList { get; set; }
        public Dictionary<string, SelectList> Lookups { get; set; }
    }
}
