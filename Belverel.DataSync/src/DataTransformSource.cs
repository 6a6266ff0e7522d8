namespace Belverel.DataSync
{
    using System.Xml.Serialization;
    using System.Collections.Generic;
    using Belverel.DataSync.Interfaces;

    /// <summary>
    /// DataTransformSource
    /// </summary>
    public class DataTransformSource
    {
        /// <summary>
        /// There is no default value, so Settings and Reader are null until a caller assigns them.
        /// </summary>
        private Dictionary<string, string> settingsField;
        private IDataSourceReader readerField;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataTransformSource"/> class.
        /// </summary>
        public DataTransformSource()
        {
        }

        /// <summary>
        /// Gets or sets the settings.
        /// </summary>
        /// <value>The settings.</value>
        public Dictionary<string, string> Settings
        {
            get
            {
                return this.settingsField;
            }
            set
            {
                this.settingsField = value;
            }
        }

        /// <summary>
        /// The reader that supplies data for this source.
        /// </summary>
        public IDataSourceReader Reader
        {
            get
            {
                return this.readerField;
            }
            set
            {
                this.readerField = value;
            }
        }
    }
}
