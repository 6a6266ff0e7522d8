/*
 * A modal dialog for choosing a data source from one of two trees. The first tree lists the
 * provider catalog, grouped under display names taken from _groups. The second lists saved
 * registry connections, grouped by provider type. Selecting a node builds the provider's reader by
 * reflection and hands it the shared services. It then loads the reader's settings from the
 * registry or from cached property values, and shows either the provider's own setup UI or a
 * generic parameters control. _selectionPanel.Tag holds the setup interface or the reader for the
 * current selection, and selection, validation, saving and GetActiveReader all read it. OK and
 * Connect validate the selection, save the cached properties, set IsModified and close the dialog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Belverel.DataSync;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Providers;

internal sealed class SettingsForm : Form
{
    /// <summary>
    /// Index 1 in the image list built by SetupComponents, which is the second file named there.
    /// </summary>
    private const int ConnectorImageIndex = 1;

    private IContainer components;
    private Button _cancelButton;
    private Button _connectButton;
    private SplitContainer _splitContainer;
    private Panel _selectionPanel;
    private TabControl _tabControl;
    private TabPage _connectorsTabPage;
    private FieldSelectorControl _connectorPicker1;
    private TabPage _registryTabPage;
    private FieldSelectorControl _registryConnectorPicker1;
    private Button _okButton;
    private TextBox _labelDescription;

    /// <summary>
    /// Stores values of properties marked with ProviderCacheSettingAttribute. It is read when a
    /// catalog node is selected and written by ApplySettings. It is built with the application's
    /// informational version.
    /// </summary>
    readonly XmlSettingsStore _providerCache = new XmlSettingsStore(AppContext.GetCurrent().GetAssemblyInformationalVersion());
    /// <summary>
    /// Maps a group key to the text shown for it, ignoring case. SetupComponents adds any catalog
    /// group that is missing here, mapped to itself. The registry tree uses the same map for the
    /// labels of its group nodes.
    /// </summary>
    private IDictionary<string, string> _groups = new Dictionary<string, string> (StringComparer.OrdinalIgnoreCase)
        {
            { "AdoNet", "SQL Server"},
            { "Text", "Text"},
            { "SqlAzure", "SQL Azure"},
            { "Web", "Web Based"},
            { "XML", "XML Document"},
            { "Excel", "Excel"},
            { "Access", "Access"},
            { "Fixed", "Fixed Format"},
            { "OleDb", "OLE DB"},
            { "Text Files", "Text Files" },
            { "Expressions", "Expressions" },
            { "Json", "Json" },
            { "Java", "Java" },
            { "Ambiguous", "Ambiguous" }
        };
    public SettingsForm()
    {
        // The controls must exist before SetupComponents wires their events and fills the trees.
        InitializeComponent();
        SetupComponents();
    }

    /// <summary>
    /// OnOkButton sets this to false and ConnectButtonClicked sets it to true before the dialog
    /// closes.
    /// </summary>
    bool _isModified;

    public bool IsModified
    {
        get { return _isModified; }
        set { _isModified = value; }
    }

    /// <summary>
    /// These properties fetch from the SyncSettings instance on every read and keep nothing in the
    /// form.
    /// </summary>
    private IDataSourceRegistryProvider RegistryProvider
    {
        get { return SyncSettings.GetInstance().GetRegistryProvider(); }
    }
    private IDataSourceSecurityService SecurityProvider
    {
        get { return SyncSettings.GetInstance().GetSecurityService(); }
    }
    private Belverel.DataSync.TokenStore.ITokenStoreService TokenStoreService
    {
        get { return SyncSettings.GetInstance().GetTokenStore(); }
    }
    private IValueStoreService ValueStoreService
    {
        get { return SyncSettings.GetInstance().GetValueStore(); }
    }
    private List<ProjectProperty> ProjectProperties
    {
        get { return SyncSettings.GetInstance().GetProjectProperties(); }
    }

    private TreeView ConnectorSelectorTree
    {
        get { return this._connectorPicker1.GetFieldTree(); }
    }
    private CueTextBox ConnectorSelectorSearch
    {
        get { return _connectorPicker1.GetSearchBox(); }
    }

    private TreeView RegistryConnectorSelectorTree
    {
        get { return this._registryConnectorPicker1.GetFieldTree(); }
    }

    private CueTextBox RegistryConnectorSearch
    {
        get { return this._registryConnectorPicker1.GetSearchBox(); }
    }

    // Create Tree and Images
    // Populate with available inbuilt providers..

    void SetupComponents()
    {
        FormStyler.ScaleForm(this);
        FormStyler.FitTool(this);

        // The scale factor is the DPI relative to 96. For example, at 144 DPI the images are
        // scaled by 1.5. The index is 0 for the first file and 1 for the second.
        ImageList imageSet = ImageListLoader.LoadImageList(new[] { "projectdb.png", "connector.png" }, DeviceDpi / 96f);

        _labelDescription.Visible = false;
        _labelDescription.Text = string.Empty;

        // Both buttons stay disabled until a node with usable settings is selected.
        _connectButton.Enabled = false;
        _okButton.Enabled = false;

        // Hook Up search..
        ConnectorSelectorSearch.Cue = @"Search connectors... (Ctrl+F)";
        ConnectorSelectorSearch.TextChanged += ConnectorSearchTextChanged;

        RegistryConnectorSearch.Cue = @"Search connectors... (Ctrl+F)";
        RegistryConnectorSearch.TextChanged += RegistryTextBoxSearchOnTextChanged;

        // The second tab takes the registry provider's title when it has one, and otherwise keeps
        // its designer text.
        if (!string.IsNullOrEmpty(RegistryProvider.Title))
        {
            _tabControl.TabPages[1].Text = RegistryProvider.Title;
        }

        // Every catalog group gets a tree node, including groups with no entry in _groups. Keys
        // are matched ignoring case, so a differently cased duplicate is not added.
        foreach (var key in ProviderCatalog.GetProvidersByGroup().Keys)
        {
            if (!_groups.ContainsKey(key))
            {
                _groups.Add(key, key);
            }
        }

        // Setup Providers
        foreach (var key in _groups.Keys)
            SetupGroups(ProviderCatalog.GetProvidersByGroup(), _groups[key], key);

        // Load up the Items...
        foreach (var item in RegistryProvider.Items.Values)
        {
            // Each registry item becomes a leaf under its provider type, and the group and type
            // nodes are created as needed.
            SetupRegistryConnectionItem(item.Key, item);
        }

        // Both trees share one image list and one selection handler. Sort orders them by node text
        // after filling, which overrides the ordering SetupGroups applied.
        ConnectorSelectorTree.ImageList = imageSet;
        ConnectorSelectorTree.AfterSelect += ConnectorSelectorTreeOnAfterSelect;
        ConnectorSelectorTree.Sort();

        RegistryConnectorSelectorTree.ImageList = imageSet;
        RegistryConnectorSelectorTree.AfterSelect += ConnectorSelectorTreeOnAfterSelect;
        RegistryConnectorSelectorTree.Sort();
    }

    private void ConnectorSearchTextChanged(object sender, EventArgs e)
    {
        // The search is lowercased here, and FilterTree lowercases the node text and tooltips it
        // compares against, so matching ignores case.
        var search = ConnectorSelectorSearch.Text.ToLower();

        FilterTree(search, ConnectorSelectorTree.Nodes);
    }

    private void RegistryTextBoxSearchOnTextChanged(object sender, EventArgs e)
    {
        var search = RegistryConnectorSearch.Text.ToLower();

        FilterTree(search, RegistryConnectorSelectorTree.Nodes);
    }

    /// <summary>
    /// Non-matching nodes are greyed, not removed. A match recolours the node and all its
    /// ancestors. Each node is coloured before its children are visited, so a matching child
    /// restores a parent that was just greyed. For example, searching for "x" greys group "G", and
    /// then its child "Box" turns "G" back. An empty search restores every node.
    /// </summary>
    private void FilterTree(string search, TreeNodeCollection nodes)
    {
        if (nodes != null)
        {
            foreach (TreeNode node in nodes)
            {
                if (node != null)
                {
                    if (search.Length == 0 || node.Text.ToLower().Contains(search) || node.ToolTipText.ToLower().Contains(search))
                    {
                        node.ForeColor = SystemColors.ControlText;
                        TreeNode parent = node;
                        while ((parent = parent.Parent) != null)
                        {
                            parent.ForeColor = SystemColors.ControlText;
                        }
                    }
                    else
                    {
                        node.ForeColor = Color.LightGray;
                    }
                }

                if (node.Nodes != null)
                {
                    FilterTree(search, node.Nodes);
                }
            }
        }
    }

    private void ConnectorSelectorTreeOnAfterSelect(object sender, TreeViewEventArgs e)
    {
        // The form is cleared first. A group node, whose Tag is a string, or a type that cannot be
        // resolved, leaves an empty panel and both buttons disabled.
        _labelDescription.Visible = false;
        _labelDescription.Text = string.Empty;
        _connectButton.Enabled = false;
        _okButton.Enabled = false;

        _selectionPanel.Controls.Clear();

        // Get the PanelType...
        var nodeInfo = e.Node.Tag as ExecutionSettings;

        if (nodeInfo != null)
        {
            // GetSourceName holds a type name for Type.GetType, and the method stops here when
            // that name does not resolve.
            var t = Type.GetType(nodeInfo.GetSourceName());

            if (t == null) return;

            // A missing description is filled from ProviderInfoAttribute and written back into the
            // node's settings, so later selections skip this lookup.
            if (string.IsNullOrEmpty(nodeInfo.GetKeyName()))
            {
                var info = t.GetCustomAttributes(typeof(ProviderInfoAttribute), false).FirstOrDefault() as ProviderInfoAttribute;
                if (info != null)
                {
                    nodeInfo.SetKeyName(info.Description);
                }
            }

            // Create the Panel...
            var createDataReader = t.InvokeMember(t.Name,
                    BindingFlags.CreateInstance | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                    null,
                    null,
                    null,
                    System.Globalization.CultureInfo.CurrentCulture) as IDataSourceReader;

            // The reflective constructor call above uses any parameterless constructor, public or
            // not. If the created object is not an IDataSourceReader, the cast yields null: no
            // panel is shown, the description still appears and both buttons stay disabled.
            if (createDataReader != null)
            {
                createDataReader.Initialize(TokenStoreService);
                createDataReader.Initialize(SecurityProvider);
                createDataReader.Initialize(ValueStoreService);
                createDataReader.Initialize(ProjectProperties);

                // GetFirstOption is true only for registry leaves built by
                // SetupRegistryConnectionItem. Those leaves load from the registry under their own
                // key, while catalog nodes load values from the property cache.
                if (nodeInfo.GetFirstOption())
                {
                    var reg = createDataReader as IDataSourceRegistry;
                    if (reg != null)
                    {
                        reg.RegistryKey = nodeInfo.GetDestinationName();
                        reg.InitializeFromRegistry(RegistryProvider);
                    }
                }
                else
                {
                    // Do Cached Settings
                    // Look at all properties, get the ones tagged as cachable...

                    foreach (var property in createDataReader.GetType().GetProperties())
                    {
                        // Only properties carrying exactly one ProviderCacheSettingAttribute take
                        // part. Enum values are parsed from their string form, ignoring case.
                        ProviderCacheSettingAttribute[] attr = (ProviderCacheSettingAttribute[])property.GetCustomAttributes(typeof(ProviderCacheSettingAttribute), true);
                        if (attr != null && attr.Length == 1)
                        {
                            var key = attr[0].Name;
                            if (!string.IsNullOrEmpty(key))
                            {
                                var value = _providerCache.GetValue(key, property.PropertyType);
                                
                                if (value != null)
                                {
                                    if (property.PropertyType.IsEnum)
                                    {
                                        property.SetValue(createDataReader, Enum.Parse(property.PropertyType, value.ToString(), true), null);
                                    }
                                    else
                                    {
                                        property.SetValue(createDataReader, value, null);
                                    }
                                }
                            }
                        }
                    }
                }

                // A provider with its own setup UI draws it into the panel's native handle, and
                // the setup object becomes the Tag. Otherwise the generic control shows the
                // reader's parameters, and the reader becomes the Tag.
                var setupInterface = createDataReader.GetSetupInterface();

                if (setupInterface != null)
                {
                    setupInterface.DisplayConfigurationUI(_selectionPanel.Handle);

                    _selectionPanel.Tag = setupInterface;
                }
                else
                {
                    var prop = new DataSourceParametersControl
                    {
                        Font = _selectionPanel.Font,
                        Size = new Size(_selectionPanel.Width, _selectionPanel.Height),
                        Location = new Point(0, 0),
                        Dock = DockStyle.Fill
                    };

                    prop.LoadParameters(createDataReader);

                    _selectionPanel.Controls.Add(prop);
                    _selectionPanel.Tag = createDataReader;
                }
            }

            _labelDescription.Visible = true;
            _labelDescription.Text = nodeInfo.GetKeyName();

            // Connect is enabled only for readers that implement IDataSourceRegistry. OK is
            // enabled only for catalog selections, so a registry leaf can only be opened with
            // Connect.
            _connectButton.Enabled = (createDataReader is IDataSourceRegistry);
            _connectButton.Text = nodeInfo.GetFirstOption() ? "Connect" : StringLookup.Get(-85481542);
            _okButton.Enabled = createDataReader != null && !nodeInfo.GetFirstOption();
        }
    }

    /// <summary>
    /// key is the display text and originalGroupName is the group key. Entries are ordered by
    /// destination name, and entries whose GetSecondOption is true are moved into one sub-node per
    /// group.
    /// </summary>
    private void SetupGroups(Dictionary<string, List<ExecutionSettings>> providerGroups, string key, string originalGroupName)
    {
      var node = ConnectorSelectorTree.Nodes.Add(key);
      node.Tag = string.IsNullOrEmpty(originalGroupName) ? key : originalGroupName;
      if (providerGroups.ContainsKey(originalGroupName))
      {
          foreach (var provider in providerGroups[originalGroupName].OrderBy(o => o.GetDestinationName()))
          {
              if (provider.GetSecondOption())
              {
                    // The sub-node is looked up by its Name and created on first use, so every
                    // flagged entry in the group lands under the same node.
                    TreeNode subGroup = node.Nodes[StringLookup.Get(-85482432)];
                    if (subGroup == null) subGroup = node.Nodes.Add(StringLookup.Get(-85482432), StringLookup.Get(-85482413));

                    var providerNode = subGroup.Nodes.Add(provider.GetDestinationName());
                    providerNode.ToolTipText = provider.GetKeyName();
                    providerNode.Tag = provider;
                    providerNode.ImageIndex = ConnectorImageIndex;
                    providerNode.SelectedImageIndex = ConnectorImageIndex;
              }
              else
              {
                    var providerNode = node.Nodes.Add(provider.GetDestinationName());
                    providerNode.ToolTipText = provider.GetKeyName();
                    providerNode.Tag = provider;
                    providerNode.ImageIndex = ConnectorImageIndex;
                    providerNode.SelectedImageIndex = ConnectorImageIndex;
              }
          }
      }
    }

    /// <summary>
    /// Skips items whose DataType does not resolve or whose type lacks ProviderInfoAttribute. Nodes
    /// are found by Name across the whole registry tree.
    /// </summary>
    private void SetupRegistryConnectionItem(string key, ConnectionRegistryItem connectionRegistryItem)
    {
        Type type = Type.GetType(connectionRegistryItem.DataType);

        if (type == null)
            return;

        ProviderInfoAttribute attr = type.GetCustomAttributes(typeof (ProviderInfoAttribute), false).FirstOrDefault() as ProviderInfoAttribute;

        if (attr != null)
        {
            // A type node named after DataType is reused when it exists. For example, the second
            // saved connection of a type is added directly here, because the first one already
            // created the node.
            var providerTypeNode = RegistryConnectorSelectorTree.Nodes.Find(connectionRegistryItem.DataType, true).FirstOrDefault();

            // Load up if our group exists
            if (providerTypeNode != null)
            {
                var node = providerTypeNode.Nodes.Add(key, key);
                node.ImageIndex = ConnectorImageIndex;
                node.SelectedImageIndex = ConnectorImageIndex;
                var info = new ExecutionSettings();
                info.SetSourceName(connectionRegistryItem.DataType);
                info.SetDestinationName(key);
                info.SetKeyName(connectionRegistryItem.Description);
                info.SetFirstOption(true);
                node.Tag = info;
            }
            else
            {
                // Types with no group go under "Ambiguous", and the new group node's text comes
                // from _groups when the key is listed there.
                string groupKey = attr.Group ?? "Ambiguous";
                var group = RegistryConnectorSelectorTree.Nodes.Find(groupKey, true).FirstOrDefault() ?? RegistryConnectorSelectorTree.Nodes.Add(groupKey,
                    _groups.ContainsKey(groupKey) ? _groups[groupKey] : groupKey);

                var typeNode = RegistryConnectorSelectorTree.Nodes.Find(connectionRegistryItem.DataType, true).FirstOrDefault() ?? group.Nodes.Add(connectionRegistryItem.DataType, attr.Name);

                var subNode = typeNode.Nodes.Add(key, key);
                subNode.ImageIndex = ConnectorImageIndex;
                subNode.SelectedImageIndex = ConnectorImageIndex;
                // Leaf settings use the item key as destination name and registry key, and mark
                // the node with FirstOption for the selection handler.
                var info = new ExecutionSettings();
                info.SetSourceName(connectionRegistryItem.DataType);
                info.SetDestinationName(key);
                info.SetKeyName(connectionRegistryItem.Description);
                info.SetFirstOption(true);
                subNode.Tag = info;
            }
        }
    }

    /// <summary>
    /// Prefers the reader produced by a provider's setup UI. Returns null when nothing usable is
    /// selected.
    /// </summary>
    public IDataSourceReader GetActiveReader()
    {
        var setup = _selectionPanel.Tag as IDataSourceSetup;

        if (setup != null)
        {
            return setup.GetReader();
        }
        else
        {
            return _selectionPanel.Tag as IDataSourceReader;
        }
    }

    /// <summary>
    /// Ok button Clicked Sets up new Source
    /// </summary>
    private void OnOkButton(object sender, EventArgs e)
    {
        try
        {
            // The finally block restores the cursor even when validation or saving throws. A
            // failed validation leaves the dialog open.
            this.Cursor = Cursors.WaitCursor;

            if (ValidateSettings())
            {
                ApplySettings();
                this.IsModified = false;
                DialogResult = DialogResult.OK;
                Close();
            }
        }
        finally
        {
            this.Cursor = Cursors.Default;
        }
    }

    /// <summary>
    ///Connect button Clicked Sets up new Source
    /// </summary>
    private void ConnectButtonClicked(object sender, EventArgs e)
    {
        try
        {
            this.Cursor = Cursors.WaitCursor;

            // Same steps as OK, but IsModified ends up true.
            if (ValidateSettings())
            {
                ApplySettings();
                this.IsModified = true;
                DialogResult = DialogResult.OK;
                Close();
            }
        }
        finally
        {
            this.Cursor = Cursors.Default;
        }
    }

    /// <summary>
    /// Cancel Button
    /// </summary>
    private void CancelButtonClicked(object sender, EventArgs e)
    {
        // The designer also assigns this button as the form's CancelButton, so pressing Escape
        // closes the dialog with Cancel.
        this.DialogResult = DialogResult.Cancel;
        Close();
    }

    /// <summary>
    /// A setup UI that fails validation shows an error and blocks closing. For the generic control,
    /// the entered parameters are pushed into the reader, and this path always passes.
    /// </summary>
    private bool ValidateSettings()
    {
        var setup = _selectionPanel.Tag as IDataSourceSetup;

        if (setup != null)
        {
            if (!setup.Validate())
            {
                MessageBox.Show(this, "Validation Failed", Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }
        else
        {
            if (_selectionPanel.Controls.Count > 0)
            {
                // Controls[0] is the parameters control that the selection handler added to the
                // panel, which it cleared beforehand.
                var parameters = _selectionPanel.Controls[0] as DataSourceParametersControl;
                if (parameters != null)
                {
                    var reader = _selectionPanel.Tag as IDataSourceReader;
                    if (reader != null)
                    {
                        reader.Initialize(parameters.GetParameters());
                    }
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Writes non-null values of the cache-marked properties back into _providerCache, mirroring
    /// the load in the selection handler. When Tag holds a setup object that is not a reader,
    /// nothing is saved. Any SystemException is swallowed, so a failed save does not stop the
    /// dialog from closing.
    /// </summary>
    private void ApplySettings()
    {
        // Save cached properties...
        try
        {
            var reader = _selectionPanel.Tag as IDataSourceReader;
            if (reader != null)
            {
                foreach (var property in reader.GetType().GetProperties())
                {
                    ProviderCacheSettingAttribute[] attr = (ProviderCacheSettingAttribute[])property.GetCustomAttributes(typeof(ProviderCacheSettingAttribute), true);
                    if (attr != null && attr.Length == 1)
                    {
                        var key = attr[0].Name;
                        if (!string.IsNullOrEmpty(key))
                        {
                            var value = property.GetValue(reader, null);

                            if (value != null)
                            {
                                _providerCache.SetValue(key, value);
                            }
                        }
                    }
                }
            }
        }
        catch (SystemException)
        {
            
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Builds the layout: the tab trees on the left, and the description box above the selection
    /// panel on the right. ControlBox is off, so the three buttons and the Escape key are the only
    /// ways to close the dialog. The connect button's text set here is replaced on each selection.
    /// </summary>
    private void InitializeComponent()
    {
        this._cancelButton = new Button();
        this._connectButton = new Button();
        this._splitContainer = new SplitContainer();
        this._tabControl = new TabControl();
        this._connectorsTabPage = new TabPage();
        this._connectorPicker1 = new FieldSelectorControl();
        this._registryTabPage = new TabPage();
        this._registryConnectorPicker1 = new FieldSelectorControl();
        this._labelDescription = new TextBox();
        this._selectionPanel = new Panel();
        this._okButton = new Button();
        ((ISupportInitialize)this._splitContainer).BeginInit();
        this._splitContainer.Panel1.SuspendLayout();
        this._splitContainer.Panel2.SuspendLayout();
        this._splitContainer.SuspendLayout();
        this._tabControl.SuspendLayout();
        this._connectorsTabPage.SuspendLayout();
        this._registryTabPage.SuspendLayout();
        this.SuspendLayout();
        // 
        // _cancelButton
        // 
        this._cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        this._cancelButton.DialogResult = DialogResult.Cancel;
        this._cancelButton.Location = new Point(694, 478);
        this._cancelButton.Name = StringLookup.Get(-85479908);
        this._cancelButton.Size = new Size(75, 23);
        this._cancelButton.TabIndex = 2;
        this._cancelButton.Text = StringLookup.Get(-85479703);
        this._cancelButton.UseVisualStyleBackColor = true;
        this._cancelButton.Click += new EventHandler(this.CancelButtonClicked);
        // 
        // _connectButton
        // 
        this._connectButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        this._connectButton.Location = new Point(370, 478);
        this._connectButton.Name = StringLookup.Get(-85479081);
        this._connectButton.Size = new Size(219, 23);
        this._connectButton.TabIndex = 0;
        this._connectButton.Text = StringLookup.Get(-85481542);
        this._connectButton.UseVisualStyleBackColor = true;
        this._connectButton.Click += new EventHandler(this.ConnectButtonClicked);
        // 
        // _splitContainer
        // 
        this._splitContainer.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        this._splitContainer.Location = new Point(12, 12);
        this._splitContainer.Name = StringLookup.Get(-85474065);
        this._splitContainer.Panel1.Controls.Add(this._tabControl);
        this._splitContainer.Panel2.Controls.Add(this._labelDescription);
        this._splitContainer.Panel2.Controls.Add(this._selectionPanel);
        this._splitContainer.Size = new Size(760, 435);
        this._splitContainer.SplitterDistance = 287;
        this._splitContainer.TabIndex = 7;
        // 
        // _tabControl
        // 
        this._tabControl.Controls.Add(this._connectorsTabPage);
        this._tabControl.Controls.Add(this._registryTabPage);
        this._tabControl.Dock = DockStyle.Fill;
        this._tabControl.Location = new Point(0, 0);
        this._tabControl.Name = StringLookup.Get(-85482327);
        this._tabControl.SelectedIndex = 0;
        this._tabControl.Size = new Size(287, 435);
        this._tabControl.TabIndex = 0;
        // 
        // _connectorsTabPage
        // 
        this._connectorsTabPage.Controls.Add(this._connectorPicker1);
        this._connectorsTabPage.Location = new Point(4, 22);
        this._connectorsTabPage.Name = StringLookup.Get(-85482309);
        this._connectorsTabPage.Padding = new Padding(3);
        this._connectorsTabPage.Size = new Size(279, 409);
        this._connectorsTabPage.TabIndex = 0;
        this._connectorsTabPage.Text = StringLookup.Get(-85482360);
        this._connectorsTabPage.UseVisualStyleBackColor = true;
        // 
        // _connectorPicker1
        // 
        this._connectorPicker1.Dock = DockStyle.Fill;
        this._connectorPicker1.Location = new Point(3, 3);
        this._connectorPicker1.Name = StringLookup.Get(-85474059);
        this._connectorPicker1.Size = new Size(273, 403);
        this._connectorPicker1.TabIndex = 0;
        this._connectorPicker1.GetFieldTree().CheckBoxes = false;
        // 
        // _registryTabPage
        // 
        this._registryTabPage.Controls.Add(this._registryConnectorPicker1);
        this._registryTabPage.Location = new Point(4, 22);
        this._registryTabPage.Name = StringLookup.Get(-85482366);
        this._registryTabPage.Padding = new Padding(3);
        this._registryTabPage.Size = new Size(279, 409);
        this._registryTabPage.TabIndex = 1;
        this._registryTabPage.Text = StringLookup.Get(-85482349);
        this._registryTabPage.UseVisualStyleBackColor = true;
        // 
        // _registryConnectorPicker1
        // 
        this._registryConnectorPicker1.Dock = DockStyle.Fill;
        this._registryConnectorPicker1.Location = new Point(3, 3);
        this._registryConnectorPicker1.Name = StringLookup.Get(-85482118);
        this._registryConnectorPicker1.Size = new Size(273, 403);
        this._registryConnectorPicker1.TabIndex = 0;
        this._registryConnectorPicker1.GetFieldTree().CheckBoxes = false;
        // 
        // _labelDescription
        // 
        this._labelDescription.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        this._labelDescription.BackColor = SystemColors.Info;
        this._labelDescription.Enabled = false;
        this._labelDescription.ForeColor = SystemColors.InfoText;
        this._labelDescription.Location = new Point(5, 22);
        this._labelDescription.Multiline = true;
        this._labelDescription.Name = StringLookup.Get(-85482166);
        this._labelDescription.Size = new Size(461, 42);
        this._labelDescription.TabIndex = 1;
        this._labelDescription.TabStop = false;
        // 
        // _selectionPanel
        // 
        this._selectionPanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        this._selectionPanel.Location = new Point(9, 70);
        this._selectionPanel.Name = StringLookup.Get(-85482149);
        this._selectionPanel.Size = new Size(446, 358);
        this._selectionPanel.TabIndex = 0;
        // 
        // _okButton
        // 
        this._okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        this._okButton.Location = new Point(604, 478);
        this._okButton.Name = StringLookup.Get(-85482203);
        this._okButton.Size = new Size(75, 23);
        this._okButton.TabIndex = 1;
        this._okButton.Text = StringLookup.Get(-85476294);
        this._okButton.UseVisualStyleBackColor = true;
        this._okButton.Click += new EventHandler(this.OnOkButton);
        // 
        // SettingsForm
        // 
        this.AutoScaleDimensions = new SizeF(6f, 13f);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.CancelButton = this._cancelButton;
        this.ClientSize = new Size(784, 527);
        this.ControlBox = false;
        this.Controls.Add(this._okButton);
        this.Controls.Add(this._splitContainer);
        this.Controls.Add(this._cancelButton);
        this.Controls.Add(this._connectButton);
        this.MinimumSize = new Size(800, 500);
        this.Name = StringLookup.Get(-85482191);
        this.StartPosition = FormStartPosition.CenterParent;
        this.Text = StringLookup.Get(-85477717);
        this._splitContainer.Panel1.ResumeLayout(false);
        this._splitContainer.Panel2.ResumeLayout(false);
        this._splitContainer.Panel2.PerformLayout();
        ((ISupportInitialize)this._splitContainer).EndInit();
        this._splitContainer.ResumeLayout(false);
        this._tabControl.ResumeLayout(false);
        this._connectorsTabPage.ResumeLayout(false);
        this._registryTabPage.ResumeLayout(false);
        this.ResumeLayout(false);
    }
}
