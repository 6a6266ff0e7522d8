using System.Web.Mvc;
using Belverel.Console.Library.Designer;

namespace Belverel.Console.Web.Library.ViewModels
{
    /// <summary>
    /// One designer field of a generic handler configuration form.
    /// </summary>
    public class ConfigurationItemViewModel
    {
        public string Name { get; set; }

        public DesignerControlType ControlType { get; set; }

        public string Description { get; set; }

        public int Rows { get; set; }

        public string Value { get; set; }

        public SelectList ListValues { get; set; }
    }
}
