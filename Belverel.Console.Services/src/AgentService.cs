/*
 * Polls the remote service for one queued item per Execute call and reports its outcome back.
 * StartService must run first: it sets credentials and OAuth2 settings on the shared request
 * helper and builds the begin- and end-operation URLs. A StepQueue item is signature-checked,
 * bound to a step handler and run, impersonating project credentials when they are given. A
 * watchdog runs alongside on another thread and aborts the polling thread if the project instance
 * is flagged for abort. The two threads coordinate only through WatchDogRunId, which is read and
 * written under a lock. A TriggerQueue item is pulsed through a trigger handler, and its value is
 * reported back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.ApiModels;
using Belverel.Console.Library;
using Belverel.Console.Library.Services;
using Belverel.Console.Library.Factories;
using Belverel.Console.Library.Handlers;
using Belverel.Console.Library.Interfaces;
using Belverel.Console.Services.Interop;
using System.Threading;
using System.Globalization;

namespace Belverel.Console.Services
{
    /// <summary>
    /// Main Agent Service for Processing Steps and Triggers
    /// </summary>
    public class AgentService : ConsoleService 
    {
        /// <summary>
        /// Kept for the handler factories and for SecurityService during impersonated execution.
        /// </summary>
        private readonly IServiceContainer Container;

        /// <summary>
        /// Backing field for WatchDogRunId; it is only touched through that property, under
        /// _lockObject.
        /// </summary>
        private Guid _watchdogRun;
        
        private Guid WatchDogRunId
        {
            // The polling thread and the watchdog thread both read and write the run id, so every
            // access takes the same lock.
            get { lock (_lockObject) { return _watchdogRun; } }
            set {  lock (_lockObject) { _watchdogRun = value; } }
        }

        /// <summary>
        /// Null until StartService runs; Execute posts to these URLs without checking them.
        /// </summary>
        private string BeginOperationUrl { get; set; }
        private string EndOperationUrl { get; set; }
        
        /// <summary>
        /// Shared by every request this instance sends; StartService may add basic credentials or
        /// OAuth2 settings, and step handlers receive its current access token.
        /// </summary>
        private readonly HttpWebRequestHelper WebRequestHelper = new HttpWebRequestHelper
        {
            UseDefaultCredentials = true ,
            KeepAlive = false
        };
        private readonly object _lockObject = new object();

        /// <summary>
        /// AgentService constructor
        /// </summary>
        /// <param name="id">Service ID</param>
        /// <param name="name">Service Name</param>
        /// <param name="agentName">Agent Name service is running on.</param>
        /// <param name="container">Service Container</param>
        public AgentService(int id, string name, string agentName, IServiceContainer container) 
            : base(id, name, agentName, container)
        {
            ServiceType = ServiceTypeKey.Queue;
            Container = container;
        }

        public override void StartService()
        {
            LogService.LogEvent(LogSeverity.Information, "AgentService.Start");
            
            //Basic Authorisation
            if (!string.IsNullOrEmpty(Settings.OuvviUsername))
            {
                // Basic credentials are set only when a user name is configured.
                WebRequestHelper.Credentials = new System.Net.NetworkCredential(Settings.OuvviUsername, Settings.OuvviPassword);
            }

            //OAuth2
            if (OAuthConfigurationService.IsConfigured)
            {
                WebRequestHelper.OAuth2Settings = new HttpWebRequestHelper.OAuth2Configuration
                {
                    AuthoriseUrl = OAuthConfigurationService.AuthoriseUrl,
                    TokenUrl = OAuthConfigurationService.TokenUrl,
                    ClientId = OAuthConfigurationService.ClientId,
                    ClientSecret = OAuthConfigurationService.ClientSecret,
                    Resource = OAuthConfigurationService.Resource,
                    RedirectUrl = OAuthConfigurationService.RedirectUrl,
                    Code = OAuthConfigurationService.Code,
                    Scope = OAuthConfigurationService.Scope,
                    GrantType = OAuthConfigurationService.GrantType,
                    AccessToken = OAuthConfigurationService.AccessToken,
                    RefreshToken = OAuthConfigurationService.RefreshToken,
                    TokenExpires = OAuthConfigurationService.TokenExpires,
                    TokenType = OAuthConfigurationService.TokenType,
                    OnTokenRefresh = new Action(() =>
                        {
                            // On token refresh, the new access token, refresh token and expiry are
                            // written back to the configuration and saved, so later starts reuse
                            // them.
                            OAuthConfigurationService.AccessToken = WebRequestHelper.OAuth2Settings.AccessToken;
                            OAuthConfigurationService.RefreshToken = WebRequestHelper.OAuth2Settings.RefreshToken;
                            OAuthConfigurationService.TokenExpires = WebRequestHelper.OAuth2Settings.TokenExpires;

                            OAuthConfigurationService.Save(Settings.OuvviServiceUrl);

                        }),
                    
                };
            }
            
            // The URLs are built once here and reused by every Execute call.
            BeginOperationUrl = WebRequestHelper.CombinePaths(Settings.OuvviServiceUrl, "api/operation/beginoperation");
            EndOperationUrl = WebRequestHelper.CombinePaths(Settings.OuvviServiceUrl, "api/operation/endoperation");
        }

        public override void StopService()
        {
            LogService.LogEvent(LogSeverity.Information, "AgentService.Stop");
        }

        /// <summary>
        /// Task Delegate for Watching and Aborting longing running steps
        /// </summary>
        /// <param name="thread">Thread to Abort</param>
        /// <param name="instanceID">Instance ID</param>
        /// <param name="ran">Run id of the step to watch</param>
        private delegate void WatchdogDelegate(Thread thread, long instanceID, Guid ran);

        /// <summary>
        /// Execute the Polling Process for Step Execution
        /// </summary>
        public override int Execute()
        {
            // Ends as 1 when an item was taken and 0 when the queue was empty, since each call
            // handles at most one item.
            int polledCount = 0;

            System.Diagnostics.Trace.CorrelationManager.ActivityId = Guid.NewGuid(); //Set Activity Id when we pull a Queue Item

            // Asks the server for the next item for this service's DependencyName and ID; the JSON
            // reply is read into a BeginOperationResponse.
            var content = WebRequestHelper.PostRequestAsJson(new BeginOperationRequest { DependencyName = DependencyName, ServiceID = ID }, BeginOperationUrl);
            var result = content.ToObject<BeginOperationResponse>();

            // An empty QID means nothing was queued, and the method returns 0 without posting
            // anything further.
            if (result.QID != Guid.Empty)
            {
                polledCount++;

                //Start Clock
                var startTime = DateTime.UtcNow;

                //Create Log Message
                LogService.LogEvent(LogSeverity.Message, "AgentService.Message", result.QueueName, result.StepName ?? result.TriggerName ?? result.QID.ToString());
                
                // Dispatches on the queue name. Each path posts an EndOperationRequest for the
                // QID, except a ThreadAbortException in a step when the data service does not
                // return the instance id as aborted.
                switch (result.QueueName)
                {
                    case "StepQueue":
                        //Execute Step
                        try
                        {
                            // The action configuration must match its signature under the shared
                            // key; a mismatch throws SecurityException, which the general catch
                            // below reports as a Failure with the wrapped exception details.
                            if (!SignatureHelper.VerifySignature(Settings.MessageSignatureKey, result.ActionConfiguration, result.ActionSignature))
                            {
                                throw new System.Security.SecurityException("Message Signature check failure.");
                            }

                            //Run the Step
                            var handler = StepHandlerFactory.GetHandler(Container, result.ActionType);
                            // Null means the factory knows no handler for ActionType; that case is
                            // logged and closed as a Failure.
                            if (handler != null)
                            {
                                //Init Step Handler
                                handler.InstanceID = result.InstanceID;
                                handler.BranchName = result.BranchName;
                                handler.Name = result.Name;
                                handler.ProjectID = result.ProjectID;
                                handler.ProjectName = result.ProjectName;
                                handler.StepID = result.StepID;
                                handler.StepName = result.StepName;
                                handler.StepIndex = result.StepIndex;
                                // Run condition and running status arrive as integers and are cast
                                // directly to the enums.
                                handler.RunCondition = (RunCondition)result.StepRunCondition;
                                handler.RunningStatus = (StepStatus)result.StepRunningStatus;
                                handler.ConfigurationData = result.ActionConfiguration;
                                handler.State = result.State;
                                // The null-conditional chain yields null when OAuth2 is not
                                // configured, so the handler then gets no token.
                                handler.AuthorizationToken = WebRequestHelper?.OAuth2Settings?.AccessToken;
                                handler.LastSuccessfulRun = result.LastSuccessfulRun;
                                handler.TriggerTime = result.TriggerTime;
                                handler.Context = result.ActionContext;
                                
                                // A new run id is set before the watchdog starts and handed to it,
                                // so the watchdog polls for this id and not a later one.
                                Guid runId = Guid.NewGuid();
                                WatchDogRunId = runId;
                                
                                // BeginInvoke runs Watchdog on a thread-pool thread. It receives
                                // the current polling thread, so the watchdog can abort this
                                // thread while the step is still executing.
                                new WatchdogDelegate(Watchdog).BeginInvoke(Thread.CurrentThread, result.InstanceID, runId, null, null);

                                //Execute the Step Handler
                                StepExecuteResult results = ExecuteStep(handler, result.ProjectCredentials);
                                // Failure sends the message, trace, counts and per-statistic
                                // items. Suspended sends only the returned State. Any other result
                                // type is reported as Success with counts, statistics and the
                                // result context, or the handler's original context when the
                                // result has none.
                                switch (results.Type)
                                {
                                    case StepExecuteResultType.Failure:
                                        WebRequestHelper.PostRequestAsJson(new EndOperationRequest
                                        {
                                            QID = result.QID,
                                            Result = (int)StepStatus.Failure,
                                            StartTime = startTime,
                                            EndTime = DateTime.UtcNow,
                                            ExceptionMessage = results.Message,
                                            ExceptionStackTrace = results.Trace,
                                            SourceRowCount = results.SourceRowCount,
                                            TargetRowCount = results.TargetRowCount,
                                            AddCount = results.AddCount,
                                            UpdateCount = results.UpdateCount,
                                            DeleteCount = results.DeleteCount,
                                            StatisticItems = results.StepStatistics.Select(p => new OperationStatisticItem
                                            {
                                                StartTime = p.StartTime,
                                                EndTime = p.EndTime,
                                                Name = p.Name,
                                                Result = (int)p.Result,
                                                SourceCount = p.SourceCount,
                                                TargetCount = p.TargetCount,
                                                AddCount = p.AddCount,
                                                UpdateCount = p.UpdateCount,
                                                DeleteCount = p.DeleteCount
                                            }).ToList()
                                        }, EndOperationUrl);
                                        break;
                                    // A suspended step sends back its State and no counts.
                                    case StepExecuteResultType.Suspended:
                                        WebRequestHelper.PostRequestAsJson(new EndOperationRequest
                                        {
                                            QID = result.QID,
                                            Result = (int)StepStatus.Suspended,
                                            State = results.State,
                                            StartTime = startTime,
                                            EndTime = DateTime.UtcNow
                                        }, EndOperationUrl);
                                        break;
                                    default:

                                        WebRequestHelper.PostRequestAsJson(new EndOperationRequest
                                        {
                                            QID = result.QID,
                                            Result = (int)StepStatus.Success,
                                            StartTime = startTime,
                                            EndTime = DateTime.UtcNow,
                                            ActionContext = results.Context ?? handler.Context,
                                            SourceRowCount = results.SourceRowCount,
                                            TargetRowCount = results.TargetRowCount,
                                            AddCount = results.AddCount,
                                            UpdateCount = results.UpdateCount,
                                            DeleteCount = results.DeleteCount,
                                            StatisticItems = results.StepStatistics.Select(p => new OperationStatisticItem
                                            {
                                                StartTime = p.StartTime,
                                                EndTime = p.EndTime,
                                                Name = p.Name,
                                                Result = (int)p.Result,
                                                SourceCount = p.SourceCount,
                                                TargetCount = p.TargetCount,
                                                AddCount = p.AddCount,
                                                UpdateCount = p.UpdateCount,
                                                DeleteCount = p.DeleteCount
                                            }).ToList()
                                        }, EndOperationUrl);
                                        break;
                                }   
                            }
                            else
                            {
                                // No Action Handler Log Error..
                                LogService.LogEvent(result.InstanceID, result.ProjectID, result.StepID, LogSeverity.Error,
                                    "StepService.Message.Error", String.Format(CultureInfo.InvariantCulture, "No Step Handler for: {0}", result.ActionType));

                                // A missing handler is closed as a Failure with no exception
                                // details.
                                WebRequestHelper.PostRequestAsJson(new EndOperationRequest
                                {
                                    QID = result.QID,
                                    Result = (int)StepStatus.Failure,
                                    StartTime = startTime,
                                    EndTime = DateTime.UtcNow
                                }, EndOperationUrl);
                            }

                        }
                        catch (ThreadAbortException e)
                        {
                            // ResetAbort cancels the pending abort; without it, the
                            // ThreadAbortException would be raised again at the end of this catch
                            // and would take down the polling thread.
                            Thread.ResetAbort();

                            // The step execution is aborted only the WatchDog can cause this.
                            if (result.InstanceID == DataService.ProjectInstanceAbortGet(result.InstanceID))
                            {
                                WebRequestHelper.PostRequestAsJson(new EndOperationRequest
                                {
                                    QID = result.QID,
                                    Result = (int)StepStatus.Aborted,
                                    StartTime = startTime,
                                    EndTime = DateTime.UtcNow,
                                    ExceptionType = e.GetType().Name,
                                    ExceptionMessage = e.Message,
                                    ExceptionStackTrace = e.StackTrace
                                }, EndOperationUrl);
                            }
                        }
                        catch (Exception e)
                        {
                            // The wrapper provides the title, formatted message and XML form of
                            // the exception, which become the failure report's exception fields.
                            var newException = new OuvviExceptionWrapper<Exception>(e);

                            WebRequestHelper.PostRequestAsJson(new EndOperationRequest
                            {
                                QID = result.QID,
                                Result = (int)StepStatus.Failure,
                                StartTime = startTime,
                                EndTime = DateTime.UtcNow,
                                ExceptionType = newException.Title,
                                ExceptionMessage = newException.FormattedMessage,
                                ExceptionStackTrace = newException.ExceptionXml
                            }, EndOperationUrl);
                        }
                        finally
                        {
                            // Set the Watchdog ID so it aborts itself.
                            WatchDogRunId = Guid.NewGuid();
                        }
                        break;
                    case "TriggerQueue":
                        {
                            // Stays 0 when no handler matches or when Pulse throws, and 0 is then
                            // reported as the TriggerValue.
                            long value = 0;
                            try
                            {
                                // Same signature check as for steps; a mismatch lands in the
                                // general catch below.
                                if (!SignatureHelper.VerifySignature(Settings.MessageSignatureKey, result.ActionConfiguration, result.ActionSignature))
                                {
                                    throw new System.Security.SecurityException("Message Signature check failure.");
                                }

                                // Pulse the Trigger
                                var handler = TriggerHandlerFactory.GetHandler(Container, result.ActionType);
                                // With no handler the trigger is not pulsed, but it is still
                                // reported as Success with value 0.
                                if (handler != null)
                                {
                                    // Pulse receives the trigger clock and queue time converted to
                                    // UTC, and its returned long is sent back as TriggerValue.
                                    value = handler.Pulse(new Library.Entities.Trigger
                                    {
                                        ID = result.TriggerID,
                                        Name = result.TriggerName,
                                        ConfigurationData = result.ActionConfiguration
                                    }, result.TriggerClock.ToUniversalTime(), result.QueueTime.ToUniversalTime());
                                }

                                // Send Response
                                WebRequestHelper.PostRequestAsJson(new EndOperationRequest
                                {
                                    QID = result.QID,
                                    Result = (int)StepStatus.Success, 
                                    StartTime = startTime,
                                    EndTime = DateTime.UtcNow,
                                    TriggerID = result.TriggerID,
                                    TriggerValue = value
                                }, EndOperationUrl);
                            }
                            catch (ThreadAbortException e)
                            {
                                // ResetAbort keeps the polling thread alive, and the trigger is
                                // still closed as Success with the exception details attached.
                                Thread.ResetAbort();

                                WebRequestHelper.PostRequestAsJson(new EndOperationRequest
                                {
                                    QID = result.QID,
                                    Result = (int)StepStatus.Success,  //Don't really care if a trigger blows up we probably won't re-queue
                                    StartTime = startTime,
                                    EndTime = DateTime.UtcNow,
                                    TriggerID = result.TriggerID,
                                    TriggerValue = value,
                                    ExceptionType = e.GetType().Name,
                                    ExceptionMessage = e.Message,
                                    ExceptionStackTrace = e.StackTrace
                                }, EndOperationUrl);
                            }
                            catch (Exception e)
                            {
                                var newException = new OuvviExceptionWrapper<Exception>(e);

                                WebRequestHelper.PostRequestAsJson(new EndOperationRequest
                                {
                                    QID = result.QID,
                                    Result = (int)StepStatus.Success,  //Don't really care if a trigger blows up we probably won't re-queue
                                    StartTime = startTime,
                                    EndTime = DateTime.UtcNow,
                                    TriggerID = result.TriggerID,
                                    TriggerValue = value,
                                    ExceptionType = newException.Title,
                                    ExceptionMessage = newException.FormattedMessage,
                                    ExceptionStackTrace = newException.ExceptionXml
                                }, EndOperationUrl);
                            }
                        }
                        break;
                    // An unknown queue name is logged and its item closed with a Success result
                    // and no details.
                    default:
                        // Log No Queue Handler for: result.QueueName
                        LogService.LogEvent(result.InstanceID, result.ProjectID, result.StepID, LogSeverity.Message,
                            "StepService.Message.Error", String.Format(CultureInfo.InvariantCulture, "No Queue Handler for: {0}", result.QueueName));

                        WebRequestHelper.PostRequestAsJson(new EndOperationRequest
                        {
                            QID = result.QID,
                            Result = (int)StepStatus.Success,
                            StartTime = startTime,
                            EndTime = DateTime.UtcNow
                        }, EndOperationUrl);
                        break;
                }
            }

            // The Execute caller receives the count of items taken: 0 or 1.
            return polledCount;
        }

        #region Watchdog

        /// <summary>
        /// Checks every 1.5 seconds while its run id is still current. It exits once the polling
        /// thread's finally block replaces the id. Example: a step runs 4 s under id A; checks at
        /// 1.5 s and 3.0 s find no abort; at 4 s the id changes; the 4.5 s wake-up fails the id
        /// test, so the loop ends without aborting.
        /// </summary>
        private void Watchdog(Thread thread, long instanceID, Guid ran)
        {
            // Supplied by the caller; a new id set by the polling thread ends this loop.

            LogService.LogEvent(LogSeverity.Message, "StepService.Watchdog.Start", null, ran.ToString());
            
            while (ran == WatchDogRunId)
            {
                Thread.Sleep(1500); //Hard coded 1.5 seconds
                // The run id is checked again after the sleep. Otherwise a step that finished
                // during the sleep would leave the polling thread open to an abort while it
                // already handles a later item.
                if (ran == WatchDogRunId && instanceID == DataService.ProjectInstanceAbortGet(instanceID))
                {
                    thread.Abort();
                    // Abort should throw a ThreadAbortException on any running task, actual execution (or sleep) which will kill the step thread
                    // and in the ThreadAbortException set abort to false.
                    break;
                }
            }

            LogService.LogEvent(LogSeverity.Message, "StepService.Watchdog.End", null, ran.ToString());
        }
        #endregion
        
        #region Step Execution
       
        /// <summary>
        /// Parses the credential string. It impersonates only when both the user name and the
        /// password are non-empty; a null or empty string, or incomplete credentials, run the step
        /// under the service's own identity.
        /// </summary>
        private StepExecuteResult ExecuteStep(StepHandler handler, string credentials)
        {
            if (!string.IsNullOrEmpty(credentials)) 
            {
                var c = ProjectCredentialHelper.GetCredentials(credentials);
                if (!string.IsNullOrEmpty(c.UserName) && !string.IsNullOrEmpty(c.Password))
                {
                    return ExecuteStep(handler, c);
                }
            }
            
            // CancellationToken.None means no token can stop the step; the watchdog's thread abort
            // is the only stop shown here.
            return (handler.InitializeAndExecute(CancellationToken.None));
        }

        /// <summary>
        /// Win32 LogonUser logon types and provider. ExecuteStep uses the network-cleartext type
        /// with the default provider.
        /// </summary>
        private const int LOGON32_PROVIDER_DEFAULT = 0;
        private const int LOGON32_LOGON_INTERACTIVE = 2;
        private const int LOGON32_LOGON_NETWORK = 3;
        private const int LOGON32_LOGON_BATCH = 4;
        private const int LOGON32_LOGON_NETWORK_CLEARTEXT = 8; 

        /// <summary>
        /// Logs on with the project credentials and runs the step while impersonating the resulting
        /// identity. The nested using blocks dispose the impersonation scope, then the identity,
        /// then the token handle, also when the step throws.
        /// </summary>
        private StepExecuteResult ExecuteStep(StepHandler handler, ProjectCredential credentials)
        {
            string encryptedPassword = Container.SecurityService.GetEncryptedString(credentials.Password);
            if (!NativeMethods.LogonUser(credentials.UserName, credentials.Domain, encryptedPassword, 
              LOGON32_LOGON_NETWORK_CLEARTEXT, LOGON32_PROVIDER_DEFAULT, out var safeTokenHandle)) 
            {
                // A failed logon throws with the Win32 last-error code; the general catch in
                // Execute reports it as a step Failure.
                throw new System.ComponentModel.Win32Exception(System.Runtime.InteropServices.Marshal.GetLastWin32Error());
            }
            using (safeTokenHandle)
            {
                using (var identity = new WindowsIdentity2(safeTokenHandle.DangerousGetHandle()))
                {
                    using (identity.Impersonate())
                    {
                        return (handler.InitializeAndExecute(CancellationToken.None));
                    }
                }
            }
        }
        #endregion
    }
}
