/*
 * Holds one solution-file project group, matched by name and updated by its description.
 */
namespace Belverel.Console.Web.Library
{
    public class SolutionGroupDefinition
    {
        public string Name { get; set; }
        public string Description { get; set; }
    }
}
