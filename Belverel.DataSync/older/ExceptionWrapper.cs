/*
 * Captures an exception's full type name, target method, message, stack trace and an XML rendering
 * as read-only strings. It builds one-line summaries from these fields or, through the static
 * helpers, directly from an exception.
 */
using System;

namespace Belverel.DataSync
{
    public class ExceptionWrapper<T> where T : Exception
    {
        public string Title { get; }
        public string Method { get; }
        public string Message { get; }
        public string StackTrace { get; }
        public string ExceptionXml { get; }

        public T Exception { get; }

        public string FormattedMessage
        {
            get
            {
                // For example, Message "Bad", Title "System.ArgumentException" and Method "Void
                // Run()" give "Bad System.ArgumentException at Void Run()".
                return Message + " " + Title + " at " + Method;
            }
        }

        public ExceptionWrapper(T e)
        {
            // A null exception leaves every property null, so FormattedMessage then yields only "
            // at ".
            if (e != null)
            {
                var t = e.GetType();

                Exception = e;
                Title = t.Namespace + "." + t.Name;
                Method = e.TargetSite != null ? e.TargetSite.ToString() : "Unknown";
                Message = e.Message;
                StackTrace = e.StackTrace;

                // A failure in XML formatting is swallowed, which leaves ExceptionXml null while
                // the other fields stay set.
                try
                {
                    ExceptionXml = ExceptionToXml.FormatException(e);
                }
                catch (Exception)
                {
                }
            }
        }

        public static string GetFormattedMessage(T e)
        {
            // A null TargetSite formats as an empty string here, not as "Unknown".
            return string.Format("{0} {1}.{2} at {3}", e.Message, e.GetType().Namespace, e.GetType().Name, e.TargetSite);
        }

        public static string GetFormattedMessage(T e, string callerName)
        {
            return string.Format("{0} at {1} {2}.{3} {4}", e.Message, callerName, e.GetType().Namespace, e.GetType().Name, e.TargetSite);
        }
    }
}
