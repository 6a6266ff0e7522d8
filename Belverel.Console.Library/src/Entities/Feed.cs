/*
 * Plain record of summary counters: the name of the starting project and counts of project starts,
 * running projects, failed projects, queue items and queue failures.
 */
namespace Belverel.Console.Library.Entities
{
    public class Feed
    {
        public string ProjectStartName { get; set; }
        public int ProjectStartCount { get; set; }
        public int ProjectsRunningCount { get; set; }
        public int ProjectsFailedCount { get; set; }
        public int QueueCount { get; set; }
        public int QueueFailuresCount { get; set; }
    }
}
