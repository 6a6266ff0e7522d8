// Stand-in for Crownwood.DotNetMagic.Menus.PopupMenu, MenuCommand and MenuCommandCollection of the
// commercial DotNetMagic library (not served by any registry). TrackPopup shows a real WinForms
// ContextMenuStrip at the given screen point, waits until it closes, raises the chosen command's
// Click (sender: the MenuCommand) and returns that command.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Crownwood.DotNetMagic.Menus
{
    public class MenuCommand
    {
        private readonly MenuCommandCollection _commands = new MenuCommandCollection();

        public MenuCommand(string text)
        {
            Text = text;
            Enabled = true;
            Visible = true;
        }

        public MenuCommand(string text, EventHandler clickHandler) : this(text)
        {
            if (clickHandler != null) Click += clickHandler;
        }

        public string Text { get; set; }
        public bool Enabled { get; set; }
        public bool Visible { get; set; }
        public bool Checked { get; set; }
        public object Tag { get; set; }
        public MenuCommandCollection MenuCommands { get { return _commands; } }

        public event EventHandler Click;

        public void PerformClick()
        {
            EventHandler h = Click;
            if (h != null) h(this, EventArgs.Empty);
        }
    }

    public class MenuCommandCollection : IEnumerable
    {
        private readonly List<MenuCommand> _list = new List<MenuCommand>();

        public int Count { get { return _list.Count; } }

        public MenuCommand this[int index] { get { return _list[index]; } }

        public MenuCommand Add(MenuCommand command)
        {
            _list.Add(command);
            return command;
        }

        public void Remove(MenuCommand command) { _list.Remove(command); }

        public void Clear() { _list.Clear(); }

        public IEnumerator GetEnumerator() { return _list.GetEnumerator(); }
    }

    public class PopupMenu : IDisposable
    {
        private readonly MenuCommandCollection _commands = new MenuCommandCollection();

        public MenuCommandCollection MenuCommands { get { return _commands; } }

        /// <summary>Shows the menu at a screen point and returns the chosen command (null: none).</summary>
        public MenuCommand TrackPopup(Point screenPos)
        {
            MenuCommand chosen = null;
            using (ContextMenuStrip strip = new ContextMenuStrip())
            {
                Fill(strip.Items, _commands, delegate (MenuCommand c) { chosen = c; });
                bool closed = false;
                strip.Closed += delegate { closed = true; };
                strip.Show(screenPos);
                while (!closed && strip.Visible)
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(10);
                }
                // Item clicks arrive just before the strip closes; let them through.
                Application.DoEvents();
            }
            if (chosen != null) chosen.PerformClick();
            return chosen;
        }

        private static void Fill(ToolStripItemCollection items, MenuCommandCollection commands, Action<MenuCommand> onChosen)
        {
            foreach (MenuCommand c in commands)
            {
                if (!c.Visible) continue;
                if (c.Text == "-")
                {
                    items.Add(new ToolStripSeparator());
                    continue;
                }
                ToolStripMenuItem item = new ToolStripMenuItem(c.Text);
                item.Enabled = c.Enabled;
                item.Checked = c.Checked;
                MenuCommand cmd = c;
                if (c.MenuCommands.Count > 0)
                    Fill(item.DropDownItems, c.MenuCommands, onChosen);
                else
                    item.Click += delegate { onChosen(cmd); };
                items.Add(item);
            }
        }

        public void Dispose() { }
    }
}
