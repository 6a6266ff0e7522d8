/*
 * Starts a new project. If a connection is already set, the user must first confirm discarding it.
 * The method then resets the environment, shows the connection dialog, and copies the chosen
 * connection into the shared Project.Current. When a connection is present afterwards, it
 * refreshes the schema view and marks the application connected. Cancelling the dialog still
 * returns Success, but no new connection is assigned.
 */
using System.Windows.Forms;
using ActiproSoftware.UIStudio;
using ActiproSoftware.SyntaxEditor;
using ActiproSoftware.UIStudio.Bar;
using ActiproSoftware.UIStudio.Dock;
using Belverel.BDC.Studio.Controls;
using DatabaseSchema.SqlSchemaNavigator;

namespace Belverel.BDC.Studio.Actions
{
    class ActionFileNew : UIAction
    {
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            // The user is asked only when a connection is already set; answering No returns
            // Failure before anything is reset.
            if (Project.Current.Connection != null)
            {
                if (MessageBox.Show(state.MainForm,
                    "Creating a New Project will discard your current project." + "\n\nContinue?",
                    Studio.Properties.Resources.ApplicationName,
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question) != DialogResult.Yes)
                {
                    return UIActionResult.Failure;
                }
            }

            state.ResetEnvironment();

            using (FConnect frmConnect = new FConnect())
            {
                if (frmConnect.ShowDialog(state.MainForm) == DialogResult.OK)
                {
                    ConnectionObject co = frmConnect.TheConnection;
                    Belverel.BDC.Common.LobConnection lco = frmConnect.LobConnection;

                    if (co != null)
                    {
                        Project.Current.Connection = co;
                        if (lco != null)
                        {
                            // These fields are copied one by one into the project's existing
                            // LobConnection rather than replacing that object, so its other
                            // settings are kept.
                            Project.Current.LobConnection.DbAccessProvider = lco.DbAccessProvider;
                            Project.Current.LobConnection.ConnectionType = lco.ConnectionType;
                            Project.Current.LobConnection.DbUserName = lco.DbUserName;
                            Project.Current.LobConnection.DbPassword = lco.DbPassword;
                        }
                    }
                }
            }


            // Both checks read Project.Current again, so they run whenever a connection is present
            // at this point, not only after OK.
            if (Project.Current.Connection != null)
            {
                state.RefreshSchemaView();
            }

            if (Project.Current.Connection != null)
            {
                state.CurrentState = APP_STATE.Connected;
                state.UpdateApplicationStatus();
            }

            return UIActionResult.Success;
        }
    }
}
