/*
 * Report data for a finished operation. It holds its QID, an integer result, start and end times,
 * exception details, row counts, per-item statistics, trigger values and skipped steps.
 */
using System;
using System.Collections.Generic;

namespace Belverel.Console.Library.ApiModels
{
	public class EndOperationRequest
	{
		public Guid QID { get; set; }

		public int Result { get; set; }

		public DateTime StartTime { get; set; }

		public DateTime EndTime { get; set; }

		public string ActionContext { get; set; }

		public string ExceptionType { get; set; }

		public string ExceptionMessage { get; set; }

		public string ExceptionStackTrace { get; set; }

		public string State { get; set; }

		public int SourceRowCount { get; set; }

		public int TargetRowCount { get; set; }

		public int AddCount { get; set; }

		public int UpdateCount { get; set; }

		public int DeleteCount { get; set; }

		/// <summary>
		/// Computed on each read and never stored. It is true when the three counts sum above zero:
		/// for example, Add 0, Update 2 and Delete 0 gives true. There is no setter, so it cannot
		/// be assigned.
		/// </summary>
		public bool HasChanges => (AddCount + UpdateCount + DeleteCount) > 0;

		public List<OperationStatisticItem> StatisticItems { get; set; }

		public int TriggerID { get; set; }

		public long TriggerValue { get; set; }

		public string SkipSteps { get; set; }
	}
}
