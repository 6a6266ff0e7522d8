using System.ComponentModel;
using System.Data.Common;
using System.Drawing;
using System.Windows.Forms;
using Belverel.DataSync.Providers.Ado;

namespace Belverel.DataSync.Providers.UI.Ado
{
    /// <summary>
    /// Connection page for the ADO.NET reader: the provider and connection string in a property
    /// grid.
    /// </summary>
    internal class AdoConnectionView : UserControl, IAdoConnectionView
    {
        protected readonly AdoConnectionProperties Properties;
        private readonly PropertyGrid propertyGrid1;

        public AdoConnectionView(AdoConnectionProperties properties)
        {
            Properties = properties;

            propertyGrid1 = new PropertyGrid { Dock = DockStyle.Fill, Name = "propertyGrid1", LineColor = Color.WhiteSmoke };
            Controls.Add(propertyGrid1);
            Name = "AdoConnectionView";
            Size = new Size(366, 380);

            propertyGrid1.SelectedObject = GetGridObject();
        }

        protected virtual object GetGridObject() => Properties;

        public Control HostControl => this;

        public string GetProviderName() => Properties.ProviderName;

        public string GetConnectionString() => Properties.ConnectionString;

        /// <summary>
        /// The connection string with its Database set; null or empty leaves it as it is.
        /// </summary>
        public virtual string GetConnectionString(string database)
        {
            if (string.IsNullOrEmpty(database))
            {
                return GetConnectionString();
            }

            var builder = new DbConnectionStringBuilder { ConnectionString = GetConnectionString() };
            builder["Database"] = database;
            return builder.ConnectionString;
        }
    }

    /// <summary>
    /// Connection page for a custom ADO.NET provider: the provider is fixed, and the database is
    /// set through the provider's own connection string builder.
    /// </summary>
    internal class AdoConnectionView2 : AdoConnectionView
    {
        private readonly AdoDbProviderFactory _factory;

        public AdoConnectionView2(AdoConnectionProperties properties, AdoDbProviderFactory factory) : base(properties)
        {
            _factory = factory;
        }

        protected override object GetGridObject() => new CustomProviderProperties(Properties);

        public override string GetConnectionString(string database)
        {
            if (string.IsNullOrEmpty(database))
            {
                return GetConnectionString();
            }

            var builder = _factory.CreateConnectionStringBuilder(GetConnectionString());
            builder["Database"] = database;
            return builder.ConnectionString;
        }

        private class CustomProviderProperties
        {
            private readonly AdoConnectionProperties _properties;

            public CustomProviderProperties(AdoConnectionProperties properties)
            {
                _properties = properties;
            }

            [Category("Connection")]
            [Description("The ADO.NET Provider to use.")]
            [ReadOnly(true)]
            public string ProviderName => _properties.ProviderName;

            [Category("Connection")]
            [Description("The connection string used to connect to the database.")]
            public string ConnectionString
            {
                get => _properties.ConnectionString;
                set => _properties.ConnectionString = value;
            }
        }
    }
}
