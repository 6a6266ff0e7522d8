/*
 * Holds a data schema and a location string, with no behavior.
 */
namespace Belverel.DataSync.Studio.Wizards.CreateXmlDataSet
{
    class CreateXmlDataSetController
    {
        public DataSchema Datasource { get; set; }
        public string Location { get; set; }
    }
}
