using System;
using System.IO;
using System.Windows.Forms;
using Belverel.Framework.Xml;

namespace Belverel.Backup.Wizard
{
    static class Program
    {
        /// <summary>
        /// With no arguments the wizard opens. A scheduled run passes the saved task file (the
        /// scheduler's working directory is the tasks folder): the task is run without a window
        /// and the exit code tells whether it succeeded.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            if (args.Length > 0)
            {
                Task task = XmlSerialiser.Deserialise<Task>(Path.GetFullPath(args[0]));
                task.Restore(null, null);
                return new TaskRunner(Console.Out).Run(task) ? 0 : 1;
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new FMain());
            return 0;
        }
    }
}
