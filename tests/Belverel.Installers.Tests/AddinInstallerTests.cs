using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Belverel.DataSync.Addin.Installer;
using Belverel.DataSync.Addins;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace Belverel.Installers.Tests
{
    /// <summary>
    /// A portable.txt beside the installer keeps the add-in list in its own folder, so the tests
    /// touch nothing outside the test output.
    /// </summary>
    public class AddinInstallerTests : IDisposable
    {
        private static readonly Guid AddinId = new Guid("0b5e9c4e-6d0a-4c35-9a51-3d2f7a1c9e11");
        private readonly string appDir = Path.GetDirectoryName(typeof(InstallController).Assembly.Location);
        private string Installed => Path.Combine(appDir, "TestAddin.Provider.dll");
        private string AddinList => Path.Combine(appDir, "Data_Sync_Studio_Files", "Belverel.DataSync.Addins.xml");

        public AddinInstallerTests()
        {
            File.WriteAllText(Path.Combine(appDir, "portable.txt"), "");
        }

        public void Dispose()
        {
            File.Delete(Path.Combine(appDir, "portable.txt"));
            File.Delete(Installed);
            File.Delete(AddinList);
        }

        private static string MakePackage(bool withInstallXml)
        {
            var source = TestUtil.NewTempFolder();
            if (withInstallXml)
                File.Copy(Path.Combine(TestUtil.DataFolder, "Install.xml"), Path.Combine(source, "Install.xml"));
            foreach (var bits in new[] { "x86", "x64" })
            {
                Directory.CreateDirectory(Path.Combine(source, bits));
                File.WriteAllText(Path.Combine(source, bits, "TestAddin.Provider.dll"), bits);
            }
            var zip = Path.Combine(TestUtil.NewTempFolder(), "addin.zip");
            new FastZip().CreateZip(zip, source, true, "");
            return zip;
        }

        private static void ClickNext(Form wizard)
        {
            ((Button)TestUtil.Field(wizard, "btnNext")).PerformClick();
        }

        [Fact]
        public void Wizard_InstallsThenUninstallsAddin()
        {
            var zip = MakePackage(true);

            using (var wizard = new FInstallWizard())
            {
                wizard.Show();
                TestUtil.SetText(wizard.Pages[0], "textFileName", zip);
                ClickNext(wizard);
                wizard.Close();
            }

            Assert.Equal(Environment.Is64BitProcess ? "x64" : "x86", File.ReadAllText(Installed));
            var addin = new AddinManager().LoadAddins(AddinList).Single();
            Assert.Equal(AddinId, addin.ID);

            using (var wizard = new FUnInstallWizard(AddinId))
            {
                wizard.Show();
                ClickNext(wizard);
                wizard.Close();
            }

            Assert.False(File.Exists(Installed));
            Assert.Empty(new AddinManager().LoadAddins(AddinList));
        }

        [Fact]
        public void Package_WithoutInstallXml_IsNotValid()
        {
            var controller = new InstallController { FileName = MakePackage(false) };
            try
            {
                Assert.False(controller.UnzipAndValidate());
            }
            finally
            {
                controller.CleanUp();
            }
        }

        [Fact]
        public void Install_FileOutsidePackage_IsRefused()
        {
            var controller = new InstallController();
            try
            {
                Assert.Throws<InvalidDataException>(() => controller.InstallFiles(new System.Collections.Generic.List<AddinFile> { new AddinFile { FileName = "../../escape.dll" } }));
            }
            finally
            {
                controller.CleanUp();
            }
        }

        [Fact]
        public void Reinstall_ReplacesTheAddinRecord()
        {
            var controller = new InstallController { FileName = MakePackage(true) };
            try
            {
                Assert.True(controller.UnzipAndValidate());
                controller.Install();
                controller.Install();
                Assert.Single(controller.GetCurrentAddins());
            }
            finally
            {
                controller.CleanUp();
            }
        }
    }
}
