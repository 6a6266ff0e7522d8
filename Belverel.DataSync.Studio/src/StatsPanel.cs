/*
 * Paints a fixed report of timing and count settings for an ExecutionOptions value. SetStats
 * stores the options and invalidates, and OnPaint then draws an icon, a title, an optional banner
 * and four rows at 96-DPI base positions passed through DpiScaler. The fonts and icon are created
 * once in the constructor and released in Dispose.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

internal sealed class StatsPanel : UserControl
{
    /// <summary>
    /// Icon loaded in the constructor and disposed with the control.
    /// </summary>
    private System.Drawing.Image loaded = null;
    private Font bold;
    private Font header;
    private Font normal;
    private Font small_bold;
    private ExecutionOptions stats;

    public StatsPanel()
    {
       InitializeComponent();

        // The scale argument is not used by ResourceStream, so the same resource is loaded at any
        // DPI.
        loaded = System.Drawing.Image.FromStream(ResourceStream(StringLookup.o(-85474128), this.DeviceDpi / 96f));
        
        // All four fonts share the system menu font family and differ only in size and weight.
        bold = new Font(SystemInformation.MenuFont.FontFamily, 16, FontStyle.Bold);
        header = new Font(SystemInformation.MenuFont.FontFamily, 12, FontStyle.Bold);
        normal = new Font(SystemInformation.MenuFont.FontFamily, 12, FontStyle.Regular);
        small_bold = new Font(SystemInformation.MenuFont.FontFamily, 8, FontStyle.Bold);
        // The separator line and banner span the client width, so a resize must repaint them.
        this.Resize += Report_Resize;
    }

    public ExecutionOptions GetStats()
    {
        return stats;
    }

    /// <summary>
    /// Invalidate schedules a repaint so that the new values are drawn.
    /// </summary>
    public void SetStats(ExecutionOptions options)
    {
        stats = options;
        Invalidate();
    }

    /// <summary>
    /// GetStats is called without a null check, so SetStats must run before the first paint.
    /// </summary>
    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);

        // Ratio of the monitor's DPI to 96; at 144 DPI it is 1.5.
        var dpiScale = this.DeviceDpi / 96f;

        int y = DpiScaler.ScaleInt(60, dpiScale);
        int x_indent = DpiScaler.ScaleInt(20, dpiScale);
        int x = DpiScaler.ScaleInt(20, dpiScale);
        int x_values_1 = DpiScaler.ScaleInt(200, dpiScale);
        int x_cols = DpiScaler.ScaleInt(350, dpiScale);
        int x_values_2 = DpiScaler.ScaleInt(500, dpiScale);

        Pen penBlack = new Pen(Color.FromArgb(207, 211, 215));
        SolidBrush brushLightBlue = new SolidBrush(SystemColors.Info);

        e.Graphics.DrawImage(loaded, x, DpiScaler.ScaleInt(10, dpiScale), DpiScaler.ScaleInt(32, dpiScale), DpiScaler.ScaleInt(32, dpiScale));
        e.Graphics.DrawString(StringLookup.o(-85473924), bold, Brushes.Black, DpiScaler.ScaleInt(60, dpiScale), DpiScaler.ScaleInt(12, dpiScale));
        e.Graphics.DrawLine(penBlack, x, y, this.ClientSize.Width - x, y);

        // Move down
        y = y + DpiScaler.ScaleInt(30, dpiScale);

        // The banner appears when either the thread count or the queue limit is positive, and it
        // pushes the rows down by an extra 60 base units.
        if (this.GetStats().GetThreadCount() > 0 || this.GetStats().GetQueueLimit() > 0)
        {
            var h = DpiScaler.ScaleInt(30, dpiScale);

            e.Graphics.FillRectangle(brushLightBlue, x, y, this.ClientSize.Width - (x * 2), h);
            e.Graphics.DrawRectangle(Pens.Black, x, y, this.ClientSize.Width - (x * 2), h);
            e.Graphics.DrawString(StringLookup.o(-85473969), small_bold, Brushes.Black, x + DpiScaler.ScaleInt(8, dpiScale), y + DpiScaler.ScaleInt(8, dpiScale));

            // Move down
            y = y + DpiScaler.ScaleInt(60, dpiScale);
        }

        e.Graphics.DrawString(StringLookup.o(-85474046), header, Brushes.Black, x_indent, y);
        // Adding the TimeSpan to DateTime.MinValue yields a DateTime, so the format string can use
        // date and time specifiers; 90 seconds becomes 00:01:30 on the first day of year 1.
        e.Graphics.DrawString(string.Format(StringLookup.o(-85473819), DateTime.MinValue.Add(this.GetStats().GetStartDelay())), normal, Brushes.Black, x_values_1, y);

        e.Graphics.DrawString(StringLookup.o(-85473806), header, Brushes.Black, x_cols, y);

        if (this.GetStats().GetThreadCount() > 0)
        {
            // Shows max retries minus thread count, then max retries; with 5 and 2 it shows 3 and
            // 5.
            e.Graphics.DrawString(string.Format(StringLookup.o(-85473839), this.GetStats().GetMaxRetries() - this.GetStats().GetThreadCount(), this.GetStats().GetMaxRetries()), normal, Brushes.Black, x_values_2, y);
        }
        else
        {
            e.Graphics.DrawString(string.Format(StringLookup.o(-85473825), this.GetStats().GetMaxRetries()), normal, Brushes.Black, x_values_2, y);
        }

        // Move down
        y = y + DpiScaler.ScaleInt(40, dpiScale);

        e.Graphics.DrawString(StringLookup.o(-85473858), header, Brushes.Black, x_indent, y);
        e.Graphics.DrawString(string.Format(StringLookup.o(-85473819), DateTime.MinValue.Add(this.GetStats().GetRetryDelay())), normal, Brushes.Black, x_values_1, y);

        e.Graphics.DrawString(StringLookup.o(-85473806), header, Brushes.Black, x_cols, y);

        if (this.GetStats().GetQueueLimit() > 0)
        {
            // Follows the retry row's pattern with batch size and queue limit; with 100 and 30 it
            // shows 70 and 100.
            e.Graphics.DrawString(string.Format(StringLookup.o(-85473839), this.GetStats().GetBatchSize() - this.GetStats().GetQueueLimit(), this.GetStats().GetBatchSize()), normal, Brushes.Black, x_values_2, y);
        }
        else
        {
            e.Graphics.DrawString(string.Format(StringLookup.o(-85473825), this.GetStats().GetBatchSize()), normal, Brushes.Black, x_values_2, y);
        }

        // Move down
        y = y + DpiScaler.ScaleInt(40, dpiScale);

        e.Graphics.DrawString(StringLookup.o(-85473919), header, Brushes.Black, x_indent, y);
        e.Graphics.DrawString(string.Format(StringLookup.o(-85473819), DateTime.MinValue.Add(this.GetStats().GetMaxDelay())), normal, Brushes.Black, x_values_1, y);

        // Move down
        y = y + DpiScaler.ScaleInt(80, dpiScale);

        e.Graphics.DrawString(StringLookup.o(-85473902), header, Brushes.Black, x_indent, y);
        e.Graphics.DrawString(string.Format(StringLookup.o(-85473819), DateTime.MinValue.Add(this.GetStats().GetResetInterval())), normal, Brushes.Black, x_values_1, y);

        // -------------------------------------------------
        // Cleanup
        // -------------------------------------------------
        penBlack.Dispose();
        // Pen and brush are created on each paint and released here once drawing ends.
        brushLightBlue.Dispose();
    }

    /// <summary>
    /// Turns an integer DPI into a scale ratio; 120 DPI gives 1.25.
    /// </summary>
    public static System.IO.Stream ScaledResourceStream(string name, int dpi)
    {
        return StatsPanel.ResourceStream(name, (float)dpi / 96f);
    }

    public static System.IO.Stream ResourceStream(string name, float scale)
    {
        // Resource names are a fixed looked-up prefix plus name, taken from the assembly that
        // holds ImageListLoader; a missing name yields null from GetManifestResourceStream.
        return typeof(ImageListLoader).Assembly.GetManifestResourceStream(StringLookup.o(-85474699) + name);
    }

    /// <summary>
    /// Fonts and the icon belong to this control, so they are disposed here with the designer
    /// components.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            if (components != null)
            {
                components.Dispose();
            }
            normal?.Dispose();
            header?.Dispose();
            small_bold?.Dispose();
            bold?.Dispose();
            loaded?.Dispose();
        }
        base.Dispose(disposing);
    }

    #region Designer
    private System.ComponentModel.IContainer components = null;

    private void InitializeComponent()
    {
        SuspendLayout();
        // 
        // StatsPanel
        // 
        AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        AutoScroll = true;
        BackColor = System.Drawing.SystemColors.Window;
        BackgroundImageLayout = ImageLayout.None;
        Name = StringLookup.o(-85474736);
        Size = new System.Drawing.Size(693, 383);
        ResumeLayout(false);
    }

    /// <summary>
    /// Wired to Resize in the constructor.
    /// </summary>
    private void Report_Resize(object sender, System.EventArgs e)
    {
        this.Invalidate();
    }
    #endregion
}
