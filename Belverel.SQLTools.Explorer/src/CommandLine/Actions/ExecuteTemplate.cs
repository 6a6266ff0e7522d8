/*
 * Renders a named template against one database and, when given, one table, stored procedure and
 * view, writing the result to the out file. Execute checks the required options, resolves the
 * connection and database, looks up each optional object by name and hands whichever were found,
 * with null for the rest, to RenderTemplate along with the author and email from the global
 * settings. When the connection or database can't be resolved it returns without creating the
 * file.
 */
using System;
using System.IO;
using Belverel.SQLTools.Common;
using Belverel.SQLTools.Explorer;
using Belverel.SQLTools.MsSql;

namespace Belverel.SQLTools.CommandLine.Actions
{
    class ExecuteTemplate : CommandLineAction
    {
        public override void Execute()
        {
            var outFile = GetArgument("out", "o", "outfile", "outfilename");

            var template = GetArgument("tpl", "template");

            var server = GetArgument("s", "server");
            var database = GetArgument("d", "database");

            var tableName = GetArgument("t", "table");
            var storedProcedureName = GetArgument("p", "procedure");
            var viewName = GetArgument("v", "view");

            if (template == null)
                throw new ArgumentException("commandline parameter -template was not supplied");

            if (server == null)
                throw new ArgumentException("commandline parameter -server was not supplied");

            if (server == null)
                throw new ArgumentException("commandline parameter -server was not supplied");

            if (database == null)
                throw new ArgumentException("commandline parameter -database was not supplied");

            var sourceServer = Global.SqlServers.GetByConnectionName(server);

            if (sourceServer != null)
            {
                var sourceDatabase = sourceServer.GetServer().Databases[database];

                if (sourceDatabase != null)
                {
                    SqlTable tableItem = null;
                    SqlStoredProcedure storedProcedureItem = null;
                    SqlView viewItem = null;

                    // Each optional object is looked up only when its option was given; the as
                    // cast leaves the variable null if the entry is not of the expected type, and
                    // the template receives that null just as for an omitted option.
                    if (tableName != null)
                    {
                        tableItem = sourceDatabase.UserTables[tableName] as SqlTable;
                    }

                    if (storedProcedureName != null)
                    {
                        // Procedures and views come from Objects, indexed first by object type and
                        // then by name, while tables come from UserTables.
                        storedProcedureItem = sourceDatabase.Objects[SqlObject.SqlObjectType.StoredProcedure][storedProcedureName] as SqlStoredProcedure;
                    }

                    if (viewName != null)
                    {
                        viewItem = sourceDatabase.Objects[SqlObject.SqlObjectType.View][viewName] as SqlView;
                    }

                    if (File.Exists(outFile))
                        File.Delete(outFile);

                    var templateCollection = new TemplateCollection(typeof(MsSqlServer));

                    using (var stream = File.CreateText(outFile))
                    {
                        var templateObject = templateCollection.GetTemplate(template);
                        // Author and email are set on the template before RenderTemplate runs, so
                        // the rendered output can draw on them.
                        templateObject.Author = Global.ApplicationSettings.Author;
                        templateObject.Email = Global.ApplicationSettings.Email;
                        templateObject.RenderTemplate(stream, sourceDatabase, tableItem, viewItem, storedProcedureItem);
                    }

                }
            }
        }
    }
}
