/*
 * Wraps the RetrieveMultiple and Execute calls of an MsCrmProxy in a retry loop that waits and
 * tries again when the service fault carries one of three throttling error codes, and rethrows any
 * other fault at once. Each throttled attempt sleeps on the calling thread and then doubles the
 * wait. A rate-limit fault that carries a Retry-After value sleeps for that value instead, though
 * the doubling still happens. When the attempts run out, a
 * MsCrmRetryMaximumRetryAttemptedException wraps the last throttling fault.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using Belverel.DataSync.Engine;

namespace Belverel.DataSync.Providers.MSCrm2011
{


    /// <summary>
    /// Attempts an operation with an incremental retry delay strategy.
    /// References http://msdn.microsoft.com/en-us/library/gg328043(v=CRM.7).aspx
    /// </summary>
    public static class MsCrmRetry
    {
        /// <summary>
        /// These three codes are the only faults retried. IsTransientError and the if-chains in
        /// both loops test exactly these, so a new code needs a branch in each loop as well, or it
        /// falls through to the rethrow.
        /// </summary>
        private const int RateLimitExceededErrorCode = -2147015902;
        private const int TimeLimitExceededErrorCode = -2147015903;
        private const int ConcurrencyLimitExceededErrorCode = -2147015898;

        public static EntityCollection RetrieveMultipleWithIncrementalRetry(this MsCrmProxy service, QueryBase query)
        {
            // With the defaults the method makes at most five calls, sleeping 20, 40, 80, 160 and
            // 320 seconds after each throttled one, which is about ten minutes of sleeping before
            // the exception is thrown.
            return RetrieveMultipleWithIncrementalRetry(service, query, 5, 20);
        }

        /// <summary>
        /// retryCount is the total number of calls made, not extra retries after the first. Both
        /// arguments are checked before any call is made, and exceptions other than an
        /// OrganizationServiceFault fault pass straight through.
        /// </summary>
        public static EntityCollection RetrieveMultipleWithIncrementalRetry(this MsCrmProxy service, QueryBase query, int retryCount, int delay)
        {
            var retries = 0;
            // Holds the next back-off wait in seconds. It starts at delay and doubles after each
            // throttled attempt.
            var toleranceInSeconds = delay;
            // Kept so that the final exception can carry the most recent throttling fault as its
            // inner exception.
            Exception lastException = null;

            if (retryCount <= 0)
                throw new ArgumentException("Provide a retry count greater than zero.");
            if (delay <= 0)
                throw new ArgumentException("Provide a delay greater than zero.");

            while (retries < retryCount)
            {
                try
                {
                    return service.RetrieveMultiple(query);
                }
                catch (FaultException<OrganizationServiceFault> ex)
                {
                    // A bare throw rethrows non-throttling faults with their original stack trace.
                    if (!IsTransientError(ex))
                        throw;

                    lastException = ex;

                    if (ex.Detail.ErrorCode == RateLimitExceededErrorCode)
                    {
                        if ((ex.Detail?.ErrorDetails != null) &&
                             ex.Detail.ErrorDetails.ContainsKey("Retry-After"))
                        {
                            // The cast assumes the service stored Retry-After as a TimeSpan. The
                            // retry counter and the doubling below still advance, so a later
                            // fallback wait is larger even though this one was ignored.
                            var retryAfter = (TimeSpan)ex.Detail.ErrorDetails["Retry-After"];
                            Trace.WriteLine($"API Throttle-RateLimitExceeded ({retries}) waiting to retry {retryAfter}.");
                            Thread.Sleep(retryAfter);
                        }
                        else
                        {
                            Trace.WriteLine($"API Throttle-RateLimitExceeded ({retries}) waiting to retry {TimeSpan.FromSeconds(toleranceInSeconds)}.");
                            Thread.Sleep(TimeSpan.FromSeconds(toleranceInSeconds));
                        }
                        retries++;
                        // For example, with delay 20, three throttled attempts leave the next
                        // fallback wait at 160 seconds (20, 40, 80, then 160).
                        toleranceInSeconds = toleranceInSeconds * 2;
                    }
                    else if (ex.Detail.ErrorCode == TimeLimitExceededErrorCode)
                    {
                        Trace.WriteLine($"API Throttle-TimeLimitExceeded ({retries}) waiting to retry {TimeSpan.FromSeconds(toleranceInSeconds)}.");
                        Thread.Sleep(TimeSpan.FromSeconds(toleranceInSeconds));
                        retries++;
                        toleranceInSeconds = toleranceInSeconds * 2;
                    }
                    else if (ex.Detail.ErrorCode == ConcurrencyLimitExceededErrorCode)
                    {
                        Trace.WriteLine($"API Throttle-ConcurrencyLimitExceeded ({retries}) waiting to retry {TimeSpan.FromSeconds(toleranceInSeconds)}.");
                        Thread.Sleep(TimeSpan.FromSeconds(toleranceInSeconds));
                        retries++;
                        toleranceInSeconds = toleranceInSeconds * 2;
                    }
                    else
                        throw;
                }
            }

            // This is reached only after retryCount calls were all throttled. The last sleep comes
            // just before this throw.
            throw new MsCrmRetryMaximumRetryAttemptedException($"Maximum retry attempts {retryCount}, have been attempted.", lastException);
        }

        public static OrganizationResponse ExecuteQueryWithIncrementalRetry(this MsCrmProxy proxy, OrganizationRequest request)
        {
            return ExecuteQueryWithIncrementalRetry(proxy, request, 5, 20);
        }

        /// <summary>
        /// Follows the same retry rules as RetrieveMultipleWithIncrementalRetry, but runs an
        /// arbitrary OrganizationRequest through Execute.
        /// </summary>
        public static OrganizationResponse ExecuteQueryWithIncrementalRetry(this MsCrmProxy proxy, OrganizationRequest request, int retryCount, int delay)
        {
            var retries = 0;
            var toleranceInSeconds = delay;
            Exception lastException = null;

            if (retryCount <= 0)
                throw new ArgumentException("Provide a retry count greater than zero.");
            if (delay <= 0)
                throw new ArgumentException("Provide a delay greater than zero.");

            while (retries < retryCount)
            {
                try
                {
                    // The BypassCustomPluginExecution parameter is set inside the loop, so it is
                    // applied again before every attempt on the same request object.
                    if (proxy.BypassPluginExecution) {
                        request.Parameters.AddOrUpdateIfNotNull("BypassCustomPluginExecution", true);
                    }

                    return proxy.Execute(request);
                }
                catch (FaultException<OrganizationServiceFault> ex)
                {
                    if (!IsTransientError(ex))
                        throw;

                    lastException = ex;

                    if (ex.Detail.ErrorCode == RateLimitExceededErrorCode)
                    {
                        if ((ex.Detail?.ErrorDetails != null) &&
                             ex.Detail.ErrorDetails.ContainsKey("Retry-After"))
                        {
                            var retryAfter = (TimeSpan)ex.Detail.ErrorDetails["Retry-After"];
                            Trace.WriteLine($"API Throttle-RateLimitExceeded ({retries}) waiting to retry {retryAfter}.");
                            Thread.Sleep(retryAfter);
                        }
                        else
                        {
                            Trace.WriteLine($"API Throttle-RateLimitExceeded ({retries}) waiting to retry {TimeSpan.FromSeconds(toleranceInSeconds)}.");
                            Thread.Sleep(TimeSpan.FromSeconds(toleranceInSeconds));
                        }
                        retries++;
                        toleranceInSeconds *= 2;
                    }
                    else if (ex.Detail.ErrorCode == TimeLimitExceededErrorCode)
                    {
                        Trace.WriteLine($"API Throttle-TimeLimitExceeded ({retries}) waiting to retry {TimeSpan.FromSeconds(toleranceInSeconds)}.");
                        Thread.Sleep(TimeSpan.FromSeconds(toleranceInSeconds));
                        retries++;
                        toleranceInSeconds *= 2;
                    }
                    else if (ex.Detail.ErrorCode == ConcurrencyLimitExceededErrorCode)
                    {
                        Trace.WriteLine($"API Throttle-ConcurrencyLimitExceeded ({retries}) waiting to retry {TimeSpan.FromSeconds(toleranceInSeconds)}.");
                        Thread.Sleep(TimeSpan.FromSeconds(toleranceInSeconds));
                        retries++;
                        toleranceInSeconds *= 2;
                    }
                    else
                        throw;
                }
            }

            // This message carries an "API Throttle-" prefix that the RetrieveMultiple variant
            // does not have.
            throw new MsCrmRetryMaximumRetryAttemptedException($"API Throttle-Maximum retry attempts {retryCount}, have been attempted.", lastException);
        }

        /// <summary>
        /// Classifies a fault only by Detail.ErrorCode, so Detail must be non-null here and in the
        /// callers' branches.
        /// </summary>
        private static bool IsTransientError(FaultException<OrganizationServiceFault> e)
        {

            var errorcode = e.Detail.ErrorCode;
       
            if (errorcode == RateLimitExceededErrorCode ||
                errorcode == TimeLimitExceededErrorCode ||
                errorcode == ConcurrencyLimitExceededErrorCode)
            {
                return true;
            }
            return false;
            
        }
    }

    /// <summary>
    /// Both retry methods throw this exception once their attempts are used up; its inner exception
    /// is the last throttling fault seen.
    /// </summary>
    public class MsCrmRetryMaximumRetryAttemptedException : Exception
    {
        public MsCrmRetryMaximumRetryAttemptedException(string message) : base(message)
        { }

        public MsCrmRetryMaximumRetryAttemptedException(string message, Exception innerException) : base(message, innerException)
        { }
    }
}
