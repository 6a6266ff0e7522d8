/*
 * Modal options dialog whose SMTP server settings and application-log flag are properties read and
 * written directly on its controls, so callers set them before showing the form and read them back
 * after it closes with OK. Enter and Escape map to the OK and Cancel buttons, and each button sets
 * DialogResult and then closes the form.
 */
using System.Windows.Forms;

namespace Belverel.DataSync.Run {
    public class FOptions : Form {
        private System.ComponentModel.IContainer components;
        private Button buttonOK;
        private Button buttonCancel;
        private GroupBox groupBox1;
        private CheckBox checkUseSSL;
        private Label label4;
        private TextBox textPassword;
        private Label label3;
        private TextBox textUsername;
        private Label label2;
        private TextBox textServerPort;
        private Label label1;
        private TextBox textServer;
        private Label label5;
        private CheckBox checkBox1;
		
        public string SMTPServer {
			get { return textServer.Text; }
			set { textServer.Text = value; }
		}

		public int SMTPServerPort {
			get {
				int port;

				// Any text that does not parse as an int, including an empty box, yields port 25;
				// for example "587" returns 587 while "abc" returns 25. No range check is made, so
				// "-1" returns -1.
				if (int.TryParse(textServerPort.Text, out port)) {
					return port;
				}

				return 25;
			}
			set { textServerPort.Text = value.ToString(); }
		}

		public bool SMTPServerUseSSL {
			get { return checkUseSSL.Checked; }
			set { checkUseSSL.Checked = value; }
		}

		public string SMTPUsername {
			get { return textUsername.Text; }
			set { textUsername.Text = value; }
		}

		public string SMTPPassword {
			get { return textPassword.Text; }
			set { textPassword.Text = value; }
		}

        public bool LogEventsToWindowsApplicationLog {
            get { return checkBox1.Checked; }
            set { checkBox1.Checked = value; }
        }

        /// <summary>
        /// Setup runs after InitializeComponent so that its window-style settings are applied to
        /// the fully built form.
        /// </summary>
        public FOptions() {
			InitializeComponent();
			Setup();
		}

		private void Setup() {
			UIFontHelper.SetFont(this);

			MinimizeBox = false;
			MaximizeBox = false;
			ShowInTaskbar = false;
			ControlBox = false;
		    StartPosition = FormStartPosition.CenterParent;
		}

		
		private void buttonOK_Click(object sender, System.EventArgs e) {
			DialogResult = DialogResult.OK;
			Close();
		}

		private void buttonCancel_Click(object sender, System.EventArgs e) {
			DialogResult = DialogResult.Cancel;
			Close();
		}

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            buttonOK = new Button();
            buttonCancel = new Button();
            groupBox1 = new GroupBox();
            checkUseSSL = new CheckBox();
            label4 = new Label();
            textPassword = new TextBox();
            label3 = new Label();
            textUsername = new TextBox();
            label2 = new Label();
            textServerPort = new TextBox();
            label1 = new Label();
            textServer = new TextBox();
            label5 = new Label();
            checkBox1 = new CheckBox();
            groupBox1.SuspendLayout();
            SuspendLayout();
            // 
            // buttonOK
            // 
            buttonOK.Location = new System.Drawing.Point(160, 315);
            buttonOK.Name = "buttonOK";
            buttonOK.Size = new System.Drawing.Size(75, 23);
            buttonOK.TabIndex = 0;
            buttonOK.Text = "OK";
            buttonOK.UseVisualStyleBackColor = true;
            buttonOK.Click += new System.EventHandler(buttonOK_Click);
            // 
            // buttonCancel
            // 
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.Location = new System.Drawing.Point(253, 315);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new System.Drawing.Size(75, 23);
            buttonCancel.TabIndex = 1;
            buttonCancel.Text = "Cancel";
            buttonCancel.UseVisualStyleBackColor = true;
            buttonCancel.Click += new System.EventHandler(buttonCancel_Click);
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(checkUseSSL);
            groupBox1.Controls.Add(label4);
            groupBox1.Controls.Add(textPassword);
            groupBox1.Controls.Add(label3);
            groupBox1.Controls.Add(textUsername);
            groupBox1.Controls.Add(label2);
            groupBox1.Controls.Add(textServerPort);
            groupBox1.Controls.Add(label1);
            groupBox1.Controls.Add(textServer);
            groupBox1.Controls.Add(label5);
            groupBox1.Location = new System.Drawing.Point(12, 12);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new System.Drawing.Size(316, 245);
            groupBox1.TabIndex = 9;
            groupBox1.TabStop = false;
            groupBox1.Text = "SMTP Server Settings:";
            // 
            // checkUseSSL
            // 
            checkUseSSL.AutoSize = true;
            checkUseSSL.Location = new System.Drawing.Point(98, 99);
            checkUseSSL.Name = "checkUseSSL";
            checkUseSSL.Size = new System.Drawing.Size(68, 17);
            checkUseSSL.TabIndex = 2;
            checkUseSSL.Text = "Use SSL";
            checkUseSSL.UseVisualStyleBackColor = true;
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Location = new System.Drawing.Point(26, 100);
            label4.Name = "label4";
            label4.Size = new System.Drawing.Size(0, 13);
            label4.TabIndex = 13;
            // 
            // textPassword
            // 
            textPassword.Location = new System.Drawing.Point(98, 166);
            textPassword.Name = "textPassword";
            textPassword.Size = new System.Drawing.Size(160, 20);
            textPassword.TabIndex = 4;
            textPassword.UseSystemPasswordChar = true;
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new System.Drawing.Point(26, 170);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(56, 13);
            label3.TabIndex = 11;
            label3.Text = "Password:";
            // 
            // textUsername
            // 
            textUsername.Location = new System.Drawing.Point(98, 130);
            textUsername.Name = "textUsername";
            textUsername.Size = new System.Drawing.Size(160, 20);
            textUsername.TabIndex = 3;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(26, 134);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(58, 13);
            label2.TabIndex = 9;
            label2.Text = "Username:";
            // 
            // textServerPort
            // 
            textServerPort.Location = new System.Drawing.Point(98, 65);
            textServerPort.Name = "textServerPort";
            textServerPort.Size = new System.Drawing.Size(53, 20);
            textServerPort.TabIndex = 1;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(26, 69);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(63, 13);
            label1.TabIndex = 7;
            label1.Text = "Server Port:";
            // 
            // textServer
            // 
            textServer.Location = new System.Drawing.Point(98, 28);
            textServer.Name = "textServer";
            textServer.Size = new System.Drawing.Size(160, 20);
            textServer.TabIndex = 0;
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.Location = new System.Drawing.Point(26, 32);
            label5.Name = "label5";
            label5.Size = new System.Drawing.Size(41, 13);
            label5.TabIndex = 5;
            label5.Text = "Server:";
            // 
            // checkBox1
            // 
            checkBox1.AutoSize = true;
            checkBox1.Location = new System.Drawing.Point(21, 274);
            checkBox1.Name = "checkBox1";
            checkBox1.Size = new System.Drawing.Size(215, 17);
            checkBox1.TabIndex = 10;
            checkBox1.Text = "Log Events to Windows Application Log";
            checkBox1.UseVisualStyleBackColor = true;
            // 
            // FOptions
            // 
            AcceptButton = buttonOK;
            AutoScaleMode = AutoScaleMode.Inherit;
            CancelButton = buttonCancel;
            ClientSize = new System.Drawing.Size(342, 349);
            Controls.Add(checkBox1);
            Controls.Add(groupBox1);
            Controls.Add(buttonCancel);
            Controls.Add(buttonOK);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Name = "FOptions";
            Text = "Options";
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
	}
}
