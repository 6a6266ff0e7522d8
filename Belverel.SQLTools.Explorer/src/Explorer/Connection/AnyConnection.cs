/*
 * Holds a connection object and a connection kind for a Windows Forms control, both exposed as
 * plain read/write properties. The virtual UpdateDisplay does nothing, and GetConnection returns
 * null unless a subclass overrides it.
 */
using System.Windows.Forms;

namespace Belverel.SQLTools.Explorer.Connection
{
    class AnyConnection : UserControl
    {
        /// <summary>
        /// The explicit values fix each member's integer, so casting between int and ConnectionType
        /// maps 0 through 5 in this order.
        /// </summary>
        public enum ConnectionType
        {
            SQLServerNativeClient = 0,
            SQLServer = 1,
            MsAccess = 2,
            MySQL = 3,
            SQLite = 4,
            Postgres = 5
        }
        protected Common.SqlServerConnection _theConnection;
        protected ConnectionType _theConnectionType;

        public Common.SqlServerConnection TheConnection
        {
            get
            {
                return _theConnection;
            }
            set
            {
                _theConnection = value;
            }
        }

        public ConnectionType TheConnectionType
        {
            get
            {
                return _theConnectionType;
            }
            set
            {
                _theConnectionType = value;
            }
        }

        public AnyConnection()
        {

        }

        /// <summary>
        /// Only the connection is set, so TheConnectionType keeps its default,
        /// SQLServerNativeClient (0).
        /// </summary>
        public AnyConnection(Common.SqlServerConnection connection)
        {
            this.TheConnection = connection;
        }

        public virtual void UpdateDisplay()
        {
        }

        /// <summary>
        /// Callers of the base version get null and must handle it.
        /// </summary>
        public virtual Common.SqlServerConnection GetConnection()
        {
            return null;
        }
    }
}
