using System.ComponentModel;
using System.Windows.Forms;
using DatabaseSchema.SqlSchemaNavigator;
using Belverel.DataSync.Run.Handlers;
using Belverel.DataSync.Run.Interfaces;

public sealed partial class DatabaseSelectionControl : BaseUserControl
{
	/// <summary>
	/// Rebuilt on every activation of the page, so the list always reflects the server at that
	/// time.
	/// </summary>
	private SqlSchema schema;
	public DatabaseSelectionControl()
	{
	    InitializeComponent();
	}

	/// <summary>
	/// Lists the databases available on the server before the page is shown.
	/// </summary>
	/// <param name="e">A <see cref="CancelEventArgs"/> that contains the event data.</param>
	public override void OnBeforeNext(CancelEventArgs e)
	{
	    // The base handler runs first so its state is in place before the list is rebuilt.
	    base.OnBeforeNext(e);

	    if (!DesignMode)
	    {
		// Buttons are set before the server is queried, so Back stays usable if listing throws.
		UpdateButtons();

		// Provider that will access SQL Server databases.
		schema = new SqlSchema(new SqlSchemaSqlClientProvider(this.GetWizardForm().c(), null));

		// Clear the previously listed databases
		comboBox1.Items.Clear();

		// Add the databases from the server
		foreach (SqlDatabase db in schema.Databases)
		    comboBox1.Items.Add(db.Name);

		// Try to select the first one for the user
		if (comboBox1.Items.Count > 0)
		    comboBox1.SelectedIndex = 0;
	    }
	}

	/// <summary>
	/// Every selection change re-applies the same Back and Next state; it does not depend on the
	/// chosen item.
	/// </summary>
	private void OnDatabaseSelectionChanged(object sender, System.EventArgs e)
	{
	    UpdateButtons();
	}

	/// <summary>
	/// Next is enabled even when no database is listed, so an empty selection can be passed on.
	/// </summary>
	private void UpdateButtons()
	{
	    ShowPage(PageNavigation.Previous | PageNavigation.Next);
	}

	/// <summary>
	/// Passes the selected database on to the wizard.
	/// </summary>
	/// <param name="context">An <see cref="ApplyContext"/> that contains the event data.</param>
	public override void OnSetActive(ApplyContext context)
	{
	    // Add the database selected by the user to the parameter
	    this.GetWizardForm().T(comboBox1.Text);

	    // Continue
	    base.OnSetActive(context);
	}

	/// <summary>
	/// Releases all resources used by the <see cref="DatabaseSelectionControl"/>.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
	    if (disposing && components != null)
	    {
		components.Dispose();
	    }
	    base.Dispose(disposing);
	}
}
