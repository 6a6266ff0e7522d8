/*
 * Rule that hides a named parameter, limited to the value When when it is set.
 */
namespace Belverel.Console.Library
{
    public class DataSyncProjectProviderParameterInfo
    {
        public string Name { get; set; }
        public string When { get; set; }
    }
}
