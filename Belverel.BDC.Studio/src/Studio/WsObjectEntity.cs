/*
 * Wraps a System.Type, supplied to the constructor and kept in the settable TheObject property.
 */
using System;

namespace Belverel.BDC.Studio
{
    internal class WsObjectEntity
    {
        private System.Type _theObject;

        public System.Type TheObject
        {
            get { return _theObject; }
            set { _theObject = value; }
        }

        #region Constructors

        public WsObjectEntity(System.Type theObject)
        {
            TheObject = theObject;
        }

        #endregion
    }
}
