using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Belverel.Backup.Wizard
{
    /// <summary>
    /// A name / value setting of a task.
    /// </summary>
    public class NV
    {
        public NV()
        {
        }

        public NV(string name, string value)
        {
            Name = name;
            Value = value;
        }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Value { get; set; }

        public string GetString()
        {
            return Value ?? string.Empty;
        }
    }

    /// <summary>
    /// Settings of a task; adding a name that is already there replaces its value.
    /// </summary>
    public class NVCollection : List<NV>
    {
        public void Add(string name, string value)
        {
            NV existing = Find(name);
            if (existing != null)
                existing.Value = value;
            else
                Add(new NV(name, value));
        }

        public NV Find(string name)
        {
            return Find(delegate(NV nv) { return string.Equals(nv.Name, name, StringComparison.OrdinalIgnoreCase); });
        }
    }

    /// <summary>
    /// One step of a backup or restore: the action named by Name, its own settings, and the steps
    /// that run after it succeeds. Settings a step does not hold are looked up on its parent and
    /// on the root (the "Prepare" task that holds the wizard's choices).
    /// </summary>
    public class Task
    {
        private Task _parent;
        private Task _root;

        public Task()
        {
            Values = new NVCollection();
            OnSuccess = new List<Task>();
        }

        public Task(Task parent, Task root, string name) : this()
        {
            _parent = parent;
            _root = root;
            Name = name;
        }

        [XmlAttribute]
        public string Name { get; set; }

        public NVCollection Values { get; set; }

        public List<Task> OnSuccess { get; set; }

        [XmlIgnore]
        public Task Parent { get { return _parent; } }

        [XmlIgnore]
        public Task Root { get { return _root ?? this; } }

        public NV FindParameter(string name)
        {
            NV nv = Values.Find(name);
            if (nv == null && _parent != null)
                nv = _parent.FindParameter(name);
            if (nv == null && _root != null && _root != this)
                nv = _root.FindParameter(name);
            return nv;
        }

        /// <summary>
        /// Sets the parent and root links again after the tree was read from a file.
        /// </summary>
        public void Restore(Task parent, Task root)
        {
            _parent = parent;
            _root = root;
            foreach (Task t in OnSuccess)
                t.Restore(this, root ?? this);
        }
    }
}
