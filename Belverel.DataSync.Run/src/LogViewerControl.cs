using System;
using System.Drawing;
using System.Windows.Forms;
using Belverel.DataSync;
using System.ComponentModel;

/// <summary>
/// Log Viewer Control
/// </summary>
public sealed class LogViewerControl : UserControl
{

    #region Private Fields

    /// <summary>
    /// The image list for the log images.
    /// </summary>
    private ImageList logViewImageList;

    /// <summary>
    /// Panel split container
    /// </summary>
    private SplitContainer SplitContainerEx1;

    /// <summary>
    /// The ListView control.
    /// </summary>
    private ThemedListView listMessages;

    /// <summary>
    /// Message column
    /// </summary>
    private ColumnHeader clmMessage;

    /// <summary>
    /// Time column
    /// </summary>
    private ColumnHeader clmTime;

    /// <summary>
    /// Type column
    /// </summary>
    private ColumnHeader clmType;

    /// <summary>
    /// Source column
    /// </summary>
    private ColumnHeader clmSource;

    /// <summary>
    /// Detail preview editor
    /// </summary>
    private SyntaxEditorControl exceptionprev;

    #endregion

    #region Constructor, Destructor

    /// <summary>
    /// Log Viewer Control
    /// </summary>
    public LogViewerControl()
    {
        InitializeComponent();

        listMessages.ItemSelectionChanged += logMessages_ItemSelectionChanged;

        // Images are scaled by the control's DPI over 96, e.g. 144 DPI gives a factor of 1.5.
        // Their order must follow the LogSeverity values, because AddLogEntry uses (int)severity
        // as the image index.
        logViewImageList = ImageListFactory.CreateImageList(new[]
        {
            LogViewImages.Information,
            LogViewImages.Warning,
            LogViewImages.Error
        }, DeviceDpi / 96f);

        listMessages.SmallImageList = logViewImageList;
    }

    /// <summary>
    /// Returns the underlying List View that stores the log items.
    /// </summary>
    /// <returns>System.Windows.Forms.ListView.</returns>
    public ListView GetListView()
    {
        return listMessages;
    }
    #endregion

    #region Private Subs

    /// <summary>
    /// Handles the ItemSelectionChanged event of the logMessages control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="System.Windows.Forms.ListViewItemSelectionChangedEventArgs" /> instance containing the event data.</param>
    private void logMessages_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
    {
        if (e.Item != null)
        {
            var stackTrace = e.Item.Tag as string;
            // Tag holds details only when AddLogEntry was given non-empty details. Otherwise the
            // preview falls back to subitem 3, which is the source text (0 severity, 1 message, 2
            // time, 3 source).
            if (stackTrace != null)
            {
                exceptionprev.SetEditorText(stackTrace);
                return;
            }

            // Otherwise use the detail subitem
            exceptionprev.SetEditorText(e.Item.SubItems[3].Text);
            return;
        }

        exceptionprev.SetEditorText(string.Empty);
    }

    /// <summary>
    /// Clears the log view.
    /// </summary>
    public void Clear()
    {
        //Clear the log
        listMessages.Items.Clear();
        // Clearing the list also resets the preview so it never shows text for a removed row.
        exceptionprev.SetEditorText(string.Empty);
    }

    /// <summary>
    /// Writes the log item.
    /// </summary>
    /// <param name="severity">The severity.</param>
    /// <param name="message">The message.</param>
    /// <param name="date">The date.</param>
    /// <param name="source">The source.</param>
    /// <param name="eventDetails">Event details</param>
    public void AddLogEntry(LogSeverity severity, string message, DateTime date, string source, string eventDetails)
    {
        // The severity name is the row text and its numeric value picks the image.
        ListViewItem lstBoxItem = new ListViewItem {Text = severity.ToString(), ImageIndex = (int) severity};

        lstBoxItem.SubItems.Add(message);
        // Both parts use the current culture's short date and time patterns, so the display
        // differs by locale.
        lstBoxItem.SubItems.Add(date.ToShortDateString() + @" " + date.ToShortTimeString());
        lstBoxItem.SubItems.Add(source);

        if (!string.IsNullOrEmpty(eventDetails))
            lstBoxItem.Tag = eventDetails;

        // Inserting at index 0 keeps the newest entry at the top.
        listMessages.Items.Insert(0, lstBoxItem);
    }
    #endregion

    #region Overrides

    /// <summary>
    /// Dispose of any existing resources.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if ( disposing && components != null)
            components.Dispose();

        base.Dispose(disposing);
    }
    #endregion

    #region Designer Code

    /// <summary>
    /// InitializeComponent
    /// </summary>
    private void InitializeComponent()
    {
        SplitContainerEx1 = new SplitContainer();
        this.listMessages = new ThemedListView();
        this.clmType = new ColumnHeader();
        this.clmSource = new ColumnHeader();
        this.clmTime = new ColumnHeader();
        this.clmMessage = new ColumnHeader();
        exceptionprev = new SyntaxEditorControl();
        ((ISupportInitialize)SplitContainerEx1).BeginInit();
        SplitContainerEx1.Panel1.SuspendLayout();
        SplitContainerEx1.Panel2.SuspendLayout();
        SplitContainerEx1.SuspendLayout();
        SuspendLayout();
        // 
        // SplitContainerEx1
        // 
        SplitContainerEx1.Dock = DockStyle.Fill;
        SplitContainerEx1.Location = new Point(0, 0);
        SplitContainerEx1.Name = "SplitContainerEx1";
        SplitContainerEx1.Orientation = Orientation.Horizontal;
        // 
        // SplitContainerEx1.Panel1
        // 
        SplitContainerEx1.Panel1.Controls.Add(this.listMessages);
        // 
        // SplitContainerEx1.Panel2
        // 
        SplitContainerEx1.Panel2.Controls.Add(exceptionprev);
        SplitContainerEx1.Size = new Size(707, 444);
        SplitContainerEx1.SplitterDistance = 310;
        SplitContainerEx1.TabIndex = 0;
        // 
        // listMessages
        // 
        this.listMessages.Columns.AddRange(new[] { this.clmType, this.clmMessage, this.clmTime, this.clmSource });
        this.listMessages.Dock = DockStyle.Fill;
        this.listMessages.FullRowSelect = true;
        this.listMessages.HeaderStyle = ColumnHeaderStyle.Nonclickable;
        this.listMessages.HideSelection = false;
        this.listMessages.Location = new Point(0, 0);
        this.listMessages.MultiSelect = false;
        this.listMessages.Name = "listMessages";
        this.listMessages.Size = new Size(707, 310);
        this.listMessages.TabIndex = 0;
        this.listMessages.UseCompatibleStateImageBehavior = false;
        this.listMessages.View = View.Details;
        // 
        // clmType
        // 
        this.clmType.Text = "Type";
        this.clmType.Width = 116;
        // 
        // clmSource
        // 
        this.clmSource.Text = "Source";
        this.clmSource.Width = 124;
        // 
        // clmTime
        // 
        this.clmTime.Text = "Time";
        this.clmTime.Width = 110;
        // 
        // clmMessage
        // 
        this.clmMessage.Text = "Message";
        this.clmMessage.Width = 317;
        // 
        // exceptionprev
        // 
        exceptionprev.Dock = DockStyle.Fill;
        exceptionprev.Location = new Point(0, 0);
        exceptionprev.Name = "exceptionprev";
        exceptionprev.Size = new Size(707, 130);
        exceptionprev.TabIndex = 0;
        // 
        // LogViewerControl
        // 
        AutoScaleDimensions = new SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
        Controls.Add(SplitContainerEx1);
        Name = "LogViewPanel";
        Size = new Size(707, 444);
        SplitContainerEx1.Panel1.ResumeLayout(false);
        SplitContainerEx1.Panel2.ResumeLayout(false);
        ((ISupportInitialize)SplitContainerEx1).EndInit();
        SplitContainerEx1.ResumeLayout(false);
        ResumeLayout(false);

    }
    private IContainer components = null;
    #endregion
}
