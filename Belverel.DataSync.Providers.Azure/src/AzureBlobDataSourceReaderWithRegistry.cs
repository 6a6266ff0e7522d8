/*
 * Exposes chosen settings of an Azure blob reader for designer-style editing, and every getter and
 * setter reads or writes the same-named member on _reader, so edits change that reader directly.
 * System.ComponentModel attributes group, label and describe the properties.
 */
using System.ComponentModel;

namespace Belverel.DataSync.Providers.Azure
{
    public class AzureBlobDataSourceReaderWithRegistry : DataReaderRegistryView<AzureBlobDataSourceReader>
    {
        /// <summary>
        /// Shown under the label Key rather than the property name.
        /// </summary>
        [Category("Connection.Library")]
        [Description("Key Name of the Item in the Connection Library")]
        [DisplayName("Key")]
        public string RegistryKey
        {
            get { return _reader.RegistryKey; }
            set { _reader.RegistryKey = value; }
        }

        /// <summary>
        /// ReadOnly(true) only stops designers such as a property grid from editing the value; code
        /// can still assign it through the setter.
        /// </summary>
        [Category("Connection")]
        [Description("The Azure Account Name")]
        [ReadOnly(true)]
        public string AccountName
        {
            get { return _reader.AccountName; }
            set { _reader.AccountName = value; }
        }

        [Browsable(false)]
        private string AccessKey
        {
            get { return _reader.AccessKey; }
            set { _reader.AccessKey = value; }
        }

        [Category("Container")]
        [Description("The Azure Bucket to Connect")]
        public string ContainerName
        {
            get { return _reader.ContainerName; }
            set { _reader.ContainerName = value; }
        }
    
        [Category("Settings")]
        [Description("Return the Path as Web Friendly with Forward Slashes.")]
        public bool WebFriendlyPaths
        {
            get { return _reader.WebFriendlyPaths; }
            set { _reader.WebFriendlyPaths = value; }
        }

        /// <summary>
        /// The reader is passed to the base constructor.
        /// </summary>
        public AzureBlobDataSourceReaderWithRegistry(AzureBlobDataSourceReader reader): base(reader)
        {
            
        }
    }
}
