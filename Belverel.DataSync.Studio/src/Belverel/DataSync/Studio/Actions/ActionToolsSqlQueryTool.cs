/*
 * Opens the SQL query tool for a connector. It loads the connector type named by
 * ConnectorDataType, creates it by reflection, and asks its GetProviderFactory method for an ADO
 * provider factory. The factory's own identifier quotes replace the defaults when it reports any.
 * Any SystemException on that path falls back to a factory built straight from ProviderName, or to
 * null when there is none.
 */
namespace Belverel.DataSync.Studio.Actions
{
    using System;
    using System.Globalization;
    using System.Reflection;

    using Belverel.DataSync.Providers.Ado;

    /// <summary>
    /// Project Action To Launch the Sql Query Tool.
    /// </summary>
    class ActionToolsSqlQueryTool : UIAction
    {
        // ReSharper disable PossibleNullReferenceException
        public override UIActionResult ExecuteAppAction(IUIContext state)
        {
            // SQL Server gets named parameters such as @name; every other provider keeps the
            // positional "?" default.
            if (ProviderName == "System.Data.SqlClient")
                ParameterMarker = "@{0}";

            try
            {
                var p = ProviderRepository.ProviderList;

                // throwOnError is true, so an unknown type name throws TypeLoadException, a
                // SystemException, and the fallback branch runs.
                var dataType = Type.GetType(ConnectorDataType, true);

                // Create Provider for Source
                var provider = dataType.InvokeMember(dataType.Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.CreateInstance, null, null, null, CultureInfo.CurrentCulture);

                // The as cast yields null if GetProviderFactory returns some other type. The
                // null-conditional check below then keeps the default quotes.
                var dbProviderFactory = dataType.InvokeMember("GetProviderFactory", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.InvokeMethod, null, provider, new object[] { ProviderName }, CultureInfo.CurrentCulture) as AdoDbProviderFactory;

                // Identifier quotes as the provider's command builder reports them (` for
                // MySqlConnector); the given ones stay where it reports none (OLE DB, ODBC).
                if (!string.IsNullOrEmpty(dbProviderFactory?.QuotePrefix()))
                {
                    StartQuoteChar = dbProviderFactory.QuotePrefix();
                    EndQuoteChar = dbProviderFactory.QuoteSuffix();
                }

                state.DisplaySqlQueryTool(dbProviderFactory, ConnectionString, StartQuoteChar, EndQuoteChar, ParameterMarker);
            }
            catch (SystemException)
            {
                // The fallback keeps whatever quote characters and parameter marker were already
                // set, including any changed above before the exception.
                state.DisplaySqlQueryTool(string.IsNullOrEmpty( ProviderName)? null: new AdoDbProviderFactory(ProviderName), ConnectionString, StartQuoteChar, EndQuoteChar, ParameterMarker);
            }

            return UIActionResult.Success;
        }
        // ReSharper restore PossibleNullReferenceException

        public string ConnectorDataType { get; set; }

        public string ConnectorBaseDataType { get; set; }

        public string ProviderName { get; set; }

        public string ConnectionString { get; set; }

        /// <summary>
        /// Backtick quotes are the default, kept for providers whose factory reports no quote
        /// prefix.
        /// </summary>
        public string StartQuoteChar { get; set; } = "`";

        public string EndQuoteChar { get; set; } = "`";

        public string ParameterMarker { get; set; } = "?";

        public int CommandTimeout { get; set; } = 30;
    }
}
