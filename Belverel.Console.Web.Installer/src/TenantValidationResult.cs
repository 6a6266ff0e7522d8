/*
 * Outcome of Helper.Validate; Version and ServiceRunning are set only when IsValid and Installed
 * are true.
 */
using Belverel.Console.Web.Installer.Configuration;
using System;

namespace Belverel.Console.Web.Installer
{
    internal class TenantValidationResult
    {
        public string Version { get; set; }
        public bool IsValid { get; set; }
        public bool Installed { get; set; }
        public bool ServiceRunning { get; set; }
    }
}
