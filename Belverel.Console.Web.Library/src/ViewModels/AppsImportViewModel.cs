/*
 * Carries raw import bytes, a list of app definitions and an error summary.
 */
using System.Collections.Generic;

namespace Belverel.Console.Web.Library.ViewModels
{
    public class AppsImportViewModel
    {
        public byte[] Data { get; set; }

        public IList<AppDefinition> Apps { get; set; }

        public string ErrorSummary { get; set; }
    }
}
