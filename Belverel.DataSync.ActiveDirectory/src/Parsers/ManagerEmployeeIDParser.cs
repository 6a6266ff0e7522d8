using System.DirectoryServices;

namespace Belverel.DataSync.ActiveDirectory.Parsers
{
    /// <summary>  
    /// This Parser converts a Manager EmployeeID to a Fully Qualified DistinguishedName and back again
    /// </summary>
    internal class ManagerEmployeeIDParser : ManagerCustomParser 
    {
        /// <summary>
        /// Resolves the manager by the "employeeID" attribute.
        /// </summary>
        public ManagerEmployeeIDParser() : base("employeeID")
        {
        }
    }
}
