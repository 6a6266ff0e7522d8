/*
 * Maps a menu command string such as "File.Save" to a new UIAction object for that command.
 * Matching is exact and case-sensitive, and a fresh instance is created on every call.
 */
namespace Belverel.BDC.Studio.Actions
{
    class ActionFactory
    {
        /// <summary>
        /// Never returns null: any unrecognised string, null included, falls through to an
        /// ActionUnknown that keeps the string it was given. A new command needs its own case here
        /// with the exact text the caller passes.
        /// </summary>
        public static UIAction GetAction(string actionParameter) 
        {
            switch(actionParameter) 
            {
                case "File.Exit": 
                    return new ActionFileExit();

                case "File.Close":
                    return new ActionFileClose();

                case "File.New": 
                    return new ActionFileNew();

                case "File.Open": 
                    return new ActionFileOpen();

                case "File.Save":
                    return new ActionFileSave();

                case "File.SaveAs":
                    return new ActionFileSaveAs();

                case "File.SaveBDCXml":
                    return new ActionFileSaveXml();

                case "Edit.Find":
                    return new ActionEditFindReplace();

                case "Edit.Properties":
                    return new ActionEditProperties();

                case "Build.BuildBDCXml":
                    return new ActionBuildXml();

                case "Tools.CreateEntityfromSQL":
                    return new ActionToolsCreateEntityFromSql();

                case "Help.Contents":
                    return new ActionHelpContents();

                case "Help.About":
                    return new ActionHelpAbout();

                case "Help.ActivateLicense":
                    return new ActionHelpActivateLicense();
                    
                    
            }
            return new ActionUnknown(actionParameter);
        }
    }
}
