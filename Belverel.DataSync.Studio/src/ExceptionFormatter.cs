/*
 * Renders an exception and its inner-exception chain as one line per level, type name then
 * message; null input gives an empty string.
 */
using System;
using System.Text;

internal static class ExceptionFormatter
{
	public static string FormatExceptionChain(Exception e)
	{
		StringBuilder stringBuilder = new StringBuilder();
		Exception ex = e;
		string text = string.Empty;
		while (ex != null)
		{
			stringBuilder.AppendLine(string.Format("{0}{1}: {2}", text, ex.GetType().Name, ex.Message));
			ex = ex.InnerException;
			// Each level is indented seven spaces more: the first line has none, the second 7, the
			// third 14.
			text += "       ";
		}
		return stringBuilder.ToString();
	}
}
