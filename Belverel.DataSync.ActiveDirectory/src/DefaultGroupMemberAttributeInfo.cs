/*
 * Describes group-member link columns. It reads group entries with the same filter as the Groups
 * collection and pairs each group's GUID, DN and SAM account name with member columns. Only
 * DefaultFilter is overridden, so Name and SchemaClassName come from DefaultAttributeInfo.
 */
using System;
using Belverel.DataSync.ActiveDirectory.Parsers;

namespace Belverel.DataSync.ActiveDirectory
{
    /// <summary>
    /// The Default Attribute Information collection for a Group Member.
    /// </summary>
    public class DefaultGroupMemberAttributeInfo : DefaultAttributeInfo
    {
        public override string DefaultFilter
        {
            get
            {
                return "(&(objectClass=group))";
            }
        }

        /// <summary>
        /// Create a new instance of the Default Group Member Attribute Collection.
        /// </summary>
        public DefaultGroupMemberAttributeInfo()
        {
            //Use as a Group Member Link 
            Add(new AttributeInfo() { DisplayName = "DS-DSID", AttributeName = "objectGUID", DataType = typeof(Guid).FullName, MinLength = 16, MaxLength = 16, ValueConverter = typeof(GuidValueParser).Name });
            Add(new AttributeInfo() { DisplayName = "DS-DN", AttributeName = "distinguishedName", DataType = typeof(String).FullName, MinLength = 1, MaxLength = 255, ValueConverter = typeof(DefaultValueParser).Name });
            Add(new AttributeInfo() { DisplayName = "DS-Group-SAMAccountName", AttributeName = "sAMAccountName", DataType = typeof(String).FullName, MinLength = 0, MaxLength = 256, ValueConverter = typeof(DefaultValueParser).Name });
            // Both member columns read the member attribute as a single String bounded at 256, not
            // the String[] used in the Groups collection. The first goes through MemberParser, the
            // second through DefaultValueParser.
            Add(new AttributeInfo() { DisplayName = "DS-Member-SAMAccountName", AttributeName = "member", DataType = typeof(String).FullName, MinLength = 0, MaxLength = 256 , ValueConverter = typeof(MemberParser).Name });
            Add(new AttributeInfo() { DisplayName = "Member", AttributeName = "member", DataType = typeof(String).FullName, MinLength = 0, MaxLength = 256, ValueConverter = typeof(DefaultValueParser).Name });
        }
    }
}
