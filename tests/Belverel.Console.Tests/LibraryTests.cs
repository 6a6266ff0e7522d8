using System.IO;
using System.Linq;
using Belverel.Console.Library;
using Belverel.Console.Library.Entities;
using Xunit;

namespace Belverel.Console.Tests
{
    /// <summary>
    /// The shared library's readers of stored XML (connection library items, project credentials,
    /// provider metadata, designer layouts), given the compact text other writers produce.
    /// </summary>
    public class LibraryTests
    {
        [Fact]
        public void ConnectionRegistryItem_KeepsEveryParameter()
        {
            var item = ConnectionRegistryProvider.GetConnectionRegistryItem(
                "<Connection Key=\"sales\" DataType=\"Sql\"><Parameter Name=\"Server\" Value=\"db1\" /><Parameter Name=\"Database\" Value=\"sales\" /><Parameter Name=\"User\" Value=\"app\" /></Connection>");

            Assert.Equal(new[] { "Server", "Database", "User" }, item.Parameters.Select(p => p.Name));
        }
    }
}
