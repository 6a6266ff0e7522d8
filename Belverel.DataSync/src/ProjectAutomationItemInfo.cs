/*
 * Describes one item being written during synchronisation: its target name, the compare item, the
 * column values and an identity object.
 */
using Belverel.DataSync.Engine;
using System.Collections.Generic;

namespace Belverel.DataSync
{
    public class ProjectAutomationItemInfo
    {
        private string _target;

        private DataCompareItemInvariant _item;

        private Dictionary<string, object> _data;

        private object _identity;

        public string Target
        {
            get
            {
                return this._target;
            }
            set
            {
                this._target = value;
            }
        }

        public DataCompareItemInvariant Item
        {
            get
            {
                return this._item;
            }
            set
            {
                this._item = value;
            }
        }

        public Dictionary<string, object> Data
        {
            get
            {
                return this._data;
            }
            set
            {
                this._data = value;
            }
        }

        /// <summary>
        /// Typed as object, so callers must know the concrete identity type the target produced
        /// before casting it.
        /// </summary>
        public object Identity
        {
            get
            {
                return this._identity;
            }
            set
            {
                this._identity = value;
            }
        }

        public ProjectAutomationItemInfo()
        {
        }
    }
}
