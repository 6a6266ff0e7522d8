/*
 * Plain record for a project group: its ID, name and description.
 */
namespace Belverel.Console.Library.Entities
{
    public class ProjectGroup
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }
}
