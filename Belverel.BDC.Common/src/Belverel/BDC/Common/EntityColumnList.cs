/*
 * Holds entity columns in a bindable list, used for an entity's columns and identifiers and for a
 * method's return columns. CollectionBase's completion hooks raise ItemAdded, ItemDeleted,
 * ItemChanged or Reset through OnListChanged to any ListChanged subscriber. The static
 * UpdateEntityColumnNames copies display name, key, type name and title settings from one list's
 * columns into the matching columns of another. The sorting, searching and index members of
 * IBindingList throw NotSupportedException.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data.OleDb;
using System.Xml.Serialization;

namespace Belverel.BDC.Common
{
    #region EntityColumnCollection

    public class EntityColumnList : CollectionBase, IBindingList
    {
        /// <summary>
        /// Delegate behind ListChanged. It is null until a handler is added, so each raise is
        /// guarded.
        /// </summary>
        ListChangedEventHandler onListChanged;
        /// <summary>
        /// One Reset argument shared by every Clear; index -1 refers to no single row.
        /// </summary>
        ListChangedEventArgs resetEvent = new ListChangedEventArgs(ListChangedType.Reset, -1);

        public EntityColumnList()
        {
        }

        public EntityColumn this[int index]
        {
            get { return (EntityColumn) List[index]; }
            set { List[index] = value; }
        }


        /// <summary>
        /// Returns the index at which the column was appended.
        /// </summary>
        public int Add(EntityColumn value)
        {
            return List.Add(value);
        }

        public EntityColumn AddNew()
        {
            return (EntityColumn) ((IBindingList) this).AddNew();
        }

        /// <summary>
        /// Checking IndexOf first turns removal of a column that is not in the list (by Equals)
        /// into a no-op. Without it, CollectionBase would throw an ArgumentException.
        /// </summary>
        public void Remove(EntityColumn value)
        {
            if (List.IndexOf(value) != -1)
                List.Remove(value);
        }

        /// <summary>
        /// Runs synchronously after CollectionBase has changed the inner list, so handlers see the
        /// updated contents.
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
            // This is a reference comparison. Replacing a column with a different object is
            // reported as ItemChanged at that index.
            if (oldValue != newValue)
                OnListChanged(new ListChangedEventArgs(ListChangedType.ItemChanged, index));
        }


        /// <summary>
        /// Code in this assembly calls this after a column's own values change. IndexOf locates the
        /// column by Equals, and a column that is not in the list is reported at index -1.
        /// </summary>
        internal void EntityColumnChanged(EntityColumn c)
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
        /// Appends a new default EntityColumn with List.Add, so OnInsertComplete raises ItemAdded
        /// at the last index.
        /// </summary>
        object IBindingList.AddNew()
        {
            EntityColumn c = new EntityColumn();
            List.Add(c);
            return c;
        }

        #endregion

        #region Unsupported Properties

        /// <summary>
        /// Reading any of these throws. SupportsSorting returns false to tell binding code that
        /// there is no sort state.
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

        /// <summary>
        /// For every pair of columns with equal OriginalName, copies DisplayName, IsKey,
        /// SystemTypeName and IsTitle from source to dest unless the two are Equal. Columns present
        /// in only one list are left alone, and if dest has several columns with the same name,
        /// each one receives the values. The work grows with the product of the two list sizes.
        /// </summary>
        public static void UpdateEntityColumnNames(EntityColumnList source, EntityColumnList dest)
        {
            foreach (EntityColumn c in source)
            {
                foreach (EntityColumn d in dest)
                {
                    if (c.OriginalName == d.OriginalName)
                    {
                        if (!c.Equals(d))
                        {
                            d.DisplayName = c.DisplayName;
                            d.IsKey = c.IsKey;
                            d.SystemTypeName = c.SystemTypeName;
                            d.IsTitle = c.IsTitle;
                        }
                    }
                }
            }
        }
    }

    #endregion
}
