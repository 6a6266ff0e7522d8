/*
 * Pairs a named tenant's web settings with its service state, and derives the Windows service
 * names from the agent string.
 */
namespace Belverel.OuvviOnline.Installer.Configuration
{
	internal class TenantConfiguration
	{
		public bool ServiceInstalled { get; set; }
		public bool ServiceRunning { get; set; }
		public string Name { get; set; }

		/// <summary>
		/// Agent "A" with Dependency "D" gives the suffix "A#D", so each agent/dependency pair gets
		/// its own service name.
		/// </summary>
		public string ServiceName => "OuvviOnline" + WebConfiguration.AgentString;

		public string ServiceLongName => "Ouvvi Online Agent (" + WebConfiguration.AgentString + ")";

		public WebConfiguration WebConfiguration { get; set; }
	}

}
