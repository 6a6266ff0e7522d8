/*
 * Fills a closed dropdown for a property-grid field with "[NotSet]" plus every string-typed column
 * in the edited object's default data schema, all sorted together. The owning PropertyGrid is
 * looked up only to show a wait cursor while the schema loads, and finally restores the default
 * cursor even when loading fails.
 */
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Belverel.DataSync.Providers.SQL
{
    class BlobNameTypeConverter : StringConverter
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
            // Null when the context has no public OwnerGrid property or its value is not a
            // PropertyGrid; cursor changes are then skipped.
            var grid = context.GetType().GetProperty("OwnerGrid", BindingFlags.Instance | BindingFlags.Public)?.GetValue(context, null) as PropertyGrid;
            var list = new System.Collections.Generic.List<string>();

            try 
	        {
                if (grid != null)
		            grid.Cursor = Cursors.WaitCursor;

                dynamic instance = context.Instance;

                if (instance != null)
                {
                    // GetDefaultDataSchema is bound at run time; an ArgumentException raised here
                    // is swallowed, returning whatever entries were already added, possibly none.
                    var metadata = (DataSchema)instance.GetDefaultDataSchema(true);
                    list.Add("[NotSet]");
                    list.AddRange(from p in metadata.Map where p.DataType == typeof(string) select p.ColumnName);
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
