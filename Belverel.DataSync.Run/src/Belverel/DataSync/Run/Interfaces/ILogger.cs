/*
 * Declares one method that logs an event's severity, title, message and trace.
 */
namespace Belverel.DataSync.Run.Interfaces
{
    public interface ILogger
	{
		void LogEvent(LogSeverity severity, string title, string message, string trace);
	}
}
