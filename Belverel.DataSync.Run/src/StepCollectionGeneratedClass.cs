using System.Windows.Forms;
using Belverel.DataSync.Run;
using Belverel.DataSync.Run.Actions;
using Belverel.DataSync.Run.Factories;
using Belverel.DataSync.Run.Interfaces;
using Belverel.DataSync.Run.Models;

/// <summary>
/// Inserts a renamed copy of the current step at the current step index and leaves the original in
/// place. Any cancel along the way adds nothing.
/// </summary>
internal sealed class EditStepAction : UiAction
{
    // <summary>
    // Executes the action against the current context.
    // </summary>
    // <param name="context">The context.</param>
    public override ActionResult Execute(IUIContext context)
    {
        // The new handler gets a context that carries the solution, settings and security service,
        // so it can work without a running execution.
        NullExecutionContext executionContext = new NullExecutionContext(context.Solution, context.ApplicationSettings, context.SecurityService);
        IStepHandler stepHandler = context.Step;
        if (null != stepHandler)
        {
            using (RenameStepForm editor = new RenameStepForm(stepHandler))
            {
                if (editor.ShowDialog(context.MainForm) == DialogResult.OK)
                {
                    // A new instance of the same handler type is created, so edits never touch the
                    // original. A null result means the factory has no handler for the type, and
                    // the action is cancelled.
                    IStepHandler handlerInstance = StepFactory.GetHander(stepHandler.GetType());
                    if (handlerInstance != null)
                    {
                        handlerInstance.ExecutionContext = executionContext;
                        // The copy keeps the original's run condition. Only the name changes.
                        handlerInstance.RunCondition = stepHandler.RunCondition;
                        handlerInstance.Name = editor.GetName();

                        // Data-sync handlers keep their settings in a file. That file is copied
                        // under the new name and the config dialog is skipped.
                        if (handlerInstance.IsDataSyncHandler)
                        {
                            // Relative to the current working directory, e.g. a new name "Nightly"
                            // gives "Nightly.dsync.job". If that file already exists, the action
                            // is cancelled.
                            string configFile = editor.GetName() + ".dsync.job";
                            if (System.IO.File.Exists(configFile))
                                return ActionResult.CancelAction;
                            System.IO.File.Copy(stepHandler.ConfigurationData, configFile);
                            handlerInstance.PutConfig(context.Solution, configFile);

                            context.AddStep(handlerInstance, context.StepIndex);

                            return ActionResult.ContinueAction;
                        }

                        // The other handlers get the original's configuration. The step is added
                        // only if the user then confirms the config dialog.
                        handlerInstance.PutConfig(context.Solution, stepHandler.GetConfig());

                        using (StepHandlerConfigForm f = new StepHandlerConfigForm(handlerInstance))
                        {
                            if (f.ShowDialog(context.MainForm) == DialogResult.OK)
                            {
                                context.AddStep(handlerInstance, context.StepIndex);

                                return ActionResult.ContinueAction;
                            }
                        }
                    }
                }
            }
        }
        // Reached when there is no step, the factory returns null, or a dialog is cancelled.
        return ActionResult.CancelAction;
    }
}

/// <summary>
/// Every selected step gets the same RunCondition instance, so they share it and do not get copies.
/// </summary>
internal sealed class SetRunConditionAction : UiAction
{
    // The packed run condition.
    private readonly RunCondition packedRunCondition;

    // Initializes a new instance of the <see cref="T:SetRunConditionAction"/> class.
    public SetRunConditionAction(RunCondition runCondition)
    {
        packedRunCondition = runCondition;
    }

    // Gets the run condition.
    // <returns>The Belverel.DataSync.Run.Models.RunCondition.</returns>
    public RunCondition GetError()
    {
        return packedRunCondition;
    }

    // <summary>
    // Executes the action against the current context.
    // </summary>
    // <param name="context">The context.</param>
    public override ActionResult Execute(IUIContext context)
    {
        // Iterate the selected steps and assign the RunCondition.
        foreach (IStepHandler step in context.SelectedSteps)
        {
            // An empty selection changes nothing and still reports Continue.
            step.RunCondition = GetError();
        }
        return ActionResult.ContinueAction;
    }
}

internal sealed class NewSolutionAction : UiAction
{
    // <summary>
    // Executes the action against the current context.
    // </summary>
    // <param name="context">The context.</param>
    public override ActionResult Execute(IUIContext context)
    {
        // When there are unsaved changes, the registered action runs first. Any result other than
        // Continue aborts, so unsaved work is not dropped.
        if (context.Dirty)
        {
            ActionResult result = ActionRegistry.GetAction(ResourceStrings.GetString(-1051494484)).Execute(context);
            if (result != ActionResult.ContinueAction)
                return ActionResult.CancelAction;
        }

        // The log is cleared only after the new solution exists, so an aborted save keeps the old
        // log.
        context.SolutionNew();
        context.LogClear();

        return ActionResult.ContinueAction;
    }
}
