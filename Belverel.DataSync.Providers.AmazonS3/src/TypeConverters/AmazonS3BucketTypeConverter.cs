using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;

namespace Belverel.DataSync.Providers.AmazonS3.TypeConverters
{
    /// <summary>
    /// Drop-down of the names the account holds, asked from the object the grid shows (self.GetBuckets()).
    /// </summary>
    class AmazonS3BucketTypeConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return false;
        }

        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            var propertyGrid = context.GetType().GetProperty("OwnerGrid", BindingFlags.Instance | BindingFlags.Public)?.GetValue(context, null) as PropertyGrid;

            var list = new List<string>();

            try
            {
                if (propertyGrid != null) propertyGrid.Cursor = Cursors.WaitCursor;

                dynamic self = context.Instance;

                if (self != null)
                {
                    foreach (string name in self.GetBuckets())
                    {
                        list.Add(name);
                    }
                    list.Sort();
                }
            }
            finally
            {
                if (propertyGrid != null) propertyGrid.Cursor = Cursors.Default;
            }

            return new StandardValuesCollection(list);
        }
    }
}
