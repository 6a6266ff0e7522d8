/*
 * Wraps the data service's queue operations with trace logging and argument checks. Each call logs
 * a trace event through the log service, then forwards to the matching data service method and
 * returns its task or value unchanged. Methods that push, requeue or fail a message reject a null
 * or empty QueueName with ArgumentException before any data call. Pop, peek, length, next-message,
 * delete and lookup pass their arguments through unchecked.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Library.Queue
{
    public class QueueService : IQueueService
    {
        protected ISettings Settings { get; }
        protected ILogService LogService { get; }
        protected IDataService DataService { get;  }

        public QueueService(ISettings settings, IDataService dataService, ILogService logService)
        {
            Settings = settings;
            LogService = logService;
            DataService = dataService;
        }

        /// <summary>
        /// Push a QueueMessage instance to a Queue.
        /// </summary>
        /// <param name="message"></param>
        /// <returns>QMID of the Item</returns>
        public Task<long> PushUniqueMessageAsync(QueueMessage message)
        {
            // Logging runs before validation, so an empty queue name still leaves a trace entry
            // before the exception; a null message throws NullReferenceException here.
            LogService.LogEvent(LogSeverity.Trace, nameof(QueueService), "Push Unique Message", message.QueueName);

            if (string.IsNullOrEmpty(message.QueueName)) {
                throw new ArgumentException("message.QueueName cannot be NULL or Empty");
            }

            // The data service's task is returned without awaiting, so its failures surface where
            // the caller awaits.
            return DataService.QueuePushUniqueMessageAsync(message);
        }

        /// <summary>
        /// Push a collection of Queue Messages to the queues indicated in their message.QueueName fields.
        /// </summary>
        /// <param name="messages"></param>
        /// <returns>Task</returns>
        public Task PushUniqueMessagesAsync(IEnumerable<QueueMessage> messages)
        {
            // The whole sequence is checked before the data call, so one bad queue name stops the
            // batch before the data service receives any message.
            foreach (var message in messages) {
                LogService.LogEvent(LogSeverity.Trace, nameof(QueueService), "Push Unique Message", message.QueueName);

                if (string.IsNullOrEmpty(message.QueueName)) {
                    throw new ArgumentException("message.QueueName cannot be NULL or Empty");
                }
            }

            return DataService.QueuePushUniqueMessagesAsync(messages);
        }

        public void PushMessage(QueueMessage message)
        {
            LogService.LogEvent(LogSeverity.Trace, nameof(QueueService), "Push Message", message.QueueName);

            if (string.IsNullOrEmpty(message.QueueName)) {
                throw new ArgumentException("message.QueueName cannot be NULL or Empty");
            }

            // Unlike the unique pushes, this call blocks and returns no identifier.
            DataService.QueuePushMessage(message);
        }

        public Task ReQueueMessageAsync(QueueMessage message, int sleepTime)
        {
            LogService.LogEvent(LogSeverity.Trace, nameof(QueueService), "ReQueue Message", message.QueueName);

            if (string.IsNullOrEmpty(message.QueueName)) {
                throw new ArgumentException("message.QueueName cannot be NULL or Empty");
            }

            // The sleep time is written onto the caller's own message object, so the change
            // remains visible to the caller after requeueing.
            message.SleepTime = sleepTime;

            return DataService.QueueReQueueMessageAsync(message);
        }

        public void QueueFailMessage(QueueMessage message)
        {
            // The trace label is shared with ReQueueMessageAsync, so both paths log the same event
            // text.
            LogService.LogEvent(LogSeverity.Trace, nameof(QueueService), "ReQueue Message", message.QueueName);

            if (string.IsNullOrEmpty(message.QueueName)) {
                throw new ArgumentException("message.QueueName cannot be NULL or Empty");
            }

            DataService.QueueFailMessage(message);
        }

        public Task<QueueMessage> PopMessageAsync(string dependencyName)
        {
            LogService.LogEvent(LogSeverity.Trace, nameof(QueueService), "Pop Message");
            return DataService.QueuePopMessageAsync(dependencyName);
        }

        public Task<IList<QueueMessage>> PeekMessagesAsync(QueueKey queueKey)
        {
            // Delegates through the key's ToString, so that string form must match the queue name
            // used when pushing.
            return PeekMessagesAsync(queueKey.ToString());
        }

        public Task<IList<QueueMessage>> PeekMessagesAsync(string queueName)
        {
            LogService.LogEvent(LogSeverity.Trace, nameof(QueueService), "Peek Messages", queueName);
            return DataService.QueuePeekMessagesAsync(queueName);
        }

        public Task<int> QueueLengthAsync(string queueName)
        {
            // The trace text comes from nameof, so renaming the method changes the logged text.
            LogService.LogEvent(LogSeverity.Trace, nameof(QueueService), nameof(QueueLengthAsync), queueName);
            return DataService.QueueGetLengthAsync(queueName);
        }

        public Task DeleteMessageAsync(QueueMessage message) 
        {
            // Only the QID is logged; the whole message goes to the data service.
            LogService.LogEvent(LogSeverity.Trace, nameof(QueueService), "Delete Message", message.QID.ToString());
            return DataService.QueueDeleteMessageAsync(message);
        }

        public Task<int> QueueLengthAsync()
        {
            // This overload passes no queue name; what it counts is decided by the data service.
            LogService.LogEvent(LogSeverity.Trace, nameof(QueueService), nameof(QueueLengthAsync));
            return DataService.QueueGetLengthAsync();
        }

        public DateTime? NextMessage(string dependencyName)
        {
            LogService.LogEvent(LogSeverity.Trace, nameof(QueueService), nameof(NextMessage));
            return DataService.QueueNextMessage(dependencyName);
        }

        public QueueMessage GetMessage(Guid quid)
        {
            // The Guid is logged as a string, and the lookup itself runs synchronously.
            LogService.LogEvent(LogSeverity.Trace, nameof(QueueService), "Get Message", quid.ToString());
            return DataService.QueueMessageGet(quid);
        }
    }
}
