/*
 * Preset attribute lists for directory object kinds. DefaultAttributeInfo is a list of
 * AttributeInfo whose virtual Name, SchemaClassName and DefaultFilter return empty strings;
 * subclasses override them and fill the list in their constructors. GetDefaultAttributes maps one
 * of the names in GetDefaultAttributeNames to a newly built preset, so a caller can change its
 * list without affecting others. DefaultComputerAttributeInfo is the computer preset, and several
 * of its entries read the same directory attribute through different parsers to produce separate
 * fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Belverel.DataSync.ActiveDirectory
{
    /// <summary>
    /// Instances are edited through CollectionEditor2 when a property grid shows them.
    /// </summary>
    [Editor(typeof(Belverel.DataSync.Providers.UI.CollectionEditor2), typeof(System.Drawing.Design.UITypeEditor))]
    public class DefaultAttributeInfo : List<AttributeInfo>
    {
        /// <summary>
        /// The base class returns empty strings; only subclasses supply a filter, class name and
        /// collection name.
        /// </summary>
        public virtual string DefaultFilter => "";

        public virtual string SchemaClassName => "";

        public virtual string Name => "";

        /// <summary>
        /// A property, not a method, that builds a new array on each access. Its four names are
        /// exactly the cases GetDefaultAttributes recognises.
        /// </summary>
        public static string[] GetDefaultAttributeNames => new[] { "Users", "Contacts", "Groups", "Computers" };

        /// <summary>
        /// Matching is exact and case-sensitive. Any other name, including null, gives an empty
        /// base DefaultAttributeInfo rather than an exception. The Computers case uses the subclass
        /// constant, which equals the last entry of GetDefaultAttributeNames.
        /// </summary>
        public static DefaultAttributeInfo GetDefaultAttributes(string name)
        {
            switch (name)
            {
                case "Users":
                    return new DefaultUserAttributeInfo();
                case "Contacts":
                    return new DefaultContactAttributeInfo();
                case "Groups":
                    return new DefaultGroupAttributeInfo();
                case DefaultComputerAttributeInfo.CollectionName:
                    return new DefaultComputerAttributeInfo();
                default:
                    return new DefaultAttributeInfo();
            }
        }
    }

    /// <summary>
    /// Name, SchemaClassName and DefaultFilter are fixed. The filter combines two conditions with
    /// &amp;, so it matches only entries whose objectCategory and objectClass are both computer.
    /// </summary>
    public class DefaultComputerAttributeInfo : DefaultAttributeInfo
    {
        public const string CollectionName = "Computers";

        public override string Name => CollectionName;

        /// <summary>
        /// The class name "computer" matches the objectClass value required by DefaultFilter.
        /// </summary>
        public override string SchemaClassName => "computer";

        public override string DefaultFilter => "(&(objectCategory=computer)(objectClass=computer))";
    
        /// <summary>
        /// Adds 22 entries in a fixed order, which becomes the list order. objectGUID maps to a
        /// Guid with both length bounds at 16, the byte size of a GUID. distinguishedName is read
        /// twice, once through OUParser and once through DefaultValueParser. Creation and change
        /// times use ReadOnlyDateTimeParser, lastLogonTimestamp uses FileTimeValueParser, and
        /// objectSid is declared as a string read through SidValueParser. Display names differ even
        /// where attribute names repeat, so each entry gives its own field.
        /// </summary>
        public DefaultComputerAttributeInfo()
        {
            //DN-GUID -> DS-DSID
            Add(new AttributeInfo
            {
                DisplayName = "DS-DSID",
                AttributeName = "objectGUID",
                DataType = typeof(Guid).FullName,
                MinLength = 16,
                MaxLength = 16,
                ValueConverter = nameof(Parsers.GuidValueParser)
            });

            //DN-OU -> DS-OU
            Add(new AttributeInfo
            {
                DisplayName = "DS-OU",
                AttributeName = "distinguishedName",
                DataType = typeof(string).FullName,
                MinLength = 0,
                MaxLength = 255,
                ValueConverter = nameof(Parsers.OUParser)
            });

            //DN -> DS-DN
            Add(new AttributeInfo
            {
                DisplayName = "DS-DN",
                AttributeName = "distinguishedName",
                DataType = typeof(string).FullName,
                MinLength = 1,
                MaxLength = 255,
                ValueConverter = nameof(Parsers.DefaultValueParser)
            });

            //CN -> DS-CN
            Add(new AttributeInfo
            {
                DisplayName = "DS-CN",
                AttributeName = "cn",
                DataType = typeof(string).FullName,
                MinLength = 0,
                MaxLength = 64,
                ValueConverter = nameof(Parsers.DefaultValueParser)
            });

            //SAM -> DS-SAMAccountName
            Add(new AttributeInfo
            {
                DisplayName = "DS-SAMAccountName",
                AttributeName = "sAMAccountName",
                DataType = typeof(string).FullName,
                MinLength = 0,
                MaxLength = 256,
                ValueConverter = nameof(Parsers.DefaultValueParser)
            });

            //ManagedBy
            Add(new AttributeInfo
            {
                DisplayName = "DS-ManagedBy-SAMAccountName",
                AttributeName = "managedBy",
                DataType = typeof(string).FullName,
                MinLength = 0,
                MaxLength = 256,
                ValueConverter = nameof(Parsers.ManagerSAMAccountNameParser)
            });

            // This entry reads managedBy like the one above; it and the next two use other
            // parsers, giving email, employee ID and then the DN through DefaultValueParser.
            Add(new AttributeInfo
            {
                DisplayName = "DS-ManagedBy-Email",
                AttributeName = "managedBy",
                DataType = typeof(string).FullName,
                MinLength = 0,
                MaxLength = 256,
                ValueConverter = nameof(Parsers.ManagerEmailParser)
            });

            Add(new AttributeInfo
            {
                DisplayName = "DS-ManagedBy-EmployeeID",
                AttributeName = "managedBy",
                DataType = typeof(string).FullName,
                MinLength = 0,
                MaxLength = 16,
                ValueConverter = nameof(Parsers.ManagerEmployeeIDParser)
            });

            Add(new AttributeInfo
            {
                DisplayName = "DS-ManagedBy-DN",
                AttributeName = "managedBy",
                DataType = typeof(string).FullName,
                MinLength = 0,
                MaxLength = 255,
                ValueConverter = nameof(Parsers.DefaultValueParser)
            });

            //When Created
            Add(new AttributeInfo
            {
                DisplayName = "DS-Created",
                AttributeName = "whenCreated",
                DataType = typeof(DateTime).FullName,
                MinLength = 0,
                MaxLength = -1,
                ValueConverter = nameof(Parsers.ReadOnlyDateTimeParser)
            });

            //When Updated
            Add(new AttributeInfo
            {
                DisplayName = "DS-Updated",
                AttributeName = "whenChanged",
                DataType = typeof(DateTime).FullName,
                MinLength = 0,
                MaxLength = -1,
                ValueConverter = nameof(Parsers.ReadOnlyDateTimeParser)
            });

            //SID -> DS-SID
            Add(new AttributeInfo
            {
                DisplayName = "DS-SID",
                AttributeName = "objectSid",
                DataType = typeof(string).FullName,
                MinLength = 0,
                MaxLength = 255,
                ValueConverter = nameof(Parsers.SidValueParser)
            });

            //Computer Specific
            Add(new AttributeInfo
            {
                DisplayName = "DS-LastLogon",
                AttributeName = "lastLogonTimestamp",
                DataType = typeof(DateTime).FullName,
                MinLength = 0,
                MaxLength = -1,
                ValueConverter = nameof(Parsers.FileTimeValueParser)
            });

            // primaryGroupID feeds two boolean fields, DS-DomainController and DS-DomainComputer,
            // through separate parsers. From here on every entry uses MaxLength -1, the
            // AttributeInfo default, like the date entries above.
            Add(new AttributeInfo
            {
                DisplayName = "DS-DomainController",
                AttributeName = "primaryGroupID",
                DataType = typeof(bool).FullName,
                MinLength = 0,
                MaxLength = -1,
                ValueConverter = nameof(Parsers.PrimaryGroupDomainControllerParser)
            });

            Add(new AttributeInfo
            {
                DisplayName = "DS-DomainComputer",
                AttributeName = "primaryGroupID",
                DataType = typeof(bool).FullName,
                MinLength = 0,
                MaxLength = -1,
                ValueConverter = nameof(Parsers.PrimaryGroupComputerParser)
            });

            // The remaining entries copy string attributes through DefaultValueParser. Each uses
            // its attribute name with the first letter capitalised as the display name, without
            // the DS- prefix.
            Add(new AttributeInfo
            {
                DisplayName = "OperatingSystem",
                AttributeName = "operatingSystem",
                DataType = typeof(string).FullName,
                MinLength = 0,
                MaxLength = -1,
                ValueConverter = nameof(Parsers.DefaultValueParser)
            });

            Add(new AttributeInfo
            {
                DisplayName = "OperatingSystemHotfix",
                AttributeName = "operatingSystemHotfix",
                DataType = typeof(string).FullName,
                MinLength = 0,
                MaxLength = -1,
                ValueConverter = nameof(Parsers.DefaultValueParser)
            });

            Add(new AttributeInfo
            {
                DisplayName = "OperatingSystemServicePack",
                AttributeName = "operatingSystemServicePack",
                DataType = typeof(string).FullName,
                MinLength = 0,
                MaxLength = -1,
                ValueConverter = nameof(Parsers.DefaultValueParser)
            });

            Add(new AttributeInfo
            {
                DisplayName = "OperatingSystemVersion",
                AttributeName = "operatingSystemVersion",
                DataType = typeof(string).FullName,
                MinLength = 0,
                MaxLength = -1,
                ValueConverter = nameof(Parsers.DefaultValueParser)
            });

            Add(new AttributeInfo
            {
                DisplayName = "DNSHostName",
                AttributeName = "dNSHostName",
                DataType = typeof(string).FullName,
                MinLength = 0,
                MaxLength = -1,
                ValueConverter = nameof(Parsers.DefaultValueParser)
            });

            Add(new AttributeInfo
            {
                DisplayName = "Description",
                AttributeName = "description",
                DataType = typeof(string).FullName,
                MinLength = 0,
                MaxLength = -1,
                ValueConverter = nameof(Parsers.DefaultValueParser)
            });

            // Location is the last of the 22 entries.
            Add(new AttributeInfo
            {
                DisplayName = "Location",
                AttributeName = "location",
                DataType = typeof(string).FullName,
                MinLength = 0,
                MaxLength = -1,
                ValueConverter = nameof(Parsers.DefaultValueParser)
            });
        }
    }
}
