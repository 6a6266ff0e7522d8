namespace Belverel.DataSync.Providers.Salesforce
{
    /// <summary>
    /// SOQL statements the reader builds for an object.
    /// </summary>
    class SalesforceQueryBuilderConfiguration
    {
        /// <summary>
        /// Latest modification time of any record of the object, returned as the column LastChanged.
        /// </summary>
        public static string LastChangedQuery(string objectName)
        {
            return string.Format("SELECT MAX(LastModifiedDate) LastChanged FROM {0}", objectName);
        }
    }
}
