/*
 * Turns an exception and its chain of inner exceptions into text, one line per exception.
 */
using System;
using System.Text;

namespace Belverel.DataSync.Studio
{
    internal static class ExceptionHelper
    {
        /// <summary>
        /// Each line is "TypeName-&gt;Message", indented by one more tab than the line before. For
        /// example, an outer InvalidOperationException wrapping an IOException gives
        /// "InvalidOperationException-&gt;…" and then "\tIOException-&gt;…". A null argument gives
        /// an empty string.
        /// </summary>
        public static String GetExceptionMessage(Exception e)
        {
            StringBuilder sb = new StringBuilder();
            var ex = e;
            var indent = string.Empty;
            while (ex != null)
            {
                sb.AppendLine(String.Format("{0}{1}->{2}", indent, ex.GetType().Name, ex.Message));
                ex = ex.InnerException;
                indent += "\t";
            }
            return sb.ToString();
        }
    }
}
