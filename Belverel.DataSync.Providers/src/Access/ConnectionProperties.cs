using System.ComponentModel;

namespace Belverel.DataSync.Providers.Access
{
    /// <summary>
    /// Property-grid view of the Access reader's connection; every property writes straight
    /// through to it.
    /// </summary>
    internal class ConnectionProperties
    {
        private readonly AccessDataSourceReader _reader;

        public ConnectionProperties(AccessDataSourceReader reader)
        {
            _reader = reader;
        }

        [Category("Connection")]
        [Description("The path to the Access Database mdb file.")]
        [Editor(typeof(PathTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string FileName { get => _reader.FileName; set => _reader.FileName = value; }

        [Category("Connection")]
        [Description("The path to the Access Database Workgroup file.")]
        [Editor(typeof(PathTypeEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string WorkgroupFileName { get => _reader.WorkgroupFileName; set => _reader.WorkgroupFileName = value; }

        [Category("Credentials")]
        [Description("The user name for the workgroup file.")]
        public string Username { get => _reader.Username; set => _reader.Username = value; }

        [Category("Credentials")]
        [Description("The database or workgroup password.")]
        [PasswordPropertyText(true)]
        public string Password { get => _reader.Password; set => _reader.Password = value; }
    }
}
