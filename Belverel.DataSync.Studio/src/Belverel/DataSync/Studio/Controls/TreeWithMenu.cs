using System.Windows.Forms;
using ActiproSoftware.UIStudio.Bar;

namespace Belverel.DataSync.Studio.Controls
{
    /// <summary>
    /// A tool bar (its commands raise CommandBarCommand), a filter box and a tree filling the rest.
    /// </summary>
    internal class TreeWithMenu : UserControl
    {
        private readonly BarManager barManager;
        private readonly DockableToolBar toolBar;

        public event BarCommandLinkEventHandler CommandBarCommand;

        public TreeWithMenu()
        {
            TreeView = new TreeView { Dock = DockStyle.Fill, HideSelection = false, Font = System.Drawing.SystemFonts.SmallCaptionFont };
            TextBox = new CueTextBox { Dock = DockStyle.Top };
            var toolHost = new Panel { Dock = DockStyle.Top, Height = 26 };

            Controls.Add(TreeView);
            Controls.Add(TextBox);
            Controls.Add(toolHost);

            barManager = new BarManager(toolHost);
            toolBar = new DockableToolBar("ToolBar") { Text = "ToolBar" };
            barManager.BeginInit();
            // The tree's own commands (SelectDataSource handles them; the Connection Library removes Preview and Connect).
            var commands = new BarCommand[] { new BarButtonCommand("Data", "Connect", "Connect"), new BarButtonCommand("Data", "Refresh", "Refresh"), new BarButtonCommand("Data", "Preview", "Preview") };
            barManager.Commands.AddRange(commands);
            foreach (var command in commands)
                toolBar.CommandLinks.Add(new BarButtonLink(command) { DisplayStyle = BarCommandLinkDisplayStyle.TextOnlyInMenus });
            barManager.DockableToolBars.Add(toolBar);
            barManager.EndInit();
            barManager.CommandClick += (s, e) => CommandBarCommand?.Invoke(this, e);
        }

        public TreeView TreeView { get; }

        public CueTextBox TextBox { get; }

        public BarManager BarManager => barManager;
    }
}
