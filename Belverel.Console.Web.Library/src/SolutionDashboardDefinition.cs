/*
 * Holds one solution-file dashboard; the importer matches it by name and copies its Description
 * and DefaultView.
 */
namespace Belverel.Console.Web.Library
{
    using Belverel.Console.Library.Entities;

    public class SolutionDashboardDefinition
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public DashboardView DefaultView { get; set; }
    }
}
