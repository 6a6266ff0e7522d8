/*
 * Tests whether a string starts and ends with fixed resource-string markers and is longer than
 * four characters.
 */
using System;

namespace Belverel.DataSync.Run
{
	internal static class DelimitedText
	{
		public static bool IsDelimited(string value)
		{
			return value != null && value.StartsWith(ResourceStrings.GetString(-1051511027)) && value.EndsWith(ResourceStrings.GetString(-1051511036)) && value.Length > 4;
		}
	}
}
