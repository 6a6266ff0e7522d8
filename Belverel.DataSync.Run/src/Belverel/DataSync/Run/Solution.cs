/*
 * Holds a project's file name and its ordered list of step handlers, and derives the snapshot file
 * name from the project name. It writes step log messages to the Windows Application event log
 * under a fixed source name. The two caught kinds of event-log write failure are swallowed, so
 * they do not interrupt a run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Belverel.DataSync;
using Belverel.DataSync.Run.Interfaces;
using System.Diagnostics;
using System.Diagnostics.Eventing;

namespace Belverel.DataSync.Run
{
    public class Solution
    {
        private Encoding Encoding = new UTF8Encoding();

        private static string EVENTLOG_SOURCE = "Data Sync";

        public string FileName { get; set; }

        private List<IStepHandler> steps;

        /// <summary>
        /// Created lazily on first read, so Steps is never null. The setter is private, so outside
        /// code can change the list's contents but cannot replace the list.
        /// </summary>
        public List<IStepHandler> Steps
        {
            get
            {
                if (steps == null)
                {
                    steps = new List<IStepHandler>();
                }

                return steps;
            }
            private set
            {
                steps = value;
            }
        }

        public String SnapshotFileName
        {
            get
            {
                // Keeps only the base name and drops the folder, so Orders.dsprj in any folder
                // gives Orders.sdf.
                return Path.GetFileNameWithoutExtension(FileName) + ".sdf";
            }
        }

        /// <summary>
        /// Checking or creating an event source needs sufficient rights. A SecurityException ends
        /// the attempt quietly and leaves the source unregistered.
        /// </summary>
        private static void CreateEventLog()
        {
            try
            {
                if (!EventLog.SourceExists(EVENTLOG_SOURCE))
                {
                    EventLog.CreateEventSource(EVENTLOG_SOURCE, "Application");
                }
            }
            catch (System.Security.SecurityException)
            {
                return;
            }
        }

        public void AddStep(IStepHandler p)
        {
            Steps.Add(p);
        }

        public void LogEvent(LogSeverity severity, int stepIndex, DateTime time, String message)
        {            
            try
            {
                // The step index is used as the event ID, so entries for each step can be filtered
                // by that number.
                EventLog.WriteEntry(EVENTLOG_SOURCE, message, TransformEntryType(severity), stepIndex);
            }
            catch (InvalidOperationException)
            {
                //EventLog.WriteEntry Failure
            }
            catch (System.ComponentModel.Win32Exception)
            {
                //EventLog.WriteEntry Failure
            }
        }

        /// <summary>
        /// Debug maps to Information, Warning and Error map directly, and any other severity falls
        /// back to Error.
        /// </summary>
        private static EventLogEntryType TransformEntryType(LogSeverity severity)
        {
            switch (severity)
            {
                case LogSeverity.Debug:
                    return EventLogEntryType.Information;
                case LogSeverity.Warning:
                    return EventLogEntryType.Warning;
                case LogSeverity.Error:
                    return EventLogEntryType.Error;               
            }
            return EventLogEntryType.Error;
        }
    }
}
