using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Belverel.Backup.Wizard
{
    /// <summary>
    /// Base of the wizard's pages: a UserControl named after its class (the wizard tells pages
    /// apart by Name), with helpers to lay out labelled fields.
    /// </summary>
    internal class WizardPageControl : UserControl
    {
        private int next = 16;

        protected WizardPageControl()
        {
            Name = GetType().Name;
            Size = new Size(500, 280);
        }

        protected Label AddText(string text, int height)
        {
            Label label = new Label();
            label.Text = text;
            label.Location = new Point(24, next);
            label.Size = new Size(450, height);
            Controls.Add(label);
            next += height + 6;
            return label;
        }

        protected T AddField<T>(string caption, T control, int width) where T : Control
        {
            if (caption != null)
            {
                Label label = new Label();
                label.Text = caption;
                label.Location = new Point(24, next + 3);
                label.Size = new Size(130, 16);
                Controls.Add(label);
            }
            control.Location = new Point(caption != null ? 160 : 24, next);
            control.Width = width;
            Controls.Add(control);
            next += Math.Max(control.Height, 20) + 8;
            return control;
        }
    }

    internal class UserInformation : WizardPageControl
    {
        public UserInformation()
        {
            AddText("This wizard backs up a SQL Server database (optionally compressed, encrypted and copied " +
                "to a folder of your choice, now or on a weekly schedule) or restores a database from such a backup.\n\n" +
                "Click Next to continue.", 120);
        }
    }

    internal class ChooseOption : WizardPageControl
    {
        private readonly RadioButton radioBackup;
        private readonly RadioButton radioRestore;

        public ChooseOption()
        {
            AddText("What would you like to do?", 20);
            radioBackup = AddField(null, new RadioButton { Text = "Backup a database", Checked = true }, 300);
            radioRestore = AddField(null, new RadioButton { Text = "Restore a database" }, 300);
        }

        /// <summary>"BACKUPDB" or "RESTOREDB".</summary>
        public string Option
        {
            get { return radioRestore.Checked ? "RESTOREDB" : "BACKUPDB"; }
        }
    }

    internal class ChooseSqlServer : WizardPageControl
    {
        private readonly TextBox textServer;
        private readonly RadioButton radioTrusted;
        private readonly RadioButton radioSql;
        private readonly TextBox textUsername;
        private readonly TextBox textPassword;

        public ChooseSqlServer()
        {
            textServer = AddField("SQL Server:", new TextBox { Text = "(local)" }, 250);
            radioTrusted = AddField(null, new RadioButton { Text = "Windows authentication", Checked = true }, 300);
            radioSql = AddField(null, new RadioButton { Text = "SQL Server authentication" }, 300);
            textUsername = AddField("User name:", new TextBox(), 200);
            textPassword = AddField("Password:", new TextBox { UseSystemPasswordChar = true }, 200);
            radioSql.CheckedChanged += delegate { UpdateView(); };
            UpdateView();
        }

        private void UpdateView()
        {
            textUsername.Enabled = radioSql.Checked;
            textPassword.Enabled = radioSql.Checked;
        }

        public string Server { get { return textServer.Text; } }

        /// <summary>"Trusted" or "SQL".</summary>
        public string Authentication { get { return radioSql.Checked ? "SQL" : "Trusted"; } }

        public string Username { get { return textUsername.Text; } }

        public string Password { get { return textPassword.Text; } }
    }

    internal class ChooseDatabase : WizardPageControl
    {
        private readonly ComboBox databaseList;

        public ChooseDatabase()
        {
            AddText("Choose the database to back up.", 20);
            databaseList = AddField("Database:", new ComboBox(), 250);
        }

        public ComboBox DatabaseList { get { return databaseList; } }

        public string Database { get { return databaseList.Text; } }
    }

    internal class ChooseDatabase2 : WizardPageControl
    {
        private readonly ComboBox databaseList;

        public ChooseDatabase2()
        {
            AddText("Choose or type the database to restore into. It is replaced by the backup.", 30);
            databaseList = AddField("Database:", new ComboBox(), 250);
        }

        public ComboBox DatabaseList { get { return databaseList; } }

        public string Database { get { return databaseList.Text; } }
    }

    internal class ChooseCompression : WizardPageControl
    {
        private readonly CheckBox checkCompress;

        public ChooseCompression()
        {
            AddText("The backup can be compressed into a zip file.", 20);
            checkCompress = AddField(null, new CheckBox { Text = "Compress the backup file", Checked = true }, 300);
        }

        public bool Compress { get { return checkCompress.Checked; } }
    }

    internal class ChooseEncryption : WizardPageControl
    {
        private readonly CheckBox checkEncrypt;
        private readonly TextBox textPassword;
        private readonly TextBox textConfirm;

        public event PageValid OnPageValid;

        public ChooseEncryption()
        {
            AddText("The backup can be encrypted with a password; the same password is needed to restore it.", 30);
            checkEncrypt = AddField(null, new CheckBox { Text = "Encrypt the backup file" }, 300);
            textPassword = AddField("Password:", new TextBox { UseSystemPasswordChar = true }, 200);
            textConfirm = AddField("Confirm password:", new TextBox { UseSystemPasswordChar = true }, 200);
            checkEncrypt.CheckedChanged += delegate { ValidatePage(); };
            textPassword.TextChanged += delegate { ValidatePage(); };
            textConfirm.TextChanged += delegate { ValidatePage(); };
            textPassword.Enabled = textConfirm.Enabled = false;
        }

        /// <summary>Valid without encryption, or with a password typed the same twice.</summary>
        public void ValidatePage()
        {
            textPassword.Enabled = textConfirm.Enabled = checkEncrypt.Checked;
            bool valid = !checkEncrypt.Checked || (textPassword.Text.Length > 0 && textPassword.Text == textConfirm.Text);
            PageValid h = OnPageValid;
            if (h != null) h(this, valid);
        }

        public bool Encrypt { get { return checkEncrypt.Checked; } }

        public string Password { get { return textPassword.Text; } }
    }

    internal class ChooseLocation : WizardPageControl
    {
        private readonly TextBox textLocation;
        private readonly TextBox textFormat;
        private readonly Label labelExample;

        public event EventHandler OnFileFormatChanged;

        public ChooseLocation()
        {
            AddText("Where should the backup be copied, and how should the file be named? $SERVER$, $DATABASE$, $DATE$ and $TIME$ are replaced when the backup runs.", 44);
            textLocation = AddField("Folder:", new TextBox { Text = Environment.GetFolderPath(Environment.SpecialFolder.Personal) }, 280);
            Button browse = AddField(null, new Button { Text = "Browse..." }, 90);
            textFormat = AddField("File name:", new TextBox { Text = "$DATABASE$-$DATE$.bak" }, 280);
            labelExample = AddText(string.Empty, 32);
            browse.Click += delegate
            {
                using (FolderBrowserDialog dlg = new FolderBrowserDialog())
                {
                    dlg.SelectedPath = textLocation.Text;
                    if (dlg.ShowDialog(this) == DialogResult.OK) textLocation.Text = dlg.SelectedPath;
                }
            };
            textLocation.TextChanged += delegate { UpdateView(); };
            textFormat.TextChanged += delegate { UpdateView(); };
        }

        public void UpdateView()
        {
            EventHandler h = OnFileFormatChanged;
            if (h != null) h(this, EventArgs.Empty);
        }

        public string FileLocation { get { return textLocation.Text; } }

        public string FileFormat { get { return textFormat.Text; } }

        public string FileFormatExample
        {
            get { return labelExample.Text; }
            set { labelExample.Text = "For example: " + value; }
        }
    }

    internal class ChooseBackupFile : WizardPageControl
    {
        private readonly TextBox textFile;

        public event PageValid OnPageValid;

        public ChooseBackupFile()
        {
            AddText("Choose the backup file to restore from (.bak, or .zip made by this wizard).", 30);
            textFile = AddField("Backup file:", new TextBox(), 280);
            Button browse = AddField(null, new Button { Text = "Browse..." }, 90);
            browse.Click += delegate
            {
                using (OpenFileDialog dlg = new OpenFileDialog())
                {
                    dlg.Filter = "Backup files (*.bak;*.zip)|*.bak;*.zip|All files (*.*)|*.*";
                    if (dlg.ShowDialog(this) == DialogResult.OK) textFile.Text = dlg.FileName;
                }
            };
            textFile.TextChanged += delegate { ValidatePage(); };
        }

        public string FileName
        {
            get { return textFile.Text; }
            set { textFile.Text = value ?? string.Empty; }
        }

        /// <summary>Valid when the file exists.</summary>
        public void ValidatePage()
        {
            PageValid h = OnPageValid;
            if (h != null) h(this, File.Exists(textFile.Text));
        }
    }

    internal class ChooseSchedule : WizardPageControl
    {
        private readonly CheckBox checkCreate;
        private readonly CheckBox[] days = new CheckBox[7];
        private readonly DateTimePicker time;

        public ChooseSchedule()
        {
            AddText("The backup can also run every week as a scheduled task.", 20);
            checkCreate = AddField(null, new CheckBox { Text = "Create a weekly schedule" }, 300);
            string[] names = { "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday", "Sunday" };
            FlowLayoutPanel panel = AddField(null, new FlowLayoutPanel { Height = 52 }, 450);
            for (int i = 0; i < 7; i++)
            {
                days[i] = new CheckBox { Text = names[i], Width = 100 };
                panel.Controls.Add(days[i]);
            }
            time = AddField("Time:", new DateTimePicker { Format = DateTimePickerFormat.Time, ShowUpDown = true, Value = DateTime.Today.AddHours(22) }, 120);
        }

        public bool CreateSchedule { get { return checkCreate.Checked; } }
        public bool Monday { get { return days[0].Checked; } }
        public bool Tuesday { get { return days[1].Checked; } }
        public bool Wendnesday { get { return days[2].Checked; } }
        public bool Thursday { get { return days[3].Checked; } }
        public bool Friday { get { return days[4].Checked; } }
        public bool Saturday { get { return days[5].Checked; } }
        public bool Sunday { get { return days[6].Checked; } }
        public int Hour { get { return time.Value.Hour; } }
        public int Min { get { return time.Value.Minute; } }
    }

    /// <summary>
    /// Runs the task tree now and shows what each step did.
    /// </summary>
    internal class RunTaskPage : WizardPageControl
    {
        private readonly TextBox textLog;
        private readonly Button buttonRun;

        protected RunTaskPage(string intro, string run)
        {
            AddText(intro, 30);
            buttonRun = AddField(null, new Button { Text = run }, 140);
            textLog = AddField(null, new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Height = 150 }, 450);
            buttonRun.Click += delegate { RunNow(); };
        }

        public Task Task { get; set; }

        public void UpdateView()
        {
            buttonRun.Enabled = Task != null;
        }

        private void RunNow()
        {
            StringWriter log = new StringWriter();
            Cursor = Cursors.WaitCursor;
            try
            {
                bool ok = new TaskRunner(log).Run(Task);
                log.WriteLine(ok ? "Completed." : "Stopped.");
            }
            finally
            {
                Cursor = Cursors.Default;
            }
            textLog.Text = log.ToString().Replace("\n", Environment.NewLine);
        }
    }

    internal class BackupNow : RunTaskPage
    {
        public BackupNow() : base("Click Backup Now to back up the database with the choices made, or Next to go on without it.", "Backup Now")
        {
        }
    }

    internal class RestoreNow : RunTaskPage
    {
        public RestoreNow() : base("Click Restore Now to restore the database from the backup file.", "Restore Now")
        {
        }
    }

    internal class Finish : WizardPageControl
    {
        public Finish()
        {
            AddText("The wizard has finished. Click Close to leave it.", 40);
        }
    }
}
