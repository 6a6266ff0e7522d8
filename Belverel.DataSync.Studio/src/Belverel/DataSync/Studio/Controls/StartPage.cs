/*
 * Implements the start screen: links for a new or existing project, a list of recent project
 * files, and an optional light-yellow banner at the top that reports license state. The recent
 * list is rebuilt whenever RecentFileManager calls RecentFilesChanged. SetupMessage reads the
 * license, clears any old banner and may add a new one, which shifts the wrapper panel down 40
 * pixels. OnPaint draws the banner strip and its close cross, and the click handler hit-tests that
 * cross, both keyed on the same hideMessage and trial/subscription-ending state. Most user actions
 * are raised as events for the host, but context-menu commands and web links start processes
 * directly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Belverel.DataSync.Studio.Controls;
using Belverel.Licensing;

namespace Belverel.DataSync.Studio.Controls
{
    internal class StartPage : UserControl
    {
        /// <summary>
        /// Created in SetUp with RecentFilesChanged as its callback, and disposed and set to null
        /// in Dispose.
        /// </summary>
        RecentFileManager recentFileManager;
        private Belverel.Licensing.StdEditionLicense license;
        /// <summary>
        /// True when maintenance expires within ten days. Set in SetupMessage, and read by
        /// painting, clicking, resizing and DrawMessage to decide whether the banner strip applies.
        /// </summary>
        private bool _SubscriptionEnding = false;
        private Version _CurrentVersion;

        /// <summary>
        /// Link target for the trial banner's order link.
        /// </summary>
        private string _StoreUrl;

        private IContainer components;
        private ImageList imageList1;
        private LinkLabel linkNewProject;
        private LinkLabel linkOpenProject;
        private PictureBox pictureBox1;
        private PictureBox pictureBox2;
        private Label label1;
        private Panel panel1;
        private Panel wrapper;
        private LinkLabel linkHelp;
        private Label label3;
        private Label label2;
        private ListView listRecent;

        public event EventHandler OpenProjectClick;
        public event EventHandler NewProjectClick;

        public event EventHandler OpenRecentProjectDoubleClick;

        public event EventHandler ActivateLicenseClick;


        /// <summary>
        /// Returns the full path stored in the item's Tag only when exactly one item is selected.
        /// It returns null when no items or several items are selected, or when the Tag is not a
        /// string.
        /// </summary>
        public string SelectedProject
        {
            get
            {
                if (listRecent.SelectedItems.Count == 1)
                {
                    return listRecent.SelectedItems[0].Tag as string;
                }

                return null;
            }
        }

        public StartPage()
        {
            InitializeComponent();
            SetUp();
        }

        /// <summary>
        /// Starts true, so no banner strip is painted until AddMessage sets it to false.
        /// ClearMessage overwrites it with its argument.
        /// </summary>
        private bool hideMessage = true;

        /// <summary>
        /// SetupMessage runs last so that any banner it adds adjusts the wrapper after the designer
        /// has already sized it.
        /// </summary>
        private void SetUp()
        {
            UIFontHelper.SetFont(this);

            this.DoubleBuffered = true;

            _CurrentVersion = this.GetType().Assembly.GetName().Version;
            _StoreUrl = "https://www.belverel.com/pricing/data-synchronisation-studio";
            

            // RecentFilesChanged marshals itself to the UI thread, so this callback may be raised
            // from any thread.
            recentFileManager = new RecentFileManager(Global.Instance.RecentFileList, RecentFilesChanged);
            MouseClick += StartPage_MouseClick;
           
            listRecent.View = View.LargeIcon;
            listRecent.ShowItemToolTips = true;
            listRecent.DoubleClick += listRecent_DoubleClick;
            listRecent.MouseUp += listRecent_MouseUp;

            SetupMessage();
        }

        /// <summary>
        /// Paints a 40-pixel strip with silver lines at its top and bottom, plus an "x" placed 25
        /// pixels left of the clip rectangle's right edge.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            var isTrial = license != null && license.IsTrial;
            // A message label added for other reasons, such as an unlicensed copy, gets no painted
            // strip unless the subscription is ending or the license is a trial.
            if (hideMessage == false && (_SubscriptionEnding || isTrial))
            {
                e.Graphics.FillRectangle(Brushes.LightYellow, 0, 0, Width, ScaleIntY(40));
                e.Graphics.DrawLine(Pens.Silver, 0, 0, Width, 0);
                e.Graphics.DrawLine(Pens.Silver, 0, ScaleIntY(39), Width, ScaleIntY(39));

                using (Font f = new Font(Font.FontFamily, 11, FontStyle.Bold))
                {
                    e.Graphics.DrawString("x", f, Brushes.DimGray, e.ClipRectangle.Width - ScaleIntX(25), ScaleIntY(9));
                }
            }
        }

        /// <summary>
        /// A new menu is built on each right-click, and only when exactly one recent project is
        /// selected. Every command acts on SelectedProject.
        /// </summary>
        void listRecent_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right && listRecent.SelectedItems.Count == 1)
            {
                var ms = new ContextMenuStrip() { Font = UIFontHelper.Font };
                ms.Items.AddRange(
                new ToolStripItem[] {
                    new ToolStripMenuItem("Open in new Window", null, (o,args) => {
                        // The path is wrapped in quotes so that a path with spaces reaches the new
                        // process as a single argument.
                        Process.Start(Path.Combine(Global.Instance.ApplicationDirectory, "Belverel.DataSync.Studio.exe"), string.Format("\"{0}\"",SelectedProject));
                    }),
                    new ToolStripMenuItem("Open in Run Tool", null, (o,args) => {
                        // The run tool starts with its working directory set to the project's
                        // folder, so relative paths inside the project resolve from there.
                        Process.Start(new ProcessStartInfo(Path.Combine(Global.Instance.ApplicationDirectory, "Belverel.DataSync.Run.exe"), string.Format("\"{0}\"",SelectedProject)) { WorkingDirectory = Path.GetDirectoryName(SelectedProject)});
                    }),
                    new ToolStripMenuItem("Open in Notepad", null, (o,args) => {
                        Process.Start(Global.Instance.NotepadPath, string.Format("\"{0}\"",SelectedProject));
                    }),
                    new ToolStripSeparator(),
                    new ToolStripMenuItem("Copy Path to Clipboard", null, (o,args) => {
                        Clipboard.SetText(SelectedProject);
                    }),
                    new ToolStripMenuItem("Show in Windows Explorer", null, (o,args) => {
                        // Opens the containing folder with the desktop's file manager (explorer.exe is Windows only).
                        Actions.ShellOpen.Start(Path.GetDirectoryName(SelectedProject));
                    }),
                    new ToolStripSeparator(),
                    new ToolStripMenuItem("Remove from List", null, (o,args) => {
                        // listRecent is not edited here. Its items change only when
                        // RecentFilesChanged rebuilds them.
                        recentFileManager.RemoveProjectFile(SelectedProject);
                    })
                });

                if (ms.Items.Count > 0)
                    ms.Show(listRecent, new Point(e.X, e.Y));
            }

        }

        /// <summary>
        /// The hit box is exclusive on all sides: x between Width-33 and Width-10, y between 10 and
        /// 30. For example, with Width 700, clicks at x 668 to 689 close the banner.
        /// </summary>
        private void StartPage_MouseClick(object sender, MouseEventArgs e)
        {
            if (_SubscriptionEnding || (license != null && license.IsTrial))
            {
                // Check for close cross
                if (e.X < Width - 10 && e.X > (Width - 33) && e.Y < 30 && e.Y > 10)
                {
                    ClearMessage(true);
                }
            }
        }

        public void SetupMessage()
        {
            // The license is fetched again on every call, so the host can call this public method
            // again to refresh the banner. With a null license nothing changes.
            license = MyLicenseProvider.GetLicense();
            if (license != null)
            {
                // For example, if maintenance expires in 7 days, then Now+10 days is later than
                // the expiry, so the flag is true.
                _SubscriptionEnding = license != null && DateTime.Now.AddDays(10) > license.MaintenanceExpires;
                // The background is removed only for a non-trial license, or a trial with at least
                // 60 days left, and only when nothing is ending or expired. DrawMessage may still
                // add a message afterwards and push the wrapper down again.
                var hideBackground = (!license.IsTrial || license.Expires >= DateTime.Today.AddDays(60)) && !_SubscriptionEnding && !license.MaintenanceExpired && !license.LicenseExpired;
                ClearMessage(hideBackground);
                DrawMessage();
            }
        }

        /// <summary>
        /// Only the first matching branch runs, in this order: unlicensed, trial, subscription,
        /// then maintenance ending or expired.
        /// </summary>
        private void DrawMessage()
        {
            if (license != null)
            {
                if (license.IsUnlicensed)
                {
                    // "ACTIVATE" is a sentinel link value. link_LinkClicked raises
                    // ActivateLicenseClick for it instead of starting a process.
                    AddMessage("This copy of Data Synchronisation Studio is Unlicensed.", "Activate License", "ACTIVATE");
                }
                else if (license.IsTrial)
                {
                    // If trial license, is less than 2 months eexpired, so we can upgrade better offer
                    int secondsToExpire = (int)Math.Ceiling(license.Expires.Subtract(DateTime.Now).TotalDays);
                    // The value holds whole days rounded up. For example, 59.2 days left rounds to
                    // 60 and shows no banner, while 58.5 rounds to 59 and shows the order link.
                    if (secondsToExpire < 60)
                    {
                        // No format arguments are given, so the text comes back unchanged.
                        string message = string.Format("Evaluation Activated.", Array.Empty<object>());
                        AddMessage(message, "Order Full Version Now", this._StoreUrl);
                    }
                }
                else if (license.IsSubscription)
                {
                    int secondsToExpire = (int)Math.Ceiling(license.Expires.Subtract(DateTime.Now).TotalDays);
                    if (secondsToExpire <= 10)
                    {
                        // A null argument formats as empty text, so 1 gives "1 day" and 3 or 0
                        // give "3 days" or "0 days".
                        string message = string.Format("Your subscription is due for renewal in {0} day{1}", secondsToExpire, (secondsToExpire == 1) ? null : "s");
                        AddMessage(message);
                    }
                }
                else if (_SubscriptionEnding || license.MaintenanceExpired)
                {
                    // This becomes negative once the maintenance date has passed.
                    var secondsToExpire = (int)Math.Ceiling(license.MaintenanceExpires.Subtract(DateTime.Now).TotalDays);
                    var message = string.Format("Your support and maintenance subscription is due for renewal in {0} day{1}", secondsToExpire, (secondsToExpire == 1) ? null : "s");

                    // The expired case takes precedence and replaces the day-count message with a
                    // fixed sentence.
                    if (license.MaintenanceExpired)
                    {
                        message = "Your support and maintenance subscription for Data Synchronisation Studio has expired";
                        // The renewal link carries the license key as a query parameter.
                        AddMessage(message, "Renew Subscription", $"https://www.belverel.com/store/upgradesubscription?key={license.LicenseKey}");
                    }
                    else if (_SubscriptionEnding)
                    {
                        AddMessage(message, "Renew Subscription", $"https://www.belverel.com/store/upgradesubscription?key={license.LicenseKey}");
                    }
                }
            }
        }

        /// <summary>
        /// The indexer returns the first control with that name, so each call removes at most one
        /// banner label.
        /// </summary>
        public void ClearMessage(bool removeBackground)
        {
            var control = Controls["messageLinkLabel"];
            if (control != null)
            {
                Controls.Remove(control);
            }

            hideMessage = removeBackground;

            if (removeBackground)
            {
                wrapper.Top = 0;
                // This gives back the 40 pixels that AddMessage took when it moved the wrapper
                // down.
                wrapper.Height += ScaleIntY(40);
            }
        }

        private void AddMessage(string text)
        {
            AddMessage(text, null, null);
        }

        /// <summary>
        /// With no link text, a plain label is added. With both link text and URL, a LinkLabel is
        /// added. Link text without a URL adds nothing, though the control is still repainted.
        /// </summary>
        private void AddMessage(string text, string linkText, string linkUrl)
        {
            if (string.IsNullOrEmpty(linkText))
            {
                var label = new Label
                {
                    AutoSize = true,
                    Name = "messageLinkLabel",
                    ForeColor = Color.DimGray,
                    BackColor = Color.LightYellow,
                    Location = new Point(ScaleIntX(20), ScaleIntY(12)),
                    Text = text
                };

                hideMessage = false;
                Controls.Add(label);

                // Because of this guard, a second message does not shift the wrapper a second
                // time.
                if (wrapper.Top == 0)
                {
                    wrapper.Top = ScaleIntY(40);
                    wrapper.Height -= ScaleIntY(40);
                }
            }
            else if (!string.IsNullOrEmpty(linkUrl))
            {
                var label = new LinkLabel
                {
                    AutoSize = true,
                    Name = "messageLinkLabel",
                    ForeColor = Color.DimGray,
                    BackColor = Color.LightYellow,
                    Location = new Point(ScaleIntX(20), ScaleIntY(12)),
                    Text = $"{text} {linkText}"
                };

                // The link covers only the text after the message and one space. For example,
                // "Evaluation Activated." is 21 characters long, so the link starts at index 22
                // and spans the 22 characters of "Order Full Version Now".
                label.Links.Add(text.Length + 1, linkText.Length, linkUrl);

                label.LinkClicked += link_LinkClicked;

                hideMessage = false;
                Controls.Add(label);

                if (wrapper.Top == 0)
                {
                    wrapper.Top = ScaleIntY(40);
                    wrapper.Height -= ScaleIntY(40);
                }
            }

            Invalidate();
        }

        /// <summary>
        /// LinkData holds either a URL or the "ACTIVATE" sentinel set by AddMessage.
        /// </summary>
        private void link_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            var link = e.Link.LinkData as string;
            if (!string.IsNullOrEmpty(link))
            {
                if (link == "ACTIVATE")
                {
                    ActivateLicenseClick?.Invoke(this, EventArgs.Empty);
                }
                else
                {
                    Process.Start(link);
                }
            }
        }

        private void link_MouseLeave(object sender, EventArgs e)
        {
            var label = (LinkLabel)sender;

            if (label.LinkColor == Color.Black)
                label.LinkColor = Color.DimGray;
        }

        private void link_MouseEnter(object sender, EventArgs e)
        {
            var label = (LinkLabel)sender;

            if (label.LinkColor == Color.DimGray)
                label.LinkColor = Color.Black;
        }

        /// <summary>
        /// A null list leaves the current items untouched, and an empty list clears them.
        /// </summary>
        private void RecentFilesChanged(IList<string> files)
        {
            if (InvokeRequired)
            {
                Invoke(new Action<IList<string>>(RecentFilesChanged), files);
                return;
            }

            if (files != null)
            {
                listRecent.Items.Clear();

                foreach (var item in files)
                {
                    // The file name without its extension is shown, so "C:\p\Sales.dsprj" appears
                    // as "Sales". The full path goes in the tooltip and in the Tag, which
                    // SelectedProject reads.
                    ListViewItem lvItem = new ListViewItem(Path.GetFileNameWithoutExtension(item))
                    {
                        ToolTipText = item,
                        Tag = item,
                        ImageIndex = 0
                    };

                    // ImageIndex 0 refers to the single image in imageList1.
                    listRecent.Items.Add(lvItem);
                }
            }
        }

        private void linkOpenProject_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            OpenProjectClick?.Invoke(this, EventArgs.Empty);
        }

        private void linkNewProject_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            NewProjectClick?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The event carries no path. Handlers read SelectedProject, which is non-null here because
        /// exactly one item is selected.
        /// </summary>
        private void listRecent_DoubleClick(object sender, EventArgs e)
        {
            if (listRecent.SelectedItems.Count == 1)
                OpenRecentProjectDoubleClick?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The wrapper keeps the full width and loses 40 pixels of height while the banner strip
        /// applies. Its Top is not changed here.
        /// </summary>
        private void StartPage_Resize(object sender, EventArgs e)
        {
            int b = 0;
            var isTrial = license != null && license.IsTrial;
            if (hideMessage == false && (_SubscriptionEnding || isTrial))
            {
                b += 40;
            }

            wrapper.Size = new Size(Width, Height - ScaleIntY(b));
        }

        void DisplayBrowser(Uri url)
        {
            if (InvokeRequired)
            {
                Invoke(new Action<Uri>(DisplayBrowser), url);
                return;
            }

            using (FBrowser f = new FBrowser(url))
            {
                f.ShowDialog(this);
            }
        }

        /// <summary>
        /// Any SystemException from starting the browser is swallowed, so a failed launch does
        /// nothing.
        /// </summary>
        private void linkHelp_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                Process.Start("https://www.belverel.com/docs");
            }
            catch (SystemException)
            {

            }

        }

        /// <summary>
        /// Multiplies by 1.0, so every offset comes back unchanged; for example, 40 stays 40.
        /// </summary>
        private int ScaleIntX(int x)
        {
            return (int)(x * 1.0);
        }

        private int ScaleIntY(int y)
        {
            return (int)(y * 1.0);
        }

        /// <summary>
        /// The help link is kept 100 pixels from the wrapper's right edge. The list sits 30 pixels
        /// below label1, with 30-pixel margins at the sides and bottom. For example, for a 700x487
        /// wrapper with label1 at Y 247, the list is placed at (30,277) with size 640x180.
        /// </summary>
        private void wrapper_Resize(object sender, EventArgs e)
        {
            linkHelp.Location = new Point(wrapper.Width - ScaleIntX(100), ScaleIntY(20));

            // Update the recentList Width & Height to fit the current Form
            listRecent.Location = new Point(ScaleIntX(30), label1.Location.Y + ScaleIntY(30));
            listRecent.Size = new Size(wrapper.Width - ScaleIntX(30) * 2, wrapper.Height - label1.Location.Y - ScaleIntY(30) * 2);

            Invalidate();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                if (recentFileManager != null)
                {
                    // The manager is set to null after disposal, so a repeated Dispose skips it.
                    recentFileManager.Dispose();
                    recentFileManager = null;
                }
            }
            base.Dispose(disposing);
        }

        // Required method for Designer support - do not modify
        // the contents of this method with the code editor.
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StartPage));
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.linkNewProject = new System.Windows.Forms.LinkLabel();
            this.linkOpenProject = new System.Windows.Forms.LinkLabel();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.label1 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.wrapper = new System.Windows.Forms.Panel();
            this.listRecent = new System.Windows.Forms.ListView();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.linkHelp = new System.Windows.Forms.LinkLabel();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            this.wrapper.SuspendLayout();
            this.SuspendLayout();
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "DSPRJ-Files60.png");
            // 
            // linkNewProject
            // 
            this.linkNewProject.AutoSize = true;
            this.linkNewProject.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.linkNewProject.LinkColor = System.Drawing.Color.RoyalBlue;
            this.linkNewProject.Location = new System.Drawing.Point(137, 128);
            this.linkNewProject.Name = "linkNewProject";
            this.linkNewProject.Size = new System.Drawing.Size(92, 18);
            this.linkNewProject.TabIndex = 1;
            this.linkNewProject.TabStop = true;
            this.linkNewProject.Text = "New Project";
            this.linkNewProject.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkNewProject_LinkClicked);
            // 
            // linkOpenProject
            // 
            this.linkOpenProject.AutoSize = true;
            this.linkOpenProject.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.linkOpenProject.LinkColor = System.Drawing.Color.RoyalBlue;
            this.linkOpenProject.Location = new System.Drawing.Point(137, 187);
            this.linkOpenProject.Name = "linkOpenProject";
            this.linkOpenProject.Size = new System.Drawing.Size(99, 18);
            this.linkOpenProject.TabIndex = 2;
            this.linkOpenProject.TabStop = true;
            this.linkOpenProject.Text = "Open Project";
            this.linkOpenProject.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkOpenProject_LinkClicked);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::Belverel.DataSync.Studio.Properties.Resources.newProject;
            this.pictureBox1.Location = new System.Drawing.Point(64, 118);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(44, 40);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 3;
            this.pictureBox1.TabStop = false;
            // 
            // pictureBox2
            // 
            this.pictureBox2.Image = global::Belverel.DataSync.Studio.Properties.Resources.openProject;
            this.pictureBox2.Location = new System.Drawing.Point(66, 175);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new System.Drawing.Size(44, 47);
            this.pictureBox2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pictureBox2.TabIndex = 4;
            this.pictureBox2.TabStop = false;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.ForeColor = System.Drawing.Color.SlateGray;
            this.label1.Location = new System.Drawing.Point(30, 247);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(130, 19);
            this.label1.TabIndex = 5;
            this.label1.Text = "Recent Projects";
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.AutoSize = true;
            this.panel1.CausesValidation = false;
            this.panel1.Location = new System.Drawing.Point(671, 16);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(0, 0);
            this.panel1.TabIndex = 9;
            // 
            // wrapper
            // 
            this.wrapper.BackColor = System.Drawing.Color.Transparent;
            this.wrapper.BackgroundImage = global::Belverel.DataSync.Studio.Properties.Resources.StartPageHeader;
            this.wrapper.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.wrapper.Controls.Add(this.listRecent);
            this.wrapper.Controls.Add(this.label2);
            this.wrapper.Controls.Add(this.label3);
            this.wrapper.Controls.Add(this.linkHelp);
            this.wrapper.Controls.Add(this.panel1);
            this.wrapper.Controls.Add(this.linkNewProject);
            this.wrapper.Controls.Add(this.linkOpenProject);
            this.wrapper.Controls.Add(this.pictureBox1);
            this.wrapper.Controls.Add(this.pictureBox2);
            this.wrapper.Controls.Add(this.label1);
            this.wrapper.Location = new System.Drawing.Point(0, 0);
            this.wrapper.Margin = new System.Windows.Forms.Padding(0);
            this.wrapper.Name = "wrapper";
            this.wrapper.Size = new System.Drawing.Size(700, 487);
            this.wrapper.TabIndex = 11;
            this.wrapper.Resize += new System.EventHandler(this.wrapper_Resize);
            // 
            // listRecent
            // 
            this.listRecent.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.listRecent.BackColor = System.Drawing.SystemColors.Window;
            this.listRecent.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.listRecent.HideSelection = false;
            this.listRecent.LargeImageList = this.imageList1;
            this.listRecent.Location = new System.Drawing.Point(33, 280);
            this.listRecent.Name = "listRecent";
            this.listRecent.Size = new System.Drawing.Size(638, 177);
            this.listRecent.TabIndex = 18;
            this.listRecent.TileSize = new System.Drawing.Size(128, 128);
            this.listRecent.UseCompatibleStateImageBehavior = false;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.BackColor = System.Drawing.Color.Transparent;
            this.label2.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.Location = new System.Drawing.Point(63, 51);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(50, 15);
            this.label2.TabIndex = 17;
            this.label2.Text = "Belverel";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Arial", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new System.Drawing.Point(62, 59);
            this.label3.Name = "label3";
            this.label3.Padding = new System.Windows.Forms.Padding(0, 15, 0, 0);
            this.label3.Size = new System.Drawing.Size(324, 37);
            this.label3.TabIndex = 15;
            this.label3.Text = "Data Synchronisation Studio 3.0";
            // 
            // linkHelp
            // 
            this.linkHelp.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.linkHelp.AutoSize = true;
            this.linkHelp.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.linkHelp.LinkColor = System.Drawing.Color.RoyalBlue;
            this.linkHelp.Location = new System.Drawing.Point(597, 16);
            this.linkHelp.Name = "linkHelp";
            this.linkHelp.Size = new System.Drawing.Size(88, 18);
            this.linkHelp.TabIndex = 13;
            this.linkHelp.TabStop = true;
            this.linkHelp.Text = "Online Help";
            this.linkHelp.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkHelp_LinkClicked);
            // 
            // StartPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.Controls.Add(this.wrapper);
            this.Name = "StartPage";
            this.Size = new System.Drawing.Size(700, 487);
            this.Resize += new System.EventHandler(this.StartPage_Resize);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            this.wrapper.ResumeLayout(false);
            this.wrapper.PerformLayout();
            this.ResumeLayout(false);

        }
    }
}
