/*
 * Base class for job and step handlers: it holds the shared name, key, run condition, image and
 * configuration state, raises Changed or StatusChanged when these are set, and defines the execute
 * and configuration entry points that subclasses override. A run goes through Execute(context),
 * which stores the context and then calls the parameterless Execute that each concrete step
 * supplies.
 */
using System;
using Belverel.DataSync.Run.Interfaces;
using Belverel.DataSync.Run.Models;

namespace Belverel.DataSync.Run.Handlers
{
    /// <summary>
    /// Basic Handler for Jobs, and Steps
    /// </summary>
    public class Handler : IStepHandler
    {
        private string _name;
        private string _key;
        private RunCondition _runCondition;
        private string _configuration;
        private ImageIndex _image;

        /// <summary>
        /// Default Constructor for the Handler Class
        /// </summary>
        public Handler()
        {
        }

        public event EventHandler Changed;
        public event EventHandler StatusChanged;

        public IExecutionContext ExecutionContext { get; set; }

        public StepExecuteResult Result { get; set; }

        public virtual bool IsDataSyncHandler => false;

        /// <summary>
        /// Setting the image raises StatusChanged rather than Changed; every setter here raises its
        /// event even when the new value equals the old one.
        /// </summary>
        public ImageIndex Image
        {
            get => _image;
            set
            {
                _image = value;
                NotifyStatusChanged();
            }
        }

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                NotifyChanged();
            }
        }

        public string Key
        {
            get
            {
                // A key is generated on first read if none was set, as Key_ followed by the signed
                // hash of a new Guid; this does not raise Changed, and assigning null or empty
                // makes the next read produce a fresh key.
                if (string.IsNullOrEmpty(_key))
                    _key = $"Key_{Guid.NewGuid().GetHashCode()}";

                return _key;
            }
            set
            {
                _key = value;
                NotifyChanged();
            }
        }

        public string ConfigurationData => _configuration;

        public virtual bool IsParentHandler => false;

        /// <summary>
        /// Reads through ExecutionContext, so a context must have been set before this is used.
        /// </summary>
        public DateTime LastSuccessfulRun => ExecutionContext.LastSuccessfulRun;

        public RunCondition RunCondition
        {
            get => _runCondition;
            set
            {
                _runCondition = value;
                NotifyChanged();
            }
        }

        public virtual ProjectPropertyView PropertyView => new ProjectPropertyView(this);

        public virtual StepHandlerControl GetConfigurationUI()
        {
            return new StepHandlerControl(this);
        }

        public virtual StepExecuteResult Execute(IExecutionContext context)
        {
            // The context has to be stored before the parameterless Execute runs, since handlers
            // read the tokeniser and the logger from it.
            ExecutionContext = context ?? throw new ArgumentNullException(nameof(context));
            return Execute();
        }

        public virtual StepExecuteResult Execute()
        {
            throw new NotSupportedException();
        }

        public virtual string GetConfig()
        {
            // Handlers that report IsDataSyncHandler keep their configuration as the string last
            // passed to PutConfig; all others are turned to and from XML through TransformHelper.
            return IsDataSyncHandler ? _configuration : TransformHelper.ToXmlString(this);
        }

        public virtual void PutConfig(Solution solution, string data)
        {
            if (IsDataSyncHandler)
                _configuration = data;
            else
                TransformHelper.FromXmlString(data, this);
        }

        public void NotifyChanged()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }

        public void NotifyStatusChanged()
        {
            StatusChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
