using System;
using Belverel.DataSync.ActiveDirectory.Parsers;

namespace Belverel.DataSync.ActiveDirectory
{
    /// <summary>
    /// The default attribute collection for user accounts: the person attributes of a contact plus
    /// the account ones (logon names, SID, account flags, password and expiry dates, group
    /// membership).
    /// </summary>
    public class DefaultUserAttributeInfo : DefaultAttributeInfo
    {
        public const string CollectionName = "Users";

        public override string Name => CollectionName;

        public override string SchemaClassName => "user";

        public override string DefaultFilter => "(&(objectCategory=person)(objectclass=user))";

        public DefaultUserAttributeInfo()
        {
            Add(new AttributeInfo() { DisplayName = "DS-DSID", AttributeName = "objectGUID", DataType = typeof(Guid).FullName, MinLength = 16, MaxLength = 16, ValueConverter = typeof(GuidValueParser).Name });
            Add(new AttributeInfo() { DisplayName = "DS-OU", AttributeName = "distinguishedName", DataType = typeof(String).FullName, MinLength = 0, MaxLength = 255, ValueConverter = typeof(OUParser).Name });
            Add(new AttributeInfo() { DisplayName = "DS-DN", AttributeName = "distinguishedName", DataType = typeof(String).FullName, MinLength = 1, MaxLength = 255, ValueConverter = typeof(DefaultValueParser).Name });
            Add(new AttributeInfo() { DisplayName = "DS-CN", AttributeName = "cn", DataType = typeof(String).FullName, MinLength = 0, MaxLength = 64 , ValueConverter = typeof(DefaultValueParser).Name });
            Add(new AttributeInfo() { DisplayName = "DS-SAMAccountName", AttributeName = "sAMAccountName", DataType = typeof(String).FullName, MinLength = 0, MaxLength = 256, ValueConverter = typeof(DefaultValueParser).Name });
            Add(new AttributeInfo() { DisplayName = "DS-UserPrincipalName", AttributeName = "userPrincipalName", DataType = typeof(String).FullName, MinLength = 0, MaxLength = 1024, ValueConverter = typeof(DefaultValueParser).Name });
            Add(new AttributeInfo() { DisplayName = "DS-SID", AttributeName = "objectSid", DataType = typeof(String).FullName, MinLength = 0, MaxLength = 255, ValueConverter = typeof(SidValueParser).Name });
            Add(new AttributeInfo() { DisplayName = "DS-User-MemberOf", AttributeName = "memberOf", DataType = typeof(String[]).FullName, MinLength = 0, MaxLength = -1, ValueConverter = typeof(GroupNameParser).Name });
            Add(new AttributeInfo() { DisplayName = "DS-Manager-SAMAccountName", AttributeName = "manager", DataType = typeof(String).FullName, MinLength = 0, MaxLength = 256, ValueConverter = typeof(ManagerSAMAccountNameParser).Name });
            Add(new AttributeInfo() { DisplayName = "DS-Manager-Email", AttributeName = "manager", DataType = typeof(string).FullName, MinLength = 0, MaxLength = 256, ValueConverter = typeof(ManagerEmailParser).Name });
            Add(new AttributeInfo() { DisplayName = "DS-Manager-EmployeeID", AttributeName = "manager", DataType = typeof(String).FullName, MinLength = 0, MaxLength = 16 , ValueConverter = typeof(ManagerEmployeeIDParser).Name });
            Add(new AttributeInfo() { DisplayName = "DS-Manager-DN", AttributeName = "manager", DataType = typeof(String).FullName, MinLength = 0, MaxLength = 255, ValueConverter = typeof(DefaultValueParser).Name });
            Add(new AttributeInfo() { DisplayName = "DS-Created", AttributeName = "whenCreated", DataType = typeof(DateTime).FullName, MinLength = 0, MaxLength = -1, ValueConverter = typeof(ReadOnlyDateTimeParser).Name});
            Add(new AttributeInfo() { DisplayName = "DS-Updated", AttributeName = "whenChanged", DataType = typeof(DateTime).FullName, MinLength = 0, MaxLength = -1, ValueConverter = typeof(ReadOnlyDateTimeParser).Name});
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
            Add(new AttributeInfo() { DisplayName = "Email", AttributeName = "mail", DataType = typeof(String).FullName, MinLength = 0, MaxLength = -1, ValueConverter = typeof(DefaultValueParser).Name });
            Add(new AttributeInfo() { DisplayName = "Description", AttributeName = "description", DataType = typeof(String).FullName, MinLength = 0, MaxLength = -1, ValueConverter = typeof(DefaultValueParser).Name });
            Add(new AttributeInfo() { DisplayName = "Info", AttributeName = "info", DataType = typeof(String).FullName, MinLength = 0, MaxLength = -1, ValueConverter = typeof(DefaultValueParser).Name });
            Add(new AttributeInfo() { DisplayName = "DS-Disabled", AttributeName = "userAccountControl", DataType = typeof(Boolean).FullName, MinLength = 0, MaxLength = -1, ValueConverter = typeof(UACDisabledParser).Name });
            Add(new AttributeInfo() { DisplayName = "DS-Locked", AttributeName = "userAccountControl", DataType = typeof(Boolean).FullName, MinLength = 0, MaxLength = -1, ValueConverter = typeof(UACLockedParser).Name });
            Add(new AttributeInfo() { DisplayName = "DS-PasswordExpired", AttributeName = "userAccountControl", DataType = typeof(Boolean).FullName, MinLength = 0, MaxLength = -1, ValueConverter = typeof(UACPasswordExpiredParser).Name });
            Add(new AttributeInfo() { DisplayName = "DS-PasswordDoesNotExpire", AttributeName = "userAccountControl", DataType = typeof(Boolean).FullName, MinLength = 0, MaxLength = -1, ValueConverter = typeof(UACPasswordDoesNotExpireParser).Name });
            Add(new AttributeInfo() { DisplayName = "DS-Password", AttributeName = "password", DataType = typeof(String).FullName, MinLength = 0, MaxLength = -1, ValueConverter = typeof(SetPasswordValueParser).Name });
            Add(new AttributeInfo() { DisplayName = "DS-PasswordLastSet", AttributeName = "pwdLastSet", DataType = typeof(DateTime).FullName, MinLength = 0, MaxLength = -1, ValueConverter = typeof(PasswordLastSetValueParser).Name });
            Add(new AttributeInfo() { DisplayName = "DS-AccountExpires", AttributeName = "accountExpires", DataType = typeof(DateTime).FullName, MinLength = 0, MaxLength = -1, ValueConverter = typeof(AccountExpiresValueParser).Name });
            Add(new AttributeInfo() { DisplayName = "DS-LastLogon", AttributeName = "lastLogonTimestamp", DataType = typeof(DateTime).FullName, MinLength = 0, MaxLength = -1, ValueConverter = typeof(ReadOnlyFileTimeValueParser).Name });
            Add(new AttributeInfo() { DisplayName = "EmployeeID", AttributeName = "employeeID", DataType = typeof(String).FullName, MinLength = 0, MaxLength = -1, ValueConverter = typeof(DefaultValueParser).Name });
            Add(new AttributeInfo() { DisplayName = "EmployeeNumber", AttributeName = "employeeNumber", DataType = typeof(String).FullName, MinLength = 0, MaxLength = -1, ValueConverter = typeof(DefaultValueParser).Name });
        }
    }
}
