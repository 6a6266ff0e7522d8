/*
 * Declares the object kinds a provider can sync and the contract every provider meets: connection
 * settings, a schema map with the side it reads, and methods that fill or describe a table.
 */
using Belverel.DataSync;

namespace Belverel._37Signals.Provider
{
    public enum ObjectType
    {
         Highrise_Person,
         Highrise_Company       
    }

    public interface I37Provider
    {
        string Url { get; set; }
        string ApiKey { get; set; }
        string Tag { get; set; }

        DataSchema SchemaMap { get; set; }
        DataSchemaSide Side { get; set; }

        DataTableStore GetDataTable(DataTableStore dt);
        DataSchema GetDefaultDataSchema();
    }
}
