/*
 * Wraps a MenuStrip so that derived builders only have to supply items, while click handling and
 * DPI-dependent sizing stay here. The constructor hooks the strip's ItemClicked event, and
 * OnItemClicked turns clicks on tagged items into MenuItemClicked notifications carrying the item
 * and its string tag. RebuildMenu clears the strip, builds a MenuLayout from the scale, applies
 * its padding and icon size, and then calls the virtual PopulateMenu with that same layout.
 * MenuLayout's factory methods produce the items, and the tag they set decides whether a click is
 * reported.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using Image = System.Drawing.Image;

class MenuBuilder
{
    /// <summary>
    /// Null while no handler is attached, and changed only through the compare-and-swap loops
    /// below.
    /// </summary>
    private EventHandler<MenuBuilder.MenuItemClickedEventArgs> menuItemClicked;
    protected readonly MenuStrip menuStrip;
    private ToolStripMenuItem firstMenuItem;
    private ToolStripMenuItem secondMenuItem;

    public MenuBuilder(MenuStrip menu)
    {
        // A null menu is rejected at once, so every later member can use menuStrip without a null
        // check.
        menuStrip = menu ?? throw new ArgumentNullException(StringLookup.Get(-85517299));
        menuStrip.ItemClicked += OnItemClicked;
    }

    public void AddMenuItemClicked(EventHandler<MenuBuilder.MenuItemClickedEventArgs> handler)
    {
        EventHandler<MenuBuilder.MenuItemClickedEventArgs> a;
        EventHandler<MenuBuilder.MenuItemClickedEventArgs> v;

        // A lock-free update that retries until no other thread has replaced the delegate between
        // the read and the swap.
        do
        {
            a = menuItemClicked;
            v = (EventHandler<MenuBuilder.MenuItemClickedEventArgs>)Delegate.Combine(a, handler);
        }
        while (System.Threading.Interlocked.CompareExchange(ref menuItemClicked, v, a) != a);
    }

    /// <summary>
    /// Removing a handler that was never added leaves the delegate unchanged, so the swap succeeds
    /// on the first pass.
    /// </summary>
    public void RemoveMenuItemClicked(EventHandler<MenuBuilder.MenuItemClickedEventArgs> handler)
    {
        EventHandler<MenuBuilder.MenuItemClickedEventArgs> a;
        EventHandler<MenuBuilder.MenuItemClickedEventArgs> v;

        do
        {
            a = menuItemClicked;
            v = (EventHandler<MenuBuilder.MenuItemClickedEventArgs>)Delegate.Remove(a, handler);
        }
        while (System.Threading.Interlocked.CompareExchange(ref menuItemClicked, v, a) != a);
    }

    public ToolStripMenuItem FirstMenuItem()
    {
        return this.firstMenuItem;
    }

    private void SetFirstMenuItem(ToolStripMenuItem item)
    {
        this.firstMenuItem = item;
    }

    public ToolStripMenuItem SecondMenuItem()
    {
        return this.secondMenuItem;
    }

    private void SetSecondMenuItem(ToolStripMenuItem item)
    {
        this.secondMenuItem = item;
    }

    protected void OnItemClicked(object sender, ToolStripItemClickedEventArgs e)
    {
        // Only items with a Tag raise the event, and untagged items such as plain headers are
        // ignored.
        if (e.ClickedItem?.Tag != null)
        {
            ((e.ClickedItem as ToolStripMenuItem)?.Owner as ToolStripDropDown)?.Hide();

            var args = new MenuBuilder.MenuItemClickedEventArgs();
            args.SetClickedItem(e.ClickedItem);
            // A tag that is not a string still raises the event, but ClickedTag is then null.
            args.SetClickedTag(e.ClickedItem.Tag as string);

            // The field is read once here, so with no handlers attached nothing is invoked.
            menuItemClicked?.Invoke(sender, args);
        }
    }

    public void RebuildMenu(float scale)
    {
        // Items are cleared before the menu is repopulated, so every call rebuilds the menu from
        // scratch.
        menuStrip.Items.Clear();
        menuStrip.SuspendLayout();
        var uiMetrics = new MenuBuilder.MenuLayout(scale);

        // Padding and image scaling are set before PopulateMenu adds items, so every new item
        // takes the scaled icon size.
        uiMetrics.ApplyTo(menuStrip);
        PopulateMenu(uiMetrics);

        menuStrip.ResumeLayout();
    }

    /// <summary>
    /// The base version adds nothing, so without an override RebuildMenu leaves the strip empty.
    /// </summary>
    public virtual void PopulateMenu(MenuBuilder.MenuLayout layout)
    {
    }

    protected Stream LoadImageStream(string name)
    {
        // Uses the strip's own DeviceDpi rather than the scale passed to RebuildMenu.
        return ImageListLoader.OpenImageStream(name, menuStrip.DeviceDpi);
    }

    public sealed class MenuItemClickedEventArgs : EventArgs
    {
        private ToolStripItem clickedItem;
        private string clickedTag;

        public ToolStripItem ClickedItem()
        {
            return this.clickedItem;
        }

        public void SetClickedItem(ToolStripItem item)
        {
            this.clickedItem = item;
        }

        public string ClickedTag()
        {
            return this.clickedTag;
        }

        public void SetClickedTag(string tag)
        {
            this.clickedTag = tag;
        }
    }


    public sealed class MenuLayout
    {
        public int IconSize = 16;
        public int LeftPadding = 4;

        /// <summary>
        /// Icon size follows the scale. Below or at 1 it stays 16, above 1 it is 24, and from 2
        /// upward it is 32. Padding scales linearly, so 4 becomes 6 at 1.5.
        /// </summary>
        public MenuLayout(float scale)
        {
            IconSize = 16;
            // LeftPadding still holds its initializer value of 4 here, so the base padding is what
            // gets scaled.
            LeftPadding = DpiScaler.ScaleInt(LeftPadding, scale);

            if (scale > 1f)
                IconSize = 24;
            if (scale >= 2f)
                IconSize = 32;
        }

        public void ApplyTo(MenuStrip menu)
        {
            menu.Padding = new Padding(LeftPadding, 0, 0, 0);
            // Icons are square, so one IconSize value sets both width and height.
            menu.ImageScalingSize = new Size(IconSize, IconSize);
        }

        public ToolStripMenuItem CreateMenuItem(string text)
        {
            // The item has no tag, so OnItemClicked ignores clicks on it, which suits submenu
            // headers.
            return this.CreateMenuItem(text, (string)null, (Image)null);
        }

        public ToolStripMenuItem CreateMenuItem(string text, string tag, Image image)
        {
            // Without an image only the text is shown, and a null tag keeps clicks on the item
            // from raising the event.
            return new ToolStripMenuItem(text, image)
            {
                DisplayStyle = (image == null ? ToolStripItemDisplayStyle.Text : ToolStripItemDisplayStyle.ImageAndText),
                Tag = tag
            };
        }

        public ToolStripItem CreateSeparator()
        {
            return new ToolStripSeparator();
        }
    }
}
