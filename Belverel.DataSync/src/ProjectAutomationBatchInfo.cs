/*
 * Carries one batch of compare items together with the target name and a list of column-value
 * dictionaries. Items and Data are independent lists, and nothing in the class ties an entry of
 * one to the entry at the same index in the other.
 */
using Belverel.DataSync.Engine;
using System.Collections.Generic;

namespace Belverel.DataSync
{
    public class ProjectAutomationBatchInfo
    {
        private string _target;

        private IList<DataCompareItemInvariant> _items;

        private IList<Dictionary<string, object>> _data;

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

        public IList<DataCompareItemInvariant> Items
        {
            get
            {
                return this._items;
            }
            set
            {
                this._items = value;
            }
        }

        public IList<Dictionary<string, object>> Data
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

        public ProjectAutomationBatchInfo()
        {
        }
    }
}
