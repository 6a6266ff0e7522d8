using System.IO;

namespace Belverel.Backup.Wizard
{
    /// <summary>
    /// Application-wide names: the title and the working folder the backup files are made in
    /// before they are copied to their destination.
    /// </summary>
    internal static class Global
    {
        public static string AppTitle
        {
            get { return "SQL Database Backup and Restore Wizard"; }
        }

        public static string WorkingDirectory
        {
            get { return Path.Combine(Path.GetTempPath(), "Belverel.Backup.Wizard"); }
        }
    }

    /// <summary>
    /// Raised by a page when its input becomes valid or invalid.
    /// </summary>
    internal delegate void PageValid(object sender, bool value);
}
