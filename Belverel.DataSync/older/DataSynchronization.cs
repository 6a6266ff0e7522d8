/*
 * Status object for a sync run with two settable flags, both false until set, plus progress,
 * message and log hooks whose base bodies do nothing.
 */
using System;
using Belverel.DataSync.Interfaces;

namespace Belverel.DataSync
{
    public class DataSynchronization : IDataSynchronizationStatus
    {
        public bool ContinueProcessing { get; set; }

        public bool FailOnError { get; set; }

        public virtual void Progress(int max, int value)
        {
        }

        public virtual void Message(string message)
        {
        }

        public virtual void LogMessage(string message)
        {
        }
    }
}
