using System.IO;
using Belverel.Console.Library;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Handlers;

namespace Belverel.Console.Handlers
{
    [Designer(DisplayName = "Delete Directory", Description = "Deletes a Directory")]
    public class DirectoryDeleteStepHandler : StepHandler<DirectoryDeleteStepData>
    {
        public override StepExecuteResult Execute(DirectoryDeleteStepData data)
        {
            // A folder that is already gone leaves nothing to do.
            if (Directory.Exists(data.Path))
            {
                Directory.Delete(data.Path, BooleanHelper.GetBoolValue(data.Recursive));
            }

            return StepExecuteResult.Success;
        }
    }
}
