/*
 * Builds a navigation toolbar when the base applies a layout: image buttons, separators, a
 * drop-down list with two looked-up entries and a final image-and-text button. Each created item
 * is stored through a private setter and exposed by a public getter, so the getters return null
 * until OnLayoutApplied has run. Selection changes in the drop-down are reported through the base
 * item-clicked notification with the combo box as the item. SetButtonsEnabled switches every
 * stored item at once.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Image = System.Drawing.Image;

sealed class NavigationToolStrip : ToolStripBuilder2
{
    /// <summary>
    /// These fields are written only by OnLayoutApplied, through the private setters below. The
    /// ordinal in each button's name does not match its position on the strip.
    /// </summary>
    private ToolStripComboBox comboBox;
    private ToolStripButton firstButton;
    private ToolStripButton secondButton;
    private ToolStripButton thirdButton;
    private ToolStripButton fourthButton;
    private ToolStripButton fifthButton;
    private ToolStripButton sixthButton;
    private ToolStripButton seventhButton;
    private ToolStripButton eighthButton;
    private ToolStripButton ninthButton;
    private ToolStripButton tenthButton;
    private ToolStripButton eleventhButton;

    /// <summary>
    /// Passes the strip to the base; the other constructor also passes layout settings.
    /// </summary>
    public NavigationToolStrip(ToolStrip strip) : base(strip)
    {
    }

    public NavigationToolStrip(ToolStrip strip, ToolStripBuilder2.LayoutSettings settings) : base(strip, settings)
    {
    }

    /// <summary>
    /// Returns the drop-down list created in OnLayoutApplied, or null before that.
    /// </summary>
    public ToolStripComboBox GetSettings()
    {
        return comboBox;
    }

    private void SetComboBox(ToolStripComboBox value)
    {
        this.comboBox = value;
    }

    public ToolStripButton FirstButton()
    {
        return firstButton;
    }

    private void SetFirstButton(ToolStripButton value)
    {
        this.firstButton = value;
    }

    public ToolStripButton SecondButton()
    {
        return secondButton;
    }

    private void SetSecondButton(ToolStripButton value)
    {
        this.secondButton = value;
    }

    public ToolStripButton ThirdButton()
    {
        return thirdButton;
    }

    private void SetThirdButton(ToolStripButton value)
    {
        this.thirdButton = value;
    }

    public ToolStripButton FourthButton()
    {
        return fourthButton;
    }

    private void SetFourthButton(ToolStripButton value)
    {
        fourthButton = value;
    }

    public ToolStripButton FifthButton()
    {
        return fifthButton;
    }

    private void SetFifthButton(ToolStripButton value)
    {
        this.fifthButton = value;
    }

    public ToolStripButton SixthButton()
    {
        return sixthButton;
    }

    private void SetSixthButton(ToolStripButton value)
    {
        this.sixthButton = value;
    }

    public ToolStripButton SeventhButton()
    {
        return seventhButton;
    }

    private void SetSeventhButton(ToolStripButton value)
    {
        this.seventhButton = value;
    }

    public ToolStripButton EighthButton()
    {
        return eighthButton;
    }

    private void SetEighthButton(ToolStripButton value)
    {
        this.eighthButton = value;
    }

    public ToolStripButton NinthButton()
    {
        return ninthButton;
    }

    private void SetNinthButton(ToolStripButton value)
    {
        this.ninthButton = value;
    }

    public ToolStripButton TenthButton()
    {
        return tenthButton;
    }

    private void SetTenthButton(ToolStripButton value)
    {
        this.tenthButton = value;
    }

    public ToolStripButton EleventhButton()
    {
        return this.eleventhButton;
    }

    private void SetEleventhButton(ToolStripButton value)
    {
        this.eleventhButton = value;
    }

    public override void OnLayoutApplied(ToolStripBuilder2.ToolStripLayout layout)
    {
        // Items are added in call order, with separators between groups. Each button gets two
        // looked-up strings and an image read from a looked-up resource stream.
        this.SetFirstButton(layout.AddImageButton(toolStrip, StringLookup.Get(-85492948), StringLookup.Get(-85464200), Image.FromStream(this.OpenImageStream(StringLookup.Get(-85492954)))));
        layout.AddSeparator(toolStrip);
        this.SetSecondButton(layout.AddImageButton(toolStrip, StringLookup.Get(-85492962), StringLookup.Get(-85464247), Image.FromStream(this.OpenImageStream(StringLookup.Get(-85492973)))));
        this.SetThirdButton(layout.AddImageButton(toolStrip, StringLookup.Get(-85515468), StringLookup.Get(-85464263), Image.FromStream(this.OpenImageStream(StringLookup.Get(-85494084)))));
        layout.AddSeparator(toolStrip);
        this.SetFourthButton(layout.AddImageButton(toolStrip, StringLookup.Get(-85492790), StringLookup.Get(-85464231), Image.FromStream(this.OpenImageStream(StringLookup.Get(-85492769)))));
        layout.AddSeparator(toolStrip);
        this.SetFifthButton(layout.AddImageButton(toolStrip, StringLookup.Get(-85515361), StringLookup.Get(-85464902), Image.FromStream(this.OpenImageStream(StringLookup.Get(-85491840)))));
        this.SetSixthButton(layout.AddImageButton(toolStrip, StringLookup.Get(-85516190), StringLookup.Get(-85465018), Image.FromStream(this.OpenImageStream(StringLookup.Get(-85516222)))));
        layout.AddSeparator(toolStrip);
        // The eleventh button is placed here, between the sixth and seventh, so field order
        // differs from strip order.
        this.SetEleventhButton(layout.AddImageButton(toolStrip, StringLookup.Get(-85516440), StringLookup.Get(-85465999), Image.FromStream(this.OpenImageStream(StringLookup.Get(-85474340)))));
        layout.AddSeparator(toolStrip);
        this.SetSeventhButton(layout.AddImageButton(toolStrip, StringLookup.Get(-85515874), StringLookup.Get(-85464103), Image.FromStream(this.OpenImageStream(StringLookup.Get(-85516695)))));
        this.SetEighthButton(layout.AddImageButton(toolStrip, StringLookup.Get(-85516258), StringLookup.Get(-85465509), Image.FromStream(this.OpenImageStream(StringLookup.Get(-85516063)))));
        this.SetNinthButton(layout.AddImageButton(toolStrip, StringLookup.Get(-85516377), StringLookup.Get(-85465896), Image.FromStream(this.OpenImageStream(StringLookup.Get(-85516390)))));
        layout.AddSeparator(toolStrip);
        SetComboBox(layout.AddComboBox(toolStrip, StringLookup.Get(-85517229), StringLookup.Get(-85464179)));
        // DropDownList limits the user to picking one of the two added entries instead of typing
        // text.
        GetSettings().DropDownStyle = ComboBoxStyle.DropDownList;
        GetSettings().Items.AddRange(new object[] { StringLookup.Get(-85488991), StringLookup.Get(-85468385) });
        // The width is multiplied by the factor DeviceDpi / 96, which is 1.25 at 120 DPI.
        GetSettings().ComboBox.Width = DpiScaler.ScaleInt(GetSettings().ComboBox.Width, toolStrip.DeviceDpi / 96f);
        GetSettings().SelectedIndexChanged += OnComboBoxSelectedIndexChanged;
        layout.AddSeparator(toolStrip);
        // The tenth button is added last, after the drop-down, and it is the only one created as
        // an image-and-text button.
        SetTenthButton(layout.AddImageTextButton(toolStrip, StringLookup.Get(-85517277), StringLookup.Get(-85466079), Image.FromStream(this.OpenImageStream(StringLookup.Get(-85493685)))));
    }

    private void OnComboBoxSelectedIndexChanged(Object sender, EventArgs e)
    {
        // Uses the base item-clicked notification for selection changes, passing the combo box as
        // the item.
        base.RaiseItemClicked(GetSettings());
    }

    /// <summary>
    /// OnLayoutApplied must have run first. Before that every getter returns null and the first
    /// assignment throws NullReferenceException. All eleven buttons and the drop-down are switched
    /// together.
    /// </summary>
    public void SetButtonsEnabled(bool enabled)
    {
        FirstButton().Enabled = enabled;
        SecondButton().Enabled = enabled;
        ThirdButton().Enabled = enabled;
        FourthButton().Enabled = enabled;
        FifthButton().Enabled = enabled;
        SixthButton().Enabled = enabled;
        SeventhButton().Enabled = enabled;
        EighthButton().Enabled = enabled;
        NinthButton().Enabled = enabled;
        GetSettings().Enabled = enabled;
        TenthButton().Enabled = enabled;
        EleventhButton().Enabled = enabled;
    }
}
