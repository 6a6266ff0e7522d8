/*
 * Builds the same kind of closed dropdown as the string-column converter, but lists only byte[]
 * columns, taken from GetNonDynamicColumns rather than the full Map. "[NotSet]" is sorted in among
 * them. Because both standard-value flags return true, the grid accepts only values from this
 * list.
 */
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Belverel.DataSync.Providers.SQL
{
    class BlobTypeConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }

        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // Looked up by reflection on the context's runtime type; when OwnerGrid is absent, the
            // wait cursor is never set or reset.
            var grid = context.GetType().GetProperty("OwnerGrid", BindingFlags.Instance | BindingFlags.Public)?.GetValue(context, null) as PropertyGrid;
            var list = new System.Collections.Generic.List<string>();

            try 
	        {
                if (grid != null)
		            grid.Cursor = Cursors.WaitCursor;

                dynamic instance = context.Instance;

                if (instance != null)
                {
                    var metadata = (DataSchema)instance.GetDefaultDataSchema(true);
                    list.Add("[NotSet]");
                    // With no matching column the list holds just "[NotSet]"; an ArgumentException
                    // in the try instead returns only what was collected so far.
                    list.AddRange(from p in metadata.GetNonDynamicColumns() where p.DataType == typeof(byte[]) select p.ColumnName);
                    list.Sort();
                }
	        }
	        catch (System.ArgumentException)
	        {
	        }
	        finally
	        {
                if (grid != null)
                    grid.Cursor = Cursors.Default;
	        }

            return new TypeConverter.StandardValuesCollection(list);
        }
    }
}
