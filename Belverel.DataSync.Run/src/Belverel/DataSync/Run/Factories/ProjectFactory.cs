/*
 * Builds the single step handler for a standalone project file, named after the file without its
 * extension (sync.djsx gives sync) and given a NullExecutionContext bound to the solution.
 */
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Run.Handlers;
using Belverel.DataSync.Run.Interfaces;
using Belverel.DataSync.Run.Models;
using Belverel.DataSync.Run.Services;
using System.IO;

namespace Belverel.DataSync.Run.Factories
{
    internal static class ProjectFactory
    {
        public static DataSyncStepHandler GetProject(Solution solution, string fileName, IApplicationSettings applicationSettings, IDataSourceSecurityService securityService)
        {
            var handler = new DataSyncStepHandler()
            {
                ExecutionContext = new NullExecutionContext(solution, applicationSettings, securityService),
                Name = Path.GetFileNameWithoutExtension(fileName)
            };

            // Unlike steps read from a solution, this handler is passed the project file path
            // rather than inner XML.
            handler.PutConfig(solution, fileName);

            return handler;
        }
    }
}
