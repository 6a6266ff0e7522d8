/*
 * Plain record linking a change set ID to an instance, a project and a step.
 */
namespace Belverel.Console.Library.Entities
{
    public class ChangeSet
    {
        public int ID { get; set; }
        public long InstanceID { get; set; }
        public int ProjectID { get; set; }
        public int StepID { get; set; }
    }
}
