/*
 * Lets the setup code host a connection editor control and read the provider and connection string
 * from it.
 */
using System.Windows.Forms;

namespace Belverel.DataSync.Providers.UI.Ado
{
    interface IAdoConnectionView
    {
        string GetProviderName();

        string GetConnectionString();

        string GetConnectionString(string database);

        Control HostControl { get; }
    }
}
