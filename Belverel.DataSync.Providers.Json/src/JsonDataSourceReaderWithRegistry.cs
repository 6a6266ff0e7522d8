/*
 * Presents a JsonDatasourceReader in a property grid. Datasource, EnableTrace and RegistryKey are
 * forwarded as reads and writes to the wrapped _reader. Authentication settings appear through
 * read-only nested wrappers that hold the model and read straight from it. A new wrapper is built
 * on each get. A null model yields a null property, which JsonDatasourceReaderTypeConverter then
 * removes from the grid. DatasourceTypeConverter calls GetEngine(false) on this object through
 * dynamic dispatch, so that method's name and signature must stay as they are.
 */
#region

using System;
using System.ComponentModel;
using Belverel.DataSync.Providers.Json.TypeConverters;

#endregion

namespace Belverel.DataSync.Providers.Json
{
    /// <summary>
    /// The class converter hides OAuth2, BasicAuth and AuthorizationHeader when they are null.
    /// </summary>
    [TypeConverter(typeof(JsonDatasourceReaderTypeConverter))]
    public class JsonDataSourceReaderWithRegistry : DataReaderRegistryView<JsonDatasourceReader>
    {
        /// <summary>
        /// The value is picked from an exclusive list of datasource names that
        /// DatasourceTypeConverter reads from the engine.
        /// </summary>
        [Category("Configuration"),  TypeConverter(typeof(DatasourceTypeConverter))]
        public string Datasource
        {
            get => _reader.Datasource;
            set => _reader.Datasource = value;
        }


        [Category("Debug")]
        public bool EnableTrace
        {
            get => _reader.EnableTrace;
            set => _reader.EnableTrace = value;
        }

        [Category("Connection.Library"), Description("Key Name of the Item in the Connection Library"), DisplayName("Key")]
        public string RegistryKey
        {
            get => _reader.RegistryKey;
            set => _reader.RegistryKey = value;
        }
        
        /// <summary>
        /// There is no setter, so the grid shows these settings read-only; null when the reader has
        /// no OAuth2 model.
        /// </summary>
        [Category("Authentication"), TypeConverter(typeof(OAuth2ConfigurationGrantTypeConverter))]
        public JsonOAuth2WithRegistry OAuth2 => _reader.OAuth2 == null ? null : new JsonOAuth2WithRegistry(_reader.OAuth2);

        [Category("Authentication"), TypeConverter(typeof(AuthTypeConverter))]
        public JsonBasicAuthWithRegistry BasicAuth => _reader.BasicAuth == null ? null : new JsonBasicAuthWithRegistry(_reader.BasicAuth);

        [Category("Authentication"), TypeConverter(typeof(AuthTypeConverter))]
        public JsonAuthorizationHeaderWithRegistry AuthorizationHeader => _reader.AuthorizationHeader == null ? null : new JsonAuthorizationHeaderWithRegistry(_reader.AuthorizationHeader);
        
        public JsonDataSourceReaderWithRegistry(JsonDatasourceReader reader)
            : base(reader)
        {
            
        }

        /// <summary>
        /// Reached by DatasourceTypeConverter through dynamic binding; the flag is passed unchanged
        /// to the reader.
        /// </summary>
        internal JsonConnector GetEngine(bool value)
        {
            return _reader.GetEngine(value);
        }

        public class JsonOAuth2WithRegistry
        {
            private readonly JsonAuthentication.JsonOAuth2 _model;

            public string AuthoriseUrl => _model.AuthoriseUrl;

            public string TokenUrl => _model.TokenUrl;

            public string ClientId => _model.ClientId;

            /// <summary>
            /// PasswordPropertyText makes the grid mask this value.
            /// </summary>
            [PasswordPropertyText(true)]
            public string ClientSecret => _model.ClientSecret;

            public string CertificateThumbprint => _model.CertificateThumbprint;

            public string RedirectUrl => _model.RedirectUrl;

            public string Scope => _model.Scope;

            public string Prompt => _model.Prompt;

            public string GrantType => _model.GrantType;

            public JsonOAuth2WithRegistry(JsonAuthentication.JsonOAuth2 model)
            {
                _model = model;
            }
        }

        public class JsonBasicAuthWithRegistry
        {
            private readonly JsonAuthentication.JsonBasicAuth _model;

            public string Username => _model.Username;

            [PasswordPropertyText(true)]
            public string Password => _model.Password;

            public JsonBasicAuthWithRegistry(JsonAuthentication.JsonBasicAuth model)
            {
                _model = model;
            }
        }

        public class JsonAuthorizationHeaderWithRegistry
        {
            private readonly JsonAuthentication.JsonAuthorizationHeader _model;

            public string Type => _model.Type;

            [PasswordPropertyText(true)]
            public string Token => _model.Token;

            public JsonAuthorizationHeaderWithRegistry(JsonAuthentication.JsonAuthorizationHeader model)
            {
                _model = model;
            }
        }
    }
}
