/*
 * Defines the attribute schema for directory contact objects. The constructor fills the inherited
 * collection with one AttributeInfo per output column. Each entry pairs a column's display name
 * with the directory attribute it reads, a .NET type name, length bounds and the parser that
 * converts the raw value. The Name, SchemaClassName and DefaultFilter overrides supply the
 * collection name, the schema class and the LDAP filter for members declared by
 * DefaultAttributeInfo. The DS- prefixed system columns are added first, then the plain contact
 * fields.
 */
using System;
using Belverel.DataSync.ActiveDirectory.Parsers;

namespace Belverel.DataSync.ActiveDirectory
{
    /// <summary>
    /// The Default Attribute Information collection for a Contact type.
    /// </summary>
    public class DefaultContactAttributeInfo : DefaultAttributeInfo
    {
        /// <summary>
        /// Public constant so other code can name the contacts collection without an instance; Name
        /// returns this same value, so the two cannot drift apart.
        /// </summary>
        public const string CollectionName = "Contacts";
        public override string Name
        {
            get { return CollectionName; }
        }

        /// <summary>
        /// The default filter below tests objectclass for this same value, so changing one without
        /// the other would make them disagree.
        /// </summary>
        public override string SchemaClassName
        {
            get
            {
                return "contact";
            }
        }

        /// <summary>
        /// LDAP filter that matches an entry only when objectCategory is person and objectclass is
        /// contact. The user filter in EmptyUserAttributeInfo has the same objectCategory test, so
        /// the objectclass clause is what tells contacts from users.
        /// </summary>
        public override string DefaultFilter
        {
            get
            {
                return "(&(objectCategory=person)(objectclass=contact))";
            }
        }
        
        /// <summary>
        /// Create a new instance of the Default Contact Attribute Information Collection.
        /// </summary>
        public DefaultContactAttributeInfo()
        {
            // Both length bounds are 16, the byte size of a System.Guid. DataType stores the full
            // type name, while ValueConverter stores only the parser's simple class name, so
            // renaming a parser class changes the recorded string.
            Add(new AttributeInfo() { DisplayName = "DS-DSID", AttributeName = "objectGUID", DataType = typeof(Guid).FullName, MinLength = 16, MaxLength = 16, ValueConverter = typeof(GuidValueParser).Name });
            // DS-OU and DS-DN both read distinguishedName and differ only in parser and bounds.
            // The OU column goes through OUParser and may be empty (MinLength 0). DS-DN goes
            // through DefaultValueParser and needs at least one character.
            Add(new AttributeInfo() { DisplayName = "DS-OU", AttributeName = "distinguishedName", DataType = typeof(String).FullName, MinLength = 0, MaxLength = 255, ValueConverter = typeof(OUParser).Name });
            Add(new AttributeInfo() { DisplayName = "DS-DN", AttributeName = "distinguishedName", DataType = typeof(String).FullName, MinLength = 1, MaxLength = 255, ValueConverter = typeof(DefaultValueParser).Name });
            // cn is capped at 64, tighter than the 255 used for the distinguished name columns.
            Add(new AttributeInfo() { DisplayName = "DS-CN", AttributeName = "cn", DataType = typeof(String).FullName, MinLength = 0, MaxLength = 64 , ValueConverter = typeof(DefaultValueParser).Name });
            // The four DS-Manager columns all read the manager attribute and differ only in
            // parser. One directory value is thus expanded into SAM account name, email, employee
            // ID and raw DN columns, each of which allows an empty value.
            Add(new AttributeInfo() { DisplayName = "DS-Manager-SAMAccountName", AttributeName = "manager", DataType = typeof(String).FullName, MinLength = 0, MaxLength = 256, ValueConverter = typeof(ManagerSAMAccountNameParser).Name });
            Add(new AttributeInfo() { DisplayName = "DS-Manager-Email", AttributeName = "manager", DataType = typeof(string).FullName, MinLength = 0, MaxLength = 256, ValueConverter = typeof(ManagerEmailParser).Name });
            // Employee ID is bounded at 16 characters, far below the 256 of the other manager
            // columns.
            Add(new AttributeInfo() { DisplayName = "DS-Manager-EmployeeID", AttributeName = "manager", DataType = typeof(String).FullName, MinLength = 0, MaxLength = 16 , ValueConverter = typeof(ManagerEmployeeIDParser).Name });
            Add(new AttributeInfo() { DisplayName = "DS-Manager-DN", AttributeName = "manager", DataType = typeof(String).FullName, MinLength = 0, MaxLength = 255, ValueConverter = typeof(DefaultValueParser).Name });
            // The only multi-valued column here: it is typed as String[] and converted by
            // GroupNameParser.
            Add(new AttributeInfo() { DisplayName = "DS-Contact-MemberOf", AttributeName = "memberOf", DataType = typeof(String[]).FullName, MinLength = 0, MaxLength = -1, ValueConverter = typeof(GroupNameParser).Name });
            // whenCreated and whenChanged both go through ReadOnlyDateTimeParser as
            // System.DateTime; they close the DS- prefixed block.
            Add(new AttributeInfo() { DisplayName = "DS-Created", AttributeName = "whenCreated", DataType = typeof(DateTime).FullName, MinLength = 0, MaxLength = -1, ValueConverter = typeof(ReadOnlyDateTimeParser).Name});
            Add(new AttributeInfo() { DisplayName = "DS-Updated", AttributeName = "whenChanged", DataType = typeof(DateTime).FullName, MinLength = 0, MaxLength = -1, ValueConverter = typeof(ReadOnlyDateTimeParser).Name});

            // From here each column maps one attribute as a string through DefaultValueParser with
            // identical bounds, and only the directory name varies. Several use short LDAP names:
            // l for City, st for State, co for Country and c for CountryCode.
            Add(new AttributeInfo() { DisplayName = "DisplayName", AttributeName = "displayName", DataType = typeof(String).FullName, MinLength = 0, MaxLength = -1, ValueConverter = typeof(DefaultValueParser).Name });
            Add(new AttributeInfo() { DisplayName = "Name", AttributeName = "name", DataType = typeof(String).FullName, MinLength = 0, MaxLength = -1, ValueConverter = typeof(DefaultValueParser).Name });
            Add(new AttributeInfo() { DisplayName = "FirstName", AttributeName = "givenName", DataType = typeof(String).FullName, MinLength = 0, MaxLength = -1, ValueConverter = typeof(DefaultValueParser).Name });
            Add(new AttributeInfo() { DisplayName = "LastName", AttributeName = "sn", DataType = typeof(String).FullName, MinLength = 0, MaxLength = -1, ValueConverter = typeof(DefaultValueParser).Name });
            Add(new AttributeInfo() { DisplayName = "Department", AttributeName = "department", DataType = typeof(String).FullName, MinLength = 0, MaxLength = -1, ValueConverter = typeof(DefaultValueParser).Name });
            Add(new AttributeInfo() { DisplayName = "Office", AttributeName = "physicalDeliveryOfficeName", DataType = typeof(String).FullName, MinLength = 0, MaxLength = -1, ValueConverter = typeof(DefaultValueParser).Name });
            Add(new AttributeInfo() { DisplayName = "Company", AttributeName = "company", DataType = typeof(String).FullName, MinLength = 0, MaxLength = -1, ValueConverter = typeof(DefaultValueParser).Name });
            Add(new AttributeInfo() { DisplayName = "Title", AttributeName = "title", DataType = typeof(String).FullName, MinLength = 0, MaxLength = -1, ValueConverter = typeof(DefaultValueParser).Name });
            Add(new AttributeInfo() { DisplayName = "Initials", AttributeName = "initials", DataType = typeof(String).FullName, MinLength = 0, MaxLength = -1, ValueConverter = typeof(DefaultValueParser).Name });
            Add(new AttributeInfo() { DisplayName = "POBox", AttributeName = "postofficeBox", DataType = typeof(String).FullName, MinLength = 0, MaxLength = -1, ValueConverter = typeof(DefaultValueParser).Name });
            Add(new AttributeInfo() { DisplayName = "Street", AttributeName = "streetAddress", DataType = typeof(String).FullName, MinLength = 0, MaxLength = -1, ValueConverter = typeof(DefaultValueParser).Name });
            Add(new AttributeInfo() { DisplayName = "City", AttributeName = "l", DataType = typeof(String).FullName, MinLength = 0, MaxLength = -1, ValueConverter = typeof(DefaultValueParser).Name });
            Add(new AttributeInfo() { DisplayName = "State", AttributeName = "st", DataType = typeof(String).FullName, MinLength = 0, MaxLength = -1, ValueConverter = typeof(DefaultValueParser).Name });
            Add(new AttributeInfo() { DisplayName = "PostalCode", AttributeName = "postalCode", DataType = typeof(String).FullName, MinLength = 0, MaxLength = -1, ValueConverter = typeof(DefaultValueParser).Name });
            Add(new AttributeInfo() { DisplayName = "Country", AttributeName = "co", DataType = typeof(String).FullName, MinLength = 0, MaxLength = -1, ValueConverter = typeof(DefaultValueParser).Name });
            Add(new AttributeInfo() { DisplayName = "CountryCode", AttributeName = "c", DataType = typeof(String).FullName, MinLength = 0, MaxLength = -1, ValueConverter = typeof(DefaultValueParser).Name });
            Add(new AttributeInfo() { DisplayName = "WebPage", AttributeName = "wWWHomePage", DataType = typeof(String).FullName, MinLength = 0, MaxLength = -1, ValueConverter = typeof(DefaultValueParser).Name });
            Add(new AttributeInfo() { DisplayName = "Telephone", AttributeName = "telephoneNumber", DataType = typeof(String).FullName, MinLength = 0, MaxLength = -1, ValueConverter = typeof(DefaultValueParser).Name });
            Add(new AttributeInfo() { DisplayName = "HomePhone", AttributeName = "homePhone", DataType = typeof(String).FullName, MinLength = 0, MaxLength = -1, ValueConverter = typeof(DefaultValueParser).Name });
            Add(new AttributeInfo() { DisplayName = "MobilePhone", AttributeName = "mobile", DataType = typeof(String).FullName, MinLength = 0, MaxLength = -1, ValueConverter = typeof(DefaultValueParser).Name });
            Add(new AttributeInfo() { DisplayName = "Fax", AttributeName = "facsimileTelephoneNumber", DataType = typeof(String).FullName, MinLength = 0, MaxLength = -1, ValueConverter = typeof(DefaultValueParser).Name });
            Add(new AttributeInfo() { DisplayName = "IPPhone", AttributeName = "ipPhone", DataType = typeof(String).FullName, MinLength = 0, MaxLength = -1, ValueConverter = typeof(DefaultValueParser).Name });
            Add(new AttributeInfo() { DisplayName = "Pager", AttributeName = "pager", DataType = typeof(String).FullName, MinLength = 0, MaxLength = -1, ValueConverter = typeof(DefaultValueParser).Name });
            // Email reads mail directly, separate from DS-Manager-Email, which is derived from the
            // manager attribute.
            Add(new AttributeInfo() { DisplayName = "Email", AttributeName = "mail", DataType = typeof(String).FullName, MinLength = 0, MaxLength = -1, ValueConverter = typeof(DefaultValueParser).Name });
            Add(new AttributeInfo() { DisplayName = "Description", AttributeName = "description", DataType = typeof(String).FullName, MinLength = 0, MaxLength = -1, ValueConverter = typeof(DefaultValueParser).Name });
            // The group collection exposes this same info attribute under the display name Notes.
            Add(new AttributeInfo() { DisplayName = "Info", AttributeName = "info", DataType = typeof(String).FullName, MinLength = 0, MaxLength = -1, ValueConverter = typeof(DefaultValueParser).Name });
        }
    }
}
