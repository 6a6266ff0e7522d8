using System.Reflection;

namespace Belverel.DataSync.Engine
{
    // Helper Class, Contains Property Info for other properties, etc...;
    internal class DataTransformColumnInfo
    {
        /// <summary>
        /// Pairs a reflected property with its schema item for transforms.
        /// </summary>
        public PropertyInfo Property { get; set; }
        public DataSchemaItem SchemaItem { get; set; }
    }
}
