/*
 * Keeps an ordered list of Property objects and reports each change through the IBindingList
 * ListChanged event so bound controls can refresh. CollectionBase calls the On...Complete hooks
 * after each insert, removal, replacement or clear, and each hook turns that into a
 * ListChangedEventArgs passed to OnListChanged. PropertyChanged lets code in the same assembly
 * report an edit made inside an item. Editing, removal and change notification are advertised;
 * searching and sorting are not, and their members throw NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace Belverel.BDC.Common
{


    public class PropertyList : CollectionBase, IBindingList
    {
        /// <summary>
        /// Backing delegate for the ListChanged event; it is null while no handler is attached,
        /// which OnListChanged checks before invoking.
        /// </summary>
        private ListChangedEventHandler onListChanged = null;

        /// <summary>
        /// One shared Reset argument with index -1, reused for every clear because it carries no
        /// per-call data.
        /// </summary>
        private ListChangedEventArgs resetEvent =
         new ListChangedEventArgs(ListChangedType.Reset, -1);

        public PropertyList()
        {

        }

        public Property this[int index]
        {
            get { return (Property)List[index]; }
            set { List[index] = value; }
        }

        /// <summary>
        /// Linear scan returning the first Property whose Name equals name under ordinal,
        /// case-sensitive comparison, or null when none matches.
        /// </summary>
        public Property this[string name]
        {
            get
            {
                foreach (Property p in List)
                {
                    if (p.Name == name)
                    {
                        return p;
                    }

                }

                return null;

            }
        }

        public int Add(Property value)
        {
            return List.Add(value);
        }

        /// <summary>
        /// Goes through the explicit interface AddNew, so the new item is inserted with List.Add
        /// and raises ItemAdded like any other insert.
        /// </summary>
        public Property AddNew()
        {
            return (Property)((IBindingList)this).AddNew();
        }

        public void Remove(Property value)
        {
            List.Remove(value);
        }


        // Raises the ListChanged event.
        protected virtual void OnListChanged(ListChangedEventArgs ev)
        {
            if (onListChanged != null)
            {
                onListChanged(this, ev);
            }
        }
        
        protected override void OnClearComplete()
        {
            OnListChanged(resetEvent);
        }

        protected override void OnInsertComplete(int index, object value)
        {
            OnListChanged(new ListChangedEventArgs(
             ListChangedType.ItemAdded, index));
        }

        protected override void OnRemoveComplete(int index, object value)
        {
            OnListChanged(new ListChangedEventArgs(
             ListChangedType.ItemDeleted, index));
        }

        //This method is called by the set accessor of the Item property.   
        protected override void OnSetComplete(int index, object oldValue,
         object newValue)
        {
            // Compares references, so writing the same instance back into a slot raises no event,
            // while an equal but different instance still raises ItemChanged.
            if (oldValue != newValue)
            {
                OnListChanged(new ListChangedEventArgs(
                 ListChangedType.ItemChanged, index));
            }
        }

        internal void PropertyChanged(Property c)
        {
            // IndexOf gives -1 for an item not in the list, and that -1 is then passed on as the
            // event's index.
            int itemIndex = List.IndexOf(c);
            OnListChanged(new ListChangedEventArgs(
                 ListChangedType.ItemChanged, itemIndex));
        }

        // IBindingList methods and properties.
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

        public event ListChangedEventHandler ListChanged
        {
            add { onListChanged += value; }
            remove { onListChanged -= value; }
        }

        /// <summary>
        /// Creates an empty Property with its parameterless constructor and returns it after
        /// adding; the insert hook raises ItemAdded.
        /// </summary>
        object IBindingList.AddNew()
        {
            Property p = new Property();
            this.List.Add(p);
            return p;
        }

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
    }


}
