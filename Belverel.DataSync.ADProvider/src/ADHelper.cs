/*
 * Turns a directory SearchResult into values for a DataTableStoreRow, one configured ADProperty at
 * a time. FillDataRow picks a branch by the lowercased AD attribute name. Several branches reduce
 * distinguished names through GetFormattedValue, which splits on NameExpression and trims the
 * first component with StripChars, while memberof and samaccountname use the other two regexes.
 * Every stored value goes through DataSchemaTypeConverter.ConvertTo with the caller's dataType.
 * FormatAccountName builds the same DOMAIN\account text as the parsed samaccountname branch, but
 * without needing a row.
 */
namespace Belverel.DataSync.ADProvider
{
    using System.Collections.Generic;
    using System.Text.RegularExpressions;
    using System;
    using System.DirectoryServices;
    using System.Globalization;
    using System.Security.Principal;

    internal class ADHelper
    {
        /// <summary>
        /// Matches any two letters from C, O, U, D and N followed by '=', ignoring case, so CN=,
        /// OU= and DC= all act as split points; other pairs such as NO= or CC= match too.
        /// </summary>
        private readonly Regex nameExpression = new Regex("[COUDN]{2}=", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        /// <summary>
        /// Captures the value of every CN= component that is followed by a comma; a final CN= with
        /// no trailing comma is not captured.
        /// </summary>
        private readonly Regex memberOfExpression = new Regex("CN=([^,]+),", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        /// <summary>
        /// Captures each DC= value up to the next comma; the callers here use only the first match.
        /// </summary>
        private readonly Regex dcExpression = new Regex("DC=([^,]+)", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        public Regex NameExpression
        {
            get { return nameExpression; }
        }

        public Regex MemberOfExpression
        {
            get { return memberOfExpression; }
        }

        public Regex DcExpression
        {
            get { return dcExpression; }
        }

        /// <summary>
        /// Stock attribute list. Entries built with a Type but no readOnly flag are read-only, and
        /// entries built without a Type keep the string data type. All keep TryParseValue true
        /// except useraccountcontrol, an int with parsing off, so its raw value is stored.
        /// </summary>
        public ADProperty[] defaultProperties = {
            new ADProperty("objectguid", "DSID", typeof(Guid)),
            new ADProperty("employeeid", "EmployeeID", typeof(string), false),
            new ADProperty("displayname", "Display Name", false),
            new ADProperty("givenname", "First Name", false),
            new ADProperty("sn", "Surname", false),
            new ADProperty("telephonenumber", "Telephone Number", false),
            new ADProperty("mobile", "Mobile Number", false),
            new ADProperty("facsimiletelephonenumber", "Fax Number", false),
            new ADProperty("ipphone", "IP Phone Number", false),
            new ADProperty("homephone", "Home Phone Number", false),
            new ADProperty("pager", "Pager", false),
            new ADProperty("info", "Info", false),
            new ADProperty("comment", "Comment", false),
            new ADProperty("company", "Company", false),
            new ADProperty("department", "Department", false),
            new ADProperty("title", "Position", false),
            new ADProperty("manager", "Manager", true),
            new ADProperty("directreports", "Direct Reports", true),
            new ADProperty("mail", "Email Address", false),
            new ADProperty("memberof", "Member Of", true),
            new ADProperty("description", "Description", false),
            new ADProperty("physicaldeliveryofficename", "Physical Delivery Office", false),
            new ADProperty("streetaddress", "Street", false),
            new ADProperty("l", "City", false),
            new ADProperty("st", "State", false),
            new ADProperty("postalcode", "Postal Code", false),
            new ADProperty("co", "Country", false),
            new ADProperty("c", "Country Code", false),
            new ADProperty("postofficebox", "POBox", false),
            new ADProperty("wwwhomepage", "Homepage", false),
            new ADProperty("objectcategory", "Category", true),
            new ADProperty("distinguishedname", "Distinguished Name", true),
            new ADProperty("adspath", "AD Path", true),
            new ADProperty("samaccountname", "Account Name", true),
            new ADProperty("userprincipalname", "Logon Name", true),
            new ADProperty("useraccountcontrol", "UserAccountControl", typeof(int), false, false)
        };

        /// <summary>
        /// Writes one attribute of the search result into column columnName of r. The switch key is
        /// AdName lowercased, so configured names match in any case, and names with no special case
        /// fall to default. Branches that find no usable value leave the column untouched instead
        /// of writing to it.
        /// </summary>
        public void FillDataRow(SearchResult result, DataTableStoreRow r, ADProperty p, string columnName, Type dataType)
        {
            switch (p.AdName.ToLowerInvariant())
            {
                // Derived column: reads the accountExpires attribute rather than p.AdName.
                case "accountexpirationdate":
                    if (result.Properties["accountExpires"] != null && result.Properties["accountExpires"].Count > 0)
                    {
                        var accountExpires = (long) result.Properties["accountExpires"][0];

                        // Zero, negative values and anything above this upper bound leave the
                        // column unset; values in range are Windows file times, which
                        // DateTime.FromFileTime turns into local time.
                        if (accountExpires > 0 && accountExpires <= 2650467743999999999)
                        {
                            r[columnName] = DataSchemaTypeConverter.ConvertTo(DateTime.FromFileTime(accountExpires), dataType);
                        }
                    }
                    break;
                case "objectguid":
                    // The attribute holds raw bytes, and the Guid constructor needs exactly 16 of
                    // them.
                    r[columnName] = DataSchemaTypeConverter.ConvertTo(new Guid((byte[]) result.Properties[p.AdName][0]), dataType);
                    break;
                case "directreports":
                    {
                        var directReports = result.Properties[p.AdName][0].ToString();

                        // Only the first value of the attribute is read. With parsing on, a DN
                        // such as CN=Sales\, East,OU=Staff,DC=corp,DC=local becomes Sales, East.
                        if (p.TryParseValue)
                        {
                            r[columnName] = DataSchemaTypeConverter.ConvertTo(GetFormattedValue(directReports), dataType);
                        }
                        else
                        {
                            r[columnName] = DataSchemaTypeConverter.ConvertTo(directReports, dataType);
                        }
                        break;
                    }
                case "manager":
                    {
                        // Handled the same way as directreports: only the first value is read, and
                        // it is reduced to its first component's value when TryParseValue is set.
                        var managerValue = result.Properties[p.AdName][0].ToString();

                        if (p.TryParseValue)
                        {
                            r[columnName] = DataSchemaTypeConverter.ConvertTo(GetFormattedValue(managerValue), dataType);
                        }
                        else
                        {
                            r[columnName] = DataSchemaTypeConverter.ConvertTo(managerValue, dataType);
                        }
                        break;
                    }
                case "objectsid":
                    {
                        var binarySid = (byte[]) result.Properties[p.AdName][0];

                        // Converted to S-1-... text only when parsing is on and the declared type
                        // is string; otherwise the raw byte array is passed on.
                        if (p.TryParseValue && p.DataType == typeof(string).FullName)
                        {
                            var sidObject = new SecurityIdentifier(binarySid, 0);
                            r[columnName] = DataSchemaTypeConverter.ConvertTo(sidObject.ToString(), dataType);
                        }
                        else
                        {
                            r[columnName] = DataSchemaTypeConverter.ConvertTo(binarySid, dataType);
                        }
                        break;
                    }
                case "sidhistory":
                    // A string[] type with parsing converts every SID in the history. A string
                    // type keeps only the first SID and skips an empty history. Any other setting
                    // passes the first raw value.
                    if (p.TryParseValue && p.DataType == typeof(string[]).FullName)
                    {
                        var sidList = new List<string>();
                        for (int i = 0; i < result.Properties[p.AdName].Count; i++)
                        {
                            var sidObject = new SecurityIdentifier((byte[])result.Properties[p.AdName][i], 0);
                            sidList.Add(sidObject.ToString());
                        }
                        r[columnName] = DataSchemaTypeConverter.ConvertTo(sidList.ToArray(), dataType);
                    }
                    else if (p.TryParseValue && p.DataType == typeof(string).FullName)
                    {
                        if (result.Properties[p.AdName].Count > 0)
                        {
                            var sidObject = new SecurityIdentifier((byte[])result.Properties[p.AdName][0], 0);
                            r[columnName] = DataSchemaTypeConverter.ConvertTo(sidObject.ToString(), dataType);
                        }
                    }
                    else
                    {
                        r[columnName] = DataSchemaTypeConverter.ConvertTo(result.Properties[p.AdName][0], dataType);
                    }
                    break;

                case "objectcategory":
                    {
                        var objectCategory = result.Properties[p.AdName][0].ToString();

                        // For example, CN=Person,CN=Schema,CN=Configuration,DC=corp,DC=local
                        // becomes Person when parsed.
                        if (p.TryParseValue)
                        {
                            r[columnName] = DataSchemaTypeConverter.ConvertTo(GetFormattedValue(objectCategory), dataType);
                        } 
                        else
                        {
                            r[columnName] = DataSchemaTypeConverter.ConvertTo(objectCategory, dataType);
                        }
                        break;
                    }
                case "memberof":
                    if (result.Properties[p.AdName] != null)
                    {
                        var companyList = new List<string>();

                        foreach (var member in result.Properties[p.AdName])
                        {
                             if (p.TryParseValue)
                             {
                                 // Every CN= followed by a comma matches, so a group DN like
                                 // CN=Admins,CN=Users,DC=corp,DC=local contributes both Admins and
                                 // Users.
                                 var matches = MemberOfExpression.Matches(member.ToString());

                                 foreach (Match match in matches)
                                 {
                                     // List.IndexOf compares strings case-sensitively, so names
                                     // that differ only in case are both kept.
                                     if (match.Success && companyList.IndexOf(match.Groups[1].Value) < 0)
                                     {
                                         companyList.Add(match.Groups[1].Value);
                                     }
                                 }
                             }
                             else
                             {
                                 // Unparsed values keep their full DNs and are not deduplicated.
                                 companyList.Add(member.ToString());
                             }
                        }

                        // Sorting makes the stored value independent of the order in which the
                        // directory returned the values.
                        companyList.Sort();

                        
                        // Parsed names are joined into one comma-separated string, while unparsed
                        // DNs, which contain commas of their own, stay a string array.
                        if (p.TryParseValue)
                        {
                            r[columnName] = DataSchemaTypeConverter.ConvertTo(string.Join(",", companyList.ToArray()), dataType);
                        }
                        else
                        {
                            r[columnName] = DataSchemaTypeConverter.ConvertTo(companyList.ToArray(), dataType);
                        }
                    }
                    break;
                case "samaccountname":
                    {
                        var samAccountName = result.Properties[p.AdName][0].ToString();

                        if (p.TryParseValue)
                        {
                            // With parsing on, the result is the first DC= value in upper case, a
                            // backslash, then the account name in lower case: SvcSync under
                            // ...,DC=corp,DC=local gives CORP\svcsync. Without a distinguishedname
                            // value, the plain name is stored.
                            if (result.Properties["distinguishedname"].Count > 0)
                            {
                                var distinguishedName = result.Properties["distinguishedname"][0].ToString();

                                var dcMatching = DcExpression.Matches(distinguishedName);

                                if (dcMatching.Count > 0)
                                {
                                    r[columnName] = DataSchemaTypeConverter.ConvertTo( $"{dcMatching[0].Result("$1").ToUpper(CultureInfo.InvariantCulture)}\\{samAccountName.ToLower()}", dataType);
                                }
                            }
                            else
                            {
                                r[columnName] = DataSchemaTypeConverter.ConvertTo(samAccountName, dataType);
                            }
                        }
                        else
                        {
                            r[columnName] = DataSchemaTypeConverter.ConvertTo(samAccountName, dataType);
                        }
                    }
                    break;

                default:
                    // Multi-valued columns collect every value as text, and single-valued columns
                    // pass the first value on as it is.
                    if (dataType == typeof(string[]))
                    {
                        var coll = new List<string>();
                        foreach (var v in result.Properties[p.AdName])
                        {
                            coll.Add(v.ToString());
                        }
                        r[columnName] = DataSchemaTypeConverter.ConvertTo(coll.ToArray(), dataType);
                    }                    
                    else
                    {
                        r[columnName] = DataSchemaTypeConverter.ConvertTo(result.Properties[p.AdName][0], dataType);
                    }

                    break;
            }
        }

        /// <summary>
        /// Gives the same DOMAIN\account form as the parsed samaccountname branch and returns null
        /// when the DN has no DC= component. Both attributes need at least one value.
        /// </summary>
        public string FormatAccountName(SearchResult result)
        {
            var samAccountName = result.Properties["samaccountname"][0].ToString();
            var distinguishedName = result.Properties["distinguishedname"][0].ToString();

            var dcMatching = DcExpression.Matches(distinguishedName);

            if (dcMatching.Count > 0)
            {
                return $"{dcMatching[0].Result("$1").ToUpper(CultureInfo.InvariantCulture)}\\{samAccountName.ToLower()}";
            }

            return null;
        }

        /// <summary>
        /// Returns the first non-empty piece left after splitting on NameExpression, passed through
        /// StripChars, and drops the rest of the DN. For example, CN=Person,CN=Schema,DC=corp
        /// splits into '', 'Person,', 'Schema,' and 'corp', giving Person. The input comes back
        /// unchanged only when every piece is empty.
        /// </summary>
        private string GetFormattedValue(string input)
        {
            foreach (var str in NameExpression.Split(input))
            {
                if (!string.IsNullOrEmpty(str))
                {
                    return StripChars(str);
                }
            }
            return input;
        }

        /// <summary>
        /// Removes trailing commas, backslashes and slashes one at a time by recursion, then
        /// deletes every remaining backslash, which turns Sales\, East, into Sales, East. An empty
        /// string comes back as it is.
        /// </summary>
        private string StripChars(string input)
        {
            if (input.EndsWith(",", StringComparison.Ordinal))
            {
                return StripChars(input.Substring(0, input.Length - 1));
            }
            if (input.EndsWith("\\", StringComparison.Ordinal))
            {
                return StripChars(input.Substring(0, input.Length - 1));
            }
            if (input.EndsWith("/", StringComparison.Ordinal))
            {
                return StripChars(input.Substring(0, input.Length - 1));
            }
            if (input.Contains("\\"))
            {
                return StripChars(input.Replace("\\", string.Empty));
            } 
            return input;
        }
    }
}
