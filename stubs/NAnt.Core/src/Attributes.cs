// Stand-in for NAnt.Core.Attributes (NAnt build tool, not served by any package registry): the
// attributes that name a task and the build-file attributes it takes.
using System;

namespace NAnt.Core.Attributes
{
    /// <summary>Names the build-file element that runs the task.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public sealed class TaskNameAttribute : Attribute
    {
        public TaskNameAttribute(string name)
        {
            if (name == null || name.Trim().Length == 0)
                throw new ArgumentException("A task name is required.", "name");
            Name = name;
        }

        public string Name { get; private set; }
    }

    /// <summary>Marks a property set from the build-file attribute of the given name.</summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true)]
    public sealed class TaskAttributeAttribute : Attribute
    {
        public TaskAttributeAttribute(string name)
        {
            if (name == null || name.Trim().Length == 0)
                throw new ArgumentException("An attribute name is required.", "name");
            Name = name;
        }

        public string Name { get; private set; }

        public bool Required { get; set; }
    }
}
