/*
 * Loads assemblies stored as manifest resources inside this assembly and caches each one under its
 * simple name, matched case-insensitively. Repeated requests for the same name return the cached
 * instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

internal sealed class EmbeddedAssemblyResolver
{
    private static readonly object syncRoot = new object();
    private static readonly Dictionary<string, Assembly> cache = new Dictionary<string, Assembly>(StringComparer.OrdinalIgnoreCase);

    public static Assembly LoadEmbeddedAssembly(string assemblyName)
    {
        if (string.IsNullOrEmpty(assemblyName))
        {
            return null;
        }

        // Only the simple name is kept, so requests that differ only in version, culture or key
        // share one cache entry and one resource.
        string name = new AssemblyName(assemblyName).Name;
        if (cache.ContainsKey(name))
        {
            return cache[name];
        }

        lock (syncRoot)
        {
            try
            {
                // Checked again under the lock because another thread may have loaded the same
                // name after the first check.
                if (cache.ContainsKey(name))
                {
                    return cache[name];
                }

                // The resource name comes from formatting the simple name into a looked-up
                // pattern. With no such resource the stream is null and the method returns null,
                // as it does for any SystemException.
                using (Stream stream = typeof(EmbeddedAssemblyResolver).Assembly.GetManifestResourceStream(string.Format(StringLookup.Get(-85490775), name)))
                {
                    if (stream != null)
                    {
                        cache[name] = Assembly.Load(ReadAllBytes(stream));
                        return cache[name];
                    }
                }
            }
            catch (SystemException)
            {
            }
        }

        return null;
    }

    private static byte[] ReadAllBytes(Stream stream)
    {
        byte[] buffer = new byte[stream.Length];
        stream.Read(buffer, 0, buffer.Length);
        return buffer;
    }
}
