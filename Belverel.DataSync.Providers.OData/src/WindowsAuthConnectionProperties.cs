/*
 * Holds Windows credentials; ToString gives Domain\Username when a domain is set, otherwise just
 * the user name.
 */
namespace Belverel.DataSync.Providers.OData
{
    public class WindowsAuthConnectionProperties
    {
        public string Username { get; set; }

        public string Password { get; set; }

        public string Domain { get; set; }

        public override string ToString()
        {
            if (!string.IsNullOrEmpty(Domain))
                return $"{Domain}\\{Username}";

            return Username;
        }
    }
}
