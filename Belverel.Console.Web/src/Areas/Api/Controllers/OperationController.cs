/*
 * Serves the API that agents call to begin, update and end operations, to write log entries, to
 * start projects, to save change sets and to synchronise threads or instances. Each action either
 * passes its request to an OperationHandler built from the injected service container or calls
 * that container's services directly, then wraps the outcome in a JSON result. BeginOperation is
 * gated by a license check whose expiry time sits in a static field shared by every controller
 * instance, so a valid license is looked up again only after that time passes. Several actions
 * rewind and deserialize the raw request body themselves instead of taking a model-bound
 * parameter. Starting a project and BeginStop wake sleeping agents through NotificationHub.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Mvc;
using Newtonsoft.Json;
using Belverel.Console.Library;
using Belverel.Console.Library.ApiHandlers;
using Belverel.Console.Library.ApiModels;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Helpers;
using Belverel.Console.Library.Interfaces;
using Belverel.Console.Web.Hubs;
using Belverel.Console.Web.Library;

namespace Belverel.Console.Web.Areas.Api.Controllers
{
    /// <summary>
    /// Every action in this controller is subject to the AgentApiAuthorize filter.
    /// </summary>
    [AgentApiAuthorize]
    public class OperationController : Controller
    {
        /// <summary>
        /// UTC time until which the license counts as valid, shared across all requests in the
        /// process; MinValue means unchecked or invalid, so the next BeginOperation looks the
        /// license up again.
        /// </summary>
        private static DateTime _LicenseValidated = DateTime.MinValue;

        private readonly IServiceContainer _container;
        private readonly OperationHandler _handler;

        public OperationController(IServiceContainer container)
        {
            // A null container fails here at construction instead of on the first action that uses
            // it.
            _container = container ?? throw new ArgumentNullException(nameof(container));
            // The handler is built per controller instance from the same container the actions use
            // directly.
            _handler = new OperationHandler(container);
        }

        [HttpPost]        
        [ActionName("BeginStop")]
        public JsonResult BeginStop(BeginStopServiceRequest request)
        {
            // The request is not read; this only wakes sleeping agents, with null as the second
            // argument, and answers with an empty response.
            NotificationHub.WakeSleepingAgents(_container.ConsoleControlService, null, _container.InstanceId);

            return new JsonResult
            {
                Data = new BeginStopServiceResponse()
            };
        }

        [HttpPost]
        [ActionName("BeginOperation")]
        public async Task<JsonActionResult> BeginOperation()
        {
            using (var s = Request.InputStream)
            {
                // The input stream may already have been read during request processing, so
                // without this rewind ReadToEnd could return nothing and deserialization would
                // yield null.
                s.Seek(0, SeekOrigin.Begin);
                using (var sr = new System.IO.StreamReader(s))
                {
                    var request = JsonConvert.DeserializeObject<BeginOperationRequest>(sr.ReadToEnd());

                    // Example: if the cached time is 10:00 and it is now 10:30, the license is
                    // looked up again; a found license moves the cache to 11:30, and a missing one
                    // sets MinValue, which stays in the past.
                    if (_LicenseValidated < DateTime.UtcNow)
                    {
                        _LicenseValidated = IsLicenseValid();

                        // Are we still invalid?
                        if (_LicenseValidated < DateTime.UtcNow)
                        {
                            // No operation is begun; the response only carries CallBackIn of 10
                            // seconds, expressed as 10000 milliseconds.
                            return new JsonActionResult()
                            {
                                Data = new BeginOperationResponse()
                                {
                                    CallBackIn = TimeSpan.FromSeconds(10).TotalMilliseconds,
                                }
                            };
                        }
                    }


                    // With a valid license, the operation itself is handled entirely by
                    // OperationHandler.BeginOperation.
                    return new JsonActionResult()
                    {
                        Data = await _handler.BeginOperation(request)
                    };
                }
            }
        }

        [HttpPost]
        [ActionName("UpdateOperation")]
        public JsonActionResult UpdateOperation(UpdateOperationRequest request)
        {
            // The request is ignored and an empty response is returned.
            return new JsonActionResult()
            {
                Data = new UpdateOperationResponse()
            };
        }

        /// <summary>
        /// This action has no verb or ActionName attribute, so MVC matches it by its method name
        /// for any HTTP verb, and it reads its request from the raw body.
        /// </summary>
        public async Task<JsonActionResult> EndOperation()
        {
            using (var s = Request.InputStream)
            {
                s.Seek(0, SeekOrigin.Begin);
                using (var sr = new StreamReader(s))
                {
                    var request = JsonConvert.DeserializeObject<EndOperationRequest>(sr.ReadToEnd());

                    return new JsonActionResult()
                    {
                        Data = await _handler.EndOperation(request)
                    };
                }
            }
        }

        [HttpPost]
        [ActionName("LogEvent")]
        public JsonActionResult LogEvent(LogOperationEventRequest request)
        {            
            // The severity name is parsed case-insensitively, and Enum.Parse throws on a name that
            // LogSeverity does not define; this action has no catch, so that exception leaves the
            // action. ToUniversalTime treats times of Unspecified kind as local time.
            _container.LogService
                .LogEvent(
                    request.InstanceID,
                    request.ProjectID,
                    request.StepID,
                    (LogSeverity)Enum.Parse(typeof(LogSeverity), request.Severity, true),
                    request.Category,
                    request.Message,
                    request.Trace,
                    request.StartTime.ToUniversalTime(),
                    request.EndTime.ToUniversalTime());

            return new JsonActionResult()
            {
                Data = new LogOperationEventResponse
                {
                }
            };
        }

        [HttpPost]
        [ActionName("LogEvents")]
        public JsonActionResult LogEvents()
        {
            try
            {
                using (var s = Request.InputStream)
                {
                    s.Seek(0, SeekOrigin.Begin);
                    using (var sr = new StreamReader(s))
                    {
                        // Select is lazy, so each entry is converted only when LoggingLogEvent
                        // enumerates the sequence; a bad severity name, or a null LogEntries,
                        // therefore throws inside this try and ends in the 400 response below.
                        var request = JsonConvert.DeserializeObject<LogOperationEventsRequest>(sr.ReadToEnd());

                        // Directly Log Events to the Data Service or we risk getting VERY long log times
                        // Since we might be logging 10-20 times per operation.
                        _container.DataService.LoggingLogEvent(request.LogEntries.Select(p => new LogEntry()
                        {
                            InstanceID = p.InstanceID,
                            ProjectID = p.ProjectID,
                            StepID = p.StepID,
                            Severity = (LogSeverity)Enum.Parse(typeof(LogSeverity), p.Severity, true),
                            Category = p.Category,
                            Message = p.Message,
                            Trace = p.Trace,
                            StartTime = p.StartTime.ToUniversalTime(),
                            EndTime = p.EndTime.ToUniversalTime()
                        }));
                    }
                }

                return new JsonActionResult()
                {
                    Data = new LogOperationEventsResponse
                    {
                    }
                };
            }
            catch (Exception ex)
            {
                // Any failure is logged and reported to the agent as HTTP 400 with the exception
                // message and Success set to false.
                _container.LogService.LogEvent(ex);
                return new JsonHttpStatusActionResult(System.Net.HttpStatusCode.BadRequest)
                {
                    Data = new
                    {
                        Success = false,
                        Error = ex.Message
                    }
                };
            }
        }

        [HttpPost]
        [ActionName("LogMessage")]
        public JsonActionResult LogMessage(LogOperationMessageRequest request)
        {
            // Unlike LogEvent, this entry carries no instance, project or step IDs, only severity,
            // category, message, trace and the two times converted to UTC.
            _container.LogService
                .LogEvent(
                    (LogSeverity)Enum.Parse(typeof(LogSeverity), request.Severity, true),
                    request.Category,
                    request.Message,
                    request.Trace,
                    request.StartTime.ToUniversalTime(),
                    request.EndTime.ToUniversalTime());

            return new JsonActionResult()
            {
                Data = new LogOperationMessageResponse
                {
                }
            };
        }

        [HttpGet]
        [ActionName("ProjectInstanceAbortGet")]
        public long ProjectInstanceAbortGet(long id)
        {
            // The long is returned as-is rather than wrapped in a JSON result, so MVC writes it as
            // plain text.
            return _container.DataService.ProjectInstanceAbortGet(id);
        }

        [HttpPost]
        [ActionName("StartProject")]
        public JsonActionResult StartProject(BeginStartProjectRequest request)
        {
            // When the caller supplies an InstanceID, the StartProject overload that also takes
            // that ID and the branch is used; otherwise the two-argument overload chooses the
            // instance ID that is returned.
            if (request.InstanceID != null)
            {
                var instanceId = _container.ConsoleControlService.StartProject(_container.DataService.ProjectGet(request.ProjectID), request.Context, request.InstanceID.Value, request.Branch);
                // Agents are woken after queuing on both paths so they can pick up the new work.
                NotificationHub.WakeSleepingAgents(_container.ConsoleControlService, null, _container.InstanceId);
                return new JsonActionResult()
                {
                    Data = new EndStartProjectResponse()
                    {
                        InstanceID = instanceId
                    }
                };
            }

            var result = _container.ConsoleControlService.StartProject(_container.DataService.ProjectGet(request.ProjectID), request.Context);
            NotificationHub.WakeSleepingAgents(_container.ConsoleControlService, null, _container.InstanceId);
            return new JsonActionResult()
            {
                Data = new EndStartProjectResponse()
                {
                    InstanceID = result
                }
            };

        }

        [HttpPost]
        [ActionName("ChangeSetSave")]
        public JsonActionResult ChangeSetSave(BeginStepChangeSetRequest request)
        {
            // The service's result is returned as ID; ChangeSetAppend below takes a change set ID
            // and returns a response whose ID is left unset.
            var result = _container.ChangeSetService.ChangeSetSave(request.InstanceID, request.ProjectID, request.StepID, request.Data);

            return new JsonActionResult()
            {
                Data = new EndStepChangeSetResponse()
                {
                    ID = result
                }
            };
        }

        [HttpPost]
        [ActionName("ChangeSetAppend")]
        public JsonActionResult ChangeSetAppend(BeginStepChangeSetAppendRequest request)
        {
            _container.ChangeSetService.ChangeSetAppend(request.ID, request.Data);

            return new JsonActionResult()
            {
                Data = new EndStepChangeSetResponse()
                {
                }
            };
        }

        [HttpPost]
        [ActionName("SynchroniseThreads")]
        public JsonActionResult SynchroniseThreads(BeginSynchroniseThreadsOperationRequest request)
        {
            // The result type is sent as its integer value, together with its message and trace.
            var result = _container.ConsoleControlService.SynchroniseThreads(request.InstanceID, request.ProjectID, request.BranchName);

            return new JsonActionResult()
            {
                Data = new BeginSynchroniseThreadsOperationResponse()
                {
                    Type = (int)result.Type,
                    Message = result.Message,
                    Trace = result.Trace
                }
            };
        }

        [HttpPost]
        [ActionName("SynchroniseInstance")]
        public JsonActionResult SynchroniseInstance(BeginSynchroniseInstanceOperationRequest request)
        {
            var response = _container.ConsoleControlService.SynchroniseInstance(request.InstanceID);

            return new JsonActionResult()
            {
                Data = new BeginSynchroniseInstanceOperationResponse()
                {
                    Type = (int)response.Type,
                    Message = response.Message,
                    Trace = response.Trace
                }
            };
        }

        [HttpPost]
        [ActionName("StartService")]
        public JsonActionResult StartService(StartServiceRequest request)
        {
            var response = _handler.StartService(request);
            // The response tells the agent where to reach the notification hub: the base URL taken
            // from this request and the fixed hub name.
            response.NotificationUrl = HttpContext.GetBaseUrlString();
            response.NotificationHub = "NotificationHub";

            return new JsonActionResult()
            {
                Data = response
            };
        }

        [HttpPost]
        [ActionName("StopService")]
        public JsonActionResult StopService(StopServiceRequest request)
        {
            this._handler.StopService(request);

            // The handler's work is the whole effect; the JSON result carries no data.
            return new JsonActionResult();
        }

        /// <summary>
        /// Despite the name, this returns an expiry time: MinValue, which is always in the past,
        /// when no license is found, and one hour from now otherwise, which BeginOperation stores
        /// in the static cache.
        /// </summary>
        private DateTime IsLicenseValid()
        {
            var license = LicenseValidator.GetLicense(_container.ConnectionStringService, _container.DataService);

            if (license == null)
            {
                return DateTime.MinValue;
            }

            return DateTime.UtcNow.AddHours(1);
        }
    }
}
