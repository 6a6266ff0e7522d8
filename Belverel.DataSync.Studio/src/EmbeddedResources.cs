/*
 * Reads resources embedded in this assembly as a stream, a byte array, a whole string or a list of
 * lines. Each method builds the manifest name by putting the caller's resource name into the
 * format template from StringLookup.Get(-85490786). Each method catches SystemException. On a
 * missing resource or a caught exception, the list reader returns an empty or partial list and the
 * other three return null.
 */
using System;
using System.Collections.Generic;
using System.IO;

internal sealed class EmbeddedResources
{
    /// <summary>
    /// The caller owns the returned stream and must dispose it.
    /// </summary>
    internal static Stream OpenResourceStream(string resource)
    {
        try
        {
            return typeof(EmbeddedResources).Assembly.GetManifestResourceStream(string.Format(StringLookup.Get(-85490786), resource));
        }
        catch (SystemException)
        {
        }

        return null;
    }

    /// <summary>
    /// A missing resource gives a null stream and therefore null. A stream that cannot report its
    /// Length throws NotSupportedException, which is a SystemException, so that case also gives
    /// null.
    /// </summary>
    internal static byte[] ReadResourceBytes(string resource)
    {
    
        try
        {
            using (Stream stream = typeof(EmbeddedResources).Assembly.GetManifestResourceStream(string.Format(StringLookup.Get(-85490786), resource)))
            {
                if (stream != null)
                {
                    return ReadToEnd(stream);
                }
            }
        }
        catch (SystemException)
        {

        }

        return null;
    }

    /// <summary>
    /// StreamReader reads with its default UTF-8 decoding and honours a byte-order mark if one is
    /// present.
    /// </summary>
    internal static string ReadResourceText(string resource)
    {
        try
        {
            using (Stream stream = typeof(EmbeddedResources).Assembly.GetManifestResourceStream(string.Format(StringLookup.Get(-85490786), resource)))
            {
                if (stream != null)
                {
                    using (StreamReader sr = new StreamReader(stream))
                    {
                        return sr.ReadToEnd();
                    }
                }
            }
        }
        catch (SystemException)
        {

        }

        return null;
    }

    internal static List<string> ReadResourceLines(string resource)
    {
        // The list is created before the try block, so callers always get a list and never null.
        var list = new List<string>();

        try
        {
            using (Stream stream = typeof(EmbeddedResources).Assembly.GetManifestResourceStream(string.Format(StringLookup.Get(-85490786), resource)))
            {
                if (stream != null)
                {
                    using (StreamReader sr = new StreamReader(stream))
                    {                           
                        string resourceKey;

                        while ((resourceKey = sr.ReadLine()) != null)
                        {
                            // Only zero-length lines are dropped; lines holding only white space
                            // are kept.
                            if (!string.IsNullOrEmpty(resourceKey))
                            {
                                list.Add(resourceKey);
                            }
                        }
                    }
                }
            }
        }
        catch (SystemException)
        {

        }

        return list;
    }


    /// <summary>
    /// Allocates a buffer of exactly stream.Length bytes and fills it with a single Read call.
    /// </summary>
    static byte[] ReadToEnd(Stream stream)
    {
        var data = new byte[stream.Length];
        stream.Read(data, 0, data.Length);
        return data;
    }
}
