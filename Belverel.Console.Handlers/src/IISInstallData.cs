/*
 * Describes the settings of one IIS application install step and builds the designer form used to
 * edit them. IISAppInstallStepHandlerData holds scalar settings marked [Designer] plus four lists:
 * bindings, app settings and connection strings. GetLayout turns these into seven layout groups,
 * three made of rows and four made of tables that receive the lists. The list-item classes supply
 * the choices for select controls, and the binding, app setting and connection string classes are
 * the row types of the tables. In edit mode GetLayout appends blank entries to the lists, so
 * calling it changes the object's state.
 */
using Belverel.Console.Library;
using Belverel.Console.Library.Designer;
using Belverel.Console.Library.Interfaces;
using System.Collections.Generic;

namespace Belverel.Console.Handlers
{
    /// <summary>
    /// Step settings and their form layout. The defaults set on the properties and in the
    /// constructor are what a new step starts with before any values are assigned.
    /// </summary>
    public class IISAppInstallStepHandlerData : IStepDataLayout
    {
        [Designer]
        public string ApplicationName { get; set; }

        /// <summary>
        /// The default holds the literal token {{ApplicationName}}; nothing in this class replaces
        /// it with the application name.
        /// </summary>
        [Designer]
        public string AppPoolName { get; set; } = "{{ApplicationName}}AppPool";

        [Designer]
        public string AppPoolIdentity { get; set; } = "DefaultAppPoolIdentity";

        [Designer]
        public string ManagedRuntimeVersion { get; set; } = "v4.0";

        [Designer]
        public string PhysicalPath { get; set; }

        [Designer]
        public string WebAppPath { get; set; }

        [Designer]
        public string CopyFilesFrom { get; set; }

        [Designer]
        public string CopyWebConfigFrom { get; set; }

        [Designer]
        public string AppPoolIdentityUsername { get; set; }

        /// <summary>
        /// Backing field for AppPoolIdentityPassword, written only through that property's setter
        /// rule.
        /// </summary>
        private string _appPoolIdentityPassword;

        /// <summary>
        /// The setter reads AppPoolIdentityUsername at the moment of assignment, so assign the
        /// username first: while the username is null or empty, the stored password becomes null
        /// whatever is passed. For example, with username "svc" and stored "p1", setting "" keeps
        /// "p1" and setting "p2" stores "p2".
        /// </summary>
        [Designer]
        public string AppPoolIdentityPassword
        {
            get { return _appPoolIdentityPassword; }
            set { _appPoolIdentityPassword = AppPoolIdentityPasswordValue(AppPoolIdentityUsername, _appPoolIdentityPassword, value); }
        }

        [Designer]
        public string LoadUserProfile { get; set; }

        [Designer]
        public string Enable32BitAppOnWin64 { get; set; }

        [Designer]
        public string AnonymousAuthentication { get; set; }

        [Designer]
        public string WindowsAuthentication { get; set; }

        /// <summary>
        /// The default "AES" is one of the choices in the Decryption select list built in
        /// GetLayout, and the Validation default "SHA1" likewise appears in its own list.
        /// </summary>
        [Designer]
        public string Decryption { get; set; } = "AES";

        [Designer]
        public string DecryptionKey { get; set; }

        [Designer]
        public string Validation { get; set; } = "SHA1";

        [Designer]
        public string ValidationKey { get; set; }

        /// <summary>
        /// True only when both keys are non-empty; the Decryption and Validation algorithm fields
        /// are not checked.
        /// </summary>
        public bool IsMachineKeyConfigured => !string.IsNullOrEmpty(ValidationKey) && !string.IsNullOrEmpty(DecryptionKey);

        /// <summary>
        /// Each list starts empty rather than null, so GetLayout can append to it and hand it to a
        /// table group.
        /// </summary>
        public List<IISAppInstallBinding> HttpBindings { get; set; } = new List<IISAppInstallBinding>();

        public List<IISAppInstallBinding> HttpsBindings { get; set; } = new List<IISAppInstallBinding>();

        public List<IISAppInstallAppSetting> AppSettings { get; set; } = new List<IISAppInstallAppSetting>();

        public List<IISAppInstallConnectionString> ConnectionStrings { get; set; } = new List<IISAppInstallConnectionString>();

        /// <summary>
        /// Boolean settings are stored as strings from BooleanHelper.GetBoolString, the same call
        /// that builds the Value entries of IISAppInstallBoolListItems, so each default lines up
        /// with the Enabled or Disabled choice of its select list. A new step starts with user
        /// profile loading, 32-bit apps and anonymous authentication on, and Windows authentication
        /// off.
        /// </summary>
        public IISAppInstallStepHandlerData()
        {
            LoadUserProfile = BooleanHelper.GetBoolString(true);
            Enable32BitAppOnWin64 = BooleanHelper.GetBoolString(true);
            AnonymousAuthentication = BooleanHelper.GetBoolString(true);
            WindowsAuthentication = BooleanHelper.GetBoolString(false);
        }

        /// <summary>
        /// Chooses the password to store: null when there is no username, the current value when
        /// the new one is empty, and otherwise the new value.
        /// </summary>
        private string AppPoolIdentityPasswordValue(string username, string currentValue, string value)
        {
            // Without a username any password is dropped, including the one already stored; this
            // is the only way the setter clears the field.
            if (string.IsNullOrEmpty(username)) return null;
            // An empty incoming value keeps the stored password, so assigning null or "" leaves an
            // existing password in place instead of clearing it.
            if (string.IsNullOrEmpty(value)) return currentValue;
            return value;
        }

        /// <summary>
        /// Builds the form as seven groups in a fixed order. Scalar controls are created with each
        /// property's current value and keyed by nameof, so the keys follow the property names if
        /// these are renamed. Table rows use the item classes' member names as column keys with a
        /// null value, and the lists themselves are passed to the table groups.
        /// </summary>
        public DynamicLayoutGroupList GetLayout(IDataService dataService, DynamicLayoutOptions options)
        {
            // Edit mode appends one blank HTTP binding, one blank HTTPS binding, one blank
            // connection string and six blank app settings. Nothing removes them, so each further
            // call in edit mode adds another set; two calls leave twelve extra app settings. The
            // blank bindings get their Protocol here and otherwise carry the IISAppInstallBinding
            // defaults, IP "*" and SNI on.
            if (options.EditMode)
            {
                HttpBindings.Add(new IISAppInstallBinding()
                {
                    Protocol = IISAppInstallBindingProtocol.HTTP
                });

                HttpsBindings.Add(new IISAppInstallBinding()
                {
                    Protocol = IISAppInstallBindingProtocol.HTTPS
                });

                ConnectionStrings.Add(new IISAppInstallConnectionString());

                AppSettings.Add(new IISAppInstallAppSetting());
                AppSettings.Add(new IISAppInstallAppSetting());
                AppSettings.Add(new IISAppInstallAppSetting());
                AppSettings.Add(new IISAppInstallAppSetting());
                AppSettings.Add(new IISAppInstallAppSetting());
                AppSettings.Add(new IISAppInstallAppSetting());
            }

            // One instance is shared by every Enabled/Disabled select control in this layout: the
            // two authentication controls, Load User Profile, Enable 32Bit App OnWin64 and the SNI
            // column.
            var boolValues = new IISAppInstallBoolListItems();

            var websiteConfiguration = DynamicLayoutRow.FromControls(
                new DynamicLayoutControl(nameof(ApplicationName), ApplicationName) { Description = "IIS Application Name" }
            );

            var copyFilesConfiguration = DynamicLayoutRow.FromControls(
                new DynamicLayoutControl(nameof(CopyFilesFrom), CopyFilesFrom) { Description = "Copy Files From", RequiredField = false, Span = DesignerLayoutSpanEnum.Span5 },
                new DynamicLayoutControl(nameof(CopyWebConfigFrom), CopyWebConfigFrom) { Description = "Copy Web.Config From", RequiredField = false, Span = DesignerLayoutSpanEnum.Span5 }
            );

            var websiteConfiguration2 = DynamicLayoutRow.FromControls(
                new DynamicLayoutControl(nameof(PhysicalPath), PhysicalPath) { Description = "Physical Path", Span = DesignerLayoutSpanEnum.Span5 },
                new DynamicLayoutControl(nameof(WebAppPath), WebAppPath) { Description = "Web App Path", RequiredField = false, Span = DesignerLayoutSpanEnum.Span5 }
            );

            var basicAuthConfiguration = DynamicLayoutRow.FromControls(
                new DynamicLayoutControl(nameof(AnonymousAuthentication), AnonymousAuthentication) { ControlType = DesignerControlType.SelectList, Description = "Anonymous Authentication", Span = DesignerLayoutSpanEnum.Span5, ListValues = boolValues },
                new DynamicLayoutControl(nameof(WindowsAuthentication), WindowsAuthentication) { ControlType = DesignerControlType.SelectList, Description = "Windows Authentication", Span = DesignerLayoutSpanEnum.Span5, ListValues = boolValues }
            );

            // The identity choices come from IISAppInstallAppPoolUsernameListItems, whose first
            // entry matches the AppPoolIdentity default.
            var appPoolConfiguration = DynamicLayoutRow.FromControls(
                new DynamicLayoutControl(nameof(AppPoolName), AppPoolName) { Description = "AppPool Name", RequiredField = false, Span = DesignerLayoutSpanEnum.Span5 },
                new DynamicLayoutControl(nameof(AppPoolIdentity), AppPoolIdentity) { ControlType = DesignerControlType.SelectList, Description = "AppPool Identity", RequiredField = false, Span = DesignerLayoutSpanEnum.Span5, ListValues = new IISAppInstallAppPoolUsernameListItems() }
            );

            // The password control is built from the getter, so it receives the stored value,
            // which is null whenever the username was empty when the password was assigned.
            var appPoolConfiguration2 = DynamicLayoutRow.FromControls(
               new DynamicLayoutControl(nameof(AppPoolIdentityUsername), AppPoolIdentityUsername) { Description = "AppPool Identity Username", RequiredField = false, Span = DesignerLayoutSpanEnum.Span5 },
               new DynamicLayoutControl(nameof(AppPoolIdentityPassword), AppPoolIdentityPassword) { ControlType = DesignerControlType.Password, Description = "AppPool Identity Password", RequiredField = false, Span = DesignerLayoutSpanEnum.Span5 }
           );

            // The runtime list offers "No CLR" and "v4.0"; the property default "v4.0" matches the
            // second entry.
            var appPoolConfiguration3 = DynamicLayoutRow.FromControls(
                new DynamicLayoutControl(nameof(ManagedRuntimeVersion), ManagedRuntimeVersion) { ControlType = DesignerControlType.SelectList, Description = "AppPool Managed Runtime Version", Span = DesignerLayoutSpanEnum.Span5, ListValues = new IISAppInstallManagedRuntimeVersionListItems() },
                new DynamicLayoutControl(nameof(LoadUserProfile), LoadUserProfile) { ControlType = DesignerControlType.SelectList, Description = "Load User Profile", Span = DesignerLayoutSpanEnum.Span5, ListValues = boolValues }
            );

            var appPoolConfiguration4 = DynamicLayoutRow.FromControls(
                new DynamicLayoutControl(nameof(Enable32BitAppOnWin64), Enable32BitAppOnWin64) { ControlType = DesignerControlType.SelectList, Description = "Enable 32Bit App OnWin64", Span = DesignerLayoutSpanEnum.Span5, ListValues = boolValues }
            );

            // Each machine key row pairs an algorithm select list (Span1) with a wide key field
            // (Span9); IsMachineKeyConfigured looks only at the two key fields.
            var machineKeyConfiguration = DynamicLayoutRow.FromControls(
                new DynamicLayoutControl(nameof(Decryption), Decryption)
                {
                    ControlType = DesignerControlType.SelectList,
                    Description = "Decryption",
                    Span = DesignerLayoutSpanEnum.Span1,
                    ListValues = DesignerListCollection.FromString(new string[] { "Auto", "AES", "3DES" })
                },
                new DynamicLayoutControl(nameof(DecryptionKey), DecryptionKey) { Description = "Decryption Key", Span = DesignerLayoutSpanEnum.Span9 }
            );

            var machineKeyConfiguration2 = DynamicLayoutRow.FromControls(
                new DynamicLayoutControl(nameof(Validation), Validation)
                {
                    ControlType = DesignerControlType.SelectList,
                    Description = "Validation",
                    Span = DesignerLayoutSpanEnum.Span1,
                    ListValues = DesignerListCollection.FromString(new string[] { "AES", "SHA1", "MD5", "TripleDES", "HMACSHA256", "HMACSHA384", "HMACSHA512" })
                },
                new DynamicLayoutControl(nameof(ValidationKey), ValidationKey) { Description = "Validation Key", Span = DesignerLayoutSpanEnum.Span9 }
            );

            // Column set passed to the HTTP Bindings table group below: IP address, port and host
            // header only, with no certificate or SNI columns.
            var httpsConfiguration = DynamicLayoutRow.FromControls(
                new DynamicLayoutControl(nameof(IISAppInstallBinding.IPAddress), (string)null) { Description = "IP Address", Span = DesignerLayoutSpanEnum.Span1, ShowStringBuilder = false },
                new DynamicLayoutControl(nameof(IISAppInstallBinding.TCPPort), (string)null) { Description = "TCP Port", Span = DesignerLayoutSpanEnum.Span1, ShowStringBuilder = false },
                new DynamicLayoutControl(nameof(IISAppInstallBinding.HostHeader), (string)null) { Description = "Host Header", Span = DesignerLayoutSpanEnum.Span7 }
            );

            // Column set passed to the HTTPS Bindings table group: it adds Certificate Thumbprint
            // and an SNI select that reuses the Enabled/Disabled choices.
            var httpBindings = DynamicLayoutRow.FromControls(
                new DynamicLayoutControl(nameof(IISAppInstallBinding.IPAddress), (string)null) { Description = "IP Address", Span = DesignerLayoutSpanEnum.Span1, ShowStringBuilder = false },
                new DynamicLayoutControl(nameof(IISAppInstallBinding.TCPPort), (string)null) { Description = "TCP Port", Span = DesignerLayoutSpanEnum.Span1, ShowStringBuilder = false },
                new DynamicLayoutControl(nameof(IISAppInstallBinding.HostHeader), (string)null) { Description = "Host Header", Span = DesignerLayoutSpanEnum.Span2 },
                new DynamicLayoutControl(nameof(IISAppInstallBinding.CertificateThumbprint), (string)null) { Description = "Certificate Thumbprint", Span = DesignerLayoutSpanEnum.Span2 },
                new DynamicLayoutControl(nameof(IISAppInstallBinding.SniEnabled), (string)null) { ControlType = DesignerControlType.SelectList, Description = "SNI", Span = DesignerLayoutSpanEnum.Span1, ListValues = boolValues }
            );

            // nameof(IISAppInstallAppSetting.Name) yields just "Name", the same key that nameof
            // would give for IISAppInstallConnectionString.Name.
            var connectionStrings = DynamicLayoutRow.FromControls(
                new DynamicLayoutControl(nameof(IISAppInstallAppSetting.Name), (string)null) { Description = "Name", Span = DesignerLayoutSpanEnum.Span2, ShowStringBuilder = false },
                new DynamicLayoutControl(nameof(IISAppInstallConnectionString.Provider), (string)null) { Description = "Provider", Span = DesignerLayoutSpanEnum.Span1, ShowStringBuilder = false },
                new DynamicLayoutControl(nameof(IISAppInstallConnectionString.ConnectionString), (string)null) { Description = "Connection String", Span = DesignerLayoutSpanEnum.Span6 }
            );

            var appSettings = DynamicLayoutRow.FromControls(
                new DynamicLayoutControl(nameof(IISAppInstallAppSetting.Name), (string)null) { Description = "Name", Span = DesignerLayoutSpanEnum.Span2, ShowStringBuilder = false },
                new DynamicLayoutControl(nameof(IISAppInstallAppSetting.Value), (string)null) { Description = "Value", Span = DesignerLayoutSpanEnum.Span8 }
            );

            // Group order sets the form order. The first string of each table group equals the
            // name of the list property it receives, for example "HttpBindings" with HttpBindings.
            // The HTTP table gets the three-column row, and the HTTPS table gets the five-column
            // row.
            return new DynamicLayoutGroupList(new DynamicLayoutGroup[] {
                new DynamicLayoutGroup(websiteConfiguration, copyFilesConfiguration, websiteConfiguration2, basicAuthConfiguration) { Title = "Website Configuration", Description = "Configure IIS Web Application" },
                new DynamicLayoutGroup(appPoolConfiguration, appPoolConfiguration2, appPoolConfiguration3, appPoolConfiguration4) { Title = "AppPool Configuration", Description = "Configure IIS AppPool" },
                new DynamicLayoutGroup(machineKeyConfiguration, machineKeyConfiguration2) { Title = "Machine Key Configuration" },
                new DynamicLayoutTableGroup("HttpBindings", httpsConfiguration, HttpBindings) { Title = "HTTP Bindings", Description = "IIS Application Bindings" },
                new DynamicLayoutTableGroup("HttpsBindings", httpBindings, HttpsBindings) { Title = "HTTPS Bindings", Description = "IIS Application Bindings" },
                new DynamicLayoutTableGroup("ConnectionStrings", connectionStrings, ConnectionStrings) { Title = "Connection Strings", Description = "ASP.NET Web.config Connection Strings" },
                new DynamicLayoutTableGroup("AppSettings", appSettings, AppSettings) { Title = "App Settings", Description = "ASP.NET Web.config App Settings" }
            });
        }
    }

    /// <summary>
    /// Enabled/Disabled choices whose values are BooleanHelper strings, matching how the boolean
    /// settings and SniEnabled are stored.
    /// </summary>
    public class IISAppInstallBoolListItems : DesignerListCollection
    {
        public IISAppInstallBoolListItems()
        {
            Add(new DesignerListItem() { Value = BooleanHelper.GetBoolString(true), Text = "Enabled" });
            Add(new DesignerListItem() { Value = BooleanHelper.GetBoolString(false), Text = "Disabled" });
        }
    }

    /// <summary>
    /// Value and Text are the same string in each entry, so the stored runtime version is exactly
    /// the text shown.
    /// </summary>
    public class IISAppInstallManagedRuntimeVersionListItems : DesignerListCollection
    {
        public IISAppInstallManagedRuntimeVersionListItems()
        {
            Add(new DesignerListItem() { Value = "No CLR", Text = "No CLR" });
            Add(new DesignerListItem() { Value = "v4.0", Text = "v4.0" });
        }
    }

    /// <summary>
    /// Identity choices stored verbatim in AppPoolIdentity. The doubled backslashes are C# escapes,
    /// so each value holds a single backslash, as in NT AUTHORITY\NETWORK SERVICE.
    /// </summary>
    public class IISAppInstallAppPoolUsernameListItems : DesignerListCollection
    {
        public IISAppInstallAppPoolUsernameListItems()
        {
            Add(new DesignerListItem() { Value = "DefaultAppPoolIdentity", Text = "DefaultAppPoolIdentity" });
            Add(new DesignerListItem() { Value = "SpecificUser", Text = "SpecificUser" });
            Add(new DesignerListItem() { Value = "NT AUTHORITY\\NETWORK SERVICE", Text = "NT AUTHORITY\\NETWORK SERVICE" });
            Add(new DesignerListItem() { Value = "NT AUTHORITY\\LOCAL SERVICE", Text = "NT AUTHORITY\\LOCAL SERVICE" });
            Add(new DesignerListItem() { Value = "NT AUTHORITY\\LOCAL SYSTEM", Text = "NT AUTHORITY\\LOCAL SYSTEM" });
        }
    }

    /// <summary>
    /// One IIS binding row. GetLayout sets Protocol when it adds blank entries, and the table
    /// columns edit the remaining string fields.
    /// </summary>
    public class IISAppInstallBinding
    {
        public IISAppInstallBindingProtocol Protocol { get; set; }

        /// <summary>
        /// Defaults to "*", the IIS wildcard for all addresses, which becomes the address part of
        /// BindingInformation, as in "*:443:".
        /// </summary>
        public string IPAddress { get; set; } = "*";

        public string TCPPort { get; set; }

        public string HostHeader { get; set; }

        public string CertificateThumbprint { get; set; }

        public string SniEnabled { get; set; }

        /// <summary>
        /// SNI starts on for every new binding, including HTTP entries, whose table shows no SNI
        /// column.
        /// </summary>
        public IISAppInstallBinding()
        {
            SniEnabled = BooleanHelper.GetBoolString(true);
        }

        /// <summary>
        /// Builds the "address:port:host" binding string. For example, the defaults with TCPPort
        /// "80" and no HostHeader give "*:80:". A null TCPPort leaves that part empty,
        /// giving "*::".
        /// </summary>
        public string BindingInformation => IPAddress + ":" + TCPPort + ":" + (HostHeader ?? "");
    }

    /// <summary>
    /// Name/value pair edited as one row of the App Settings table, with no checks on either string
    /// here.
    /// </summary>
    public class IISAppInstallAppSetting
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }

    /// <summary>
    /// One row of the Connection Strings table: name, provider and connection string text, all free
    /// strings with no checks here.
    /// </summary>
    public class IISAppInstallConnectionString
    {
        public string Name { get; set; }

        public string Provider { get; set; }

        public string ConnectionString { get; set; }
    }
}
