/*
 * Static helpers that normalise LDAP paths and escape values for LDAP. GetLdapPath trims a
 * trailing slash, GetRootLdapPath cuts a path down to its server part, and CombineLdapPath joins a
 * base path to a distinguished name escaped by EscapeLdapPath. The EscapeLdapFilter overloads do
 * the character work: the object overload sends values to the Guid or string overload, and
 * EscapeLdapPath reuses the string overload on the first CN value. No state is kept between calls.
 */
using System;

namespace Belverel.DataSync.ActiveDirectory
{
    public class ActiveDirectoryHelper
    {
        private const string LDAP_ROOT = "LDAP://";

        /// <summary>
        /// Get LDAP path with removing the trailing path separator  e.g. Cononical Name
        /// </summary>      
        /// <param name="ldapPath">Full path</param>
        /// <returns>LDAP path with removing the trailing path separator</returns>
        public static string GetLdapPath(string ldapPath)
        {
            if (ldapPath != null)
            {
                if (string.Equals(LDAP_ROOT, ldapPath, StringComparison.OrdinalIgnoreCase))
                {
                    return LDAP_ROOT;
                }
                else if (ldapPath.EndsWith("/"))
                {
                    return ldapPath.Substring(0, ldapPath.Length - 1);
                }
            }
            return ldapPath;
        }

        /// <summary>
        /// Takes in a Conical Name and converts it to either the domain if found else the LDAP_ROOT
        /// </summary>
        /// <param name="ldapPath"></param>
        /// <returns></returns>
        public static string GetRootLdapPath(string ldapPath)
        {
            if (ldapPath != null)
            {
                if (string.Equals(LDAP_ROOT, ldapPath, StringComparison.OrdinalIgnoreCase))
                {
                    return LDAP_ROOT;
                }
                else if (ldapPath.StartsWith(LDAP_ROOT))
                {
                    int endOfRoot = ldapPath.IndexOf('/', LDAP_ROOT.Length);
                    if (endOfRoot > 0)
                    {
                        ldapPath = ldapPath.Substring(0, endOfRoot);
                    }
                }
            }

            if (ldapPath != null && ldapPath.Contains(","))
            {
                return LDAP_ROOT;
            }

            return ldapPath;
        }

        public static string CombineLdapPath(string value1, string value2)
        {
            if (value1.EndsWith("/") && !value1.StartsWith("/"))
            {
                return value1 + EscapeLdapPath(value2);
            }
            else
            {
                return value1 + "/" + EscapeLdapPath(value2);
            }
        }

        public static string EscapeLdapPath(string path)
        {
            // Only paths starting with CN=, in any case, are rewritten; all others come back
            // unchanged.
            if (path.StartsWith("CN=", StringComparison.OrdinalIgnoreCase))
            {
                // Searching from index 2 skips the leading CN=, so each call finds where the next
                // component starts, or returns -1. bestPos below takes the earliest positive one.
                int cnPos = path.IndexOf("CN=", 2, StringComparison.OrdinalIgnoreCase);
                int ouPos = path.IndexOf("OU=", 2, StringComparison.OrdinalIgnoreCase);
                int dcPos = path.IndexOf("DC=", 2, StringComparison.OrdinalIgnoreCase);

                int bestPos = cnPos;
                if (ouPos > 0)
                {
                    if (bestPos < 0 || ouPos < bestPos)
                    {
                        bestPos = ouPos;
                    }
                }

                if (dcPos > 0)
                {
                    if (bestPos < 0 || dcPos < bestPos)
                    {
                        bestPos = dcPos;
                    }
                }

                if (bestPos > 0)
                {
                    string foundPath = path.Substring(0, bestPos);
                    // Drops the CN= prefix and surrounding spaces, then one trailing comma. For
                    // "CN=Smith (IT),OU=Staff,DC=corp", bestPos is 14 and the name becomes "Smith
                    // (IT)".
                    foundPath = foundPath.Substring(3).Trim();

                    if (foundPath.EndsWith(","))
                    {
                        foundPath = foundPath.Substring(0, foundPath.Length - 1);
                    }

                    foundPath = ActiveDirectoryHelper.EscapeLdapFilter(foundPath);
                    // Only the first CN value is escaped. The original prefix casing and the rest
                    // of the path from bestPos are kept, and a comma is always put back. The
                    // example above gives "CN=Smith \28IT\29,OU=Staff,DC=corp".
                    return path.Substring(0, 3) + foundPath + "," + path.Substring(bestPos);
                }
            }
            return path;
        }

        public static string EscapeLdapFilter(object value)
        {
            // Used to convert property values.
            if (value == null)
            {
                return null;
            }
            if (value is Guid)
            {
                var guid = (Guid)value;
                return EscapeLdapFilter(guid);
            }

            return EscapeLdapFilter(value.ToString());
        }

        public static string EscapeLdapFilter(Guid value)
        {
            string output = string.Empty;
            // Bytes come in ToByteArray order, where the first three groups are byte-reversed.
            // Each byte becomes a backslash plus two lowercase hex digits, so the result is 48
            // characters; 00112233-4455-... begins \33\22\11\00\55\44.
            foreach (byte b in value.ToByteArray())
            {
                output += string.Format("\\{0:x2}", b);
            }
            return output;
        }

        public static string EscapeLdapFilter(string value)
        {
            // Escapes the special characters for LDAP strings.
            string output = string.Empty;
            // Each listed character becomes a backslash plus the two-digit lowercase hex of its
            // character code, so "a*b" gives "a\2ab". Other characters are copied unchanged, an
            // empty string gives an empty string, and a null string throws.
            foreach (char c in value.ToCharArray())
            {
                switch (c)
                {
                    case '(':
                        output += "\\28";
                        break;
                    case ')':
                        output += "\\29";
                        break;
                    case '&':
                        output += "\\26";
                        break;
                    case '|':
                        output += "\\7c";
                        break;
                    case '=':
                        output += "\\3d";
                        break;
                    case '>':
                        output += "\\3e";
                        break;
                    case '<':
                        output += "\\3c";
                        break;
                    case '~':
                        output += "\\7e";
                        break;
                    case '*':
                        output += "\\2a";
                        break;
                    case '/':
                        output += "\\2f";
                        break;
                    default:
                        output += c.ToString(); // normal char
                        break;
                }
            }
            return output;
        }
    }
}
