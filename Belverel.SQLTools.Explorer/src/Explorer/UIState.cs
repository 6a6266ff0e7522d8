/*
 * Carries the context a menu command works on: the main form, the schema tree and template
 * windows, and optionally an action, a name and node info. The SqlServer property resolves a
 * server on every read, from the schema tree's selected node or else the first registered server,
 * and Validate reports whether one was found. Copy yields a state for another action that keeps
 * everything else.
 */
using System;

using Crownwood.DotNetMagic.Controls;
using Crownwood.DotNetMagic.Docking;

using Belverel.SQLTools.Common;

namespace Belverel.SQLTools.Explorer
{
    class UIState
    {
        private MenuActionCommand _action;
        private string _name;
        private Belverel.SQLTools.Controls.NodeInfo _nInfo;
        private FMain _mainForm;
        private Belverel.SQLTools.Controls.SchemaWindow _schemaWindow;
        private Belverel.SQLTools.Controls.TemplateExplorer _templateWindow;
        
        public string Name
        {
            get { return this._name; }
        }
        public MenuActionCommand Action
        {
            get { return _action; }
        }
        public Belverel.SQLTools.Controls.NodeInfo NodeInfo
        {
            get { return _nInfo; }
        }
        public FMain MainForm
        {
            get { return _mainForm; }
        }
        public Belverel.SQLTools.Controls.SchemaWindow Schema
        {
            get { return _schemaWindow; }
        }
        public Belverel.SQLTools.Controls.TemplateExplorer Templates
        {
            get { return _templateWindow; }
        }
        /// <summary>
        /// Read afresh on each access. The selected node's info walks from the selected node to a
        /// server; when there is no node info or that walk yields null, the first entry of
        /// Global.SqlServers supplies one, and with no entries the result is null.
        /// </summary>
        public SqlServer SqlServer
        {
            get
            {
                SqlServer server = null;

                if (this.Schema.SelectedNodeHasInfo)
                {
                    server = this.Schema.SelectedNodeInfo.WalkForServer(this.Schema.SelectedNode);
                }

                if (server == null && Global.SqlServers.Count > 0)
                {
                    return Global.SqlServers[0].GetServer();
                }

                return server;
            }
        }

        /// <summary>
        /// With this constructor the action, name and node info stay null, and so do the schema and
        /// template windows.
        /// </summary>
        public UIState(FMain mainForm) : this(mainForm, null, null)
        {
        }

        public UIState(FMain mainForm, Belverel.SQLTools.Controls.SchemaWindow schemaWindow, Belverel.SQLTools.Controls.TemplateExplorer templateWindow)
        {
            _mainForm = mainForm;
            _schemaWindow = schemaWindow;
            _templateWindow = templateWindow;
        }

        public UIState(MenuActionCommand action, string name, Belverel.SQLTools.Controls.NodeInfo nInfo, FMain mainForm, Belverel.SQLTools.Controls.SchemaWindow schemaWindow, Belverel.SQLTools.Controls.TemplateExplorer templateWindow)
        {
            _name = name;
            _action = action;
            _nInfo = nInfo;
            _mainForm = mainForm;
            _schemaWindow = schemaWindow;
            _templateWindow = templateWindow;
        }
        public UIState Copy(MenuActionCommand action)
        {
            return new UIState(action, this.Name, this.NodeInfo, this.MainForm, this.Schema, this.Templates);
        }
        /// <summary>
        /// True whenever SqlServer resolves, including through the Global.SqlServers fallback, so
        /// it can be true with nothing selected as long as the first registered entry yields a
        /// server.
        /// </summary>
        public bool Validate()
        {
            if (this.SqlServer != null)
            {
                return true;
            }
            return false;
        }
    }
}
