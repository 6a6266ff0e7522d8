/*
 * Base for steps run against a settings writer, with a slot that callers set and read for an
 * exception; both execute methods report failure unless a subclass overrides them.
 */
using System;
using System.Threading.Tasks;

internal abstract class ExecutionStep
{
    private Exception exception;

    protected ExecutionStep()
    {
    }

    public Exception GetException()
    {
        return exception;
    }

    public void SetException(Exception value)
    {
        exception = value;
    }

    public virtual ActionResult Execute(ISettingsWriter writer)
    {
        return ActionResult.Fail;
    }

    public virtual Task<ActionResult> ExecuteAsync(ISettingsWriter writer)
    {
        // Returns an already completed task, so awaiting the default does no work.
        return Task.FromResult(ActionResult.Fail);
    }
}
