/*
 * Defines queue kinds and message lifecycle states, each with an explicit numeric value.
 */
namespace Belverel.Console.Library.Queue
{
  public enum QueueKey
  {
    ProjectQueue = 0,
    StepQueue = 1,
    TriggerStartQueue = 2,
    TriggerEndQueue = 3,
    TriggerQueue = 4
  }

  public enum QueueMessageStatus
  {
    Queued = 0,
    InProccess = 1,
    Complete = 2,
    Failed = 3
  }
}
