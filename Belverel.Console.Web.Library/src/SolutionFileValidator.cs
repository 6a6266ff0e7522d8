/*
 * Checks a parsed solution for unique, non-empty names, maximum field lengths, positive step
 * indexes, and connection XML that agrees with the connection's attributes. Validate runs every
 * check on every collection without stopping early. Each failure appends a readable message and
 * clears IsValid, so one call reports all problems at once. Messages come in collection order:
 * dashboards, groups, settings, connections, triggers, then each project followed by its own
 * steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Belverel.Console.Web.Library
{
    public class SolutionFileValidator
    {
        /// <summary>
        /// The templates take the collection name first. The not-null and length templates also
        /// take the field name and the limit, giving for example 'Setting Validation Failed: Name
        /// cannot be more than 50 characters in length.'
        /// </summary>
        private const string MESSAGE_DUPLICATE_NAME = "{0} Validation Failed: Duplicate names.";
        private const string MESSAGE_NOT_NULL = "{0} Validation Failed: {1} cannot be (null).";
        private const string MESSAGE_MAX_LENGTH = "{0} Validation Failed: {1} cannot be more than {2} characters in length.";
        /// <summary>
        /// The field name fills both {1} slots, giving 'Step Validation Failed: Index must be set.
        /// Index must be greater than zero.'
        /// </summary>
        private const string MESSAGE_INDEX = "{0} Validation Failed: {1} must be set. {1} must be greater than zero.";

        /// <summary>
        /// Collects every message; the same text can appear several times when several items fail
        /// the same check.
        /// </summary>
        public IList<String> ValidationErrors { get; } = new List<String>();

        /// <summary>
        /// Starts true and is only ever set to false, so it stays false once any check fails.
        /// </summary>
        public Boolean IsValid { get; private set; } = true;

        /// <summary>
        /// A fresh validator is created per call, so errors from earlier validations never carry
        /// over.
        /// </summary>
        public static SolutionFileValidator Validate(SolutionFileParser parser)
        {
            var result = new SolutionFileValidator();

            result.ValidateDashboards(parser.Dashboards, "Dashboard");
            result.ValidateGroups(parser.Groups, "Group");
            result.ValidateSettings(parser.Settings, "Setting");
            result.ValidateConnections(parser.Connections, "Connection");
            result.ValidateTriggers(parser.Triggers, "Trigger");
            result.ValidateProjects(parser.Projects, "Project");
            
            return result;
        }

        private void ValidateDashboards(IEnumerable<SolutionDashboardDefinition> dashboards, String collectionName)
        {
            // Duplicates produce a single message per collection, however many names repeat.
            if (!CheckForDuplicateName(dashboards.Select(p => p.Name).ToList()))
            {
                ValidationErrors.Add(String.Format(MESSAGE_DUPLICATE_NAME, collectionName));
                IsValid = false;
            }

            foreach (var dashboard in dashboards)
            {
                if (!CheckStringForNotNull(dashboard.Name))
                {
                    ValidationErrors.Add(String.Format(MESSAGE_NOT_NULL, collectionName, "Name"));
                    IsValid = false;
                }

                // A null name passes the length check and is caught only by the not-null check
                // above.
                if (!CheckStringForMaxLength(dashboard.Name, 255))
                {
                    ValidationErrors.Add(String.Format(MESSAGE_MAX_LENGTH, collectionName, "Name", 255));
                    IsValid = false;
                }
            }
        }

        private void ValidateGroups(IEnumerable<SolutionGroupDefinition> groups, String collectionName)
        {

            if (!CheckForDuplicateName(groups.Select(p => p.Name).ToList()))
            {
                ValidationErrors.Add(String.Format(MESSAGE_DUPLICATE_NAME, collectionName));
                IsValid = false;
            }

            foreach (var group in groups)
            {
                if (!CheckStringForNotNull(group.Name))
                {
                    ValidationErrors.Add(String.Format(MESSAGE_NOT_NULL, collectionName, "Name"));
                    IsValid = false;
                }

                if (!CheckStringForMaxLength(group.Name, 255))
                {
                    ValidationErrors.Add(String.Format(MESSAGE_MAX_LENGTH, collectionName, "Name", 255));
                    IsValid = false;
                }
            }
        }

        private void ValidateSettings(IEnumerable<SolutionSettingDefinition> settings, String collectionName)
        {
            if (!CheckForDuplicateName(settings.Select(p => p.Name).ToList()))
            {
                ValidationErrors.Add(String.Format(MESSAGE_DUPLICATE_NAME, collectionName));
                IsValid = false;
            }

            foreach (var setting in settings)
            {
                if (!CheckStringForNotNull(setting.Name))
                {
                    ValidationErrors.Add(String.Format(MESSAGE_NOT_NULL, collectionName, "Name"));
                    IsValid = false;
                }

                // Setting names have a 50-character limit, tighter than the 255 used for
                // dashboard, group, connection, project and step names.
                if (!CheckStringForMaxLength(setting.Name, 50))
                {
                    ValidationErrors.Add(String.Format(MESSAGE_MAX_LENGTH, collectionName, "Name", 50));
                    IsValid = false;
                }

                // A description may be null or empty; only its length is limited.
                if (!CheckStringForMaxLength(setting.Description, 255))
                {
                    ValidationErrors.Add(String.Format(MESSAGE_MAX_LENGTH, collectionName, "Description", 255));
                    IsValid = false;
                }
            }
        }

        private void ValidateConnections(IEnumerable<SolutionConnectionDefinition> connections, String collectionName)
        {
            if (!CheckForDuplicateName(connections.Select(p => p.Name).ToList()))
            {
                ValidationErrors.Add(String.Format(MESSAGE_DUPLICATE_NAME, collectionName));
                IsValid = false;
            }

            foreach (var connection in connections)
            {
                if (!CheckStringForNotNull(connection.Name))
                {
                    ValidationErrors.Add(String.Format(MESSAGE_NOT_NULL, collectionName, "Name"));
                    IsValid = false;
                }

                if (!CheckStringForMaxLength(connection.Name, 255))
                {
                    ValidationErrors.Add(String.Format(MESSAGE_MAX_LENGTH, collectionName, "Name", 255));
                    IsValid = false;
                }

                if (!CheckStringForNotNull(connection.DataType))
                {
                    ValidationErrors.Add(String.Format(MESSAGE_NOT_NULL, collectionName, "DataType"));
                    IsValid = false;
                }

                if (!CheckStringForNotNull(connection.ConfigurationXml))
                {
                    ValidationErrors.Add(String.Format(MESSAGE_NOT_NULL, collectionName, "ConfigurationXml"));
                    IsValid = false;
                }

                // The stored file text is handed to ConnectionRegistryProvider. The item it
                // returns has its Key and DataType checked for presence, then compared with the
                // attributes the parser copied from the same file.
                var cri = Belverel.Console.Library.ConnectionRegistryProvider.GetConnectionRegistryItem(connection.ConfigurationXml);

                if (!CheckStringForNotNull(cri.Key))
                {
                    ValidationErrors.Add(String.Format(MESSAGE_NOT_NULL, collectionName, "Key"));
                    IsValid = false;
                }

                if (!CheckStringForNotNull(cri.DataType))
                {
                    ValidationErrors.Add(String.Format(MESSAGE_NOT_NULL, collectionName, "DataType"));
                    IsValid = false;
                }

                // The comparisons ignore case, so a Name of 'Orders' matches a Key of 'ORDERS'.
                if (!String.Equals(cri.Key, connection.Name, StringComparison.OrdinalIgnoreCase))
                {
                    ValidationErrors.Add(String.Format("{0} Validation Failed: Name and Connection Key must be equal.", collectionName));
                    IsValid = false;
                }

                if (!String.Equals(cri.DataType, connection.DataType, StringComparison.OrdinalIgnoreCase))
                {
                    ValidationErrors.Add(String.Format("{0} Validation Failed: DataType and Connection DataType must be equal.", collectionName));
                    IsValid = false;
                }

                // The registry item must hold at least one parameter.
                if (!cri.Parameters.Any())
                {
                    ValidationErrors.Add(String.Format("{0} Validation Failed: Connection must contain parameter values.", collectionName));
                    IsValid = false;
                }
            }
        }

        private void ValidateTriggers(IEnumerable<SolutionTriggerDefinition> triggers, String collectionName)
        {
            if (!CheckForDuplicateName(triggers.Select(p => p.Name).ToList()))
            {
                ValidationErrors.Add(String.Format(MESSAGE_DUPLICATE_NAME, collectionName));
                IsValid = false;
            }

            foreach (var trigger in triggers)
            {
                if (!CheckStringForNotNull(trigger.Name))
                {
                    ValidationErrors.Add(String.Format(MESSAGE_NOT_NULL, collectionName, "Name"));
                    IsValid = false;
                }

                // Trigger names share the 50-character limit used for the trigger references
                // checked under each project.
                if (!CheckStringForMaxLength(trigger.Name, 50))
                {
                    ValidationErrors.Add(String.Format(MESSAGE_MAX_LENGTH, collectionName, "Name", 50));
                    IsValid = false;
                }

                if (!CheckStringForNotNull(trigger.DataType))
                {
                    ValidationErrors.Add(String.Format(MESSAGE_NOT_NULL, collectionName, "DataType"));
                    IsValid = false;
                }

                // An empty ConfigurationData element yields an empty string, which fails here just
                // as a missing value does.
                if (!CheckStringForNotNull(trigger.ConfigurationXml))
                {
                    ValidationErrors.Add(String.Format(MESSAGE_NOT_NULL, collectionName, "ConfigurationXml"));
                    IsValid = false;
                }
            }
        }

        private void ValidateProjects(IEnumerable<SolutionProjectDefinition> projects, String collectionName)
        {
            if (!CheckForDuplicateName(projects.Select(p => p.Name).ToList()))
            {
                ValidationErrors.Add(String.Format(MESSAGE_DUPLICATE_NAME, collectionName));
                IsValid = false;
            }

            foreach (var project in projects)
            {
                if (!CheckStringForNotNull(project.Name))
                {
                    ValidationErrors.Add(String.Format(MESSAGE_NOT_NULL, collectionName, "Name"));
                    IsValid = false;
                }

                if (!CheckStringForMaxLength(project.Name, 255))
                {
                    ValidationErrors.Add(String.Format(MESSAGE_MAX_LENGTH, collectionName, "Name", 255));
                    IsValid = false;
                }

                if (!CheckStringForMaxLength(project.Group, 255))
                {
                    ValidationErrors.Add(String.Format(MESSAGE_MAX_LENGTH, collectionName, "Group", 255));
                    IsValid = false;
                }

                if (!CheckStringForMaxLength(project.Dashboard, 255))
                {
                    ValidationErrors.Add(String.Format(MESSAGE_MAX_LENGTH, collectionName, "Dashboard", 255));
                    IsValid = false;
                }

                // Steps are validated per project, so two projects may hold steps with the same
                // name. Their errors are appended right after this project's own.
                ValidateSteps(project.Steps, "Step");

                foreach (var trigger in project.Triggers)
                {
                    // Each trigger reference must be non-empty and at most 50 characters. Failures
                    // are reported under the Project collection with the field name trigger.
                    if (!CheckStringForNotNull(trigger))
                    {
                        ValidationErrors.Add(String.Format(MESSAGE_NOT_NULL, collectionName, "trigger"));
                        IsValid = false;
                    }

                    if (!CheckStringForMaxLength(trigger, 50))
                    {
                        ValidationErrors.Add(String.Format(MESSAGE_MAX_LENGTH, collectionName, "trigger", 50));
                        IsValid = false;
                    }
                }
            }
        }

        private void ValidateSteps(IEnumerable<SolutionProjectStepDefinition> steps, String collectionName)
        {
            if (!CheckForDuplicateName(steps.Select(p => p.Name).ToList()))
            {
                ValidationErrors.Add(string.Format(MESSAGE_DUPLICATE_NAME, collectionName));
                IsValid = false;
            }

            foreach (var step in steps)
            {
                // A project.xml step with <Index>0</Index> or a negative index fails; steps built
                // from .dsprj files are numbered from 1 and pass.
                if (step.Index <= 0)
                {
                    ValidationErrors.Add(String.Format(MESSAGE_INDEX, collectionName, "Index"));
                    IsValid = false;
                }

                if (!CheckStringForNotNull(step.Name))
                {
                    ValidationErrors.Add(String.Format(MESSAGE_NOT_NULL, collectionName, "Name"));
                    IsValid = false;
                }

                if (!CheckStringForMaxLength(step.Name, 255))
                {
                    ValidationErrors.Add(String.Format(MESSAGE_MAX_LENGTH, collectionName, "Name", 255));
                    IsValid = false;
                }

                // DependencyName may be absent; when present it may hold at most 50 characters.
                if (!CheckStringForMaxLength(step.DependencyName, 50))
                {
                    ValidationErrors.Add(String.Format(MESSAGE_MAX_LENGTH, collectionName, "DependencyName", 50));
                    IsValid = false;
                }

                // Catches an empty element such as <ConfigurationData/>, which the parser stores
                // as an empty string. A .dsprj reference whose file was missing is kept as text
                // and passes.
                if (!CheckStringForNotNull(step.ConfigurationData))
                {
                    ValidationErrors.Add(String.Format(MESSAGE_NOT_NULL, collectionName, "ConfigurationData"));
                    IsValid = false;
                }
            }
        }

        /// <summary>
        /// Returns true when every name is distinct, and also for an empty list. The comparison is
        /// ordinal and case-sensitive, so 'Main' and 'main' are both allowed, while two null names
        /// count as a duplicate.
        /// </summary>
        private static Boolean CheckForDuplicateName(IEnumerable<String> values)
        {
            if (values != null && values.Any())
            {
                var hashset = new HashSet<string>();

                foreach (var name in values)
                {
                    if (!hashset.Add(name))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Fails for both null and the empty string; text made only of whitespace passes.
        /// </summary>
        private static Boolean CheckStringForNotNull(String value)
        {
            if (String.IsNullOrEmpty(value))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Null passes, leaving absence to the not-null check. The limit is inclusive: a
        /// 50-character name passes a limit of 50 and a 51-character one fails.
        /// </summary>
        private static Boolean CheckStringForMaxLength(String value, Int32 maxlength)
        {
            if (value != null && value.Length > maxlength)
            {
                return false;
            }

            return true;
        }
    }
}
