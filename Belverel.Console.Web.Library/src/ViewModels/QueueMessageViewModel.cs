/*
 * Read-only view over a QueueMessage for display. Values pass straight through, with three
 * exceptions: QueueTime is converted to local time, DependencyName falls back to "Default", and
 * PopTime becomes the time elapsed since the message was popped.
 */
using System;
using Belverel.Console.Library;
using Belverel.Console.Library.Queue;

namespace Belverel.Console.Web.Library.ViewModels
{
    public class QueueMessageViewModel
    {
        private readonly TimeZoneManager _TimeZoneManager;
        private readonly QueueMessage _QueueMessage;

        public long ID
        {
            get { return _QueueMessage.ID; }
        }

        public Guid? QID
        {
            get { return _QueueMessage.QID; }
        }

        public string QueueName
        {
            get { return _QueueMessage.QueueName; }
        }

        public string Name
        {
            get { return _QueueMessage.Name; }
        }

        public string DependencyName
        {
            // A message with no dependency name is shown under "Default" rather than blank.
            get { return _QueueMessage.DependencyName ?? "Default";  }
        }
        
        public string Message
        {
            get { return _QueueMessage.Message; }
        }

        public string Context
        {
            get { return _QueueMessage.Context; }
        }

        public DateTime QueueTime
        {
            get { return _TimeZoneManager.ToLocal(_QueueMessage.QueueTime); }
        }

        public int SleepTime
        {
            get { return _QueueMessage.SleepTime; }
        }

        public int RetryCount
        {
            get { return _QueueMessage.RetryCount; }
        }

        public QueueMessageStatus Status
        {
            get { return _QueueMessage.Status; }
        }

        public string StatusMessage
        {
            get { return _QueueMessage.StatusMessage; }
        }

        /// <summary>
        /// Elapsed time is measured from PopTime to DateTime.UtcNow; with no PopTime the span stays
        /// zero and shows "+00:00:00".
        /// </summary>
        public string PopTime
        {
            get
            {
                var span = new TimeSpan();
                if (_QueueMessage.PopTime.HasValue)
                {
                    var now = DateTime.UtcNow;
                    span = now.Subtract(_QueueMessage.PopTime.Value);
                }

                // The hh part holds only hours 0–23, so whole days are printed separately; for
                // example, 1 day 2h 3m 4s gives "+1 02:03:04".
                return span.Days > 0 ? string.Format("+{0} {1:hh\\:mm\\:ss}", span.Days, span) : string.Format("+{0:hh\\:mm\\:ss}", span);
            }
        }

        public QueueMessageViewModel(TimeZoneManager timeZoneManager, QueueMessage queueMessage)
        {
            _TimeZoneManager = timeZoneManager;
            _QueueMessage = queueMessage;
        }
    }
}
