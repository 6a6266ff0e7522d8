/*
 * Turns an exception into an error dialog, choosing the dialog by the exception's type, and
 * separately writes error text to a log file. The exception handler first moves itself onto the UI
 * thread of the first open form. It then takes one of four paths: a transform detail dialog, a
 * message box that includes the web response body, a compile error dialog, or a message box whose
 * text is built by walking the inner-exception chain. LogError traces its message and appends it
 * to a timestamped file in the user's personal folder, ignoring system exceptions from the trace
 * or the file write.
 */
using System;
using System.Windows.Forms;
using System.Net;
using System.Diagnostics;
using System.IO;
using System.Web.Services.Protocols;
using System.ComponentModel;

using Belverel.DataSync;
using Belverel.DataSync.Engine;

internal static class ErrorReporter
{
    /// <summary>
    /// Handler with the thread-exception event signature; when no form is open it does nothing at
    /// all, because the first open form is the only control it uses for marshalling and as the
    /// dialog context.
    /// </summary>
    private static void LongOperationThreadExceptionThrown(object sender, System.Threading.ThreadExceptionEventArgs e)
    {
        //https://connect.microsoft.com/VisualStudio/feedback/details/477684/anomalies-observed-in-error-handling-and-event-handling-for-background-operations-in-a-c-windows-forms-application
        if (Application.OpenForms.Count > 0)
        {
            // When called off the UI thread, it re-posts itself through BeginInvoke on the first
            // open form with the same arguments and returns, so the second call builds its dialogs
            // on that form's thread.
            if (Application.OpenForms[0].InvokeRequired)
            {
                Application.OpenForms[0].BeginInvoke(new Action<object, System.Threading.ThreadExceptionEventArgs>(LongOperationThreadExceptionThrown), sender, e);
                return;
            }

            string errorMessage;
            Exception exception = e.Exception;

            // A null exception falls through with nothing shown or traced.
            if (exception != null)
            {
                // Default text; the SOAP, web and inner-chain steps below replace or extend it.
                errorMessage = exception.Message;

                if (exception is SoapException)
                {
                    // For a SoapException the fault's Detail inner text is preferred, and a
                    // missing or empty detail falls back to Message.
                    errorMessage = ((SoapException)exception).Detail != null ? ((SoapException)exception).Detail.InnerText : null;

                    if (string.IsNullOrEmpty(errorMessage))
                    {
                        errorMessage = exception.Message;
                    }
                }

                // The branches are exclusive: a transform exception with an inner exception gets
                // the detail dialog only, and one without an inner exception gets its full
                // ToString, which includes the stack trace, in a message box.
                if (exception is DataTransformException)
                {
                    // Show the Detailed Transform Window
                    if (exception.InnerException != null)
                    {
                        using (var transformErrorForm = new TransformErrorDialog(exception as DataTransformException))
                        {
                            transformErrorForm.ShowDialog();
                        }
                    }
                    else
                    {
                        errorMessage = exception.ToString();

                        MessageBox.Show(errorMessage, Resources.EXSHDL_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Error);

                        return;
                    }
                }
                else if (exception is WebException)
                {
                    WebException webException = exception as WebException;

                    // The response body is read only when a response exists and its stream is
                    // readable; EXSHDL_WEB_ERROR receives the message as the first argument and
                    // the body as the second.
                    if (webException != null && webException.Response != null)
                    {
                        Stream stream = webException.Response.GetResponseStream();

                        if (stream != null && stream.CanRead)
                        {
                            using (StreamReader reader = new StreamReader(stream))
                            {
                                errorMessage = string.Format(Resources.EXSHDL_WEB_ERROR, exception.Message, reader.ReadToEnd());
                            }
                        }
                        else
                        {
                            errorMessage = exception.Message;
                        }
                    }
                    else
                    {
                        errorMessage = exception.Message;
                    }

                    Trace.TraceError(errorMessage);

                    MessageBox.Show(errorMessage, Resources.EXSHDL_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Error);

                    return;
                }
                else if(exception is CompileException)
                {
                    // The compile dialog is titled with the exception message, and this path
                    // writes nothing to the trace.
                    using (var compileErrorForm = new CompileErrorDialog(exception as CompileException))
                    {
                        compileErrorForm.Text = exception.Message;
                        compileErrorForm.ShowDialog();
                    }
                }
                else
                {
                    // Appends every level of the inner chain through EXSHDL_EX_APPEND, each call
                    // using the text built so far as its first argument. For example, outer
                    // message "A" with an inner FileNotFoundException for "x.dll" gives
                    // Format(EXSHDL_EX_APPEND, "A", "x.dll"). Every branch moves one level down
                    // the chain, so the loop ends when the chain ends.
                    Exception innerException = exception.InnerException;

                    while (innerException != null)
                    {
                        if (innerException is SoapException)
                        {
                            errorMessage = string.Format(Resources.EXSHDL_EX_APPEND, errorMessage, ((SoapException)innerException).Detail != null ? ((SoapException)innerException).Detail.InnerText : innerException.Message);
                            innerException = innerException.InnerException;
                        }
                        else if (innerException is FileNotFoundException)
                        {
                            errorMessage = string.Format(Resources.EXSHDL_EX_APPEND, errorMessage, ((FileNotFoundException)innerException).FileName);
                            innerException = innerException.InnerException;
                        }
                        else if (innerException is Win32Exception)
                        {
                            errorMessage = string.Format(Resources.EXSHDL_EX_APPEND, errorMessage, ((Win32Exception)innerException).NativeErrorCode);
                            innerException = innerException.InnerException;
                        }
                        else
                        {
                            errorMessage = string.Format(Resources.EXSHDL_EX_APPEND, errorMessage, innerException.Message);
                            innerException = innerException.InnerException;
                        }
                    }

                    Trace.TraceError(errorMessage);

                    MessageBox.Show(errorMessage, Resources.EXSHDL_CAPTION, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
    }

    /// <summary>
    /// Writes a given error message to a log file.
    /// </summary>
    /// <param name="message">Message to write to the log file.</param>
    public static void LogError(string message)
    {
        // Only SystemException is caught, so IO and permission failures while writing the log are
        // dropped silently and never reach the caller.
        try
        {
            Trace.TraceError(message);

            // The file name holds the current time to the second. Calls made in different seconds
            // therefore write separate files, while calls within the same second append to one
            // file.
            string filePath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), string.Format("SyncLog_{0:yyyy_MM_dd_HH_mm_ss}.log", System.DateTime.Now));

            // AppendText creates the file if it does not exist, otherwise it appends.
            using (StreamWriter writer = File.AppendText(filePath)) 
            {
                writer.WriteLine(System.DateTime.Now);
                writer.WriteLine("-----------------------------------");
                writer.WriteLine(message);
                writer.WriteLine("-----------------------------------");
                writer.WriteLine();
            }
        }
        catch (SystemException)
        {
        }
    }
}
