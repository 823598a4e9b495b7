/*
 * Holds ObjectViews in an ArrayList and raises the ColumnChanged event after each add, insert,
 * removal or clear made through its methods. Add and Insert report Add, removals report Remove,
 * Clear reports one Refresh with a null element, and a change to a single view is reported as
 * Remove followed by Add. Writes through either indexer replace the item without raising an event.
 * Lookup by key is a linear scan, and nothing here rejects duplicate keys.
 */
using System;
using System.Collections;
using System.ComponentModel;

namespace ObjectViews
{
    /// <summary>
    /// Represents a list of ObjectViews. Each object in this list must have a unique Key.
    /// </summary>
    public class ObjectViewCollection : IList
    {
        /// <summary>
        /// Starts with room for two views and grows as needed.
        /// </summary>
        private ArrayList innerList = new ArrayList(2);

        public ObjectViewCollection()
        {
            
        }

        /// <summary>
        /// Raised only after innerList has been changed, so handlers see the new contents.
        /// </summary>
        public event CollectionChangeEventHandler ColumnChanged;

        protected virtual void OnObjectViewChanged(CollectionChangeEventArgs e)
        {
            if (ColumnChanged != null)
            {
                ColumnChanged(this, e);
            }
        }

        protected virtual void OnObjectViewRemoved(ObjectView objectView)
        {
            OnObjectViewChanged(new CollectionChangeEventArgs(CollectionChangeAction.Remove, objectView));
        }

        protected virtual void OnObjectViewAdded(ObjectView objectView)
        {
            OnObjectViewChanged(new CollectionChangeEventArgs(CollectionChangeAction.Add, objectView));
        }

        /// <summary>
        /// The index is not passed on, so handlers cannot tell an insert from an append.
        /// </summary>
        protected virtual void OnObjectViewInserted(ObjectView objectView, int index)
        {
            OnObjectViewChanged(new CollectionChangeEventArgs(CollectionChangeAction.Add, objectView));
        }

        /// <summary>
        /// Reports an in-place change as Remove then Add of the same view, so a handler that
        /// mirrors the list drops and re-adds it.
        /// </summary>
        internal virtual void OnObjectViewChanged(ObjectView objectView)
        {
            OnObjectViewChanged(new CollectionChangeEventArgs(CollectionChangeAction.Remove, objectView));
            OnObjectViewChanged(new CollectionChangeEventArgs(CollectionChangeAction.Add, objectView));
        }

        protected virtual void OnCleared()
        {
            // Refresh with a null element tells handlers to rebuild from the whole list instead of
            // handling one item.
            OnObjectViewChanged(new CollectionChangeEventArgs(CollectionChangeAction.Refresh, null));
        }

        public ObjectView this[string key]
        {
            get
            {
                foreach (ObjectView ov in innerList)
                {
                    // Returns the first view in list order whose Key matches. With duplicate keys
                    // the later views are never found here, and when nothing matches the result is
                    // null.
                    if (ov.Key == key)
                    {
                        return ov;
                    }
                }
                return null;
            }
        }

        public ObjectView this[int index]
        {
            get
            {
                return (ObjectView) innerList[index];
            }
            set
            {
                // Replacing an item this way raises no event.
                innerList[index] = value;
            }
        }

        public ObjectView Add(ObjectView objectView)
        {
            innerList.Add(objectView);
            OnObjectViewAdded(objectView);
            return objectView;
        }

        public void Remove(ObjectView objectView)
        {
            // ArrayList.Remove does nothing if the view is absent, but the Remove event is raised
            // anyway.
            innerList.Remove(objectView);
            OnObjectViewRemoved(objectView);
        }

        public void RemoveAt(int index)
        {
            // An out-of-range index throws from ArrayList before anything changes. Removal then
            // goes by equality and takes the first occurrence. For example, with [A, B, A],
            // RemoveAt(2) removes the A at index 0.
            ObjectView view = this[index];
            Remove(view);
        }

        public void Insert(int index, ObjectView objectView)
        {
            innerList.Insert(index, objectView);
            OnObjectViewInserted(objectView, index);
        }

        public int IndexOf(object value)
        {
            return innerList.IndexOf(value);
        }

        public void Clear()
        {
            innerList.Clear();
            OnCleared();
        }

        public int Count
        {
            get
            {
                return innerList.Count;
            }
        }

        object IList.this[int index]
        {
            get
            {
                return (ObjectView) innerList[index];
            }
            set
            {
                innerList[index] = value;
            }
        }

        int IList.Add(object value)
        {
            if (!(value is ObjectView))
            {
                throw new ArgumentException("Can only add ObjectViews.", "value");
            }
            Add((ObjectView) value);
            // IndexOf gives the first occurrence. If the view was already in the list, this
            // reports the earlier position, not the one just appended.
            return IndexOf(value);
        }

        bool IList.Contains(object value)
        {
            return innerList.Contains(value);
        }

        void IList.Insert(int index, object value)
        {
            if (!(value is ObjectView))
            {
                throw new ArgumentException("Can only insert ObjectViews.", "value");
            }
            Insert(index, (ObjectView) value);
        }

        void IList.Remove(object value)
        {
            if (!(value is ObjectView))
            {
                throw new ArgumentException("Invalid Type. Must be an ObjectView", "value");
            }
            ObjectView view = (ObjectView) value;
            Remove(view);
        }

        bool IList.IsReadOnly
        {
            get
            {
                return false;
            }
        }

        bool IList.IsFixedSize
        {
            get
            {
                return false;
            }
        }

        void ICollection.CopyTo(Array array, int index)
        {
            innerList.CopyTo(array, index);
        }

        object ICollection.SyncRoot
        {
            get
            {
                // Locking on this object guards the inner list itself.
                return innerList.SyncRoot;
            }
        }

        bool ICollection.IsSynchronized
        {
            get
            {
                return innerList.IsSynchronized;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            // Enumerates innerList directly, so changing the collection during enumeration makes
            // the next MoveNext throw.
            return innerList.GetEnumerator();
        }
    }
}
