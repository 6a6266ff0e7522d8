/*
 * Base user control for a connection settings panel. It holds a schema provider and a connection
 * type in protected fields that subclasses can reach directly. Its three virtual members do
 * nothing or return null until a subclass overrides them.
 */
using System.Windows.Forms;
using DatabaseSchema.SqlSchemaNavigator;

namespace Belverel.BDC.Studio.Connection {
    internal class AnyConnection : UserControl {
        protected ISqlSchemaProvider _theConnection;
        protected ConnectionType _theConnectionType;

        public enum ConnectionType {
            SQLServerNativeClient,
            SQLServer,
            MsAccess,
            MySQL
        }

        public ISqlSchemaProvider TheConnection {
            get {
                return _theConnection;
            }
            set {
                _theConnection = value;
            }
        }

        public ConnectionType TheConnectionType {
            get {
                return _theConnectionType;
            }
            set {
                _theConnectionType = value;
            }
        }

        public AnyConnection() {
        }

        public AnyConnection(ISqlSchemaProvider connection) {
            TheConnection = connection;
        }

        public virtual void UpdateDisplay()
        {
        }

        /// <summary>
        /// Returns null here, so any caller working through the base type must cope with a null
        /// connection unless a subclass supplies one.
        /// </summary>
        public virtual ConnectionObject GetConnection()
        {
            return null;
        }

        public virtual Belverel.BDC.Common.LobConnection GetLobConnection()
        {
            return null;
        }
    }
}
