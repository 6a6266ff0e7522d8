/*
 * Plain settings holder describing a group of connections: a group name, images for the group and
 * for its connections, and two flags. The constructor sets nothing, so GroupName starts null, both
 * flags start false and both images start at the enum's default value.
 */
namespace Belverel.DataSync
{
    public class RegistryConnectionInfo
    {
        /// <summary>
        /// Fixed group-label strings offered as ready values; nothing in this class checks that
        /// GroupName equals one of them.
        /// </summary>
        public const string DATABASE_CONNECTIONS = "Database Connections";
        public const string SHAREPOINT_CONNECTIONS = "SharePoint Connections";
        public const string DYNAMICS_365_CONNECTIONS = "Dynamics 365 Connections";
        public const string OUVVI_CONNECTIONS = "Ouvvi Connections";
        public const string AWS_CONNECTIONS = "AWS Connections";
        public const string AZURE_CONNECTIONS = "Azure Connections";
        public const string SALESFORCE_CONNECTIONS = "Salesforce Connections";
        public const string AD_CONNECTIONS = "Active Directory Connections";
        public const string ODATA_CONNECTIONS = "OData Connections";

        private string _groupName;
        private RegistryImageEnum _connectionGroupImage;
        private RegistryImageEnum _connectionImage;
        /// <summary>
        /// Both flags are stored and returned exactly as given; this class attaches no behaviour to
        /// either of them.
        /// </summary>
        private bool _queryTool;
        private bool _canShowRegistryView;

        public RegistryConnectionInfo()
        {
        }

        public string GroupName
        {
            get => _groupName;
            set => _groupName = value;
        }

        public RegistryImageEnum ConnectionGroupImage
        {
            get => _connectionGroupImage;
            set => _connectionGroupImage = value;
        }

        public RegistryImageEnum ConnectionImage
        {
            get => _connectionImage;
            set => _connectionImage = value;
        }

        public bool QueryTool
        {
            get => _queryTool;
            set => _queryTool = value;
        }

        public bool CanShowRegistryView
        {
            get => _canShowRegistryView;
            set => _canShowRegistryView = value;
        }
    }
}
