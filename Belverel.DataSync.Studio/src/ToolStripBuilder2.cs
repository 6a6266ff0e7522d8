/*
 * Styles a WinForms tool strip from DPI-scaled layout values and passes clicks on tagged items to
 * subscribers as ItemClickedArgs, which hold the item and its tag string. Rebuild clears the strip
 * and builds a ToolStripLayout from the scale and the current LayoutSettings. It applies that
 * layout, then calls OnLayoutApplied so a subclass can add items through the layout's Add methods.
 * The last layout built is kept in the public layout field. Subscribers hear about clicks from the
 * strip's ItemClicked event or from RaiseItemClicked, which a subclass calls directly.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

internal class ToolStripBuilder2
{
    /// <summary>
    /// Changing the settings has no visible effect until the next Rebuild.
    /// </summary>
    private LayoutSettings settings;
    /// <summary>
    /// Private event, reachable only through AddItemClickedHandler and RemoveItemClickedHandler.
    /// </summary>
    private event EventHandler<ItemClickedArgs> itemClicked;
    /// <summary>
    /// Null until the first Rebuild.
    /// </summary>
    public ToolStripLayout layout;
    protected readonly ToolStrip toolStrip;

    public ToolStripBuilder2(ToolStrip toolStrip)
    {
        // Both constructors hook ItemClicked at once, so clicks are passed on even before the
        // first Rebuild.
        this.toolStrip = toolStrip ?? throw new ArgumentNullException(StringLookup.Get(-85517306));
        this.toolStrip.ItemClicked += new ToolStripItemClickedEventHandler(OnToolStripItemClicked);
        SetSettings(new LayoutSettings());
    }

    public ToolStripBuilder2(ToolStrip toolStrip, LayoutSettings settings)
    {
        this.toolStrip = toolStrip ?? throw new ArgumentNullException(StringLookup.Get(-85517285));
        this.toolStrip.ItemClicked += new ToolStripItemClickedEventHandler(OnToolStripItemClicked);
        // A null settings argument falls back to defaults.
        SetSettings(settings ?? new LayoutSettings());
    }

    public LayoutSettings GetSettings()
    {
        return settings;
    }

    public void SetSettings(LayoutSettings value)
    {
        settings = value;
    }

    public void AddItemClickedHandler(EventHandler<ItemClickedArgs> handler)
    {
        itemClicked += handler;
    }

    public void RemoveItemClickedHandler(EventHandler<ItemClickedArgs> handler)
    {
        itemClicked -= handler;
    }

    private void OnToolStripItemClicked(object sender, ToolStripItemClickedEventArgs e)
    {
        // Items without a Tag are ignored. A tag that is not a string still raises the event, but
        // with a null tag.
        if (e.ClickedItem?.Tag != null)
        {
            // Copying the delegate to a local means the later call cannot hit a null handler if it
            // is removed between the check and the call.
            EventHandler<ItemClickedArgs> handler = itemClicked;
            if (handler == null)
            {
                return;
            }
            ItemClickedArgs args = new ItemClickedArgs();
            args.SetItem(e.ClickedItem);
            args.SetTag(e.ClickedItem.Tag as string);
            handler(sender, args);
        }
    }

    /// <summary>
    /// Same as a strip click, except that the sender is this builder rather than the tool strip.
    /// </summary>
    protected void RaiseItemClicked(ToolStripItem item)
    {
        if (item?.Tag != null)
        {
            EventHandler<ItemClickedArgs> handler = itemClicked;
            if (handler == null)
            {
                return;
            }
            ItemClickedArgs args = new ItemClickedArgs();
            args.SetItem(item);
            args.SetTag(item.Tag as string);
            handler(this, args);
        }
    }

    public void Rebuild(float scale)
    {
        // OnLayoutApplied runs while layout is suspended, so the items a subclass adds are laid
        // out once on ResumeLayout.
        toolStrip.Items.Clear();
        toolStrip.SuspendLayout();
        layout = new ToolStripLayout(scale, GetSettings());
        layout.ApplyStyle(toolStrip);
        OnLayoutApplied(layout);
        toolStrip.ResumeLayout();
    }

    /// <summary>
    /// The base adds nothing, so a plain builder yields an empty but styled strip.
    /// </summary>
    public virtual void OnLayoutApplied(ToolStripLayout layout)
    {
    }

    protected Stream OpenImageStream(string name)
    {
        return ImageListLoader.OpenImageStream(name, toolStrip.DeviceDpi);
    }

    public sealed class ItemClickedArgs : EventArgs
    {
        private ToolStripItem item;
        private string tag;

        public ToolStripItem GetItem()
        {
            return item;
        }

        public void SetItem(ToolStripItem value)
        {
            item = value;
        }

        public string GetTag()
        {
            return tag;
        }

        public void SetTag(string value)
        {
            tag = value;
        }
    }

    public sealed class ToolStripLayout
    {
        /// <summary>
        /// These start with unscaled defaults, and the constructor overwrites every one of them.
        /// </summary>
        public int buttonPadding;
        private int barLeftPadding = 2;
        public int barVerticalPadding = 2;
        public int itemHeight = 24;
        public int itemMargin = 1;
        public int imageSize = 16;

        public ToolStripLayout(float scale, LayoutSettings settings)
        {
            // Paddings and margin come from the settings, scaled by the factor. Item height and
            // image size are chosen by the scale steps below.
            SetBarLeftPadding(DpiScaler.ScaleInt(settings.GetLeftPadding(), scale));
            barVerticalPadding = DpiScaler.ScaleInt(settings.verticalPadding, scale);
            buttonPadding = DpiScaler.ScaleInt(settings.buttonPadding, scale);
            itemMargin = DpiScaler.ScaleInt(settings.itemMargin, scale);
            imageSize = 16;
            itemHeight = 24;
            // A scale up to 1 gives 24 px items with 16 px images, above 1 gives 28 and 24, and 2
            // or more gives 36 and 32. For example, 1.5 yields 28 and 24.
            if (scale > 1f)
            {
                itemHeight = 28;
                imageSize = 24;
            }
            if (scale >= 2f)
            {
                itemHeight = 36;
                imageSize = 32;
            }
        }

        public int GetBarLeftPadding()
        {
            return barLeftPadding;
        }

        public void SetBarLeftPadding(int value)
        {
            barLeftPadding = value;
        }

        /// <summary>
        /// Half of the amount the image exceeds 16 px, using integer division: 24 gives 4, 32 gives
        /// 8, and 16 or less gives 0.
        /// </summary>
        public int GetImageOffset()
        {
            if (imageSize <= 16)
            {
                return 0;
            }
            return (imageSize - 16) / 2;
        }

        public void ApplyStyle(ToolStrip toolStrip)
        {
            // AutoSize is turned off so the explicit Height set below is kept.
            toolStrip.AutoSize = false;
            toolStrip.Stretch = true;
            toolStrip.Margin = new Padding(0, 0, 0, 0);
            toolStrip.Padding = new Padding(GetBarLeftPadding(), barVerticalPadding, 0, barVerticalPadding);
            toolStrip.GripStyle = ToolStripGripStyle.Hidden;
            toolStrip.ImageScalingSize = new Size(imageSize, imageSize);
            // For example, vertical padding 2, item height 28, offset 4 and button padding 2 give
            // 2*2 + 28 + 4 + 2*2 = 40.
            toolStrip.Height = barVerticalPadding * 2 + itemHeight + GetImageOffset() + buttonPadding * 2;
        }

        /// <summary>
        /// Each Add method applies the same side margin and even padding and stores the tag that
        /// click forwarding later reports.
        /// </summary>
        public ToolStripButton AddImageButton(ToolStrip toolStrip, string text, string tag, Image image)
        {
            ToolStripButton button = new ToolStripButton(text, image)
            {
                DisplayStyle = ToolStripItemDisplayStyle.Image,
                Margin = new Padding(itemMargin, 0, itemMargin, 0),
                Padding = new Padding(buttonPadding, buttonPadding, buttonPadding, buttonPadding),
                Tag = tag
            };
            toolStrip.Items.Add(button);
            return button;
        }

        public ToolStripButton AddImageTextButton(ToolStrip toolStrip, string text, string tag, Image image)
        {
            ToolStripButton button = new ToolStripButton(text, image)
            {
                DisplayStyle = ToolStripItemDisplayStyle.ImageAndText,
                Margin = new Padding(itemMargin, 0, itemMargin, 0),
                Padding = new Padding(buttonPadding, buttonPadding, buttonPadding, buttonPadding),
                Tag = tag
            };
            toolStrip.Items.Add(button);
            return button;
        }

        public ToolStripTextBox AddTextBox(ToolStrip toolStrip, string text, string tag)
        {
            // Here the constructor argument sets the item's Name, not its shown text. The same
            // string serves as the tooltip, and AddComboBox does the same.
            ToolStripTextBox textBox = new ToolStripTextBox(text)
            {
                DisplayStyle = ToolStripItemDisplayStyle.Text,
                Margin = new Padding(itemMargin, 0, itemMargin, 0),
                Padding = new Padding(buttonPadding, buttonPadding, buttonPadding, buttonPadding),
                Tag = tag,
                ToolTipText = text,
                AutoToolTip = true
            };
            toolStrip.Items.Add(textBox);
            return textBox;
        }

        public ToolStripComboBox AddComboBox(ToolStrip toolStrip, string text, string tag)
        {
            ToolStripComboBox comboBox = new ToolStripComboBox(text)
            {
                DisplayStyle = ToolStripItemDisplayStyle.Text,
                Margin = new Padding(itemMargin, 0, itemMargin, 0),
                Padding = new Padding(buttonPadding, buttonPadding, buttonPadding, buttonPadding),
                Tag = tag,
                ToolTipText = text,
                AutoToolTip = true
            };
            toolStrip.Items.Add(comboBox);
            return comboBox;
        }

        public ToolStripSeparator AddSeparator(ToolStrip toolStrip)
        {
            ToolStripSeparator separator = new ToolStripSeparator
            {
                DisplayStyle = ToolStripItemDisplayStyle.Image,
                Margin = new Padding(itemMargin, 0, itemMargin, 0),
                Padding = new Padding(buttonPadding, buttonPadding, buttonPadding, buttonPadding)
            };
            toolStrip.Items.Add(separator);
            return separator;
        }
    }

    public sealed class LayoutSettings
    {
        /// <summary>
        /// Unscaled pixel defaults. ToolStripLayout scales them when Rebuild runs.
        /// </summary>
        private int leftPadding = 2;
        public int verticalPadding = 2;
        public int itemHeight = 24;
        public int buttonPadding = 2;
        public int itemMargin = 1;

        public int GetLeftPadding()
        {
            return leftPadding;
        }

        public void SetLeftPadding(int value)
        {
            leftPadding = value;
        }
    }
}
