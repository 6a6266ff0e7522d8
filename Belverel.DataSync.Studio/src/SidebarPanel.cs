/*
 * User control that, when it loads, docks itself to its parent's left edge, shows the add icon
 * resource as its background, and turns off its Selectable style so it does not take focus.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

public sealed class SidebarPanel : UserControl
{
    private IContainer components;

    public SidebarPanel()
    {
        InitializeComponent();
    }

    protected override void OnLoad(System.EventArgs e)
    {
        base.OnLoad(e);

        // This is set at load, after construction, so it overrides any Dock value the parent
        // assigned earlier.
        Dock = DockStyle.Left;

        Bitmap image = Resources2.AddIcon;
        BackgroundImage = image;

        SetStyle(ControlStyles.Selectable, false);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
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
        this.Name = "SidebarPanel";
        this.Size = new Size(165, 320);
        this.ResumeLayout(false);
    }
}
