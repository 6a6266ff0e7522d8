/*
 * Starts a named Windows service and waits until it reports Running. The data class carries the
 * service name and a timeout text. Execute opens a ServiceController, sends Start only when the
 * service is not already running, and waits within that timeout.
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
    public class ServiceStartStepData
    {
        [Designer(ControlType = DesignerControlType.Textbox, Description = "Service Name", RequiredField = true)]
        public string ServiceName { get; set; }

        [Designer(ControlType = DesignerControlType.Textbox, Description = "Timeout", RequiredField = true)]
        public string Timeout { get; set; }

        public ServiceStartStepData()
        {
            // Thirty seconds in TimeSpan text form, the same span Execute passes to TryGetTimeSpan
            // as its fallback.
            Timeout = "00:00:30";
        }
    }

    [Designer(DisplayName = "Start Windows Service", Description = "Starts a Windows Service")]
    public class ServiceStartStepHandler : StepHandler<ServiceStartStepData>
    {
        public override StepExecuteResult Execute(ServiceStartStepData data)
        {
            const int delay = 1000; // 1second

            var waitTimeout = DateTimeHelper.TryGetTimeSpan(data.Timeout, TimeSpan.FromSeconds(30));

            using (var sc = new ServiceController(data.ServiceName))
            {
                Thread.Sleep(delay);

                // A service that is already running gets no Start call and goes straight to the
                // wait, which then returns at once.
                if (sc.Status != ServiceControllerStatus.Running)
                {
                    sc.Start();
                }

                // If Running is not reached before the timeout, WaitForStatus throws
                // System.ServiceProcess.TimeoutException instead of returning.
                sc.WaitForStatus(ServiceControllerStatus.Running, waitTimeout);

                if (sc.Status != ServiceControllerStatus.Running)
                {
                    return StepExecuteResult.ErrorResult("The service failed to start.", data.ServiceName);
                }
            }

            return StepExecuteResult.Success;
        }
    }
}
