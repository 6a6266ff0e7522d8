/*
 * Probes once, in the static constructor, whether the ACE 12 OLE DB provider can be created, and
 * caches the answer in IsInstalled. An InvalidOperationException from Open means the provider is
 * unavailable. Any other failure, such as the empty data source being rejected, means it loaded.
 */
using System.Data.OleDb;
using System.Diagnostics;

namespace Belverel.DataSync
{
    public static class Ace12Installed
    {
        static Ace12Installed()
        {
            IsInstalled = IsAce12Installed();
        }

        [DebuggerStepThrough]
        static bool IsAce12Installed()
        {
            try
            {
                using (OleDbConnection cn = new OleDbConnection("Provider=Microsoft.ACE.OLEDB.12.0;" + "Data Source=;"))
                {
                    // just check we can open it..
                    cn.Open();
                }
            }
            catch (System.InvalidOperationException)
            {
                return false;
            }
            catch
            {
                return true;
            }

            return true;
        }

        public static bool IsInstalled { get; private set; }
    }
}
