using System;
using System.Collections;
using System.ComponentModel;
using System.Data.OleDb;
using System.Xml.Serialization;

namespace Belverel.BDC.Common
{
    #region MethodCollection

    /// <summary>
    /// Bindable list of the catalog methods of an entity, with the same event rules as the other lists.
    /// </summary>
    public class MethodList : CollectionBase, IBindingList
    {
        ListChangedEventHandler onListChanged;
        ListChangedEventArgs resetEvent = new ListChangedEventArgs(ListChangedType.Reset, -1);

        public MethodList()
        {
        }

        public Method this[int index]
        {
            get { return (Method) List[index]; }
            set { List[index] = value; }
        }


        public int Add(Method value)
        {
            return List.Add(value);
        }

        public Method AddNew()
        {
            return (Method) ((IBindingList) this).AddNew();
        }

        public void Remove(Method value)
        {
            // Removing an item that is not in the list is a no-op.
            if (List.IndexOf(value) != -1)
                List.Remove(value);
        }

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
            // This is a reference comparison. Replacing an item with a different object is
            // reported as ItemChanged at that index.
            if (oldValue != newValue)
                OnListChanged(new ListChangedEventArgs(ListChangedType.ItemChanged, index));
        }




        #region IBindingList

        #region Unsupported Properties

        bool IBindingList.AllowEdit
        {
            get { return true; }
        }

        bool IBindingList.AllowNew
        {
            // AddNew still works in code; this flag only tells binding controls not to offer new
            // rows.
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

        object IBindingList.AddNew()
        {
            Method c = new Method();
            List.Add(c);
            return c;
        }

        #endregion

        #region Unsupported Properties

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
