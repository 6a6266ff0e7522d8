namespace Belverel.Console.Web.Library.ViewModels
{
    /// <summary>
    /// A column of a change set's schema.
    /// </summary>
    public class ChangeSetColumnViewModel
    {
        public string Name { get; set; }

        public string Type { get; set; }

        public bool Key { get; set; }
    }
}
