/*
 * Formats a DateTime with a format string obtained from StringLookup.
 */
using System;
using System.Data.SqlClient;

public static class DateTimeExtensions
{
    public static string FormatDate(this DateTime value)
    {
        return value.ToString(StringLookup.Get(-85459248));
    }
}
