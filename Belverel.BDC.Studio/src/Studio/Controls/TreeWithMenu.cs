/*
 * Defines two controls. TreeWithMenu is a user control with a toolbar docked at the top and a tree
 * view filling the rest, exposed through read-only properties and styled in its constructor.
 * MenuList is an owner-drawn list box with an item height of 72 that paints each item's text bold
 * and centred, showing the selected item in white on a navy fill.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using ActiproSoftware.UIStudio.Bar;
using ActiproSoftware.Drawing;

namespace Belverel.BDC.Studio.Controls {
    public class TreeWithMenu : System.Windows.Forms.UserControl
    {
            private IContainer components;
            private ActiproSoftware.UIStudio.Bar.ToolBar toolBar1;
            private System.Windows.Forms.TreeView treeView1;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null) components.Dispose(); 
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.toolBar1 = new ActiproSoftware.UIStudio.Bar.ToolBar();
            this.treeView1 = new System.Windows.Forms.TreeView();
            this.SuspendLayout();
            //
            // toolBar1
            //
            this.toolBar1.Dock = System.Windows.Forms.DockStyle.Top;
            this.toolBar1.Location = new System.Drawing.Point(0, 0);
            this.toolBar1.Name = "toolBar1";
            this.toolBar1.Size = new System.Drawing.Size(150, 23);
            this.toolBar1.TabIndex = 0;
            this.toolBar1.Text = "toolBar1";
            //
            // treeView1
            //
            this.treeView1.AllowDrop = true;
            this.treeView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeView1.Location = new System.Drawing.Point(0, 23);
            this.treeView1.Name = "treeView1";
            this.treeView1.Size = new System.Drawing.Size(150, 127);
            this.treeView1.TabIndex = 1;
            //
            // TreeWithMenu
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.treeView1);
            this.Controls.Add(this.toolBar1);
            this.Name = "TreeWithMenu";
            this.ResumeLayout(false);

        }

        public TreeView TreeView
        {
            get { return treeView1; }
        }

        public ActiproSoftware.UIStudio.Bar.ToolBar ToolBar
        {
            get { return toolBar1; }
        }

        public TreeWithMenu() {
            InitializeComponent();

            // The tree uses the system small-caption font instead of the control's designer font.
            TreeView.Font = SystemFonts.SmallCaptionFont;

            // Gives the toolbar Office 2003-style rendering.
            ToolBar.Renderer = new Office2003BarRenderer(WindowsColorSchemeType.Color4);
        }

        }

        internal class MenuList : ListBox {

        public MenuList() {
            DrawMode=DrawMode.OwnerDrawVariable;
            ItemHeight=72;
            this.DrawItem+=new DrawItemEventHandler(MenuList_DrawItem);
            this.SelectedIndexChanged+=new EventHandler(MenuList_SelectedIndexChanged);
        }

        private void MenuList_SelectedIndexChanged(object sender, EventArgs e) {
            // Repaints the whole list, so the previously selected item loses its highlight as the
            // new one gains it.
            this.Invalidate();
        }

        private void MenuList_DrawItem(object sender, DrawItemEventArgs e) {
            if (Items.Count>0) {
                Brush B=Brushes.Black;
                // A bold variant of the list's current font is created on every draw call.
                Font F=new Font(Font,FontStyle.Bold);
                StringFormat SF=new StringFormat();
                SF.Alignment=StringAlignment.Center;
                SF.LineAlignment=StringAlignment.Center;
                SF.Trimming=StringTrimming.Word;
                // DrawItem can be raised with Index -1, which has no item to draw.
                if (e.Index > -1) {
                    if (e.Index==this.SelectedIndex) {
                        B=Brushes.White;
                        e.Graphics.FillRectangle(Brushes.Navy,e.Bounds);
                    }
                    e.Graphics.DrawString(Items[e.Index].ToString(),F,B,e.Bounds,SF);
                }
            }
        }
    }


}
