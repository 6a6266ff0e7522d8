/*
 * Holds one step of a solution-file project, matched to stored steps by name ignoring case.
 */
namespace Belverel.Console.Web.Library
{
    using Belverel.Console.Library.Entities;

    public class SolutionProjectStepDefinition
    {
        public int Index { get; set; }
        /// <summary>
        /// Defaults: unconditional run, a retry count of 2, and enabled.
        /// </summary>
        public RunCondition RunCondition { get; set; } = RunCondition.UnConditional;
        public string Name { get; set; }
        public string Description { get; set; }
        public string Type { get; set; }
        public string ConfigurationData { get; set; }
        public string DependencyName { get; set; }
        public bool SaveQueueFailure { get; set; }
        public int RetryCount { get; set; } = 2;
        public bool Enabled { get; set; } = true;
    }
}
