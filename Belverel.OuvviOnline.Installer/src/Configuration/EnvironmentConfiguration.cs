/*
 * Holds the local install state of the agent and its data-sync dependency: paths, versions and a
 * cache location. Component-model attributes group, describe and lock each property for any UI
 * that reads them.
 */
using System.ComponentModel;

namespace Belverel.OuvviOnline.Installer.Configuration
{
	internal class EnvironmentConfiguration
	{
		[Category("DataSync")]
		[Description("Path to installed version of Data Synchronisation Studio")]
		[ReadOnly(true)]
		public string DataSyncPath { get; set; }
		[Category("DataSync")]
		[Description("Version number of installed Data Synchronisation Studio")]
		[ReadOnly(true)]
		public string DataSyncVersion { get; set; }
		/// <summary>
		/// This is the only DataSync property without ReadOnly, so a UI honouring the attributes
		/// leaves just this one editable.
		/// </summary>
		[Category("DataSync")]
		[Description("Data Synchronisation Studio Cache Path location")]
		public string DataSyncCachePath { get; set; }
		[Category("OuvviOnline")]
		[Description("Path to installed version of Ouvvi Online Agent")]
		[ReadOnly(true)]
		public string OuvviOnlineAgentPath { get; set; }
		[Category("OuvviOnline")]
		[Description("Version number of installed Ouvvi Online Agent")]
		[ReadOnly(true)]
		public string OuvviOnlineAgentVersion { get; set; }
	}

}
