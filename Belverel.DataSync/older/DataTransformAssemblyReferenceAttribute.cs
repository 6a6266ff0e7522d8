using System;

namespace Belverel.DataSync
{
    /// <summary>
    /// The assembly reference attribute allows you to include an assembly name that the script will require when it is compiled
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class DataTransformAssemblyReferenceAttribute : Attribute
    {
        /// <summary>
        /// Because the attribute allows multiple uses, a class needing several assemblies carries
        /// one instance per assembly name.
        /// </summary>
        public string AssemblyReference { get; set; }
    }
}
