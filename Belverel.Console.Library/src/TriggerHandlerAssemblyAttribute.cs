using System;

namespace Belverel.Console.Library
{
    /// <summary>
    /// Assembly Attribute
    /// Defines this assembly should be scanned for TriggerHandlers 
    /// </summary>
    public class TriggerHandlerAssemblyAttribute : Attribute
    {}
}
