/*
 * Holds one solution-file trigger; Enabled becomes the stored trigger's status and
 * ConfigurationXml its configuration data.
 */
namespace Belverel.Console.Web.Library
{
    public class SolutionTriggerDefinition
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string DependencyName { get; set; }
        public string DataType { get; set; }
        public string ConfigurationXml { get; set; }
        public bool Enabled { get; set; } = true;
    }
}
