using System;
using System.Windows.Forms;

namespace Belverel.DataSync.Providers.Ado
{
    /// <summary>
    /// Interface to Display a connection Dialog view
    /// </summary>
    internal interface IConnectionView
    {
        /// <summary>
        /// Get the selected provider Name
        /// </summary>
        String GetProviderName();

        /// <summary>
        /// Get the built Connection String
        /// </summary>
        String GetConnectionString();

        /// <summary>
        /// Get the built Connection String
        /// </summary>
        String GetConnectionString(string database);

        /// <summary>
        /// Reference to the Host Control
        /// </summary>
        Control HostControl { get; }
    }
}
