/*
 * Reads files embedded in this assembly under the Belverel.DataSync.Run.Config.SqlSchemas. prefix,
 * given only the trailing name, as a stream, bytes, text or non-empty lines. Each reader swallows
 * SystemException and falls back to null, or to the lines gathered so far for ReadResourceLines.
 */
using System.Collections.Generic;
using System.IO;
using static System.String;

internal sealed class EmbeddedResourceReader
{
	public EmbeddedResourceReader()
	{
	}

	/// <summary>
	/// The caller owns and must dispose the returned stream, which is null when no resource
	/// matches.
	/// </summary>
	public static Stream OpenResourceStream( string s)
	{
		try
		{
			return typeof( EmbeddedResourceReader ).Assembly.GetManifestResourceStream( $"Belverel.DataSync.Run.Config.SqlSchemas.{s}" );
		}
		catch (System.SystemException)
		{
		}

		return null;
	}

	public static byte[] ReadResourceBytes( string s)
	{
		try
		{
			using(Stream stream = typeof(EmbeddedResourceReader).Assembly.GetManifestResourceStream($"Belverel.DataSync.Run.Config.SqlSchemas.{s}"))
			{
				if (stream != null)
					return ReadBytes(stream);
			}
		}
		catch (System.SystemException)
		{
		}

		return null;
	}

	public static string ReadResourceText( string s)
	{
		try
		{
			using (Stream stream = typeof(EmbeddedResourceReader).Assembly.GetManifestResourceStream($"Belverel.DataSync.Run.Config.SqlSchemas.{s}"))
			{
				if (stream != null)
					using (StreamReader reader = new StreamReader(stream))
						return reader.ReadToEnd();
			}
		}
		catch (System.SystemException)
		{
		}

		return null;
	}

	public static List<string> ReadResourceLines( string s)
	{
		var items = new List<string>();
		try
		{
			using (Stream stream = typeof(EmbeddedResourceReader).Assembly.GetManifestResourceStream($"Belverel.DataSync.Run.Config.SqlSchemas.{s}"))
			{
				if (stream != null)
					using (StreamReader reader = new StreamReader(stream))
					{
						// Empty lines are dropped, so content "a", "", "b" yields two items.
						while (reader.ReadLine() is { } str)
							if (!IsNullOrEmpty(str))
								items.Add(str);
					}
			}
		}
		catch (System.SystemException)
		{
		}

		return items;
	}

	/// <summary>
	/// Sizes one buffer from stream.Length and fills it with a single Read call.
	/// </summary>
	static byte[] ReadBytes(Stream stream)
	{
		byte[] data = new byte[stream.Length];
		stream.Read( data, 0, data.Length );
		return data;
	}
}
