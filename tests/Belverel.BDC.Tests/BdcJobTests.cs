using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Odbc;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using Belverel.BDC.Common;
using Belverel.BDC.Studio;
using Belverel.SQLTools.Compiler;
using DatabaseSchema.SqlSchemaNavigator;
using Xunit;

namespace Belverel.BDC.Tests
{
    /// <summary>
    /// A small MariaDB database made by the tests: Customer (Id key, Name, City) and Orders.
    /// </summary>
    public class BdcDatabase
    {
        public const string Database = "bdc_tests";
        public static readonly string ConnectionString =
            "Driver={MariaDB Unicode};Server=localhost;Socket=/run/mysqld/mysqld.sock;Database=" + Database + ";Uid=root;";

        public BdcDatabase()
        {
            using (OdbcConnection c = new OdbcConnection("Driver={MariaDB Unicode};Server=localhost;Socket=/run/mysqld/mysqld.sock;Uid=root;"))
            {
                c.Open();
                foreach (string sql in new[]
                {
                    "DROP DATABASE IF EXISTS " + Database,
                    "CREATE DATABASE " + Database,
                    "CREATE TABLE " + Database + ".Customer (Id INT PRIMARY KEY, Name VARCHAR(50) NOT NULL, City VARCHAR(40) NULL)",
                    "CREATE TABLE " + Database + ".Orders (OrderId INT PRIMARY KEY, CustomerId INT NOT NULL, Total DECIMAL(10,2))"
                })
                {
                    using (OdbcCommand cmd = new OdbcCommand(sql, c)) cmd.ExecuteNonQuery();
                }
            }
        }

        public SqlDatabase Open()
        {
            return new SqlSchema(new SqlSchemaOdbcProvider(ConnectionString, null)).Databases[0];
        }
    }

    public class BdcJobTests : IClassFixture<BdcDatabase>
    {
        private readonly BdcDatabase db;

        public BdcJobTests(BdcDatabase db)
        {
            this.db = db;
        }

        private Entity CustomerEntity(SqlDatabase database)
        {
            SqlTable table = database.Tables["Customer"];
            Entity e = new EntityAdapter().CreateFrom(table);
            MethodHelper helper = new MethodHelper(table.Provider);
            List<EntityColumn> filters = new List<EntityColumn> { e.Columns[1] };
            e.Methods.Add(helper.CreateDefaultFinderMethod(e, filters));
            e.Methods.Add(helper.CreateDefaultSpecificFinderMethod(e));
            e.Methods.Add(helper.CreateDefaultIDEnumeratorMethod(e));
            e.RecalculateIdentifiers();
            e.RecalculateProperties();
            return e;
        }

        [Fact]
        public void SchemaIsReadOverOdbc()
        {
            SqlDatabase database = db.Open();

            Assert.Equal(BdcDatabase.Database, database.Name);
            Assert.Equal(new[] { "Customer", "Orders" }, database.Tables.ConvertAll(t => t.Name).ToArray());
            List<SqlColumn> columns = database.Tables["Customer"].Columns;
            Assert.Equal(new[] { "Id", "Name", "City" }, columns.ConvertAll(c => c.Name).ToArray());
            Assert.True(columns[0].PrimaryKey);
            Assert.False(columns[1].PrimaryKey);
            Assert.Equal(typeof(int), columns[0].DataType.ClrType);
            Assert.True(columns[2].AllowNull);
        }

        [Fact]
        public void EntityIsBuiltFromTableWithIdentifiersMethodsAndFilters()
        {
            Entity e = CustomerEntity(db.Open());

            Assert.Equal("Customer", e.Name);
            Assert.Single(e.Identifiers);
            Assert.Equal("Id", e.Identifiers[0].OriginalName);
            Assert.Equal("Id", e.Properties["Title"].Value);

            Method finder = e.Methods[0];
            Assert.Equal(Method.MethodType.Finder, finder.TypeOfMethod);
            Assert.Equal("Wildcard", finder.Filters[0].Type);
            Assert.Equal(finder.Filters[0].Name, finder.InputParameters[0].AssociatedFilter);
            Assert.Contains("LIKE", finder.Properties["RdbCommandText"].Value);

            Method specificFinder = e.Methods[1];
            Assert.Equal("Comparison", specificFinder.Filters[0].Type);
            Assert.Equal("Id", specificFinder.InputParameters[0].IdentifierName);
        }

        [Fact]
        public void EntityIsBuiltFromSqlQuery()
        {
            Entity e = new EntityAdapter().CreateFrom(db.Open(), "CustomerCity", "SELECT Id, City FROM Customer");

            Assert.Equal("CustomerCity", e.Name);
            Assert.Equal(new[] { "Id", "City" }, new[] { e.Columns[0].OriginalName, e.Columns[1].OriginalName });
        }

        [Fact]
        public void BdcXmlIsBuiltFromTheTemplate()
        {
            SqlDatabase database = db.Open();
            Entity e = CustomerEntity(database);

            string template = Path.Combine(Path.GetDirectoryName(typeof(BdcJobTests).Assembly.Location), "BDC_SQLServer_Template.txt");
            CodeCompiler cc = new CodeCompiler();
            StringBuilder messages = new StringBuilder();
            Assembly assembly = cc.CompileClass(cc.GenerateClass(template), messages);
            Assert.True(assembly != null, messages.ToString());

            StreamWriterTemplateBase t = (StreamWriterTemplateBase)cc.CreateInstance(assembly);
            LobConnection lob = LobConnection.DefaultLobConnection();
            lob.DbAccessProvider = LobConnection.DbAccessProviderType.Odbc;
            string xml = t.RenderTemplate(database, null, database.Name, null, null, lob, new SystemProperties(e),
                new List<Entity> { e }, new List<Association>());

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("b", "http://schemas.microsoft.com/office/2006/03/BusinessDataCatalog");
            Assert.Equal("bdc_testsInstance", doc.SelectSingleNode("/b:LobSystem/@Name", ns).Value);
            Assert.Equal("Odbc", doc.SelectSingleNode("//b:Property[@Name='DatabaseAccessProvider']", ns).InnerText);
            Assert.NotNull(doc.SelectSingleNode("//b:Entity[@Name='Customer']/b:Identifiers/b:Identifier[@Name='Id']", ns));
            Assert.Equal(3, doc.SelectNodes("//b:Entity[@Name='Customer']/b:Methods/b:Method", ns).Count);
            Assert.NotNull(doc.SelectSingleNode("//b:MethodInstance[@Type='Finder']", ns));
        }

        [Fact]
        public void ProjectIsSavedAndOpenedAgain()
        {
            SqlDatabase database = db.Open();
            Project p = new Project();
            p.Connection = new ConnectionObject();
            p.Connection.TheSqlServerConnection = database;
            Entity e = CustomerEntity(database);
            p.Entities.Add(e);
            p.SystemProperties = new SystemProperties(e);
            p.DesignView = new List<EntityLocation> { new EntityLocation("Customer", 10, 20, 175, 218) };

            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".bdcprj");
            try
            {
                Assert.True(p.Save(file));
                Project loaded = Project.Load(file);

                Assert.Equal("Customer", loaded.Entities[0].Name);
                Assert.Equal(3, loaded.Entities[0].Methods.Count);
                Assert.Equal(20, loaded.DesignView[0].Y);
                Assert.Equal(BdcDatabase.Database, loaded.Connection.TheSqlServerConnection.Name);
                Assert.Equal(2, loaded.Connection.TheSqlServerConnection.Tables.Count);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void MethodsOfACompositeKeyAndASpacedColumnBindEveryMarker()
        {
            Entity e = new Entity { Name = "OrderLine", SourceObjectName = "OrderLine", SystemType = Entity.EntitySystemType.Database };
            e.Columns.Add(new EntityColumn("OrderId", "System.Int32", true));
            e.Columns.Add(new EntityColumn("Line No", "System.Int32", true));
            e.Columns.Add(new EntityColumn("Item Name", "System.String", false));
            e.RecalculateIdentifiers();
            MethodHelper helper = new MethodHelper { StartQuoteChar = "[", EndQuoteChar = "]", ParameterMarker = "@{0}" };

            Method specificFinder = helper.CreateDefaultSpecificFinderMethod(e);
            Assert.Equal(new[] { "OrderId", "Line_No" }, new[] { specificFinder.InputParameters[0].Name, specificFinder.InputParameters[1].Name });

            Method finder = helper.CreateDefaultFinderMethod(e, new List<EntityColumn> { e.Columns[2] });
            Assert.Equal("Item_Name", finder.InputParameters[0].Name);
            Assert.EndsWith("[Item Name] LIKE @Item_Name", finder.Properties["RdbCommandText"].Value);
        }

        [Fact]
        public void DatabaseCredentialsTurnOffIntegratedSecurity()
        {
            LobConnection lob = new LobConnection();
            lob.ConnectionType = LobConnection.LobConnectionType.DatabaseCredentials;
            lob.DbUserName = "u";
            lob.DbPassword = "p";
            string cs = "Data Source=s;Initial Catalog=d;Integrated Security=True;User ID=x";

            Assert.Equal("False", lob.GetConnectionValues(cs)["Integrated Security"]);
            lob.DbAccessProvider = LobConnection.DbAccessProviderType.OleDb;
            Assert.Equal("False", lob.GetConnectionValues(cs)["Integrated Security"]);
        }

        [Fact]
        public void TemplateWithAWarningAndTwoScriptBlocksIsBuilt()
        {
            string template = Path.GetTempFileName();
            try
            {
                File.WriteAllText(template, "<%@ Language=\"C#\" Inherits=\"Belverel.BDC.Common.StreamWriterTemplateBase\" %>\n" +
                    "<%@ Reference Assembly=\"Belverel.BDC.Common\" %>\n<%@ Import Namespace=\"System\" %>\n" +
                    "<script>string A() { return \"a\"; }</script>between<script>string B() { return \"b\"; }</script>\n" +
                    "<%= A() %>-<%= B() %>");
                CodeCompiler cc = new CodeCompiler();
                StringBuilder messages = new StringBuilder();
                Assembly assembly = cc.CompileClass(cc.GenerateClass(template), messages);
                Assert.True(assembly != null, messages.ToString());

                StreamWriterTemplateBase t = (StreamWriterTemplateBase)cc.CreateInstance(assembly);
                SqlDatabase database = db.Open();
                string text = t.RenderTemplate(database, null, database.Name, null, null, LobConnection.DefaultLobConnection(),
                    null, new List<Entity>(), new List<Association>());
                Assert.Equal("between\na-b", text.Trim());
            }
            finally
            {
                File.Delete(template);
            }
        }

        [Fact]
        public void StudioIsNotLicensedWithoutAValidKey()
        {
            Assert.Throws<LicenseException>(() => LicenseManager.Validate(typeof(FMain)));
        }
    }
}
