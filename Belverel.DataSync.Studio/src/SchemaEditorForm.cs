/*
 * Hosts a wizard for editing a data schema. Both constructors lay out and theme the form. They
 * then store a SchemaSelection holding the given schema (or null) as the wizard data, and add two
 * pages in order.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Belverel.DataSync;

internal sealed class SchemaEditorForm : WizardForm
{
    private IContainer components;

    public SchemaEditorForm()
    {
        InitializeComponent();
        FormStyler.ApplyTheme(this);
        Initialize(null);
    }

    public SchemaEditorForm(DataSchema schema)
    {
        InitializeComponent();
        FormStyler.ApplyTheme(this);
        Initialize(schema);
    }

    private void Initialize(DataSchema schema)
    {
        // The data is set first so that the cast on the next line reads a SchemaSelection.
        base.SetData(new SchemaSelection());
        ((SchemaSelection)GetData()).SetSchema(schema);
        base.GetPages().Add(new StartupForm());
        base.GetPages().Add(new AdvancedPage());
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
        this.ClientSize = new Size(500, 360);
        this.Name = "SchemaEditorForm";
        this.Text = "Schema Editor";
        this.ResumeLayout(false);
    }
}
