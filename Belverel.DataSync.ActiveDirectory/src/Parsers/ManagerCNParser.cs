namespace Belverel.DataSync.ActiveDirectory.Parsers
{
    /// <summary>  
    /// This Parser converts a Manager CN to a Fully Qualified DistinguishedName and back again
    /// </summary>
    internal class ManagerCNParser : ManagerCustomParser
    {
        public ManagerCNParser() : base("cn")
        {
        }
    }
}
