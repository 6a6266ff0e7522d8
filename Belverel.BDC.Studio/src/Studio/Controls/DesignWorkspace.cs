/*
 * Hosts a tab strip with two pages: a Design page holding a DesignCanvas and a BDC Xml page
 * holding a SyntaxEditor with a line-number margin. Editor and Canvas expose both controls so
 * callers can work with either view, and SetTab switches the visible page by index.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ActiproSoftware.SyntaxEditor;
using ActiproSoftware.UIStudio.TabStrip;

namespace Belverel.BDC.Studio.Controls
{
	/// <summary>
	/// Summary description for DesignWorkspace.
	/// </summary>
	public class DesignWorkspace : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private ActiproSoftware.UIStudio.TabStrip.TabStrip tabStrip1;
		private ActiproSoftware.UIStudio.TabStrip.TabStripPage tabStripPage1;
		private ActiproSoftware.SyntaxEditor.SyntaxEditor syntaxEditor1;
		private ActiproSoftware.UIStudio.TabStrip.TabStripPage tabStripPage2;
		private Belverel.BDC.Studio.Controls.DesignCanvas designCanvas1;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			ActiproSoftware.SyntaxEditor.Document document11 = new ActiproSoftware.SyntaxEditor.Document();
			this.tabStrip1 = new ActiproSoftware.UIStudio.TabStrip.TabStrip();
			this.tabStripPage2 = new ActiproSoftware.UIStudio.TabStrip.TabStripPage();
			this.designCanvas1 = new Belverel.BDC.Studio.Controls.DesignCanvas();
			this.tabStripPage1 = new ActiproSoftware.UIStudio.TabStrip.TabStripPage();
			this.syntaxEditor1 = new ActiproSoftware.SyntaxEditor.SyntaxEditor();
			((System.ComponentModel.ISupportInitialize)(this.tabStrip1)).BeginInit();
			this.tabStrip1.SuspendLayout();
			this.tabStripPage2.SuspendLayout();
			this.tabStripPage1.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabStrip1
			// 
			this.tabStrip1.AutoSetFocusOnClick = true;
			this.tabStrip1.Controls.Add(this.tabStripPage2);
			this.tabStrip1.Controls.Add(this.tabStripPage1);
			this.tabStrip1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabStrip1.Location = new System.Drawing.Point(0, 0);
			this.tabStrip1.Name = "tabStrip1";
			this.tabStrip1.Size = new System.Drawing.Size(587, 348);
			this.tabStrip1.TabIndex = 0;
			this.tabStrip1.Text = "tabStrip1";
			// 
			// tabStripPage2
			// 
			this.tabStripPage2.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.tabStripPage2.Controls.Add(this.designCanvas1);
			this.tabStripPage2.Key = "TabStripPage";
			this.tabStripPage2.Location = new System.Drawing.Point(0, 21);
			this.tabStripPage2.Name = "tabStripPage2";
			this.tabStripPage2.Size = new System.Drawing.Size(587, 327);
			this.tabStripPage2.TabIndex = 1;
			this.tabStripPage2.Text = "Design";
			// 
			// designCanvas1
			// 
			this.designCanvas1.AllowDrop = true;
			this.designCanvas1.AutoScroll = true;
			this.designCanvas1.BackColor = System.Drawing.SystemColors.Window;
			this.designCanvas1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.designCanvas1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.designCanvas1.Location = new System.Drawing.Point(0, 0);
			this.designCanvas1.Name = "designCanvas1";
			this.designCanvas1.Size = new System.Drawing.Size(587, 327);
			this.designCanvas1.TabIndex = 0;
			// 
			// tabStripPage1
			// 
			this.tabStripPage1.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.tabStripPage1.Controls.Add(this.syntaxEditor1);
			this.tabStripPage1.Key = "TabStripPage";
			this.tabStripPage1.Location = new System.Drawing.Point(0, 21);
			this.tabStripPage1.Name = "tabStripPage1";
			this.tabStripPage1.Size = new System.Drawing.Size(587, 327);
			this.tabStripPage1.TabIndex = 0;
			this.tabStripPage1.Text = "BDC Xml";
			// 
			// syntaxEditor1
			// 
			this.syntaxEditor1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.syntaxEditor1.Document = document11;
			this.syntaxEditor1.LineNumberMarginVisible = true;
			this.syntaxEditor1.Location = new System.Drawing.Point(0, 0);
			this.syntaxEditor1.Name = "syntaxEditor1";
			this.syntaxEditor1.Size = new System.Drawing.Size(587, 327);
			this.syntaxEditor1.TabIndex = 0;
			this.syntaxEditor1.UserMarginWidth = 50;
			// 
			// DesignWorkspace
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.tabStrip1);
			this.Name = "DesignWorkspace";
			this.Size = new System.Drawing.Size(587, 348);
			((System.ComponentModel.ISupportInitialize)(this.tabStrip1)).EndInit();
			this.tabStrip1.ResumeLayout(false);
			this.tabStripPage2.ResumeLayout(false);
			this.tabStripPage1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
		#region Properties
		/// <summary>
		/// Get the Syntax Editor Control
		/// </summary>
		public SyntaxEditor Editor
		{
			get { return syntaxEditor1; }
		}

		/// <summary>
		/// Get the DesignCanvas Control
		/// </summary>
		public DesignCanvas Canvas
		{
			get { return designCanvas1; }
		}
		#endregion

		#region Constructor
		public DesignWorkspace()
		{
			//
			// Required for Windows.Forms Class Composition Designer support
			//
			InitializeComponent();

			// The renderer is assigned after InitializeComponent, once the tab strip exists, to
			// give it the Visual Studio 2005 document-window look.
			this.tabStrip1.Renderer = new VisualStudio2005DocumentWindowTabStripRenderer();
		}
		#endregion

		#region Set Tab
		public void SetTab(int index)
		{
			// The index goes straight to the tab strip, so callers must supply a valid page
			// position.
			this.tabStrip1.SelectedIndex = index;
		}
		#endregion
	}
}
