using System.Reflection;
using System.Runtime.CompilerServices;

#region norepgrid

[ assembly: AssemblyVersion( "6.0.3586.0" ) ]

#endregion norepgrid
