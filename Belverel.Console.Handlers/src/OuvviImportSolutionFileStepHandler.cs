/*
 * Imports a solution package through DataService.SolutionImport, reading its bytes from a local
 * file or downloading them with default credentials. The import result becomes success, a re-queue
 * or a failure, and validation errors are logged one by one before failing.
 */
using Belverel.Console.Library;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Handlers;
using System;
using System.IO;

namespace Belverel.Console.Handlers
{
    public class OuvviImportSolutionFileStepHandlerData
    {
        [Designer(ControlType = DesignerControlType.Textbox, Description = "Solution Filename", RequiredField = true)]
        public string SolutionFileName { get; set; }
    }

    [Designer(DisplayName = "Ouvvi Solution File Import", Description = "Imports an Ouvvi Solution File")]
    public class OuvviImportSolutionFileStepHandler : StepHandler<OuvviImportSolutionFileStepHandlerData>
    {
        public override StepExecuteResult Execute(OuvviImportSolutionFileStepHandlerData data)
        {
            // The name must be an absolute path or URL, because the Uri constructor throws on a
            // relative string. A file URI is read from disk, and anything else is downloaded.
            var uri = new Uri(data.SolutionFileName);

            if (uri.IsFile)
            {
                var solutionBytes = File.ReadAllBytes(data.SolutionFileName);
                return DeploySolution(solutionBytes);
            }
            else
            {
                var webRequestHelper = new HttpWebRequestHelper();
                // The download uses the credentials of the account running the process.
                webRequestHelper.UseDefaultCredentials = true;

                using (var client = webRequestHelper.GetWebClient())
                {
                    var solutionBytes = client.DownloadData(uri);
                    return DeploySolution(solutionBytes);
                }
            }
        }

        private StepExecuteResult DeploySolution(byte[] data)
        {
            var result = DataService.SolutionImport(data);

            if (result.Success)
            {
                LogInformationMessage(nameof(DeploySolution), "Solution Deployment Completed Successfully.");
                return StepExecuteResult.Success;
            }

            // A re-queue means the import is waiting on projects, so the step is put back with the
            // "REQUEUE" token instead of failing.
            if (result.ReQueue)
            {
                // The message is logged only while State is empty, so a run that already carries a
                // state does not repeat it.
                if (string.IsNullOrEmpty(State))
                {
                    LogInformationMessage(nameof(DeploySolution), "Solution Deployment Re-Queued waiting on Projects to complete.");
                }
                return StepExecuteResult.ReQueueResult("REQUEUE");
            }

            // Each validation message becomes its own error log entry before the step reports
            // Failure.
            foreach (var message in result.ValidationErrors)
            {
                LogErrorMessage("ValidationErrors", message);
            }

            return StepExecuteResult.Failure;
        }
    }
}
