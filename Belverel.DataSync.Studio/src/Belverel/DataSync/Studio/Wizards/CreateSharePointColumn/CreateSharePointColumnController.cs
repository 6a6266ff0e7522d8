/*
 * Holds the state shared by the create-column wizard pages and performs the final creation. The
 * pages fill it in step by step: a connection, then the chosen SharePointList, then the column
 * name, type name and hidden flag. CreateColumn reads all of these, so it must be called only
 * after every one is set.
 */
using Belverel.DataSync.Providers.SharePoint;
using SharePointSchemaNavigator;
using System;

namespace Belverel.DataSync.Studio.Wizards.CreateSharePointColumn
{
    using Belverel.DataSync.Providers;

    public class CreateSharePointColumnController
    {
        private SharePointConnection _connection;
        private SharePointList _list;
        private SharePointSite _site;
        
        public string DataTypeName { get; set; }

        public string ColumnName { get; set; }

        public string ListName { get; set; }

        public bool Hidden { get; set; }

        /* Page Choice */
        public SharePointList List
        {
            get
            {
                return this._list;
            }
            set
            {
                this._list = value;
            }
        }

        public SharePointSite Site
        {
            get
            {
                return this._site;
            }
            set
            {
                this._site = value;
            }
        }

        public SharePointConnection Connection
        {
            get
            {
                return this._connection;
            }
            set
            {
                this._connection = value;
            }
        }

        public void CreateColumn()
        {
            SharePointUtility util = new SharePointUtility();
            // DataTypeName is turned into a Type by Type.GetType, so it must be a name that method
            // can resolve, such as "System.String". For an unknown name it passes null. List and
            // Connection must be non-null, or this line throws.
            util.CreateColumn(List.Url, Connection.Credentials, List.Id.ToString(), ColumnName, Type.GetType(DataTypeName), this.Hidden);
        }
    }
}
