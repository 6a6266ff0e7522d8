/*
 * Holds one solution-file setting; its Type decides whether the importer transforms Value before
 * saving it.
 */
namespace Belverel.Console.Web.Library
{
    using System;
    using Belverel.Console.Library.Configuration;
    using Belverel.Console.Library.Entities;

    public class SolutionSettingDefinition
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public SettingType Type { get; set; } = SettingType.String;
        public string Value { get; set; }
    }
}
