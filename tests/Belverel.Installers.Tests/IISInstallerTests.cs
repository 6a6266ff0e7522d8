using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using Xunit;

namespace Belverel.Installers.Tests
{
    public class IISInstallerTests : IDisposable
    {
        private const string ComponentsKey = @"SOFTWARE\Microsoft\InetStp\Components";

        private static readonly string[] Components = { "W3SVC", "HttpLogging", "HttpCompressionStatic", "DefaultDocument", "DirectoryBrowse", "HttpProtocol", "StaticContent", "WindowsAuthentication", "RequestFiltering", "HttpErrors", "ISAPIExtensions", "ISAPIFilter", "ManagementConsole", "NetFxExtensibility45", "ASPNET45" };

        private static int Run(params string[] args)
        {
            var main = Assembly.Load("IISInstaller").GetType("IISInstaller.Program").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
            return (int)main.Invoke(null, new object[] { args });
        }

        private static void WriteComponents(int value)
        {
            using (var key = Registry.LocalMachine.CreateSubKey(ComponentsKey))
            {
                foreach (var c in Components)
                    key.SetValue(c, 1, RegistryValueKind.DWord);
                key.SetValue("ASPNET45", value, RegistryValueKind.DWord);
            }
        }

        public void Dispose()
        {
            Registry.LocalMachine.DeleteSubKeyTree(ComponentsKey, false);
        }

        [Fact]
        public void Check_AllComponentsInstalled_ReturnsZero()
        {
            WriteComponents(1);
            Assert.Equal(0, Run("-check"));
        }

        [Fact]
        public void Check_ComponentWithZeroValue_CountsAsMissing()
        {
            WriteComponents(0);
            Assert.Equal(-1, Run("-check"));
        }

        [Fact]
        public void UnknownSwitch_PrintsUsage_AndReturnsMinusOne()
        {
            var output = new StringWriter();
            var old = System.Console.Out;
            System.Console.SetOut(output);
            try
            {
                Assert.Equal(-1, Run("-foo"));
            }
            finally
            {
                System.Console.SetOut(old);
            }
            Assert.Contains("USAGE: -check", output.ToString());
        }
    }
}
