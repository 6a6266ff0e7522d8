/*
 * Turns an action name string into a new UIAction object that carries out that command. Each call
 * builds a fresh instance, so no action state is shared between calls; ActionFileClose, for
 * example, gets its save step here by name. Matching is an exact, case-sensitive string switch.
 * Any name not listed, including null, yields an ActionUnknown that holds that name.
 */
using Belverel.DataSync.Run.Actions;

namespace Belverel.DataSync.Run.Actions
{
    class ActionFactory
    {
        /// <summary>
        /// Shorthand overload that forwards to the two-argument form with a null tag.
        /// </summary>
        public static UIAction GetAction(string actionParameter) { return GetAction(actionParameter, null); }
        public static UIAction GetAction(string actionParameter, string tag)
        {
            // Names follow a Menu.Command pattern such as File.Save. The prefix is only part of
            // the string being matched.
            switch (actionParameter)
            {
				// Both names map to the same command-step action, so either string builds an
				// ActionInsertExecuteCmdStep.
				case "Insert.RunProgram":
				case "Insert.CmdStep":
					return new ActionInsertExecuteCmdStep();
				// Insert.DownloadFile (ActionInsertHttpDownloadFileStep) is out of the build: its handler stores the
				// password through DelimitedText, whose delimiters are hidden strings. It falls to ActionUnknown.
				case "Insert.UploadFile":
					return new ActionInsertHttpUploadFileStep();
                case "Insert.DeleteFile":
                    return new ActionInsertFileDeleteStep();
                case "Insert.CopyFile":
                    return new ActionInsertFileCopyStep();
				case "Insert.SendEmailStep":
					return new ActionInsertEmailStep();
				case "Insert.ExecuteSQLStep":
					return new ActionInsertExecuteSQLStep();
                case "Log.ClearLog": 
                    return new ActionLogClear();                
                case "File.New":
                    return new ActionFileNew();
                case "File.Open":
                    return new ActionFileOpen();
                case "File.OpenProject":
                    return new ActionFileOpenProject();
                case "File.Import":
                    return new ActionFileImport();
                case "File.Save":
                    return new ActionFileSave();
                case "File.SaveAs":
                    return new ActionFileSaveAs();
                case "File.Close":
                    return new ActionFileClose();
                case "File.Exit":
                    return new ActionFileExit();
                case "Tools.CreateScheduledTask":
                    return new ActionCreateScheduledTask();
                case "Tools.Options":
                    return new ActionToolsOptions();
                // Tools.CreateSQLDatabaseSyncWizard (ActionToolsSyncSQLDatabaseWizard) is out of the build: its
                // wizard, controller and OLE DB schema provider are missing. It falls to ActionUnknown.
                case "Project.Delete":
                    return new ActionProjectDelete();
                case "Project.Run":
                    return new ActionProjectRun();
                case "Help.About":
                    return new ActionHelpAbout();
                case "Help.Contents":
                    return new ActionHelpContents();
                // An unmatched name is not an error: ActionUnknown receives the raw string, so the
                // caller still gets an action object back.
                default:
                    return new ActionUnknown(actionParameter);
            }            
        }
    }
}
