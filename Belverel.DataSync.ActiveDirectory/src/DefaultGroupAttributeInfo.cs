/*
 * Builds the attribute collection for directory group objects in the same way as the contact
 * collection. The constructor appends one AttributeInfo per column, and the Name, SchemaClassName
 * and DefaultFilter overrides supply the collection name, schema class and LDAP filter. Besides
 * the shared DS- columns, it adds the group's SAM account name, the managedBy expansions, member
 * lists, the SID and the group type.
 */
using System;
using Belverel.DataSync.ActiveDirectory.Parsers;

namespace Belverel.DataSync.ActiveDirectory
{
    /// <summary>
    /// The Default Attribute Information collection for a Group type.
    /// </summary>
    public class DefaultGroupAttributeInfo : DefaultAttributeInfo
    {
        public const string CollectionName = "Groups";        
        public override string Name
        {
            get { return CollectionName; }
        }

        public override string SchemaClassName
        {
            get
            {
                return "group";
            }
        }

        /// <summary>
        /// The &amp; wraps a single equality test, so this filter is equivalent to
        /// (objectClass=group). Unlike the contact filter, it has no objectCategory clause.
        /// </summary>
        public override string DefaultFilter
        {
            get
            {
                return "(&(objectClass=group))";
            }
        }

        /// <summary>
        /// Create a new instance of the DefaultGroupAttributeInfo Collection. 
        /// </summary>
        public DefaultGroupAttributeInfo()
        {
            Add(new AttributeInfo() { DisplayName = "DS-DSID", AttributeName = "objectGUID", DataType = typeof(Guid).FullName, MinLength = 16, MaxLength = 16, ValueConverter = typeof(GuidValueParser).Name });
            Add(new AttributeInfo() { DisplayName = "DS-OU", AttributeName = "distinguishedName", DataType = typeof(String).FullName, MinLength = 0, MaxLength = 255, ValueConverter = typeof(OUParser).Name });
            Add(new AttributeInfo() { DisplayName = "DS-DN", AttributeName = "distinguishedName", DataType = typeof(String).FullName, MinLength = 1, MaxLength = 255, ValueConverter = typeof(DefaultValueParser).Name });
            Add(new AttributeInfo() { DisplayName = "DS-CN", AttributeName = "cn", DataType = typeof(String).FullName, MinLength = 0, MaxLength = 64, ValueConverter = typeof(DefaultValueParser).Name });
            // Groups carry their own sAMAccountName column, which the contact collection lacks.
            Add(new AttributeInfo() { DisplayName = "DS-SAMAccountName", AttributeName = "sAMAccountName", DataType = typeof(String).FullName, MinLength = 0, MaxLength = 256, ValueConverter = typeof(DefaultValueParser).Name });
            // The managedBy columns mirror the manager columns on contacts. Like DS-Manager-DN
            // there, DS-ManagedBy-DN allows an empty value.
            Add(new AttributeInfo() { DisplayName = "DS-ManagedBy-SAMAccountName", AttributeName = "managedBy", DataType = typeof(String).FullName, MinLength = 0, MaxLength = 256, ValueConverter = typeof(ManagerSAMAccountNameParser).Name });
            Add(new AttributeInfo() { DisplayName = "DS-ManagedBy-Email", AttributeName = "managedBy", DataType = typeof(string).FullName, MinLength = 0, MaxLength = 256, ValueConverter = typeof(ManagerEmailParser).Name });
            Add(new AttributeInfo() { DisplayName = "DS-ManagedBy-EmployeeID", AttributeName = "managedBy", DataType = typeof(String).FullName, MinLength = 0, MaxLength = 16 , ValueConverter = typeof(ManagerEmployeeIDParser).Name });
            Add(new AttributeInfo() { DisplayName = "DS-ManagedBy-DN", AttributeName = "managedBy", DataType = typeof(String).FullName, MinLength = 0, MaxLength = 255, ValueConverter = typeof(DefaultValueParser).Name });
            // DS-MemberNames reads member as String[] through MemberParser; the Members column at
            // the end reads the same attribute through DefaultValueParser.
            Add(new AttributeInfo() { DisplayName = "DS-MemberNames", AttributeName = "member", DataType = typeof(String[]).FullName, MinLength = 0, MaxLength = -1, ValueConverter = typeof(MemberParser).Name });
            Add(new AttributeInfo() { DisplayName = "DS-Created", AttributeName = "whenCreated", DataType = typeof(DateTime).FullName, MinLength = 0, MaxLength = -1, ValueConverter = typeof(ReadOnlyDateTimeParser).Name});
            Add(new AttributeInfo() { DisplayName = "DS-Updated", AttributeName = "whenChanged", DataType = typeof(DateTime).FullName, MinLength = 0, MaxLength = -1, ValueConverter = typeof(ReadOnlyDateTimeParser).Name});
            //Hybrid Column Providers
            Add(new AttributeInfo() { DisplayName = "DS-SID", AttributeName = "objectSid", DataType = typeof(String).FullName, MinLength = 0, MaxLength = 255, ValueConverter = typeof(SidValueParser).Name });
            //End of Hybrid
            Add(new AttributeInfo() { DisplayName = "GroupType", AttributeName = "groupType", DataType = typeof(Int32).FullName, MinLength = 0, MaxLength = -1, ValueConverter = typeof(DefaultValueParser).Name });
            // info is exposed as Notes here, while the contact collection names the same attribute
            // Info.
            Add(new AttributeInfo() { DisplayName = "Notes", AttributeName = "info", DataType = typeof(String).FullName, MinLength = 0, MaxLength = -1, ValueConverter = typeof(DefaultValueParser).Name });
            Add(new AttributeInfo() { DisplayName = "Description", AttributeName = "description", DataType = typeof(String).FullName, MinLength = 0, MaxLength = -1, ValueConverter = typeof(DefaultValueParser).Name });
            Add(new AttributeInfo() { DisplayName = "Email", AttributeName = "mail", DataType = typeof(String).FullName, MinLength = 0, MaxLength = -1, ValueConverter = typeof(DefaultValueParser).Name });
            // Members is the last column added and, like DS-MemberNames, is typed String[].
            Add(new AttributeInfo() { DisplayName = "Members", AttributeName = "member", DataType = typeof(String[]).FullName, MinLength = 0, MaxLength = -1, ValueConverter = typeof(DefaultValueParser).Name });
        }
    }
}
