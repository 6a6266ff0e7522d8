using Belverel.Console.Library.Entities;

namespace Belverel.Console.Web.Library.ViewModels
{
    /// <summary>
    /// A step's change set in a project run, with the project and step names.
    /// </summary>
    public class ChangeSetViewModel
    {
        readonly ChangeSet _ChangeSet;

        public int ID => _ChangeSet.ID;

        public long InstanceID => _ChangeSet.InstanceID;

        public int ProjectID => _ChangeSet.ProjectID;

        public int StepID => _ChangeSet.StepID;

        public string ProjectName { get; set; }

        public string StepName { get; set; }

        public ChangeSetViewModel(ChangeSet changeSet)
        {
            _ChangeSet = changeSet;
        }
    }
}
