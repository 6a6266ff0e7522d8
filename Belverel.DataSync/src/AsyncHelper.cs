using System.Threading;
using System.Threading.Tasks;

namespace Belverel.DataSync
{
    public class AsyncHelper
    {
        /// <summary>
        /// Invoke a method asynchronously for .Net 2.0 code that can't use await
        /// </summary>
        public static T Invoke<T>(Task<T> task, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Awaiting on a pool thread keeps the continuation off the blocked caller's context.
            // GetResult rethrows the original exception, not an AggregateException. The token only
            // stops the wrapper from starting.
            return Task.Run(async () => await task, cancellationToken).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Invoke a method asynchronously for .Net 2.0 code that can't use await
        /// </summary>
        public static void Invoke(Task task, CancellationToken cancellationToken = default(CancellationToken))
        {
            Task.Run(async () => await task, cancellationToken).GetAwaiter().GetResult();
        }
    }
}
