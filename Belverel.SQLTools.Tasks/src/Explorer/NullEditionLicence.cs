/*
 * A licence with an empty key that makes only six menu commands available: adding and dropping
 * database files, adding script files, synchronizing views, the import/export wizard and modifying
 * connections.
 */
namespace Belverel.SQLTools.Explorer
{
    class NullEditionLicence : MySignedLicense
    {
        public override string LicenseKey
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Any command not listed falls through to false.
        /// </summary>
        public override bool IsAvailable(MenuActionCommand command)
        {
            switch (command)
            {
                case MenuActionCommand.DatabaseAddFile:
                case MenuActionCommand.ScriptFileAdd:
                case MenuActionCommand.ToolsSynchronizeView:
                case MenuActionCommand.ToolsImportExportWizard:
                case MenuActionCommand.ToolsModifyConnection:
                case MenuActionCommand.DatabaseDropFile:
                    return true;
            }

            return false;
        }
    }
}
