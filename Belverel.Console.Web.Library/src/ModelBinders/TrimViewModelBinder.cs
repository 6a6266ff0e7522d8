/*
 * Trims string properties during binding and turns empty or whitespace-only strings into null
 * before the default binder sets them; for example '  abc ' binds as 'abc' and '   ' as null.
 * Properties of other types bind unchanged.
 */
using System.ComponentModel;
using System.Web.Mvc;

namespace Belverel.Console.Web.Library.ModelBinders
{
    public class TrimViewModelBinder : DefaultModelBinder
    {
        protected override void SetProperty(ControllerContext controllerContext, ModelBindingContext bindingContext, PropertyDescriptor propertyDescriptor, object value)
        {
            if (propertyDescriptor.PropertyType == typeof(string))
            {
                var stringValue = (string)value;
                if (!string.IsNullOrWhiteSpace(stringValue))
                {
                    value = stringValue.Trim();
                }
                else
                {
                    value = null;
                }
            }
            base.SetProperty(controllerContext, bindingContext, propertyDescriptor, value);
        }
    }
}
