/*
 * Presents one saved version of a project step, forwarding each field read-only from the wrapped
 * ProjectStepHistory. Only Created and Updated have setters, and both go through the
 * TimeZoneManager. A read converts the stored value to local time and a write converts back to
 * UTC, so the entity keeps UTC while callers see local time. The manager and the history entry
 * both come from the constructor, and the date properties need both.
 */
using Belverel.Console.Library;
using Belverel.Console.Library.Entities;
using System;

namespace Belverel.Console.Web.Library.ViewModels
{
    public class StepHistoryItemViewModel
    {
        private readonly TimeZoneManager _TimeZoneManager;
        private readonly ProjectStepHistory _Model;

        public int ID
        {
            get { return _Model.ID; }
        }

        public int StepID
        {
            get { return _Model.StepID; }
        }

        public int ProjectID
        {
            get { return _Model.ProjectID; }
        }

        public int Index
        {
            get { return _Model.Index; }
        }

        public int Version
        {
            get { return _Model.Version; }
        }

        public string Name
        {
            get { return _Model.Name; }
        }

        public string DependencyName
        {
            get { return _Model.DependencyName; }
        }

        public string Type
        {
            get { return _Model.Type; }
        }

        public RunCondition RunCondition
        {
            get { return _Model.RunCondition; }
        }

        public string ConfigurationData
        {
            get { return _Model.ConfigurationData; }
        }

        public int RetryCount
        {
            get { return _Model.RetryCount; }
        }

        public bool SaveQueueFailure
        {
            get { return _Model.SaveQueueFailure; }
        }

        public bool Enabled
        {
            get { return _Model.Enabled; }
        }

        public string Content1
        {
            get { return _Model.Content1; }
        }

        public string Content2
        {
            get { return _Model.Content2; }
        }

        /// <summary>
        /// The setter stores ToUtc of the value it is given, and the getter returns ToLocal of the
        /// stored value. Callers must therefore pass local times here, not UTC. Updated follows the
        /// same rule.
        /// </summary>
        public DateTime? Created
        {
            get { return _TimeZoneManager.ToLocal(_Model.Created); }

            set { _Model.Created = _TimeZoneManager.ToUtc(value); }
        }

        public DateTime? Updated
        {
            get { return _TimeZoneManager.ToLocal(_Model.Updated); }

            set { _Model.Updated = _TimeZoneManager.ToUtc(value); }
        }
        
        public string CreatedBy
        {
            get { return _Model.CreatedBy; }
        }

        public string UpdatedBy
        {
            get { return _Model.UpdatedBy; }
        }

        /// <summary>
        /// Neither argument is checked. model must be non-null for every property, and
        /// timeZoneManager for the two date properties.
        /// </summary>
        public StepHistoryItemViewModel(TimeZoneManager timeZoneManager, ProjectStepHistory model)
        {
            _TimeZoneManager = timeZoneManager;
            _Model = model;
        }
    }
}
