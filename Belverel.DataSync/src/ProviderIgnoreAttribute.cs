using System;

namespace Belverel.DataSync
{
    /// <summary>
    /// Used to ignore a Provider on a list, the provider cannot be set as a source or destination, it cannot be enumerated.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ProviderIgnoreAttribute : Attribute
    {
        /// <summary>
        /// A marker attribute with no settings; being present on a class is all that matters.
        /// </summary>
        public ProviderIgnoreAttribute()
        {
        }
    }
}
