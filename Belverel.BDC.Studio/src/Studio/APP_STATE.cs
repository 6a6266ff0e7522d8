/*
 * Lists the states the studio application can be in.
 */
namespace Belverel.BDC.Studio
{
    public enum APP_STATE
    {
        None,
        Connected,
        Build,
        Save
    }
}
