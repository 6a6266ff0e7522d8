using System;
using Belverel.DataSync.ActiveDirectory.Parsers;

namespace Belverel.DataSync.ActiveDirectory
{
    /// <summary>
    /// The Default Attribute Information collection for a User type.
    /// </summary>
    public class EmptyUserAttributeInfo : DefaultAttributeInfo
    {
        /// <summary>
        /// The collection name "Users" is returned by Name, even though this class is called
        /// EmptyUserAttributeInfo.
        /// </summary>
        public const string CollectionName = "Users";        
        public override string Name
        {
            get { return CollectionName; }
        }

        public override string SchemaClassName
        {
            get
            {
                return "user";
            }
        }

        public override string DefaultFilter
        {
            get
            {
                // Both clauses are needed, because objectCategory=person also covers contacts and
                // objectclass=user alone is not limited to that category.
                return "(&(objectCategory=person)(objectclass=user))";
            }
        }


        /// <summary>
        /// Create a new instance of the Empty User Attribute Collection
        /// </summary>
        public EmptyUserAttributeInfo()
        {
        }
    }
}
