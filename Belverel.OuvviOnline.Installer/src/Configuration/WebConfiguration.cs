/*
 * Holds one tenant's connection settings and turns them into the agent's command-line switches.
 * /dep is added only when a non-blank dependency is set.
 */
namespace Belverel.OuvviOnline.Installer.Configuration
{
	internal class WebConfiguration
	{
		public string Url { get; set; }
		public string Agent { get; set; }
		public string Dependency { get; set; }
		public string ClientId { get; set; }
		public string ClientSecret { get; set; }

		/// <summary>
		/// For example, Agent "A" with Dependency "D" gives "A#D"; with no dependency the result is
		/// just "A".
		/// </summary>
		public string AgentString => !string.IsNullOrEmpty(Dependency) ? Agent + "#" + Dependency : Agent;

		public bool HasDependency => !string.IsNullOrWhiteSpace(Dependency);

		/// <summary>
		/// The secret's quotes are backslash-escaped because this string is embedded inside the
		/// quoted binpath= value of the sc create command.
		/// </summary>
		public string GetStartupParameters()
		{
			if (HasDependency)
			{
				return "/url " + Url + " /agent " + Agent + " /dep " + Dependency + " /id " + ClientId + " /secret \\\"" + ClientSecret + "\\\"";
			}
			else
			{
				return "/url " + Url + " /agent " + Agent + " /id " + ClientId + " /secret \\\"" + ClientSecret + "\\\"";
			}
		}
        
		/// <summary>
		/// Plain quotes are used here because the string is used directly as shortcut arguments;
		/// /start is the only extra switch.
		/// </summary>
		public string GetRunParameters()
		{
			if (HasDependency)
			{
				return "/url " + Url + " /agent " + Agent + " /dep " + Dependency + " /id " + ClientId + " /secret \"" + ClientSecret + "\" /start";
			}
			else
			{
				return "/url " + Url + " /agent " + Agent + " /id " + ClientId + " /secret \"" + ClientSecret + "\" /start";
			}
		}

	}
}
