/*
 * Builds a toolbar of eleven buttons and four separators on a supplied ToolStrip, and turns clicks
 * on tagged items into a ToolbarClickEventArgs event. Rebuild clears the strip and creates a
 * ToolbarBuilder from the zoom and the current ToolbarMetrics. The builder scales the paddings,
 * picks button and image sizes, and sets strip-level layout. PopulateButtons then adds the items
 * in order and stores each button in its field. ItemClicked is hooked once in the constructor and
 * forwards to subscribers added through AddButtonClicked, passing the clicked item and its string
 * tag.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

internal sealed class ToolbarPresenter
{
    /// <summary>
    /// The unscaled layout values that Rebuild hands to each new ToolbarBuilder; both constructors
    /// set it before any build.
    /// </summary>
    private ToolbarMetrics _metrics;
    /// <summary>
    /// The subscriber list for click notifications, changed only through AddButtonClicked and
    /// RemoveButtonClicked and read once per click.
    /// </summary>
    private EventHandler<ToolbarClickEventArgs> _buttonClicked;

    /// <summary>
    /// The toolstrip on which the buttons are created.
    /// </summary>
    private readonly ToolStrip _toolStrip;

    /// <summary>
    /// Each field holds the button from the most recent PopulateButtons call, in toolbar order;
    /// they stay null until the first build.
    /// </summary>
    private ToolStripButton _buttonOne;
    private ToolStripButton _buttonTwo;
    private ToolStripButton _buttonThree;
    private ToolStripButton _buttonFour;
    private ToolStripButton _buttonFive;
    private ToolStripButton _buttonSix;
    private ToolStripButton _buttonSeven;
    private ToolStripButton _buttonEight;
    private ToolStripButton _buttonNine;
    private ToolStripButton _buttonTen;
    private ToolStripButton _buttonEleven;

    /// <summary>
    /// Constructs the ToolbarPresenter.
    /// </summary>
    /// <param name="toolStrip">The toolstrip.</param>
    public ToolbarPresenter(ToolStrip toolStrip)
    {
        // Hooking ItemClicked here rather than in Rebuild means clearing and refilling the items
        // never adds a second handler.
        _toolStrip = toolStrip ?? throw new ArgumentNullException("toolStrip");
        _toolStrip.ItemClicked += ToolbarItemClickedHandler;
        SetMetrics(new ToolbarMetrics());
    }

    /// <summary>
    /// Constructs the ToolbarPresenter.
    /// </summary>
    /// <param name="toolStrip">The toolstrip.</param>
    /// <param name="settings">The toolbar metrics.</param>
    public ToolbarPresenter(ToolStrip toolStrip, ToolbarMetrics settings)
    {
        _toolStrip = toolStrip ?? throw new ArgumentNullException("toolStrip");
        _toolStrip.ItemClicked += ToolbarItemClickedHandler;
        // A null metrics argument falls back to the defaults, the same as the one-argument
        // constructor.
        SetMetrics(settings ?? new ToolbarMetrics());
    }

    /// <summary>
    /// Returns the Toolbar Metrics.
    /// </summary>
    public ToolbarMetrics GetMetrics()
    {
        return _metrics;
    }

    /// <summary>
    /// Sets the Toolbar Metrics.
    /// </summary>
    public void SetMetrics(ToolbarMetrics settings)
    {
        _metrics = settings;
    }

    /// <summary>
    /// Add Handler.
    /// </summary>
    /// <param name="h"></param>
    public void AddButtonClicked(EventHandler<ToolbarClickEventArgs> h)
    {
        EventHandler<ToolbarClickEventArgs> handler2;
        EventHandler<ToolbarClickEventArgs> handler = _buttonClicked;
        do
        {
            handler2 = handler;
            // Delegate.Combine returns a new delegate rather than changing the old one, so a list
            // already copied by ToolbarItemClickedHandler stays intact; combining with a null list
            // gives h alone.
            EventHandler<ToolbarClickEventArgs> value = (EventHandler<ToolbarClickEventArgs>)Delegate.Combine(handler2, (h));
            // CompareExchange publishes the new list only if the field still holds handler2 and
            // returns what it found; if another thread changed the field meanwhile, the loop
            // retries from that newer list.
            handler = System.Threading.Interlocked.CompareExchange(ref _buttonClicked, value, handler2);
        } while (handler != handler2);
    }

    /// <summary>
    /// Remove Handler.
    /// </summary>
    /// <param name="h"></param>
    public void RemoveButtonClicked(EventHandler<ToolbarClickEventArgs> h)
    {
        EventHandler<ToolbarClickEventArgs> handler2;
        EventHandler<ToolbarClickEventArgs> handler = _buttonClicked;
        do
        {
            handler2 = handler;
            // Delegate.Remove drops the last matching occurrence of h; if h is absent the list
            // comes back unchanged and the exchange succeeds without effect.
            EventHandler<ToolbarClickEventArgs> value = (EventHandler<ToolbarClickEventArgs>)Delegate.Remove(handler2, (h));
            // The same compare-and-retry loop as AddButtonClicked, so concurrent adds and removes
            // are not lost.
            handler = System.Threading.Interlocked.CompareExchange(ref _buttonClicked, value, handler2);
        } while (handler != handler2);
    }

    public ToolStripButton GetButtonOne()
    {
        return _buttonOne;
    }

    private void SetButtonOne(ToolStripButton value)
    {
        _buttonOne = value;
    }

    public ToolStripButton GetButtonTwo()
    {
        return _buttonTwo;
    }

    private void SetButtonTwo(ToolStripButton value)
    {
        _buttonTwo = value;
    }

    public ToolStripButton GetButtonThree()
    {
        return _buttonThree;
    }

    private void SetButtonThree(ToolStripButton value)
    {
        _buttonThree = value;
    }

    public ToolStripButton GetButtonFour()
    {
        return _buttonFour;
    }

    private void SetButtonFour(ToolStripButton value)
    {
        _buttonFour = value;
    }

    public ToolStripButton GetButtonFive()
    {
        return _buttonFive;
    }

    private void SetButtonFive(ToolStripButton value)
    {
        _buttonFive = value;
    }

    public ToolStripButton GetButtonSix()
    {
        return _buttonSix;
    }

    private void SetButtonSix(ToolStripButton value)
    {
        _buttonSix = value;
    }

    public ToolStripButton GetButtonSeven()
    {
        return _buttonSeven;
    }

    private void SetButtonSeven(ToolStripButton value)
    {
        _buttonSeven = value;
    }

    public ToolStripButton GetButtonEight()
    {
        return _buttonEight;
    }

    private void SetButtonEight(ToolStripButton value)
    {
        _buttonEight = value;
    }

    public ToolStripButton GetButtonNine()
    {
        return _buttonNine;
    }

    private void SetButtonNine(ToolStripButton value)
    {
        _buttonNine = value;
    }

    public ToolStripButton GetButtonTen()
    {
        return _buttonTen;
    }

    private void SetButtonTen(ToolStripButton value)
    {
        _buttonTen = value;
    }

    public ToolStripButton GetButtonEleven()
    {
        return _buttonEleven;
    }

    private void SetButtonEleven(ToolStripButton value)
    {
        _buttonEleven = value;
    }

    /// <summary>
    /// Toolbar Item Clicked Event Handler.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ToolbarItemClickedHandler(object sender, ToolStripItemClickedEventArgs e)
    {
        // Items without a Tag, such as the separators, raise nothing.
        if (e.ClickedItem?.Tag == null) return;

        // Copying the field to a local means a concurrent RemoveButtonClicked cannot null it
        // between the check and the Invoke.
        EventHandler<ToolbarClickEventArgs> handler = _buttonClicked;
        if (handler == null) return;

        //Raise the Event
        ToolbarClickEventArgs args = new ToolbarClickEventArgs();
        args.SetClickedItem(e.ClickedItem);
        // A non-string Tag would reach subscribers as null through the as cast; every button
        // created here gets a string tag.
        args.SetTag(e.ClickedItem.Tag as string);
        // The strip, not the presenter, is passed on as the sender.
        handler.Invoke(sender, args);
    }

    public void Rebuild(float zoom)
    {
        // Clearing first makes each Rebuild replace the whole toolbar instead of appending another
        // set of buttons.
        _toolStrip.Items.Clear();
        _toolStrip.SuspendLayout();
        // The builder captures the zoom and the current metrics once; for zoom 1.5 it chooses
        // 28-pixel buttons with 24-pixel images.
        ToolbarBuilder b = new ToolbarBuilder(zoom, GetMetrics());
        b.ApplyTo(_toolStrip);
        // Buttons are added after ApplyTo, so the strip already has its image scaling size when
        // they arrive.
        PopulateButtons(b);
        _toolStrip.ResumeLayout();
    }

    /// <summary>
    /// Called on its own without clearing the strip, this appends another eleven buttons and
    /// repoints the stored fields at the new ones. The order of calls sets the left-to-right order
    /// and the group breaks.
    /// </summary>
    public void PopulateButtons(ToolbarBuilder b)
    {
        //Create the Buttons
        SetButtonOne(b.AddImageButton(_toolStrip, "New Project", ResourceStrings.GetString(-1051494675), Image.FromStream(GetImageStream("/Images/new_project.png"))));
        SetButtonTwo(b.AddImageButton(_toolStrip, "Open Project", ResourceStrings.GetString(-1051494630), Image.FromStream(GetImageStream("/Images/open_project.png"))));
        SetButtonThree(b.AddImageButton(_toolStrip, "Save Project", ResourceStrings.GetString(-1051494646), Image.FromStream(GetImageStream("/Images/save_project.png"))));

        //Separator
        b.AddSeparator(_toolStrip);

        //Create the Buttons
        SetButtonFour(b.AddImageButton(_toolStrip, "Edit Last Step", ResourceStrings.GetString(-1051494777), Image.FromStream(GetImageStream("/Images/edit_last_step.png"))));
        SetButtonFive(b.AddImageButton(_toolStrip, "Add New Step", ResourceStrings.GetString(-1051494703), Image.FromStream(GetImageStream("/Images/add_step.png"))));

        //Separator
        b.AddSeparator(_toolStrip);

        //Create the Buttons
        SetButtonSix(b.AddImageTextButton(_toolStrip, "Run", ResourceStrings.GetString(-1051497081), Image.FromStream(GetImageStream("/Images/run.png"))));
        SetButtonSeven(b.AddImageTextButton(_toolStrip, "Expand All", ResourceStrings.GetString(-1051497058), Image.FromStream(GetImageStream("/Images/expand_all.png"))));
        SetButtonEight(b.AddImageTextButton(_toolStrip, "Collapse All", ResourceStrings.GetString(-1051494742), Image.FromStream(GetImageStream("/Images/collapse_all.png"))));

        //Separator
        b.AddSeparator(_toolStrip);

        // From here on, the button text and the image name also come from ResourceStrings rather
        // than literals.
        SetButtonNine(b.AddImageTextButton(_toolStrip, ResourceStrings.GetString(-1051509594), ResourceStrings.GetString(-1051494470), Image.FromStream(GetImageStream(ResourceStrings.GetString(-1051509552)))));
        SetButtonTen(b.AddImageTextButton(_toolStrip, ResourceStrings.GetString(-1051509523), ResourceStrings.GetString(-1051497107), Image.FromStream(GetImageStream(ResourceStrings.GetString(-1051509530)))));

        //Separator
        b.AddSeparator(_toolStrip);

        SetButtonEleven(b.AddImageTextButton(_toolStrip, ResourceStrings.GetString(-1051509454), ResourceStrings.GetString(-1051494766), Image.FromStream(GetImageStream(ResourceStrings.GetString(-1051509470)))));
    }

    protected System.IO.Stream GetImageStream(string imageName)
    {
        // The strip's DeviceDpi is read on every call, so a rebuild after a DPI change passes the
        // new value with the image name.
        return ImageListFactory.GetImageStream(imageName, _toolStrip.DeviceDpi);
    }

    #region Types

    /// <summary>
    /// Filled by ToolbarItemClickedHandler with the clicked item and its Tag before subscribers
    /// run.
    /// </summary>
    public sealed class ToolbarClickEventArgs : EventArgs
    {
        #region Fields

        private ToolStripItem _item;
        private string _tag;

        #endregion Fields

        public ToolbarClickEventArgs()
        {
        }

        #region Other Methods

        public ToolStripItem GetClickedItem()
        {
            return _item;
        }

        public void SetClickedItem(ToolStripItem value)
        {
            _item = value;
        }

        public string GetTag()
        {
            return _tag;
        }

        public void SetTag(string value)
        {
            _tag = value;
        }

        #endregion Other Methods
    }

    /// <summary>
    /// Holds the zoom-adjusted layout values for one build. The field defaults are overwritten by
    /// the constructor, and the Add methods and ApplyTo read them.
    /// </summary>
    public sealed class ToolbarBuilder
    {
        #region Fields

        /// <summary>
        /// Starts at 0, but the constructor always replaces it with the scaled metric.
        /// </summary>
        public int InnerPadding;
        private int _leftPadding = 2;
        public int VerticalPadding = 2;
        public int ButtonSize = 24;
        public int ButtonMargin = 1;
        public int ImageSize = 16;

        #endregion Fields

        #region Constructors

        public ToolbarBuilder(float zoom, ToolbarMetrics settings)
        {
            // Paddings and margin go through DpiScaler with the zoom, while button and image sizes
            // change in fixed steps below.
            SetLeftPadding(DpiScaler.ScaleValue(settings.GetLeftPadding(), zoom));
            VerticalPadding = DpiScaler.ScaleValue(settings.VerticalPadding, zoom);
            InnerPadding = DpiScaler.ScaleValue(settings.InnerPadding, zoom);
            ButtonMargin = DpiScaler.ScaleValue(settings.ButtonMargin, zoom);
            ImageSize = 16;
            ButtonSize = 24;

            // The later test overrides the earlier one. Zoom up to 1 keeps 24 and 16, zoom above 1
            // and below 2 gives 28 and 24, and zoom 2 or more gives 36 and 32. For zoom 1.25,
            // ButtonSize is 28 and ImageSize 24.
            if (zoom > 1){
                ButtonSize = 28;
                ImageSize = 24;
            }

            if (zoom >= 2){
                ButtonSize = 36;
                ImageSize = 32;
            }
        }

        #endregion Constructors

        #region Other Methods

        /// <summary>
        /// Returns the Toolbars left Padding.
        /// </summary>
        public int GetLeftPadding()
        {
            return _leftPadding;
        }

        /// <summary>
        /// Sets the Toolbars left Padding.
        /// </summary>
        /// <param name="value"></param>
        public void SetLeftPadding(int value)
        {
            _leftPadding = value;
        }

        public int GetImageInset()
        {
            // The inset is half of the image size above 16, using integer division: ImageSize 24
            // gives 4, and 32 gives 8.
            if (ImageSize <= 16) return 0; //Normal icon size.
            return (ImageSize - 16) / 2;
        }

        public void ApplyTo(ToolStrip toolStrip)
        {
            // AutoSize is turned off so that the Height computed below is kept.
            toolStrip.AutoSize = false;
            toolStrip.Stretch = true;
            toolStrip.Margin = new Padding(0, 0, 0, 0);
            toolStrip.Padding = new Padding(GetLeftPadding(), VerticalPadding, 0, VerticalPadding);
            toolStrip.GripStyle = ToolStripGripStyle.Hidden;
            toolStrip.ImageScalingSize = new Size(ImageSize, ImageSize);
            // Height adds both vertical paddings, the button size, the image inset and both inner
            // paddings. If the scaled paddings come out as 2 and 2 with ImageSize 16, that is 4 +
            // 24 + 0 + 4 = 32.
            toolStrip.Height = VerticalPadding * 2 + ButtonSize + GetImageInset() + InnerPadding * 2;
        }

        public ToolStripButton AddImageButton(ToolStrip toolStrip, string tooltip, string tag, Image image)
        {
            // The tooltip argument is passed as the button's Text. Tag carries the string that
            // ToolbarItemClickedHandler forwards to subscribers.
            var button = new ToolStripButton(tooltip, image) {
                DisplayStyle = ToolStripItemDisplayStyle.Image,
                Margin = new Padding(ButtonMargin, 0, ButtonMargin, 0),
                Padding = new Padding(InnerPadding, InnerPadding, InnerPadding, InnerPadding),
                Tag = tag
            };

            toolStrip.Items.Add(button);

            return button;
        }

        public ToolStripButton AddImageTextButton(ToolStrip toolStrip, string tooltip, string tag, Image image)
        {
            // Identical to AddImageButton except that ImageAndText also draws the Text beside the
            // image.
            var button = new ToolStripButton(tooltip, image) {
                DisplayStyle = ToolStripItemDisplayStyle.ImageAndText,
                Margin = new Padding(ButtonMargin, 0, ButtonMargin, 0),
                Padding = new Padding(InnerPadding, InnerPadding, InnerPadding, InnerPadding),
                Tag = tag
            };

            toolStrip.Items.Add(button);

            return button;
        }

        public ToolStripTextBox AddTextBox(ToolStrip toolStrip, string tooltip, string tag)
        {
            // The tooltip string is passed to the ToolStripTextBox constructor and is also set as
            // ToolTipText.
            var button = new ToolStripTextBox(tooltip) {
                DisplayStyle = ToolStripItemDisplayStyle.Text,
                Margin = new Padding(ButtonMargin, 0, ButtonMargin, 0),
                Padding = new Padding(InnerPadding, InnerPadding, InnerPadding, InnerPadding),
                Tag = tag,
                ToolTipText = tooltip,
                AutoToolTip = true
            };

            toolStrip.Items.Add(button);

            return button;
        }

        public ToolStripSeparator AddSeparator(ToolStrip toolStrip)
        {
            // Takes the same margin and padding as the buttons, so group spacing also follows the
            // zoom.
            var separator = new ToolStripSeparator {
                DisplayStyle = ToolStripItemDisplayStyle.Image,
                Margin = new Padding(ButtonMargin, 0, ButtonMargin, 0),
                Padding = new Padding(InnerPadding, InnerPadding, InnerPadding, InnerPadding),
            };
            toolStrip.Items.Add(separator);
            return separator;
        }

        #endregion Other Methods
    }

    /// <summary>
    /// Unscaled layout inputs. ToolbarBuilder passes the paddings and margin through DpiScaler with
    /// the zoom, and ButtonSize here is never read by it.
    /// </summary>
    public sealed class ToolbarMetrics
    {
        #region Fields

        private int _leftPadding = 2;
        public int VerticalPadding = 2;
        public int ButtonSize = 24;
        public int InnerPadding = 2;
        public int ButtonMargin = 1;

        #endregion Fields

        public ToolbarMetrics()
        {
        }

        #region Other Methods

        /// <summary>
        /// Returns the Toolbars left Padding.
        /// </summary>
        public int GetLeftPadding()
        {
            return _leftPadding;
        }

        /// <summary>
        /// Sets the Toolbars left Padding.
        /// </summary>
        /// <param name="value"></param>
        public void SetLeftPadding(int value)
        {
            _leftPadding = value;
        }

        #endregion Other Methods
    }

    #endregion Types
}
