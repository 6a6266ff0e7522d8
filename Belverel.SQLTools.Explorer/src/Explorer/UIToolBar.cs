using System;
using System.Windows.Forms;

namespace Belverel.SQLTools.Explorer
{
    /// <summary>
    /// Builds the main toolbar. Every button carries its MenuActionCommand in Tag; a click raises
    /// ToolbarButtonClick with it.
    /// </summary>
    public class UIToolBar
    {
        public delegate void ButtonClickHandler(MenuActionCommand command);
        public event ButtonClickHandler ToolbarButtonClick;

        private ToolStripButton CreateButton(string text, int imageIndex, MenuActionCommand command)
        {
            ToolStripButton button = new ToolStripButton(text);
            button.Tag = command;
            button.ToolTipText = text;
            if (imageIndex >= 0 && imageIndex < Global.DefaultImageList.Images.Count)
                button.Image = Global.DefaultImageList.Images[imageIndex];
            button.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            button.Click += new EventHandler(button_Click);
            return button;
        }

        private void button_Click(object sender, EventArgs e)
        {
            ToolStripButton button = sender as ToolStripButton;
            if (button != null && button.Tag is MenuActionCommand && ToolbarButtonClick != null)
                ToolbarButtonClick((MenuActionCommand)button.Tag);
        }

        public void SetupDefaultToolBar(ToolStrip toolStrip)
        {
            toolStrip.Items.Clear();
            toolStrip.Items.Add(CreateButton("New Query", 15, MenuActionCommand.QueryNewWindow));
            toolStrip.Items.Add(CreateButton("Open", 19, MenuActionCommand.FileOpen));
            toolStrip.Items.Add(CreateButton("Save", 23, MenuActionCommand.FileSave));
            toolStrip.Items.Add(new ToolStripSeparator());
            toolStrip.Items.Add(CreateButton("Execute", 17, MenuActionCommand.QueryExecute));
            toolStrip.Items.Add(new ToolStripSeparator());
            toolStrip.Items.Add(CreateButton("Open", 8, MenuActionCommand.ToolbarOpen));
            toolStrip.Items.Add(CreateButton("Select Top", 8, MenuActionCommand.ToolbarSelectTops));
            toolStrip.Items.Add(CreateButton("Script Data", 20, MenuActionCommand.ToolbarScriptDataTable));
            toolStrip.Items.Add(CreateButton("Create", 32, MenuActionCommand.ToolbarCreate));
            toolStrip.Items.Add(CreateButton("Design", 6, MenuActionCommand.ToolbarDesign));
            toolStrip.Items.Add(CreateButton("Alter", 7, MenuActionCommand.ToolbarAlter));
            toolStrip.Items.Add(CreateButton("Script", 19, MenuActionCommand.ToolbarScript));
            toolStrip.Items.Add(CreateButton("Execute Function", 18, MenuActionCommand.ToolbarExecuteFunction));
            toolStrip.Items.Add(CreateButton("Drop", 31, MenuActionCommand.ToolbarDrop));
        }

        /// <summary>The toolbar button that runs the command, or null.</summary>
        public ToolStripButton FindButton(ToolStrip toolStrip, MenuActionCommand command)
        {
            foreach (ToolStripItem item in toolStrip.Items)
            {
                ToolStripButton button = item as ToolStripButton;
                if (button != null && button.Tag is MenuActionCommand && (MenuActionCommand)button.Tag == command)
                    return button;
            }
            return null;
        }
    }
}
