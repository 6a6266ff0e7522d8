/*
 * Serializable registry entry with ID, name, description, data type, configuration text and audit
 * stamps.
 */
using Belverel.DataSync;
using System;

namespace Belverel.Console.Library.Entities
{
    [Serializable]
    public class RegistryItem
    {
        public int ID { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Key is an alias of Name. Reading or writing either one touches the same stored value.
        /// </summary>
        public string Key { get { return Name; } set { Name = value; } }
        public string Description { get; set; }
        public string DataType { get; set; }
        public string Configuration { get; set; }
        public DateTime? Created { get; set; }
        public DateTime? Updated { get; set; }
        public string CreatedBy { get; set; }
        public string UpdatedBy { get; set; }
    }
}
