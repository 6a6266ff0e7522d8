// Stand-in for Owin.IAppBuilder from the Owin 1.0 package, which NuGet does not serve here.
// Same shape as the original interface; the host glue in stubs/Microsoft.Owin.Host.SystemWeb implements it.
using System;
using System.Collections.Generic;
using System.Reflection;

[assembly: AssemblyVersion("1.0.0.0")]

namespace Owin
{
    public interface IAppBuilder
    {
        IDictionary<string, object> Properties { get; }
        IAppBuilder Use(object middleware, params object[] args);
        object Build(Type returnType);
        IAppBuilder New();
    }
}
