// Stand-in for the commands of the commercial ActiproSoftware UIStudio Bar library (ActiproSoftware.UIStudio.Bar.Net20.dll),
// which no package registry serves. A command is the shared state (text, image, enabled, checked, shortcuts, tag) that
// every link showing it in a menu or toolbar reads; the BarManager turns links into real WinForms ToolStrip items.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ActiproSoftware.UIStudio.Bar
{
    /// <summary>A keyboard shortcut of a command: an optional chord key followed by the key itself.</summary>
    public class BarKeyboardShortcut
    {
        public BarKeyboardShortcut(Type controlType, Keys chordKey, Keys key) : this(controlType, chordKey, key, true) { }

        /// <param name="controlType">Only handled while a control of this type has focus (null: anywhere).</param>
        /// <param name="processWhenTextControlFocused">False leaves the key to a focused text box (paste, select all).</param>
        public BarKeyboardShortcut(Type controlType, Keys chordKey, Keys key, bool processWhenTextControlFocused)
        {
            ControlType = controlType;
            ChordKey = chordKey;
            Key = key;
            ProcessWhenTextControlFocused = processWhenTextControlFocused;
        }

        public BarKeyboardShortcut(Type controlType, Keys chordKey, int key) : this(controlType, chordKey, (Keys)key, true) { }
        public BarKeyboardShortcut(Type controlType, Keys chordKey, int key, bool processWhenTextControlFocused)
            : this(controlType, chordKey, (Keys)key, processWhenTextControlFocused) { }

        public Type ControlType { get; }
        public Keys ChordKey { get; }
        public Keys Key { get; }
        public bool ProcessWhenTextControlFocused { get; }

        public override string ToString()
        {
            var conv = new KeysConverter();
            string text = conv.ConvertToString(Key);
            if (ChordKey != Keys.None)
                text = conv.ConvertToString(ChordKey) + ", " + text;
            return text;
        }
    }

    public class BarKeyboardShortcutCollection : List<BarKeyboardShortcut>
    {
    }

    /// <summary>A command that can show a checked state (the button-like commands).</summary>
    public interface IBarCheckableCommand
    {
        string FullName { get; }
        bool Checkable { get; set; }
        bool Checked { get; set; }
        string CheckGroupName { get; set; }
    }

    /// <summary>Base of all commands. FullName is "Category.Name", the key the programs dispatch on.</summary>
    public abstract class BarCommand
    {
        private string text;
        private Image image;
        private bool enabled = true;
        private bool visible = true;
        private bool isChecked;
        private string toolTipText;

        protected BarCommand(string category, string name, string text, int imageIndex)
        {
            Category = category ?? string.Empty;
            Name = name ?? string.Empty;
            this.text = text;
            ImageIndex = imageIndex;
        }

        protected BarCommand(string category, string name, string text, Image image) : this(category, name, text, -1)
        {
            this.image = image;
        }

        /// <summary>Raised when a displayed property changes; the ToolStrip items of the links refresh from it.</summary>
        public event EventHandler Changed;

        public string Category { get; set; }
        public string Name { get; set; }
        public string FullName => string.IsNullOrEmpty(Category) ? Name : Category + "." + Name;
        public int ImageIndex { get; set; }
        public object Tag { get; set; }
        public string Description { get; set; }
        public BarManager BarManager { get; internal set; }
        public BarKeyboardShortcutCollection KeyboardShortcuts { get; } = new BarKeyboardShortcutCollection();

        public string Text { get { return text; } set { text = value; OnChanged(); } }
        public Image Image { get { return image; } set { image = value; OnChanged(); } }
        public bool Enabled { get { return enabled; } set { enabled = value; OnChanged(); } }
        public bool Visible { get { return visible; } set { visible = value; OnChanged(); } }
        public string ToolTipText { get { return toolTipText; } set { toolTipText = value; OnChanged(); } }

        public bool Checkable { get; set; }
        public string CheckGroupName { get; set; }

        public bool Checked
        {
            get { return isChecked; }
            set
            {
                if (isChecked == value) return;
                isChecked = value;
                if (value && !string.IsNullOrEmpty(CheckGroupName) && BarManager != null)
                {
                    foreach (BarCommand other in BarManager.Commands)
                        if (other != this && other.CheckGroupName == CheckGroupName)
                            other.Checked = false;
                }
                OnChanged();
            }
        }

        /// <summary>The image shown for this command: its own, or the manager's ImageList entry.</summary>
        internal Image EffectiveImage
        {
            get
            {
                if (image != null) return image;
                var list = BarManager?.ImageList;
                if (list != null && ImageIndex >= 0 && ImageIndex < list.Images.Count)
                    return list.Images[ImageIndex];
                return null;
            }
        }

        internal string ShortcutText => KeyboardShortcuts.Count > 0 ? KeyboardShortcuts[0].ToString() : null;

        /// <summary>Applies the checked behaviour of a click: a grouped command is checked, a single one toggled.</summary>
        internal void ApplyClickCheck()
        {
            if (!Checkable) return;
            if (!string.IsNullOrEmpty(CheckGroupName))
                Checked = true;
            else
                Checked = !Checked;
        }

        protected void OnChanged() => Changed?.Invoke(this, EventArgs.Empty);

        public override string ToString() => FullName;
    }

    public class BarButtonCommand : BarCommand, IBarCheckableCommand
    {
        public BarButtonCommand(string category, string name, string text, int imageIndex) : base(category, name, text, imageIndex) { }
        public BarButtonCommand(string category, string name, string text, Image image) : base(category, name, text, image) { }
        public BarButtonCommand(string category, string name, string text) : base(category, name, text, -1) { }

        public BarButtonCommand(string category, string name, string text, Image image, bool checkable, bool isChecked, bool enabled)
            : base(category, name, text, image)
        {
            Checkable = checkable;
            Checked = isChecked;
            Enabled = enabled;
        }

        public BarButtonCommand(string category, string name, string text, int imageIndex, bool checkable, bool isChecked, bool enabled)
            : base(category, name, text, imageIndex)
        {
            Checkable = checkable;
            Checked = isChecked;
            Enabled = enabled;
        }
    }

    /// <summary>A command that opens a submenu; the links it shows unless a link gives its own.</summary>
    public class BarPopupButtonCommand : BarCommand, IBarCheckableCommand
    {
        public BarPopupButtonCommand(string category, string name, string text, int imageIndex) : base(category, name, text, imageIndex) { }
        public BarPopupButtonCommand(string category, string name, string text, Image image) : base(category, name, text, image) { }

        public BarCommandLinkCollection DefaultCommandLinks { get; } = new BarCommandLinkCollection();
    }

    public enum BarExpanderButtonCommandPopulationStyle
    {
        None,
        WindowList,
        StandardMdiWindowList,
    }

    /// <summary>A command whose links expand, in a menu, into a list of the host form's windows.</summary>
    public class BarExpanderButtonCommand : BarCommand, IBarCheckableCommand
    {
        public BarExpanderButtonCommand(string category, string name, string text, int imageIndex) : base(category, name, text, imageIndex) { }
        public BarExpanderButtonCommand(string category, string name, string text, Image image) : base(category, name, text, image) { }

        public BarExpanderButtonCommandPopulationStyle PopulationStyle { get; set; }
    }

    public enum BarComboBoxCommandStyle
    {
        DropDown,
        DropDownList,
    }

    /// <summary>A combo box command shown as a ToolStripComboBox; choosing an item raises CommandClick.</summary>
    public class BarComboBoxCommand : BarCommand
    {
        private int selectedIndex = -1;
        private string controlValue = string.Empty;

        public BarComboBoxCommand(string category, string name, string text, int imageIndex) : base(category, name, text, imageIndex) { }
        public BarComboBoxCommand(string category, string name, string text, Image image) : base(category, name, text, image) { }

        public BarComboBoxItemCollection Items { get; } = new BarComboBoxItemCollection();
        public BarComboBoxCommandStyle Style { get; set; } = BarComboBoxCommandStyle.DropDown;
        public int Width { get; set; } = 120;

        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                selectedIndex = value;
                controlValue = value >= 0 && value < Items.Count ? Convert.ToString(Items[value]) : string.Empty;
                OnChanged();
            }
        }

        /// <summary>The text shown in the box; setting it selects the item with that text, if any.</summary>
        public string ControlValue
        {
            get { return controlValue; }
            set
            {
                controlValue = value ?? string.Empty;
                selectedIndex = -1;
                for (int i = 0; i < Items.Count; i++)
                    if (string.Equals(Convert.ToString(Items[i]), controlValue, StringComparison.Ordinal)) { selectedIndex = i; break; }
                OnChanged();
            }
        }

        internal void SetFromControl(int index, string value)
        {
            selectedIndex = index;
            controlValue = value ?? string.Empty;
        }
    }

    public class BarComboBoxItemCollection : ArrayList
    {
    }

    /// <summary>A text box command shown as a ToolStripTextBox; Enter raises CommandClick.</summary>
    public class BarTextBoxCommand : BarCommand
    {
        private string controlValue = string.Empty;

        public BarTextBoxCommand(string category, string name, string text, int imageIndex) : base(category, name, text, imageIndex) { }
        public BarTextBoxCommand(string category, string name, string text, Image image) : base(category, name, text, image) { }

        public int Width { get; set; } = 120;

        /// <summary>The text typed in the box.</summary>
        public string ControlValue
        {
            get { return controlValue; }
            set { controlValue = value ?? string.Empty; OnChanged(); }
        }

        internal void SetFromControl(string value) => controlValue = value ?? string.Empty;
    }

    /// <summary>The commands of a manager, found by FullName.</summary>
    public class BarCommandCollection : IEnumerable<BarCommand>, IEnumerable
    {
        private readonly List<BarCommand> items = new List<BarCommand>();
        private readonly BarManager owner;

        internal BarCommandCollection(BarManager owner) { this.owner = owner; }

        public int Count => items.Count;
        public BarCommand this[int index] => items[index];

        public BarCommand this[string fullName]
        {
            get
            {
                foreach (var c in items)
                    if (string.Equals(c.FullName, fullName, StringComparison.OrdinalIgnoreCase))
                        return c;
                return null;
            }
        }

        public void Add(BarCommand command)
        {
            if (command == null || items.Contains(command)) return;
            command.BarManager = owner;
            items.Add(command);
        }

        public void AddRange(BarCommand[] commands)
        {
            foreach (var c in commands) Add(c);
        }

        public bool Contains(string fullName) => this[fullName] != null;
        public bool Contains(BarCommand command) => items.Contains(command);

        /// <summary>Removes the command and every link to it from the manager's bars and menus.</summary>
        public void Remove(BarCommand command)
        {
            if (!items.Remove(command)) return;
            if (command.BarManager == owner)
                command.BarManager = null;
            owner.RemoveLinksOf(command);
        }

        public void Remove(string fullName)
        {
            var c = this[fullName];
            if (c != null) Remove(c);
        }

        public void Clear()
        {
            foreach (var c in items) c.BarManager = null;
            items.Clear();
        }

        public IEnumerator<BarCommand> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }
}
