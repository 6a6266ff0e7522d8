/*
 * Active Directory connection view model that adds no members: both constructors defer to the
 * base, so loading, validation and parameter output are inherited unchanged.
 */
using Belverel.Console.Library.Entities;
using System;

namespace Belverel.Console.Web.Library.ConnectionViewModels
{
    public class ConnectionActiveDirectoryV2ViewModel : ConnectionActiveDirectoryViewModel
    {
        public ConnectionActiveDirectoryV2ViewModel()
        {
        }

        public ConnectionActiveDirectoryV2ViewModel(ViewModels.RegistryItemViewModel model, ConnectionRegistryItem connection)
            : base(model, connection)
        {
        }
    }
}
