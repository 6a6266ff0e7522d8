/*
 * Declares the queue operations: pushing messages singly, in batches or uniquely, requeueing with
 * a delay, marking failure, popping by dependency name, peeking, counting, finding the next
 * message time, looking up by Guid and deleting.
 */
using Belverel.Console.Library.Queue;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Belverel.Console.Library.Interfaces
{
  public interface IQueueService
  {
    Task<long> PushUniqueMessageAsync(QueueMessage message);
    Task PushUniqueMessagesAsync(IEnumerable<QueueMessage> messages);
    void PushMessage(QueueMessage message);
    /// <summary>
    /// The sleepTime value is a plain int, so its unit is set by the implementation.
    /// </summary>
    Task ReQueueMessageAsync(QueueMessage message, int sleepTime);
    void QueueFailMessage(QueueMessage message);
    Task<QueueMessage> PopMessageAsync(string dependencyName);
    /// <summary>
    /// The two overloads let callers peek either by the QueueKey enum or by a free-form queue name.
    /// </summary>
    Task<IList<QueueMessage>> PeekMessagesAsync(QueueKey queueKey);
    Task<IList<QueueMessage>> PeekMessagesAsync(string queueName);
    Task<int> QueueLengthAsync(string queueName);
    Task<int> QueueLengthAsync();
    DateTime? NextMessage(string dependencyName);
    QueueMessage GetMessage(Guid quid);
    Task DeleteMessageAsync(QueueMessage message);
  }
}
