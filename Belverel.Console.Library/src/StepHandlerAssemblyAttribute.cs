using System;

namespace Belverel.Console.Library
{
    /// <summary>
    /// Assembly Attribute
    /// Defines this assembly should be scanned for StepHandlers 
    /// </summary>
    public class StepHandlerAssemblyAttribute : Attribute
    {}
}
