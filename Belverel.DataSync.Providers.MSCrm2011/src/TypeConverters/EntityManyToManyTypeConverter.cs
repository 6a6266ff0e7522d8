/*
 * Fills a property-grid drop-down with many-to-many relationship names for the object being
 * edited. It gets them through MSCrmSchemaHelper from that object's connection and caches them by
 * its service URL. While the lookup runs, the owning grid shows a wait cursor, which the finally
 * block restores.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;

namespace Belverel.DataSync.Providers.MSCrm2011.TypeConverters
{
    internal class EntityManyToManyTypeConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        /// <summary>
        /// Returning true limits the property to values from the list, so free text cannot be
        /// entered.
        /// </summary>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }

        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {

            // The owning PropertyGrid is found by reflection; if the context has no public
            // OwnerGrid property, grid stays null and both cursor steps are skipped.
            var grid = context.GetType().GetProperty("OwnerGrid", BindingFlags.Instance | BindingFlags.Public)?.GetValue(context, null) as PropertyGrid;

            var entityList = new List<string>();

            try
            {

                if (grid != null)
                {
                    grid.Cursor = Cursors.WaitCursor;
                }

                // Members are bound at runtime, so the edited object must expose
                // OrganisationServiceUrl and Connection.
                dynamic reader = context.Instance;

                if (reader != null && !string.IsNullOrEmpty(reader.OrganisationServiceUrl))
                {

                    var cacheKey = string.Format("MSCrm2011.EntityManyToManyTypeConverter/{0}", (string)reader.OrganisationServiceUrl);

                    dynamic entities = Belverel.DataSync.Cache.GetCacheItem<object>(cacheKey, () =>
                    {
                        return MSCrmSchemaHelper.GetManyToManyRelationships(reader.Connection);
                    });

                    entityList.AddRange(entities);
                    entityList.Sort();
                }

            }
            catch (ArgumentException)
            {
                //ignore
            }
            finally
            {
                if (grid != null)
                {
                    grid.Cursor = Cursors.Default;
                }
            }

            return new StandardValuesCollection(entityList);
        }
    }
}
