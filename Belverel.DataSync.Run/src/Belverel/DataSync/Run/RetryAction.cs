using System;

namespace Belverel.DataSync.Run
{
    internal partial class RetryAction
    {
        public RetryAction() { }

        /// <summary>
        /// Number of attempts used when the caller gives no count.
        /// </summary>
        private static readonly int RETRY_COUNT = 3;

        public static void Retry<T>(Action action) where T : Exception
        {
            Retry<T>(action, RETRY_COUNT);
        }

        /// <summary>
        /// Runs the action, trying again after a short pause while it throws T, at most count
        /// times; the last failure is thrown.
        /// </summary>
        public static void Retry<T>(Action action, int count) where T : Exception
        {
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    action();
                    return;
                }
                catch (T)
                {
                    if (attempt >= count)
                        throw;
                    System.Threading.Thread.Sleep(100 * attempt);
                }
            }
        }
    }
}
