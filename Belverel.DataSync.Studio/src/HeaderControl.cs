/*
 * A white banner docked to the top of its parent, showing a bold title over a description, with a
 * sunken 3-pixel line along its bottom edge. Title and Description read and write the label texts
 * directly.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

public sealed class HeaderControl : UserControl {
    private readonly IContainer components;
    private Label descriptionLabel;
    private Label titleLabel;
    private Label separatorLabel;

    public HeaderControl() {
        InitializeComponent();
    }

    protected override void OnLoad(EventArgs e) {
        base.OnLoad(e);
        Dock = DockStyle.Top;
        // Turning off Selectable keeps the banner out of focus handling.
        SetStyle(ControlStyles.Selectable, false);
    }

    [Category("Appearance")]
    public string Title {
        get => titleLabel.Text;
        set => titleLabel.Text = value;
    }


    [Category("Appearance")]
    public string Description {
        get => descriptionLabel.Text;
        set => descriptionLabel.Text = value;
    }

    protected override void Dispose(bool disposing) {
        if (disposing && components != null) components.Dispose();
        base.Dispose(disposing);
    }

    private void InitializeComponent() {
        descriptionLabel = new Label();
        titleLabel = new Label();
        separatorLabel = new Label();
        SuspendLayout();
        descriptionLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        descriptionLabel.Location = new Point(40, 24);
        descriptionLabel.Name = StringLookup.o(-85520143);
        descriptionLabel.Size = new Size(408, 32);
        descriptionLabel.TabIndex = 3;
        descriptionLabel.Text = StringLookup.o(-85520379);
        titleLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        titleLabel.Font = new Font(StringLookup.o(-85481321), 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
        titleLabel.Location = new Point(16, 8);
        titleLabel.Name = StringLookup.o(-85520189);
        titleLabel.Size = new Size(432, 16);
        titleLabel.TabIndex = 2;
        titleLabel.Text = StringLookup.o(-85520358);
        separatorLabel.BorderStyle = BorderStyle.Fixed3D;
        separatorLabel.Dock = DockStyle.Bottom;
        separatorLabel.Location = new Point(0, 61);
        separatorLabel.Name = StringLookup.o(-85520176);
        separatorLabel.Size = new Size(456, 3);
        separatorLabel.TabIndex = 4;
        AutoScaleDimensions = new SizeF(6, 13);
        AutoScaleMode = AutoScaleMode.Font;
        BackColor = SystemColors.Window;
        Controls.Add(separatorLabel);
        Controls.Add(descriptionLabel);
        Controls.Add(titleLabel);
        Name = StringLookup.o(-85520218);
        Size = new Size(456, 64);
        ResumeLayout(false);
    }
}
