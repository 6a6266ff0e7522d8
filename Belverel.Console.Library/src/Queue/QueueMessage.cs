using System;

namespace Belverel.Console.Library.Queue
{

    /// <summary>
    /// Represents a Queue Messages
    /// </summary>
    public class QueueMessage
    {
        /// <summary>
        /// Gets or sets the entry ID.
        /// </summary>
        public long ID { get; set; }

        /// <summary>
        /// Gets or sets the guid of the message.
        /// </summary>
        public Guid? QID { get; set; }
        
        /// <summary>
        /// Gets or sets the parent instanceid.
        /// </summary>
        public long ParentInstanceID { get; set; }

        /// <summary>
        /// Gets or sets the instance ID.
        /// </summary>
        /// <value>
        /// The instance ID.
        /// </value>
        public long InstanceID { get; set; }

        /// <summary>
        /// Gets or sets the project ID.
        /// </summary>
        public int ProjectID { get; set; }

        /// <summary>
        /// Gets or sets the name of the branch.
        /// </summary>
        public string BranchName { get; set; }

        /// <summary>
        /// Gets or sets the name of the queue.
        /// </summary>
        public string QueueName { get; set; }

        /// <summary>
        /// Gets or sets the name of the dependency.
        /// </summary>
        public string DependencyName { get; set; }

        /// <summary>
        /// Gets or sets the name of the message.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets the context.
        /// </summary>
        public string Context { get; set; }

        /// <summary>
        /// Gets or sets the state.
        /// </summary>
        public string State { get; set; }

        /// <summary>
        /// Gets or sets the queue time.
        /// </summary>
        public DateTime QueueTime { get; set; }

        /// <summary>
        /// Gets or sets the pop time.
        /// </summary>
        public DateTime? PopTime { get; set; }

        /// <summary>
        /// Gets or sets the sleep time.
        /// </summary>
        public int SleepTime { get; set; }

        /// <summary>
        /// Gets or sets the retry count.
        /// </summary>
        public int RetryCount { get; set; }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        public QueueMessageStatus Status { get; set; }

        /// <summary>
        /// Gets or sets the status message.
        /// </summary>
        public string StatusMessage { get; set; }
    }
}
