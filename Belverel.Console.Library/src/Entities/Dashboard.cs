/*
 * Plain record for a dashboard: its ID, name, description and default view.
 */
namespace Belverel.Console.Library.Entities
{
    public class Dashboard
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public DashboardView DefaultView { get; set; }
    }
}
