/*
 * Produces a T-SQL script that brings one database in line with another, comparing the database
 * named by the source options against the one named by the server and database options. Execute
 * checks the options, resolves both registered connections and both databases, runs
 * DatabaseDifference.Compare and writes, in this order: a USE/GO header, drops of foreign keys
 * pointing at changed or missing tables and views, the original side's user types, each ordered
 * difference's change script, and last the re-creation of keys dropped around changed objects.
 * When a connection or database can't be resolved, Execute returns without creating the file.
 */
using System;
using System.IO;
using System.Text;
using Belverel.SQLTools.Common;
using Belverel.SQLTools.Explorer;

namespace Belverel.SQLTools.CommandLine.Actions
{
    class CompareDatabase : CommandLineAction
    {
        public override void Execute()
        {
            var outFile = GetArgument("out", "o", "outfile", "outfilename");

            var sourceOriginalServer = GetArgument("ss", "sourceserver");
            var sourceOriginalDatabase = GetArgument("sd", "sourcedatabase");
            var server = GetArgument("s", "server");
            var database = GetArgument("d", "database");

            // The option checks run before any lookup, so a missing option throws
            // ArgumentException without touching a server.
            if(sourceOriginalServer == null)
                throw new ArgumentException("commandline parameter -sourceserver was not supplied");

            if (sourceOriginalDatabase == null)
                throw new ArgumentException("commandline parameter -sourcedatabase was not supplied");

            if (server == null)
                throw new ArgumentException("commandline parameter -server was not supplied");

            if (server == null)
                throw new ArgumentException("commandline parameter -server was not supplied");

            if (database == null)
                throw new ArgumentException("commandline parameter -database was not supplied");

            // Both names go through the global connection registry; a null result for either one
            // skips all output below.
            var sourceOriginalServerConnection = Global.SqlServers.GetByConnectionName(sourceOriginalServer);
            var sourceServerConnection = Global.SqlServers.GetByConnectionName(server);

            if (sourceServerConnection != null && sourceOriginalServerConnection != null)
            {
                var sourceOriginalDatabaseObject = sourceOriginalServerConnection.GetServer().Databases[sourceOriginalDatabase];
                var sourceDatabase = sourceServerConnection.GetServer().Databases[database];

                if (sourceOriginalDatabaseObject != null && sourceDatabase != null)
                {
                    if (File.Exists(outFile))
                        File.Delete(outFile);

                    using (var stream = File.CreateText(outFile))
                    {
                        var diffEngine = new DatabaseDifference();
                        diffEngine.Compare(sourceOriginalDatabaseObject, sourceDatabase, null);
                        // The header switches to the current database, the one named by -database,
                        // and GO closes that batch before any object script.
                        stream.Write("USE [{0}]\r\n", sourceDatabase.Name);
                        stream.Write("GO\r\n");

                        // Create scripts for foreign keys dropped around changed objects collect
                        // here and are written only after every difference script, so each key is
                        // re-created once its table or view has its new definition.
                        var appendCreates = new StringBuilder();

                        foreach (var sqlTable in TableChanges(diffEngine)) //reverse this direction, to establish changes needed to be made to the current database
                        {
                            foreach (var uTable in sourceDatabase.UserTables)
                            {
                                foreach (SqlForeignKey fk in ((SqlTable)uTable).Relationships)
                                {
                                    // A key matches when its ForeignKeyTable name and owner equal
                                    // the changed object's, and every relationship of every user
                                    // table in the current database is scanned for each changed
                                    // object. For example, a changed dbo.Orders yields a drop now
                                    // and a create at the end for each key whose ForeignKeyTable
                                    // is Orders with owner dbo.
                                    if (fk.ForeignKeyTable == sqlTable.Name && fk.ForeignKeyTableOwner == sqlTable.Owner)
                                    {
                                        stream.Write(fk.ScriptDrop());
                                        appendCreates.Append(fk.ScriptCreate());
                                    }
                                }
                            }
                        }

                        // Keys that refer to a table or view missing on the original side are
                        // dropped but never re-created, since appendCreates is not touched here.
                        foreach (var sqlTable in TableDrops(diffEngine)) //reverse this direction, to establish changes needed to be made to the current database
                        {
                            foreach (var uTable in sourceDatabase.UserTables)
                            {
                                foreach (SqlForeignKey fk in ((SqlTable)uTable).Relationships)
                                {
                                    if (fk.ForeignKeyTable == sqlTable.Name && fk.ForeignKeyTableOwner == sqlTable.Owner)
                                    {
                                        stream.Write(fk.ScriptDrop());
                                    }
                                }
                            }
                        }

                        // User types come from the original database and are written before the
                        // difference scripts, so they exist by the time those scripts run.
                        foreach (var sqlType in sourceOriginalDatabaseObject.UserTypes)
                        {
                            stream.Write(sqlType.ScriptCreate());
                        }

                        // DifferencesOrdered sets the order of the change scripts, while the
                        // helpers below read the unordered Differences.Values.
                        foreach (var objDiff in diffEngine.DifferencesOrdered)
                        {
                            stream.Write(objDiff.GetChangeScript());
                        }


                        stream.Write(appendCreates.ToString());
                    }

                }
            }
        }

        /// <summary>
        /// Collects the original-side object of each difference whose object is a table or view and
        /// whose kind is DIFF; the type is read from TheObject, but TheOriginalObject is what gets
        /// added.
        /// </summary>
        private SqlObjectCollection TableChanges(DatabaseDifference diffEngine)
        {
            var changes = new SqlObjectCollection();

            foreach (var objDiff in diffEngine.Differences.Values)
            {
                var objectType = objDiff.TheObject.Type;
                if ((objectType == SqlObject.SqlObjectType.Table || objectType == SqlObject.SqlObjectType.View) && (objDiff.TheDifference == DatabaseDifference.DIFFERENCE.DIFF))
                {
                    changes.Add(objDiff.TheOriginalObject);
                }
            }

            return changes;
        }

        /// <summary>
        /// Same filter as TableChanges but for MISSING_A differences, whose keys Execute drops
        /// without re-creating.
        /// </summary>
        private SqlObjectCollection TableDrops(DatabaseDifference diffEngine)
        {
            var changes = new SqlObjectCollection();

            foreach (var objDiff in diffEngine.Differences.Values)
            {
                var objectType = objDiff.TheObject.Type;
                if ((objectType == SqlObject.SqlObjectType.Table || objectType == SqlObject.SqlObjectType.View) && (objDiff.TheDifference == DatabaseDifference.DIFFERENCE.MISSING_A))
                {
                    changes.Add(objDiff.TheOriginalObject);
                }
            }

            return changes;
        }
    }
}
