/*
 * Hosts a wizard whose pages are added in a fixed order at construction: a placeholder first, then
 * connection and database selection pages, and last the source table selector. A new
 * SchemaSyncSettings object is set as the form's tag before any page is added.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Belverel.DataSync.Run.Models;

namespace Belverel.DataSync.Run
{
	public sealed class HandlerHostForm : WizardForm
	{
		public HandlerHostForm()
		{
			this.InitializeComponent();
			FormHelper.ApplyMenuFontToForm(this);
			this.InitializeSteps();
		}

		private void InitializeSteps()
		{
			// The tag is set before the pages are created, so it already exists when the page list
			// is built.
			this.SetTag(new SchemaSyncSettings());
			base.GetSteps().Add(new PlaceholderControl());
			base.GetSteps().Add(new SqlConnectionPage());
			base.GetSteps().Add(new DatabaseSelectControl());
			base.GetSteps().Add(new ConnectionPage());
			base.GetSteps().Add(new DatabaseSelectionControl());
			base.GetSteps().Add(new SourceTableSelectorControl());
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			base.SuspendLayout();
			this.AutoScaleDimensions = new SizeF(6f, 13f);
			this.AutoScaleMode = AutoScaleMode.Font;
			base.ClientSize = new Size(500, 340);
			this.Name = ResourceStrings.GetString(-1051510306);
			this.Text = ResourceStrings.GetString(-1051510278);
			base.ResumeLayout(false);
		}

		private IContainer components;
	}
}
