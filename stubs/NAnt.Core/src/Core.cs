// Stand-in for NAnt.Core (NAnt build tool, not served by any package registry): the task base
// class, log levels, build errors and their locations, as tasks use them.
using System;
using System.IO;

namespace NAnt.Core
{
    /// <summary>Log message levels, least to most important.</summary>
    public enum Level
    {
        Debug = 1000,
        Verbose = 2000,
        Info = 3000,
        Warning = 4000,
        Error = 5000,
        None = 9999
    }

    /// <summary>Where in a build file an element stands.</summary>
    public class Location
    {
        public static readonly Location UnknownLocation = new Location();

        private Location()
        {
            FileName = null;
        }

        public Location(string fileName, int lineNumber, int columnNumber)
        {
            FileName = fileName;
            LineNumber = lineNumber;
            ColumnNumber = columnNumber;
        }

        public string FileName { get; private set; }
        public int LineNumber { get; private set; }
        public int ColumnNumber { get; private set; }

        public override string ToString()
        {
            if (FileName == null)
                return string.Empty;
            return string.Format("{0}({1},{2}):", FileName, LineNumber, ColumnNumber);
        }
    }

    /// <summary>A failure of the build, tied to the element that raised it.</summary>
    [Serializable]
    public class BuildException : ApplicationException
    {
        [NonSerialized]
        private Location _location = Location.UnknownLocation;

        public BuildException() { }

        public BuildException(string message) : base(message) { }

        public BuildException(string message, Exception innerException) : base(message, innerException) { }

        public BuildException(string message, Location location) : base(message)
        {
            _location = location ?? Location.UnknownLocation;
        }

        public BuildException(string message, Location location, Exception innerException) : base(message, innerException)
        {
            _location = location ?? Location.UnknownLocation;
        }

        public Location Location
        {
            get { return _location; }
        }

        public override string Message
        {
            get
            {
                string location = _location == null ? string.Empty : _location.ToString();
                return location.Length == 0 ? base.Message : location + " " + base.Message;
            }
        }
    }

    /// <summary>
    /// Base of every task: the host sets its attributes, then calls Execute, which runs
    /// ExecuteTask. A failing task stops the build unless FailOnError is false.
    /// </summary>
    public abstract class Task
    {
        private Location _location = Location.UnknownLocation;

        protected Task()
        {
            FailOnError = true;
            Threshold = Level.Info;
        }

        /// <summary>The project that runs the task.</summary>
        public Project Project { get; set; }

        public Location Location
        {
            get { return _location; }
            set { _location = value ?? Location.UnknownLocation; }
        }

        public string Name { get; set; }

        public bool FailOnError { get; set; }

        /// <summary>Messages below this level are not written.</summary>
        public Level Threshold { get; set; }

        /// <summary>The output messages are written to; the project's, else the console.</summary>
        protected TextWriter Output
        {
            get { return Project != null ? Project.Output : Console.Out; }
        }

        public void Execute()
        {
            try
            {
                ExecuteTask();
            }
            catch (Exception ex)
            {
                if (FailOnError)
                    throw;
                Log(Level.Error, ex.Message);
            }
        }

        protected abstract void ExecuteTask();

        public virtual void Log(Level messageLevel, string message)
        {
            if (messageLevel >= Threshold)
                Output.WriteLine("[{0}] {1}", Name, message);
        }

        public virtual void Log(Level messageLevel, string message, params object[] args)
        {
            Log(messageLevel, string.Format(message, args));
        }
    }
}
