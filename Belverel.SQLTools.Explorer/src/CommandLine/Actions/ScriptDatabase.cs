/*
 * Writes a creation script for a single database to the out file: Compare runs with only that
 * database, and the script is a USE/GO header, the create script of each user type, then the
 * change script of every ordered difference. Unlike the compare action there is no foreign key
 * handling, and an unresolved connection or database means no file is created.
 */
using System;
using System.IO;
using Belverel.SQLTools.Common;
using Belverel.SQLTools.Explorer;

namespace Belverel.SQLTools.CommandLine.Actions
{
    class ScriptDatabase : CommandLineAction
    {
        public override void Execute()
        {
            var outFile = GetArgument("out", "o", "outfile", "outfilename");

            var server = GetArgument("s", "server");
            var database = GetArgument("d", "database");

            // All three options are required; a missing one throws ArgumentException before the
            // connection lookup.
            if (outFile == null)
                throw new ArgumentException("commandline parameter -outfile was not supplied");

            if (server == null)
                throw new ArgumentException("commandline parameter -server was not supplied");

            if (database == null)
                throw new ArgumentException("commandline parameter -database was not supplied");

            var sourceServerConnection = Global.SqlServers.GetByConnectionName(server);

            if (sourceServerConnection != null)
            {
                var sourceDatabase = sourceServerConnection.GetServer().Databases[database];

                if (sourceDatabase != null)
                {
                    if (File.Exists(outFile))
                        File.Delete(outFile);

                    using (var stream = File.CreateText(outFile))
                    {
                        var diffEngine = new DatabaseDifference();
                        diffEngine.Compare(sourceDatabase, null);
                        stream.Write("USE [{0}]\r\n", sourceDatabase.Name);
                        stream.Write("GO\r\n");

                        // User types precede the difference scripts so they already exist when the
                        // object scripts run.
                        foreach (var sqlType in sourceDatabase.UserTypes)
                        {
                            stream.Write(sqlType.ScriptCreate());
                        }

                        foreach (var objDiff in diffEngine.DifferencesOrdered)
                        {
                            stream.Write(objDiff.GetChangeScript());
                        }


                    }

                }
            }
        }
    }
}
