/*
 * Carries one settable port value, which is zero until assigned.
 */
using System;

namespace Belverel.Console.Web.Installer.WebServer
{
    public class ServerStartParameters
    {
        public int Port { get; set; }
    }
}
