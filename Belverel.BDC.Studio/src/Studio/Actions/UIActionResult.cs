/*
 * Gives the outcome an action reports back. For example, ActionFileSaveAs always returns Success.
 */
namespace Belverel.BDC.Studio.Actions
{
    enum UIActionResult
    {
        Success,
        Failure
    }
}
