/*
 * Holds a memory trace step's two designer-edited settings as strings, running GC.Collect by
 * default with a limit of "0".
 */
using Belverel.Console.Library;
using Belverel.Console.Library.Designer;
using System;

namespace Belverel.Console.Handlers
{
    public class MemoryTraceStepData
    {
        [Designer(ControlType = DesignerControlType.CheckBox, Description = "Run GC.Collect", RequiredField = true)]
        public string RunGC { get; set; } = BooleanHelper.GetBoolString(true);

        /// <summary>
        /// The limit is kept as text; its designer label gives megabytes.
        /// </summary>
        [Designer(ControlType = DesignerControlType.Text, Description = "Memory Limit (MB)", RequiredField = true)]
        public string Limit { get; set; } = "0";
    }
}
