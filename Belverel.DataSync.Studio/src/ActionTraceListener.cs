/*
 * Forwards every trace event and write to a single delegate given at construction.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

internal sealed class ActionTraceListener : TraceListener
{
    /// <summary>
    /// May be null; each override then does nothing.
    /// </summary>
    private readonly Action<TraceEventType, string> _action;

    public ActionTraceListener(Action<TraceEventType, string> action)
    {
        _action = action;
    }

    public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
    {
        _action?.Invoke(eventType, message);
    }

    public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
    {
        // Formats before forwarding, so the delegate only ever sees finished text.
        _action?.Invoke(eventType, string.Format(format, args));
    }

    /// <summary>
    /// Plain writes have no event type, so both Write and WriteLine report Information.
    /// </summary>
    public override void Write(string message)
    {
        _action?.Invoke(TraceEventType.Information, message);
    }

    public override void WriteLine(string message)
    {
        _action?.Invoke(TraceEventType.Information, message);
    }
}
