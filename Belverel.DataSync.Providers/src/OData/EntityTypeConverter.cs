/*
 * Supplies a property grid drop-down of OData entity names that users must pick from.
 * GetStandardValues finds an ODataReader, either as the edited object itself or through
 * ConnectionProperties.GetReader, builds an OData object from its ServiceUrl and returns that
 * service's entity names sorted. The grid shows a wait cursor while this runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Reflection;

namespace Belverel.DataSync.Providers.OData
{
    class EntityTypeConverter : StringConverter
    {
        /// <summary>
        /// Kept between calls so the same service is not loaded again, and replaced whenever the
        /// reader's ServiceUrl changes.
        /// </summary>
        OData data;

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        /// <summary>
        /// Returning true limits the property to the listed names, so typed values outside the list
        /// are not accepted.
        /// </summary>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }

        public override System.ComponentModel.TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // The grid is read through reflection from a public OwnerGrid property on the context.
            // It stays null if the context has no such property, and then the cursor is left
            // alone.
            PropertyGrid grid = context.GetType().GetProperty("OwnerGrid", BindingFlags.Instance | BindingFlags.Public)?.GetValue(context, null) as PropertyGrid;

            List<string> list = new List<string>();

            try
            {
                if (grid != null)
                {
                    grid.Cursor = Cursors.WaitCursor;
                }

                ODataReader reader = null;

                if (context.Instance.GetType() == typeof(ConnectionProperties))
                {
                    var c = context.Instance as ConnectionProperties;

                    if (c != null)
                        reader = c.GetReader() as ODataReader;
                }
                else
                {
                    if (context.Instance is ODataReader)
                        reader = (ODataReader)context.Instance;
                }

                if (reader != null && (!String.IsNullOrEmpty(reader.ServiceUrl)))
                {
                    if (data == null)
                        data = new OData(new Uri(reader.ServiceUrl));

                    // The URIs are compared by value, so a reader pointed at a different service
                    // gets a fresh OData object.
                    if (data.ServiceUri != new Uri(reader.ServiceUrl))
                        data = new OData(new Uri(reader.ServiceUrl));                                

                    foreach (ODataEntity d in data.Entities.Values)
                        list.Add(d.Name);

                    list.Sort();
                }

            }
            catch (ArgumentException)
            {
                //do nothing.
            }
            finally
            {
                // Runs even when loading fails, so the wait cursor never stays set.
                if (grid != null)
                    grid.Cursor = Cursors.Default;
            }

            // The list is empty if no reader or ServiceUrl was found or an ArgumentException was
            // caught.
            return new TypeConverter.StandardValuesCollection(list);
        }
    }
}
