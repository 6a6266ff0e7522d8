/*
 * A left-docked panel that paints a bitmap from ImageResources as its background and never takes
 * focus. These settings are applied in OnLoad, after the designer layout set up in the
 * constructor.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
// ReSharper disable once CheckNamespace

public sealed class SidePanel : UserControl
{
    private IContainer components = null;

    public SidePanel()
    {
        InitializeComponent();
    }

    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);
        this.Dock = DockStyle.Left;
        Bitmap image = ImageResources.GetBitmapOne();
        BackgroundImage = image;
        // Not selectable, so keyboard tabbing skips the panel.
        this.SetStyle(ControlStyles.Selectable, false);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        this.SuspendLayout();
        this.AutoScaleDimensions = new SizeF(6F, 13F);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.Name = "SidePanel";
        this.Size = new Size(165, 320);
        this.ResumeLayout(false);
    }
}
