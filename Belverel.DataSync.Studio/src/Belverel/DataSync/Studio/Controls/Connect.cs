/*
 * Builds the list of data-source providers and lets the user pick and configure one. Setup scans
 * the DLLs next to this assembly and records each exported, non-abstract type that implements
 * IDataSourceSetup or IDataSourceReader as a ProviderDetail in the master providers list. The
 * toolbar filter commands and the search box each rebuild listProviders.Items from that master
 * list. Selecting an item shows that provider's setup UI in panel1. OK validates the provider,
 * saves its cache-marked property values to the recent settings and closes the parent FConnect.
 * The constructor runs Setup before Load raises the first filter command, so the list is empty
 * until Load.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ActiproSoftware.UIStudio.Bar;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Providers;
using Belverel.DataSync.Studio.Classes;
using Belverel.DataSync.Studio.Extensions;
using Belverel.DataSync.Studio.Properties;

namespace Belverel.DataSync.Studio.Controls
{
    public partial class Connect : UserControl
    {
        /// <summary>
        /// One manager is shared by every ProviderDetail and by buttonOK_Click, so values saved on
        /// OK can be read by any provider. It wraps Global.Instance.RecentProviderSettings.
        /// </summary>
        private readonly RecentSettingsManager RecentSettings = new RecentSettingsManager(Global.Instance.RecentProviderSettings);

        /// <summary>
        /// Master list of discovered providers; only Setup fills it. The filters copy entries from
        /// it into listProviders.Items and never remove anything from it.
        /// </summary>
        private List<ProviderDetail> providers = new List<ProviderDetail>();

        public Connect()
        {
            InitializeComponent();

            Load += Connect_Load;

            // Setup runs here, after InitializeComponent has created listProviders, and before the
            // control is shown; the list box itself is filled only when Load picks a filter.
            Setup();
        }

        void Connect_Load(object sender, EventArgs e)
        {
            // forceAll is false, so the first view is Favourites when at least one provider is
            // marked favourite, and All otherwise.
            SetTab(false);
        }

        private void SetTab(bool forceAll)
        {
            //Set Filter Tab Here
            if (providers.Where(x => x.Favourite).Count() > 0 && !forceAll)
            {
                // Command keys take the form "Category.Name", the same strings that
                // barManager1_CommandClick switches on through e.Command.FullName.
                var command = barManager1.Commands["Navigation.Favourites"];
                barManager1.RaiseCommand(command);
                return;
            }

            var command2 = barManager1.Commands["Navigation.All"];
            barManager1.RaiseCommand(command2);

        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // With the designer height of 441, the lower line falls at y=383, which is the bottom
            // of panel3 (56 + 327). The upper line at y=55 sits just above panel3. The vertical
            // line is drawn one pixel right of the provider list, at x=505 for a list width of
            // 504.
            e.Graphics.DrawLine(Pens.Silver, 0, Height - 58, Width, Height - 58);
            e.Graphics.DrawLine(Pens.Silver, 0, 55, Width, 55);
            e.Graphics.DrawLine(Pens.Silver, listProviders.Width + 1, 55, listProviders.Width + 1, Height - 58);
        }

        /// <summary>
        /// Each access casts Parent again, so the cast throws if the parent is some other control
        /// type. When there is no parent, each access builds a new FConnect.
        /// </summary>
        private FConnect Window
        {
            get
            {
                FConnect w = (FConnect)Parent;
                if (w == null)
                {
                    w = new FConnect();
                }
                return w;
            }
        }

        /// <summary>
        /// The debugger steps over this method rather than into it.
        /// </summary>
        [DebuggerStepThrough]
        private void Setup()
        {
            // Both lists are cleared first because the method runs again after the add-in manager
            // closes.
            providers.Clear();
            listProviders.Items.Clear();
            // This value replaces the item height of 72 set in the designer.
            listProviders.ItemHeight = 54;

            // The search looks in the folder of the assembly that contains this control, not in
            // the current working directory.
            string folder = Path.GetDirectoryName(GetType().Assembly.Location);
            var providerFiles = Directory.GetFiles(folder, "*.dll");

            // Exists compares these names case-insensitively. Any DLL listed here is skipped
            // without being loaded.
            var ignorableAssemblies = new[]{
                    "ActiproSoftware.Shared.Net20.dll",
                    "ActiproSoftware.SyntaxEditor.Net20.dll",
                    "ActiproSoftware.SyntaxEditor.Addons.DotNet.Net20.dll",
                    "ActiproSoftware.UIStudio.Bar.Net20.dll",
                    "ActiproSoftware.UIStudio.Dock.Net20.dll",
                    "ActiproSoftware.UIStudio.NavigationBar.Net20.dll",
                    "ActiproSoftware.WinUICore.Net20.dll",
                    "Belverel.DataSync.Synchronization.dll",
                    "Belverel.DataSync.dll",
                    "EffiProz.dll",
                    "ICSharpCode.SharpZipLib.dll",
                    "Independentsoft.Exchange.dll",
                    "Microsoft.SharePoint.Client.dll",
                    "Microsoft.SharePoint.Client.Runtime.dll",
                    "Microsoft.Win32.TaskScheduler.dll",
                    "Microsoft.WindowsAzure.StorageClient.dll",
                    "microsoft.xrm.sdk.dll",
                    "SeriousBit.Licensing.dll"
                    };

            foreach (string assemblyFile in providerFiles)
            {
                string assemblyFilename = Path.GetFileName(assemblyFile);
                // The message is reset for each file, so errors from one assembly don't carry into
                // the log entry of the next.
                string assemblyMessage = String.Empty;
                if (!Exists(ignorableAssemblies, assemblyFilename))
                {
                    try
                    {
                        //Don't Load From Here As It Fails Webservice Type Definitions.
                        var asm = System.Reflection.Assembly.LoadFile(assemblyFile);
                        // Only public types are examined, so non-public provider classes are never
                        // found.
                        foreach (Type t in asm.GetExportedTypes())
                        {
                            if (!t.IsAbstract)
                            {
                                // GetInterface matches the interface by its simple name. A type
                                // that implements IDataSourceSetup is recorded with hasOwnConfig
                                // true and is never tested for IDataSourceReader. A type that
                                // implements neither interface is skipped.
                                if (t.GetInterface("IDataSourceSetup") != null)
                                {
                                    // A ProviderIgnoreAttribute declared on the class itself
                                    // (inherit is false) keeps the type out of the list.
                                    var ignoreClassAttributes =
                                        t.GetCustomAttributes(typeof(ProviderIgnoreAttribute), false);
                                    if (ignoreClassAttributes.Length <= 0)
                                    {
                                        providers.Add(
                                            new ProviderDetail
                                            {
                                                RecentSettings = RecentSettings,
                                                assemblyFileName = assemblyFile,
                                                className = t.FullName,
                                                hasOwnConfig = true,
                                                SortKey = GetSortKey(t)
                                            });
                                    }
                                }
                                else if (t.GetInterface("IDataSourceReader") != null)
                                {
                                    var ignoreClassAttributes = t.GetCustomAttributes(typeof(ProviderIgnoreAttribute),
                                                                                      false);
                                    if (ignoreClassAttributes.Length <= 0)
                                    {
                                        providers.Add(
                                            new ProviderDetail
                                            {
                                                RecentSettings = RecentSettings,
                                                assemblyFileName = assemblyFile,
                                                className = t.FullName,
                                                hasOwnConfig = false,
                                                SortKey = GetSortKey(t)
                                            });
                                    }
                                }
                            }
                        }
                    }
                    catch (ReflectionTypeLoadException ex)
                    {
                        // The log text is the outer message followed by one line per loader
                        // exception, each prefixed with "   --".
                        assemblyMessage = ex.Message;

                        foreach (var recordException in ex.LoaderExceptions)
                        {
                            assemblyMessage += Environment.NewLine + "   --" + recordException.Message;
                        }

                        // After logging, the loop moves on to the next file. Providers already
                        // added from this file stay in the list.
                        Program.LogApplicationMessage(string.Format("Error Loading Assembly '{0}'\r\n\r\n - {1}", assemblyFilename, assemblyMessage));
                    }
                    catch (BadImageFormatException exception)
                    {
                        // These load failures are logged in full. Any exception type not caught
                        // here escapes Setup and, on the first run, the constructor.
                        Program.LogApplicationException(exception);
                    }
                    catch (FileLoadException exception)
                    {
                        Program.LogApplicationException(exception);
                    }
                    catch (System.Security.SecurityException exception)
                    {
                        Program.LogApplicationException(exception);
                    }
                }
            }

            providers.Sort(CompareProviderDetails);
            // This second sort sets the final order, with higher SortKey first. For example, keys
            // 10, 0, 5 end up as 10, 5, 0.
            providers.Sort(CompareProviderDetailsSortKey);
        }

        /// <summary>
        /// Reads only a ProviderInfoAttribute declared directly on the type. Without one the key is
        /// 0, so such providers sort after any with a positive key and before any with a negative
        /// one.
        /// </summary>
        private int GetSortKey(Type t)
        {
            var attr = (ProviderInfoAttribute[])t.GetCustomAttributes(typeof(ProviderInfoAttribute), false);
            if (attr.Length > 0)
            {
                return attr[0].SortKey;
            }

            return 0;
        }

        /// <summary>
        /// Uses an ordinal, case-insensitive match, so "MICROSOFT.XRM.SDK.DLL" matches
        /// "microsoft.xrm.sdk.dll".
        /// </summary>
        private bool Exists(string[] items, string name)
        {
            foreach (var item in items)
            {
                if (item.Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            Window.DialogResult = DialogResult.Cancel;
            Window.Close();
        }

        private void listProviders_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The previous provider's setup UI is removed first. When the list has just been
            // cleared (SelectedIndex is -1), panel1 stays empty.
            panel1.Controls.Clear();
            var item = listProviders.SelectedIndex >= 0 ? (ProviderDetail)listProviders.Items[listProviders.SelectedIndex] : null;
            if (item != null)
            {
                item.DisplaySetupUI(panel1);
            }
        }

        /// <summary>
        /// Needs a selected item. With SelectedIndex at -1 the Items indexer throws before the null
        /// check is reached.
        /// </summary>
        public IDataSourceReader GetDataSourceReader()
        {
            var item = (ProviderDetail)listProviders.Items[listProviders.SelectedIndex];
            if (item != null)
            {
                return item.GetDataSourceReader();
            }

            throw new ArgumentException("Cannot return IDataSourceReader Instance.");
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            // The finally block restores the default cursor even if Validate or the window calls
            // throw.
            Cursor = Cursors.WaitCursor;
            try
            {
                var item = listProviders.SelectedIndex >= 0 ? (ProviderDetail)listProviders.Items[listProviders.SelectedIndex] : null;
                if (item != null)
                {
                    // When validation fails, a message box is shown and the dialog stays open with
                    // its current settings.
                    if (item.Validate())
                    {
                        //Save Recent Settings
                        try
                        {

                            // Every public property of the provider's live instance is checked. A
                            // property carrying exactly one ProviderCacheSettingAttribute
                            // (inherited ones count) with a non-empty Name has its non-null value
                            // saved under that Name.
                            var propertyInfos = item.ActualInstance.GetType().GetProperties();

                            foreach (var propertyInfo in propertyInfos)
                            {
                                var attributes = propertyInfo.GetCustomAttributes(typeof(ProviderCacheSettingAttribute), true);

                                if (attributes != null && attributes.Length == 1)
                                {
                                    var key = ((ProviderCacheSettingAttribute)attributes[0]).Name;

                                    if (!string.IsNullOrEmpty(key))
                                    {
                                        var value = propertyInfo.GetValue(item.ActualInstance, null);

                                        if (value != null)
                                        {
                                            RecentSettings.SaveSetting(key, value);
                                        }
                                    }
                                }
                            }
                        }
                        catch
                        {
                        }

                        // The dialog closes with OK whether or not saving the settings threw,
                        // because the empty catch above swallows those errors.
                        Window.DialogResult = DialogResult.OK;
                        Window.Close();
                    }
                    else
                    {
                        MessageBox.Show(this, "This provider reports that some configuration is invalid.", Resources.ApplicationName,
                                        MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                }
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        private static int CompareProviderDetails(ProviderDetail o1, ProviderDetail o2)
        {
            // Uses a culture-sensitive string comparison of the titles.
            return o1.Title.CompareTo(o2.Title);
        }

        private static int CompareProviderDetailsSortKey(ProviderDetail o1, ProviderDetail o2)
        {
            // The operands are reversed, which gives descending SortKey order.
            return o2.SortKey.CompareTo(o1.SortKey);
        }

        private void addDataSourceButton_Click(object sender, EventArgs e)
        {
            var addInManager = new FAddInManager();
            addInManager.StartPosition = FormStartPosition.CenterScreen;
            // The add-in manager opens modeless, so this dialog stays usable. The close handler is
            // attached after Show, but it still runs because closing needs a user action.
            addInManager.Show();
            addInManager.FormClosed += addInManager_FormClosed;
        }

        void addInManager_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Setup rescans the folder so added or removed provider DLLs show up. SetTab(true)
            // then forces the All view, even when favourites exist.
            Setup();
            SetTab(true);
        }

        private void barManager1_CommandClick(object sender, BarCommandLinkEventArgs e)
        {
            // Picking a filter discards any search text and restores the placeholder.
            ResetSerchBox();

            panel1.Controls.Clear();
            listProviders.Items.Clear();
            // Each group filter compares the group name case-insensitively. Favourites filters on
            // the flag. Any other command, including All, lists every provider.
            switch (e.Command.FullName)
            {
                case "Navigation.SQL":
                    foreach (var provider in Providers("sql"))
                        listProviders.Items.Add(provider);
                    break;
                case "Navigation.SharePoint":
                    foreach (var provider in Providers("sharepoint"))
                        listProviders.Items.Add(provider);
                    break;
                case "Navigation.CRM":
                    foreach (var provider in Providers("CRM"))
                        listProviders.Items.Add(provider);
                    break;
                case "Navigation.TextFiles":
                    foreach (var provider in Providers("Text"))
                        listProviders.Items.Add(provider);
                    break;
                case "Navigation.Favourites":
                    foreach (var provider in providers.Where(x => x.Favourite))
                        listProviders.Items.Add(provider);
                    break;
                default:
                    foreach (var provider in providers)
                        listProviders.Items.Add(provider);
                    break;
            }

            if (listProviders.Items.Count > 0)
            {
                // Selecting the first item raises SelectedIndexChanged, which loads that
                // provider's setup UI into panel1.
                listProviders.SelectedIndex = 0;
            }
        }

        private IEnumerable<ProviderDetail> Providers(string group)
        {
            // ToList takes a snapshot, so the returned sequence doesn't change if providers is
            // rebuilt later.
            return providers.Where(x => x.Group.Equals(@group, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        private void textBox1_KeyUp(object sender, KeyEventArgs e)
        {
            // The filter runs on every key release, using lowercased text. Empty text matches
            // every provider, because Contains("") is true.
            var text = textBox1.Text.ToLower();

            // Each command is cast to IBarCheckableCommand. All is checked only when the search
            // text is empty, and every other command is unchecked.
            foreach (IBarCheckableCommand command in barManager1.Commands)
            {
                if (command.FullName == "Navigation.All" && String.IsNullOrEmpty(text))
                {
                    command.Checked = true;
                }
                else
                {
                    command.Checked = false;
                }
            }

            panel1.Controls.Clear();
            listProviders.Items.Clear();

            // Title matches are listed first, then description-only matches are appended without
            // duplicates. For "sql", a provider titled "SQL Server" comes before one that only
            // mentions SQL in its description.
            foreach (var provider in providers.Where(x => (x.Title ?? string.Empty).ToLower().Contains(text)))
            {
                listProviders.Items.Add(provider);
            }

            foreach (var provider in providers.Where(x => (x.Description ?? string.Empty).ToLower().Contains(text)))
            {
                if (!listProviders.Items.Contains(provider))
                {
                    listProviders.Items.Add(provider);
                }
            }

            if (listProviders.Items.Count > 0)
            {
                listProviders.SelectedIndex = 0;
            }

        }

        private void textBox1_Enter(object sender, EventArgs e)
        {
            // Clears the placeholder on focus. A search the user actually typed as "search" is
            // cleared the same way.
            if (textBox1.Text == "search")
                textBox1.Clear();

            // Replaces the italic placeholder font with the regular style and black text for
            // typing.
            var newfont = new Font(textBox1.Font.FontFamily, textBox1.Font.Size);
            {
                textBox1.Font = newfont;
                textBox1.ForeColor = Color.Black;
            }
        }

        private void textBox1_Leave(object sender, EventArgs e)
        {
            //If nothing is there add the Search
            if (String.IsNullOrEmpty(textBox1.Text))
            {
                // An empty box gets the placeholder back when focus leaves it.
                ResetSerchBox();
            }
        }

        private void ResetSerchBox()
        {
            var newfont = new Font(textBox1.Font.FontFamily, textBox1.Font.Size, FontStyle.Italic);
            {
                if (textBox1.Focused)
                {
                    // Focus is moved away first. Enter fires only when the box gains focus, so a
                    // placeholder left in a focused box would not be cleared, and typing would
                    // append to it.
                    panel2.Focus();
                }
                textBox1.Text = "search";
                textBox1.Font = newfont;
                textBox1.ForeColor = Color.Silver;
            }
        }

        /// <summary>
        /// Hover feedback applies only to the unfocused placeholder. Gray on mouse enter and Silver
        /// on mouse leave restore its resting colour.
        /// </summary>
        private void textBox1_MouseEnter(object sender, EventArgs e)
        {
            if (textBox1.Text == "search")
            {
                if (!textBox1.Focused)
                {
                    textBox1.ForeColor = Color.Gray;
                }
            }
        }

        private void textBox1_MouseLeave(object sender, EventArgs e)
        {
            if (textBox1.Text == "search")
            {
                if (!textBox1.Focused)
                {
                    textBox1.ForeColor = Color.Silver;
                }
            }
        }

        private void panel4_Paint(object sender, PaintEventArgs e)
        {
            // Draws a rectangle with corner radius 5, inset by one pixel inside the clip
            // rectangle. On a full repaint of the 200x34 panel this is (1, 1, 198, 32). On a
            // partial repaint the shape follows the invalidated area instead.
            e.Graphics.FillRoundedRectangle(Brushes.White, new Rectangle(e.ClipRectangle.X + 1, e.ClipRectangle.Y + 1, e.ClipRectangle.Width - 2, e.ClipRectangle.Height - 2), 5);
            
            e.Graphics.DrawRoundedRectangle(Pens.Silver, new Rectangle(e.ClipRectangle.X + 1, e.ClipRectangle.Y + 1, e.ClipRectangle.Width - 2, e.ClipRectangle.Height - 2), 5);
        }
    }
}
