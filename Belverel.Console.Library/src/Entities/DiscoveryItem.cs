/*
 * Describes a discovered type together with its name, display name and description.
 */
using System;

namespace Belverel.Console.Library.Entities
{
    public class DiscoveryItem
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public Type Type { get; set; }
        /// <summary>
        /// Builds the "FullName, AssemblyName" form, which Type.GetType can resolve across
        /// assemblies. It throws if Type is null.
        /// </summary>
        public string TypeName => string.Format("{0}, {1}", Type.FullName, Type.Assembly.GetName().Name);
    }
}
