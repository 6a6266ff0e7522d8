using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using Belverel.Console.Library.Entities;
using Belverel.Console.Library.Interfaces;
using Belverel.Console.Web.Controllers;
using Belverel.Console.Web.Library.ViewModels;
using Xunit;

namespace Belverel.Console.Web.Tests
{
    /// <summary>
    /// The change-set pages read the stored change-set XML row by row.
    /// </summary>
    public class ChangeSetsControllerTests
    {
        [Fact]
        public void ValuesWrittenWithoutWhitespaceStayInTheirColumns()
        {
            var xml = "<ChangeSet create=\"2\"><Schema><Column name=\"ID\" type=\"System.Int32\" key=\"True\"/><Column name=\"Name\" type=\"System.String\"/><Column name=\"City\" type=\"System.String\"/></Schema>"
                + "<C><V>1</V><V>Alice</V><V>Leeds</V></C><C><V>2</V><V>Bob</V><V>York</V></C></ChangeSet>";
            // The constructor reads the site's global resources, which only the ASP.NET host compiles.
            var controller = (ChangeSetsController)FormatterServices.GetUninitializedObject(typeof(ChangeSetsController));
            typeof(DefaultController).GetField("Container", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(controller, new Services { ChangeSetService = new ChangeSets(xml) });

            var vm = (ChangeSetTableViewModel)controller.DataTablePartialView(1, 1, "C", null, null).Model;

            Assert.Equal(2, vm.Rows.Count);
            Assert.Equal(new object[] { 1, "Alice", "Leeds" }, vm.Rows[0]);
            Assert.Equal(new object[] { 2, "Bob", "York" }, vm.Rows[1]);
        }

        private class ChangeSets : IChangeSetService
        {
            private readonly string xml;
            public ChangeSets(string xml) { this.xml = xml; }
            public ChangeSetResult ChangeSetGetDataSet(int id) => new ChangeSetResult { Stream = new MemoryStream(Encoding.UTF8.GetBytes(xml)), Completed = () => { } };
            public int ChangeSetSave(long instanceID, int projectID, int stepID, string path) => throw new NotSupportedException();
            public int ChangeSetSave(long instanceID, int projectID, int stepID, byte[] data) => throw new NotSupportedException();
            public void ChangeSetAppend(int id, byte[] data) => throw new NotSupportedException();
            public ChangeSet ChangeSetGet(long instanceID, int projectID, int stepID) => throw new NotSupportedException();
        }

        private class Services : IServiceContainer
        {
            public Guid InstanceId { get; } = Guid.NewGuid();
            public IChangeSetService ChangeSetService { get; set; }
            public IConnectionLibraryService ConnectionLibraryService => null;
            public IConnectionStringService ConnectionStringService => null;
            public IConsoleServiceControl ConsoleControlService => null;
            public IDataService DataService => null;
            public IDiscoveryService DiscoveryService => null;
            public ILogService LogService => null;
            public IOAuthConfigurationService OAuthConfigurationService => null;
            public IQueueService QueueService => null;
            public ISecurityService SecurityService => null;
            public ISecurityService SecurityServiceForDataSync => null;
            public ISettingsDataService SettingsDataService => null;
            public ISettings SettingsService => null;
            public ISqlQueryStatement SqlQueryStatementService => null;
            public IWebStoreDataService WebStoreDataService => null;
            public IStoreTableDataService StoreTableDataService => null;
            public IEmailService EmailService => null;
            public IUserAuthenticationService UserAuthenticationService => null;
        }
    }
}
