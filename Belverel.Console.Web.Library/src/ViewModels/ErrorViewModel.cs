namespace Belverel.Console.Web.Library.ViewModels
{
    /// <summary>
    /// Who to contact, shown on error pages.
    /// </summary>
    public class ErrorViewModel
    {
        public string Administrator { get; set; }

        public string SupportPhone { get; set; }

        public string SupportEmail { get; set; }
    }
}
