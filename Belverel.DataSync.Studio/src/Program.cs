/*
 * Turns an unhandled UI-thread exception into a message box or a dedicated dialog, choosing the
 * text by exception type and appending inner exceptions. Separately, it writes error text to Trace
 * and to a log file whose name carries a timestamp. The handler re-posts itself onto the first
 * open form's thread before showing anything, so it can be raised from any thread.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Web.Services.Protocols;
using System.Windows.Forms;
using Belverel.DataSync;
using Belverel.DataSync.Engine;

internal static class ErrorHandling
{
    /// <summary>
    /// When no form is open, or the exception is null, nothing is shown or traced.
    /// </summary>
    static void this_UnhandledException(object sender, System.Threading.ThreadExceptionEventArgs e)  
    {
        if (Application.OpenForms.Count > 0)
        {
            // Posts the same call again through BeginInvoke onto the first form's thread and
            // returns. On that second pass InvokeRequired is false, so the second pass does the
            // actual display.
            if (Application.OpenForms[0].InvokeRequired)
            {
                Application.OpenForms[0].BeginInvoke(
                    (Action<object, System.Threading.ThreadExceptionEventArgs>)this_UnhandledException, sender, e);
                return;
            }
            string strMessage;
           
            if (e.Exception != null)
            {
                strMessage = e.Exception.Message;
               
                if (e.Exception is SoapException)
                {
                    // For a SOAP fault the server's detail text is preferred, and an empty or
                    // missing detail falls back to Message. A SoapException then reaches the final
                    // else branch, where its inner exceptions are appended.
                    strMessage = ((SoapException)e.Exception).Detail != null ? ((SoapException)e.Exception).Detail.InnerText : null;
                    if (String.IsNullOrEmpty(strMessage))
                        strMessage = e.Exception.Message;
                }

                if (e.Exception is DataTransformException)
                {
                    // A DataTransformException with an inner cause gets its own dialog. Without an
                    // inner cause, the full ToString text, stack trace included, is shown instead.
                    if (e.Exception.InnerException != null)
                    {
                        using (DataTransformExceptionDialog unex = new DataTransformExceptionDialog(e.Exception as DataTransformException))
                            unex.ShowDialog();
                    }
                    else
                    {
                        strMessage = e.Exception.ToString();
                    
                        MessageBox.Show(strMessage, DialogCaptions.TitleMessage(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                }   
           
                else if (e.Exception is WebException)
                {
                    WebException webex = e.Exception as WebException;

                    // When the server sent a response body, that body is read to the end and added
                    // to the message as 'Worker Error: {Message} Error: {body}'. Otherwise only
                    // Message is used.
                    if (webex != null && webex.Response != null)
                    {
                        Stream stream = webex.Response.GetResponseStream();

                        if (stream != null && stream.CanRead)
                        {
                            using(StreamReader strReader = new StreamReader(stream))
                                strMessage = String.Format("Worker Error: {0} Error: {1}", e.Exception.Message, strReader.ReadToEnd());
                        }
                        else
                        {
                            strMessage = e.Exception.Message;
                        }
                    }
                    else
                    {
                        strMessage = e.Exception.Message;
                    }

                    Trace.TraceError(strMessage);
                    MessageBox.Show(strMessage, DialogCaptions.TitleMessage(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                else if (e.Exception is CompileException)
                {
                    // The dialog's title is set to the exception message.
                    using (CompileExceptionDialog cef = new CompileExceptionDialog(e.Exception as CompileException) { Text = e.Exception.Message })
                        cef.ShowDialog();
                }
                else
                {
                    // Each exception in the inner chain is appended as ' - Error: ...', using the
                    // SOAP detail, the missing file name or the Win32 native code where those
                    // types apply. For example, an outer 'Load failed' with an inner
                    // FileNotFoundException for 'a.dll' reads 'Load failed - Error: a.dll'.
                    Exception ex = e.Exception.InnerException;

                    while (ex != null)
                    {
                        if (ex is SoapException)
                        {
                            strMessage = String.Format("{0} - Error: {1}", strMessage, ((SoapException)ex).Detail != null ? ((SoapException)ex).Detail.InnerText : ex.Message);
                            ex = ex.InnerException;
                            continue;
                        }

                        if (ex is FileNotFoundException)
                        {
                            strMessage = String.Format("{0} - Error: {1}", strMessage, ((FileNotFoundException)ex).FileName);
                            ex = ex.InnerException;
                            continue;
                        }

                        if (ex is Win32Exception)
                        {
                            strMessage = String.Format("{0} - Error: {1}", strMessage, ((Win32Exception)ex).NativeErrorCode);
                            ex = ex.InnerException;
                            continue;
                        }

                        strMessage = String.Format("{0} - Error: {1}", strMessage, ex.Message);
                        ex = ex.InnerException;
                    }

                    Trace.TraceError(strMessage);
                    MessageBox.Show(strMessage, DialogCaptions.TitleMessage(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }   
        }
    }

    /// <summary>
    /// Write the error message to the Trace and a log file.
    /// </summary>
    /// <param name="strMessage"></param>
    public static void LogError(string strMessage)
    {
        // A SystemException thrown by tracing or by file I/O is swallowed, so a failed log write
        // does not reach the caller.
        try
        {
            System.Diagnostics.Trace.TraceError(strMessage);

            // The file is written to the user's Personal folder and named with the current time to
            // the second. Calls in different seconds therefore create separate files, while calls
            // within the same second append to one file.
            using (StreamWriter sw = File.AppendText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), String.Format("DataSyncStudio-EXCEPTION-LOG-{0}.txt", DateTime.Now.ToString("yyyy-MM-dd-HHmmss", CultureInfo.InvariantCulture)))))
            {
                sw.WriteLine(DateTime.Now);
                sw.WriteLine("--------------------------------------");
                sw.WriteLine(strMessage);
                sw.WriteLine("--------------------------------------");
                sw.WriteLine();
            }
        }
        catch (SystemException)
        {
        }
    }
}
