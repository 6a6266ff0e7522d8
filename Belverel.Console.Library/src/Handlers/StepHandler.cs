/*
 * Runs a single project step. The non-generic base holds the injected services, the token list and
 * the cancellation state, and the generic subclass turns the step's XML configuration into a typed
 * object before handing it to Execute(T). Init must supply the services before
 * InitializeAndExecute, which seeds tokens from defaults, step fields and the Context text, then
 * calls Execute. Long-running step code calls ThrowIfCancellationRequested or
 * IsCancellationRequested, which combine the cancellation token with an abort flag polled from the
 * database.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;
using System.Reflection;
using Newtonsoft.Json;
using System.Xml;
using System.IO;

namespace Belverel.Console.Library.Handlers
{
    public class StepHandler<T> : StepHandler, IStepData<T>
        where T: class
    {
        public Type DataType 
        {
            get { return typeof(T); }
        }
        
        public virtual string TransformMessage(T message)
        {
            return TransformHelper.ToXmlString<T>(message, this.SecurityService);
        }

        public virtual T TransformMessage(String message)
        {
            return TransformHelper.FromXmlString<T>(message, this.SecurityService);
        }

        public override StepExecuteResult Execute()
        {
            // StartTime is set again here, overwriting the value InitializeAndExecute recorded a
            // moment earlier.
            this.StartTime = DateTime.UtcNow;
            try
            {
                return TransformData();
            }
            catch (OperationCanceledException)
            {
                // Cancellation, including the user-abort exception from
                // ThrowIfCancellationRequested, is rethrown. This catch must stay ahead of the
                // SystemException one, because OperationCanceledException derives from
                // SystemException and would otherwise be turned into an error result.
                throw;
            }
            catch (SystemException se)
            {
                // Other system exceptions become an error result, while exceptions outside
                // SystemException, such as ApplicationException, still propagate.
                return StepExecuteResult.ErrorResult(se);
            }
        }
        
        protected virtual StepExecuteResult TransformData()
        {
            // ConfigurationData is parsed as XML into T by TransformHelper, which is given
            // SecurityService.
            T data = TransformMessage(ConfigurationData);

            var type = typeof (T);
            foreach (var item in type.GetProperties())
            {
                // Only properties declared as string are expanded; properties of other types keep
                // their deserialised values. Each string value is read, expanded against Tokens
                // and written back onto the same object before Execute(T) sees it.
                if (item.PropertyType == typeof(string))
                {
                    var value = type.InvokeMember(item.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty, null, data, null) as string;
                    // A subclass that overrides HtmlEncodeTokens to return true gets
                    // HtmlEncodeExpand instead of Expand for every string property.
                    if (HtmlEncodeTokens)
                    {
                        type.InvokeMember(item.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty, null, data, new Object[] { Tokeniser.HtmlEncodeExpand(value, Tokens) });
                    }
                    else
                    {
                        type.InvokeMember(item.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty, null, data, new Object[] { Tokeniser.Expand(value, Tokens) });
                    }
                    
                }
            }

            return Execute(data);
        }
        
        public virtual StepExecuteResult Execute(T data)
        {
            // This is the default for subclasses that do not override it; it reports Failure
            // rather than throwing.
            return StepExecuteResult.Failure;
        }
    }

    public class StepHandler
    {
        /// <summary>
        /// InitializeAndExecute fills this list and nothing here clears it, so a second run on the
        /// same instance appends a second set of tokens.
        /// </summary>
        private readonly List<Token> _Tokens = new List<Token>();
        protected ICollection<Token> Tokens
        {
            get { return _Tokens; }
        }

        #region Protected Interface
        protected IDataService DataService { get; private set; }
        protected ILogService LogService { get; private set; }
        protected ISettings Settings { get; private set; }
        protected IConnectionLibraryService ConnectionLibrary { get; private set; }
        protected ISecurityService SecurityService { get; private set; }
        protected ISecurityService SecurityServiceForDataSync { get; private set; }
        protected IConsoleServiceControl ControllerService { get; private set; }
        protected IChangeSetService ChangeSetService { get; private set; }
        protected IEmailService EmailService { get; private set; }
        #endregion

        #region Step Handler Instance properties
        public Int64 InstanceID { get; set; }
        public String BranchName { get; set; }
        public Int32 ProjectID { get; set; }
        public String ProjectName { get; set; }
        public Int32 StepID { get; set; }
        public String StepName { get; set; }
        public Int32 StepIndex { get; set; }
        public RunCondition RunCondition { get; set; }
        public StepStatus RunningStatus { get; set; }
        #endregion
        
        #region Step Properties
        
        public String Name { get; set; }
        public String Type { get; set; }
        public String Context { get; set; }
        public String State { get; set; }
        public StepStatus Status { get; set; }
        public DateTime? LastSuccessfulRun { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? TriggerTime { get; set; }
        public String ConfigurationData { get; set; }
        public String AuthorizationToken { get; set; }
        #endregion

        public Tokeniser Tokeniser { get; private set; }
        public virtual bool HtmlEncodeTokens
        {
            get { return false; }
        }
        public virtual bool CanImpersonate { get; } = true;

        public void Init(
            ISettings settings, 
            IDataService dataService, 
            ILogService logService, 
            IConnectionLibraryService connectionLibraryService, 
            ISecurityService securityService,
            ISecurityService securityServiceForDataSync, 
            IConsoleServiceControl controllerService, 
            IChangeSetService changeSetService,
            IEmailService emailService)
        {
            // Every service except securityServiceForDataSync is checked for null, so that one may
            // be stored as null.
            if (settings == null)
                throw new ArgumentNullException("settings");

            if (dataService == null)
                throw new ArgumentNullException("dataService");

            if (logService == null)
                throw new ArgumentNullException("logService");

            if (connectionLibraryService == null)
                throw new ArgumentNullException("connectionLibraryService");

            if (securityService == null)
                throw new ArgumentNullException("securityService");

            if (controllerService == null)
                throw new ArgumentNullException("controllerService");
            if (changeSetService == null)
                throw new ArgumentNullException("changeSetService");
            if (emailService == null)
                throw new ArgumentNullException("emailService");

            Settings = settings;
            DataService = dataService;
            LogService = logService;
            ConnectionLibrary = connectionLibraryService;
            SecurityService = securityService;
            SecurityServiceForDataSync = securityServiceForDataSync;
            ControllerService = controllerService;
            ChangeSetService = changeSetService;
            EmailService = emailService;
        }

        private DateTime _abortLastCheck = DateTime.UtcNow;
        public CancellationToken CancellationToken { get; protected set; }
        private static TimeSpan ABORT_CHECK = TimeSpan.FromSeconds(1);

        public virtual StepExecuteResult InitializeAndExecute(CancellationToken cancellationToken)
        {
            // The first database abort poll is pushed one ABORT_CHECK interval (one second) past
            // the start of the run.
            _abortLastCheck = DateTime.UtcNow.Add(ABORT_CHECK);
            CancellationToken = cancellationToken;
            StartTime = DateTime.UtcNow;
            CertificateValidation.Setup();
            Tokeniser = new Tokeniser(Settings, SecurityService);
            // Tokens are added in this order: defaults, then the fixed step tokens, then any taken
            // from Context. Keys are not checked for duplicates, so a Context key can repeat an
            // earlier one.
            foreach (var item in Tokeniser.GetDefaultTokenList())
            {
                Tokens.Add(item);
            }

            Tokens.Add(new Token() { Key = "INSTANCEID", Value = InstanceID.ToString() });
            Tokens.Add(new Token() { Key = "PROJECTID", Value = ProjectID.ToString() });
            Tokens.Add(new Token() { Key = "PROJECTNAME", Value = ProjectName });
            Tokens.Add(new Token() { Key = "STEPNAME", Value = StepName });
            Tokens.Add(new Token() { Key = "RUNCONDITION", Value = RunCondition.ToString() });
            Tokens.Add(new Token() { Key = "RUNNINGSTATUS", Value = RunningStatus.ToString() });
            Tokens.Add(new Token() { Key = "CONTEXT", Value = Context });

            // Parsing failures of the three caught exception types are ignored. Tokens added
            // before the failure are kept, and execution continues.
            try
            {
                if (!string.IsNullOrWhiteSpace(Context))
                {
                    // Context is read as JSON when it is wrapped in braces, and as XML when it
                    // starts with '<' and ends with '/>'. Otherwise it is read as comma-separated
                    // values.
                    if (Context.StartsWith("{") && Context.EndsWith("}"))
                    {
                        var dict = JsonConvert.DeserializeObject<Dictionary<String, Object>>(Context);
                        foreach (var key in dict.Keys)
                        {
                            // Each top-level key becomes a token. A null value gives a null token
                            // value, and nested objects or arrays are stored as their ToString
                            // text.
                            Tokens.Add(new Token() { Key = key, Value = dict[key] != null ? dict[key].ToString() : null });
                        }
                    }
                    else if (Context.StartsWith("<") && Context.EndsWith("/>"))
                    {
                        using (StringReader sr = new StringReader(Context))
                        {
                            // DTD processing is ignored and no resolver is set, so no external DTD
                            // or entity is fetched while the Context is read.
                            XmlReader reader = new XmlTextReader(sr) { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
                            while (reader.Read())
                            {
                                // Every attribute of every element becomes a token named after the
                                // attribute; for example, <x a="1" b="2"/> yields tokens a=1 and
                                // b=2. Element text is not used.
                                if (reader.NodeType == XmlNodeType.Element)
                                {
                                    while (reader.MoveToNextAttribute())
                                    {
                                        Tokens.Add(new Token() { Key = reader.Name, Value = reader.Value });
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // StringSplit's Value1 to Value6 become CONTEXT1 to CONTEXT6, and all six
                        // tokens are added whatever the number of parts.
                        var result = new StringSplit(Context, ',');
                        Tokens.Add(new Token() { Key = "CONTEXT1", Value = result.Value1 });
                        Tokens.Add(new Token() { Key = "CONTEXT2", Value = result.Value2 });
                        Tokens.Add(new Token() { Key = "CONTEXT3", Value = result.Value3 });
                        Tokens.Add(new Token() { Key = "CONTEXT4", Value = result.Value4 });
                        Tokens.Add(new Token() { Key = "CONTEXT5", Value = result.Value5 });
                        Tokens.Add(new Token() { Key = "CONTEXT6", Value = result.Value6 });
                    }

                }
            }
            catch (InvalidOperationException)
            {
            }
            catch (ArgumentException)
            {
            }
            catch (System.Xml.XmlException)
            {
            }

            try
            {
                return Execute();
            }
            catch (ApplicationException e)
            {
                // ApplicationException is wrapped in StepExecutionException; any other exception
                // type passes through unchanged.
                throw new StepExecutionException("Step Execute Failed", e);
            }
        }

        public virtual StepExecuteResult Execute()
        {
            return StepExecuteResult.Failure;
        }
        
        protected virtual void LogInformationMessage(string category, string message)
        {
            // Each log helper tags the entry with this step's InstanceID, ProjectID and StepID,
            // and needs the LogService that Init stores.
            LogService.LogEvent(InstanceID, ProjectID, StepID, LogSeverity.Information, category, message, null);
        }

        protected virtual void LogInformationMessage(string category, string message, string trace)
        {
            LogService.LogEvent(InstanceID, ProjectID, StepID, LogSeverity.Information, category, message, trace);
        }

        protected virtual void LogWarningMessage(string category, string message)
        {
            LogService.LogEvent(InstanceID, ProjectID, StepID, LogSeverity.Warning, category, message, null);
        }

        protected virtual void LogWarningMessage(string category, string message, string trace)
        {
            LogService.LogEvent(InstanceID, ProjectID, StepID, LogSeverity.Warning, category, message, trace);
        }

        protected virtual void LogErrorMessage(string category, string message)
        {
            LogService.LogEvent(InstanceID, ProjectID, StepID, LogSeverity.Error, category, message, null);
        }

        protected virtual void LogErrorMessage(string category, string message, string trace)
        {
            LogService.LogEvent(InstanceID, ProjectID, StepID, LogSeverity.Error, category, message, trace);
        }

        public void ThrowIfCancellationRequested()
        {
            // The token is checked first, so a cancelled token surfaces with its own exception. A
            // database-reported abort then throws OperationCanceledException with the message
            // UserAbort:<InstanceID>.
            CancellationToken.ThrowIfCancellationRequested();
            if (IsCancellationRequested())
            {
                throw new OperationCanceledException(string.Format("UserAbort:{0}", InstanceID));
            }
        }

        /// <summary>
        /// Once an abort is seen it stays set, so later checks return true without another database
        /// query.
        /// </summary>
        private bool _isAborted;

        public bool IsCancellationRequested()
        {
            if (CancellationToken.IsCancellationRequested)
                return true;

            if (_isAborted)
                return true;

            // The database is asked at most once per ABORT_CHECK interval. For example, calls at
            // 0.3 s and 0.8 s after the last poll return false without a query, while a call at
            // 1.2 s runs the query and moves the next poll to 2.2 s.
            if (DateTime.UtcNow > _abortLastCheck)
            {
                _abortLastCheck = DateTime.UtcNow.Add(ABORT_CHECK);
                // The instance counts as aborted only when the query returns this same InstanceID.
                if (DataService.ProjectInstanceAbortGet(InstanceID) == InstanceID)
                {
                    _isAborted = true;
                    return true;
                }
            }

            return false;
        }
    }
}
