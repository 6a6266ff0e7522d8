using System;
using System.Diagnostics;
using System.Windows.Forms;

internal sealed class LogControl : UserControl
{
    /// <summary>
    /// Writes a message to the trace output, as an error when the level is 2.
    /// </summary>
    /// <param name="message">The message to write</param>
    /// <param name="level">The message level</param>
    protected void WriteLog(string message, int level)
    {
        // Re-posted to the control's UI thread when called from another thread.
        if (this.InvokeRequired)
        {
            this.BeginInvoke(new Action<string, int>(WriteLog), message, level);
            return;
        }

        // Only level 2 is an error; any other value is traced as information.
        if (level == 2)
        {
            Trace.TraceError(message);
            return;
        }

        Trace.TraceInformation(message);
    }
}
