/*
 * Backs the application settings form: each setting is held as a string with data-annotation
 * validation and display text, and the SelectLists carry dropdown options for timezone, locale,
 * theme and project view. Boolean settings get paired bool properties that read the string through
 * StringHelper.AsBool and write "True" or "False" back. LogLevel is a bitmask of LogSeverity
 * values stored as a decimal string; the LogLevel flag properties read it with GetIntVal and
 * change single bits through SetSetting.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Web.Mvc;
using Belverel.Console.Library;
using Belverel.Console.Library.Entities;

namespace Belverel.Console.Web.Library.ViewModels {
    [Serializable]
    public class SettingsViewModel {

        /// <summary>
        /// Dropdown option lists; they carry no validation attributes and hold choices, not the
        /// chosen setting values.
        /// </summary>
        public SelectList TimezoneList { get; set; }
        public SelectList LocaleList { get; set; }
        public SelectList ThemeList { get; set; }
        public SelectList ProjectViewList { get; set; }

        [Required]
        [StringLength(100)]
        [Display(Name = "Application Title", Description = "Title to Display in Menubar.")]
        public string AppTitle { get; set; }

        [StringLength(100)]
        [Display(Name = "Visual UI Theme", Description = "The CSS Theme to apply to the UI.")]
        public string Theme { get; set; }

        [StringLength(100)]
        [Display(Name = "Default Project View", Description = "The default view to use for the Project List.")]
        public string DefaultProjectView { get; set; }

        [StringLength(100)]
        [Display(Name = "Administrator", Description = "The name of the System Administrator.")]
        public string Administrator { get; set; }

        [StringLength(100)]
        [Display(Name = "Support Phone Number", Description = "The phone number of the Support desk.")]
        public string SupportPhone { get; set; }

        [StringLength(255)]
        [EmailAddress]
        [Display(Name = "Email Address", Description = "The email address of the Support desk.")]
        public string SupportEmail { get; set; }

        [StringLength(255)]
        [Display(Name = "SMTP Server", Description = "SMTP Server name for sending Email.")]
        public string SMTPServer { get; set; }

        /// <summary>
        /// The port is kept as a string; Range checks its integer value against 0 to int.MaxValue.
        /// </summary>
        [Range(0, int.MaxValue)]
        [Display(Name = "Port", Description = "SMTP Server Port.")]
        public string SMTPPort { get; set; }

        [StringLength(255)]
        [Display(Name = "Username", Description = "SMTP Server username.")]
        public string SMTPUsername { get; set; }

        [StringLength(255)]
        [Display(Name = "Password", Description = "SMTP Server password.")]
        public string SMTPPassword { get; set; }

        /// <summary>
        /// The 10-character limit admits the "True" and "False" strings that SMTPUseSSLValue
        /// writes.
        /// </summary>
        [StringLength(10)]
        [Display(Name = "Use SSL", Description = "SMTP Server uses SSL.")]
        public string SMTPUseSSL { get; set; }

        /// <summary>
        /// Setting this overwrites SMTPUseSSL with "True" or "False", whatever text it held before.
        /// </summary>
        [Display(Name = "Use SSL", Description = "SMTP Server uses SSL.")]
        public bool SMTPUseSSLValue { get { return StringHelper.AsBool(SMTPUseSSL); } set { SMTPUseSSL = value.ToString(); } }

        [StringLength(8)]
        [RegularExpression(@"^(?:(?:([01]?\d|2[0-3]):)?([0-5]?\d):)?([0-5]?\d)$")]
        [Display(Name = "Start of Day (hh:mm:ss)", Description = "Time for Start of Day operations.")]
        public string StartOfDay { get; set; }

        [StringLength(8)]
        [RegularExpression(@"^(?:(?:([01]?\d|2[0-3]):)?([0-5]?\d):)?([0-5]?\d)$")]
        [Display(Name = "End of Day (hh:mm:ss)", Description = "Time for End of Day operations.")]
        public string EndOfDay { get; set; }

        [Range(0, int.MaxValue)]
        [Display(Name = "Log Expiry", Description = "The number of days before the log entry is deleted.")]
        public string LogExpiry { get; set; }

        [StringLength(10)]
        [Display(Name = "Log Level", Description = "Which events should be written to the Log file.")]
        public string LogLevel { get; set; }

        public bool LogLevelTrace {
            // Tests the Trace bit of LogLevel; the four properties below follow the same pattern
            // for their own severities.
            get { return (0 != (GetIntVal(LogLevel) & (int)LogSeverity.Trace)); }
            // Sets or clears only the Trace bit, leaving the other severities in LogLevel as they
            // were.
            set { LogLevel = SetSetting(LogLevel, LogSeverity.Trace, value).ToString(); }
        }

        public bool LogLevelInformation {
            get { return (0 != (GetIntVal(LogLevel) & (int)LogSeverity.Information)); }
            set { LogLevel = SetSetting(LogLevel, LogSeverity.Information, value).ToString(); }
        }

        public bool LogLevelWarning {
            get { return (0 != (GetIntVal(LogLevel) & (int)LogSeverity.Warning)); }
            set { LogLevel = SetSetting(LogLevel, LogSeverity.Warning, value).ToString(); }
        }

        public bool LogLevelError {
            get { return (0 != (GetIntVal(LogLevel) & (int)LogSeverity.Error)); }
            set { LogLevel = SetSetting(LogLevel, LogSeverity.Error, value).ToString(); }
        }

        public bool LogLevelAudit {
            get { return (0 != (GetIntVal(LogLevel) & (int)LogSeverity.Audit)); }
            set { LogLevel = SetSetting(LogLevel, LogSeverity.Audit, value).ToString(); }
        }

        /// <summary>
        /// Kept as a string like the other numeric settings here; Range applies to its integer
        /// value, so 0 to 30 retries pass.
        /// </summary>
        [Range(0, 30)]
        [Display(Name = "Message Queue Retry Count", Description = "The number of times a step is retried before the step fails.")]
        public string MessageQueueRetryCount { get; set; }

        [Range(0, 10000)] // Up to 1 week
        [Display(Name = "Message Queue Timeout", Description = "The number of minutes to wait before a step is considered failed.")]
        public string MessageQueueTimeout { get; set; }

        [StringLength(260)] // 260 is Max length for Windows Path
        [Display(Name = "Path to Data Synchronisation Studio", Description = "Install location of Data Synchronisation Studio")]
        public string DataSyncInstallPath { get; set; }

        [StringLength(260)] // 260 is Max length for Windows Path
        [Display(Name = "Connection Library Path", Description = "The folder to store connection library files. If empty the Ouvvi SQL Database is used.")]
        public string ConnectionLibraryPath { get; set; }

        [Range(0, 3000)]
        [Display(Name = "Operation Long Poll Timeout", Description = "Number of seconds before the operation API poll times out.")]
        public string OperationLongPollTimeout { get; set; }

        [Range(0, 3000)]
        [Display(Name = "Queue Sleep Time", Description = "The number of seconds to wait before a step is triggered to be retried.")]
        public string MessageQueueSleep { get; set; }

        [Range(0, 10000)] // 10,000 seconds = 2.7 hours
        [Display(Name = "Background Service Timeout", Description = "Number of seconds between each background service poll.")]
        public string BackgroundServiceLoopTimeout { get; set; }

        [StringLength(10)]
        [Display(Name = "Default Save Changeset Option", Description = "Save Data Sync Changeset in Ouvvi Database")]
        public string SaveChangesets { get; set; }

        [StringLength(10)]
        [Display(Name = "Enable Data Sync Project Xml Editor", Description = "Enable the Data Sync Project Xml Editor for editing raw *.dsprj files.")]
        public string EnableDataSyncProjectXmlEditor { get; set; }

        /// <summary>
        /// Same AsBool pairing as SMTPUseSSLValue, over EnableDataSyncProjectXmlEditor.
        /// </summary>
        [Display(Name = "Enable Data Sync Project Xml Editor", Description = "Enable the Data Sync Project Xml Editor for editing raw *.dsprj files.")]
        public bool EnableDataSyncProjectXmlEditorValue { get { return StringHelper.AsBool(EnableDataSyncProjectXmlEditor); } set { EnableDataSyncProjectXmlEditor = value.ToString(); } }

        /// <summary>
        /// Same pairing, over SaveChangesets.
        /// </summary>
        [Display(Name = "Default Save Changeset Option", Description = "Save Data Sync Changeset in Ouvvi Database")]
        public bool SaveChangesetsValue { get { return StringHelper.AsBool(SaveChangesets); } set { SaveChangesets = value.ToString(); } }

        [StringLength(10)]
        [Display(Name = "Locale", Description = "Select a locale from the list to specify the way the site displays numbers, dates, and time.")]
        public string Locale { get; set; }

        [StringLength(100)]
        [Display(Name = "Time Zone", Description = "Specify the standard time zone.")]
        public string Timezone { get; set; }

        [StringLength(500)]
        [Display(Name = "Graph Mailbox", Description = "Specify the O365 Mailbox to Send Mail from.")]
        public string GraphEmailMailbox { get; set; }

        [StringLength(500)]
        [Display(Name = "Graph TenantId", Description = "Specify the O365 Tenant Id.")]
        public string GraphEmailTenantId { get; set; }

        [StringLength(500)]
        [Display(Name = "Graph Client Id", Description = "Specify the Graph OAuth2 Client Id.")]
        public string GraphEmailClientId { get; set; }

        [StringLength(500)]
        [Display(Name = "Graph Client Secret", Description = "Specify the Graph OAuth2 Client Secret.")]
        public string GraphEmailClientSecret { get; set; }

        /// <summary>
        /// True only when mailbox, tenant ID and client ID are all non-empty; the client secret is
        /// not part of this test.
        /// </summary>
        public bool UseGraphEmail { get { return !string.IsNullOrEmpty(GraphEmailMailbox) && !string.IsNullOrEmpty(GraphEmailTenantId) && !string.IsNullOrEmpty(GraphEmailClientId); } }


        public SettingsViewModel() {
            // Starts the mask at "0" so all LogLevel flags read false and the flag setters have a
            // number to parse.
            LogLevel = 0.ToString();
        }

        /// <summary>
        /// Parses with the current culture via int.TryParse; null, empty or non-numeric text yields
        /// 0.
        /// </summary>
        static int GetIntVal(string val) {
            if (int.TryParse(val, out var intVal))
                return intVal;
            return 0;
        }

        /// <summary>
        /// Parses the stored mask with Convert.ToInt32 under the invariant culture: null gives 0,
        /// while non-numeric text throws FormatException, unlike GetIntVal.
        /// </summary>
        static int SetSetting(string severity, LogSeverity setting, bool set) {
            return SetSetting((LogSeverity)Convert.ToInt32(severity, System.Globalization.CultureInfo.InvariantCulture), setting, set);
        }

        /// <summary>
        /// ORs the bit in when set is true, otherwise ANDs with its complement to clear it; e.g.
        /// starting from Error|Warning, clearing Warning leaves Error, and setting Audit gives
        /// Error|Warning|Audit.
        /// </summary>
        static int SetSetting(LogSeverity severity, LogSeverity setting, bool set) {
            if (set)
                return (int)(severity | setting);
            return (int)(severity & (~setting));
        }
    }
}
