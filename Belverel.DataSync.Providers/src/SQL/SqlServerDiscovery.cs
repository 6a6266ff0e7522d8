/*
 * Lists SQL Server names, first the instances registered in the local machine's registry, then
 * those found by network enumeration through SqlDataSourceEnumerator. The method is an iterator,
 * so the registry and the network are read only as the caller enumerates. A server reported by
 * both sources may be listed twice.
 */
using System.Collections.Generic;
using Microsoft.Data.Sql;
using Microsoft.Win32;

namespace Belverel.DataSync.Providers.SQL
{
    public static class SqlServerDiscovery
    {
        public static IEnumerable<string> GetServers()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SQL Server\Instance Names\SQL"))
            {
                // A missing registry key lists no local instances, but network discovery below
                // still runs.
                if (key != null)
                {
                    foreach (var instanceName in key.GetValueNames())
                    {
                        // The default instance is addressed by the bare machine name, while a
                        // named instance such as SQLEXPRESS becomes MACHINE\SQLEXPRESS.
                        if (instanceName.Equals("MSSQLSERVER", System.StringComparison.OrdinalIgnoreCase))
                        {
                            yield return System.Environment.MachineName;
                        }
                        else
                        {
                            var serverAndInstance = $"{System.Environment.MachineName}\\{instanceName}";
                            yield return serverAndInstance;
                        }
                    }
                }
            }

            var table = SqlDataSourceEnumerator.Instance.GetDataSources();
            foreach (System.Data.DataRow row in table.Rows)
            {
                string serverName = row["ServerName"] as string;
                string instanceName = row["InstanceName"] as string;

                // Rows with an empty server name are skipped, and a row with no instance name
                // yields only the server name.
                if (!string.IsNullOrEmpty(serverName) && !string.IsNullOrEmpty(instanceName))
                {
                    yield return $"{serverName}\\{instanceName}";
                }
                else if (!string.IsNullOrEmpty(serverName))
                {
                    yield return serverName;
                }
            }
        }
    }
}
