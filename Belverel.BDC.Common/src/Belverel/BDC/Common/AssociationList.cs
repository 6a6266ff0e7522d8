/*
 * Keeps associations in a bindable list that reports each change through ListChanged.
 * CollectionBase's completion hooks turn inserts, removals, replacements and clears into
 * ItemAdded, ItemDeleted, ItemChanged and Reset notifications. OnListChanged forwards these to any
 * subscriber. Associations carry no position, so unlike the action list nothing is renumbered. The
 * sorting, searching and index members of IBindingList throw NotSupportedException.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data.OleDb;
using System.Xml.Serialization;

namespace Belverel.BDC.Common
{
    #region AssociationList

    public class AssociationList : CollectionBase, IBindingList
    {
        /// <summary>
        /// Delegate behind ListChanged. It is null when there are no subscribers, so each raise is
        /// guarded.
        /// </summary>
        ListChangedEventHandler onListChanged;
        /// <summary>
        /// Reused for every Clear; the index of -1 refers to no single row.
        /// </summary>
        ListChangedEventArgs resetEvent = new ListChangedEventArgs(ListChangedType.Reset, -1);

        public AssociationList()
        {
        }

        public Association this[int index]
        {
            get { return (Association) List[index]; }
            set { List[index] = value; }
        }


        /// <summary>
        /// Returns the index at which the association was appended.
        /// </summary>
        public int Add(Association value)
        {
            return List.Add(value);
        }

        public Association AddNew()
        {
            return (Association) ((IBindingList) this).AddNew();
        }

        /// <summary>
        /// Checking IndexOf first means that removing an association not in the list (by Equals)
        /// does nothing. Otherwise CollectionBase would throw an ArgumentException.
        /// </summary>
        public void Remove(Association value)
        {
            if (List.IndexOf(value) != -1)
                List.Remove(value);
        }

        /// <summary>
        /// Runs synchronously on the caller's thread, after CollectionBase has already changed the
        /// inner list, so handlers see the new contents.
        /// </summary>
        protected virtual void OnListChanged(ListChangedEventArgs ev)
        {
            if (onListChanged != null)
                onListChanged(this, ev);
        }

        protected override void OnClearComplete()
        {
            OnListChanged(resetEvent);
        }

        protected override void OnInsertComplete(int index, object value)
        {
            OnListChanged(new ListChangedEventArgs(ListChangedType.ItemAdded, index));
        }

        protected override void OnRemoveComplete(Int32 index, Object value)
        {
            OnListChanged(new ListChangedEventArgs(ListChangedType.ItemDeleted, index));
        }

        protected override void OnSetComplete(int index, object oldValue, object newValue)
        {
            // Compares references, so putting the same instance back raises no event. A
            // replacement is reported as ItemChanged.
            if (oldValue != newValue)
                OnListChanged(new ListChangedEventArgs(ListChangedType.ItemChanged, index));
        }


        /// <summary>
        /// Code in this assembly calls this when an association's own values change, so bound rows
        /// refresh. The row is located with IndexOf, and an association that is not in the list
        /// yields index -1.
        /// </summary>
        internal void AssociationChanged(Association c)
        {
            int index = List.IndexOf(c);
            OnListChanged(new ListChangedEventArgs(ListChangedType.ItemChanged, index));
        }

        #region IBindingList

        #region Unsupported Properties

        /// <summary>
        /// Binding controls read these flags. Edits, removals and change notification are reported
        /// as available; new rows, searching and sorting are not.
        /// </summary>
        bool IBindingList.AllowEdit
        {
            get { return true; }
        }

        bool IBindingList.AllowNew
        {
            get { return false; }
        }

        bool IBindingList.AllowRemove
        {
            get { return true; }
        }

        bool IBindingList.SupportsChangeNotification
        {
            get { return true; }
        }

        bool IBindingList.SupportsSearching
        {
            get { return false; }
        }

        bool IBindingList.SupportsSorting
        {
            get { return false; }
        }

        #endregion

        #region Events

        public event ListChangedEventHandler ListChanged
        {
            add { onListChanged += value; }
            remove { onListChanged -= value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Appends a new default Association with List.Add, so the insert hook raises ItemAdded at
        /// the last index.
        /// </summary>
        object IBindingList.AddNew()
        {
            Association c = new Association();
            List.Add(c);
            return c;
        }

        #endregion

        #region Unsupported Properties

        /// <summary>
        /// Reading any of these throws. SupportsSorting returns false to tell binding code that no
        /// sort state exists.
        /// </summary>
        bool IBindingList.IsSorted
        {
            get { throw new NotSupportedException(); }
        }

        ListSortDirection IBindingList.SortDirection
        {
            get { throw new NotSupportedException(); }
        }

        PropertyDescriptor IBindingList.SortProperty
        {
            get { throw new NotSupportedException(); }
        }

        #endregion

        #region Unsupported Methods

        void IBindingList.AddIndex(PropertyDescriptor property)
        {
            throw new NotSupportedException();
        }

        void IBindingList.ApplySort(PropertyDescriptor property, ListSortDirection direction)
        {
            throw new NotSupportedException();
        }

        int IBindingList.Find(PropertyDescriptor property, object key)
        {
            throw new NotSupportedException();
        }

        void IBindingList.RemoveIndex(PropertyDescriptor property)
        {
            throw new NotSupportedException();
        }

        void IBindingList.RemoveSort()
        {
            throw new NotSupportedException();
        }

        #endregion

        #endregion
    }

    #endregion
}
