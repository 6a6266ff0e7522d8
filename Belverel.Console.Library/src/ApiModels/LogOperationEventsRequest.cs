/*
 * Batch of log entries whose list starts empty rather than null.
 */
using System.Collections.Generic;

namespace Belverel.Console.Library.ApiModels
{
	public class LogOperationEventsRequest
	{
		public List<LogOperationEventRequest> LogEntries { get; set; } = new List<LogOperationEventRequest>();
	}
}
