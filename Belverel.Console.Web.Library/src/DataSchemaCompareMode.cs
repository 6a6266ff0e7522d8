/*
 * Lists four comparison modes for a target value, from not-equal to greater-than.
 */
using System;
using System.Web;

namespace Belverel.Console.Web.Library
{
    public enum DataSchemaCompareMode
    {
        TargetNotEqual,
        TargetEquals,
        TargetLessThan,
        TargetGreaterThan
    }
}
