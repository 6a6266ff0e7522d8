/*
 * A WinForms user control that hosts a property grid, plus ConnectionProperties, an adapter that
 * shows a JsonDatasourceReader's settings in that grid under the Configuration, Authentication and
 * Debug categories. Every property reads and writes straight through to the reader, so the adapter
 * keeps no state of its own. Setting ConfigurationXml also rebuilds the Parameters list from the
 * engine returned by GetEngine(true). RefreshProperties.All then makes the grid re-read every
 * value, so the new parameters show at once.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Belverel.DataSync;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Providers.Json.TypeConverters;
using Belverel.DataSync.Providers.UI.TypeEditors;

namespace Belverel.DataSync.Providers.Json
{
    public partial class ConnectionInterface: UserControl
    {
        public PropertyGrid PropertyGrid { get { return propertyGrid1; } }

        public ConnectionInterface()
        {
            InitializeComponent();
            // Setup must run after InitializeComponent, because PropertyGrid returns
            // propertyGrid1, which is null until the designer code has created it.
            Setup();
        }

        public void Setup()
        {
            PropertyGrid.LineColor = System.Drawing.Color.WhiteSmoke;
        }
    }

    [TypeConverter(typeof(JsonDatasourceReaderTypeConverter))]
    class ConnectionProperties
    {
        /// <summary>
        /// The reader is given once in the constructor. Every property below reads or changes this
        /// reader's state directly.
        /// </summary>
        readonly JsonDatasourceReader _reader;

        [Category("Configuration")]
        [DisplayName("API Service Description")]
        [RefreshProperties(RefreshProperties.All)]
        [Editor(typeof(MultiLineEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string ConfigurationXml { get { return _reader.ConfigurationXml; } set { _reader.ConfigurationXml = value; LoadParameters(); } }

        [Category("Configuration")]
        [Editor(typeof(TypeEditors.ProviderParameterEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public List<ProviderParameter> Parameters { get { return _reader.Parameters; } }

        [Category("Configuration")]
        [TypeConverter(typeof(DatasourceTypeConverter))]
        public string Datasource { get { return _reader.Datasource; } set { _reader.Datasource = value; } }

        [Category("Authentication")]
        [TypeConverter(typeof(OAuth2ConfigurationGrantTypeConverter))]
        public JsonAuthentication.JsonOAuth2 OAuth2 { get { return _reader.OAuth2; } }

        [Category("Authentication")]
        [TypeConverter(typeof(AuthTypeConverter))]
        public JsonAuthentication.JsonBasicAuth BasicAuth { get { return _reader.BasicAuth; } }

        [Category("Authentication")]
        [TypeConverter(typeof(AuthTypeConverter))]
        public JsonAuthentication.JsonAuthorizationHeader AuthorizationHeader { get { return _reader.AuthorizationHeader; } }

        [Category("Debug")]
        public bool EnableTrace { get { return _reader.EnableTrace; } set { _reader.EnableTrace = value; } }

        public ConnectionProperties(JsonDatasourceReader reader)
        {
            _reader = reader;
        }

        internal JsonConnector GetEngine()
        {
            // Shorthand for GetEngine(false); the flag is passed through unchanged to the reader.
            return _reader.GetEngine(false);
        }

        internal JsonConnector GetEngine(bool value)
        {
            return _reader.GetEngine(value);
        }

        /// <summary>
        /// Clears and refills the reader's own list in place rather than replacing it, so code
        /// holding that list sees the new contents. Any values typed in earlier are lost and
        /// replaced by the parameters of the engine from GetEngine(true).
        /// </summary>
        private void LoadParameters()
        {
            Parameters.Clear();
            Parameters.AddRange(GetEngine(true).Parameters);
        }
    }

}
