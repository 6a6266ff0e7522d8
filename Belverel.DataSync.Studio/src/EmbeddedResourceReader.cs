/*
 * Reads a text resource embedded in this assembly, whose manifest name is a fixed looked-up prefix
 * followed by resourceName. Returns null when no such resource exists or when opening or reading
 * it throws a SystemException.
 */
using System.IO;

internal sealed class EmbeddedResourceReader
{
    public static string ReadEmbeddedText(string resourceName)
    {
        try
        {
            var assembly = typeof(EmbeddedResourceReader).Assembly;

            using (var stream = assembly.GetManifestResourceStream(StringLookup.Get(-85500816) + resourceName))
            {
                if (stream is null)
                {
                    return null;
                }

                using (var reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
        }
        catch (System.SystemException)
        {
            // supress errors opening document resources.
        }

        return null;
    }
}
