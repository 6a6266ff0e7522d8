/*
 * A class attribute that records one assembly reference string each time it is applied;
 * AllowMultiple lets a class carry several of them, one per referenced assembly.
 */
namespace Belverel.DataSync
{
    using System;

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class DataTransformAssemblyReferenceAttribute : Attribute
    {
        private string assemblyReferenceField;

        public DataTransformAssemblyReferenceAttribute()
        {
        }

        public string AssemblyReference
        {
            get
            {
                return this.assemblyReferenceField;
            }
            set
            {
                this.assemblyReferenceField = value;
            }
        }
    }
}
