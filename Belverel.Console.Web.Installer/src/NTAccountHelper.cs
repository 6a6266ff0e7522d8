/*
 * Resolves the well-known SIDs for Network Service, Local Service and Local System to their
 * account names on this machine. The translation runs anew on each property read, so localized
 * names are returned.
 */
using System.Security.Principal;

namespace Belverel.Console.Web.Installer
{
    internal class NTAccountHelper
    {
        public static string NetworkServiceAccountName => GetAccountNameFromSid("S-1-5-20");
        public static string LocalServiceAccountName => GetAccountNameFromSid("S-1-5-19");
        public static string LocalSystemAccountName => GetAccountNameFromSid("S-1-5-18");

        private static string GetAccountNameFromSid(string sidString)
        {
            var sid = new SecurityIdentifier(sidString);
            return ((NTAccount)sid.Translate(typeof(NTAccount))).Value;
        }
    }
}
