using System.Drawing;
using System.Windows.Forms;

namespace Belverel.DataSync.Studio.Controls
{
    /// <summary>
    /// Shows the timings and row counts of the last compare (a DataStatistic).
    /// </summary>
    internal class CompareResultsStatistics : UserControl
    {
        private readonly Label text;

        public CompareResultsStatistics()
        {
            text = new Label { AutoSize = true, Location = new Point(20, 20), Font = new Font(SystemFonts.MessageBoxFont.FontFamily, 10f) };
            Controls.Add(text);
        }

        public DataStatistic Statistics { get; set; }

        public void UpdateView()
        {
            var s = Statistics;
            text.Text = s == null ? string.Empty :
                $"Compare Statistics\r\n\r\n" +
                $"Data Source (A) rows:\t{s.DataSourceACount:N0}\t(duplicate keys {s.DataSourceADuplicateCount:N0})\r\n" +
                $"Data Source (B) rows:\t{s.DataSourceBCount:N0}\t(duplicate keys {s.DataSourceBDuplicateCount:N0})\r\n\r\n" +
                $"Load Data Source (A):\t{s.LoadDataSourceA}\r\n" +
                $"Load Data Source (B):\t{s.LoadDataSourceB}\r\n" +
                $"Compare:\t\t{s.Compare}\r\n" +
                $"Total Time:\t\t{s.TotalTime}";
        }
    }
}
