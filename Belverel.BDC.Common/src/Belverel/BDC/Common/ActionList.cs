/*
 * Holds an entity's actions as a bindable list that numbers its items and tracks which one is the
 * default. Every insert, removal, replacement or clear made through CollectionBase ends in
 * OnListChanged. OnListChanged first rewrites each action's Position from its index and then
 * raises ListChanged to any subscriber. SetDefault changes the IsDefault flag directly on the
 * stored actions, so callers read Position and IsDefault from the Action objects themselves. The
 * sorting, searching and index members of IBindingList throw NotSupportedException.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data.OleDb;
using System.Xml.Serialization;


namespace Belverel.BDC.Common
{
    #region ActionList

    public class ActionList : CollectionBase, IBindingList
    {
        /// <summary>
        /// Delegate behind the ListChanged event. It stays null until a handler is added, so
        /// OnListChanged checks it before invoking.
        /// </summary>
        ListChangedEventHandler onListChanged;
        /// <summary>
        /// A single Reset argument is shared by every Clear. Its index of -1 means no single item
        /// is involved.
        /// </summary>
        ListChangedEventArgs resetEvent = new ListChangedEventArgs(ListChangedType.Reset, -1);

        public ActionList()
        {
        }

        public Action this[int index]
        {
            get { return (Action) List[index]; }
            set { List[index] = value; }
        }


        public int Add(Action value)
        {
            return List.Add(value);
        }

        public Action AddNew()
        {
            return (Action) ((IBindingList) this).AddNew();
        }

        /// <summary>
        /// The IndexOf check means an action that is not in the list (compared with Equals) is
        /// ignored. Without it, CollectionBase's Remove would throw an ArgumentException.
        /// </summary>
        public void Remove(Action value)
        {
            if (List.IndexOf(value) != -1)
                List.Remove(value);
        }

        /// <summary>
        /// Renumbering happens before handlers run, so a subscriber reacting to ItemAdded or
        /// ItemDeleted already sees positions that match the new order. For example, after the
        /// first of three actions is removed, the remaining two get Position 1 and 2.
        /// </summary>
        protected virtual void OnListChanged(ListChangedEventArgs ev)
        {
            ReIndexList();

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
            // This is a reference comparison. Storing the same instance again raises no event, and
            // so the list is not renumbered.
            if (oldValue != newValue)
                OnListChanged(new ListChangedEventArgs(ListChangedType.ItemChanged, index));
        }


        /// <summary>
        /// Code in this assembly calls this after an action's own values change, so bound views
        /// refresh that row. The row is found with IndexOf; an action that is not in the list is
        /// reported at index -1.
        /// </summary>
        internal void ActionChanged(Action c)
        {
            int index = List.IndexOf(c);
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
        /// Creates a default Action and appends it with List.Add. OnInsertComplete then raises
        /// ItemAdded, and renumbering gives the new action the last Position.
        /// </summary>
        object IBindingList.AddNew()
        {
            Action c = new Action();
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

        /// <summary>
        /// Positions are one-based, so index 0 gets Position 1. OnListChanged calls this after
        /// every change, and it is public so callers can renumber after rearranging actions in
        /// other ways.
        /// </summary>
        public void ReIndexList()
        {
            for (int i = 0; i < List.Count; i++)
            {
                this[i].Position = i + 1;
            }
        }

        /// <summary>
        /// Each action's flag is set from its Equals comparison with the argument, so one call both
        /// marks the new default and clears the old one. An argument equal to none of the actions
        /// leaves no action marked as default.
        /// </summary>
        public void SetDefault(Action action)
        {
            for (int i = 0; i < List.Count; i++)
            {
                this[i].IsDefault = this[i].Equals(action);
            }
        }
    }

    #endregion
}
