using System;

namespace Belverel.Console.Library
{
    /// <summary>
    /// Wraps an Ouvvi Exception.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class OuvviExceptionWrapper<T> where T : Exception
    {
        public string Title { get; }

        public string Method { get; }

        public string Message { get; }

        public string StackTrace { get; }

        public string ExceptionXml { get; }

        public T Exception { get; }

        /// <summary>
        /// Gets the formatted message.
        /// </summary>
        /// <value>The formatted message.</value>
        public string FormattedMessage => Message + " " + Title + " at " + Method;

        /// <summary>
        /// Initializes a new instance of the <see cref="OuvviExceptionWrapper{T}"/> class.
        /// </summary>
        /// <param name="e">The e.</param>
        public OuvviExceptionWrapper(T e)
        {
            // A null exception leaves every property null, and FormattedMessage then gives " " + "
            // at ".
            if (e != null)
            {
                var t = e.GetType();

                Exception = e;
                Title = t.Namespace + "." + t.Name;
                // TargetSite can be null, for example on an exception that was never thrown.
                Method = e.TargetSite?.ToString() ?? "Unknown";
                Message = e.Message;
                StackTrace = e.StackTrace;

                // Building the XML must not stop the wrapper from being made; on failure
                // ExceptionXml stays null.
                try
                {
                    // Get an XML representation of the exception and inner exceptions
                    ExceptionXml = ExceptionToXml.FormatException(e);
                }
                catch (Exception)
                {
                    // Do nothing
                }
            }
        }

        /// <summary>
        /// Gets the formatted message.
        /// </summary>
        /// <param name="e">The e.</param>
        /// <returns></returns>
        public static string GetFormattedMessage(T e)
        {
            // Throws NullReferenceException if e is null, unlike the constructor.
            return $"{e.Message} {e.GetType().Namespace}.{e.GetType().Name} at {e.TargetSite}";
        }

        /// <summary>
        /// Gets the formatted message.
        /// </summary>
        /// <param name="e">The e.</param>
        /// <param name="callerName">Name of the caller.</param>
        /// <returns>System.String.</returns>
        public static string GetFormattedMessage(T e, string callerName)
        {
            return $"{e.Message} at {callerName} {e.GetType().Namespace}.{e.GetType().Name} {e.TargetSite}";
        }
    }
}
