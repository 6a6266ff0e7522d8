/*
 * Small static string utilities: lenient parsing to int or bool that gives 0 or false on failure,
 * picking the first non-empty value, masking passwords in connection strings for display, turning
 * URLs into file-name-safe text, case-aware replacement and quote stripping.
 * AsDBConnectionStringForDisplay relies on StringSplit to break each segment into key and value.
 */
using System;
using System.Text;
using System.Xml;
using System.Data.Common;
using System.Linq;

namespace Belverel.Console.Library
{
    public static class StringHelper
	{
        /// <summary>
        /// Null, empty or unparsable text gives 0, so "12a" and "" both return 0, while "-7"
        /// returns -7.
        /// </summary>
        public static int AsInt(string s)
        {
            int temp;

            if (!String.IsNullOrEmpty(s) && Int32.TryParse(s, out temp))
            {
                return temp;
            }

            return 0;
        }

        /// <summary>
        /// Only text that bool.TryParse accepts, such as "True" or "false", yields its value;
        /// anything else gives false.
        /// </summary>
        public static bool AsBool(string s)
        {
            bool temp;

            if (!String.IsNullOrEmpty(s) && bool.TryParse(s, out temp))
            {
                return temp;
            }

            return false;
        }

		/// <summary>
		/// Empty strings count as missing, so ("", "b", "c") returns "b".
		/// </summary>
		public static string ThisOrThat(string value1, string value2, string defaultValue)
		{
			if (!String.IsNullOrEmpty(value1))
			{
				return value1;
			}

			if (!String.IsNullOrEmpty(value2))
			{
				return value2;
			}

			return defaultValue;
		}

        public static string ThisOrThat(string value1, string value2)
        {
            if (!String.IsNullOrEmpty(value1))
            {
                return value1;
            }

            if (!String.IsNullOrEmpty(value2))
            {
                return value2;
            }

            return null;
        }

		public static string IfThisElse(bool condition, string value1, string value2)
		{
			if (condition)
			{
				return value1;
			}

			return value2;
		}

		/// <summary>
		/// Only an XmlException falls back to the unchanged input; any other exception propagates.
		/// </summary>
		public static string TryFormatXml(string value)
		{
			try 
			{
				return XmlHelper.FormatXmlDocument(value, new UTF8Encoding()); 
			}
			catch (XmlException)
			{ }

			return value;
		}

		public static string AsDBConnectionStringForDisplay(string value)
		{
			string returnValue = String.Empty;
			bool addSplit = false;

			// Empty segments from a trailing or doubled ';' are dropped, and each remaining
			// segment is split on '=' into key and value.
			foreach (StringSplit ss in from y in value.Split(';')
                                       where !String.IsNullOrEmpty(y)
                                       select new StringSplit(y, '='))
			{
				// A whitespace-only segment leaves Value1 null and is skipped without adding a
				// separator.
				if (ss != null && ss.Value1 != null)
				{
					if (addSplit)
					{
						returnValue += ";";
					}

					// Password and Pwd values are replaced by seven stars, so
					// "Server=x;Password=abc;" becomes "Server=x;Password=*******".
					if (ss.Value1.Equals("Password", StringComparison.OrdinalIgnoreCase))
					{
						returnValue += String.Format("{0}=*******", ss.Value1);
					}
					else if (ss.Value1.Equals("Pwd", StringComparison.OrdinalIgnoreCase))
					{
						returnValue += String.Format("{0}=*******", ss.Value1);
					}
					else
					{
						if (String.IsNullOrEmpty(ss.Value2))
						{
							returnValue += ss.Value1;
						}
						else
						{
							returnValue += String.Format("{0}={1}", ss.Value1, ss.Value2);
						}
					}

					addSplit = true;
				}
			}

			return returnValue;
		}

		public static string AsODBCConnectionStringForDisplay(string value)
		{
			try
			{
				// Passing true selects ODBC parsing rules. The builder's keys are
				// case-insensitive, so "PWD" also matches "pwd", and the rebuilt string may be
				// formatted differently from the input.
				DbConnectionStringBuilder ConnectionString = new DbConnectionStringBuilder(true);

				ConnectionString.ConnectionString = value;

				object p;

				if (ConnectionString.TryGetValue("password", out p))
				{
					ConnectionString["password"] = "********";
				}

				object pw;

				if (ConnectionString.TryGetValue("pwd", out pw))
				{
					ConnectionString["pwd"] = "********";
				}

				return ConnectionString.ConnectionString;
			}
			catch (ArgumentException)
			{
				return value;
			}
		}

		//Replaces every character that is not allowed in a file name with a dash
		public static string UrlToFilePath(string value)
		{
			string filter = "abcdefghijklmnopqrstuvwxyz_-01234567890";

			if (value.StartsWith("https"))
			{
				return UrlToFilePath(value.Substring(5));
			}

			if (value.StartsWith("http"))
			{
				return UrlToFilePath(value.Substring(4));
			}
			
			string byteResult = string.Empty;

			foreach (char c in value)
			{
				if (filter.IndexOf(c.ToString(), StringComparison.OrdinalIgnoreCase) != -1)
				{
					byteResult += c.ToString();
				}
				else
				{
					byteResult += "-";
				}
			}

			//Fixup dashes at begining and end
			while (byteResult.StartsWith("-"))
			{
				byteResult = byteResult.Substring(1);
			}

			while (byteResult.EndsWith("-"))
			{
				byteResult = byteResult.Substring(0, byteResult.Length - 1);
			}

			return byteResult;
		}

        /// <summary>
        /// Replace all instances of the oldValue with the newValue
        /// </summary>
        /// <param name="str">String</param>
        /// <param name="oldValue">Old Value</param>
        /// <param name="newValue">New Value</param>
        /// <param name="comparison">String Comparison</param>
        /// <returns>String</returns>
        public static string Replace(this string str, string oldValue, string newValue, StringComparison comparison)
        {
            int loopCount = 0;
            string text = str;

            // A null newValue deletes each match.
            if (newValue == null)
                newValue = String.Empty;

            int position = text.IndexOf(oldValue, comparison);

            while (position > -1)
            {
                text = text.Remove(position, oldValue.Length);
                text = text.Insert(position, newValue);
                // The search resumes after the inserted text, so a newValue containing oldValue is
                // not replaced again: "aXbX" with "x" replaced by "yx", ignoring case, gives
                // "ayxbyx".
                loopCount = position + newValue.Length;
                position = text.IndexOf(oldValue, loopCount, comparison);
            }

            return text;
        }

        public static string StripQuotes(string value)
        {
            // Recursion removes every leading quote, then every trailing one, so ""a"b"" becomes
            // a"b with the inner quote kept.
            if (!string.IsNullOrEmpty(value))
            {
                if (value.StartsWith("\""))
                {
                    return StripQuotes(value.Substring(1));
                }

                if (value.EndsWith("\""))
                {
                    return StripQuotes(value.Substring(0, value.Length - 1));
                }
            }

            return value;
        }
    }
}
