/*
 * Holds one solution-file connection, which the importer stores by name as a registry item.
 */
namespace Belverel.Console.Web.Library
{
    public class SolutionConnectionDefinition
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string DataType { get; set; }
        public string ConfigurationXml { get; set; }
    }
}
