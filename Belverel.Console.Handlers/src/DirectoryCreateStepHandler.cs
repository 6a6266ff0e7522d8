/*
 * Creates the directory at the configured path when it is missing and reports success, so an
 * existing directory also counts as success.
 */
using System.IO;
using Belverel.Console.Library;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Handlers;

namespace Belverel.Console.Handlers
{
    public class DirectoryCreateStepData
    {
        [Designer(ControlType = DesignerControlType.TextBox, Description = "Path", RequiredField = true)]
        public string Path { get; set; }
    }

    [Designer(DisplayName = "Create Directory", Description = "Creates a Directory")]
    public class DirectoryCreateStepHandler : StepHandler<DirectoryCreateStepData>
    {
        /// <summary>
        /// Exceptions from Directory.CreateDirectory, such as for a null or invalid path, propagate
        /// rather than becoming a failure result.
        /// </summary>
        public override StepExecuteResult Execute(DirectoryCreateStepData data)
        {
            if (!Directory.Exists(data.Path))
            {
                Directory.CreateDirectory(data.Path);
            }

            return StepExecuteResult.Success;
        }
    }
}
