using System.Runtime.CompilerServices;

// The tests drive the program's own actions, run engine and step handlers.
[assembly: InternalsVisibleTo("Belverel.DataSync.Run.Tests")]
