using System.ComponentModel;

namespace Belverel.DataSync.Providers.OData
{
    /// <summary>
    /// One column bound to an OData property: ColumnSourceProperty is read (a property name or a JSONPath starting
    /// with "$", whose navigation root is expanded), ColumnTargetProperty is written as "Target@odata.bind" pointing
    /// at ColumnNavigationProperty(value).
    /// </summary>
    public class ODataColumnBinding
    {
        [Category("Column"), Description("Name of the Column in the Data Schema")]
        public string ColumnName { get; set; }

        [Category("Column"), Description("Data Type of the Column")]
        public string ColumnDataType { get; set; } = typeof(string).FullName;

        [Category("Read"), Description("OData property or JSONPath expression the column value is read from.")]
        public string ColumnSourceProperty { get; set; }

        [Category("Write"), Description("OData navigation property the value is bound to on write.")]
        public string ColumnTargetProperty { get; set; }

        [Category("Write"), Description("Entity set the bound value refers to, e.g. accounts.")]
        public string ColumnNavigationProperty { get; set; }

        public ODataColumnBinding()
        {
        }

        /// <summary>
        /// Created by the bindings editor for the object the grid shows.
        /// </summary>
        public ODataColumnBinding(object owner)
        {
        }
    }
}
