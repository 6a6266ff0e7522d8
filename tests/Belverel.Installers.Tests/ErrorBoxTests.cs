using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Xunit;

namespace Belverel.Installers.Tests
{
    public class ErrorBoxTests
    {
        [Theory]
        [InlineData("Belverel.Console.Web.Installer", "Belverel.Console.Web.Installer.Program")]
        [InlineData("Belverel.OuvviOnline.Installer", "Belverel.OuvviOnline.Installer.Program")]
        public void ThreadException_ShowsTheErrorBox(string assembly, string program)
        {
            var handler = Assembly.Load(assembly).GetType(program).GetMethod("Application_ThreadException", BindingFlags.Static | BindingFlags.NonPublic);
            var boxes = new List<string>();

            TestUtil.WithDialogs(null, () => handler.Invoke(null, new object[] { null, new ThreadExceptionEventArgs(new InvalidOperationException("failed")) }), form =>
            {
                boxes.Add(form.Text);
                form.Close();
            });

            Assert.Equal(new[] { "Error" }, boxes);
        }
    }
}
