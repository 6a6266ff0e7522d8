/*
 * Serializable message payload naming a run instance, its project and a branch name.
 */
using System;

namespace Belverel.Console.Library.Entities
{
    [Serializable]
    public class ProjectMessageData
    {
        public long InstanceID { get; set; }
        public int ProjectID { get; set; }
        public string BranchName { get; set; }
    }
}
