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
    }
}
