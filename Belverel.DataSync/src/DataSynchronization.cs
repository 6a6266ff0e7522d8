/*
 * Base status receiver for a synchronization run. Its message, progress and log callbacks do
 * nothing unless a subclass overrides them. Its two flags both start false.
 */
namespace Belverel.DataSync
{
    using Belverel.DataSync.Interfaces;
    using System;

    public class DataSynchronization : IDataSynchronizationStatus
    {
        private bool _ContinueProcessing;
        private bool _FailOnError;

        public DataSynchronization()
        {
        }

        public virtual void Message(string message)
        {
        }

        public virtual void Progress(int max, int value)
        {
        }

        public virtual void LogMessage(string message)
        {
        }

        /// <summary>
        /// Defaults to false, so any processing gated on it stays off until it is set.
        /// </summary>
        public bool ContinueProcessing
        {
            get => 
                this._ContinueProcessing;
            set => 
                this._ContinueProcessing = value;
        }

        public bool FailOnError
        {
            get => 
                this._FailOnError;
            set => 
                this._FailOnError = value;
        }
    }
}
