// Lets tests/Belverel.Installers.Tests call the installer's internal stages and settings.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Belverel.Installers.Tests")]
