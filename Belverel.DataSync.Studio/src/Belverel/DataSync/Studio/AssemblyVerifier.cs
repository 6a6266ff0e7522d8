using System;
using System.Reflection;
using System.Windows.Forms;

namespace Belverel.DataSync.Studio
{
    /// <summary>
    /// Start-up check that the program runs with the core engine it was built with: the engine
    /// assembly Belverel.DataSync must load and carry the same major and minor version as this
    /// program. Otherwise the user is told and the process ends.
    /// </summary>
    internal static class AssemblyVerifier
    {
        public static void VerifyAssembly()
        {
            Version own = typeof(AssemblyVerifier).Assembly.GetName().Version;
            string problem = null;

            try
            {
                Version core = typeof(ProductInfo).Assembly.GetName().Version;
                if (core.Major != own.Major || core.Minor != own.Minor)
                    problem = $"Belverel.DataSync {core} does not match this program's version {own}.";
            }
            catch (Exception ex) when (ex is System.IO.FileNotFoundException || ex is System.IO.FileLoadException || ex is BadImageFormatException)
            {
                problem = ex.Message;
            }

            if (problem != null)
            {
                MessageBox.Show(problem, "Data Synchronisation Studio", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Environment.Exit(1);
            }
        }
    }
}
