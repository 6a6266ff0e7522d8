using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Belverel.Console.Library.Queue;

namespace Belverel.Console.Services
{
    /// <summary>
    /// The queue lives on the server: the agent takes its work through api/operation (AgentService), so
    /// the queue operations are not available here.
    /// </summary>
    public partial class AgentQueueService
    {
        public Task<long> PushUniqueMessageAsync(QueueMessage message) => throw new NotSupportedException();

        public Task PushUniqueMessagesAsync(IEnumerable<QueueMessage> messages) => throw new NotSupportedException();

        public void PushMessage(QueueMessage message) => throw new NotSupportedException();

        public Task ReQueueMessageAsync(QueueMessage message, int sleepTime) => throw new NotSupportedException();

        public void QueueFailMessage(QueueMessage message) => throw new NotSupportedException();

        public Task<QueueMessage> PopMessageAsync(string dependencyName) => throw new NotSupportedException();

        public Task<IList<QueueMessage>> PeekMessagesAsync(QueueKey queueKey) => throw new NotSupportedException();

        public Task<IList<QueueMessage>> PeekMessagesAsync(string queueName) => throw new NotSupportedException();

        public Task<int> QueueLengthAsync(string queueName) => throw new NotSupportedException();

        public Task<int> QueueLengthAsync() => throw new NotSupportedException();

        public DateTime? NextMessage(string dependencyName) => throw new NotSupportedException();

        public QueueMessage GetMessage(Guid quid) => throw new NotSupportedException();

        public Task DeleteMessageAsync(QueueMessage message) => throw new NotSupportedException();
    }
}
