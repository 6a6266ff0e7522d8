using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Belverel.DataSync.ActiveDirectory.Tests
{
    /// <summary>
    /// A private OpenLDAP server (Debian's slapd, with ldap-utils) on 127.0.0.1 standing in for Active Directory:
    /// an mdb database under a temp folder, suffix dc=example,dc=test, loaded with the given LDIF, bound as
    /// cn=admin,dc=example,dc=test / secret. Disposing stops this server only.
    /// </summary>
    internal sealed class LdapServer : IDisposable
    {
        public const string AdminDn = "cn=admin,dc=example,dc=test";
        public const string AdminPassword = "secret";

        private readonly string _folder;

        public int Port { get; }

        public string Url(string dn) => $"LDAP://127.0.0.1:{Port}/{dn}";

        public LdapServer(string ldif)
        {
            _folder = JobRunner.TempFolder();
            Directory.CreateDirectory(Path.Combine(_folder, "db"));

            // The account name Active Directory gives users and groups, as an auxiliary class.
            var schema = Path.Combine(_folder, "account.schema");
            File.WriteAllText(schema,
                "attributetype ( 1.3.6.1.4.1.99999.1.1 NAME 'sAMAccountName' EQUALITY caseIgnoreMatch SUBSTR caseIgnoreSubstringsMatch SYNTAX 1.3.6.1.4.1.1466.115.121.1.15 SINGLE-VALUE )\n" +
                "objectclass ( 1.3.6.1.4.1.99999.2.1 NAME 'accountName' AUXILIARY MAY sAMAccountName )\n");

            var conf = Path.Combine(_folder, "slapd.conf");
            File.WriteAllText(conf, string.Join("\n",
                "include /etc/ldap/schema/core.schema",
                "include /etc/ldap/schema/cosine.schema",
                "include /etc/ldap/schema/inetorgperson.schema",
                $"include {schema}",
                "modulepath /usr/lib/ldap",
                "moduleload back_mdb",
                $"pidfile {Path.Combine(_folder, "slapd.pid")}",
                "database mdb",
                "suffix \"dc=example,dc=test\"",
                $"rootdn \"{AdminDn}\"",
                $"rootpw {AdminPassword}",
                $"directory {Path.Combine(_folder, "db")}") + "\n");

            var data = Path.Combine(_folder, "data.ldif");
            File.WriteAllText(data, "dn: dc=example,dc=test\nobjectClass: dcObject\nobjectClass: organization\no: Example\ndc: example\n\n" +
                                    "dn: ou=People,dc=example,dc=test\nobjectClass: organizationalUnit\nou: People\n\n" + ldif);

            Run("/usr/sbin/slapadd", $"-f \"{conf}\" -l \"{data}\"");

            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            Port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();

            Run("/usr/sbin/slapd", $"-f \"{conf}\" -h ldap://127.0.0.1:{Port}/");

            for (var i = 0; i < 50; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", Port))
                        return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }

            throw new InvalidOperationException("slapd did not start.");
        }

        private static void Run(string file, string arguments)
        {
            if (!File.Exists(file))
                throw new InvalidOperationException($"{file} is missing: install the Debian packages slapd and ldap-utils.");

            using (var process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true }))
            {
                var error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new InvalidOperationException($"{file} failed: {error}");
            }
        }

        public void Dispose()
        {
            var pidFile = Path.Combine(_folder, "slapd.pid");
            if (File.Exists(pidFile))
            {
                using (var process = Process.GetProcessById(int.Parse(File.ReadAllText(pidFile).Trim())))
                {
                    process.Kill();
                    process.WaitForExit(5000);
                }
            }
        }
    }
}
