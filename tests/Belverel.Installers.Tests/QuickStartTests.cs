using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace Belverel.Installers.Tests
{
    public class QuickStartTests
    {
        private static void FillCrm(object crmServerControl)
        {
            TestUtil.SetText(crmServerControl, "textCRMServerName", "https://contoso.crm4.dynamics.com/");
            TestUtil.SetText(crmServerControl, "textUserName", "user@contoso.com");
            TestUtil.SetText(crmServerControl, "textPassword", "secret");
        }

        /// <summary>
        /// Clicks Generate: the output dialog gets the folder and solution name, the final message
        /// box is answered No.
        /// </summary>
        private static void Generate(Form main, string handler, string outputPath, bool createTables = false)
        {
            main.Show();
            try
            {
                TestUtil.WithDialogs(main, () => TestUtil.Call(main, handler, null, EventArgs.Empty), form =>
                {
                    if (form.Name == "FOutput")
                    {
                        TestUtil.SetProperty(form, "OutputPath", outputPath);
                        TestUtil.SetProperty(form, "SolutionName", "Sol");
                        TestUtil.SetProperty(form, "CreateSQLTables", createTables);
                        form.DialogResult = DialogResult.OK;
                    }
                    else
                    {
                        form.DialogResult = DialogResult.No;
                    }
                });
            }
            finally
            {
                main.Close();
            }
        }

        private static string Value(string file, string xpath)
        {
            var doc = new XmlDocument();
            doc.Load(file);
            return doc.SelectSingleNode(xpath)?.Value;
        }

        [Fact]
        public void CrmToSql_Generate_WritesProjectsConnectionsAndRunFile()
        {
            var output = Path.Combine(TestUtil.NewTempFolder(), "out");
            var main = new DynamicsCRMtoSQLQuickStart.FMain();
            FillCrm(TestUtil.Field(main, "crmServerControl"));
            var sql = TestUtil.Field(main, "sqlServerControl");
            TestUtil.SetText(sql, "textServerName", "sqlhost");
            TestUtil.SetText(sql, "textDatabaseName", "crmcopy");

            Generate(main, "ButtonGenerateClick", output);

            Assert.Equal(new[] { "Accounts.dsprj", "Contacts.dsprj", "Sol-CRM.dsconn", "Sol-SQL.dsconn", "Sol.dsrun" }, Directory.GetFiles(output).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray());
            var accounts = Path.Combine(output, "Accounts.dsprj");
            Assert.Equal("https://crm4.dynamics.com", Value(accounts, "/Project/DataSource[@Direction='Source']/Initialization/Parameter[@Name='CrmServerUrl']/@Value"));
            Assert.Equal("contoso", Value(accounts, "/Project/DataSource[@Direction='Source']/Initialization/Parameter[@Name='Organisation']/@Value"));
            Assert.Equal("Sol-SQL", Value(accounts, "/Project/DataSource[@Direction='Destination']/Initialization/Parameter[@Name='RegistryKey']/@Value"));
            Assert.Contains("Initial Catalog=crmcopy", Value(accounts, "/Project/DataSource[@Direction='Destination']/Initialization/Parameter[@Name='ConnectionString']/@Value"));
            Assert.Equal("Federated", Value(Path.Combine(output, "Sol-CRM.dsconn"), "/Connection/Parameter[@Name='CrmAuthenticationProvider']/@Value"));
            var doc = new XmlDocument();
            doc.Load(Path.Combine(output, "Sol.dsrun"));
            Assert.Equal(new[] { "Accounts.dsprj", "Contacts.dsprj" }, doc.SelectNodes("/Project/Steps/Step").Cast<XmlNode>().Select(n => n.InnerText).ToArray());
        }

        [Fact]
        public void CrmToSql_IPv4Server_KeepsTheAddressAndTakesTheOrganisationFromThePath()
        {
            var output = Path.Combine(TestUtil.NewTempFolder(), "out");
            var main = new DynamicsCRMtoSQLQuickStart.FMain();
            var crm = TestUtil.Field(main, "crmServerControl");
            FillCrm(crm);
            TestUtil.SetText(crm, "textCRMServerName", "http://10.1.2.3/contoso/");
            var sql = TestUtil.Field(main, "sqlServerControl");
            TestUtil.SetText(sql, "textServerName", "sqlhost");
            TestUtil.SetText(sql, "textDatabaseName", "crmcopy");

            Generate(main, "ButtonGenerateClick", output);

            var accounts = Path.Combine(output, "Accounts.dsprj");
            Assert.Equal("http://10.1.2.3", Value(accounts, "/Project/DataSource[@Direction='Source']/Initialization/Parameter[@Name='CrmServerUrl']/@Value"));
            Assert.Equal("contoso", Value(accounts, "/Project/DataSource[@Direction='Source']/Initialization/Parameter[@Name='Organisation']/@Value"));
        }

        [Fact]
        public void CrmToSql_CreateTables_OpensTheOleDbConnectionAfterTheFilesAreWritten()
        {
            var output = Path.Combine(TestUtil.NewTempFolder(), "out");
            var main = new DynamicsCRMtoSQLQuickStart.FMain();
            FillCrm(TestUtil.Field(main, "crmServerControl"));
            var sql = TestUtil.Field(main, "sqlServerControl");
            TestUtil.SetText(sql, "textServerName", "127.0.0.1,1");
            TestUtil.SetText(sql, "textDatabaseName", "crmcopy");

            // No SQL Server (nor its OLE DB provider) is here: opening the connection for
            // database.sql fails, and the project files written before stay.
            var error = Assert.ThrowsAny<Exception>(() => Generate(main, "ButtonGenerateClick", output, true));
            Assert.Contains("OleDb", error.ToString());
            Assert.True(File.Exists(Path.Combine(output, "Sol.dsrun")));
        }

        [Fact]
        public void CrmToSql_MissingDatabaseName_GeneratesNothing()
        {
            var output = Path.Combine(TestUtil.NewTempFolder(), "out");
            var main = new DynamicsCRMtoSQLQuickStart.FMain();
            FillCrm(TestUtil.Field(main, "crmServerControl"));
            TestUtil.SetText(TestUtil.Field(main, "sqlServerControl"), "textServerName", "sqlhost");

            Generate(main, "ButtonGenerateClick", output);

            Assert.False(Directory.Exists(output));
        }

        [Fact]
        public void MarketingList_Generate_WritesListProjectsAndRunFile()
        {
            var output = Path.Combine(TestUtil.NewTempFolder(), "out");
            var main = new DynamicsCRMmarketingList.FMain();
            FillCrm(TestUtil.Field(main, "crmServerControl"));
            TestUtil.SetText(main, "txtMarketingListName", "Spring Event");
            TestUtil.SetText(main, "txtSourceFIleName", "/data/list.csv");
            ((CheckBox)TestUtil.Field(main, "chkCreateifNotExist")).Checked = true;

            Generate(main, "btnGenerate_Click", output);

            var files = Directory.GetFiles(output).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
            Assert.Equal(new[] { "Add the Contacts to the Marketing List.dsprj", "Create Marketing List if Required.dsprj", "Create Unknown Contacts.dsprj", "Marketing List File Source.dsprj", "Sol.dsrun" }, files);
            var source = Path.Combine(output, "Marketing List File Source.dsprj");
            Assert.Equal("/data/list.csv", Value(source, "/Project/DataSource[@Direction='Source']/Initialization/Parameter[@Name='FileName']/@Value"));
            Assert.Equal("Spring Event", Value(source, "/Project/@Name"));
            Assert.Equal("Spring Event", Value(Path.Combine(output, "Create Marketing List if Required.dsprj"), "/Project/DataSource[@Direction='Source']/Initialization/Parameter[@Name='MarketingListName']/@Value"));
            Assert.Equal("contoso", Value(Path.Combine(output, "Add the Contacts to the Marketing List.dsprj"), "/Project/DataSource[@Direction='Source']/Lookups/Lookup[@Name='ListName']/DataSource/Initialization/Parameter[@Name='Organisation']/@Value"));
            var doc = new XmlDocument();
            doc.Load(Path.Combine(output, "Sol.dsrun"));
            Assert.Equal(3, doc.SelectNodes("/Project/Steps/Step").Count);
        }

        [Fact]
        public void MarketingList_NameWithAmpersand_WritesAWellFormedSourceProject()
        {
            var output = Path.Combine(TestUtil.NewTempFolder(), "out");
            var main = new DynamicsCRMmarketingList.FMain();
            FillCrm(TestUtil.Field(main, "crmServerControl"));
            TestUtil.SetText(main, "txtMarketingListName", "Sales & <Events>");
            TestUtil.SetText(main, "txtSourceFIleName", "/data/list.csv");

            Generate(main, "btnGenerate_Click", output);

            Assert.Equal("Sales & <Events>", Value(Path.Combine(output, "Marketing List File Source.dsprj"), "/Project/@Name"));
        }

        [Fact]
        public void MarketingList_WithoutCreateList_LeavesThatProjectOut()
        {
            var output = Path.Combine(TestUtil.NewTempFolder(), "out");
            var main = new DynamicsCRMmarketingList.FMain();
            FillCrm(TestUtil.Field(main, "crmServerControl"));
            TestUtil.SetText(main, "txtMarketingListName", "List");
            ((CheckBox)TestUtil.Field(main, "chkCreateifNotExist")).Checked = false;

            Generate(main, "btnGenerate_Click", output);

            Assert.False(File.Exists(Path.Combine(output, "Create Marketing List if Required.dsprj")));
            var doc = new XmlDocument();
            doc.Load(Path.Combine(output, "Sol.dsrun"));
            Assert.Equal(2, doc.SelectNodes("/Project/Steps/Step").Count);
        }
    }
}
