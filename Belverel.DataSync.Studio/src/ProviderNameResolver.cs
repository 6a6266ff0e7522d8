/*
 * Gives a reader's display name: the Name of the single ProviderInfoAttribute declared on its
 * runtime type, otherwise the type name, and empty for null.
 */
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Providers;

internal sealed class ProviderNameResolver
{
    public static string GetProviderName(IDataSourceReader provider)
    {
        if (provider == null)
        {
            return string.Empty;
        }

        // With inherit false, attributes that sit only on base classes are ignored.
        ProviderInfoAttribute[] attributes = (ProviderInfoAttribute[])provider.GetType().GetCustomAttributes(typeof(ProviderInfoAttribute), false);

        if (attributes != null && attributes.Length == 1)
        {
            return attributes[0].Name;
        }

        return provider.GetType().Name;
    }
}
