using System.ComponentModel;
using Belverel.DataSync.Providers.UI.TypeConverters;

namespace Belverel.DataSync.Providers.UI.Ado
{
    /// <summary>
    /// The provider and connection string edited on the ADO.NET connection page.
    /// </summary>
    public class AdoConnectionProperties
    {
        [Category("Connection")]
        [Description("The ADO.NET Provider to use.")]
        [TypeConverter(typeof(DbProviderTypeConverter))]
        public string ProviderName { get; set; }

        [Category("Connection")]
        [Description("The connection string used to connect to the database.")]
        public string ConnectionString { get; set; }
    }
}
