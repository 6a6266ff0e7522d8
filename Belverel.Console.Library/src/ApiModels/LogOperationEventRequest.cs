/*
 * One log entry holding instance, project and step IDs, severity, category, message and trace
 * text, and start and end times.
 */
using System;

namespace Belverel.Console.Library.ApiModels
{
	public class LogOperationEventRequest
	{
		public long InstanceID { get; set; }

		public int ProjectID { get; set; }

		public int StepID { get; set; }

		public string Severity { get; set; }

		public string Category { get; set; }

		public string Message { get; set; }

		public string Trace { get; set; }

		public DateTime StartTime { get; set; }

		public DateTime EndTime { get; set; }
	}
}
