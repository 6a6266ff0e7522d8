/*
 * Starts another project from a step, either fire-and-forget or waiting for it to finish. To wait,
 * the step re-queues with the started instance ID as its token. Each call reads State first: a
 * numeric State means a child instance is being tracked and is synchronised, and otherwise the
 * named project is looked up and started if it is enabled. ProjectListItems feeds project names to
 * the designer dropdowns, and TransformMessage reads the Command element into step data, letting a
 * ProjectID attribute override the name.
 */
using Belverel.Console.Library;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Handlers;
using Belverel.Console.Library.Interfaces;
using System;
using System.IO;
using System.Web;
using System.Xml;

namespace Belverel.Console.Handlers
{
    public class ProjectStepData
    {
        [Designer(ControlType = DesignerControlType.SingleSelectDropDown, Description = "Project", ListValuesDataSource = typeof(ProjectListItems))]
        public string ProjectName { get; set; }

        [Designer(ControlType = DesignerControlType.CheckBox, Description = "Wait for Completion")]
        public string WaitForProject { get; set; }
        [Designer(ControlType = DesignerControlType.TextMultiLine, Description = "Context Value")]
        public string Context { get; set; }
    }

    public class ProjectListItems : DesignerListCollection
    {
        /// <summary>
        /// Adds one item per project from ProjectGetList, with the name as both value and text, so
        /// the selected value is the name that Execute looks up.
        /// </summary>
        public ProjectListItems(IDataService dataService)
        {
            foreach (var project in dataService.ProjectGetList())
            {
                Add(new DesignerListItem()
                {
                    Value = project.Name,
                    Text = project.Name
                });
            }
        }
    }

    [Designer(DisplayName = "Ouvvi Project", Description = "Calls another Ouvvi Project.")]
    public class ProjectStepHandler : StepHandler<ProjectStepData>
    {
        private const string WAIT_MESSAGE = "WAIT_FOR_PROJECT";

        public override StepExecuteResult Execute(ProjectStepData data)
        {
            // A WAIT_FOR_PROJECT state only re-queues again; this handler never produces that
            // token itself.
            if (WAIT_MESSAGE.Equals(State, StringComparison.OrdinalIgnoreCase))
            {
                return StepExecuteResult.ReQueueResult(WAIT_MESSAGE);
            }
            
            // A numeric state is a child instance ID, and its synchronised result decides the
            // step. Any result that is neither failure nor success re-queues with the same ID.
            if (long.TryParse(State, out var instanceId))
            {
                var result = ControllerService.SynchroniseInstance(instanceId);

                if (result.Type == StepExecuteResultType.Failure)
                {
                    // The child's message and trace are passed up unchanged.
                    return StepExecuteResult.ErrorResult(result.Message, result.Trace);
                }

                if (result.Type == StepExecuteResultType.Success)
                {
                    return StepExecuteResult.Success;
                }

                return StepExecuteResult.ReQueueResult(instanceId.ToString());
            }

            var wait = BooleanHelper.GetBoolValue(data.WaitForProject);
            var project = DataService.ProjectGet(data.ProjectName);

            if (project == null)
            {
                return StepExecuteResult.ErrorResult("Cannot find Project", data.ProjectName);
            }

            if (project.Enabled)
            {
                // The step's own Context is used when the Context field is empty. The branch name
                // is the current branch plus the project ID, so "Main" and ID 42 give "Main/B42".
                var procInstanceId = ControllerService.StartProject(project, string.IsNullOrEmpty(data.Context) ? Context : data.Context, InstanceID, $"{BranchName}/B{project.ID}");

                if (!wait)
                {
                    return StepExecuteResult.SuccessProjectStart;
                }

                // The child instance ID becomes the re-queue token, in the numeric form that the
                // State check above parses.
                return StepExecuteResult.ReQueueResult(procInstanceId.ToString());
            }

            // A disabled project is never started, and the step fails with its name.
            return StepExecuteResult.ErrorResult("Project is disabled", project.Name);
        }

        public override ProjectStepData TransformMessage(string message)
        {
            var command = new ProjectStepData();

            if (!string.IsNullOrEmpty(message))
            {
                using (var rdr = new StringReader(message))
                {
                    var xtr = new XmlTextReader(rdr);
                    xtr.XmlResolver = null;

                    // Every Command element is read because there is no break, so when several
                    // appear the last one wins.
                    while (xtr.Read())
                    {
                        if (xtr.NodeType == XmlNodeType.Element && xtr.Name.Equals("Command", StringComparison.OrdinalIgnoreCase))
                        {
                            command.ProjectName = XmlHelper.GetAttributeVal<string>(xtr, "ProjectName", null);
                            // A missing WaitForProject attribute defaults to the false string.
                            command.WaitForProject = XmlHelper.GetAttributeVal(xtr, "WaitForProject", BooleanHelper.GetBoolString(false));
                            command.Context = XmlHelper.GetAttributeVal<string>(xtr, "Context");

                            var project_id = XmlHelper.GetAttributeVal<string>(xtr, "ProjectID");

                            // A ProjectID that matches a project replaces the name, while an
                            // unmatched ID leaves the name attribute in place. Non-numeric text
                            // makes Convert.ToInt32 throw.
                            if (!string.IsNullOrEmpty(project_id))
                            {
                                var project = DataService.ProjectGet(Convert.ToInt32(project_id));

                                if (project != null)
                                {
                                    command.ProjectName = project.Name;
                                }
                            }
                        }
                    }
                }
            }

            return command;
        }
    }
}
