/*
 * Rendering options. Prefix defaults to ConfigurationData, the same prefix DynamicLayoutGroup
 * hard-codes in its element names.
 */
namespace Belverel.Console.Library.Designer
{
	public class DynamicLayoutOptions
	{
		public string Prefix { get; set; } = "ConfigurationData";

		public bool EnableDataSyncRawEditor { get; set; }

		public bool EditMode { get; set; }

		public string WebPath { get; set; }
	}
}
