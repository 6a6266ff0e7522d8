/*
 * Holds one process-wide interactive flag. It reads false until SetInteractiveMode is called.
 */
namespace Belverel.DataSync
{
    public static class DataSyncSession
    {
        private static bool _IsInteractive;

        public static void SetInteractiveMode(bool isInteractive)
        {
            _IsInteractive = isInteractive;
        }

        public static bool IsInteractive =>
            _IsInteractive;
    }
}
