/*
 * Wraps a ProjectStep so a property grid can show and edit its name, key and run condition, with
 * attributes supplying groups and captions.
 */
using System.ComponentModel;

namespace Belverel.DataSync.Run
{
    public class ProjectPropertyView
    {
        private readonly ProjectStep _project;

        public ProjectPropertyView(ProjectStep p)
        {
            _project = p;
        }

        [Description("Name of the Step.")]
        [Category("Configuration")]
        public string Name
        {
            get { return _project.Name; }
            set { _project.Name = value; }
        }

        /// <summary>
        /// Has only a getter and is marked ReadOnly, so the grid shows the key without letting it
        /// be edited.
        /// </summary>
        [Description("Step Key value.")]
        [ReadOnly(true)]
        [Category("Configuration")]
        public string Key
        {
            get { return _project.Key; }
        }

        [Category("Flow Control")]
        [Description("Condition that will cause this step to execute.")]
        [DisplayName("Run Condition")]
        public RunCondition RunCondition
        {
            get { return _project.RunCondition; }
            set { _project.RunCondition = value; }
        }
    }
    /// <summary>
    /// The choices offered for a step's run condition.
    /// </summary>
    public enum RunCondition
    {
        Any,
        Success,
        Failure,
        Disabled
    }
}
