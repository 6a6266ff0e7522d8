/*
 * Blocks until a given task finishes, awaiting it inside Task.Run so its continuation resumes on
 * the thread pool rather than on the blocked caller's context.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Belverel.Console.Library
{
    public class AsyncHelper
    {
        public static T Invoke<T>(Task<T> task, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The token only stops the wrapper from starting and does not cancel the task passed
            // in; GetResult rethrows the task's own exception unwrapped.
            return Task.Run(async () => { return await task; }, cancellationToken).GetAwaiter().GetResult();
        }

        public static void Invoke(Task task, CancellationToken cancellationToken = default(CancellationToken))
        {
            Task.Run(async () => { await task; }, cancellationToken).GetAwaiter().GetResult();
        }
    }
}
