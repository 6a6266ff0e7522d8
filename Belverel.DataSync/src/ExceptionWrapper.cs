/*
 * Captures an exception's type name, target site, message, stack trace and XML form once, at
 * construction, and exposes them together with formatted-message helpers. A null exception leaves
 * every property null.
 */
using System;

namespace Belverel.DataSync
{
    public class ExceptionWrapper<T> where T : Exception
    {
        private readonly string _title;
        private readonly string _method;
        private readonly string _message;
        private readonly string _stackTrace;
        private readonly string _exceptionXml;
        private readonly T _ex;

        public ExceptionWrapper(T e)
        {
            if (e != null)
            {
                var type = e.GetType();
                _ex = e;
                _title = type.Namespace + "." + type.Name;
                _method = e.TargetSite != null ? e.TargetSite.ToString() : "None";
                _message = e.Message;
                _stackTrace = e.StackTrace;

                // XML formatting can throw from reflected property getters. Any such failure is
                // swallowed and leaves ExceptionXml null, so building a wrapper does not throw on
                // that account.
                try
                {
                    _exceptionXml = ExceptionToXml.FormatException(e);
                }
                catch (Exception)
                {
                    //eat it.
                }
            }
        }
        public string Title
        {
            get { return _title; }
        }

        public string Method
        {
            get { return _method; }
        }

        public string Message
        {
            get { return _message; }
        }

        public string StackTrace
        {
            get { return _stackTrace; }
        }

        public string ExceptionXml
        {
            get { return _exceptionXml; }
        }

        public T Exception
        {
            get { return this._ex; }
        }

        public string FormattedMessage
        {
            // For the message Boom from System.InvalidOperationException, this yields Boom, a
            // blank line, then [Type]: System.InvalidOperationException, then [Method]: followed
            // by the method or None.
            get { return Message + "\r\n\r\n[Type]: " + Title + "\r\n[Method]: " + Method; }
        }


        public static string GetFormattedMessage(T e)
        {
            return string.Format("{0}: {1}.{2}\n{3}",
                e.Message,
                e.GetType().Namespace,
                e.GetType().Name,
                e.TargetSite );
        }

        /// <summary>
        /// Uses the same layout as the other overload but puts callerName on its own line between
        /// the type line and the target site. A null e throws NullReferenceException.
        /// </summary>
        public static string GetFormattedMessage(T e, string callerName)
        {
            return string.Format("{0}: {2}.{3}\n{1}\n{4}",
                e.Message,
                callerName,
                e.GetType().Namespace,
                e.GetType().Name,
                e.TargetSite);
        }
    }
}
