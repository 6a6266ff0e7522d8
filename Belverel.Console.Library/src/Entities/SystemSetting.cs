/*
 * Named setting value together with its ID.
 */
using System;

namespace Belverel.Console.Library.Entities
{
    public class SystemSetting
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
