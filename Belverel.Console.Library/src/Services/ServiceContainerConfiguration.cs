/*
 * Parses a semicolon-separated string of name=value pairs into the settings used to choose
 * services: multi-tenant mode, the auth mode and the names of the change-set, secret value and
 * encryption key services. Names match case-insensitively and unknown names are ignored. A later
 * entry overrides an earlier one, and anything absent keeps its default: Windows auth, "Default"
 * service names and multi-tenant off. Values are set only during construction.
 */
using System;
using System.Linq;
using Belverel.Console.Library.Interfaces;

namespace Belverel.Console.Library.Services
{
    public class ServiceContainerConfiguration : IServiceContainerConfiguration
    {
        public string TID { get; private set; }

        public bool MultiTenant { get; private set; }

        public AuthMode AuthMode { get; private set; } = AuthMode.Windows;

        public string ChangeSetService { get; private set; } = "Default";

        public string SecretValueService { get; private set; } = "Default";

        public string EncryptionKeyService { get; private set; } = "Default";

        public ServiceContainerConfiguration()
        {
        }

        /// <summary>
        /// The TID is stored as given, and a null or empty configuration leaves every other value
        /// at its default.
        /// </summary>
        public ServiceContainerConfiguration(string configuration, string tid)
        {            
            TID = tid;
            ParseConfigurationString(configuration);            
        }        

        private void ParseConfigurationString(string configuration)
        {
            if (!string.IsNullOrEmpty(configuration))
            {
                // For example, "MultiTenant=true;SecretValueService=X" sets MultiTenant from
                // "true" and SecretValueService to "X", leaving the other settings at their
                // defaults.
                foreach (var element in configuration.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(y => new StringSplit(y, '=')))
                {
                    if (element != null && element.Value1 != null)
                    {
                        if (element.Value1.Equals("MultiTenant", StringComparison.OrdinalIgnoreCase))
                        {
                            MultiTenant = BooleanHelper.GetBoolValue(element.Value2);
                        }
                        else if (element.Value1.Equals("AuthMode", StringComparison.OrdinalIgnoreCase))
                        {
                            // Parsed case-insensitively, so "windows" gives AuthMode.Windows. An
                            // unrecognised name makes Enum.Parse throw, which fails the
                            // constructor.
                            AuthMode = (AuthMode)Enum.Parse(typeof(AuthMode), element.Value2, true);
                        }
                        else if (element.Value1.Equals("ChangeSetService", StringComparison.OrdinalIgnoreCase))
                        {
                            ChangeSetService = element.Value2;
                        } else
                        if (element.Value1.Equals("SecretValueService", StringComparison.OrdinalIgnoreCase))
                        {
                            this.SecretValueService = element.Value2;
                        } else
                        if (element.Value1.Equals("EncryptionKeyService", StringComparison.OrdinalIgnoreCase))
                        {
                            EncryptionKeyService = element.Value2;
                        }
                    }
                }
            }
        }
    }
}
