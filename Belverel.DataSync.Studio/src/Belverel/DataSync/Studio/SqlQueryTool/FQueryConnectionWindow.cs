using System;
using System.Data;
using System.Windows.Forms;
using Belverel.DataSync.Providers.Ado;

namespace Belverel.DataSync.Studio.SqlQueryTool
{
    /// <summary>
    /// Chooses the ADO.NET provider and connection string of the SQL Query Tool.
    /// </summary>
    internal class FQueryConnectionWindow : DialogBase
    {
        private readonly ComboBox comboProvider;
        private readonly TextBox textConnectionString;

        public FQueryConnectionWindow(AdoDbProviderFactory factory, string providerName, string connectionString) : base("Connection", 560)
        {
            comboProvider = AddRow("Provider:", new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList });
            textConnectionString = AddRow("Connection String:", new TextBox { Multiline = true, ScrollBars = ScrollBars.Vertical }, 80);

            foreach (DataRow row in AdoDbProviderFactory.GetFactoryClasses().Rows)
            {
                comboProvider.Items.Add(Convert.ToString(row["InvariantName"]));
            }

            var current = factory?.ProviderInvariantName ?? providerName;
            if (current != null && comboProvider.Items.Contains(current))
                comboProvider.SelectedItem = current;
            textConnectionString.Text = connectionString;
        }

        public string ProviderName => comboProvider.SelectedItem as string;

        public string ConnectionString => textConnectionString.Text;

        public AdoDbProviderFactory Factory { get; private set; }

        protected override string GetValidationError()
        {
            if (ProviderName == null)
                return "Choose a provider.";
            try
            {
                Factory = new AdoDbProviderFactory(ProviderName);
                using (var connection = Factory.GetConnection(ConnectionString))
                {
                    connection.Open();
                }
            }
            catch (Exception ex) when (!(ex is OutOfMemoryException))
            {
                return ex.Message;
            }
            return null;
        }
    }
}
