// Stand-in for the NAnt host (NAnt.Core.Project; NAnt is not served by any package registry): it
// loads the tasks of an assembly, sets each task's attributes from a build file and runs it.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Xml;
using NAnt.Core.Attributes;

namespace NAnt.Core
{
    public class Project
    {
        private readonly Dictionary<string, Type> _tasks = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

        public Project()
        {
            Output = Console.Out;
            Threshold = Level.Info;
        }

        public TextWriter Output { get; set; }

        public Level Threshold { get; set; }

        /// <summary>The directory of the build file; relative paths in loadtasks start there.</summary>
        public string BaseDirectory { get; set; }

        /// <summary>Registers every non-abstract Task class of the assembly that has a [TaskName].</summary>
        public void LoadTasks(Assembly assembly)
        {
            foreach (Type type in assembly.GetTypes())
            {
                if (type.IsAbstract || !typeof(Task).IsAssignableFrom(type))
                    continue;
                TaskNameAttribute name = (TaskNameAttribute)Attribute.GetCustomAttribute(type, typeof(TaskNameAttribute));
                if (name != null)
                    _tasks[name.Name] = type;
            }
        }

        /// <summary>Creates the named task and sets its [TaskAttribute] properties from the given values.</summary>
        public Task CreateTask(string taskName, IDictionary<string, string> attributes, Location location)
        {
            Type type;
            if (!_tasks.TryGetValue(taskName, out type))
                throw new BuildException(string.Format("Invalid element <{0}>. Unknown task or datatype.", taskName), location);

            Task task = (Task)Activator.CreateInstance(type);
            task.Project = this;
            task.Name = taskName;
            task.Location = location;
            task.Threshold = Threshold;

            Dictionary<string, string> values = new Dictionary<string, string>(attributes, StringComparer.OrdinalIgnoreCase);
            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            {
                TaskAttributeAttribute attribute = (TaskAttributeAttribute)Attribute.GetCustomAttribute(property, typeof(TaskAttributeAttribute));
                if (attribute == null)
                    continue;
                string value;
                if (values.TryGetValue(attribute.Name, out value))
                {
                    TypeConverter converter = TypeDescriptor.GetConverter(property.PropertyType);
                    try
                    {
                        property.SetValue(task, converter.ConvertFromInvariantString(value), null);
                    }
                    catch (Exception ex)
                    {
                        throw new BuildException(string.Format("'{0}' is not a valid value for attribute '{1}' of <{2}>.", value, attribute.Name, taskName), location, ex);
                    }
                    values.Remove(attribute.Name);
                }
                else if (attribute.Required)
                {
                    throw new BuildException(string.Format("'{0}' is a required attribute of <{1}>.", attribute.Name, taskName), location);
                }
            }
            if (values.ContainsKey("failonerror"))
                task.FailOnError = bool.Parse(values["failonerror"]);
            return task;
        }

        /// <summary>
        /// Runs the elements of a build file in order: &lt;loadtasks assembly="..."/&gt; loads tasks,
        /// every other element runs the task of that name.
        /// </summary>
        public void Execute(string buildFile)
        {
            buildFile = Path.GetFullPath(buildFile);
            BaseDirectory = Path.GetDirectoryName(buildFile);
            XmlDocument doc = new XmlDocument();
            doc.Load(buildFile);

            foreach (XmlNode node in doc.DocumentElement.ChildNodes)
            {
                XmlElement element = node as XmlElement;
                if (element == null)
                    continue;
                Location location = new Location(buildFile, 0, 0);
                if (element.Name == "loadtasks")
                {
                    LoadTasks(Assembly.LoadFrom(Path.Combine(BaseDirectory, element.GetAttribute("assembly"))));
                    continue;
                }
                Dictionary<string, string> attributes = new Dictionary<string, string>();
                foreach (XmlAttribute attribute in element.Attributes)
                    attributes[attribute.Name] = attribute.Value;
                CreateTask(element.Name, attributes, location).Execute();
            }
        }
    }
}
