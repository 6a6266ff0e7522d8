namespace Belverel.Console.Web.Library.ViewModels
{
    /// <summary>
    /// One value of an updated row: its value before and after, and whether it changed.
    /// </summary>
    public class ChangeSetUpdatedValueViewModel
    {
        public bool Changed { get; set; }

        public object BeforeValue { get; set; }

        public object AfterValue { get; set; }
    }
}
