/*
 * Flat data class describing one queued operation. It holds the queue position and time, the
 * action type with its configuration, context and signature, and the project, step and trigger
 * details with run state. It has no logic, and every member is a plain auto-property.
 */
using System;

namespace Belverel.Console.Library.ApiModels
{
	public class BeginOperationResponse
	{
		public Guid QID { get; set; }

		public long ParentInstanceID { get; set; }

		public long InstanceID { get; set; }

		public string Name { get; set; }

		public string QueueName { get; set; }

		public string BranchName { get; set; }

		public DateTime QueueTime { get; set; }

		public int QueueLength { get; set; }

		public string ActionType { get; set; }

		public string ActionConfiguration { get; set; }

		public string ActionContext { get; set; }

		public string ActionSignature { get; set; }

		public DateTime? LastSuccessfulRun { get; set; }

		public DateTime? TriggerTime { get; set; }

		/// <summary>
		/// Defaults to 30 seconds expressed in milliseconds, which is 30000, and keeps that value
		/// unless it is set explicitly.
		/// </summary>
		public double CallBackIn { get; set; } = TimeSpan.FromSeconds(30).TotalMilliseconds;

		public int ProjectID { get; set; }

		public string ProjectName { get; set; }

		public string ProjectCredentials { get; set; }

		public int StepID { get; set; }

		public string StepName { get; set; }

		public int StepIndex { get; set; }

		public int StepRunCondition { get; set; }

		public int StepRunningStatus { get; set; }

		public int TriggerID { get; set; }

		public string TriggerName { get; set; }

		public DateTime TriggerClock { get; set; }

		public string State { get; set; }

		public DateTime LastSettingConfigChange { get; set; }

		public string SkipSteps { get; set; }
	}
}
