// Stand-in for the plain "DotNetMagic.Common" / "DotNetMagic.Controls" namespaces of the commercial
// DotNetMagic library (not served by any registry). The SQL Tools query designer imports them but
// uses no type from them; these markers only make the namespaces exist.
namespace DotNetMagic.Common
{
    internal static class NamespaceMarker { }
}

namespace DotNetMagic.Controls
{
    internal static class NamespaceMarker { }
}
