/*
 * Opens the SQL query tool using stored settings for the provider type, connection string, query
 * and script. It loads the type named by the type-name setting, creates an instance through
 * reflection (including non-public constructors), and calls that instance's
 * GetAdoDbProviderFactory with the connection string to get the factory for the tool. If any of
 * this throws a SystemException, the tool opens instead with a plain AdoDbProviderFactory built
 * from the connection string. When that string is null or empty, the tool opens with no factory.
 * Either way the result is Success.
 */
using System;
using System.Reflection;
using Belverel.DataSync.Providers.Ado;
using Belverel.DataSync.Studio.Actions;

internal sealed class SqlQueryToolAction : ActionBase
{
    private string _typeName;
    private string _providerName;
    private string _connectionString;
    private string _queryText;
    /// <summary>
    /// The script settings start empty rather than null, unlike the type, provider, connection and
    /// query strings.
    /// </summary>
    private string _scriptFolder = string.Empty;
    private string _scriptFilter = string.Empty;
    private string _scriptExtension = string.Empty;
    private int _timeoutSeconds = 30;

    public string GetTypeName()
    {
        return _typeName;
    }

    public void SetTypeName(string value)
    {
        _typeName = value;
    }

    public string GetProviderName()
    {
        return _providerName;
    }

    public void SetProviderName(string value)
    {
        _providerName = value;
    }

    public string GetConnectionString()
    {
        return _connectionString;
    }

    public void SetConnectionString(string value)
    {
        _connectionString = value;
    }

    public string GetQueryText()
    {
        return _queryText;
    }

    public void SetQueryText(string value)
    {
        _queryText = value;
    }

    public string GetScriptFolder()
    {
        return _scriptFolder;
    }

    public void SetScriptFolder(string value)
    {
        _scriptFolder = value;
    }

    public string GetScriptFilter()
    {
        return _scriptFilter;
    }

    public void SetScriptFilter(string value)
    {
        _scriptFilter = value;
    }

    public string GetScriptExtension()
    {
        return _scriptExtension;
    }

    public void SetScriptExtension(string value)
    {
        _scriptExtension = value;
    }

    public int GetTimeoutSeconds()
    {
        return _timeoutSeconds;
    }

    public void SetTimeoutSeconds(int value)
    {
        _timeoutSeconds = value;
    }

    public override ActionResult2 Execute(IUIContext context)
    {
        if (this.GetConnectionString() == "SqlDataProvider" || this.GetConnectionString() == "AdoDataProvider")
            this.SetScriptExtension("Microsoft.Data.SqlClient");

        try
        {
            ProviderCatalog.GetProvidersByGroup();
            // Passing true for throwOnError makes a missing type name, or one that cannot be
            // loaded, throw, which sends control to the fallback in the catch block.
            var providerType = Type.GetType(this.GetTypeName(), true);
            // CreateInstance runs the parameterless constructor; for constructors the member-name
            // argument is ignored.
            var instance = providerType.InvokeMember(providerType.Name, BindingFlags.CreateInstance | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public, null, null, null, System.Globalization.CultureInfo.CurrentCulture);
            // The 'as' cast gives null instead of throwing when the method returns some other
            // type, so the tool can receive a null factory on this path too.
            var dbFactory = providerType.InvokeMember("GetAdoDbProviderFactory", BindingFlags.InvokeMethod | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public, null, instance, new object[] { this.GetConnectionString() }, System.Globalization.CultureInfo.CurrentCulture) as AdoDbProviderFactory;

            context.DisplaySqlQueryTool(dbFactory, this.GetQueryText(), this.GetScriptFolder(), this.GetScriptFilter(), this.GetScriptExtension());
        }
        catch (SystemException)
        {
            context.DisplaySqlQueryTool(String.IsNullOrEmpty(this.GetConnectionString()) ? null : new AdoDbProviderFactory(this.GetConnectionString()), this.GetQueryText(), this.GetScriptFolder(), this.GetScriptFilter(), this.GetScriptExtension());
        }
        return ActionResult2.Success;
    }
}
