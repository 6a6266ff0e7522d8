/*
 * Runs one synchronisation project from the command line. It takes three arguments (snapshot path,
 * project file, step ID), strips their quotes, reads the project file and deletes it, then runs a
 * SynchronisationOperation that uses this instance as both its log and its status sink. Each log
 * event is written as one line of JSON: errors go to standard error and everything else to
 * standard output. Each ERROR event adds one to ErrorCount, and Run returns that count as the
 * result.
 */
using System;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Belverel.DataSync;
using Belverel.DataSync.Interfaces;

namespace Belverel.DataSync.Execute
{
    internal class Application : IDataSynchronizationStatus, IDataSourceLog
    {
        /// <summary>
        /// Set to zero at the start of Run and raised by each ERROR passed to LogEvent. The process
        /// returns it through Main, so 0 means no errors were logged.
        /// </summary>
        public int ErrorCount { get; set; }

        public int Execute(string[] args)
        {
            // Registered before any work starts, so exceptions that Run's catch does not see still
            // reach standard error in the same JSON shape.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            return InternalExecute(args);
        }

        public int InternalExecute(string[] args)
        {
            // Any other argument count prints usage and returns -1, which cannot be confused with
            // an error count because counts start at zero.
            if (args.Length != 3)
            {
                // Usage
                Console.Out.WriteLine("INFO: Project runner for Ouvvi Automation Server");
                Console.Out.WriteLine("USAGE: SnapshotPath ProjectFileName StepID");
                Console.Out.WriteLine("WARNING: ProjectFileName is deleted on completion.");

                return -1;
            }

            using (new DataSet())
            {
                // The arguments are positional: snapshot path, then project file, then step ID.
                return Run(StripQuotes(args[0]), StripQuotes(args[1]), StripQuotes(args[2]));
            }
        }

        /// <summary>
        /// Writes the LogEvent JSON shape without a context field and leaves ErrorCount unchanged.
        /// An exception object that is not an Exception is not written.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception exception = e.ExceptionObject as Exception;
            if (exception != null)
            {
                Console.Error.WriteLine(
                    Json.Encode(
                        new
                        {
                            severity = LogSeverity.ERROR,
                            source = GetSourceName(),
                            message = exception.Message,
                            stacktrace = exception.StackTrace
                        }));

                Console.Error.Flush();
            }
        }


        /// <summary>
        /// Each recursive call removes one quote from the front, or else from the end, and stops
        /// when neither end has one. For example, ""a b" becomes "a b", while a"b is left
        /// unchanged. Null or empty input is returned as it is, and a lone quote becomes an empty
        /// string.
        /// </summary>
        private static string StripQuotes(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                if (value.StartsWith("\"", StringComparison.Ordinal))
                {
                    return StripQuotes(value.Substring(1));
                }

                if (value.EndsWith("\"", StringComparison.Ordinal))
                {
                    return StripQuotes(value.Substring(0, value.Length - 1));
                }
            }

            return value;
        }

        [SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times"), SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        public int Run(string snapshotPath, string projectFileName, string stepID)
        {
            // Reset so that a reused instance reports only this run's errors.
            ErrorCount = 0;

            try
            {
                var content = System.IO.File.ReadAllText(projectFileName);               
                // The file is deleted as soon as it has been read, before parsing, so it is gone
                // even if opening or execution then fails. If the read itself throws, the file
                // stays.
                System.IO.File.Delete(projectFileName);

                var sync = SynchronisationProject.Open(content, projectFileName);
          
                // The key is the step ID prefixed with T, so step 42 gives "T42".
                var operation = new SynchronisationOperation
                                    {
                                        Log = this,
                                        SyncStaus = this,
                                        SolutionPath = snapshotPath,
                                        SolutionName = stepID,
                                        Key = string.Format("T{0}", stepID)
                                    };

                // A project with no source or destination data is logged at INFO level, not as an
                // error, so Run returns 0.
                if (sync.SourceData != null && sync.DestData != null)
                {
                    operation.Execute(sync);
                }
                else
                {
                    LogEvent(LogSeverity.INFO, GetSourceName(), "Empty DataSync Project", null, stepID);
                }
            }
            catch (Exception ex)
            {
                // Any exception adds one error on top of those logged during Execute, with the
                // step ID as context.
                LogEvent(LogSeverity.ERROR, GetSourceName(), ex.Message, ex.StackTrace, stepID);
            }

            return ErrorCount;
        }

        #region IDataSynchronizationStatus / IDataSourceLog interface implementation

        /// <summary>
        /// Always reports true and discards assignments, so nothing here ever asks the operation to
        /// stop.
        /// </summary>
        public bool ContinueProcessing
        {
            get
            {
                return true;
            }
            set
            {
            }
        }

        public bool FailOnError
        {
            get;
            set;
        }

        public void Message(string message)
        {
            LogEvent(LogSeverity.INFO, message);
        }

        public void LogMessage(string message)
        {
            // Written at ERROR level and counted, unlike Message, which is INFO and is not
            // counted.
            LogEvent(LogSeverity.ERROR, message);
        }

        public void Progress(int max, int value)
        {
        }

        private void LogEvent(LogSeverity severity, string message)
        {
            LogEvent(severity, GetSourceName(), message, null, null);
        }

        /// <summary>
        /// Severity decides both whether the error count rises and which stream is used. Each write
        /// is flushed at once, so a process reading this output gets every line as soon as it is
        /// logged.
        /// </summary>
        public void LogEvent(LogSeverity severity, string source, string message, string stacktrace, string context)
        {
            if (severity == LogSeverity.ERROR)
            {
                ErrorCount++;
            }

            TextWriter writer;

            if (severity == LogSeverity.ERROR)
            {
                writer = Console.Error;
            }
            else
            {
                writer = Console.Out;
            }

            writer.WriteLine(
                Json.Encode(
                    new
                    {
                        severity = severity,
                        source = source,
                        message = message,
                        stacktrace = stacktrace,
                        context = context
                    }));

            writer.Flush();
        }

        /// <summary>
        /// A 64-bit process gives "Belverel.Console.DataSync.Run.64".
        /// </summary>
        private static string GetSourceName()
        {
            return string.Format(
                "Belverel.Console.DataSync.Run.{0}",
                Environment.Is64BitProcess ? "64" : "32");
        }
        #endregion
    }
}
