using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

// ReSharper disable ArrangeThisQualifier
// ReSharper disable VirtualMemberCallInConstructor
public class WizardForm : Form
{
    // Wizard pages, as a list to programmatically iterate over
    private List<WizardPage> steps;

    // The current wizard page
    private WizardPage currentStep;

    // A user-defined data object
    private object userData;

    /// <summary>
    /// <see cref="Container" />
    /// </summary>
    private IContainer components;

    // Hosts the wizard pages, one of them is visible at a time.
    private Panel controlHost;

    /// <summary>
    /// Holds the navigation buttons at the bottom of the form.
    /// </summary>
    private Panel buttonsPanel;

    /// <summary>
    /// The Cancel button, which closes the form.
    /// </summary>
    private Button cancelButton;
    
    /// <summary>
    /// The Finish button, which applies the current page and closes the form.
    /// </summary>
    private Button finishButton;

    /// <summary>
    /// The Next button, which displays the next page of the wizard.
    /// </summary>
    private Button nextButton;

    /// <summary>
    /// The Back button, which displays the previous page of the wizard.
    /// </summary>
    private Button backButton;
    private Label separatorLabel;

    /// <summary>
    /// Initializes a new instance of the <see cref="WizardForm"/> class.
    /// </summary>
    public WizardForm() { InitializeComponent(); }

    /// <summary>
    /// Raises the <see cref="Form.Load"/> event.
    /// </summary>
    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);

        // Pages are only shown at run time; in the designer the form stays empty so page hooks
        // that reach outside the form are never run.
        if (!DesignMode)
        {
            // If we have any pages...
            if (this.GetSteps().Count != 0)
            {
                // ...try to intialize the form by displaying the first page...
                NavigateToIndex(0);
                // Navigating to the first page sets the button states through that page, so the
                // fallback below is skipped.
                return;
            }
            // ...if the form has no pages, the only thing that can be done
            // is to disable the buttons, effectively making this wizard form
            // a "read-only" form.
            SetButtonStates(0);
        }
    }

    /// <summary>
    /// Lets the current page cancel the closing of the wizard.
    /// </summary>
    /// <param name="e">A <see cref="CancelEventArgs"/> that contains the event data.</param>
    protected virtual void CheckStepClosing(CancelEventArgs e)
    {
        // Before any page has been shown there is nothing to consult, and closing goes ahead.
        if (currentStep != null)
        {
            currentStep.OnCancelling(e);
        }
    }

    /// <summary>
    /// Gets the wizard's pages list.
    /// </summary>
    public List<WizardPage> GetSteps() => steps ?? (steps = new List<WizardPage>());

    /// <summary>
    /// Gets or sets a user-defined data object.
    /// </summary>
    public object GetTag() => userData;

    public void SetTag(object value) { userData = value; }

    /// <summary>
    /// Displays the page indicated by the <paramref name="index"/> parameter.
    /// </summary>
    /// <param name="index">The index of the page to display.</param>
    public void NavigateToIndex(int index)
    {
        // Out-of-range indexes are rejected here, so an empty page list always throws rather than
        // showing nothing.
        if (index < 0 || index >= GetSteps().Count)
            throw new ArgumentOutOfRangeException("o");

        // Find the page by index
        var step = this.GetSteps()[index];
        // The page is added to the host on first display, not when it is put in the list.
        ShowStep(step);
    }

    /// <summary>
    /// Gets the currently displayed page.
    /// </summary>
    private WizardPage GetCurrentStep() => currentStep;

    private void SetCurrentStep(WizardPage step) { currentStep = step; }

    /// <summary>
    /// Displays the page indicated by the <paramref name="name"/> parameter.
    /// </summary>
    /// <param name="name">The name of the page to display.</param>
    private void NavigateToName(string name)
    {
        // Find the page by name
        var step = FindStep(name);
        if (step == null)
            throw new Exception(string.Format("The control '{0}' was not found in this wizard form.", name));
        ShowStep(step);
    }
    /// <summary>
    /// Returns the first page with a matching name, so pages with duplicate names can never be
    /// reached by name after the first one.
    /// </summary>
    private WizardPage FindStep(string name)
    {
        foreach (var step in this.GetSteps())
            if (step.Name == name)
                return step;
        return null;
    }

    /// <summary>
    /// Actually displays the page indicated by the <paramref name="step"/> parameter.
    /// </summary>
    /// <param name="step">The <see cref="WizardPage"/> to display.</param>
    private void ShowStep(WizardPage step)
    {
        var previous = GetCurrentStep();
        // Adding only when absent keeps a page from being parented twice when it is revisited.
        if (!this.controlHost.Controls.Contains(step))
            this.controlHost.Controls.Add(step);
        // The page becomes current before its hook runs, so the hook sees itself as the current
        // page; on cancel the previous page is restored, which may be null on the first display.
        SetCurrentStep(step);

        // Notify that we are changing pages
        var args = new CancelEventArgs();
        // The page stays in the host even when it refuses activation; only its visibility decides
        // what is shown.
        step.OnBeforeNext(args);
        if (args.Cancel)
            SetCurrentStep(previous);
        // With no page shown, the navigation buttons have nothing to act on.
        if (GetCurrentStep() == null)
            SetButtonStates(0);

        // Display the page
        // ReSharper disable once PossibleUnintendedReferenceComparison
        foreach (var page in this.GetSteps())
            page.Visible = page == GetCurrentStep();
    }

    /// <summary>
    /// Gets the information about changing the currently displayed page.
    /// </summary>
    private ApplyContext GetNavigationContext(int offset)
    {
        // With no current page this is -1, so an offset of +1 resolves to the first page.
        var current = GetCurrentIndex();
        var target = current + offset;
        // A target past either end falls back to the current index, so Back on the first page and
        // Next on the last page stay where they are; with no current page and a negative target
        // the first page is used.
        if (target < 0 || target >= steps.Count)
            target = current < 0 ? 0 : current;

        var step = this.GetSteps()[target];
        var context = new ApplyContext();
        context.o(step.Name);
        context.Cancel = false;
        return context;
    }
    /// <summary>
    /// Yields -1 when the current page is null or not in the list.
    /// </summary>
    private int GetCurrentIndex() => !this.GetSteps().Contains(GetCurrentStep()) ? -1 : this.GetSteps().IndexOf(GetCurrentStep());

    private void ApplyNavigation(ApplyContext context)
    {
        // A page can veto navigation by setting Cancel in its handler.
        if (context.Cancel)
            return;
        this.NavigateToName(context.o());
    }

    /// <summary>
    /// Allows the programmer to define which buttons should be visible and enabled.
    /// </summary>
    /// <param name="buttons">A <see cref="PageNavigation"/> enumeration value.</param>
    internal void SetButtonStates(PageNavigation buttons)
    {
        backButton.Enabled = (buttons & PageNavigation.Previous) != 0;
        nextButton.Enabled = (buttons & PageNavigation.Next) != 0;
        finishButton.Enabled = (buttons & PageNavigation.Finish) != 0;

        // Finish and Cancel flags both swap Next for Finish in the same slot, and make it the
        // Enter key target.
        if ((buttons & PageNavigation.Finish) == PageNavigation.Finish || (buttons & PageNavigation.Cancel) == PageNavigation.Cancel)
        {
            finishButton.Visible = true;
            nextButton.Visible = false;
            AcceptButton = finishButton;
        }
        else
        {
            finishButton.Visible = false;
            nextButton.Visible = true;
            AcceptButton = nextButton;
        }
    }

    /// <summary>
    /// Programmatically clicks the buttons in the wizard form, using the sepcified <paramref name="buttons"/> parameter.
    /// </summary>
    /// <param name="buttons">A <see cref="PageNavigation"/> enumeration value.</param>
    internal void ClickButton(PageNavigation buttons)
    {
        // Only one button is clicked per call, checked in the order Back, Next, Finish, so a
        // combined value acts as its first set flag.
        if ((buttons & PageNavigation.Previous) == PageNavigation.Previous)
        {
            backButton.PerformClick();
            return;
        }

        if ((buttons & PageNavigation.Next) == PageNavigation.Next)
        {
            nextButton.PerformClick();
            return;
        }

        if ((buttons & PageNavigation.Finish) == PageNavigation.Finish)
        {
            finishButton.PerformClick();
        }
    }

    /// <summary>
    /// Enables or disables the Cancel button.
    /// </summary>
    internal void SetCancelEnabled(bool enabled)
    {
        cancelButton.Enabled = enabled;
    }

    /// <summary>
    /// Displays only the Finish button and hides the Cancel button.
    /// </summary>
    internal void ShowFinishState()
    {
        // The Cancel button is enabled before hiding it because a disabled Cancel makes the
        // closing handler refuse every close, including Finish.
        SetCancelEnabled(true);
        SetButtonStates(PageNavigation.Finish);
        cancelButton.Visible = false;
    }

    /// <summary>
    /// Handles the Click event of the Back button.
    /// </summary>
    private void OnBackClick(object sender, EventArgs e)
    {
        // The cursor is restored in finally so a throwing page handler does not leave the wait
        // cursor showing.
        try
        {
            Cursor = Cursors.WaitCursor;
            var context = GetNavigationContext(-1);
            // The page sees the context before navigation and may cancel it or change its target.
            currentStep?.OnAfterNext(context);
            this.ApplyNavigation(context);
        }
        finally
        {
            Cursor = Cursors.Default;
        }
    }

    /// <summary>
    /// Handles the Click event of the Next button.
    /// </summary>
    private void OnNextClick(object sender, EventArgs e)
    {
        try
        {
            Cursor = Cursors.WaitCursor;
            var context = GetNavigationContext(1);
            currentStep.OnSetActive(context);
            this.ApplyNavigation(context);
        }
        finally
        {
            Cursor = Cursors.Default;
        }
    }

    /// <summary>
    /// Handles the Click event of the Finish button.
    /// </summary>
    private void OnFinishClick(object sender, EventArgs e)
    {
        try
        {
            Cursor = Cursors.WaitCursor;
            var args = new CancelEventArgs();
            // The current page can veto finishing; on veto the form stays open with no result set.
            currentStep.OnBeforeBack(args);
            if (!args.Cancel)
            {
                DialogResult = DialogResult.OK;
                Close();
            }
        }
        finally
        {
            Cursor = Cursors.Default;
        }
    }

    /// <summary>
    /// Handles the Click event of the Cancel button.
    /// </summary>
    private void OnCancelClick(object sender, EventArgs e)
    {
        Close();
    }

    /// <summary>
    /// Handles the <see cref="Form.FormClosing"/> event of the <see cref="WizardForm"/> form.
    /// </summary>
    private void OnWizardFormClosing(object sender, FormClosingEventArgs e)
    {
        // A disabled Cancel button locks the form open against every close, including the
        // title-bar close and Escape.
        if (!cancelButton.Enabled)
        {
            e.Cancel = true;
            return;
        }
        // The page is asked about closing only while Finish is disabled, so a closing wizard at
        // its final state is never vetoed by the page.
        if (!finishButton.Enabled)
            CheckStepClosing(e);
    }

    /// <summary>
    /// Releases all resources used by the <see cref="Control"/>.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            if (components != null)
                components.Dispose();
            // Only the page being shown is disposed here; other pages are released with the host's
            // control collection only if they were added to it.
            if (currentStep != null)
            {
                currentStep.Dispose();
                currentStep = null;
            }
        }
        base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        controlHost = new Panel();
        buttonsPanel = new Panel();
        separatorLabel = new Label();
        cancelButton = new Button();
        finishButton = new Button();
        nextButton = new Button();
        backButton = new Button();
        buttonsPanel.SuspendLayout();
        SuspendLayout();
        // 
        // controlHost
        // 
        controlHost.BackColor = SystemColors.Window;
        controlHost.Dock = DockStyle.Fill;
        controlHost.Location = new Point(0, 0);
        controlHost.Name = "ControlHost";
        controlHost.Size = new Size(500, 315);
        controlHost.TabIndex = 0;
        // 
        // buttonsPanel
        // 
        buttonsPanel.Controls.Add(separatorLabel);
        buttonsPanel.Controls.Add(cancelButton);
        buttonsPanel.Controls.Add(finishButton);
        buttonsPanel.Controls.Add(nextButton);
        buttonsPanel.Controls.Add(backButton);
        buttonsPanel.Dock = DockStyle.Bottom;
        buttonsPanel.Location = new Point(0, 315);
        buttonsPanel.Name = "ButtonsPanel";
        buttonsPanel.Size = new Size(500, 45);
        buttonsPanel.TabIndex = 1;
        // 
        // separatorLabel
        // 
        separatorLabel.BorderStyle = BorderStyle.Fixed3D;
        separatorLabel.Dock = DockStyle.Top;
        separatorLabel.Location = new Point(0, 0);
        separatorLabel.Name = "panel2";
        separatorLabel.Size = new Size(500, 3);
        separatorLabel.TabIndex = 4;
        // 
        // cancelButton
        // 
        cancelButton.DialogResult = DialogResult.Cancel;
        cancelButton.Location = new Point(409, 10);
        cancelButton.Name = "_cancelButton";
        cancelButton.Size = new Size(75, 23);
        cancelButton.TabIndex = 3;
        cancelButton.Text = "Cancel";
        cancelButton.UseVisualStyleBackColor = true;
        cancelButton.Click += OnCancelClick;
        // 
        // finishButton
        // 
        finishButton.Location = new Point(318, 10);
        finishButton.Name = "_finishButton";
        finishButton.Size = new Size(75, 23);
        finishButton.TabIndex = 2;
        finishButton.Text = "Apply";
        finishButton.UseVisualStyleBackColor = true;
        finishButton.Click += OnFinishClick;
        // 
        // nextButton
        // 
        nextButton.Location = new Point(318, 10);
        nextButton.Name = "_nextButton";
        nextButton.Size = new Size(75, 23);
        nextButton.TabIndex = 1;
        nextButton.Text = "Next >";
        nextButton.UseVisualStyleBackColor = true;
        nextButton.Click += OnNextClick;
        // 
        // backButton
        // 
        backButton.Location = new Point(237, 10);
        backButton.Name = "_backButton";
        backButton.Size = new Size(75, 23);
        backButton.TabIndex = 0;
        backButton.Text = "< Back";
        backButton.UseVisualStyleBackColor = true;
        backButton.Click += OnBackClick;
        // 
        // WizardForm
        // 
        AcceptButton = finishButton;
        AutoScaleDimensions = new SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = cancelButton;
        ClientSize = new Size(500, 360);
        Controls.Add(controlHost);
        Controls.Add(buttonsPanel);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "WizardForm";
        ShowIcon = false;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "WizardForm";
        FormClosing += OnWizardFormClosing;
        buttonsPanel.ResumeLayout(false);
        ResumeLayout(false);
    }


    #endregion
}
