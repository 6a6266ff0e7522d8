using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Belverel.Console.Library;
using Belverel.Console.Library.Entities;
using Xunit;

namespace Belverel.Console.Tests
{
    /// <summary>
    /// The shared library's readers of stored XML (connection library items, project credentials,
    /// provider metadata, designer layouts), given the compact text other writers produce, and its
    /// stored password hashes.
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

        [Fact]
        public void ProjectCredentials_RoundTripADomainWithAnAmpersand()
        {
            using (var agent = new AgentHarness())
            {
                var xml = ProjectCredentialHelper.GetCredentialXml(agent.Container.SecurityService, new ProjectCredential { UserName = "sync", Domain = "R&D", Password = "secret" });
                var credentials = ProjectCredentialHelper.GetCredentials(xml);

                Assert.Equal("sync", credentials.UserName);
                Assert.Equal("R&D", credentials.Domain);
            }
        }

        [Fact]
        public void ProviderMetadata_ReadsEveryProviderAndParameter()
        {
            var file = Path.GetTempFileName();
            try
            {
                File.WriteAllText(file, "<Providers><Provider Type=\"A\" Name=\"Alpha\"><Parameter>Password</Parameter><Parameter>Key</Parameter></Provider><Provider Type=\"B\" Name=\"Beta\" /></Providers>");
                var metadata = new DataSyncProjectMetadata(new DataSyncProjectMetadataRepository { SourceXmlFile = file });

                Assert.Equal("Beta", metadata.GetDisplayName("B"));
                Assert.False(metadata.ShowParameter("A", "Key", "x"));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void DynamicLayout_ReadsCompactControlsAndRows()
        {
            var layout = DynamicLayoutSerializer.FromXmlString(
                "<DynamicLayout><DynamicLayoutGroup Name=\"g\" Style=\"Block\"><DynamicLayoutRow><DynamicLayoutControl><Name>Server</Name><Value>db1</Value><DisplayName>Server name</DisplayName></DynamicLayoutControl></DynamicLayoutRow>" +
                "<RowData><Row><A>1</A><B>2</B></Row></RowData></DynamicLayoutGroup></DynamicLayout>");

            var control = layout[0].Rows[0].Controls[0];
            Assert.Equal("db1", control.Value);
            Assert.Equal("Server name", control.DisplayName);
            Assert.Equal("2", layout[0].RowData[0]["B"]);
        }

        [Fact]
        public void PasswordHash_NewHashTakesMoreThanAThousandSha1RoundsAndOldHashesStillVerify()
        {
            var hash = System.Convert.FromBase64String(Crypto.HashPassword("Secret123"));
            using (var weak = new Rfc2898DeriveBytes("Secret123", hash.Skip(1).Take(16).ToArray(), 1000, HashAlgorithmName.SHA1))
                Assert.NotEqual(weak.GetBytes(32), hash.Skip(17).ToArray());

            Assert.True(Crypto.VerifyHashedPassword(System.Convert.ToBase64String(hash), "Secret123"));
            // a hash stored earlier: version 0x00, PBKDF2-SHA1 with 1000 iterations
            Assert.True(Crypto.VerifyHashedPassword("AIudwaZSDjoXJjft6iH4tQT/IwvNGyza8S3Wl7fwgi8xlgqf824cOP+yGVRqts3wpQ==", "Secret123"));
            Assert.False(Crypto.VerifyHashedPassword("AIudwaZSDjoXJjft6iH4tQT/IwvNGyza8S3Wl7fwgi8xlgqf824cOP+yGVRqts3wpQ==", "secret123"));
        }
    }
}
