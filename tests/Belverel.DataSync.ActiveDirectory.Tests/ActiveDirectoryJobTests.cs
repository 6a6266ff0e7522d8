using System.Collections.Generic;
using System.DirectoryServices;
using System.IO;
using System.Linq;
using Xunit;

namespace Belverel.DataSync.ActiveDirectory.Tests
{
    /// <summary>
    /// The directory providers (041 and 015) through Mono's System.DirectoryServices against slapd on 127.0.0.1.
    /// </summary>
    public class ActiveDirectoryJobTests
    {
        private const string Csv = "Belverel.DataSync.Providers.Csv.CSVFileReader, Belverel.DataSync.Providers";
        private const string UsersV2 = "Belverel.DataSync.ActiveDirectory.ActiveDirectoryDataSourceReader, Belverel.DataSync.ActiveDirectory";
        private const string GroupMembers = "Belverel.DataSync.ActiveDirectory.ActiveDirectoryGroupMemberDataSourceReader, Belverel.DataSync.ActiveDirectory";
        private const string Users = "Belverel.DataSync.ADProvider.ActiveDirectoryUsersDataSourceReader, Belverel.DataSync.ADProvider";

        private const string People =
            "dn: cn=Alice Smith,ou=People,dc=example,dc=test\nobjectClass: inetOrgPerson\ncn: Alice Smith\nsn: Smith\ngivenName: Alice\nmail: alice@example.test\ntelephoneNumber: 100\n\n" +
            "dn: cn=Zed Old,ou=People,dc=example,dc=test\nobjectClass: inetOrgPerson\ncn: Zed Old\nsn: Old\nmail: zed@example.test\n\n";

        private static readonly MapColumn[] Map = { new MapColumn("Email", typeof(string), true), new MapColumn("Name", typeof(string)), new MapColumn("Surname", typeof(string)), new MapColumn("Phone", typeof(string)) };

        [Fact]
        public void UsersJob_CreatesUpdatesDeletesThenReads()
        {
            using (var ldap = new LdapServer(People))
            {
                var parameters = new Dictionary<string, string>
                {
                    { "LDAPPath", ldap.Url("ou=People,dc=example,dc=test") }, { "Username", LdapServer.AdminDn }, { "Password", LdapServer.AdminPassword },
                    { "LDAPFilter", "(objectClass=inetOrgPerson)" }, { "SchemaClassName", "inetOrgPerson" }, { "SchemaItemFormat", "cn={Name}" },
                    { "Property", "mail;Email;System.String;False;False\ncn;Name;System.String;False;False\nsn;Surname;System.String;False;False\ntelephoneNumber;Phone;System.String;False;False" }
                };

                var root = JobRunner.TempFolder();
                var csv = Path.Combine(root, "people.csv");
                File.WriteAllText(csv, "Email,Name,Surname,Phone\r\nalice@example.test,Alice Smith,Smith,200\r\nbob@example.test,Bob Brown,Brown,300\r\n");

                var result = JobRunner.Run(JobRunner.WriteProject(Directory.CreateDirectory(Path.Combine(root, "up")).FullName,
                    Csv, new Dictionary<string, string> { { "FileName", csv } }, Users, parameters, Map));

                Assert.Equal(1, result.Added);
                Assert.Equal(1, result.Updated);
                Assert.Equal(1, result.Deleted);
                Assert.Empty(result.Messages);

                using (var entry = new DirectoryEntry(ldap.Url("ou=People,dc=example,dc=test"), LdapServer.AdminDn, LdapServer.AdminPassword))
                using (var searcher = new DirectorySearcher(entry, "(objectClass=inetOrgPerson)"))
                using (var found = searcher.FindAll())
                {
                    var people = found.Cast<SearchResult>().ToDictionary(r => (string)r.Properties["mail"][0], r => (string)r.Properties["telephoneNumber"][0]);
                    Assert.Equal(new Dictionary<string, string> { { "alice@example.test", "200" }, { "bob@example.test", "300" } }, people);
                }

                var outCsv = Path.Combine(root, "out.csv");
                File.WriteAllText(outCsv, "Email,Name,Surname,Phone\r\n");
                result = JobRunner.Run(JobRunner.WriteProject(Directory.CreateDirectory(Path.Combine(root, "down")).FullName,
                    Users, parameters, Csv, new Dictionary<string, string> { { "FileName", outCsv } }, Map));

                Assert.Equal(2, result.Added);
                Assert.Contains("\"bob@example.test\",\"Bob Brown\",\"Brown\",\"300\"", File.ReadAllLines(outCsv));
            }
        }
    
        [Fact]
        public void V2Job_CreatesUpdatesRenamesDeletesThenReads()
        {
            using (var ldap = new LdapServer(People))
            {
                var parameters = new Dictionary<string, string>
                {
                    { "LDAPPath", ldap.Url("ou=People,dc=example,dc=test") }, { "LDAPUsername", LdapServer.AdminDn }, { "LDAPPassword", LdapServer.AdminPassword },
                    { "LDAPFilter", "(objectClass=inetOrgPerson)" }, { "SchemaClassName", "inetOrgPerson" },
                    { "Attribute", "Email;mail;System.String;DefaultValueParser;0;-1\nDS-CN;cn;System.String;DefaultValueParser;0;64\nSurname;sn;System.String;DefaultValueParser;0;-1\nPhone;telephoneNumber;System.String;DefaultValueParser;0;-1" }
                };
                var map = new[] { new MapColumn("Email", typeof(string), true), new MapColumn("DS-CN", typeof(string)), new MapColumn("Surname", typeof(string)), new MapColumn("Phone", typeof(string)) };

                var root = JobRunner.TempFolder();
                var csv = Path.Combine(root, "people.csv");
                File.WriteAllText(csv, "Email,DS-CN,Surname,Phone\r\nalice@example.test,Alice Jones,Jones,200\r\nbob@example.test,Bob Brown,Brown,300\r\n");

                // CSV -> directory: create Bob, update Alice (attributes, then the CN change as a rename), delete Zed.
                var result = JobRunner.Run(JobRunner.WriteProject(Directory.CreateDirectory(Path.Combine(root, "up")).FullName,
                    Csv, new Dictionary<string, string> { { "FileName", csv } }, UsersV2, parameters, map));

                Assert.Equal(1, result.Added);
                Assert.Equal(1, result.Updated);
                Assert.Equal(1, result.Deleted);
                Assert.Empty(result.Messages);

                // Directory -> CSV, with the OU parser deriving the container from the DN.
                parameters["Attribute"] += "\nDS-OU;entryDN;System.String;OUParser;0;255"; // OpenLDAP names the DN attribute entryDN
                var outCsv = Path.Combine(root, "out.csv");
                File.WriteAllText(outCsv, "Email,DS-CN,Phone,DS-OU\r\n");
                result = JobRunner.Run(JobRunner.WriteProject(Directory.CreateDirectory(Path.Combine(root, "down")).FullName,
                    UsersV2, parameters, Csv, new Dictionary<string, string> { { "FileName", outCsv } },
                    new[] { new MapColumn("Email", typeof(string), true), new MapColumn("DS-CN", typeof(string)), new MapColumn("Phone", typeof(string)), new MapColumn("DS-OU", typeof(string)) }));

                Assert.Equal(2, result.Added);
                Assert.Equal(new[] { "\"alice@example.test\",\"Alice Jones\",\"200\",\"ou=People,dc=example,dc=test\"", "\"bob@example.test\",\"Bob Brown\",\"300\",\"ou=People,dc=example,dc=test\"" },
                    File.ReadAllLines(outCsv).Skip(1).OrderBy(l => l));
            }
        }
    
        [Fact]
        public void GroupMemberJob_AddsAndRemovesMembers()
        {
            const string groups =
                "dn: cn=alice,ou=People,dc=example,dc=test\nobjectClass: inetOrgPerson\nobjectClass: accountName\ncn: alice\nsn: A\nsAMAccountName: alice\n\n" +
                "dn: cn=bob,ou=People,dc=example,dc=test\nobjectClass: inetOrgPerson\nobjectClass: accountName\ncn: bob\nsn: B\nsAMAccountName: bob\n\n" +
                "dn: cn=zed,ou=People,dc=example,dc=test\nobjectClass: inetOrgPerson\nobjectClass: accountName\ncn: zed\nsn: Z\nsAMAccountName: zed\n\n" +
                "dn: cn=Staff,ou=People,dc=example,dc=test\nobjectClass: groupOfNames\nobjectClass: accountName\ncn: Staff\nsAMAccountName: staff\n" +
                "member: cn=alice,ou=People,dc=example,dc=test\nmember: cn=zed,ou=People,dc=example,dc=test\n\n";

            using (var ldap = new LdapServer(groups))
            {
                var parameters = new Dictionary<string, string>
                {
                    { "LDAPPath", ldap.Url("ou=People,dc=example,dc=test") }, { "LDAPUsername", LdapServer.AdminDn }, { "LDAPPassword", LdapServer.AdminPassword },
                    { "LDAPFilter", "(objectClass=groupOfNames)" }
                };
                var map = new[] { new MapColumn("DS-Group-SAMAccountName", typeof(string), true), new MapColumn("DS-Member-SAMAccountName", typeof(string), true) };

                var root = JobRunner.TempFolder();
                var csv = Path.Combine(root, "members.csv");
                File.WriteAllText(csv, "DS-Group-SAMAccountName,DS-Member-SAMAccountName\r\nstaff,alice\r\nstaff,bob\r\n");

                var result = JobRunner.Run(JobRunner.WriteProject(root,
                    Csv, new Dictionary<string, string> { { "FileName", csv } }, GroupMembers, parameters, map));

                Assert.Equal(1, result.Added);
                Assert.Equal(1, result.Deleted);
                Assert.Empty(result.Messages);

                using (var group = new DirectoryEntry(ldap.Url("cn=Staff,ou=People,dc=example,dc=test"), LdapServer.AdminDn, LdapServer.AdminPassword))
                {
                    Assert.Equal(new[] { "cn=alice,ou=People,dc=example,dc=test", "cn=bob,ou=People,dc=example,dc=test" },
                        group.Properties["member"].Cast<object>().Select(m => m.ToString()).OrderBy(m => m));
                }
            }
        }
    }
}
