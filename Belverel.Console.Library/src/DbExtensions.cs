/*
 * Extension methods over SqlClient that turn raw column values into .NET values and run connection
 * opens and command executions inside a retry loop. Each Execute*WithRetry variant hands its work
 * to RetryAction or RetryActionAsync, which repeat the delegate only while the thrown SqlException
 * carries an error number that IsTransient accepts. Inside the delegate,
 * EnsureValidConnection(Async) opens a connection that isn't open through OpenWithRetry(Async), so
 * the open has its own retry loop nested inside the command's loop. If execution throws
 * SqlException, a connection that this helper opened is closed again so the next attempt reopens
 * it; a connection the caller opened is left as it was.
 */
using System;

using Microsoft.Data.SqlClient;

namespace Belverel.Console.Library
{
    public static class DbExtensions
    {
        /// <summary>
        /// Maximum number of attempts per retry loop, counting the first one, so at most
        /// RETRY_COUNT - 1 backoff sleeps happen.
        /// </summary>
        private static readonly int RETRY_COUNT = 5;

        /// <summary>
        /// Null and DBNull both map to 0, so a missing value can't be told apart from a stored
        /// zero; anything else goes through Convert.ToInt64, which throws for values it can't
        /// convert, such as a non-numeric string.
        /// </summary>
        public static long AsLong(this object o)
        {
            if (o == null)
                return 0;

            if (o == DBNull.Value)
                return 0;

            return Convert.ToInt64(o);
        }

        /// <summary>
        /// Yields a value only when o is a boxed Guid; DBNull, null, or a Guid held as a string or
        /// byte array all come back as null.
        /// </summary>
        public static Guid? AsGuid(this object o)
        {
            return o as Guid?;
        }

        /// <summary>
        /// Transient SqlExceptions from Open are retried up to RETRY_COUNT times with RetryAction's
        /// backoff; any other exception propagates on the first failure.
        /// </summary>
        public static void OpenWithRetry(this SqlConnection connection)
        {
            RetryAction(delegate
            {
                connection.Open();
            });
        }

        public static async System.Threading.Tasks.Task OpenWithRetryAsync(this SqlConnection connection)
        {
            await RetryActionAsync(async () =>
            {
                await connection.OpenAsync().ConfigureAwait(false);
            });
        }

        /// <summary>
        /// The result is captured from the delegate into returnValue because RetryAction returns
        /// nothing; it ends up holding the value from the successful attempt.
        /// </summary>
        public static object ExecuteScalarWithRetry(this SqlCommand command)
        {
            object returnValue = null;

            RetryAction(delegate
            {
                // True only when this attempt opened the connection, which decides whether the
                // catch below may close it.
                bool hasOpennedConnection = EnsureValidConnection(command);

                try
                {
                    returnValue = command.ExecuteScalar();
                }
                catch (SqlException)
                {
                    // Closing a connection this helper opened means the next attempt's
                    // EnsureValidConnection finds it closed and opens it again; the exception is
                    // rethrown so RetryAction can judge whether it is transient.
                    if (hasOpennedConnection && command.Connection != null && command.Connection.State == System.Data.ConnectionState.Open)
                        command.Connection.Close();

                    throw;
                }
            });

            return returnValue;
        }

        public static async System.Threading.Tasks.Task<object> ExecuteScalarWithRetryAsync(this SqlCommand command)
        {
            object returnValue = null;

            await RetryActionAsync(async () =>
            {
                bool hasOpennedConnection = await EnsureValidConnectionAsync(command).ConfigureAwait(false);

                try
                {
                    returnValue = await command.ExecuteScalarAsync().ConfigureAwait(false);
                }
                catch (SqlException)
                {
                    if (hasOpennedConnection && command.Connection != null && command.Connection.State == System.Data.ConnectionState.Open)
                        command.Connection.Close();

                    throw;
                }
            }).ConfigureAwait(false);

            return returnValue;
        }

        /// <summary>
        /// Starts at -1 and is overwritten by the row count of the successful attempt; every
        /// failure path ends in an exception rather than a return.
        /// </summary>
        public static Int32 ExecuteNonQueryWithRetry(this SqlCommand command)
        {
            Int32 returnValue = -1;

            RetryAction(delegate
            {
                bool hasOpennedConnection = EnsureValidConnection(command);

                try
                {
                    returnValue = command.ExecuteNonQuery();
                }
                catch (SqlException)
                {
                    if (hasOpennedConnection && command.Connection != null && command.Connection.State == System.Data.ConnectionState.Open)
                        command.Connection.Close();

                    throw;
                }
            });

            return returnValue;
        }

        public static async System.Threading.Tasks.Task<Int32> ExecuteNonQueryWithRetryAsync(this SqlCommand command)
        {
            Int32 returnValue = -1;

            await RetryActionAsync(async () =>
            {
                bool hasOpennedConnection = await EnsureValidConnectionAsync(command).ConfigureAwait(false);

                try
                {
                    returnValue = await command.ExecuteNonQueryAsync().ConfigureAwait(false);
                }
                catch (SqlException)
                {
                    if (hasOpennedConnection && command.Connection != null && command.Connection.State == System.Data.ConnectionState.Open)
                        command.Connection.Close();

                    throw;
                }
            }).ConfigureAwait(false);

            return returnValue;
        }

        /// <summary>
        /// On success the reader is returned with its connection still open, including one this
        /// helper opened, so the caller owns both; passing CommandBehavior.CloseConnection to the
        /// other overload makes closing the reader also close the connection.
        /// </summary>
        public static SqlDataReader ExecuteReaderWithRetry(this SqlCommand command)
        {
            SqlDataReader returnValue = null;

            RetryAction(delegate
            {
                bool hasOpennedConnection = EnsureValidConnection(command);

                try
                {
                    returnValue = command.ExecuteReader();
                }
                catch (SqlException)
                {
                    if (hasOpennedConnection && command.Connection != null && command.Connection.State == System.Data.ConnectionState.Open)
                        command.Connection.Close();

                    throw;
                }
            });

            return returnValue;
        }

        public static SqlDataReader ExecuteReaderWithRetry(this SqlCommand command, System.Data.CommandBehavior commandBehavior)
        {
            SqlDataReader returnValue = null;

            RetryAction(delegate
            {
                bool hasOpennedConnection = EnsureValidConnection(command);

                try
                {
                    returnValue = command.ExecuteReader(commandBehavior);
                }
                catch (SqlException)
                {
                    if (hasOpennedConnection && command.Connection != null && command.Connection.State == System.Data.ConnectionState.Open)
                        command.Connection.Close();

                    throw;
                }
            });

            return returnValue;
        }

        public static async System.Threading.Tasks.Task<SqlDataReader> ExecuteReaderWithRetryAsync(this SqlCommand command, System.Data.CommandBehavior commandBehavior)
        {
            SqlDataReader returnValue = null;

            await RetryActionAsync(async () =>
            {
                bool hasOpennedConnection = await EnsureValidConnectionAsync(command).ConfigureAwait(false);
                try
                {
                    returnValue = await command.ExecuteReaderAsync(commandBehavior).ConfigureAwait(false);
                }
                catch (SqlException)
                {
                    if (hasOpennedConnection && command.Connection != null && command.Connection.State == System.Data.ConnectionState.Open)
                        command.Connection.Close();

                    throw;
                }
            }).ConfigureAwait(false);

            return returnValue;
        }

        public static async System.Threading.Tasks.Task<SqlDataReader> ExecuteReaderWithRetryAsync(this SqlCommand command)
        {
            SqlDataReader returnValue = null;

            await RetryActionAsync(async () =>
            {
                bool hasOpennedConnection = await EnsureValidConnectionAsync(command).ConfigureAwait(false);

                try
                {
                    returnValue = await command.ExecuteReaderAsync().ConfigureAwait(false);
                }
                catch (SqlException)
                {
                    if (hasOpennedConnection && command.Connection != null && command.Connection.State == System.Data.ConnectionState.Open)
                        command.Connection.Close();

                    throw;
                }
            }).ConfigureAwait(false);

            return returnValue;
        }

        /// <summary>
        /// Returns false when command is null or its connection is already Open; any other state
        /// goes through OpenWithRetry. A transient SqlException that outlasts that inner loop
        /// reaches the caller's outer loop and counts there as one more transient failure, so one
        /// command call can make up to 5 × 5 = 25 open attempts.
        /// </summary>
        private static bool EnsureValidConnection(SqlCommand command)
        {
            if (command != null && command.Connection.State != System.Data.ConnectionState.Open)
            {
                OpenWithRetry(command.Connection);

                return true;
            }

            return false;
        }

        private static async System.Threading.Tasks.Task<bool> EnsureValidConnectionAsync(SqlCommand command)
        {
            if (command != null && command.Connection.State != System.Data.ConnectionState.Open)
            {
                await OpenWithRetryAsync(command.Connection).ConfigureAwait(false);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs action up to RETRY_COUNT times. Success returns at once; a SqlException that
        /// IsTransient rejects is rethrown at once; a transient one is rethrown only on the last
        /// attempt. The wait between attempts is 3^retry seconds: 3 s after attempt 1, then 9, 27
        /// and 81 s, which adds up to 120 s before the fifth try. Exceptions other than
        /// SqlException are not caught.
        /// </summary>
        private static async System.Threading.Tasks.Task RetryActionAsync(Func<System.Threading.Tasks.Task> action)
        {
            int retry = 0;
            do
            {
                retry++;
                try
                {
                    await action();
                    return;
                }
                catch (SqlException sqlException)
                {
                    if (IsTransient(sqlException))
                    {
                        if (retry >= RETRY_COUNT)
                        {
                            throw;
                        }
                    }
                    else
                    {
                        throw;
                    }
                }
                // Thread.Sleep blocks the thread running this continuation for the whole wait
                // rather than awaiting a delay.
                System.Threading.Thread.Sleep((int)Math.Pow(3, retry) * 1000);
                
            } while (retry < RETRY_COUNT);

            throw new ApplicationException();
        }

        /// <summary>
        /// Synchronous counterpart of RetryActionAsync, with the same attempt count, rethrow rules
        /// and 3^retry second waits.
        /// </summary>
        private static void RetryAction(Action action)
        {
            int retry = 0;
            do
            {
                retry++;
                try
                {
                    action();
                    return;
                }
                catch (SqlException sqlException)
                {
                    if (IsTransient(sqlException))
                    {
                        if (retry >= RETRY_COUNT)
                        {
                            throw;
                        }
                    }
                    else
                    {
                        throw;
                    }
                }
                System.Threading.Thread.Sleep((int)Math.Pow(3, retry) * 1000);
            } while (retry < RETRY_COUNT);

            throw new ApplicationException();
        }

        /// <summary>
        /// A SqlException counts as transient when any one of its errors has a number in this list;
        /// if none of its errors do, it is not retried.
        /// </summary>
        private static bool IsTransient(SqlException sqlException)
        {
            foreach (SqlError error in sqlException.Errors)
            {
                switch (error.Number)
                {
                    case 20:
                    case 64:
                    case 233:
                    case 10053:
                    case 10054:
                    case 10060:
                    case 40143:
                    case 40197:
                    case 40501:
                    case 40613:
                        return true;
                }
            }

            return false;
        }
    }

}
