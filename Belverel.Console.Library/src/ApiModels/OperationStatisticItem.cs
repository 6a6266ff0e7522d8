/*
 * One named statistic entry holding start and end times, an integer result, and source, target,
 * add, update and delete counts.
 */
using System;

namespace Belverel.Console.Library.ApiModels
{
	public class OperationStatisticItem
	{
		public string Name { get; set; }

		public DateTime StartTime { get; set; }
		public DateTime EndTime { get; set; }
		public int Result { get; set; }

		public int SourceCount { get; set; }
		public int TargetCount { get; set; }
		public int AddCount { get; set; }
		public int UpdateCount { get; set; }
		public int DeleteCount { get; set; }
	}
}
