/*
 * Serializable definition of one step in a project. HasChanges compares two steps field by field
 * and reports whether any compared field differs. Status, audit stamps, last-run fields and the
 * step's own ID are not compared. Strings are compared after trimming. Configuration data is
 * compared as XML when both sides parse, and as trimmed text otherwise.
 */
using System;
using System.Xml.Linq;

namespace Belverel.Console.Library.Entities
{
    [Serializable]
    public class ProjectStep
    {
        public int ID { get; set; }

        public int ProjectID { get; set; }

        public int Index { get; set; }

        public string Name { get; set; }

        public StepStatus Status { get; set; }

        public string Type { get; set; }

        public RunCondition RunCondition { get; set; }

        public string ConfigurationData { get; set; }

        public string DependencyName { get; set; }

        public int RetryCount { get; set; }

        public bool SaveQueueFailure { get; set; }

        public bool Enabled { get; set; }

        public string Content1 { get; set; }

        public string Content2 { get; set; }

        public DateTime? Created { get; set; }

        public DateTime? Updated { get; set; }

        public string CreatedBy { get; set; }

        public string UpdatedBy { get; set; }

        public long? LastInstanceID { get; set; }

        public DateTime? LastSuccessfulRun { get; set; }

        public DateTime? LastRun { get; set; }

        /// <summary>
        /// Runs every check even after one has found a difference, and returns true if any of them
        /// did. Both arguments must be non-null, or member access throws.
        /// </summary>
        public static bool HasChanges(ProjectStep first, ProjectStep second)
        {
            var hasChanges = false;
            if (!CompareEquals(first.Name, second.Name))
            {
                hasChanges = true;
            }
            if (!CompareEquals(first.Content1, second.Content1))
            {
                hasChanges = true;
            }
            if (!CompareEquals(first.Content2, second.Content2))
            {
                hasChanges = true;
            }
            if (!CompareEquals(first.Type, second.Type))
            {
                hasChanges = true;
            }
            // The enums are compared by their names through ToString.
            if (!CompareEquals(first.RunCondition.ToString(), second.RunCondition.ToString()))
            {
                hasChanges = true;
            }
            if (!CompareEquals(first.RetryCount, second.RetryCount))
            {
                hasChanges = true;
            }
            if (!CompareEquals(first.SaveQueueFailure, second.SaveQueueFailure))
            {
                hasChanges = true;
            }
            if (!CompareEquals(first.Enabled, second.Enabled))
            {
                hasChanges = true;
            }
            // Index is compared, so moving a step to another position within the project counts as
            // a change.
            if (!CompareEquals(first.Index, second.Index))
            {
                hasChanges = true;
            }
            // ProjectID is compared, so a step under a different project counts as changed.
            if (!CompareEquals(first.ProjectID, second.ProjectID))
            {
                hasChanges = true;
            }
            if (!CompareEquals(first.DependencyName, second.DependencyName))
            {
                hasChanges = true;
            }
            // Only a non-null first value is examined. Set on first and null on second counts as a
            // change, while a null first value is not compared at all.
            if (first.ConfigurationData != null && second.ConfigurationData == null)
            {
                hasChanges = true;
            }
            else if (first.ConfigurationData != null && second.ConfigurationData != null)
            {
                // XElement.Parse drops insignificant whitespace by default, so the same XML
                // indented differently compares equal.
                try
                {
                    // see if it's XML
                    if (!XNode.DeepEquals(XElement.Parse(first.ConfigurationData), XElement.Parse(second.ConfigurationData)))
                    {
                        hasChanges = true;
                    }
                }
                catch
                {
                    // Reached when either side is not well-formed XML, such as plain text or an
                    // empty string. A trimmed text comparison then decides.
                    if (!CompareEquals(first.ConfigurationData, second.ConfigurationData))
                    {
                        hasChanges = true;
                    }
                }

            }
            return hasChanges;
        }

        /// <summary>
        /// A null on either side counts as equal, so this helper does not report a value that is
        /// set on one side only. Otherwise the values are trimmed and compared case-sensitively: "
        /// a " equals "a", but "A" does not.
        /// </summary>
        private static bool CompareEquals(string first, string second)
        {
            if (first == null || second == null) // To stop null reference exceptions
                return true;

            return first.Trim().Equals(second.Trim());
        }

        private static bool CompareEquals(int first, int second)
        {
            return first.Equals(second);
        }

        private static bool CompareEquals(bool first, bool second)
        {
            return first.Equals(second);
        }
    }
}
