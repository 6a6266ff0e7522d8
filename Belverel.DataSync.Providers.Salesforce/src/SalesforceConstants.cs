/*
 * Field, header and JSON key names plus the read batch size shared by Salesforce code.
 */
namespace Belverel.DataSync.Providers.Salesforce
{
    class SalesforceConstants
    {
        public const string FIELD_ID = "Id";
        public const int READ_BATCHSIZE = 100;
        public const string API_HEADER_INFO = "Sforce-Limit-Info";
        public const string RECORDS = "records";
        public const string NEXT_RECORDS = "nextRecordsUrl";
    }
}
