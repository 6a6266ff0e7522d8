using System;
using System.Threading;
using System.Windows.Forms;

namespace Belverel.OuvviOnline.Installer
{
	static class Program
	{
		/// <summary>
		/// Application entry point.
		/// </summary>
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			// Unhandled exceptions on the UI thread land here, so each one is reported rather than
			// closing the form.
			Application.ThreadException += Application_ThreadException;
			Application.Run(new FInstaller());
		}

		static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
		{
			if (e.Exception != null)
			{
				var message = e.Exception.Message;
				// Appends every inner exception message on its own line, outermost first.
				for (var edge = e.Exception.InnerException; edge != null; edge = edge.InnerException)
				{
					message = $"{message}\r\n{edge.Message}";
				}

				// No dialog is shown when the process has no interactive desktop.
				// Mono's UserInteractive is always false: there an X display stands for the desktop.
				if (Environment.UserInteractive || Environment.GetEnvironmentVariable("DISPLAY") != null)
				{
					MessageBox.Show(message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
		}
	}
}
