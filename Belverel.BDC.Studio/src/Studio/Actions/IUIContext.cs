/*
 * Defines what actions can reach in the main window. Through it they read and set the current file
 * names and the APP_STATE, get the editor and the design canvas, and ask the window to refresh its
 * status or views.
 */
using System.Windows.Forms;

using ActiproSoftware.SyntaxEditor;
using Belverel.BDC.Studio.Controls;

namespace Belverel.BDC.Studio.Actions
{
    interface IUIContext
    {
        void Close();
        void ResetEnvironment();
        void UpdateApplicationStatus();
        void RefreshSchemaView();
        void InitializeLicense();
        void SetTab(int index);
        Control MainForm { get; }
        APP_STATE CurrentState { get; set; }
        SyntaxEditor Editor { get; }
        string CurrentFileName { get; set; }
        string CurrentOutputFileName { get; set; }
        DesignCanvas Canvas { get; }
        bool IsDirty();
    }
}
