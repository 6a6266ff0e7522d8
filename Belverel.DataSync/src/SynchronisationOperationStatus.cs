/*
 * The default status object. ContinueProcessing and FailOnError both start true, Progress ignores
 * its input, and the two message methods forward text to Log.
 */
using System;
using Belverel.DataSync.Interfaces;

namespace Belverel.DataSync
{ 
    public class SynchronisationOperationStatus : IDataSynchronizationStatus
    {
        public bool ContinueProcessing { get; set; } = true;

        public bool FailOnError { get; set; } = true;

        public IDataSourceLog Log { get; set; }

        public SynchronisationOperationStatus()
        {
            
        }

        public SynchronisationOperationStatus(IDataSourceLog log)
        {
            this.Log = log;
        }

        public void Progress(int max, int value)
        {
        }

        /// <summary>
        /// Log must be set before Message or LogMessage is called, either through the constructor
        /// or through an initializer as Execute does. A null Log makes both methods throw
        /// NullReferenceException.
        /// </summary>
        public void Message(string message)
        {
            Log.LogEvent(LogSeverity.Debug, null, message);
        }

        public void LogMessage(string message)
        {
            // Logs at Error severity, so with SynchronisationOperationLog each call raises
            // ErrorCount by one.
            Log.LogEvent(LogSeverity.Error, null, message);
        }
    }
}
