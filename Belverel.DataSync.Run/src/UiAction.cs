using System;
using Belverel.DataSync.Run.Actions;

// ReSharper disable ArrangeThisQualifier
// A user interface action that remembers the exception it raised
internal abstract class UiAction
{
    // An Exception Raised in Execute
    private Exception error;

    // The executor for the action
    public abstract ActionResult Execute(IUIContext context);

    /// <summary>
    /// Derived actions call this; an action starts with no recorded error, so GetError returns null
    /// until SetError is called.
    /// </summary>
    protected UiAction() { }

    // The exception raised in the action
    public Exception GetError() => error;

    // Sets the exception
    public void SetError(Exception exception) => error = exception;
}
