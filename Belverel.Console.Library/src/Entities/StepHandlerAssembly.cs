/*
 * Serializable record of a step handler assembly: its ID, name, file name and a Load flag.
 */
using System;

namespace Belverel.Console.Library.Entities
{
    [Serializable]
    public class StepHandlerAssembly
    {
        public int ID { get; set; }

        public string Name { get; set; }

        public string FileName { get; set; }

        public bool Load { get; set; }
    }
}
