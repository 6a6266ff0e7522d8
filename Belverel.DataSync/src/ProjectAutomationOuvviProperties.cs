/*
 * Parses fixed run properties from the project Properties dictionary into read-only values. Every
 * key must be present, because the dictionary indexer throws KeyNotFoundException for a missing
 * one. A present value that does not parse leaves its field at the type default, such as 0, false
 * or DateTime.MinValue. The date is parsed with the current culture, and Execute accepts only
 * "true" or "false" in any case, so "1" yields false.
 */
using System;
using System.Collections.Generic;

namespace Belverel.DataSync
{
    public class ProjectAutomationOuvviProperties
    {
        private readonly DateTime _lastSuccessfulRun;
        private readonly long _instanceID;
        private readonly int _projectID;
        private readonly string _projectName;
        private readonly int _stepID;
        private readonly string _stepName;
        private readonly bool _execute;
        private readonly string _context;

        internal ProjectAutomationOuvviProperties(Dictionary<string, string> properties)
        {
            if (properties == null)
                throw new ArgumentNullException("properties");

            DateTime lastSuccessfulRun;
            if (DateTime.TryParse(properties["LastSuccessfulRun"], out lastSuccessfulRun))
            {
                _lastSuccessfulRun = lastSuccessfulRun;
            }

            // The string properties are copied as they are, with no parsing or default.
            _context = properties["Context"];

            long instanceID;
            if (long.TryParse(properties["InstanceID"], out instanceID))
            {
                _instanceID = instanceID;
            }

            int projectID;
            if (int.TryParse(properties["ProjectID"], out projectID))
            {
                _projectID = projectID;
            }

            _projectName = properties["ProjectName"];

            int stepID;
            if (int.TryParse(properties["StepID"], out stepID))
            {
                _stepID = stepID;
            }

            _stepName = properties["StepName"];

            bool execute;
            if (bool.TryParse(properties["Execute"], out execute))
            {
                _execute = execute;
            }
        }

        public DateTime LastSuccessfulRun
        {
            get { return _lastSuccessfulRun; }
        }

        /// <summary>
        /// SpecifyKind relabels the value without converting it. A parsed 10:00 local time
        /// therefore stays 10:00, only now marked UTC.
        /// </summary>
        public DateTime LastSuccessfulRunUtc
        {
            get { return DateTime.SpecifyKind(LastSuccessfulRun, DateTimeKind.Utc); }
        }

        public long InstanceID
        {
            get { return _instanceID; }
        }

        public int ProjectID
        {
            get { return _projectID; }
        }

        public string ProjectName
        {
            get { return _projectName; }
        }

        public int StepID
        {
            get { return _stepID; }
        }

        public string StepName
        {
            get { return _stepName; }
        }

        public bool Execute
        {
            get { return _execute; }
        }

        public string Context
        {
            get { return _context; }
        }
    }
}
