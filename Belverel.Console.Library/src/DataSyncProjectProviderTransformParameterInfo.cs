/*
 * Rule naming a parameter and the display transform applied to its value.
 */
namespace Belverel.Console.Library
{
    public class DataSyncProjectProviderTransformParameterInfo
    {
        public string Name { get; set; }
        public string Transform { get; set; }
    }
}
