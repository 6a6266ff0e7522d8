/*
 * An ASP.NET MVC model binder that returns the posted value for a model as a trimmed string,
 * following the request validation settings.
 */
using System;
using System.Web.Mvc;

namespace Belverel.Console.Web.Library
{
    public class TrimModelBinder : IModelBinder
    {
        public object BindModel(ControllerContext controllerContext, ModelBindingContext bindingContext)
        {
            // Validation applies only when both the controller and the model's metadata enable it.
            var request_validation_enabled = controllerContext.Controller.ValidateRequest && bindingContext.ModelMetadata.RequestValidationEnabled;
            var valueProviderResult = GetValueFromValueProvider(bindingContext, request_validation_enabled);

            if (valueProviderResult == null || valueProviderResult.AttemptedValue == null)
                return null;

            // Whitespace-only input is returned unchanged, so '   ' stays '   ' while ' abc '
            // becomes 'abc'.
            return !string.IsNullOrWhiteSpace(valueProviderResult.AttemptedValue) ? valueProviderResult.AttemptedValue.Trim() : valueProviderResult.AttemptedValue;
        }

        private ValueProviderResult GetValueFromValueProvider(ModelBindingContext bindingContext, bool requiresRequestValidation)
        {
            var unvalidated_value_provider = bindingContext.ValueProvider as IUnvalidatedValueProvider;

            if (unvalidated_value_provider == null)
                return bindingContext.ValueProvider.GetValue(bindingContext.ModelName);

            // The second argument means skip validation, so it is the negation of the required
            // flag.
            return unvalidated_value_provider.GetValue(bindingContext.ModelName, !requiresRequestValidation);
        }
    }
}
