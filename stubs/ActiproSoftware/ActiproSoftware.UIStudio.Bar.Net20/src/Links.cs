// Stand-in for the command links of the commercial ActiproSoftware UIStudio Bar library (ActiproSoftware.UIStudio.Bar.Net20.dll),
// which no package registry serves. A link places a command in one menu or toolbar; here each link builds the real
// WinForms ToolStrip item (menu item, button, drop-down, combo box, text box) and keeps it in step with its command.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ActiproSoftware.ComponentModel;

namespace ActiproSoftware.UIStudio.Bar
{
    public enum BarCommandLinkDisplayStyle
    {
        Default,
        ImageOnly,
        TextOnly,
        ImageAndText,
        ImageTextAlways,
        TextOnlyInMenus,
    }

    /// <summary>Base of the links. Text/Image/Enabled fall back to the command's when not set on the link.</summary>
    public abstract class BarCommandLink : IDisposable
    {
        private string text;
        private DefaultableBoolean enabled = DefaultableBoolean.Default;
        private DefaultableBoolean visible = DefaultableBoolean.Default;
        private readonly List<ToolStripItem> items = new List<ToolStripItem>();

        protected BarCommandLink(BarCommand command)
        {
            CommandCore = command;
            if (command != null)
                command.Changed += (s, e) => Refresh();
        }

        /// <summary>The command this link shows.</summary>
        public BarCommand CommandCore { get; }
        public BarCommand Command => CommandCore;

        public bool BeginAGroup { get; set; }
        public BarCommandLinkDisplayStyle DisplayStyle { get; set; } = BarCommandLinkDisplayStyle.Default;
        public string DefaultText { get; set; }
        public string ToolTipText { get; set; }
        public object Tag { get; set; }

        /// <summary>The text shown: the link's own, or its command's.</summary>
        public string Text
        {
            get { return text ?? DefaultText ?? CommandCore?.Text; }
            set { text = value; Refresh(); }
        }

        public DefaultableBoolean Enabled
        {
            get { return enabled; }
            set { enabled = value; Refresh(); }
        }

        public DefaultableBoolean Visible
        {
            get { return visible; }
            set { visible = value; Refresh(); }
        }

        /// <summary>The key a link is found by in a CommandLinkCollection: its command's FullName.</summary>
        public string Key => CommandCore?.FullName;

        internal bool EffectiveEnabled => DefaultableBooleanHelper.Resolve(enabled, CommandCore == null || CommandCore.Enabled);
        internal bool EffectiveVisible => DefaultableBooleanHelper.Resolve(visible, CommandCore == null || CommandCore.Visible);

        /// <summary>Builds the ToolStrip item of this link for a menu (inMenu) or a toolbar.</summary>
        internal ToolStripItem CreateItem(BarManager manager, IBarLinkOwner owner, bool inMenu)
        {
            var item = CreateItemCore(manager, owner, inMenu);
            item.Tag = this;
            items.Add(item);
            item.Disposed += (s, e) => items.Remove((ToolStripItem)s);
            UpdateItem(item, inMenu);
            return item;
        }

        internal abstract ToolStripItem CreateItemCore(BarManager manager, IBarLinkOwner owner, bool inMenu);

        internal void Refresh()
        {
            foreach (var item in items.ToArray())
                UpdateItem(item, item.IsOnDropDown || item.Owner is MenuStrip);
        }

        protected virtual void UpdateItem(ToolStripItem item, bool inMenu)
        {
            var command = CommandCore;
            item.Text = Text;
            item.Enabled = EffectiveEnabled;
            item.Visible = EffectiveVisible;
            item.ToolTipText = ToolTipText ?? command?.ToolTipText ?? StripMnemonic(Text);
            var image = command?.EffectiveImage;
            // An image with no visible pixel (a blank placeholder) would leave an empty button: show the text instead.
            if (image != null && BlankImages.IsBlank(image)) image = null;
            item.Image = image;
            switch (DisplayStyle)
            {
                case BarCommandLinkDisplayStyle.ImageOnly:
                    item.DisplayStyle = image != null ? ToolStripItemDisplayStyle.Image : ToolStripItemDisplayStyle.Text;
                    break;
                case BarCommandLinkDisplayStyle.TextOnly:
                    item.DisplayStyle = ToolStripItemDisplayStyle.Text;
                    break;
                case BarCommandLinkDisplayStyle.ImageAndText:
                case BarCommandLinkDisplayStyle.ImageTextAlways:
                    item.DisplayStyle = image != null ? ToolStripItemDisplayStyle.ImageAndText : ToolStripItemDisplayStyle.Text;
                    break;
                case BarCommandLinkDisplayStyle.TextOnlyInMenus:
                    item.DisplayStyle = inMenu || image == null ? ToolStripItemDisplayStyle.Text : ToolStripItemDisplayStyle.ImageAndText;
                    break;
                default:
                    // Menus show image and text; toolbars show the image alone when there is one.
                    item.DisplayStyle = inMenu || image == null ? ToolStripItemDisplayStyle.ImageAndText : ToolStripItemDisplayStyle.Image;
                    break;
            }
            var menuItem = item as ToolStripMenuItem;
            if (menuItem != null && command != null)
            {
                menuItem.Checked = command.Checked;
                menuItem.ShortcutKeyDisplayString = command.ShortcutText;
                menuItem.ShowShortcutKeys = command.ShortcutText != null;
            }
            var button = item as ToolStripButton;
            if (button != null && command != null)
            {
                button.CheckOnClick = false;
                button.Checked = command.Checked;
            }
        }

        internal static string StripMnemonic(string s) => s?.Replace("&&", "\u0001").Replace("&", "").Replace("\u0001", "&");

        internal void Click(BarManager manager, IBarLinkOwner owner)
        {
            if (!EffectiveEnabled || CommandCore == null) return;
            CommandCore.ApplyClickCheck();
            owner?.OnLinkClick(this);
        }

        /// <summary>Removes the ToolStrip items built for this link from their menus and toolbars.</summary>
        public void Dispose()
        {
            foreach (var item in items.ToArray())
            {
                item.Owner?.Items.Remove(item);
                item.Dispose();
            }
            items.Clear();
        }

        public override string ToString() => Key;
    }

    /// <summary>Whatever holds links and receives their clicks: a BarManager's toolbar or a standalone ToolBar.</summary>
    internal interface IBarLinkOwner
    {
        void OnLinkClick(BarCommandLink link);
    }

    public class BarButtonLink : BarCommandLink
    {
        public BarButtonLink(BarCommand command) : base(command) { }

        internal override ToolStripItem CreateItemCore(BarManager manager, IBarLinkOwner owner, bool inMenu)
        {
            ToolStripItem item;
            if (inMenu)
                item = new ToolStripMenuItem();
            else
                item = new ToolStripButton();
            item.Click += (s, e) =>
            {
                // Mono leaves a toolbar's overflow drop-down open (and stale on top) after one of its buttons is clicked; .NET closes it first.
                if (item.IsOnOverflow) item.Owner?.OverflowButton.HideDropDown();
                Click(manager, owner);
            };
            return item;
        }
    }

    /// <summary>A link that opens a submenu of its CommandLinks (or of its command's DefaultCommandLinks).</summary>
    public class BarPopupButtonLink : BarCommandLink
    {
        public BarPopupButtonLink(BarCommand command) : base(command)
        {
            CommandLinks.Changed += (s, e) => RepopulateAll();
        }

        public BarCommandLinkCollection CommandLinks { get; } = new BarCommandLinkCollection();

        private readonly List<Tuple<ToolStripDropDownItem, BarManager, IBarLinkOwner>> dropDowns = new List<Tuple<ToolStripDropDownItem, BarManager, IBarLinkOwner>>();

        private BarCommandLinkCollection EffectiveLinks
        {
            get
            {
                if (CommandLinks.Count == 0 && CommandCore is BarPopupButtonCommand popup)
                    return popup.DefaultCommandLinks;
                return CommandLinks;
            }
        }

        internal override ToolStripItem CreateItemCore(BarManager manager, IBarLinkOwner owner, bool inMenu)
        {
            ToolStripDropDownItem item;
            if (inMenu)
                item = new ToolStripMenuItem();
            else
                item = new ToolStripDropDownButton();
            dropDowns.Add(Tuple.Create(item, manager, owner));
            item.Disposed += (s, e) => dropDowns.RemoveAll(p => p.Item1 == s);
            Populate(item, manager, owner);
            return item;
        }

        private void RepopulateAll()
        {
            foreach (var pair in dropDowns.ToArray())
                Populate(pair.Item1, pair.Item2, pair.Item3);
        }

        private void Populate(ToolStripDropDownItem item, BarManager manager, IBarLinkOwner owner)
        {
            var old = new List<ToolStripItem>();
            foreach (ToolStripItem child in item.DropDownItems) old.Add(child);
            item.DropDownItems.Clear();
            foreach (var child in old) child.Dispose();
            BarLinkBuilder.AddLinks(item.DropDownItems, EffectiveLinks, manager, owner, true);
        }
    }

    public class BarExpanderButtonLink : BarCommandLink
    {
        public BarExpanderButtonLink(BarCommand command) : base(command) { }

        internal override ToolStripItem CreateItemCore(BarManager manager, IBarLinkOwner owner, bool inMenu)
        {
            // The window list: one entry per MDI child of the host form, filled each time the menu opens.
            var item = new ToolStripMenuItem();
            item.DropDownOpening += (s, e) =>
            {
                item.DropDownItems.Clear();
                var form = manager?.HostContainerControl?.FindForm();
                if (form == null) return;
                foreach (Form child in form.MdiChildren)
                {
                    var f = child;
                    var entry = new ToolStripMenuItem(f.Text) { Checked = f == form.ActiveMdiChild };
                    entry.Click += (s2, e2) => f.Activate();
                    item.DropDownItems.Add(entry);
                }
                if (item.DropDownItems.Count == 0)
                    item.DropDownItems.Add(new ToolStripMenuItem("(no windows)") { Enabled = false });
            };
            item.DropDownItems.Add(new ToolStripMenuItem("(no windows)") { Enabled = false });
            return item;
        }
    }

    public class BarComboBoxLink : BarCommandLink
    {
        public BarComboBoxLink(BarCommand command) : base(command) { }

        public int Width { get; set; }

        internal override ToolStripItem CreateItemCore(BarManager manager, IBarLinkOwner owner, bool inMenu)
        {
            var command = (BarComboBoxCommand)CommandCore;
            var box = new ToolStripComboBox();
            box.DropDownStyle = command.Style == BarComboBoxCommandStyle.DropDownList ? ComboBoxStyle.DropDownList : ComboBoxStyle.DropDown;
            box.SelectedIndexChanged += (s, e) =>
            {
                if (updating) return;
                command.SetFromControl(box.SelectedIndex, Convert.ToString(box.SelectedItem));
                Click(manager, owner);
            };
            box.KeyDown += (s, e) =>
            {
                if (e.KeyCode != Keys.Enter || box.DropDownStyle == ComboBoxStyle.DropDownList) return;
                command.SetFromControl(box.Items.IndexOf(box.Text), box.Text);
                Click(manager, owner);
                e.Handled = true;
            };
            return box;
        }

        private bool updating;

        protected override void UpdateItem(ToolStripItem item, bool inMenu)
        {
            var command = (BarComboBoxCommand)CommandCore;
            var box = (ToolStripComboBox)item;
            updating = true;
            try
            {
                box.Enabled = EffectiveEnabled;
                box.Visible = EffectiveVisible;
                box.ToolTipText = ToolTipText ?? command.ToolTipText ?? StripMnemonic(Text);
                box.Width = Width > 0 ? Width : command.Width;
                box.Items.Clear();
                foreach (var o in command.Items) box.Items.Add(o);
                int index = command.SelectedIndex;
                if (index < 0 || index >= box.Items.Count)
                    index = box.FindStringExact(command.ControlValue);
                if (index >= 0)
                    box.SelectedIndex = index;
                else if (box.DropDownStyle != ComboBoxStyle.DropDownList)
                    box.Text = command.ControlValue;
            }
            finally { updating = false; }
        }
    }

    public class BarTextBoxLink : BarCommandLink
    {
        public BarTextBoxLink(BarCommand command) : base(command) { }

        public int Width { get; set; }

        internal override ToolStripItem CreateItemCore(BarManager manager, IBarLinkOwner owner, bool inMenu)
        {
            var command = (BarTextBoxCommand)CommandCore;
            var box = new ToolStripTextBox();
            box.TextChanged += (s, e) => { if (!updating) command.SetFromControl(box.Text); };
            box.KeyDown += (s, e) =>
            {
                if (e.KeyCode != Keys.Enter) return;
                command.SetFromControl(box.Text);
                Click(manager, owner);
                e.Handled = true;
                e.SuppressKeyPress = true;
            };
            return box;
        }

        private bool updating;

        protected override void UpdateItem(ToolStripItem item, bool inMenu)
        {
            var command = (BarTextBoxCommand)CommandCore;
            var box = (ToolStripTextBox)item;
            updating = true;
            try
            {
                box.Enabled = EffectiveEnabled;
                box.Visible = EffectiveVisible;
                box.ToolTipText = ToolTipText ?? command.ToolTipText ?? StripMnemonic(command.Text);
                box.Width = Width > 0 ? Width : command.Width;
                if (box.Text != command.ControlValue) box.Text = command.ControlValue;
            }
            finally { updating = false; }
        }
    }

    /// <summary>An ordered list of links, found by index or by their command's FullName.</summary>
    public class BarCommandLinkCollection : IEnumerable<BarCommandLink>, IEnumerable
    {
        private readonly List<BarCommandLink> items = new List<BarCommandLink>();

        /// <summary>Raised when links are added or removed, so the built menu or toolbar is rebuilt.</summary>
        public event EventHandler Changed;

        public int Count => items.Count;
        public BarCommandLink this[int index] => items[index];

        public BarCommandLink this[string fullName]
        {
            get
            {
                foreach (var l in items)
                    if (string.Equals(l.Key, fullName, StringComparison.OrdinalIgnoreCase))
                        return l;
                return null;
            }
        }

        public int Add(BarCommandLink link)
        {
            items.Add(link);
            OnChanged();
            return items.Count - 1;
        }

        public void AddRange(BarCommandLink[] links)
        {
            items.AddRange(links);
            OnChanged();
        }

        public void Insert(int index, BarCommandLink link)
        {
            items.Insert(index, link);
            OnChanged();
        }

        public void Remove(BarCommandLink link)
        {
            if (items.Remove(link)) OnChanged();
        }

        public void RemoveAt(int index)
        {
            items.RemoveAt(index);
            OnChanged();
        }

        public void Clear()
        {
            items.Clear();
            OnChanged();
        }

        public bool Contains(BarCommandLink link) => items.Contains(link);
        public bool Contains(string fullName) => this[fullName] != null;
        public int IndexOf(BarCommandLink link) => items.IndexOf(link);

        private void OnChanged() => Changed?.Invoke(this, EventArgs.Empty);

        public IEnumerator<BarCommandLink> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    /// <summary>Tells whether an image has no visible pixel; the answer is kept per image.</summary>
    internal static class BlankImages
    {
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Image, object> blank =
            new System.Runtime.CompilerServices.ConditionalWeakTable<Image, object>();
        private static readonly object Yes = new object(), No = new object();

        internal static bool IsBlank(Image image)
        {
            return blank.GetValue(image, img =>
            {
                var bmp = img as Bitmap;
                if (bmp == null) return No;
                try
                {
                    for (int y = 0; y < bmp.Height; y++)
                        for (int x = 0; x < bmp.Width; x++)
                            if (bmp.GetPixel(x, y).A != 0) return No;
                    return Yes;
                }
                catch (Exception) { return No; }
            }) == Yes;
        }
    }

    internal static class BarLinkBuilder
    {
        /// <summary>Adds the ToolStrip items of links, with a separator before each link that begins a group.</summary>
        internal static void AddLinks(ToolStripItemCollection target, BarCommandLinkCollection links, BarManager manager, IBarLinkOwner owner, bool inMenu)
        {
            foreach (var link in links)
            {
                if (link.BeginAGroup && target.Count > 0)
                    target.Add(new ToolStripSeparator());
                target.Add(link.CreateItem(manager, owner, inMenu));
            }
        }
    }
}
