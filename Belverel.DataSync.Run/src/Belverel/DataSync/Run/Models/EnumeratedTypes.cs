/*
 * Enumerations for step run conditions, user setting kinds, step task results and image indexes.
 * SchemaExportAction writes RunCondition.Success into solution files by its name, so renaming
 * members changes that written text.
 */
namespace Belverel.DataSync.Run.Models
{
    public enum RunCondition
    {
        Any,
        Success,
        SuccessDataChanges,
        Failure,
        Disabled
    }

    public enum UserSettingType
    {
        User = 0,
        UserEncrypted = 1,
        UserConnectionString = 2,
    }

    public enum StepTaskResult
    {
        None,
		Running,
		Success = 2,
		Failure = 3,
		Skipped = 4,
        ReQueue = 5,
        UserAbort = 6
    }

    public enum ImageIndex : int
    {
        None = 0,
        Run,
        Skip,
        OK,
        Fail,
        DataSyncTask,
        Delete
    }
}
