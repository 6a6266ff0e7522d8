using System.DirectoryServices;

namespace Belverel.DataSync.ActiveDirectory.Parsers
{
    /// <summary>  
    /// This Parser converts a Manager Email to a Fully Qualified DistinguishedName and back again
    /// </summary>
    internal class ManagerEmailParser : ManagerCustomParser
    {
        /// <summary>
        /// Resolves the manager by the "mail" attribute.
        /// </summary>
        public ManagerEmailParser() : base("mail")
        {
        }
    }
}
