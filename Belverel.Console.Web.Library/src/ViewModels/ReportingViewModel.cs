namespace Belverel.Console.Web.Library.ViewModels
{
    /// <summary>
    /// The reporting page: the day shown (days back from today) and whether the next and previous
    /// day links show.
    /// </summary>
    public class ReportingViewModel
    {
        public int Days { get; set; }

        public bool NextDay { get; set; }

        public bool PreviousDay { get; set; }
    }
}
