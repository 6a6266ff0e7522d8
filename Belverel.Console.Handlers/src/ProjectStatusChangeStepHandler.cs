/*
 * Enables or disables a project chosen by name. It loads the project, sets Enabled from the
 * ProjectStatus text through BooleanHelper, logs the new value and saves it with
 * ProjectUpdateMetaData.
 */
using Belverel.Console.Library;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Handlers;

namespace Belverel.Console.Handlers
{
    public class ProjectStatusChangeData
    {
        [Designer(ControlType = DesignerControlType.SingleSelectDropDown, Description = "Project", ListValuesDataSource = typeof(ProjectListItems))]
        public string ProjectName { get; set; }

        [Designer(ControlType = DesignerControlType.SingleSelectDropDown, Description = "Project Status", ListValuesDataSource = typeof(EnabledListItems))]
        public string ProjectStatus { get; set; }

        public ProjectStatusChangeData()
        {
            // The default status text is "1".
            ProjectStatus = 1.ToString();
        }
    }

    [Designer(DisplayName = "Project Status Change", Description = "Enables/Disables an Ouvvi Project.")]
    public class ProjectStatusChangeStepHandler : StepHandler<ProjectStatusChangeData>
    {
        public override StepExecuteResult Execute(ProjectStatusChangeData data)
        {
            var project = DataService.ProjectGet(data.ProjectName);

            if (project != null)
            {
                project.Enabled = BooleanHelper.GetBoolValue(data.ProjectStatus);
                
                // The entry is logged before the save, so it appears even if ProjectUpdateMetaData
                // throws.
                LogInformationMessage(nameof(ProjectStatusChangeStepHandler), $"Set Project:{project.Name} Enabled:{project.Enabled}");

                DataService.ProjectUpdateMetaData(project);
            }
            else
            {
                // An unknown name fails the step with the name as the trace, and nothing is
                // changed.
                return StepExecuteResult.ErrorResult($"Unable to locate a project named {data.ProjectName}.", data.ProjectName);
            }

            return StepExecuteResult.Success;
        }
    }
}
