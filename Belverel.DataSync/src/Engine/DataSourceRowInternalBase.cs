/*
 * Supplies the function library that data-transformation mapping scripts call for each row:
 * null-aware logic, arithmetic, string, date, encoding, hashing, file and JSON helpers, plus
 * lookups against other data sources. Most helpers only transform their arguments, but one
 * instance also keeps state across calls: a random generator, the set behind ISDUPLICATE, the
 * NEXTINT counter, lazily created MD5 and SHA1 helpers that Dispose releases, and two lookup
 * caches. LOOKUPEX, LOOKUPA and LOOKUPB build a signature from the column, source and key column
 * names. They load the whole lookup table once into _lookupCache under that signature, and then
 * answer each call from a key that GetKey composes from the call's values. The incremental lookups
 * instead ask the reader for one value and memoize it per key combination in _incrementalCache.
 * Properties, DataSourceA and DataSourceB are assigned from outside after construction, before the
 * methods that read them run.
 */
using Newtonsoft.Json.Linq;
using Belverel.DataSync.Helpers;
using Belverel.DataSync.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Linq;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Web;

namespace Belverel.DataSync.Engine
{
    /// <summary>
    /// The public upper-case methods are the vocabulary a mapping script calls. Because counters,
    /// caches and the duplicate set live in fields, their effects carry from one row to the next
    /// for as long as the same instance is reused. Disposing through IDisposable touches only the
    /// hash helpers; the caches and the duplicate set are left as they are.
    /// </summary>
    public class DataSourceRowInternalBase : IDisposable
    {
        /// <summary>
        /// Seeded from Environment.TickCount, so two instances built within the same tick receive
        /// the same seed and produce the same RND and RNDDOUBLE sequence.
        /// </summary>
        private readonly Random _random = new Random(Environment.TickCount);

        /// <summary>
        /// Backs ISDUPLICATE with an ordinal, case-insensitive comparer, so "ABC" and "abc" count
        /// as one value. Entries are only ever added, so the set grows for the life of the
        /// instance.
        /// </summary>
        private readonly HashSet<string> _seenValues =
            new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Nothing in this class creates the dictionary, so Properties must be assigned before
        /// PROPERTY is called; the key comparer is whatever the assigned dictionary uses.
        /// </summary>
        private Dictionary<string, string> _properties;
        /// <summary>
        /// Both hash helpers start null, are created on first use by GetMD5 or GetSha1, and are
        /// disposed and reset to null by Dispose.
        /// </summary>
        private HashHelper _md5Helper;
        private HashHelper _sha1Helper;
        /// <summary>
        /// The two sources read by SETTINGA and SETTINGB and by the A-side and B-side lookups; only
        /// the Settings and Reader members are used here.
        /// </summary>
        private DataTransformSource _sourceA;
        private DataTransformSource _sourceB;

        /// <summary>
        /// Starts at 1 because NEXTINT returns the current value before incrementing it, so the
        /// first call yields 1, the second 2, and so on.
        /// </summary>
        private int _rowNum = 1;

        /// <summary>
        /// Maps a lookup signature to a table from composed key to column value. LOOKUPEX, LOOKUPA
        /// and LOOKUPB each fill an entry once per signature, and nothing removes entries, so
        /// changes made to the source after the first load are not seen by later calls.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, object>> _lookupCache =
            new Dictionary<string, Dictionary<string, object>>();

        /// <summary>
        /// Maps a signature that includes the key values to the single value an incremental lookup
        /// returned. Null results are stored as well, so a key that found nothing is not sent to
        /// the reader again.
        /// </summary>
        private readonly Dictionary<string, object> _incrementalCache =
            new Dictionary<string, object>();

        /// <summary>
        /// Private DataSourceRow Properties used as part of Data Transformation Mapping Scripts
        /// </summary>
        public Dictionary<string, string> Properties
        {
            get => _properties;
            set => _properties = value;
        }

        /// <summary>
        /// Does no work; every field is set by its initializer, and Properties and both data
        /// sources are assigned by the caller afterwards.
        /// </summary>
        public DataSourceRowInternalBase()
        {
        }

        /// <summary>
        /// Creates one MD5 helper on the first MD5HASH call and returns the same instance on every
        /// later call; the ?? assignment stores and returns the new helper in one expression.
        /// </summary>
        private HashHelper GetMD5()
        {
            return _md5Helper ?? (_md5Helper = new HashHelper(HashHelper.HashType.MD5));
        }

        /// <summary>
        /// Same lazy pattern as GetMD5, for SHA1HASH.
        /// </summary>
        private HashHelper GetSha1()
        {
            return _sha1Helper ?? (_sha1Helper = new HashHelper(HashHelper.HashType.SHA1));
        }

        /// <summary>
        /// Hidden from IntelliSense but callable from scripts. EnsureSufficientExecutionStack
        /// throws InsufficientExecutionStackException when too little stack remains, which turns
        /// deep recursion into a catchable exception instead of a process-ending stack overflow.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected void ASSERTSTACKOVERFLOW()
        {
            RuntimeHelpers.EnsureSufficientExecutionStack();
        }

        /// <summary>
        /// Returns the value for a name only when Properties contains it, so a missing name gives
        /// null rather than a KeyNotFoundException.
        /// </summary>
        public string PROPERTY(string name)
        {
            // Just do a quick look up of the properties here, return null if not set.
            if (Properties.ContainsKey(name))
                return Properties[name];

            return null;
        }

        /// <summary>
        /// Returns null both when no source A is assigned and when its Settings lacks the name, so
        /// a script cannot tell those two cases apart from the result.
        /// </summary>
        public string SETTINGA(string name)
        {
            if (DataSourceA != null && DataSourceA.Settings.ContainsKey(name))
                return DataSourceA.Settings[name];

            return null;
        }

        /// <summary>
        /// Mirror of SETTINGA for source B, with the same null results.
        /// </summary>
        public string SETTINGB(string name)
        {
            if (DataSourceB != null && DataSourceB.Settings.ContainsKey(name))
                return DataSourceB.Settings[name];

            return null;
        }

        /// <summary>
        /// Null rules come first: two nulls are equal, and exactly one null is not. When the
        /// runtime types differ, b is converted to a's type with DataSchemaTypeConverter and the
        /// comparison is repeated. Two strings are sent to the case-insensitive string overload;
        /// anything else uses a.Equals(b).
        /// </summary>
        public bool EQUALS(object a, object b)
        {
            if (a == null && b != null)
                return false;
            if (a != null && b == null)
                return false;
            if (a == null && b == null)
                return true;

            // The left operand's type decides the conversion. EQUALS(5, "5") converts "5" to int
            // and compares 5 with 5, while EQUALS("5", 5) converts 5 to a string. If the
            // conversion gives null, the recursive call returns false under the one-null rule.
            if (a.GetType() != b.GetType())
            {
                // Convert B to a
                return EQUALS(a, DataSchemaTypeConverter.ConvertTo(b, a.GetType()));
            }

            // Callers holding object-typed values bind to this overload at compile time, so this
            // check is what gives two boxed strings the case-insensitive comparison.
            if (a.GetType() == typeof(string) && b.GetType() == typeof(string))
                return EQUALS((string)a, (string)b);

            return a.Equals(b);
        }

        /// <summary>
        /// Ordinal and case-insensitive: "Abc" equals "ABC", and no culture rules are applied. Null
        /// handling is the same as in the object overload.
        /// </summary>
        public bool EQUALS(string a, string b)
        {
            if (a == null && b != null)
                return false;
            if (a != null && b == null)
                return false;
            if (a == null && b == null)
                return true;

            return a.Equals(b, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Both COMPARE overloads only forward to EQUALS, so the two-argument form also ignores
        /// case.
        /// </summary>
        public bool COMPARE(string a, string b)
        {
            return EQUALS(a, b);
        }

        public bool COMPARE(string a, string b, bool ignoreCase)
        {
            return EQUALS(a, b, ignoreCase);
        }

        /// <summary>
        /// With ignoreCase false the strings must match exactly, code unit by code unit; with true
        /// the comparison behaves like the two-argument overload.
        /// </summary>
        public bool EQUALS(string a, string b, bool ignoreCase)
        {
            if (a == null && b != null)
                return false;
            if (a != null && b == null)
                return false;
            if (a == null && b == null)
                return true;

            return a.Equals(b, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
        }

        /// <summary>
        /// A three-valued conditional. A null condition yields null whatever the branches hold,
        /// false picks falseValue, and true picks trueValue. For example IF(null, 1, 2) returns
        /// null and IF(false, 1, 2) returns 2.
        /// </summary>
        public object IF(bool? condition, object trueValue, object falseValue)
        {
            if (!condition.HasValue)
                return null;

            return condition.Value == false ? falseValue : trueValue;
        }

        /// <summary>
        /// Every typed overload from here to the Guid one repeats the same rule. They exist so that
        /// a script's result keeps a typed nullable, or a typed array, instead of falling back to
        /// object.
        /// </summary>
        public bool? IF(bool? condition, bool? trueValue, bool? falseValue)
        {
            if (!condition.HasValue)
                return null;

            return condition.Value == false ? falseValue : trueValue;
        }

        public string IF(bool? condition, string trueValue, string falseValue)
        {
            if (!condition.HasValue)
                return null;

            return condition.Value == false ? falseValue : trueValue;
        }

        public string[] IF(bool? condition, string[] trueValue, string[] falseValue)
        {
            if (!condition.HasValue)
                return null;

            return condition.Value == false ? falseValue : trueValue;
        }

        public byte? IF(bool? condition, byte? trueValue, byte? falseValue)
        {
            if (!condition.HasValue)
                return null;

            return condition.Value == false ? falseValue : trueValue;
        }

        public byte[] IF(bool? condition, byte[] trueValue, byte[] falseValue)
        {
            if (!condition.HasValue)
                return null;

            return condition.Value == false ? falseValue : trueValue;
        }

        public short? IF(bool? condition, short? trueValue, short? falseValue)
        {
            if (!condition.HasValue)
                return null;

            return condition.Value == false ? falseValue : trueValue;
        }

        public int? IF(bool? condition, int? trueValue, int? falseValue)
        {
            if (!condition.HasValue)
                return null;

            return condition.Value == false ? falseValue : trueValue;
        }

        public int[] IF(bool? condition, int[] trueValue, int[] falseValue)
        {
            if (!condition.HasValue)
                return null;

            return condition.Value == false ? falseValue : trueValue;
        }

        public long? IF(bool? condition, long? trueValue, long? falseValue)
        {
            if (!condition.HasValue)
                return null;

            return condition.Value == false ? falseValue : trueValue;
        }

        public double? IF(bool? condition, double? trueValue, double? falseValue)
        {
            if (!condition.HasValue)
                return null;

            return condition.Value == false ? falseValue : trueValue;
        }

        public decimal? IF(bool? condition, decimal? trueValue, decimal? falseValue)
        {
            if (!condition.HasValue)
                return null;

            return condition.Value == false ? falseValue : trueValue;
        }

        public float? IF(bool? condition, float? trueValue, float? falseValue)
        {
            if (!condition.HasValue)
                return null;

            return condition.Value == false ? falseValue : trueValue;
        }

        public DateTime? IF(bool? condition, DateTime? trueValue, DateTime? falseValue)
        {
            if (!condition.HasValue)
                return null;

            return condition.Value == false ? falseValue : trueValue;
        }

        public Guid? IF(bool? condition, Guid? trueValue, Guid? falseValue)
        {
            if (!condition.HasValue)
                return null;

            return condition.Value == false ? falseValue : trueValue;
        }

        /// <summary>
        /// Returns null only when the array is null or every element is null. Otherwise a null
        /// element counts as false, so AND(true, null) is false, AND(true, true) is true, and
        /// AND(null, null) is null. An empty call also gives null, because Any finds no value.
        /// </summary>
        public bool? AND(params bool?[] conditions)
        {
            if (conditions != null && conditions.Any(x => x.HasValue))
            {
                var val = true;
                foreach (var condition in conditions)
                    val = val && condition.HasValue && condition.Value;

                return val;
            }

            return null;
        }

        /// <summary>
        /// Null elements are skipped rather than making the result null: OR(false, null) is false
        /// and OR(true, null) is true. All-null, empty or null arrays yield null.
        /// </summary>
        public bool? OR(params bool?[] conditions)
        {
            if (conditions != null && conditions.Any(x => x.HasValue))
            {
                var val = false;
                foreach (var condition in conditions.Where(x => x.HasValue).Select(x => x.Value))
                    val |= condition;

                return val;
            }

            return null;
        }

        /// <summary>
        /// Keeps three-valued logic: NOT(null) stays null, while true and false invert.
        /// </summary>
        public bool? NOT(bool? condition)
        {
            if (!condition.HasValue)
                return null;

            return !condition.Value;
        }

        /// <summary>
        /// Starts from all bits set (~0, which is -1) so the first value passes through unchanged;
        /// BITWISEAND(12, 10) gives 8. With no arguments the start is 0 instead, so the result is
        /// 0.
        /// </summary>
        public int BITWISEAND(params int[] values)
        {
            var result = values.Length > 0 ? ~0 : 0;

            foreach (var value in values)
                result &= value;

            return result;
        }

        /// <summary>
        /// ORs every value into 0, so BITWISEOR(12, 10) gives 14 and an empty call gives 0.
        /// </summary>
        public int BITWISEOR(params int[] values)
        {
            var result = 0;

            foreach (var value in values)
                result |= value;

            return result;
        }

        /// <summary>
        /// XORs every value into 0: BITWISEXOR(12, 10) gives 6, and a value listed twice cancels
        /// itself out.
        /// </summary>
        public int BITWISEXOR(params int[] values)
        {
            var result = 0;

            foreach (var value in values)
                result = result ^ value;

            return result;
        }

        /// <summary>
        /// XORs all values together and then inverts the bits. BITWISECOMPLEMENT(5) is ~5, which is
        /// -6. BITWISECOMPLEMENT(12, 10) is ~6, which is -7. An empty call is ~0, which is -1.
        /// </summary>
        public int BITWISECOMPLEMENT(params int[] values)
        {
            var result = 0;

            foreach (var value in values)
                result = result ^ value;

            return ~result;
        }

        /// <summary>
        /// Null stays null; for a negative input Math.Sqrt returns NaN rather than throwing.
        /// </summary>
        public double? SQRT(double? value)
        {
            if (value.HasValue)
                return Math.Sqrt(value.Value);

            return null;
        }

        public bool TRUE()
        {
            return true;
        }

        public bool FALSE()
        {
            return false;
        }

        public bool ISNULL(object value)
        {
            return value == null;
        }

        public bool ISNOTNULL(object value)
        {
            return value != null;
        }

        /// <summary>
        /// ISNULLOREMPTY and ISNULLORWHITESPACE only wrap the string methods; the second also
        /// treats "  " and tab-only strings as empty.
        /// </summary>
        public bool ISNULLOREMPTY(string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public bool ISNULLORWHITESPACE(string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }

        /// <summary>
        /// The index is 1-based and must lie between 1 and values.Length. CHOOSE(2, "a", "b", "c")
        /// reads values[1] and returns "b". A null, zero, negative or too-large index returns null
        /// instead of throwing. The comparisons on the nullable int are lifted, and the HasValue
        /// test runs first.
        /// </summary>
        public string CHOOSE(int? index, params string[] values)
        {
            if (!index.HasValue || !(index > 0) || !(index < values.Length + 1))
                return null;

            return values[index.Value - 1];
        }

        public int? CHOOSE(int? index, params int?[] values)
        {
            if (!index.HasValue || !(index > 0) || !(index < values.Length + 1))
                return null;

            return values[index.Value - 1];
        }

        public double? CHOOSE(int? index, params double?[] values)
        {
            if (!index.HasValue || !(index > 0) || !(index < values.Length + 1))
                return null;

            return values[index.Value - 1];
        }

        /// <summary>
        /// Same index rule as the typed overloads. The compiler falls back to this one when the
        /// arguments are of mixed types.
        /// </summary>
        public object CHOOSE(int? index, params object[] values)
        {
            if (!index.HasValue || !(index > 0) || !(index < values.Length + 1))
                return null;

            return values[index.Value - 1];
        }

        public int LENGTH(string value)
        {
            return LEN(value);
        }

        /// <summary>
        /// Null and empty both give 0; LENGTH is a plain alias for this method.
        /// </summary>
        public int LEN(string value)
        {
            if (string.IsNullOrEmpty(value))
                return 0;

            return value.Length;
        }

        public int DATALENGTH(byte[] data)
        {
            // Return the length of the data in the byte array
            if (data == null)
                return 0;

            return data.Length;
        }

        /// <summary>
        /// Empty or null input yields null rather than an empty array. Text that is not valid
        /// Base64 makes Convert.FromBase64String throw FormatException.
        /// </summary>
        public byte[] FROMBASE64(string value)
        {
            if (string.IsNullOrEmpty(value))
                return null;

            return Convert.FromBase64String(value);
        }

        public string TOBASE64(byte[] data)
        {
            if (data == null)
                return null;

            return Convert.ToBase64String(data);
        }

        /// <summary>
        /// Parses a binary security identifier starting at offset 0 and returns its standard string
        /// form from SecurityIdentifier.ToString. Null or empty input returns null on every
        /// platform, before the platform check is reached.
        /// </summary>
        public string TOSID(byte[] data)
        {
            // Only supported on Windows.
            if (data == null || data.Length == 0)
                return null;

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                return new SecurityIdentifier(data, 0).ToString();

            throw new PlatformNotSupportedException("Convert Bytes To SID");
        }

        /// <summary>
        /// All four named encoders funnel into TOBYTEARRAY(value, encoding). ASCII replaces any
        /// character above 127 with '?', so non-ASCII text is not preserved.
        /// </summary>
        public byte[] TOBYTEARRAYASCII(string value)
        {
            return TOBYTEARRAY(value, Encoding.ASCII);
        }

        public byte[] TOBYTEARRAYUTF8(string value)
        {
            return TOBYTEARRAY(value, Encoding.UTF8);
        }

        public byte[] TOBYTEARRAYUNICODE(string value)
        {
            return TOBYTEARRAY(value, Encoding.Unicode);
        }

        /// <summary>
        /// Encoding.Default depends on the runtime: on .NET Core and later it is UTF-8, while on
        /// .NET Framework it is the system's ANSI code page.
        /// </summary>
        public byte[] TOBYTEARRAY(string value)
        {
            return TOBYTEARRAY(value, Encoding.Default);
        }

        /// <summary>
        /// Unlike most helpers here there is no null guard, so a null value reaches
        /// Encoding.GetBytes directly.
        /// </summary>
        public byte[] TOBYTEARRAY(string value, Encoding encoding)
        {
            return encoding.GetBytes(value);
        }

        /// <summary>
        /// The return type cannot be null, so a missing date is signalled by long.MinValue.
        /// Otherwise ToFileTime treats the value as local time and returns Windows file-time ticks
        /// in UTC.
        /// </summary>
        public long TOFILETIME(DateTime? value)
        {
            if (!value.HasValue) return long.MinValue;
            return value.Value.ToFileTime();
        }

        /// <summary>
        /// Same sentinel as TOFILETIME. ToFileTimeUtc treats the value as already UTC unless its
        /// Kind is Local.
        /// </summary>
        public long TOFILETIMEUTC(DateTime? value)
        {
            if (!value.HasValue) return long.MinValue;
            return value.Value.ToFileTimeUtc();
        }

        /// <summary>
        /// ToUniversalTime treats a value of Unspecified kind as local time and converts it; a
        /// value already of Utc kind is returned unchanged.
        /// </summary>
        public DateTime? TOUTC(DateTime? value)
        {
            if (value.HasValue)
                return value.Value.ToUniversalTime();

            return null;
        }

        /// <summary>
        /// ToLocalTime treats Unspecified as UTC and converts it; a value already of Local kind is
        /// returned unchanged.
        /// </summary>
        public DateTime? TOLOCAL(DateTime? value)
        {
            if (value.HasValue)
                return value.Value.ToLocalTime();

            return null;
        }

        public int SEARCH(string searchText, string value)
        {
            return SEARCH(searchText, value, 0);
        }

        public int INSTR(string searchText, string value)
        {
            return SEARCH(searchText, value);
        }

        /// <summary>
        /// Searches for the specified string and returns the position as a Integer, count starts at 1.
        /// </summary>
        /// <param name="searchText"></param>
        /// <param name="value"></param>
        /// <param name="start"></param>
        /// <returns></returns>
        public int SEARCH(string searchText, string value, int start)
        {
            // The result is 1-based, and 0 means not found or an empty argument, because IndexOf's
            // -1 plus 1 is 0. SEARCH("lo", "Hello") finds index 3 and returns 4. start is also
            // 1-based, so start 3 begins at index 2, and start 0 or below searches from the
            // beginning. Matching ignores case.
            if (!string.IsNullOrEmpty(value) && !string.IsNullOrEmpty(searchText))
            {
                if (start > 0)
                    return value.IndexOf(searchText, start - 1, StringComparison.OrdinalIgnoreCase) + 1;

                return value.IndexOf(searchText, 0, StringComparison.OrdinalIgnoreCase) + 1;
            }

            return 0;
        }

        /// <summary>
        /// The argument order is the search text first, then the value. A null or empty value gives
        /// false before StartsWith runs, and matching ignores case.
        /// </summary>
        public bool STARTSWITH(string searchText, string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;

            return value.StartsWith(searchText, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Same argument order and case rule as STARTSWITH, checked against the end of the value.
        /// </summary>
        public bool ENDSWITH(string searchText, string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;

            return value.EndsWith(searchText, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Searches the specified string and returns the position as a Integer.
        /// </summary>
        /// <param name="searchText"></param>
        /// <param name="value"></param>
        /// <param name="start"></param>
        /// <returns></returns>
        public int INSTR(string searchText, string value, int start)
        {
            return SEARCH(searchText, value, start);
        }

        /// <summary>
        /// Removes whitespace from the left side of a string.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public string LTRIM(string value)
        {
            // Null and empty strings are returned as they are, so a null keeps flowing through
            // chained string helpers; TRIM and RTRIM below follow the same rule.
            if (string.IsNullOrEmpty(value))
                return value;

            return value.TrimStart();
        }

        /// <summary>
        /// Removes whitespace from the right side of a string.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public string RTRIM(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;

            return value.TrimEnd();
        }

        /// <summary>
        /// Removes whitespace from both sides of a string.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public string TRIM(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;

            return value.Trim();
        }

        /// <summary>
        /// Uses the invariant culture, so the result does not depend on the machine's culture.
        /// LOWER below does the same.
        /// </summary>
        public string UPPER(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;

            return value.ToUpperInvariant();
        }

        public string LOWER(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;

            return value.ToLowerInvariant();
        }

        /// <summary>
        /// Uses the current thread's culture. ToTitleCase capitalises each word and lowercases the
        /// rest of it, but leaves words written entirely in capitals unchanged, so "hello WORLD"
        /// becomes "Hello WORLD".
        /// </summary>
        public string PROPER(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;

            return
                Thread.CurrentThread.CurrentCulture
                    .TextInfo
                    .ToTitleCase(value);
        }

        /// <summary>
        /// Extracts a substring from a string, starting from the left-most character.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="num"></param>
        /// <returns></returns>
        public string LEFT(string value, int num)
        {
            // LEFT("abcdef", 3) gives "abc", and a num at or above the length returns the whole
            // string. Null and empty input both return null, not an empty string.
            if (!string.IsNullOrEmpty(value))
            {
                if (value.Length > num)
                    return value.Substring(0, num);

                return value;
            }

            return null;
        }

        /// <summary>
        /// Extracts a substring from a string starting from the right-most character.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="num"></param>
        /// <returns></returns>
        public string RIGHT(string value, int num)
        {
            // RIGHT("abcdef", 2) takes Substring(4) and returns "ef". A num at or above the length
            // returns the whole string, and null or empty input returns null.
            if (!string.IsNullOrEmpty(value))
            {
                if (value.Length > num)
                    return value.Substring(value.Length - num);

                return value;
            }

            return null;
        }

        /// <summary>
        /// Extracts a substring from a string (a string in the middle of a string), starting from any position you specify.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="start"></param>
        /// <param name="num"></param>
        /// <returns></returns>
        public string MID(string value, int start, int num)
        {
            // start is 1-based. MID("abcdef", 2, 3) checks 6 >= 4 and returns Substring(1, 3),
            // which is "bcd". If the slice runs past the end, the tail is returned: MID("abcdef",
            // 5, 10) returns "ef". If start lies beyond length+1, for example 9, the whole string
            // comes back.
            if (!string.IsNullOrEmpty(value))
            {
                if ((value.Length) >= (start - 1 + num))
                    return value.Substring(start - 1, num);

                if ((value.Length) >= (start - 1))
                    return value.Substring(start - 1);

                return value;
            }

            return null;
        }

        /// <summary>
        /// Extracts a substring from a string (a string in the middle of a string), starting from any position you specify.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="start"></param>
        /// <returns></returns>
        public string MID(string value, int start)
        {
            // Returns from the 1-based start to the end: MID("abcdef", 3) gives "cdef". As in the
            // three-argument form, a start beyond length+1 returns the whole string.
            if (!string.IsNullOrEmpty(value))
            {
                if ((value.Length) >= (start - 1))
                    return value.Substring(start - 1);

                return value;
            }

            return null;
        }

        public string SUBSTR(string value, int start, int num)
        {
            if (!string.IsNullOrEmpty(value))
            {
                // start is 0-based here, unlike MID: SUBSTR("abcdef", 2, 3) returns "cde". A slice
                // past the end returns the tail, and a start beyond the length returns null.
                if ((value.Length) >= (start + num))
                    return value.Substring(start, num);

                if ((value.Length) >= start)
                    return value.Substring(start);
            }

            return null;
        }

        public string SUBSTR(string value, int start)
        {
            if (!string.IsNullOrEmpty(value))
            {
                // When start is beyond the length, this overload returns the whole value instead
                // of null; SUBSTR("abcdef", 4) returns "ef".
                if ((value.Length) >= start)
                    return value.Substring(start);

                return value;
            }

            return null;
        }

        /// <summary>
        /// Left-pads a string with 0s up to a certain length.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="num"></param>
        /// <returns></returns>
        public string PADLEFT(string value, int num)
        {
            return PADLEFT(value, "0", num);
        }

        /// <summary>
        /// Left-pads a string with Charater up to a certain length.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="charater"></param>
        /// <param name="num"></param>
        /// <returns></returns>
        public string PADLEFT(string value, string charater, int num)
        {
            // The whole pad string is prepended on each pass until the length reaches num.
            // PADLEFT("42", 5) uses "0" and returns "00042". A multi-character pad can go past
            // num: PADLEFT("7", "ab", 4) gives "ab7" (3 characters) and then "abab7" (5). Null or
            // empty values are returned unpadded.
            if (!string.IsNullOrEmpty(value) && value.Length < num)
            {
                var newVal = value;
                while (newVal.Length < num)
                    newVal = charater + newVal;

                return newVal;
            }

            return value;
        }

        /// <summary>
        /// Right-pads a string with 0s up to a certain length.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="num"></param>
        /// <returns></returns>
        public string PADRIGHT(string value, int num)
        {
            return PADRIGHT(value, "0", num);
        }

        /// <summary>
        /// Right-pads a string with Charater up to a certain length.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="charater"></param>
        /// <param name="num"></param>
        /// <returns></returns>
        public string PADRIGHT(string value, string charater, int num)
        {
            // Same loop appending on the right: PADRIGHT("42", 5) gives "42000". Null or empty
            // values are returned unchanged.
            if (!string.IsNullOrEmpty(value) && value.Length < num)
            {
                var newVal = value;
                while (newVal.Length < num)
                    newVal = newVal + charater;

                return newVal;
            }

            return value;
        }

        /// <summary>
        /// string.Replace matches ordinally and is case-sensitive, and it replaces every
        /// occurrence. Null or empty values are returned as they are.
        /// </summary>
        public string REPLACE(string value, string oldValue, string newValue)
        {
            if (!string.IsNullOrEmpty(value))
                return value.Replace(oldValue, newValue);
            return value;
        }

        public string REPLACEREGEX(string value, string expression, string newValue)
        {
            // Multiline makes ^ and $ match at each line break as well as at the ends of the whole
            // string. newValue may refer to capture groups such as $1.
            if (!string.IsNullOrEmpty(value))
                return Regex.Replace(value, expression, newValue, RegexOptions.Multiline);

            return value;
        }

        public string REPLACEREGEX(string value, string expression, string newValue, bool ignoreCase)
        {
            if (!string.IsNullOrEmpty(value))
                return Regex.Replace(value, expression, newValue, ignoreCase ? RegexOptions.IgnoreCase | RegexOptions.Multiline : RegexOptions.Multiline);

            return value;
        }

        /// <summary>
        /// Only the first character of splitChar is used: SPLIT("a,b;c", ",;") splits on ',' and
        /// returns ["a", "b;c"]. Empty parts are kept.
        /// </summary>
        public string[] SPLIT(string value, string splitChar)
        {
            if (!string.IsNullOrEmpty(value) && !string.IsNullOrEmpty(splitChar))
                return value.Split(splitChar[0]);

            return null;
        }

        /// <summary>
        /// index is 1-based: SPLIT("a,b,c", ",", 2) returns "b". An index past the last part
        /// returns null.
        /// </summary>
        public string SPLIT(string value, string splitChar, int index)
        {
            if (!string.IsNullOrEmpty(value) && !string.IsNullOrEmpty(splitChar))
            {
                var values = value.Split(splitChar[0]);
                if (values.Length > (index - 1))
                    return values[index - 1];
            }

            return null;
        }

        /// <summary>
        /// 1-based like SPLIT: ARRAYINDEX(new[] {"x", "y"}, 2) returns "y", and a null array
        /// returns null.
        /// </summary>
        public string ARRAYINDEX(string[] values, int index)
        {
            if (values != null && values.Length > (index - 1))
                return values[index - 1];

            return null;
        }

        public int? ARRAYINDEX(int[] values, int index)
        {
            if (values != null && values.Length > (index - 1))
                return values[index - 1];

            return null;
        }

        public int ARRAYLEN(object[] values)
        {
            if (values != null)
                return values.Length;

            return 0;
        }

        /// <summary>
        /// string.Join writes null elements as empty strings, so JOIN("-", "a", null, "b") gives
        /// "a--b".
        /// </summary>
        public string JOIN(string separator, params string[] values)
        {
            return string.Join(separator, values);
        }

        /// <summary>
        /// Evaluates a JSONPath expression with Newtonsoft's SelectToken. A path that matches
        /// nothing yields null through the null-conditional, and a match is converted with
        /// ToObject&lt;object&gt;.
        /// </summary>
        public object JSELECTTOKEN(JToken token, string path)
        {
            if (token != null)
            {
                // Select this from the json object
                return token.SelectToken(path)?.ToObject<object>();
            }

            return null;
        }

        /// <summary>
        /// Parses the text on every call, so selecting many paths from the same JSON is cheaper
        /// through JTOKEN once and the token overload. Invalid JSON makes JToken.Parse throw.
        /// </summary>
        public object JSELECTTOKEN(string json, string path)
        {
            if (!string.IsNullOrEmpty(json))
            {
                // Select this from the json object
                return JToken.Parse(json).SelectToken(path)?.ToObject<object>();
            }

            return null;
        }

        public JToken JTOKEN(string json)
        {
            if (!string.IsNullOrEmpty(json))
            {
                return JToken.Parse(json);
            }

            return null;
        }

        /// <summary>
        /// Combines or concatenates two or more logical rules into a single function.
        /// </summary>
        /// <param name="values"></param>
        /// <returns></returns>
        public string CONCAT(params string[] values)
        {
            return CONCATENATE(values);
        }

        /// <summary>
        /// Combines or concatenates two or more logical rules into a single function.
        /// </summary>
        /// <param name="values"></param>
        /// <returns></returns>
        public string CONCATENATE(params string[] values)
        {
            return string.Concat(values);
        }

        /// <summary>
        /// Encodes with the source encoding, converts the bytes, and decodes with the target
        /// encoding. Characters the target cannot represent come back as its replacement character,
        /// usually '?'.
        /// </summary>
        public string CONVERTENCODING(Encoding sourceEncoding, Encoding targetEncoding, string value)
        {
            if (value == null)
                return null;

            var bytes = sourceEncoding.GetBytes(value);
            var byteArray = Encoding.Convert(sourceEncoding, targetEncoding, bytes);

            return targetEncoding.GetString(byteArray);
        }

        /// <summary>
        /// Returns the first NON NULL argument.
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public object COALESCE(params object[] args)
        {
            // Scans left to right and skips only null, so COALESCE(null, "", "x") returns "", not
            // "x".
            foreach (var o in args)
                if (o != null)
                    return o;

            return null;
        }

        /// <summary>
        /// Converts the supplied value to a string, if the value is NULL it returns NULL
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public string STR(object value)
        {
            // Delegates the whole conversion, including null handling, to DataSchemaTypeConverter.
            return DataSchemaTypeConverter.ConvertTo<string>(value);
        }

        /// <summary>
        /// Converts the supplied value to a Nullable<Byte>, if the value is NULL it returns NULL (or the Nullable default)
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public byte? BYTE(object value)
        {
            // The as-cast means any converter result that is not a boxed byte, null included,
            // becomes null. The INT, LONG, NUMBER, DECIMAL and DATETIME converters below work the
            // same way for their types.
            return DataSchemaTypeConverter.ConvertTo(value, typeof(byte)) as byte?;
        }

        /// <summary>
        /// Converts the supplied value to a Nullable<Int32>, if the value is NULL it returns NULL (or the Nullable default)
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public int? INT(object value)
        {
            return DataSchemaTypeConverter.ConvertTo(value, typeof(int)) as int?;
        }

        /// <summary>
        /// Converts the supplied value to a Nullable<Int64>, if the value is NULL it returns NULL (or the Nullable default)
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public long? LONG(object value)
        {
            return DataSchemaTypeConverter.ConvertTo(value, typeof(long)) as long?;
        }

        /// <summary>
        /// Converts the supplied value to a Nullable<Double>, if the value is NULL it returns NULL (or the Nullable default)
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public double? NUMBER(object value)
        {
            return DataSchemaTypeConverter.ConvertTo(value, typeof(double)) as double?;
        }

        /// <summary>
        /// Converts the supplied value to a Nullable<Decimal>, if the value is NULL it returns NULL (or the Nullable default)
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public decimal? DECIMAL(object value)
        {
            return DataSchemaTypeConverter.ConvertTo(value, typeof(decimal)) as decimal?;
        }

        /// <summary>
        /// Converts the supplied value to a Nullable<DateTime>, if the value is NULL it returns NULL (or the Nullable default)
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public DateTime? DATETIME(object value)
        {
            return DataSchemaTypeConverter.ConvertTo(value, typeof(DateTime)) as DateTime?;
        }

        /// <summary>
        /// Returns TRUE is the string is parseable as a valid double value.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool ISNUMBER(string value)
        {
            // The format provider is null, so parsing follows the current culture's decimal
            // separator. A null string gives false instead of throwing.
            return double.TryParse(value, ConversionNumberStyles.Float, null, out _);
        }

        /// <summary>
        /// Returns TRUE is the string is parseable as a valid int value.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool ISINT(string value)
        {
            // Integer parsing under the current culture; a value outside the int range, such as
            // "3000000000", gives false. ISLONG below accepts that value.
            return int.TryParse(value, ConversionNumberStyles.Integer, null, out _);
        }

        /// <summary>
        /// Returns TRUE is the string is parseable as a valid long value.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool ISLONG(string value)
        {
            return long.TryParse(value, ConversionNumberStyles.Integer, null, out _);
        }

        /// <summary>
        /// Creates a new GUID
        /// </summary>
        /// <returns></returns>
        public Guid NEWGUID()
        {
            return Guid.NewGuid();
        }

        /// <summary>
        /// Creates a new GUID that can be sorted by SQL Server this must be cast to a UniqueIdentifier
        /// </summary>
        /// <returns></returns>
        public Guid NEWGUID(int value)
        {
            // Starts from Guid.Empty, so only the first four bytes carry the value.
            return NEWGUID(null, value);
        }

        /// <summary>
        /// Creates a new GUID that can be sorted by SQL Server this must be cast to a UniqueIdentifier
        /// </summary>
        /// <returns></returns>
        public Guid NEWGUID(Guid? g, int value)
        {
            // Copies the four bytes of value over the start of g's byte array and keeps the other
            // twelve bytes. On little-endian machines NEWGUID(1) gives
            // 00000001-0000-0000-0000-000000000000, because a Guid reads its first field
            // little-endian.
            var curGuid = g?.ToByteArray() ?? Guid.Empty.ToByteArray();

            BitConverter.GetBytes(value)
                .CopyTo(curGuid, 0);

            return new Guid(curGuid);
        }

        public Guid EMPTYGUID()
        {
            return Guid.Empty;
        }

        public Encoding GETENCODING(string name)
        {
            // Encoding.GetEncoding throws ArgumentException for a name it does not know.
            return Encoding.GetEncoding(name);
        }

        public Encoding GETASCIIENCODING()
        {
            return Encoding.ASCII;
        }

        public Encoding GETUTF7ENCODING()
        {
            return Encoding.UTF7;
        }

        public Encoding GETUTF8ENCODING()
        {
            return Encoding.UTF8;
        }

        public Encoding GETUTF32ENCODING()
        {
            return Encoding.UTF32;
        }

        public Encoding GETUNICODEENCODING()
        {
            return Encoding.Unicode;
        }

        /// <summary>
        /// Converts the supplied value to a Nullable<Guid>, if the value is NULL it returns NULL
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public Guid? GUID(string value)
        {
            // Invalid text returns null instead of throwing; Guid.TryParse accepts the usual
            // hyphenated, braced and plain 32-digit forms.
            if (!string.IsNullOrEmpty(value) && Guid.TryParse(value, out var g))
                return g;

            return null;
        }

        /// <summary>
        /// Returns NULL
        /// </summary>
        /// <returns></returns>
        public string NULL()
        {
            return null;
        }

        /// <summary>
        /// Calculates the average value of the non-NULL values.
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public double? AVERAGE(params double?[] args)
        {
            // Nulls are left out of both the total and the count: AVERAGE(2, null, 4) is 3, not 2.
            // An all-null, empty or null array gives null.
            if (args != null && args.Any(x => x.HasValue))
                return args
                    .Where(x => x.HasValue).Select(x => x.Value)
                    .Average();

            return null;
        }

        /// <summary>
        /// Calculates the average value of the non-NULL values.
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public double? AVERAGE(params int?[] args)
        {
            // The int overload still returns double, so AVERAGE(1, 2) is 1.5.
            if (args != null && args.Any(x => x.HasValue))
                return args
                    .Where(x => x.HasValue).Select(x => x.Value)
                    .Average();

            return null;
        }

        /// <summary>
        /// Calculates the average value of the non-NULL values.
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public decimal? AVERAGE(params decimal?[] args)
        {
            if (args != null && args.Any(x => x.HasValue))
                return args
                    .Where(x => x.HasValue).Select(x => x.Value)
                    .Average();

            return null;
        }

        /// <summary>
        /// Returns the total of the non-NULL values.
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public double? SUM(params double?[] args)
        {
            // Nulls are skipped, so SUM(1.5, null, 2) is 3.5; an all-null or empty array gives
            // null rather than 0.
            if (args != null && args.Any(x => x.HasValue))
                return args
                    .Where(x => x.HasValue).Select(x => x.Value)
                    .Sum();

            return null;
        }

        /// <summary>
        /// Returns the total of the non-NULL values.
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public int? SUM(params int?[] args)
        {
            // LINQ's Sum over int runs in checked arithmetic, so a total above int.MaxValue throws
            // OverflowException.
            if (args != null && args.Any(x => x.HasValue))
                return args
                    .Where(x => x.HasValue).Select(x => x.Value)
                    .Sum();

            return null;
        }

        /// <summary>
        /// Returns the total of the non-NULL values.
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public decimal? SUM(params decimal?[] args)
        {
            if (args != null && args.Any(x => x.HasValue))
                return args
                    .Where(x => x.HasValue).Select(x => x.Value)
                    .Sum();

            return null;
        }

        /// <summary>
        /// Both FLOOR overloads round toward negative infinity: FLOOR(-1.5) is -2.
        /// </summary>
        public double? FLOOR(double? value)
        {
            if (!value.HasValue)
                return null;

            return Math.Floor(value.Value);
        }

        public decimal? FLOOR(decimal? value)
        {
            if (!value.HasValue)
                return null;

            return Math.Floor(value.Value);
        }

        /// <summary>
        /// Every ABS overload keeps null as null.
        /// </summary>
        public double? ABS(double? value)
        {
            if (!value.HasValue)
                return null;

            return Math.Abs(value.Value);
        }

        public decimal? ABS(decimal? value)
        {
            if (!value.HasValue)
                return null;

            return Math.Abs(value.Value);
        }

        public int? ABS(int? value)
        {
            if (!value.HasValue)
                return null;

            return Math.Abs(value.Value);
        }

        /// <summary>
        /// Math.Abs(short) already returns short; the cast only restates the type.
        /// </summary>
        public short? ABS(short? value)
        {
            if (!value.HasValue)
                return null;

            return (short)Math.Abs(value.Value);
        }

        public float? ABS(float? value)
        {
            if (!value.HasValue)
                return null;

            return (float)Math.Abs(value.Value);
        }

        public long? ABS(long? value)
        {
            if (!value.HasValue)
                return null;

            return Math.Abs(value.Value);
        }

        public double? CEILING(double? value)
        {
            if (!value.HasValue)
                return null;

            return Math.Ceiling(value.Value);
        }

        public decimal? CEILING(decimal? value)
        {
            if (!value.HasValue)
                return null;

            return Math.Ceiling(value.Value);
        }

        /// <summary>
        /// Math.Round uses banker's rounding by default, so ROUND(2.5, 0) is 2 and ROUND(3.5, 0) is
        /// 4. digits must lie from 0 to 15 for double and from 0 to 28 for decimal, or Math.Round
        /// throws.
        /// </summary>
        public double? ROUND(double? value, int digits)
        {
            if (!value.HasValue)
                return null;

            return Math.Round(value.Value, digits);
        }

        public decimal? ROUND(decimal? value, int decimals)
        {
            if (!value.HasValue)
                return null;

            return Math.Round(value.Value, decimals);
        }

        public DateTime? DATEVALUE(string value)
        {
            // Shortcut to Datetime
            return DATETIME(value);
        }

        /// <summary>
        /// Parses with the current culture; text that does not match the format exactly makes
        /// ParseExact throw FormatException.
        /// </summary>
        public DateTime? DATEVALUE(string value, string format)
        {
            if (string.IsNullOrEmpty(value))
                return null;

            return DateTime.ParseExact(value, format, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// TODAY and NOW are local machine time; UTCNOW is the UTC equivalent.
        /// </summary>
        public DateTime TODAY()
        {
            return DateTime.Today;
        }

        public DateTime NOW()
        {
            return DateTime.Now;
        }

        public DateTime UTCNOW()
        {
            return DateTime.UtcNow;
        }

        /// <summary>
        /// HttpUtility.UrlEncode uses UTF-8 and writes a space as '+': "a b&amp;c" becomes
        /// "a+b%26c". URLDECODE reverses this.
        /// </summary>
        public string URLENCODE(string value)
        {
            if (value == null)
                return value;

            return HttpUtility.UrlEncode(value);
        }

        public string URLDECODE(string value)
        {
            if (value == null)
                return value;

            return HttpUtility.UrlDecode(value);
        }

        public int? YEAR(DateTime? date)
        {
            if (!date.HasValue)
                return null;

            return date.Value.Year;
        }

        public int? MONTH(DateTime? date)
        {
            if (!date.HasValue)
                return null;

            return date.Value.Month;
        }

        public int? DAY(DateTime? date)
        {
            if (!date.HasValue)
                return null;

            return date.Value.Day;
        }

        public int? HOUR(DateTime? date)
        {
            if (!date.HasValue)
                return null;

            return date.Value.Hour;
        }

        /// <summary>
        /// Null passes through unchanged; characters such as &lt;, &gt; and &amp; are turned into
        /// HTML entities.
        /// </summary>
        public string HTMLENCODE(string value)
        {
            if (value == null)
                return value;

            return HttpUtility.HtmlEncode(value);
        }

        public string HTMLDECODE(string value)
        {
            if (value == null)
                return value;

            return HttpUtility.HtmlDecode(value);
        }

        public int? MINUTE(DateTime? date)
        {
            if (!date.HasValue)
                return null;

            return date.Value.Minute;
        }

        public int? SECOND(DateTime? date)
        {
            if (!date.HasValue)
                return null;

            return date.Value.Second;
        }

        public int? MILLISECOND(DateTime? date)
        {
            if (!date.HasValue)
                return null;

            return date.Value.Millisecond;
        }

        /// <summary>
        /// Sunday is 0 and Saturday is 6, following the DayOfWeek enum.
        /// </summary>
        public int? WEEKDAY(DateTime? date)
        {
            if (!date.HasValue)
                return null;

            // 0 - 6
            return (int)date.Value.DayOfWeek;
        }

        /// <summary>
        /// Uses the current culture's calendar with CalendarWeekRule.FirstDay and Sunday as the
        /// first day of the week, so the year's first day is always in week 1 and each Sunday
        /// starts a new week.
        /// </summary>
        public int? WEEKNUM(DateTime? date)
        {
            if (!date.HasValue)
                return null;

            return DateTimeFormatInfo.CurrentInfo.Calendar.GetWeekOfYear(date.Value, CalendarWeekRule.FirstDay, DayOfWeek.Sunday);
        }

        /// <summary>
        /// part names are matched without regard to case. "m" and "mm" mean month, while "mi" and
        /// "n" mean minute; there are no week or millisecond units. AddMonths clamps to the end of
        /// the month, so the 31st plus one month in a 30-day month becomes the 30th.
        /// </summary>
        public DateTime? DATEADD(string part, int num, DateTime? date)
        {
            if (date.HasValue)
            {
                // An empty part returns the date unchanged, while an unrecognised part falls out
                // of the checks to the null at the end.
                if (!string.IsNullOrEmpty(part))
                {
                    // Year
                    if (string.Equals(part, "year", StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(part, "yy", StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(part, "yyyy", StringComparison.OrdinalIgnoreCase))
                        return date.Value.AddYears(num);

                    // Month
                    if (string.Equals(part, "month", StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(part, "mm", StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(part, "m", StringComparison.OrdinalIgnoreCase))
                        return date.Value.AddMonths(num);

                    // Day
                    if (string.Equals(part, "day", StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(part, "dd", StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(part, "d", StringComparison.OrdinalIgnoreCase))
                        return date.Value.AddDays(num);

                    // Hour
                    if (string.Equals(part, "hour", StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(part, "hh", StringComparison.OrdinalIgnoreCase))
                        return date.Value.AddHours(num);

                    // Minute
                    if (string.Equals(part, "minute", StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(part, "mi", StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(part, "n", StringComparison.OrdinalIgnoreCase))
                        return date.Value.AddMinutes(num);

                    // Second
                    if (string.Equals(part, "second", StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(part, "ss", StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(part, "s", StringComparison.OrdinalIgnoreCase))
                        return date.Value.AddSeconds(num);
                }
                else
                {
                    // No Part, just return the original date.
                    return date;
                }
            }

            // Reached for a null date, or for a part name that matched none of the units.
            return null;
        }

        public int? DATEDIFF(string part, DateTime? startdate, DateTime? enddate)
        {
            // Year and month count calendar boundaries, not elapsed time. From the last day of one
            // year to the first day of the next, "year" gives 1. For months,
            // (Y2*12+M2)-(Y1*12+M1): March to the following February is 11. Day, hour, minute and
            // second truncate elapsed time toward zero, so 36 hours gives 1 day. An unknown part
            // gives null.
            if (startdate.HasValue && enddate.HasValue && !string.IsNullOrEmpty(part))
            {
                // Year
                if (string.Equals(part, "year", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(part, "yy", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(part, "yyyy", StringComparison.OrdinalIgnoreCase))
                    return enddate.Value.Year - startdate.Value.Year;

                // Month
                if (string.Equals(part, "month", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(part, "mm", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(part, "m", StringComparison.OrdinalIgnoreCase))
                    return enddate.Value.Year * 12 + enddate.Value.Month - (startdate.Value.Year * 12 + startdate.Value.Month);

                // Day
                if (string.Equals(part, "day", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(part, "dd", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(part, "d", StringComparison.OrdinalIgnoreCase))
                    return (int)enddate.Value.Subtract(startdate.Value).TotalDays;

                // Hour
                if (string.Equals(part, "hour", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(part, "hh", StringComparison.OrdinalIgnoreCase))
                    return (int)enddate.Value.Subtract(startdate.Value).TotalHours;

                // Minute
                if (string.Equals(part, "minute", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(part, "mi", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(part, "n", StringComparison.OrdinalIgnoreCase))
                    return (int)enddate.Value.Subtract(startdate.Value).TotalMinutes;

                // Second
                if (string.Equals(part, "second", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(part, "ss", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(part, "s", StringComparison.OrdinalIgnoreCase))
                    return (int)enddate.Value.Subtract(startdate.Value).TotalSeconds;
            }

            return null;
        }

        #region Date Functions

        public string DATESTR(DateTime? value)
        {
            return DATESTR(value, null);
        }

        /// <summary>
        /// Without a format, ToShortDateString writes the date in the current culture's short
        /// pattern; with one, ToString(format) also uses the current culture.
        /// </summary>
        public string DATESTR(DateTime? value, string format)
        {
            if (value.HasValue)
            {
                if (string.IsNullOrEmpty(format))
                {
                    return value.Value.ToShortDateString();
                }

                return value.Value.ToString(format);
            }

            return null;
        }

        public string TIMESTR(DateTime? value)
        {
            return TIMESTR(value, null);
        }

        public string TIMESTR(DateTime? value, string format)
        {
            // Returns a string representation of the time component of a DateTime
            if (value.HasValue)
            {
                // Without a format, ToLongTimeString writes the current culture's long time
                // pattern.
                if (string.IsNullOrEmpty(format))
                {
                    return value.Value.ToLongTimeString();
                }

                return value.Value.ToString(format);
            }

            return null;
        }

        /// <summary>
        /// Counts Monday-to-Friday days with both ends included, leaving out listed holidays. From
        /// a Monday to the Friday of the same week it returns 5. When the start is after the end it
        /// counts backwards and returns a negative number: from a Monday back to the previous
        /// Friday it returns -2.
        /// </summary>
        public int? NETWORKDAYS(DateTime? startDate, DateTime? enddate, params DateTime[] holidays)
        {
            int workingDays = 0;

            if (!startDate.HasValue || !enddate.HasValue)
                return null;

            // Equal dates take the first branch. They give 1 on a weekday and 0 on a weekend.
            if (startDate.Value <= enddate.Value)
            {
                // The loop variable keeps the start's time of day, and holidays are compared with
                // == on the full DateTime. A holiday therefore counts only when its time part
                // equals the start's, for example midnight on both.
                for (var date = startDate.Value; date <= enddate.Value; date = date.AddDays(1))
                {
                    if (date.DayOfWeek != DayOfWeek.Sunday && date.DayOfWeek != DayOfWeek.Saturday && !holidays.Any(x => x == date))
                        workingDays++;
                }
            }
            else
            {
                // The same walk run backwards, decrementing the count so the sign shows the
                // direction.
                for (var date = startDate.Value; date >= enddate.Value; date = date.AddDays(-1))
                {
                    if (date.DayOfWeek != DayOfWeek.Sunday && date.DayOfWeek != DayOfWeek.Saturday && !holidays.Any(x => x == date))
                        workingDays--;
                }
            }

            return workingDays;
        }

        /// <summary>
        /// The Z is a literal in the format; the value is written as stored, without conversion, so
        /// TOUTC should run first when a UTC stamp is wanted.
        /// </summary>
        public string ISO8601DATETIME(DateTime? date)
        {
            return date?.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss.fff'Z'");
        }

        /// <summary>
        /// The "u" pattern writes the date, the time and a trailing Z, and like ISO8601DATETIME it
        /// does not convert the value first.
        /// </summary>
        public string ISO8601DATE(DateTime? date)
        {
            return date?.ToString("u");
        }

        #endregion

        #region Random Values

        /// <summary>
        /// Random.Next() returns a non-negative int below int.MaxValue.
        /// </summary>
        public int RND()
        {
            return _random.Next();
        }

        /// <summary>
        /// max is exclusive: RND(1, 7) yields 1 to 6. A min greater than max makes Random.Next
        /// throw ArgumentOutOfRangeException.
        /// </summary>
        public int RND(int min, int max)
        {
            return _random.Next(min, max);
        }

        public double RNDDOUBLE()
        {
            return _random.NextDouble();
        }

        #endregion

        /// <summary>
        /// The C# remainder takes the dividend's sign: MOD(-7, 3) is -1 and MOD(7, -3) is 1. A mod
        /// of 0 throws DivideByZeroException.
        /// </summary>
        public int? MOD(int? value, int mod)
        {
            if (!value.HasValue) return null;

            return value % mod;
        }

        /// <summary>
        /// Returns false for null rather than null, so ISEVEN(null) and ISODD(null) are both false.
        /// </summary>
        public bool ISEVEN(int? value)
        {
            if (!value.HasValue) return false;

            return value % 2 == 0;
        }

        /// <summary>
        /// For negatives the remainder is -1, which is not 0, so ISODD(-3) is true.
        /// </summary>
        public bool ISODD(int? value)
        {
            if (!value.HasValue) return false;

            return value % 2 != 0;
        }

        /// <summary>
        /// Formats the specified arguments into the specified format.
        /// </summary>
        /// <param name="format"></param>
        /// <param name="args"></param>
        /// <returns></returns>
        public string FORMAT(string format, params object[] args)
        {
            // Composite formatting under the current culture; a placeholder such as {2} with only
            // two arguments makes string.Format throw FormatException.
            return string.Format(format, args);
        }

        /// <summary>
        /// Gets the computer as reported by the system
        /// </summary>
        /// <returns></returns>
        public string COMPUTERNAME()
        {
            return System.Environment.MachineName;
        }

        /// <summary>
        /// Gets the username as reported by the system
        /// </summary>
        /// <returns></returns>
        public string USERNAME()
        {
            return System.Environment.UserName;
        }

        /// <summary>
        /// Gets the domain as reported by the system
        /// </summary>
        /// <returns></returns>
        public string DOMAINNAME()
        {
            return System.Environment.UserDomainName;
        }

        /// <summary>
        /// An empty string returns null instead of a hash of zero bytes. The helper is the shared
        /// instance from GetMD5, and the text form comes from HashHelper.GetHashAsString.
        /// </summary>
        public string MD5HASH(string value)
        {
            if (!string.IsNullOrEmpty(value))
                return GetMD5().GetHashAsString(value);

            return null;
        }

        /// <summary>
        /// Unlike the string overload, an empty byte array is hashed; only null returns null. The
        /// SHA1HASH overloads below follow the same rules with the helper from GetSha1.
        /// </summary>
        public string MD5HASH(byte[] value)
        {
            if (value != null)
                return GetMD5().GetHashAsString(value);

            return null;
        }

        public string SHA1HASH(string value)
        {
            if (!string.IsNullOrEmpty(value))
                return GetSha1().GetHashAsString(value);

            return null;
        }

        public string SHA1HASH(byte[] value)
        {
            if (value != null)
                return GetSha1().GetHashAsString(value);

            return null;
        }

        /// <summary>
        /// Null or empty arrays return null; other arrays are formatted by the ToArrayString
        /// extension.
        /// </summary>
        public string TOARRAYSTRING(byte[] data)
        {
            if (data == null || data.Length == 0)
                return null;

            return data.ToArrayString();
        }

        /// <summary>
        /// Obfuscates a sensitive string value.
        /// WARNING - This activity is not secure and can easily be reversed.
        /// </summary>
        /// <param name="value">Value to obfuscate.</param>
        /// <returns></returns>
        public string OBFUSCATE(string value)
        {
            if (!string.IsNullOrEmpty(value))
                return ObfuscateHelper.SimpleObfuscateValue(value);

            return null;
        }

        /// <summary>
        /// The sum is computed as int and then cast, so in the default unchecked context it wraps
        /// modulo 256: ADD(200, 100) is 300 - 256, which is 44. Either operand null gives null, as
        /// in every ADD overload.
        /// </summary>
        public byte? ADD(byte? a, byte? b)
        {
            if (a.HasValue && b.HasValue)
                return (byte)(a.Value + b.Value);

            return null;
        }

        /// <summary>
        /// Wraps the same way modulo 65536: ADD(30000, 10000) is 40000 - 65536, which is -25536.
        /// </summary>
        public short? ADD(short? a, short? b)
        {
            if (a.HasValue && b.HasValue)
                return (short)(a.Value + b.Value);

            return null;
        }

        /// <summary>
        /// The int and long overloads use plain + and wrap on overflow in an unchecked context.
        /// </summary>
        public int? ADD(int? a, int? b)
        {
            if (a.HasValue && b.HasValue)
                return a.Value + b.Value;

            return null;
        }

        public long? ADD(long? a, long? b)
        {
            if (a.HasValue && b.HasValue)
                return a.Value + b.Value;

            return null;
        }

        public float? ADD(float? a, float? b)
        {
            if (a.HasValue && b.HasValue)
                return a.Value + b.Value;

            return null;
        }

        public double? ADD(double? a, double? b)
        {
            if (a.HasValue && b.HasValue)
                return a.Value + b.Value;

            return null;
        }

        /// <summary>
        /// The decimal is converted to double through NUMBER, which may lose precision; if the
        /// conversion gives null, the lifted addition returns null.
        /// </summary>
        public double? ADD(double? a, decimal? b)
        {
            if (a.HasValue && b.HasValue)
                return a.Value + NUMBER(b.Value);

            return null;
        }

        /// <summary>
        /// The double is converted to decimal through DECIMAL before adding, so the result keeps
        /// decimal arithmetic.
        /// </summary>
        public decimal? ADD(decimal? a, double? b)
        {
            if (a.HasValue && b.HasValue)
                return a.Value + DECIMAL(b.Value);

            return null;
        }

        public decimal? ADD(decimal? a, decimal? b)
        {
            if (a.HasValue && b.HasValue)
                return a.Value + b.Value;

            return null;
        }

        /// <summary>
        /// Subtracting in int and casting back wraps below zero: SUBTRACT(5, 10) is -5, which
        /// becomes 251.
        /// </summary>
        public byte? SUBTRACT(byte? a, byte? b)
        {
            if (a.HasValue && b.HasValue)
                return (byte)(a.Value - b.Value);

            return null;
        }

        public short? SUBTRACT(short? a, short? b)
        {
            if (a.HasValue && b.HasValue)
                return (short)(a.Value - b.Value);

            return null;
        }

        public int? SUBTRACT(int? a, int? b)
        {
            if (a.HasValue && b.HasValue)
                return a.Value - b.Value;

            return null;
        }

        public long? SUBTRACT(long? a, long? b)
        {
            if (a.HasValue && b.HasValue)
                return a.Value - b.Value;

            return null;
        }

        public float? SUBTRACT(float? a, float? b)
        {
            if (a.HasValue && b.HasValue)
                return a.Value - b.Value;

            return null;
        }

        public double? SUBTRACT(double? a, double? b)
        {
            if (a.HasValue && b.HasValue)
                return a.Value - b.Value;

            return null;
        }

        public double? SUBTRACT(double? a, decimal? b)
        {
            if (a.HasValue && b.HasValue)
                return a.Value - NUMBER(b.Value);

            return null;
        }

        public decimal? SUBTRACT(decimal? a, double? b)
        {
            if (a.HasValue && b.HasValue)
                return a.Value - DECIMAL(b.Value);

            return null;
        }

        public decimal? SUBTRACT(decimal? a, decimal? b)
        {
            if (a.HasValue && b.HasValue)
                return a.Value - b.Value;

            return null;
        }

        /// <summary>
        /// Wraps like ADD: MULTIPLY(16, 16) is 256, which becomes 0.
        /// </summary>
        public byte? MULTIPLY(byte? a, byte? b)
        {
            if (a.HasValue && b.HasValue)
                return (byte)(a.Value * b.Value);

            return null;
        }

        public short? MULTIPLY(short? a, short? b)
        {
            if (a.HasValue && b.HasValue)
                return (short)(a.Value * b.Value);

            return null;
        }

        public int? MULTIPLY(int? a, int? b)
        {
            if (a.HasValue && b.HasValue)
                return a.Value * b.Value;

            return null;
        }

        public long? MULTIPLY(long? a, long? b)
        {
            if (a.HasValue && b.HasValue)
                return a.Value * b.Value;

            return null;
        }

        public float? MULTIPLY(float? a, float? b)
        {
            if (a.HasValue && b.HasValue)
                return a.Value * b.Value;

            return null;
        }

        public double? MULTIPLY(double? a, double? b)
        {
            if (a.HasValue && b.HasValue)
                return a.Value * b.Value;

            return null;
        }

        public decimal? MULTIPLY(decimal? a, decimal? b)
        {
            if (a.HasValue && b.HasValue)
                return a.Value * b.Value;

            return null;
        }

        public double? MULTIPLY(double? a, decimal? b)
        {
            if (a.HasValue && b.HasValue)
                return a.Value * NUMBER(b.Value);

            return null;
        }

        public decimal? MULTIPLY(decimal? a, double? b)
        {
            if (a.HasValue && b.HasValue)
                return a.Value * DECIMAL(b.Value);

            return null;
        }

        public double? MULTIPLY(double? a, int? b)
        {
            if (a.HasValue && b.HasValue)
                return a.Value * NUMBER(b.Value);

            return null;
        }

        public decimal? MULTIPLY(decimal? a, int? b)
        {
            if (a.HasValue && b.HasValue)
                return a.Value * DECIMAL(b.Value);

            return null;
        }

        /// <summary>
        /// Integral division truncates: DIVIDE(7, 2) is 3. A zero divisor throws
        /// DivideByZeroException in the byte, short, int and long overloads.
        /// </summary>
        public byte? DIVIDE(byte? a, byte? b)
        {
            if (a.HasValue && b.HasValue)
                return (byte)(a.Value / b.Value);

            return null;
        }

        public short? DIVIDE(short? a, short? b)
        {
            if (a.HasValue && b.HasValue)
                return (short)(a.Value / b.Value);

            return null;
        }

        /// <summary>
        /// Truncates toward zero, so DIVIDE(-7, 2) is -3, not -4.
        /// </summary>
        public int? DIVIDE(int? a, int? b)
        {
            if (a.HasValue && b.HasValue)
                return a.Value / b.Value;

            return null;
        }

        public long? DIVIDE(long? a, long? b)
        {
            if (a.HasValue && b.HasValue)
                return a.Value / b.Value;

            return null;
        }

        /// <summary>
        /// Floating division by zero does not throw; it yields Infinity, or NaN for 0/0.
        /// </summary>
        public float? DIVIDE(float? a, float? b)
        {
            if (a.HasValue && b.HasValue)
                return a.Value / b.Value;

            return null;
        }

        public double? DIVIDE(double? a, double? b)
        {
            if (a.HasValue && b.HasValue)
                return a.Value / b.Value;

            return null;
        }

        public double? DIVIDE(double? a, decimal? b)
        {
            if (a.HasValue && b.HasValue)
                return a.Value / NUMBER(b.Value);

            return null;
        }

        /// <summary>
        /// Decimal division by zero throws DivideByZeroException, unlike the float and double
        /// overloads.
        /// </summary>
        public decimal? DIVIDE(decimal? a, double? b)
        {
            if (a.HasValue && b.HasValue)
                return a.Value / DECIMAL(b.Value);

            return null;
        }

        public decimal? DIVIDE(decimal? a, decimal? b)
        {
            if (a.HasValue && b.HasValue)
                return a.Value / b.Value;

            return null;
        }

        /// <summary>
        /// Each WHEN overload stores the key and value unchanged in a new KVAL; only the parameter
        /// types differ. The pairs feed CASE and serve as key/value lists for the FROM and lookup
        /// methods.
        /// </summary>
        public KVAL WHEN(object key, object value)
        {
            return new KVAL { Key = key, Value = value };
        }

        public KVAL WHEN(string key, string value)
        {
            return new KVAL { Key = key, Value = value };
        }

        public KVAL WHEN(int key, int value)
        {
            return new KVAL { Key = key, Value = value };
        }

        public KVAL WHEN(int key, string value)
        {
            return new KVAL { Key = key, Value = value };
        }

        public KVAL WHEN(string key, int value)
        {
            return new KVAL { Key = key, Value = value };
        }

        /// <summary>
        /// KV builds exactly the same pairs as WHEN.
        /// </summary>
        public KVAL KV(object key, object value)
        {
            return new KVAL { Key = key, Value = value };
        }

        public KVAL KV(string key, string value)
        {
            return new KVAL { Key = key, Value = value };
        }

        public KVAL KV(int key, int value)
        {
            return new KVAL { Key = key, Value = value };
        }

        public KVAL KV(int key, string value)
        {
            return new KVAL { Key = key, Value = value };
        }

        public KVAL KV(string key, int value)
        {
            return new KVAL { Key = key, Value = value };
        }

        /// <summary>
        /// The first pair whose key EQUALS the selector wins. EQUALS converts its second argument,
        /// the selector, to each pair's key type, so CASE("2", WHEN(1, "one"), WHEN(2, "two"))
        /// turns "2" into 2 and returns "two". String keys match without regard to case, and no
        /// match returns null.
        /// </summary>
        public object CASE(object key, params KVAL[] args)
        {
            foreach (var keyValuePair in args)
                if (EQUALS(keyValuePair.Key, key))
                    return keyValuePair.Value;

            return null;
        }

        /// <summary>
        /// Like CASE above, but returns elseVal when no pair matches. A non-KVAL second argument
        /// binds it to this overload.
        /// </summary>
        public object CASE(object key, object elseVal, params KVAL[] args)
        {
            foreach (KVAL keyValuePair in args)
                if (EQUALS(keyValuePair.Key, key))
                    return keyValuePair.Value;

            return elseVal;
        }

        /// <summary>
        /// Counts calls, not rows: a script calling it twice for one row advances the counter by 2.
        /// </summary>
        public int NEXTINT()
        {
            return _rowNum++;
        }

        /// <summary>
        /// Reads the whole file on every call; a relative name resolves against the process's
        /// current directory.
        /// </summary>
        public byte[] FILEDATA(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return null;

            return System.IO.File.ReadAllBytes(fileName);
        }

        public string FILETEXT(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return null;

            return System.IO.File.ReadAllText(fileName);
        }

        /// <summary>
        /// Returns only the last path segment: "dir/in.csv" gives "in.csv".
        /// </summary>
        public string FILENAME(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return null;

            return System.IO.Path.GetFileName(fileName);
        }

        public string FILENAMEWITHOUTEXTENSION(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return null;

            return System.IO.Path.GetFileNameWithoutExtension(fileName);
        }

        /// <summary>
        /// The extension includes its dot: "in.csv" gives ".csv", and a name without one gives an
        /// empty string.
        /// </summary>
        public string FILEEXTENSION(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return null;

            return System.IO.Path.GetExtension(fileName);
        }

        /// <summary>
        /// Returns the directory part: "dir/in.csv" gives "dir".
        /// </summary>
        public string FILEPATH(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return null;

            return System.IO.Path.GetDirectoryName(fileName);
        }

        /// <summary>
        /// Returns local time. DateTime.FromFileTime rejects negative values, including the
        /// long.MinValue that TOFILETIME returns for null, with ArgumentOutOfRangeException.
        /// </summary>
        public DateTime FROMFILETIME(long value)
        {
            return DateTime.FromFileTime(value);
        }

        public DateTime FROMFILETIMEUTC(long value)
        {
            return DateTime.FromFileTimeUtc(value);
        }

        /// <summary>
        /// The first sighting of a value returns false and records it; later sightings, in any
        /// case, return true. The sequence "A", "a", "B" gives false, true, false. Null and empty
        /// are never recorded and always give false.
        /// </summary>
        public bool ISDUPLICATE(string value)
        {
            if (string.IsNullOrEmpty(value))
                return false;

            if (_seenValues.Contains(value))
                return true;

            _seenValues.Add(value);
            return false;
        }

        public string NEWLINE()
        {
            return Environment.NewLine;
        }

        /// <summary>
        /// Keeps only digits, '.' and '-', then parses with the invariant culture: "$1,234.50"
        /// becomes "1234.50" and then 1234.50. A comma is removed, not read as a decimal mark, so
        /// "12,50" parses as 1250. If nothing is left, parsing fails and null is returned.
        /// </summary>
        public decimal? CURRENCY(string value)
        {
            var currencyStr = string.Empty;

            // Builds the filtered text one character at a time; the ignore-case option has no
            // effect on these characters.
            foreach (var c in value)
                if ("0123456789.-".IndexOf(c.ToString(), StringComparison.OrdinalIgnoreCase) >= 0)
                    currencyStr += c.ToString();

            // NumberStyles.Currency allows a leading or trailing minus sign and one decimal point
            // in the filtered text.
            if (decimal.TryParse(currencyStr, NumberStyles.Currency, CultureInfo.InvariantCulture, out var result))
                return result;

            return null;
        }

        /// <summary>
        /// Explicit interface implementation, so callers reach it only through an IDisposable
        /// reference or a using statement. Setting the helpers to null means a later hash call
        /// creates a fresh helper instead of using a disposed one.
        /// </summary>
        void IDisposable.Dispose()
        {
            if (_md5Helper != null)
            {
                _md5Helper.Dispose();
                _md5Helper = null;
            }

            if (_sha1Helper != null)
            {
                _sha1Helper.Dispose();
                _sha1Helper = null;
            }
        }

        /// <summary>
        /// Holds the source whose Settings feed SETTINGA and whose Reader serves LOOKUPA and
        /// LOOKUPAINCREMENTAL.
        /// </summary>
        public DataTransformSource DataSourceA
        {
            get => _sourceA;
            set => _sourceA = value;
        }

        /// <summary>
        /// Counterpart for SETTINGB, LOOKUPB and LOOKUPBINCREMENTAL.
        /// </summary>
        public DataTransformSource DataSourceB
        {
            get => _sourceB;
            set => _sourceB = value;
        }

        /// <summary>
        /// Builds a source description named "Excel" with a Path and an optional Worksheet.
        /// LOOKUPEX rejects this name with NotSupportedException, while FROMEXCELOPENXML builds one
        /// it can read.
        /// </summary>
        public LFROM FROMEXCEL(string fileName, string table = null)
        {
            var from = new LFROM { Name = "Excel" };
            from.Config.Add("Path", fileName);

            if (!string.IsNullOrEmpty(table))
                from.Config.Add("Worksheet", table);

            return from;
        }

        public LFROM FROMEXCELOPENXML(string fileName, string table = null)
        {
            var from = new LFROM { Name = "ExcelOpenXML" };
            from.Config.Add("Path", fileName);

            if (!string.IsNullOrEmpty(table))
                from.Config.Add("Worksheet", table);

            return from;
        }

        /// <summary>
        /// Extra reader settings come as pairs, for example FROMCSV("p.csv", KV("Delimiter", ";"),
        /// KV("HasHeaderRow", "true")). Pairs with a null key or value are skipped, and both sides
        /// are stored as strings. LOOKUPEX applies Delimiter, QuoteChar, CommentChar, HasHeaderRow
        /// and Encoding.
        /// </summary>
        public LFROM FROMCSV(string fileName, params KVAL[] args)
        {
            var from = new LFROM { Name = "Csv" };

            from.Config.Add("Path", fileName);

            foreach (var keyValuePair in args)
            {
                if (keyValuePair.Key != null && keyValuePair.Value != null)
                    from.Config.Add(keyValuePair.Key.ToString(), keyValuePair.Value.ToString());
            }

            return from;
        }

        /// <summary>
        /// A source named "DataSync" whose only setting is the file Path, set through the
        /// collection initializer.
        /// </summary>
        public LFROM FROMDATASYNC(string fileName)
        {
            return new LFROM { Name = "DataSync", Config = { { "Path", fileName } } };
        }

        /// <summary>
        /// Only the name is set. LOOKUPA and LOOKUPB pass it to the reader, and the string
        /// overloads of the lookups use this method to wrap a plain name.
        /// </summary>
        public LFROM FROM(string name)
        {
            return new LFROM { Name = name };
        }

        /// <summary>
        /// Only Config is filled; Name keeps LFROM's default value. Pairs with a null key or value
        /// are skipped.
        /// </summary>
        public LFROM FROM(params KVAL[] args)
        {
            var from = new LFROM();

            foreach (var keyValuePair in args)
            {
                if (keyValuePair.Key != null && keyValuePair.Value != null)
                    from.Config.Add(keyValuePair.Key.ToString(), keyValuePair.Value.ToString());
            }

            return from;
        }

        /// <summary>
        /// Loads a whole table from a file through a provider created by reflection, caches it, and
        /// answers the call from that cache. LOOKUPEX("Price", FROMCSV("p.csv"), WHEN("Code",
        /// "A1")) builds the signature "EX::Price::Csv:p.csv:Code" and the key "A1". The key value
        /// is not in the signature, so later calls for other codes reuse the loaded table.
        /// </summary>
        public object LOOKUPEX(string columnName, LFROM from, params KVAL[] keyValues)
        {
            // Only Config values go into the signature, not their keys, so two sources differing
            // only in which setting holds a value produce the same signature.
            var fromSig = from.Name;
            foreach (var p in from.Config.Keys)
            {
                fromSig += $":{from.Config[p]}";
            }

            // Key column names are appended in call order, so listing the same keys in another
            // order produces a new signature and a second load.
            var sig = $"EX::{columnName}::{fromSig}";
            foreach (var k in keyValues)
            {
                sig += $":{k.Key}";
            }

            // Loading happens only when this signature is not cached yet. For a name none of the
            // branches handle, nothing is cached, so every call repeats these checks and returns
            // null.
            if (!_lookupCache.ContainsKey(sig))
            {
                // Name matching ignores case, so "excel" is rejected as well.
                if (from.Name.Equals("Excel", StringComparison.OrdinalIgnoreCase))
                {
                    throw new NotSupportedException("Lookup from OpenXml is not supported as part of a transform for performance reasons.");
                }

                if (from.Name.Equals("ExcelOpenXML", StringComparison.OrdinalIgnoreCase))
                {
                    // The pattern is { } ssx skips the branch when Activator returns null, which
                    // it does for a type name without exactly one comma.
                    if (Activator("Belverel.DataSync.Providers.SpreadSheet.SpreadSheetReadWrite, Belverel.DataSync") is { } ssx)
                    {
                        var type = ssx.GetType();

                        // Members are set by name through InvokeMember. The provider needs public
                        // settable Path, Worksheet and Schema and public GetDataSchema and
                        // ReadAsDataTableStore methods, or InvokeMember throws
                        // MissingMethodException. The schema it reports is assigned back before
                        // all rows are read into a DataTableStore.
                        if (from.Config.ContainsKey("Path"))
                        {
                            type.InvokeMember("Path", BindingFlags.Public | BindingFlags.Instance | BindingFlags.SetProperty, null, ssx, new object[] { from.Config["Path"] });
                        }

                        if (from.Config.ContainsKey("Worksheet"))
                        {
                            type.InvokeMember("Worksheet", BindingFlags.Public | BindingFlags.Instance | BindingFlags.SetProperty, null, ssx, new object[] { from.Config["Worksheet"] });
                        }

                        // Set Schema
                        var schema = type.InvokeMember("GetDataSchema", BindingFlags.Public | BindingFlags.Instance | BindingFlags.InvokeMethod, null, ssx, null) as DataSchema;

                        // Set Schema
                        type.InvokeMember("Schema", BindingFlags.Public | BindingFlags.Instance | BindingFlags.SetProperty, null, ssx, new object[]
                        {
                            schema
                        });

                        // Read Rows
                        var values = type.InvokeMember("ReadAsDataTableStore", BindingFlags.Public | BindingFlags.Instance | BindingFlags.InvokeMethod, null, ssx, null) as DataTableStore;

                        // The finally block disposes the loaded store even when building the table
                        // throws, in which case nothing is cached for the signature.
                        try
                        {
                            // The comparer ignores case, so a call key of "a1" finds a row keyed
                            // "A1".
                            var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

                            // Add Rows
                            if (values != null)
                                foreach (var rw in values.Rows)
                                {
                                    // Row keys are built from the key column values in each row,
                                    // in the same way GetKey(keyValues) later builds the call key,
                                    // so both sides meet on the same string.
                                    var key = GetKey(keyValues, rw);
                                    // When several rows share a key, the first row read wins.
                                    if (!row.ContainsKey(key))
                                        row.Add(key, rw[columnName]);
                                }

                            // Cache
                            _lookupCache.Add(sig, row);
                        }
                        finally
                        {
                            values?.Dispose();
                        }
                    }
                }

                // The same reflection pattern as the spreadsheet branch, with five optional
                // settings applied only when present in Config.
                if (from.Name.Equals("Csv", StringComparison.OrdinalIgnoreCase))
                {
                    if (Activator("Belverel.DataSync.Providers.Csv.CsvReadWrite, Belverel.DataSync") is { } csv)
                    {
                        var type = csv.GetType();

                        if (from.Config.ContainsKey("Path"))
                        {
                            type.InvokeMember("Path", BindingFlags.Public | BindingFlags.Instance | BindingFlags.SetProperty, null, csv, new object[] { from.Config["Path"] });
                        }

                        if (from.Config.ContainsKey("Delimiter"))
                        {
                            type.InvokeMember("Delimiter", BindingFlags.Public | BindingFlags.Instance | BindingFlags.SetProperty, null, csv, new object[] { from.Config["Delimiter"] });
                        }

                        if (from.Config.ContainsKey("QuoteChar"))
                        {
                            type.InvokeMember("QuoteChar", BindingFlags.Public | BindingFlags.Instance | BindingFlags.SetProperty, null, csv, new object[] { from.Config["QuoteChar"] });
                        }

                        if (from.Config.ContainsKey("CommentChar"))
                        {
                            type.InvokeMember("CommentChar", BindingFlags.Public | BindingFlags.Instance | BindingFlags.SetProperty, null, csv, new object[] { from.Config["CommentChar"] });
                        }

                        // Config holds strings, so HasHeaderRow is converted to bool before being
                        // set; the other settings are passed as the strings stored.
                        if (from.Config.ContainsKey("HasHeaderRow"))
                        {
                            type.InvokeMember("HasHeaderRow", BindingFlags.Public | BindingFlags.Instance | BindingFlags.SetProperty, null, csv, new object[] { DataSchemaTypeConverter.ConvertTo<bool>(from.Config["HasHeaderRow"]) });
                        }

                        if (from.Config.ContainsKey("Encoding"))
                        {
                            type.InvokeMember("Encoding", BindingFlags.Public | BindingFlags.Instance | BindingFlags.SetProperty, null, csv, new object[] { from.Config["Encoding"] });
                        }

                        // Set Schema
                        var schema = type.InvokeMember("GetDataSchema", BindingFlags.Public | BindingFlags.Instance | BindingFlags.InvokeMethod, null, csv, null) as DataSchema;

                        // Set Schema
                        type.InvokeMember("Schema", BindingFlags.Public | BindingFlags.Instance | BindingFlags.SetProperty, null, csv, new object[]
                        {
                            schema
                        });

                        // Read Rows
                        var values = type.InvokeMember("ReadAsDataTableStore", BindingFlags.Public | BindingFlags.Instance | BindingFlags.InvokeMethod, null, csv, null) as DataTableStore;

                        // Same disposal guarantee as the spreadsheet branch.
                        try
                        {
                            var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

                            // Add Rows
                            if (values != null)
                                foreach (var rw in values.Rows)
                                {
                                    var key = GetKey(keyValues, rw);
                                    if (!row.ContainsKey(key))
                                        row.Add(key, rw[columnName]);
                                }

                            // Cache
                            _lookupCache.Add(sig, row);
                        }
                        finally
                        {
                            values?.Dispose();
                        }
                    }
                }

                // This provider only receives a Path before its schema is read.
                if (from.Name.Equals("DataSync", StringComparison.OrdinalIgnoreCase))
                {
                    // The type is loaded from its own assembly name, which Activator passes
                    // unchanged to Type.GetType.
                    if (Activator("Belverel.DataSync.Engine.DataSyncReadWrite, Belverel.DataSync.Core") is { } sds)
                    {
                        var type = sds.GetType();

                        if (from.Config.ContainsKey("Path"))
                        {
                            type.InvokeMember("Path", BindingFlags.Public | BindingFlags.Instance | BindingFlags.SetProperty, null, sds, new object[] { from.Config["Path"] });
                        }

                        // Set Schema
                        var schema = type.InvokeMember("GetDataSchema", BindingFlags.Public | BindingFlags.Instance | BindingFlags.InvokeMethod, null, sds, null) as DataSchema;

                        // Set Schema
                        type.InvokeMember("Schema", BindingFlags.Public | BindingFlags.Instance | BindingFlags.SetProperty, null, sds, new object[]
                        {
                            schema
                        });

                        // Read Rows
                        var values = type.InvokeMember("ReadAsDataTableStore", BindingFlags.Public | BindingFlags.Instance | BindingFlags.InvokeMethod, null, sds, null) as DataTableStore;

                        // Same table-building and first-row-wins rule as the other two branches.
                        try
                        {
                            var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

                            // Add Rows
                            if (values != null)
                                foreach (var rw in values.Rows)
                                {
                                    var key = GetKey(keyValues, rw);
                                    if (!row.ContainsKey(key))
                                        row.Add(key, rw[columnName]);
                                }

                            // Cache
                            _lookupCache.Add(sig, row);
                        }
                        finally
                        {
                            values?.Dispose();
                        }
                    }
                }
            }

            // Do Lookup
            if (_lookupCache.ContainsKey(sig))
            {
                // The entry is present here either from an earlier call or from the load just
                // above.
                var cacheData = _lookupCache[sig];
                if (cacheData != null)
                {
                    // The call's key is built from the values passed in, in the same column order
                    // used for the row keys. A call passing WHEN("Code", "A1") looks up "A1".
                    var key = GetKey(keyValues);
                    if (cacheData.ContainsKey(key))
                        return cacheData[key];
                }
            }

            return null;
        }

        /// <summary>
        /// Joins the row's non-null key column values with "::": Code "A1" and Qty 5 give "A1::5".
        /// DateTime is written as its UTC file time, DateTimeOffset as its file time and Date as
        /// ToBinary; any other value goes through string concatenation. Null values are skipped
        /// without a placeholder, so (null, "x") and ("x", null) both give "x".
        /// </summary>
        private static string GetKey(IEnumerable<KVAL> keyValues, DataTableStoreRow row)
        {
            var value = string.Empty;
            object columnValue;

            foreach (var keyValue in keyValues)
            {
                // Each pair's Key names a column and is cast to string, so a non-string key throws
                // InvalidCastException.
                columnValue = row[(string)keyValue.Key];
                if (columnValue != null)
                {
                    if (value.Length > 0)
                        value += "::";

                    // Types are matched exactly with GetType, and the same three branches appear
                    // in the call-side GetKey. The two sides must keep this formatting identical:
                    // a string "5" in the call matches an int 5 in the row because both
                    // concatenate to "5".
                    if (columnValue.GetType() == typeof(DateTime))
                        value += ((DateTime)columnValue).ToFileTimeUtc();
                    else if (columnValue.GetType() == typeof(DateTimeOffset))
                        value += ((DateTimeOffset)columnValue).ToFileTime();
                    else if (columnValue.GetType() == typeof(Date))
                        value += ((Date)columnValue).ToBinary();
                    else
                        value += columnValue;
                }
            }

            return value;
        }

        /// <summary>
        /// Builds the call-side key from the pairs' Values, with the same separator, skipping and
        /// date formatting as the row version.
        /// </summary>
        private static string GetKey(KVAL[] keyValues)
        {
            var value = string.Empty;

            foreach (var keyValue in keyValues)
            {
                // A null value is skipped here too, so a call with a null key value can match a
                // row whose other key values alone form the same string.
                if (keyValue.Value != null)
                {
                    if (value.Length > 0)
                        value += "::";

                    if (keyValue.Value.GetType() == typeof(DateTime))
                        value += ((DateTime)keyValue.Value).ToFileTimeUtc();
                    else if (keyValue.Value.GetType() == typeof(DateTimeOffset))
                        value += ((DateTimeOffset)keyValue.Value).ToFileTime();
                    else if (keyValue.Value.GetType() == typeof(Date))
                        value += ((Date)keyValue.Value).ToBinary();
                    else
                        value += keyValue.Value;
                }
            }

            return value;
        }

        /// <summary>
        /// Lookup a value from the Source Data
        /// 
        /// LOOKUPA(string columnName, string from, params KVAL[] keyValues)
        /// </summary>
        /// <param name="columnName"></param>
        /// <param name="from"></param>
        /// <param name="keyValues"></param>
        /// <returns></returns>
        public object LOOKUPA(string columnName, string from, params KVAL[] keyValues)
        {
            // Wraps the name with FROM, so the reader receives that name with an empty Config.
            return LOOKUPA(columnName, FROM(from), keyValues);
        }

        /// <summary>
        /// Lookup a value from the Source Data
        /// 
        /// LOOKUPA(string columnName, LFROM from, params KVAL[] keyValues)
        /// </summary>
        /// <param name="columnName"></param>
        /// <param name="from"></param>
        /// <param name="keyValues"></param>
        /// <returns></returns>
        public object LOOKUPA(string columnName, LFROM from, params KVAL[] keyValues)
        {
            // This is cahched over the reader instance, a changed reader cannot be recached
            // Ideally this wouldn't be in the compiled script but bake into the code and tracked differently
            var fromSig = from.Name;
            // The signature follows the LOOKUPEX scheme with its own prefix, so identical
            // arguments to LOOKUPA and LOOKUPB cache separately.
            foreach (var p in from.Config.Keys)
            {
                fromSig += $":{from.Config[p]}";
            }

            // Key values are again left out, so one loaded table serves every key for this column,
            // source and set of key columns.
            var sig = $"LOOKUPA::{columnName}::{fromSig}";
            foreach (var k in keyValues)
            {
                sig += $":{k.Key}";
            }

            // Only a signature that is not cached yet triggers the checks and the load below.
            if (!_lookupCache.ContainsKey(sig))
            {
                // Source A and its Reader must both be set; otherwise InvalidLookupException is
                // thrown before anything is cached.
                if (DataSourceA != null && DataSourceA.Reader != null)
                {
                    // Does the read support this lookup type?
                    if (DataSourceA.Reader is IDataSourceLookup lookup)
                    {
                        // Add columns to Array
                        var columns = new List<string> { columnName };
                        // The reader is asked for the target column first, then the key columns by
                        // name; pairs with a null key are not requested.
                        columns.AddRange(keyValues.Where(kx => kx.Key != null).Select(kx => kx.Key.ToString()));

                        // The reader receives the source's name and a copy of every Config entry.
                        var source = new DataLookupSource
                        {
                            Name = from.Name
                        };

                        foreach (var p in from.Config.Keys)
                        {
                            source.Config.Add(p, from.Config[p]);
                        }

                        // Successful Read
                        var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

                        // The using block disposes the table. The cache entry is added even when
                        // the table is null or lacks the column, so that signature stays an empty
                        // map and later calls return null without asking the reader again.
                        using (var values = lookup.GetLookupTable(source, columns))
                        {
                            if (values != null)
                            {
                                // The target column is found by display name; if it is missing
                                // (-1), no rows are added.
                                var index = values.Columns.IndexOfDisplayName(columnName);
                                if (index != -1)
                                {
                                    foreach (var val in values.Rows)
                                    {
                                        var key = GetKey(keyValues, val);
                                        // The value is taken by position from the index found
                                        // above, while GetKey reads key columns by name; first row
                                        // wins on duplicate keys.
                                        if (!row.ContainsKey(key))
                                            row.Add(key, val[index]);
                                    }
                                }
                            }

                            // Cache
                            _lookupCache.Add(sig, row);
                        }
                    }
                    else
                    {
                        // Thrown when the reader exists but does not implement IDataSourceLookup.
                        throw new InvalidLookupException($"The provider '{DataSourceA.GetType().Name}' does not support lookup functions. Lookup source A must implement IDataSourceLookup{Environment.NewLine}ATTENTION: This operation is done over a different connection, uncommitted data will yield unexpected results.");
                    }
                }
                else
                {
                    throw new InvalidLookupException($"There is no Source A, Lookup requires a valid Source Reader{Environment.NewLine}ATTENTION: This operation is done over a different connection, uncommitted data will yield unexpected results.");
                }
            }

            // Do Lookup
            if (_lookupCache.ContainsKey(sig))
            {
                var cacheData = _lookupCache[sig];
                if (cacheData != null)
                {
                    var key = GetKey(keyValues);
                    if (cacheData.ContainsKey(key))
                        return cacheData[key];
                }
            }

            return null;
        }

        /// <summary>
        /// Lookup a value from the Source Data
        /// 
        /// LOOKUPB(string columnName, string from, params KVAL[] keyValues)
        /// </summary>
        /// <param name="columnName"></param>
        /// <param name="from"></param>
        /// <param name="keyValues"></param>
        /// <returns></returns>
        public object LOOKUPB(string columnName, string from, params KVAL[] keyValues)
        {
            // Same wrapping as the string overload of LOOKUPA, for source B.
            return LOOKUPB(columnName, FROM(from), keyValues);
        }

        /// <summary>
        /// Lookup a value from the Source Data
        /// 
        /// LOOKUPB(string columnName, LFROM from, params KVAL[] keyValues)
        /// </summary>
        /// <param name="columnName"></param>
        /// <param name="from"></param>
        /// <param name="keyValues"></param>
        /// <returns></returns>
        public object LOOKUPB(string columnName, LFROM from, params KVAL[] keyValues)
        {
            // This is cahched over the reader instance, a changed reader cannot be recached
            // Ideally this wouldn't be in the compiled script but bake into the code and tracked differently
            var fromSig = from.Name;
            foreach (var p in from.Config.Keys)
            {
                fromSig += $":{from.Config[p]}";
            }

            // Prefix "LOOKUPB" keeps these entries apart from LOOKUPA and LOOKUPEX entries in the
            // shared _lookupCache.
            var sig = $"LOOKUPB::{columnName}::{fromSig}";
            foreach (var k in keyValues)
            {
                sig += $":{k.Key}";
            }

            // Same load-once flow as LOOKUPA, against DataSourceB.Reader.
            if (!_lookupCache.ContainsKey(sig))
            {
                // Source B and its Reader must both be set, or InvalidLookupException is thrown.
                if (DataSourceB != null && DataSourceB.Reader != null)
                {
                    // Does the read support this lookup type?
                    if (DataSourceB.Reader is IDataSourceLookup lookup)
                    {
                        // Add columns to Array
                        var columns = new List<string> { columnName };
                        columns.AddRange(keyValues.Where(k => k.Key != null).Select(kx => kx.Key.ToString()));

                        var source = new DataLookupSource
                        {
                            Name = from.Name
                        };

                        foreach (var p in from.Config.Keys)
                        {
                            source.Config.Add(p, from.Config[p]);
                        }

                        // Successful Read
                        var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

                        // As in LOOKUPA, an empty or column-less result is cached as an empty map
                        // under the signature.
                        using (var values = lookup.GetLookupTable(source, columns))
                        {
                            if (values != null)
                            {
                                var index = values.Columns.IndexOfDisplayName(columnName);
                                if (index != -1)
                                {
                                    foreach (var val in values.Rows)
                                    {
                                        var key = GetKey(keyValues, val);
                                        if (!row.ContainsKey(key))
                                            row.Add(key, val[index]);
                                    }
                                }
                            }

                            // Cache
                            _lookupCache.Add(sig, row);
                        }
                    }
                    else
                    {
                        throw new InvalidLookupException($"The provider '{DataSourceB.GetType().Name}' does not support lookup functions. Lookup source A must implement IDataSourceLookup{Environment.NewLine}ATTENTION: This operation is done over a different connection, uncommitted data will yield unexpected results.");
                    }
                }
                else
                {
                    throw new InvalidLookupException($"There is no Source B, Lookup requires a valid Source Reader{Environment.NewLine}ATTENTION: This operation is done over a different connection, uncommitted data will yield unexpected results.");
                }
            }

            // Do Lookup
            if (_lookupCache.ContainsKey(sig))
            {
                var cacheData = _lookupCache[sig];
                if (cacheData != null)
                {
                    var key = GetKey(keyValues);
                    if (cacheData.ContainsKey(key))
                        return cacheData[key];
                }
            }

            return null;
        }

        /// <summary>
        /// Lookup A Value Incrementally
        /// </summary>
        /// <param name="columnName"></param>
        /// <param name="from"></param>
        /// <param name="keyValues"></param>
        /// <returns></returns>
        public object LOOKUPAINCREMENTAL(string columnName, string from, params KVAL[] keyValues)
        {
            return LOOKUPAINCREMENTAL(columnName, FROM(from), keyValues);
        }

        /// <summary>
        /// Lookup A Value Incrementally
        /// </summary>
        /// <param name="columnName"></param>
        /// <param name="from"></param>
        /// <param name="keyValues"></param>
        /// <returns></returns>
        public object LOOKUPAINCREMENTAL(string columnName, LFROM from, params KVAL[] keyValues)
        {
            // This lookup, is always incremental just getting a value from source, it does not cache the data

            // This is cahched over the reader instance, a changed reader cannot be recached
            // Ideally this wouldn't be in the compiled script but bake into the code and tracked differently
            var fromSig = from.Name;
            // Unlike LOOKUPA, the signature takes each key's name and value: WHEN("Id", 7) appends
            // "::Id:7". Each distinct key combination is fetched once with GetLookupValue and then
            // served from _incrementalCache; an int 7 and a string "7" share one entry.
            foreach (var p in from.Config.Keys)
            {
                fromSig += $":{from.Config[p]}";
            }

            // The "INCR" prefix and the "::" before each key keep these signatures apart from the
            // LOOKUPB incremental ones.
            var sig = $"INCR::{columnName}::{fromSig}";
            foreach (var k in keyValues)
            {
                sig += $"::{k.Key}:{k.Value}";
            }

            // DataSourceA is read directly here, so it must be assigned; only a missing Reader
            // reaches the InvalidLookupException at the end. The cache check runs before the
            // reader's capabilities are tested.
            if (DataSourceA.Reader != null)
            {
                // Does the read support this lookup type?
                if (_incrementalCache.ContainsKey(sig))
                    return _incrementalCache[sig];

                // The reader must implement IDataSourceLookupIncremental; otherwise
                // InvalidLookupException is thrown.
                if (DataSourceA.Reader is IDataSourceLookupIncremental lookup)
                {
                    var source = new DataLookupSource
                    {
                        Name = from.Name
                    };

                    foreach (var p in from.Config.Keys)
                    {
                        source.Config.Add(p, from.Config[p]);
                    }

                    // Keys are passed by name with their raw values in a case-sensitive
                    // dictionary; a repeated key name keeps its last value.
                    var keys = new Dictionary<string, object>();
                    foreach (var k in keyValues)
                    {
                        keys[k.Key.ToString()] = k.Value;
                    }

                    // One reader call per uncached key combination, so the cost grows with the
                    // number of distinct keys rather than the table's size.
                    var val = lookup.GetLookupValue(source, columnName, keys);
                    // Null results are stored too, so a miss is not retried for the same keys.
                    _incrementalCache[sig] = val;

                    return val;
                }
                else
                {
                    throw new InvalidLookupException($"The provider '{DataSourceA.GetType().Name}' does not support incremental lookup functions. Lookup source A must implement IDataSourceLookupIncremental\r\nATTENTION: This operation is done over a different connection, uncommitted data will yield unexpected results");
                }
            }

            throw new InvalidLookupException($"There is no Source A, Lookup requires a valid Source reader\r\nATTENTION: This operation is done over a different connection, uncommitted data will yield unexpected results");
        }

        /// <summary>
        /// Lookup B Value Incrementally
        /// </summary>
        /// <param name="columnName"></param>
        /// <param name="from"></param>
        /// <param name="keyValues"></param>
        /// <returns></returns>
        public object LOOKUPBINCREMENTAL(string columnName, string from, params KVAL[] keyValues)
        {
            return LOOKUPBINCREMENTAL(columnName, FROM(from), keyValues);
        }

        /// <summary>
        /// Lookup B Value Incrementally
        /// </summary>
        /// <param name="columnName"></param>
        /// <param name="from"></param>
        /// <param name="keyValues"></param>
        /// <returns></returns>
        public object LOOKUPBINCREMENTAL(string columnName, LFROM from, params KVAL[] keyValues)
        {
            // This lookup, is always incremental just getting a value from source, it does not cache the data

            // This is cahched over the reader instance, a changed reader cannot be recached
            // Ideally this wouldn't be in the compiled script but bake into the code and tracked differently
            var fromSig = from.Name;
            foreach (var p in from.Config.Keys)
            {
                fromSig += $":{from.Config[p]}";
            }

            // Same scheme as LOOKUPAINCREMENTAL with its own prefix and source B's reader.
            var sig = $"LOOKUPBINC::{columnName}::{fromSig}";
            foreach (var k in keyValues)
            {
                sig += $"::{k.Key}:{k.Value}";
            }

            // DataSourceB must be assigned; the cache is checked before the reader's capabilities.
            if (DataSourceB.Reader != null)
            {
                // Does the read support this lookup type?
                if (_incrementalCache.ContainsKey(sig))
                    return _incrementalCache[sig];

                if (DataSourceB.Reader is IDataSourceLookupIncremental lookup)
                {
                    var source = new DataLookupSource
                    {
                        Name = from.Name
                    };

                    foreach (var p in from.Config.Keys)
                    {
                        source.Config.Add(p, from.Config[p]);
                    }

                    // Same key dictionary as the A-side version, so a repeated key name keeps its
                    // last value.
                    var keys = new Dictionary<string, object>();
                    foreach (var k in keyValues)
                    {
                        keys[k.Key.ToString()] = k.Value;
                    }

                    var val = lookup.GetLookupValue(source, columnName, keys);
                    _incrementalCache[sig] = val;

                    return val;
                }
                else
                {
                    throw new InvalidLookupException($"The provider '{DataSourceA.GetType().Name}' does not support incremental lookup functions. Lookup source A must implement IDataSourceLookupIncremental\r\nATTENTION: This operation is done over a different connection, uncommitted data will yield unexpected results");
                }
            }

            throw new InvalidLookupException($"There is no Source B, Lookup requires a valid Source reader\r\nATTENTION: This operation is done over a different connection, uncommitted data will yield unexpected results");
        }

        /// <summary>
        /// Uses ';' as the default separator, so "A;B" looks up A and B.
        /// </summary>
        public T[] LOOKUPATOARRAY<T>(string value, string columnName, string from, string keyColumn)
        {
            return LOOKUPATOARRAY<T>(value, ';', columnName, from, keyColumn);
        }

        /// <summary>
        /// Null or empty text returns null; otherwise the text is split and passed to the array
        /// overload with FROM(from) as the source.
        /// </summary>
        public T[] LOOKUPATOARRAY<T>(string value, char separator, string columnName, string from, string keyColumn)
        {
            return !string.IsNullOrEmpty(value) ? LOOKUPATOARRAY<T>(value.Split(separator), columnName, FROM(from), keyColumn) : null;
        }

        public T[] LOOKUPATOARRAY<T>(string[] values, string columnName, string from, string keyColumn)
        {
            return LOOKUPATOARRAY<T>(values, columnName, FROM(from), keyColumn);
        }

        /// <summary>
        /// Each non-empty element is trimmed and looked up through LOOKUPA with one key column, and
        /// non-null results are converted to T. "B; A;;C" looks up B, A and C and returns their
        /// results sorted, not in input order. A null or empty array returns null, while inputs
        /// that all miss return an empty array.
        /// </summary>
        public T[] LOOKUPATOARRAY<T>(string[] values, string columnName, LFROM from, string keyColumn)
        {
            if (values != null && values.Length > 0)
            {
                var arr = new List<T>();
                foreach (var value in values)
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        // The signature excludes key values, so every element after the first
                        // reuses the same cached table.
                        var val = LOOKUPA(columnName, from, WHEN(keyColumn, value.Trim()));
                        if (val != null)
                            arr.Add(DataSchemaTypeConverter.ConvertTo<T>(val));
                    }
                }

                // Sorts with T's default comparer, so T must be comparable or List.Sort throws
                // InvalidOperationException.
                arr.Sort();

                return arr.ToArray();
            }

            return null;
        }

        public T[] LOOKUPBTOARRAY<T>(string value, string columnName, string from, string keyColumn)
        {
            return LOOKUPBTOARRAY<T>(value, ';', columnName, from, keyColumn);
        }

        /// <summary>
        /// Same splitting and null rule as the A-side version, against source B.
        /// </summary>
        public T[] LOOKUPBTOARRAY<T>(string value, char separator, string columnName, string from, string keyColumn)
        {
            return !string.IsNullOrEmpty(value) ? LOOKUPBTOARRAY<T>(value.Split(separator), columnName, FROM(from), keyColumn) : null;
        }

        public T[] LOOKUPBTOARRAY<T>(string[] values, string columnName, string from, string keyColumn)
        {
            return LOOKUPBTOARRAY<T>(values, columnName, FROM(from), keyColumn);
        }

        /// <summary>
        /// Mirror of the A-side version, looking up through LOOKUPB and sorting the converted
        /// results.
        /// </summary>
        public T[] LOOKUPBTOARRAY<T>(string[] values, string columnName, LFROM from, string keyColumn)
        {
            if (values != null && values.Length > 0)
            {
                var arr = new List<T>();
                foreach (var value in values)
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        var val = LOOKUPB(columnName, from, WHEN(keyColumn, value.Trim()));
                        if (val != null)
                            arr.Add(DataSchemaTypeConverter.ConvertTo<T>(val));
                    }

                }

                arr.Sort();

                return arr.ToArray();
            }

            return null;
        }

        /// <summary>
        /// The method shares its name with System.Activator, so the fully qualified name is needed
        /// to reach the framework class. Type.GetType resolves the assembly-qualified name, and
        /// CreateInstance needs a public parameterless constructor.
        /// </summary>
        private static object Activator(string name)
        {
            // Counts the parts only to accept names of the form "Type, Assembly" with exactly one
            // comma.
            var v = name.Split(',');
            // Any other number of commas falls through to null, which makes the is { } checks in
            // LOOKUPEX skip their branch.
            if (v.Length == 2) return System.Activator.CreateInstance(Type.GetType(name));
            return null;
        }
    }
}
