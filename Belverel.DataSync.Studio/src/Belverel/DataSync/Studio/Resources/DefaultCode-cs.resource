partial class DataSourceRowOverride : Belverel.DataSync.DynamicColumns.DataSourceRowInternal
{
    // Add dynamic columns here as properties, for example:
    // public string FullName { get { return string.Format("{0} {1}", FirstName, LastName); } }
}
