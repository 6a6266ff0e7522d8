/*
 * Holds the name, version, version-increment flag and template file name for a generated system
 * definition, filled either from fixed defaults or from an Entity. The Entity constructor chooses
 * a name and template by the entity's system type. Database entities get the data source name plus
 * "Instance" and the SQL Server template. All other entities take the text before the first dot of
 * the data source name and the web services template. IncrementVersion raises the last numeric
 * part of Version only while VersionIncrement is set.
 */
using System;
using System.Text.RegularExpressions;

namespace Belverel.BDC.Common
{
    public class SystemProperties
    {
        private string _Name;
        private string _Version;
        private bool _VersionIncrement;
        private string _SchemaTemplate;

        /// <summary>
        /// Gets or sets a value indicating whether [version increment].
        /// </summary>
        /// <value><c>true</c> if [version increment]; otherwise, <c>false</c>.</value>
        public bool VersionIncrement
        {
            get { return _VersionIncrement; }
            set { _VersionIncrement = value; }
        }


        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        public string Version
        {
            get { return _Version; }
            set { _Version = value; }
        }

        public string SchemaTemplate
        {
            get { return _SchemaTemplate; }
            set { _SchemaTemplate = value; }
        }

        /// <summary>
        /// For serialize object.
        /// </summary>
        public SystemProperties()
        {
            Version = "1.0.0.0";
            VersionIncrement = true;
        }

        public SystemProperties(Entity entity)
        {
            if (entity.SystemType == Entity.EntitySystemType.Database)
            {
                Name = entity.DatasourceName + "Instance";
                SchemaTemplate = "BDC_SQLServer_Template.txt";
            }
            else
            {
                // Split always returns at least one element, so index 0 exists even when the name
                // has no dot; e.g. "Orders.Service" gives the name "Orders", and "Orders" stays
                // "Orders".
                string[] dataSourceList = entity.DatasourceName.Split('.');

                string systemName = dataSourceList[0];

                Name = systemName;
                SchemaTemplate = "BDC_WebServices_Template.txt";
            }

            Version = "1.0.0.0";

            VersionIncrement = true;
        }

        public void IncrementVersion()
        {
            if (VersionIncrement)
            {
                string filters = @"(\d{1,4}.\d{1,4}.\d{1,4}.)(\d{1,4})";
                Regex oReg = new Regex(filters, RegexOptions.Singleline);

                var oMatch = oReg.Match(Version);

                if (oMatch.Success)
                {
                    Version = string.Format("{0}{1}", oMatch.Groups[1].Value, Convert.ToInt32(oMatch.Groups[2].Value) + 1);
                }
            }
        }
    }
}
