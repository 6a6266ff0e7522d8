/*
 * Exposes a step handler's name, key and run condition for editing, with component-model
 * attributes giving the category, label and description that property editors show. Every get and
 * set goes straight to the wrapped handler, so edits take effect at once and the view keeps no
 * state of its own.
 */
namespace Belverel.DataSync.Run.Models
{
    using System.ComponentModel;

    public class ProjectPropertyView
    {
        private readonly Interfaces.IStepHandler _project;

        public ProjectPropertyView(Interfaces.IStepHandler p)
        {
            _project = p;
        }

        [Category("Configuration")]
        [Description("Name of the Step.")]
        public string Name
        {
            get
            {
                return _project.Name;
            }
            set
            {
                _project.Name = value;
            }
        }

        /// <summary>
        /// Key has no setter and is marked ReadOnly, so it can be viewed here but not changed.
        /// </summary>
        [Category("Configuration")]
        [Description("Step Key value.")]
        [ReadOnly(true)]
        public string Key
        {
            get
            {
                return _project.Key;
            }
        }

        [Category("Flow Control")]
        [DisplayName("Run Condition")]
        [Description("Condition that will cause this step to execute.")]
        public RunCondition RunCondition
        {
            get
            {
                return _project.RunCondition;
            }
            set
            {
                _project.RunCondition = value;
            }
        }
    }
}
