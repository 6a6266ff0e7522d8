using System.Collections.Generic;
using System.ComponentModel;
using Belverel.DataSync.Interfaces;
using Belverel.DataSync.Providers.FileTable.Interfaces;

namespace Belverel.DataSync.Providers.FileTable.Handlers.Xml
{
    /// <summary>
    /// Layout of an XML table file: a root element holding one element per row, each row holding
    /// one child element per column. The settings round-trip under the "XmlFileOptions." names.
    /// </summary>
    public class XmlFileOptions : ITableConfiguration
    {
        [Description("The name of the document element.")]
        public string RootElementName { get; set; } = "Rows";

        [Description("The name of the element of each row.")]
        public string RowElementName { get; set; } = "Row";

        [Description("The date format written for DateTime columns.")]
        public string DateTimeFormat { get; set; } = "yyyy-MM-ddTHH:mm:ss";

        public List<ProviderParameter> GetInitializationParameters(IDataSourceSecurityService securityService)
        {
            return new List<ProviderParameter>
            {
                new ProviderParameter("XmlFileOptions.RootElementName", RootElementName),
                new ProviderParameter("XmlFileOptions.RowElementName", RowElementName),
                new ProviderParameter("XmlFileOptions.DateTimeFormat", DateTimeFormat)
            };
        }

        public void Initialize(List<ProviderParameter> parameters)
        {
            foreach (var item in parameters)
            {
                switch (item.Name)
                {
                    case "XmlFileOptions.RootElementName":
                        RootElementName = item.Value;
                        break;
                    case "XmlFileOptions.RowElementName":
                        RowElementName = item.Value;
                        break;
                    case "XmlFileOptions.DateTimeFormat":
                        DateTimeFormat = item.Value;
                        break;
                }
            }
        }

        public void InitializeFromRegistry(List<ProviderParameter> parameters)
        {
            //Not used
        }

        public List<ProviderParameter> GetRegistryInitializationParameters(IDataSourceSecurityService securityService)
        {
            return new List<ProviderParameter>();
        }
    }
}
