/*
 * Picks the connection-specific view model, default registry item and view name for a connection,
 * keyed by the DataType string that names its reader type and assembly. It also decides which
 * setting names hold values to be masked. For binding, GetConnectionViewModel first fills a
 * generic model through the caller's binder, reads RegistryItem.DataType from it, then the
 * overload creates the matching concrete model, binds it again and lets it finish with
 * AfterModelBind. GetConnectionDefault produces a RegistryItem whose DataType is exactly one of
 * the keys the other switches match, and GetConnectionViewName maps those keys to view names.
 * Adding a provider means adding a case to each of the four switches, since they share these
 * literal strings.
 */
using System;
using Belverel.Console.Library.Entities;
using Belverel.Console.Web.Library.ConnectionViewModels;
using Belverel.Console.Web.Library.ViewModels;

namespace Belverel.Console.Web.Library
{
    /// <summary>
    /// Holds only static methods and no fields, so calls share no state and can be made from any
    /// request without setup.
    /// </summary>
    public class ConnectionLibraryHelper
    {
        /// <summary>
        /// Factory Method to get the correct view model based on the connection type.
        ///  This model can be used for any parsing/binding actions to transform the
        /// connection into a model specific for view, controller, API
        /// </summary>
        /// <param name="modelBinder">The action used to perform the actual binding.</param>
        /// <param name="formPost">Is this a form post event.</param>
        /// <returns>ConnectionGenericViewModel.</returns>
        public static ConnectionGenericViewModel GetConnectionViewModel(Action<object> modelBinder, bool formPost)
        {
            // A generic model is bound first because the concrete type is only known once DataType
            // has been read from the bound data.
            var model = new ConnectionGenericViewModel();

            // Will typed the model to the correct type.
            modelBinder(model);

            // A binder that leaves RegistryItem null gives no DataType to switch on, so the
            // generic model is returned as bound. This check also keeps the overload from
            // dereferencing a null RegistryItem.
            if (model.RegistryItem == null)
            {
                return model;
            }

            // The already-bound generic model is passed on only so the overload can read its
            // DataType and return it when no case matches.
            return GetConnectionViewModel(model, modelBinder, formPost);
        }

        /// <summary>
        /// Requires model.RegistryItem to be non-null, since its DataType is read without a check.
        /// Each matching case builds a fresh model and calls modelBinder on it, so the binder has
        /// to be able to bind the same source more than once. The switch compares exact,
        /// case-sensitive strings: a DataType that differs only in casing or spacing takes the
        /// default branch.
        /// </summary>
        public static ConnectionGenericViewModel GetConnectionViewModel(ConnectionGenericViewModel model, Action<object> modelBinder, bool formPost)
        {
            switch (model.RegistryItem.DataType)
            {
                
                // Each case follows the same order: construct, bind, then
                // AfterModelBind(formPost). AfterModelBind comes last so it sees the values the
                // binder has just set, and formPost is passed through unchanged from the caller.
                case "Belverel.DataSync.ADProvider.ActiveDirectoryUsersDataSourceReader, Belverel.DataSync.ADProvider":
                    var adModel = new ConnectionActiveDirectoryViewModel();
                    // Will typed the model to the correct type.
                    modelBinder(adModel);
                    adModel.AfterModelBind(formPost);
                    return adModel;

                case "Belverel.DataSync.ActiveDirectory.ActiveDirectoryDataSourceReader, Belverel.DataSync.ActiveDirectory":
                    var ad2Model = new ConnectionActiveDirectoryV2ViewModel();
                    // Will typed the model to the correct type.
                    modelBinder(ad2Model);
                    ad2Model.AfterModelBind(formPost);
                    return ad2Model;

                // This reader and the SQLClient one below share the class name SqlDataSourceReader
                // and the assembly Belverel.DataSync.Providers. Only the namespace segment (SQL
                // versus SQLClient) separates them, and each maps to a different view model.
                case "Belverel.DataSync.Providers.SQL.SqlDataSourceReader, Belverel.DataSync.Providers":
                    var sqlModel = new ConnectionSQLServerViewModel();
                    // Will typed the model to the correct type.
                    modelBinder(sqlModel);
                    sqlModel.AfterModelBind(formPost);
                    return sqlModel;

                case "Belverel.DataSync.Providers.SQLClient.SqlDataSourceReader, Belverel.DataSync.Providers":
                    var sqlClientModel = new ConnectionSQLClientServerViewModel();
                    // Will typed the model to the correct type.
                    modelBinder(sqlClientModel);
                    sqlClientModel.AfterModelBind(formPost);
                    return sqlClientModel;

                case "Belverel.DataSync.Providers.SqlAzure.SqlAzureDataSourceReader, Belverel.DataSync.Providers.SqlAzure":

                    var azureModel = new ConnectionSQLAzureViewModel();
                    // Will typed the model to the correct type.
                    modelBinder(azureModel);
                    azureModel.AfterModelBind(formPost);
                    return azureModel;

                // The SharePointOnline case further down also ends in SharePointDataSourceReader.
                // Here the namespace and assembly (MSSharePoint2010) select
                // ConnectionSharePointViewModel rather than ConnectionSharePointOnlineViewModel.
                case "Belverel.DataSync.Providers.MSSharePoint2010.SharePointDataSourceReader, Belverel.DataSync.Providers.MSSharePoint2010":
                    var sharePointModel = new ConnectionSharePointViewModel();
                    // Will typed the model to the correct type.
                    modelBinder(sharePointModel);
                    sharePointModel.AfterModelBind(formPost);
                    return sharePointModel;

                case "Belverel.DataSync.Providers.Odbc.OdbcDataSourceReader, Belverel.DataSync.Providers":
                    var odbcModel = new ConnectionODBCDatabaseViewModel();
                    // Will typed the model to the correct type.
                    modelBinder(odbcModel);
                    odbcModel.AfterModelBind(formPost);
                    return odbcModel;

                case "Belverel.DataSync.Providers.OleDb.OleDbDataSourceReader, Belverel.DataSync.Providers":
                    var oleDbModel = new ConnectionOleDbDatabaseViewModel();
                    // Will typed the model to the correct type.
                    modelBinder(oleDbModel);
                    oleDbModel.AfterModelBind(formPost);
                    return oleDbModel;

                case "Belverel.DataSync.Providers.Podio.PodioItemsDataSourceReader, Belverel.DataSync.Providers.Podio":
                    var podioModel = new ConnectionPodioViewModel();
                    // Will typed the model to the correct type.
                    modelBinder(podioModel);
                    podioModel.AfterModelBind(formPost);
                    return podioModel;

                case "Belverel.DataSync.Providers.OData.ODataDataSourceReader, Belverel.DataSync.Providers.OData":
                    var odataModel = new ConnectionODataViewModel();
                    // Will typed the model to the correct type.
                    modelBinder(odataModel);
                    odataModel.AfterModelBind(formPost);
                    return odataModel;

                case "Belverel.DataSync.Providers.Ado.AdoDataSourceReader, Belverel.DataSync.Providers.Ado":
                    var adoModel = new ConnectionADODatabaseViewModel();
                    // Will typed the model to the correct type.
                    modelBinder(adoModel);
                    adoModel.AfterModelBind(formPost);
                    return adoModel;

                case "Belverel.DataSync.Providers.WebStore.WebStoreDataSourceReader, Belverel.DataSync.Providers.WebStore":
                    var appsModel = new ConnectionAppsViewModel();
                    // Will typed the model to the correct type.
                    modelBinder(appsModel);
                    appsModel.AfterModelBind(formPost);
                    return appsModel;
                
                // The key names the MSCrm2011 reader, but it is mapped to
                // ConnectionDynamics365ViewModel. The other switches in this class pair it with
                // "Dynamics365" in the same way.
                case "Belverel.DataSync.Providers.MSCrm2011.MSCrmDataSourceReader, Belverel.DataSync.Providers.MSCrm2011":
                    var dynamics365Model = new ConnectionDynamics365ViewModel();
                    // Will typed the model to the correct type.
                    modelBinder(dynamics365Model);
                    dynamics365Model.AfterModelBind(formPost);
                    return dynamics365Model;

                case "Belverel.DataSync.Providers.MSSharePointOnline.SharePointDataSourceReader, Belverel.DataSync.Providers.MSSharePointOnline":
                    var sharePointOnlineModel = new ConnectionSharePointOnlineViewModel();
                    // Will typed the model to the correct type.
                    modelBinder(sharePointOnlineModel);
                    sharePointOnlineModel.AfterModelBind(formPost);
                    return sharePointOnlineModel;

                case "Belverel.DataSync.Providers.Salesforce.SalesforceDataSourceReader, Belverel.DataSync.Providers.Salesforce":
                    var salesforceModel = new ConnectionSalesforceViewModel();
                    // Will typed the model to the correct type.
                    modelBinder(salesforceModel);
                    salesforceModel.AfterModelBind(formPost);
                    return salesforceModel;


                // An unrecognised DataType returns the generic model from the first binding pass,
                // so the caller still gets the generic fields. No AfterModelBind is run on that
                // model.
                default:
                    return model;
            }
        }

        /// <summary>
        /// Turns a short connection key into a new RegistryItem whose DataType is the full reader
        /// string the other methods switch on. For example, "SQLAzure" yields the SqlAzure reader
        /// string, which GetConnectionViewModel then maps to ConnectionSQLAzureViewModel. Keys are
        /// matched case-sensitively. A null key goes to the default branch, because a C# switch on
        /// a null string falls to default rather than throwing.
        /// </summary>
        public static RegistryItem GetConnectionDefault(string dataType)
        {
            switch (dataType)
            {
                case "ActiveDirectory":
                    return new RegistryItem
                    {
                        DataType =
                            "Belverel.DataSync.ADProvider.ActiveDirectoryUsersDataSourceReader, Belverel.DataSync.ADProvider"
                    };
                case "ActiveDirectoryV2":
                    return new RegistryItem
                    {
                        DataType =
                            "Belverel.DataSync.ActiveDirectory.ActiveDirectoryDataSourceReader, Belverel.DataSync.ActiveDirectory"
                    };
                case "SharePoint":
                    return new RegistryItem
                    {
                        DataType =
                            "Belverel.DataSync.Providers.MSSharePoint2010.SharePointDataSourceReader, Belverel.DataSync.Providers.MSSharePoint2010"
                    };
                case "SQLServer":
                    return new RegistryItem
                    {
                        DataType =
                            "Belverel.DataSync.Providers.SQL.SqlDataSourceReader, Belverel.DataSync.Providers"
                    };
                case "SQLClientServer":
                    return new RegistryItem
                    {
                        DataType =
                            "Belverel.DataSync.Providers.SQLClient.SqlDataSourceReader, Belverel.DataSync.Providers"
                    };
                case "SQLAzure":
                    return new RegistryItem
                    {
                        DataType =
                            "Belverel.DataSync.Providers.SqlAzure.SqlAzureDataSourceReader, Belverel.DataSync.Providers.SqlAzure"
                    };
                case "ODBCDatabase":
                    return new RegistryItem
                    {
                        DataType =
                            "Belverel.DataSync.Providers.Odbc.OdbcDataSourceReader, Belverel.DataSync.Providers"
                    };
                case "OleDbDatabase":
                    return new RegistryItem
                    {
                        DataType =
                            "Belverel.DataSync.Providers.OleDb.OleDbDataSourceReader, Belverel.DataSync.Providers"
                    };
                case "Podio":
                    return new RegistryItem
                    {
                        DataType =
                            "Belverel.DataSync.Providers.Podio.PodioItemsDataSourceReader, Belverel.DataSync.Providers.Podio"
                    };
                case "OData":
                    return new RegistryItem
                    {
                        DataType =
                            "Belverel.DataSync.Providers.OData.ODataDataSourceReader, Belverel.DataSync.Providers.OData"
                    };
                // The short key for the Ado reader is "ADONET", not "Ado".
                case "ADONET":
                    return new RegistryItem
                    {
                        DataType =
                            "Belverel.DataSync.Providers.Ado.AdoDataSourceReader, Belverel.DataSync.Providers.Ado"
                    };
                case "Apps":
                    return new RegistryItem
                    {
                        DataType =
                            "Belverel.DataSync.Providers.WebStore.WebStoreDataSourceReader, Belverel.DataSync.Providers.WebStore"
                    };
                case "Dynamics365":
                    return new RegistryItem
                    {
                        DataType =
                            "Belverel.DataSync.Providers.MSCrm2011.MSCrmDataSourceReader, Belverel.DataSync.Providers.MSCrm2011"
                    };
                case "SharePointOnline":
                    return new RegistryItem
                    {
                        DataType =
                            "Belverel.DataSync.Providers.MSSharePointOnline.SharePointDataSourceReader, Belverel.DataSync.Providers.MSSharePointOnline"
                    };
                case "Salesforce":
                    return new RegistryItem
                    {
                        DataType =
                            "Belverel.DataSync.Providers.Salesforce.SalesforceDataSourceReader, Belverel.DataSync.Providers.Salesforce"
                    };
                // Unknown keys give an empty RegistryItem with DataType left unset. Passed on to
                // the other methods here, it takes their default branches: the generic model, the
                // "Edit" view name, or the registry model itself.
                default:
                    return new RegistryItem();
            }
        }

        /// <summary>
        /// Returns the view name for a full DataType string. A null, empty or unknown value gives
        /// "Edit", so every input yields a name. Matching is exact and case-sensitive, as in the
        /// other switches.
        /// </summary>
        public static string GetConnectionViewName(string dataType)
        {
            switch (dataType)
            {
                case "Belverel.DataSync.Providers.MSSharePoint2010.SharePointDataSourceReader, Belverel.DataSync.Providers.MSSharePoint2010":
                    return "SharePoint";

                case "Belverel.DataSync.ADProvider.ActiveDirectoryUsersDataSourceReader, Belverel.DataSync.ADProvider":
                    return "ActiveDirectory";

                case "Belverel.DataSync.ActiveDirectory.ActiveDirectoryDataSourceReader, Belverel.DataSync.ActiveDirectory":
                    return "ActiveDirectoryV2";

                case "Belverel.DataSync.Providers.SQL.SqlDataSourceReader, Belverel.DataSync.Providers":
                    return "SQLServer";

                case "Belverel.DataSync.Providers.SQLClient.SqlDataSourceReader, Belverel.DataSync.Providers":
                    return "SQLClientServer";

                case "Belverel.DataSync.Providers.SqlAzure.SqlAzureDataSourceReader, Belverel.DataSync.Providers.SqlAzure":
                    return "SQLAzure";

                case "Belverel.DataSync.Providers.Odbc.OdbcDataSourceReader, Belverel.DataSync.Providers":
                    return "ODBCDatabase";

                case "Belverel.DataSync.Providers.OleDb.OleDbDataSourceReader, Belverel.DataSync.Providers":
                    return "OleDbDatabase";

                case "Belverel.DataSync.Providers.Podio.PodioItemsDataSourceReader, Belverel.DataSync.Providers.Podio":
                    return "Podio";

                case "Belverel.DataSync.Providers.OData.ODataDataSourceReader, Belverel.DataSync.Providers.OData":
                    return "OData";

                case "Belverel.DataSync.Providers.Ado.AdoDataSourceReader, Belverel.DataSync.Providers.Ado":
                    // This returns "Ado" for the Ado reader, while the key GetConnectionDefault
                    // uses for it is "ADONET".
                    return "Ado";

                case "Belverel.DataSync.Providers.WebStore.WebStoreDataSourceReader, Belverel.DataSync.Providers.WebStore":
                    return "Apps";

                case "Belverel.DataSync.Providers.MSCrm2011.MSCrmDataSourceReader, Belverel.DataSync.Providers.MSCrm2011":
                    return "Dynamics365";

                case "Belverel.DataSync.Providers.MSSharePointOnline.SharePointDataSourceReader, Belverel.DataSync.Providers.MSSharePointOnline":
                    return "SharePointOnline";

                case "Belverel.DataSync.Providers.Salesforce.SalesforceDataSourceReader, Belverel.DataSync.Providers.Salesforce":
                    return "Salesforce";

                default:
                    // The fallback view name is used for any DataType not listed above, including
                    // a null one.
                    return "Edit";
            }
        }

        /// <summary>
        /// Returns Object because the default branch hands back the RegistryItemViewModel argument
        /// itself, not a connection view model. Callers must check the runtime type before treating
        /// the result as a specific connection model. Each matching case passes both the registry
        /// model and the connection item to the view model's constructor. registryModel must be
        /// non-null, since its DataType is read directly.
        /// </summary>
        public static Object GetConnectionViewModel(RegistryItemViewModel registryModel, ConnectionRegistryItem connectionItem)
        {
            // The keys are the same fifteen DataType strings used by the binding overload above,
            // each mapped to the same view model class. Here, though, the models are built from
            // existing data through constructors instead of a binder.
            switch (registryModel.DataType)
            {
                case "Belverel.DataSync.Providers.MSSharePoint2010.SharePointDataSourceReader, Belverel.DataSync.Providers.MSSharePoint2010":
                    return new ConnectionSharePointViewModel(registryModel, connectionItem);

                case "Belverel.DataSync.ADProvider.ActiveDirectoryUsersDataSourceReader, Belverel.DataSync.ADProvider":
                    return new ConnectionActiveDirectoryViewModel(registryModel, connectionItem);

                case "Belverel.DataSync.ActiveDirectory.ActiveDirectoryDataSourceReader, Belverel.DataSync.ActiveDirectory":
                    return new ConnectionActiveDirectoryV2ViewModel(registryModel, connectionItem);

                case "Belverel.DataSync.Providers.SQL.SqlDataSourceReader, Belverel.DataSync.Providers":
                    return new ConnectionSQLServerViewModel(registryModel, connectionItem);

                case "Belverel.DataSync.Providers.SQLClient.SqlDataSourceReader, Belverel.DataSync.Providers":
                    return new ConnectionSQLClientServerViewModel(registryModel, connectionItem);

                case "Belverel.DataSync.Providers.SqlAzure.SqlAzureDataSourceReader, Belverel.DataSync.Providers.SqlAzure":
                    return new ConnectionSQLAzureViewModel(registryModel, connectionItem);

                case "Belverel.DataSync.Providers.Odbc.OdbcDataSourceReader, Belverel.DataSync.Providers":
                    return new ConnectionODBCDatabaseViewModel(registryModel, connectionItem);

                case "Belverel.DataSync.Providers.OleDb.OleDbDataSourceReader, Belverel.DataSync.Providers":
                    return new ConnectionOleDbDatabaseViewModel(registryModel, connectionItem);

                case "Belverel.DataSync.Providers.Podio.PodioItemsDataSourceReader, Belverel.DataSync.Providers.Podio":
                    return new ConnectionPodioViewModel(registryModel, connectionItem);

                case "Belverel.DataSync.Providers.OData.ODataDataSourceReader, Belverel.DataSync.Providers.OData":
                    return new ConnectionODataViewModel(registryModel, connectionItem);

                case "Belverel.DataSync.Providers.Ado.AdoDataSourceReader, Belverel.DataSync.Providers.Ado":
                    return new ConnectionADODatabaseViewModel(registryModel, connectionItem);

                case "Belverel.DataSync.Providers.WebStore.WebStoreDataSourceReader, Belverel.DataSync.Providers.WebStore":
                    return new ConnectionAppsViewModel(registryModel, connectionItem);

                case "Belverel.DataSync.Providers.MSCrm2011.MSCrmDataSourceReader, Belverel.DataSync.Providers.MSCrm2011":
                    return new ConnectionDynamics365ViewModel(registryModel, connectionItem);

                case "Belverel.DataSync.Providers.MSSharePointOnline.SharePointDataSourceReader, Belverel.DataSync.Providers.MSSharePointOnline":
                    return new ConnectionSharePointOnlineViewModel(registryModel, connectionItem);

                case "Belverel.DataSync.Providers.Salesforce.SalesforceDataSourceReader, Belverel.DataSync.Providers.Salesforce":
                    return new ConnectionSalesforceViewModel(registryModel, connectionItem);

                // Unknown types return the RegistryItemViewModel argument unchanged, and
                // connectionItem is not used on this path.
                default:
                    return registryModel;
            }
        }

        /// <summary>
        /// Reports whether a setting name looks like it holds a secret, by searching it for any of
        /// five fragments: ClientSecret, AccessToken, RefreshToken, Password or ConsumerKey. The
        /// fragment can appear anywhere in the name. For example, "SqlPassword" and
        /// "oauth_accesstoken" both give true, while "Token" alone gives false because it contains
        /// none of the full fragments. A null or empty name gives false.
        /// </summary>
        public static bool ShouldMaskValue(string name)
        {
            if (!string.IsNullOrEmpty(name))
            {
                // OrdinalIgnoreCase compares characters without regard to culture or case, so
                // "CLIENTSECRET" and "clientSecret" both match. IndexOf returning anything above
                // -1 means the fragment was found at some position, including at the very start.
                if (name.IndexOf("ClientSecret", StringComparison.OrdinalIgnoreCase) > -1)
                {
                    return true;
                }

                if (name.IndexOf("AccessToken", StringComparison.OrdinalIgnoreCase) > -1)
                {
                    return true;
                }

                if (name.IndexOf("RefreshToken", StringComparison.OrdinalIgnoreCase) > -1)
                {
                    return true;
                }

                if (name.IndexOf("Password", StringComparison.OrdinalIgnoreCase) > -1)
                {
                    return true;
                }

                if (name.IndexOf("ConsumerKey", StringComparison.OrdinalIgnoreCase) > -1)
                {
                    return true;
                }
            }

            // Reached only when the name is null or empty, or contains none of the five fragments.
            // The checks are independent, so the order they run in does not change the result.
            return false;
        }

    }
}
