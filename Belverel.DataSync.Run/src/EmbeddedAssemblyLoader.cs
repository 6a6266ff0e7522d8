/*
 * Loads assemblies stored as manifest resources of the containing assembly and caches each one by
 * its simple name in a shared dictionary, so later requests for that name reuse it.
 * ResolveEmbeddedAssembly parses the requested name, checks the cache, then under a lock builds a
 * resource name, reads the whole resource with ReadStream and loads it from bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

internal sealed class EmbeddedAssemblyLoader
{
    /// <summary>
    /// Keys are simple names compared case-insensitively, so "Foo" and "foo" share one entry.
    /// </summary>
    private static readonly Dictionary<string, Assembly> KnownAssemblies = new Dictionary<string, Assembly>(StringComparer.OrdinalIgnoreCase);
    private static readonly object KnownAssemblyResolvingLock = new object();

    public static Assembly ResolveEmbeddedAssembly(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return null;
        }

        var assembly = new AssemblyName(name).Name;

        if (KnownAssemblies.ContainsKey(assembly))
        {
            return KnownAssemblies[assembly];
        }

        lock (KnownAssemblyResolvingLock)
        {
            try
            {
                // Checked again inside the lock so a thread that waited reuses an assembly another
                // thread already cached instead of loading it twice.
                if (KnownAssemblies.ContainsKey(assembly))
                    return KnownAssemblies[assembly];

                var libraryName = string.Format(ResourceStrings.GetString(-1051505383), assembly);
                using (Stream stream = typeof(EmbeddedAssemblyLoader).Assembly.GetManifestResourceStream(libraryName))
                {
                    if (stream != null)
                    {
                        KnownAssemblies[assembly] = Assembly.Load(ReadStream(stream));
                        return KnownAssemblies[assembly];
                    }
                }
            }
            catch (SystemException)
            {
                // ignore
            }
        }

        // Reached when no resource matches or loading threw a SystemException.
        return null;
    }

    private static byte[] ReadStream(Stream stream)
    {
        var block = new byte[stream.Length];
        stream.Read(block, 0, block.Length);
        return block;
    }
}
