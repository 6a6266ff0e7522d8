/*
 * Outcome of a UI action; File.Close goes on only on Success.
 */
namespace Belverel.DataSync.Run.Actions
{
    enum UIActionResult : int
    {
        Success = 0,
       
        Failure = 1
    }
}
