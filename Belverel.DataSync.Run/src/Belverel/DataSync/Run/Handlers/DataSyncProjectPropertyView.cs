/*
 * Presents a data sync step's settings as read-only properties for a property grid, grouped by
 * their Category attributes into configuration, general properties, source and target. Every value
 * is read live from the wrapped handler on each access. Data source A is shown as Source and data
 * source B as Target.
 */
using System.ComponentModel;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Run.Models;

namespace Belverel.DataSync.Run.Handlers
{
    public class DataSyncProjectPropertyView : ProjectPropertyView
    {
        /// <summary>
        /// Typed reference used by every property below.
        /// </summary>
        private readonly DataSyncStepHandler _handler;

        public DataSyncProjectPropertyView(DataSyncStepHandler handler) : base(handler)
        {
            _handler = handler;
        }

        [Category("Configuration")]
        [Description("Filename of the Data Sync project file to execute.")]
        public string ProjectFileName => _handler.ConfigurationData;

        [Category("Properties")]
        public SynchronisationOption SyncOption => _handler.SyncOption;

        [Category("Properties")]
        public string Version => _handler.Version;

        [Category("Properties")]
        public bool IgnoreCase => _handler.IgnoreCase;

        [Category("Source")]
        [DisplayName("Connection Type")]
        public string SourceType => _handler.DataSourceAType;

        [Category("Source.Connection Library")]
        [DisplayName("Registry Key")]
        public string SourceRegistry => (_handler.DataSourceA as IDataSourceRegistry)?.RegistryKey;

        [Category("Source.Synchronisation")]
        [DisplayName("EnableAdd")]
        public bool SourceEnableAdd => _handler.DataSourceA?.EnableAdd ?? false;

        [Category("Source.Synchronisation")]
        [DisplayName("EnableUpdate")]
        public bool SourceEnableUpdate => _handler.DataSourceA?.EnableUpdate ?? false;

        [Category("Source.Synchronisation")]
        [DisplayName("EnableDelete")]
        public bool SourceEnableDelete => _handler.DataSourceA?.EnableDelete ?? false;

        [Category("Target")]
        [DisplayName("Connection Type")]
        public string TargetType => _handler.DataSourceBType;

        [Category("Target.Connection Library")]
        [DisplayName("Registry Key")]
        public string TargetRegistry => (_handler.DataSourceB as IDataSourceRegistry)?.RegistryKey;

        [Category("Target.Synchronisation")]
        [DisplayName("EnableAdd")]
        public bool TargetEnableAdd => _handler.DataSourceB?.EnableAdd ?? false;

        [Category("Target.Synchronisation")]
        [DisplayName("EnableUpdate")]
        public bool TargetEnableUpdate => _handler.DataSourceB?.EnableUpdate ?? false;

        [Category("Target.Synchronisation")]
        [DisplayName("EnableDelete")]
        public bool TargetEnableDelete => _handler.DataSourceB?.EnableDelete ?? false;
    }
}
