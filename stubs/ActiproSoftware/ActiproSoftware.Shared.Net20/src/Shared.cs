// Stand-in for the shared part of the commercial ActiproSoftware WinForms libraries (ActiproSoftware.Shared.Net20.dll),
// which no package registry serves. Holds the tri-state DefaultableBoolean the bar and dock stand-ins use, and the
// namespaces the programs import by "using" without taking a type from them.
namespace ActiproSoftware.ComponentModel
{
    /// <summary>A boolean that may also defer to its container's setting.</summary>
    public enum DefaultableBoolean
    {
        Default = 0,
        True = 1,
        False = 2,
    }

    /// <summary>Resolves a DefaultableBoolean against the value its container holds.</summary>
    public static class DefaultableBooleanHelper
    {
        public static bool Resolve(DefaultableBoolean value, bool defaultValue)
        {
            if (value == DefaultableBoolean.Default)
                return defaultValue;
            return value == DefaultableBoolean.True;
        }
    }
}

namespace ActiproSoftware.Shared.TextMarkers
{
    // Imported by Data Sync Studio's SelectDataSource.cs; no type of it is used, the namespace only has to exist.
    internal static class NamespaceHolder { }
}

namespace ActiproSoftware.Docking
{
    // Imported by Data Sync Studio's SelectDataSource.cs; no type of it is used, the namespace only has to exist.
    internal static class NamespaceHolder { }
}
