using System;
using System.Data.Common;
using System.IO;
using System.Linq;
using Belverel.Console.Library.Configuration;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;
using Belverel.Console.Library.Massive;

namespace Belverel.Console.Library.Services
{
    /// <summary>
    /// Keeps the change sets of Data Sync steps in the StepChangeSets table; they expire with the log.
    /// </summary>
    public class ChangeSetService : IChangeSetService
    {
        private readonly IConnectionStringService ConnectionStringService;
        private readonly ILogService LogService;
        private readonly ISettings Settings;

        public ChangeSetService(IConnectionStringService connectionStringService, ILogService logService, ISettings settings)
        {
            ConnectionStringService = connectionStringService;
            LogService = logService;
            Settings = settings;
        }

        private DynamicModel ChangeSetModel => new DynamicModel(ConnectionStringService.DBConnectionString, "[StepChangeSets]", "ID");

        private DateTime Expires
        {
            get
            {
                var days = Settings.GetSetting(SettingKey.LogExpiry, 30);
                return DateTimeHelper.UtcNow.AddDays(days > 0 ? days : 30);
            }
        }

        public int ChangeSetSave(long instanceID, int projectID, int stepID, string path)
        {
            return ChangeSetSave(instanceID, projectID, stepID, File.ReadAllBytes(path));
        }

        public int ChangeSetSave(long instanceID, int projectID, int stepID, byte[] data)
        {
            try
            {
                var result = ChangeSetModel.Insert(new
                {
                    InstanceID = instanceID,
                    ProjectID = projectID,
                    StepID = stepID,
                    Data = DbHelper.OrDBNull(data),
                    Expires = Expires
                });

                return result != null && result != DBNull.Value ? Convert.ToInt32(result, System.Globalization.CultureInfo.InvariantCulture) : 0;
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        public void ChangeSetAppend(int id, byte[] data)
        {
            try
            {
                ChangeSetModel.Execute("UPDATE [StepChangeSets] SET [Data] = ISNULL([Data], 0x) + @0 WHERE [ID]=@1", data ?? new byte[0], id);
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        /// <summary>
        /// The latest change set of the step in the instance; a projectID of 0 matches any project.
        /// </summary>
        public ChangeSet ChangeSetGet(long instanceID, int projectID, int stepID)
        {
            try
            {
                var item = projectID == 0
                    ? ChangeSetModel.All("[InstanceID]=@0 AND [StepID]=@1", "[ID] DESC", 1, "[ID], [InstanceID], [ProjectID], [StepID]", instanceID, stepID).FirstOrDefault()
                    : ChangeSetModel.All("[InstanceID]=@0 AND [ProjectID]=@1 AND [StepID]=@2", "[ID] DESC", 1, "[ID], [InstanceID], [ProjectID], [StepID]", instanceID, projectID, stepID).FirstOrDefault();

                if (item == null)
                    return null;

                return new ChangeSet
                {
                    ID = Convert.ToInt32(item["ID"], System.Globalization.CultureInfo.InvariantCulture),
                    InstanceID = (long)item["InstanceID"],
                    ProjectID = (int)item["ProjectID"],
                    StepID = (int)item["StepID"]
                };
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }

        public ChangeSetResult ChangeSetGetDataSet(int id)
        {
            try
            {
                var data = ChangeSetModel.Scalar("SELECT [Data] FROM [StepChangeSets] WHERE [ID]=@0", id) as byte[];
                var stream = new MemoryStream(data ?? new byte[0]);

                return new ChangeSetResult
                {
                    Stream = stream,
                    Completed = () => stream.Dispose()
                };
            }
            catch (DbException ex)
            {
                LogService.LogEvent(ex);
                throw;
            }
        }
    }
}
