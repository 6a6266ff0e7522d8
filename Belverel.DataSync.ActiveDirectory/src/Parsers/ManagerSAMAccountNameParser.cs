using System.DirectoryServices;
namespace Belverel.DataSync.ActiveDirectory.Parsers
{
    /// <summary>  
    /// This Parser converts a Manager SAMAccountName to a Fully Qualified DistinguishedName and back again
    /// </summary>
    internal class ManagerSAMAccountNameParser : ManagerCustomParser 
    { 
        /// <summary>
        /// Resolves the manager by the "sAMAccountName" attribute.
        /// </summary>
        public ManagerSAMAccountNameParser() : base("sAMAccountName")
        {
        }
    }
}
