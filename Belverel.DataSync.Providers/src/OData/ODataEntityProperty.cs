/*
 * Holds the schema facts of one entity property: its name, nullability, .NET type, size limits and
 * a target path.
 */
namespace Belverel.DataSync.Providers.OData
{
    public class ODataEntityProperty
    {
        public string Name { get; set; }

        public bool Nullable { get; set; }

        public System.Type Type { get; set; }

        public int MaxLength { get; set; }

        public int Precision { get; set; }

        public int Scale { get; set; }

        public string TargetPath { get; set; }
    }
}
