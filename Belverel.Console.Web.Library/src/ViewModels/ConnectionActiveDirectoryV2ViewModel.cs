/*
 * Derives from the Active Directory connection view model without adding members, so all behavior
 * comes from the base class.
 */
using Belverel.Console.Library.Entities;

namespace Belverel.Console.Web.Library.ViewModels
{
    public class ConnectionActiveDirectoryV2ViewModel : ConnectionActiveDirectoryViewModel
    {
        public ConnectionActiveDirectoryV2ViewModel() { }
        /// <summary>
        /// Forwards both arguments unchanged to the base constructor.
        /// </summary>
        public ConnectionActiveDirectoryV2ViewModel(RegistryItemViewModel model, ConnectionRegistryItem connection) : base(model,connection)
        {

        }
    }
}
