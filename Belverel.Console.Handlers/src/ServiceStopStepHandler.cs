/*
 * Stops a named Windows service and waits until it reports Stopped. The data class carries the
 * service name and a timeout text. Execute opens a ServiceController, sends Stop only when the
 * service allows it, and waits within that timeout.
 */
using Belverel.Console.Library;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Handlers;
using System;
using System.ServiceProcess;
using System.Threading;

namespace Belverel.Console.Handlers
{
    public class ServiceStopStepData
    {
        [Designer(ControlType = DesignerControlType.Textbox, Description = "Service Name", RequiredField = true)]
        public string ServiceName { get; set; }

        [Designer(ControlType = DesignerControlType.Textbox, Description = "Timeout", RequiredField = true)]
        public string Timeout { get; set; }

        public ServiceStopStepData()
        {
            // Thirty seconds in TimeSpan text form, the same span Execute passes to TryGetTimeSpan
            // as its fallback.
            Timeout = "00:00:30";
        }
    }

    [Designer(DisplayName = "Stop Windows Service", Description = "Stops a Windows Service")]
    public class ServiceStopStepHandler : StepHandler<ServiceStopStepData>
    {
        public override StepExecuteResult Execute(ServiceStopStepData data)
        {
            const int delay = 1000; // 1sec

            var waitTimeout = DateTimeHelper.TryGetTimeSpan(data.Timeout, TimeSpan.FromSeconds(30));

            using (var sc = new ServiceController(data.ServiceName))
            {
                Thread.Sleep(delay);

                // Stop is sent only to a running service that accepts it. A service that is
                // already stopped passes the wait at once, while one that cannot stop waits out
                // the full timeout.
                if(sc.Status == ServiceControllerStatus.Running && sc.CanStop)
                {
                    sc.Stop();
                }

                // If Stopped is not reached in time, WaitForStatus throws
                // System.ServiceProcess.TimeoutException instead of returning.
                sc.WaitForStatus(ServiceControllerStatus.Stopped, waitTimeout);

                if (sc.Status != ServiceControllerStatus.Stopped)
                {
                    return StepExecuteResult.ErrorResult("The service failed to stop.", data.ServiceName);
                }
            }

            return StepExecuteResult.Success;
        }
    }
}
