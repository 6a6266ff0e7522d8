using System;
using System.Net;
using System.Threading;

namespace Belverel.Console.Library
{
    public static partial class WebRequestHelperExtensions
    {
        /// <summary>
        /// Runs the action up to RETRY_COUNT times while it throws TException; a WebException that is not
        /// transient (404, 400, 403, 401) is thrown at once. Waits one second more before each new attempt.
        /// </summary>
        private static void RetryAction<TException>(Action action) where TException : Exception
        {
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    action();
                    return;
                }
                catch (TException e) when (attempt < RETRY_COUNT && (!(e is WebException webException) || IsTransient(webException)))
                {
                    Thread.Sleep(TimeSpan.FromSeconds(attempt));
                }
            }
        }
    }
}
