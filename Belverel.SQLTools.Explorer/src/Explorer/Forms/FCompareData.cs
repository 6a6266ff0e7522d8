using System.Drawing;
using System.Windows.Forms;
using Belverel.SQLTools.Common;
using Belverel.SQLTools.Controls;

namespace Belverel.SQLTools.Explorer
{
    /// <summary>
    /// The data compare window in a window of its own.
    /// </summary>
    public class FCompareData : Form
    {
        private readonly DataCompareWindow compareWindow;

        public FCompareData(string title, string databaseName, SqlServer server)
        {
            Text = title;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(800, 560);
            compareWindow = new DataCompareWindow(title, databaseName, server);
            compareWindow.Dock = DockStyle.Fill;
            Controls.Add(compareWindow);
        }
    }
}
