/*
 * Dialog for adding or editing an entity Action: its name, URL, default and new-window flags, an
 * image, and an ordered list of parameters drawn from the entity's columns. Column names sit in
 * two list boxes, available columns and chosen parameters, and AddColumn and AddParameter move a
 * name from one to the other. SetUp(Entity) must fill the lists before SetUp(Action) rearranges
 * them to match an existing action, which is the order the edit constructor uses. OK only closes
 * the dialog after checking name and URL; the caller copies the result into an Action with
 * GetAction.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Belverel.BDC.Common;

namespace Belverel.BDC.Studio
{
    public class FEditAction : Form
    {
        #region Private Properties

        /// <summary>
        /// Entity whose columns fill the two lists; when it is null the lists stay as the designer
        /// created them.
        /// </summary>
        private Entity TheEntity;

        #endregion

        #region Designer Fields

        private IContainer components = null;
        private Button buttonCancel;
        private Button buttonOK;
        private TextBox textName;
        private Label label1;
        private CheckBox checkNewWindow;
        private ComboBox listImages;
        private Label label2;
        private ListBox listParameters;
        private ListBox listColumns;
        private Button buttonMoveUp;
        private Button buttonMoveDown;
        private Button buttonAdd;
        private Button buttonRemove;
        private Label label3;
        private TextBox textUrl;
        private Label label4;
        private CheckBox checkDefault;

        #endregion

        #region Methods

        #region Constructors

        /// <summary>
        /// Without an entity only the image list is filled, and both column lists stay empty.
        /// </summary>
        public FEditAction()
        {
            InitializeComponent();
            UIHelper.SetDialogDefaults(this);

            SetUp((Entity)null);
        }

        public FEditAction(Entity e)
        {
            InitializeComponent();
            UIHelper.SetDialogDefaults(this);

            SetUp(e);
        }

        /// <summary>
        /// Edit mode: the entity comes first, because SetUp(Action) reorders the lists that
        /// SetUp(Entity) fills.
        /// </summary>
        public FEditAction(Entity e, Common.Action a)
        {
            InitializeComponent();

            SetUp(e);
            SetUp(a);
        }

        #endregion

        #region UI

        /// <summary>
        /// Overlays an existing action on the state left by SetUp(Entity); a null action keeps the
        /// dialog in Add mode.
        /// </summary>
        private void SetUp(Common.Action a)
        {
            if (a == null) 
                return;

            Text = "Edit Action";
            
            textName.Text = a.Name;
            textUrl.Text = a.Url;
            checkNewWindow.Checked = a.IsOpenedInNewWindow;
            checkDefault.Checked = a.IsDefault;
            
            // Clearing the selection before setting Text makes the combo box show the action's own
            // image URL. GetAction then reads it back as free text, since SelectedIndex stays -1.
            listImages.SelectedIndex = -1;
            listImages.Text = a.ImageUrl;
                        
            // Empties the parameter list by moving each entry back to the columns, so the key
            // columns picked by SetUp(Entity) do not remain. The loop ends because AddColumn
            // removes item 0 each time.
            while (listParameters.Items.Count > 0)
            {
                AddColumn(listParameters.Items[0].ToString());
            }

            // Re-adds parameters in the action's order; a name that is not an entity column is
            // still added as a parameter.
            foreach (ActionParameter p in a.Parameters)
            {
                AddParameter(p.Name);
            }
            
        }

        /// <summary>
        /// Resets the dialog for a new action. The combo box gets &lt;NONE&gt; at index 0 and then
        /// one entry per default image key, so entry k maps to default image k-1 in GetAction.
        /// </summary>
        private void SetUp(Entity e)
        {
            Text = "Add Action";
            TheEntity = e;

            listImages.Items.Clear();

            listImages.Items.Add("<NONE>");
            
            foreach (string actionName in Common.Action.GetDefaultImages().AllKeys)
            {
                listImages.Items.Add(string.Format("Default [{0}] Image", actionName));
            }

            listImages.SelectedIndex = 0;

            
            if (TheEntity == null) { return; }

            listColumns.Items.Clear();
            listParameters.Items.Clear();

            foreach (EntityColumn column in e.Columns)
            {
                AddColumn(column.OriginalName);

                // Key columns start out as parameters, in column order.
                if (column.IsKey)
                {
                    AddParameter(column.OriginalName);
                }
            }
        }

        #endregion

        #region Helper Functions

        /// <summary>
        /// Moves name from the parameter list to the end of the column list. After removing item i,
        /// it selects whatever slid into position i so the user can keep removing; if i was the
        /// last item, the selection is left alone. The name is appended to the columns even when it
        /// was not a parameter.
        /// </summary>
        private void AddColumn(string name)
        {
            for (int i = 0; i < listParameters.Items.Count; i++)
            {
                if (listParameters.Items[i].ToString() == name)
                {
                    listParameters.Items.RemoveAt(i);

                    if (listParameters.Items.Count <= i) 
                        break; 

                    listParameters.SelectedIndex = i;
                    break;
                }
            }
            
            listColumns.Items.Add(name);
            UpdateListView();
        }

        /// <summary>
        /// Mirror of AddColumn in the other direction. For example, with columns A, B, C and B
        /// added, C becomes the selected column and B becomes the last parameter.
        /// </summary>
        private void AddParameter(string name)
        {
            for (int i = 0; i < listColumns.Items.Count; i++)
            {
                if (listColumns.Items[i].ToString() == name)
                {
                    listColumns.Items.RemoveAt(i);

                    if (listColumns.Items.Count <= i) 
                        break;

                    listColumns.SelectedIndex = i;
                    break;
                }
            }
            
            listParameters.Items.Add(name);
            UpdateListView();
        }

        #endregion

        #region Buttons

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            // The dialog stays open until both name and URL are non-empty.
            if (string.IsNullOrEmpty(textName.Text))
            {
                MessageBox.Show(this, "Name cannot be Empty", Global.Instance.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }

            if (string.IsNullOrEmpty(textUrl.Text))
            {
                MessageBox.Show(this, "Url cannot be Empty", Global.Instance.ApplicationName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                return;
            }
            
            DialogResult = DialogResult.OK;
            Close();
        }

        private void buttonAdd_Click(object sender, EventArgs e)
        {
            // Relies on UpdateListView enabling Add only while a column is selected; Remove below
            // relies on the same for parameters.
            AddParameter(listColumns.SelectedItem.ToString());
        }

        private void buttonRemove_Click(object sender, EventArgs e)
        {
            AddColumn(listParameters.SelectedItem.ToString());
        }

        private void listParameters_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateListView();
        }

        private void listColumns_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateListView();
        }

        /// <summary>
        /// Recomputes the buttons after any selection or list change. Add and Remove need a
        /// selected item in their own list, Move Up needs a selected parameter below the top, and
        /// Move Down one above the bottom.
        /// </summary>
        private void UpdateListView()
        {
            buttonAdd.Enabled = listColumns.SelectedIndex != -1 && listColumns.Items.Count > 0;
            buttonRemove.Enabled = listParameters.SelectedIndex != -1 && listParameters.Items.Count > 0;

            buttonMoveUp.Enabled = listParameters.Items.Count > 1 && listParameters.SelectedIndex > 0;
            // A -1 selection satisfies the upper bound, so it is excluded explicitly.
            buttonMoveDown.Enabled = listParameters.Items.Count > 1 && listParameters.SelectedIndex != -1 && listParameters.SelectedIndex < (listParameters.Items.Count-1);

        }

        /// <summary>
        /// Moves the selected parameter up one place, for example from index 2 to 1; the button is
        /// enabled only when the index is above 0. Setting SelectedIndex raises
        /// SelectedIndexChanged, which refreshes the buttons.
        /// </summary>
        private void buttonMoveUp_Click(object sender, EventArgs e)
        {
            int index = listParameters.SelectedIndex;
            string move = listParameters.Items[index].ToString();
            
            listParameters.Items.RemoveAt(index);
            listParameters.Items.Insert(index-1, move);
            listParameters.SelectedIndex = index - 1;
        }


        /// <summary>
        /// Same as Move Up but downward; the button is enabled only when the selection is not the
        /// last item.
        /// </summary>
        private void buttonMoveDown_Click(object sender, EventArgs e)
        {
            int index = listParameters.SelectedIndex;
            string move = listParameters.Items[index].ToString();

            listParameters.Items.RemoveAt(index);
            listParameters.Items.Insert(index + 1, move);
            listParameters.SelectedIndex = index + 1;
        }

        #endregion

        #endregion

        #region Public Methods

        /// <summary>
        /// Copies the dialog's values into theAction and replaces its whole parameter list.
        /// </summary>
        public void GetAction(Common.Action theAction)
        {
            theAction.Name = textName.Text;
            theAction.Url = textUrl.Text;
            theAction.IsDefault = checkDefault.Checked;
            theAction.IsOpenedInNewWindow = checkNewWindow.Checked;
            
            // Entries after <NONE> map one-to-one onto the default images, which relies on AllKeys
            // and Get(int) using the same order. For example, entry 3 gives default image 2.
            if (listImages.SelectedIndex > 0)
            {
                theAction.ImageUrl = Common.Action.GetDefaultImages().Get(listImages.SelectedIndex-1);
            }
            else if (listImages.SelectedIndex == 0)
            {
                // Choosing <NONE> clears the image and also marks the action as not displayed.
                theAction.ImageUrl = string.Empty;
                theAction.IsDisplayed = false;
            }
            else if (!string.IsNullOrEmpty(listImages.Text))
            {
                // Nothing was chosen from the list, so a typed or preloaded URL is kept as
                // entered; empty text leaves ImageUrl unchanged.
                theAction.ImageUrl = listImages.Text;
            }

            theAction.Parameters.Clear();

            for (int i = 0; i < listParameters.Items.Count; i++)
            {
                ActionParameter p = new ActionParameter();
                // Index records the list position, so the order set with Move Up and Move Down
                // becomes the parameter order.
                p.Index = i;
                p.Name = listParameters.Items[i].ToString();
                theAction.Parameters.Add(p);
            }
        }

        #endregion

        #region Designer

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Both check boxes start checked, so a new action is by default the default action and
        /// opens in a new window.
        /// </summary>
        private void InitializeComponent()
        {
            this.buttonCancel = new Button();
            this.buttonOK = new Button();
            this.textName = new TextBox();
            this.label1 = new Label();
            this.checkNewWindow = new CheckBox();
            this.listImages = new ComboBox();
            this.label2 = new Label();
            this.listParameters = new ListBox();
            this.listColumns = new ListBox();
            this.buttonMoveUp = new Button();
            this.buttonMoveDown = new Button();
            this.buttonAdd = new Button();
            this.buttonRemove = new Button();
            this.label3 = new Label();
            this.textUrl = new TextBox();
            this.label4 = new Label();
            this.checkDefault = new CheckBox();
            this.SuspendLayout();
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonCancel.Location = new Point(394, 313);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.TabIndex = 12;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new EventHandler(this.buttonCancel_Click);
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonOK.Location = new Point(313, 313);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new Size(75, 23);
            this.buttonOK.TabIndex = 11;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
            // 
            // textName
            // 
            this.textName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.textName.Location = new Point(86, 12);
            this.textName.Name = "textName";
            this.textName.Size = new Size(383, 20);
            this.textName.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(12, 15);
            this.label1.Name = "label1";
            this.label1.Size = new Size(38, 13);
            this.label1.TabIndex = 8;
            this.label1.Text = "Name:";
            // 
            // checkNewWindow
            // 
            this.checkNewWindow.AutoSize = true;
            this.checkNewWindow.Checked = true;
            this.checkNewWindow.CheckState = CheckState.Checked;
            this.checkNewWindow.Location = new Point(86, 104);
            this.checkNewWindow.Name = "checkNewWindow";
            this.checkNewWindow.Size = new Size(142, 17);
            this.checkNewWindow.TabIndex = 3;
            this.checkNewWindow.Text = "Opened in New Window";
            this.checkNewWindow.UseVisualStyleBackColor = true;
            // 
            // listImages
            // 
            this.listImages.FormattingEnabled = true;
            this.listImages.Location = new Point(86, 141);
            this.listImages.Name = "listImages";
            this.listImages.Size = new Size(383, 21);
            this.listImages.TabIndex = 4;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(12, 144);
            this.label2.Name = "label2";
            this.label2.Size = new Size(55, 13);
            this.label2.TabIndex = 11;
            this.label2.Text = "Image Url:";
            // 
            // listParameters
            // 
            this.listParameters.FormattingEnabled = true;
            this.listParameters.Location = new Point(86, 180);
            this.listParameters.Name = "listParameters";
            this.listParameters.Size = new Size(129, 121);
            this.listParameters.TabIndex = 5;
            this.listParameters.SelectedIndexChanged += new EventHandler(this.listParameters_SelectedIndexChanged);
            // 
            // listColumns
            // 
            this.listColumns.FormattingEnabled = true;
            this.listColumns.Location = new Point(325, 180);
            this.listColumns.Name = "listColumns";
            this.listColumns.Size = new Size(144, 121);
            this.listColumns.TabIndex = 10;
            this.listColumns.SelectedIndexChanged += new EventHandler(this.listColumns_SelectedIndexChanged);
            // 
            // buttonMoveUp
            // 
            this.buttonMoveUp.Location = new Point(234, 180);
            this.buttonMoveUp.Name = "buttonMoveUp";
            this.buttonMoveUp.Size = new Size(75, 23);
            this.buttonMoveUp.TabIndex = 6;
            this.buttonMoveUp.Text = "Move Up";
            this.buttonMoveUp.UseVisualStyleBackColor = true;
            this.buttonMoveUp.Click += new EventHandler(this.buttonMoveUp_Click);
            // 
            // buttonMoveDown
            // 
            this.buttonMoveDown.Location = new Point(234, 209);
            this.buttonMoveDown.Name = "buttonMoveDown";
            this.buttonMoveDown.Size = new Size(75, 23);
            this.buttonMoveDown.TabIndex = 7;
            this.buttonMoveDown.Text = "Move Down";
            this.buttonMoveDown.UseVisualStyleBackColor = true;
            this.buttonMoveDown.Click += new EventHandler(this.buttonMoveDown_Click);
            // 
            // buttonAdd
            // 
            this.buttonAdd.Location = new Point(234, 249);
            this.buttonAdd.Name = "buttonAdd";
            this.buttonAdd.Size = new Size(75, 23);
            this.buttonAdd.TabIndex = 8;
            this.buttonAdd.Text = "Add";
            this.buttonAdd.UseVisualStyleBackColor = true;
            this.buttonAdd.Click += new EventHandler(this.buttonAdd_Click);
            // 
            // buttonRemove
            // 
            this.buttonRemove.Location = new Point(234, 278);
            this.buttonRemove.Name = "buttonRemove";
            this.buttonRemove.Size = new Size(75, 23);
            this.buttonRemove.TabIndex = 9;
            this.buttonRemove.Text = "Remove";
            this.buttonRemove.UseVisualStyleBackColor = true;
            this.buttonRemove.Click += new EventHandler(this.buttonRemove_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new Point(12, 180);
            this.label3.Name = "label3";
            this.label3.Size = new Size(63, 13);
            this.label3.TabIndex = 18;
            this.label3.Text = "Parameters:";
            // 
            // textUrl
            // 
            this.textUrl.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.textUrl.Location = new Point(86, 47);
            this.textUrl.Name = "textUrl";
            this.textUrl.Size = new Size(383, 20);
            this.textUrl.TabIndex = 1;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new Point(12, 50);
            this.label4.Name = "label4";
            this.label4.Size = new Size(23, 13);
            this.label4.TabIndex = 20;
            this.label4.Text = "Url:";
            // 
            // checkDefault
            // 
            this.checkDefault.AutoSize = true;
            this.checkDefault.Checked = true;
            this.checkDefault.CheckState = CheckState.Checked;
            this.checkDefault.Location = new Point(86, 82);
            this.checkDefault.Name = "checkDefault";
            this.checkDefault.Size = new Size(93, 17);
            this.checkDefault.TabIndex = 2;
            this.checkDefault.Text = "Default Action";
            this.checkDefault.UseVisualStyleBackColor = true;
            // 
            // FEditAction
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(481, 348);
            this.Controls.Add(this.checkDefault);
            this.Controls.Add(this.textUrl);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.buttonRemove);
            this.Controls.Add(this.buttonAdd);
            this.Controls.Add(this.buttonMoveDown);
            this.Controls.Add(this.buttonMoveUp);
            this.Controls.Add(this.listColumns);
            this.Controls.Add(this.listParameters);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.listImages);
            this.Controls.Add(this.checkNewWindow);
            this.Controls.Add(this.textName);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Name = "FEditAction";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "FEditAction";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
