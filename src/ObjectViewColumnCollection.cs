/*
 * Keeps an ObjectView's columns in order and links each column added or inserted through its
 * methods to that view via SetObjectView. After changes made through its methods it raises
 * ColumnChanged, using the same Add/Remove/Refresh pattern as ObjectViewCollection. Columns are
 * found by PropertyName with a linear scan. ClearAutoGenerated removes only columns flagged
 * IsAutoGenerated and keeps hand-made ones. The obsolete CreateFromString turns a select list into
 * columns by matching fieldRegex repeatedly.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Text.RegularExpressions;

namespace ObjectViews
{
    /// <summary>
    /// Represents the list of columns of an ObjectView.
    /// </summary>
    public class ObjectViewColumnCollection : IList
    {
        /// <summary>
        /// The field group is one or more word runs joined by dots. After it, an optional " as"
        /// keyword, then whitespace and a word, gives the alias, and a trailing comma is consumed
        /// so the next match starts after it. IgnoreCase lets "AS" match as well.
        /// </summary>
        private static readonly Regex fieldRegex = new Regex(@"(?<field>(\w+[.]?)+(\w+)?)(\sas\b)?(\s(?<alias>\w+))?,?", RegexOptions.IgnoreCase|RegexOptions.Compiled);

        public event System.ComponentModel.CollectionChangeEventHandler ColumnChanged;

        private ArrayList innerList = new ArrayList(10);
        /// <summary>
        /// The owning view, handed to each column when it is added or inserted.
        /// </summary>
        private ObjectView objectView;

        public ObjectViewColumnCollection(ObjectView objectView)
        {
            this.objectView = objectView;
        }

        protected virtual void OnColumnChanged(CollectionChangeEventArgs e)
        {
            if (ColumnChanged != null)
            {
                ColumnChanged(this, e);
            }
        }

        protected virtual void OnColumnRemoved(ObjectViewColumn column)
        {
            OnColumnChanged(new CollectionChangeEventArgs(CollectionChangeAction.Remove, column));
        }

        protected virtual void OnColumnAdded(ObjectViewColumn column)
        {
            OnColumnChanged(new CollectionChangeEventArgs(CollectionChangeAction.Add, column));
        }

        protected virtual void OnColumnInserted(ObjectViewColumn column, int index)
        {
            OnColumnChanged(new CollectionChangeEventArgs(CollectionChangeAction.Add, column));
        }

        internal virtual void OnColumnChanged(ObjectViewColumn column)
        {
            OnColumnChanged(new CollectionChangeEventArgs(CollectionChangeAction.Remove, column));
            OnColumnChanged(new CollectionChangeEventArgs(CollectionChangeAction.Add, column));
        }

        protected virtual void OnCleared()
        {
            OnColumnChanged(new CollectionChangeEventArgs(CollectionChangeAction.Refresh, null));
        }

        public ObjectViewColumn this[string propertyName]
        {
            get
            {
                foreach (ObjectViewColumn col in innerList)
                {
                    // Returns the first column in list order with this PropertyName, or null if
                    // none matches.
                    if (col.PropertyName == propertyName)
                    {
                        return col;
                    }
                }
                return null;
            }
        }

        [Obsolete]
        public void CreateFromString(string selectList)
        {
            // For "Name, Address.City as City" this gives two matches: field Name with no alias,
            // and field Address.City with alias City. The space before Address cannot start a
            // field, so matching skips it.
            MatchCollection matches = fieldRegex.Matches(selectList);
            for (int x = 0; x < matches.Count; x++)
            {
                string name = matches[x].Groups["field"].Value;
                string alias = null;
                // Without an alias group, the column is built with a null alias.
                if (matches[x].Groups["alias"].Success)
                {
                    alias = matches[x].Groups["alias"].Value;
                }
                ObjectViewColumn column = new ObjectViewColumn(name, alias);
                Add(column);
            }
        }

        public ObjectViewColumn this[int index]
        {
            get
            {
                return (ObjectViewColumn) innerList[index];
            }
            set
            {
                // Assigning here neither links the column to the view nor raises an event. Add and
                // Insert do both.
                innerList[index] = value;
            }
        }

        public ObjectViewColumn Add(string propertyName)
        {
            return Add(new ObjectViewColumn(propertyName));
        }

        public ObjectViewColumn Add(string propertyName, string alias)
        {
            return Add(new ObjectViewColumn(propertyName, alias));
        }

        public ObjectViewColumn Add(string propertyName, string alias, bool isReadOnly)
        {
            return Add(new ObjectViewColumn(propertyName, alias, isReadOnly));
        }

        public ObjectViewColumn Add(ObjectViewColumn column)
        {
            innerList.Add(column);
            // Linked after being stored and before the event, so handlers see the column already
            // attached to its view.
            column.SetObjectView(objectView);
            OnColumnAdded(column);
            return column;
        }

        public void Remove(ObjectViewColumn column)
        {
            // The Remove event is raised even if the column was not in the list.
            innerList.Remove(column);
            OnColumnRemoved(column);
        }

        public void RemoveAt(int index)
        {
            // Removal goes by equality, so if the same column appears twice, the first occurrence
            // is removed, not necessarily the one at index.
            ObjectViewColumn column = this[index];
            Remove(column);
        }

        public void Insert(int index, ObjectViewColumn column)
        {
            innerList.Insert(index, column);
            column.SetObjectView(objectView);
            OnColumnInserted(column, index);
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

        public void ClearAutoGenerated()
        {
            // innerList.Clear does the job just fine, 
            // but we want to keep manually created columns if we've got.
            IList toBeDeleted = new ArrayList(Count);

            // Columns are collected first because Remove changes innerList, and changing it while
            // enumerating would make the loop throw.
            foreach (ObjectViewColumn column in innerList)
            {
                if (column.IsAutoGenerated)
                {
                    toBeDeleted.Add(column);
                }
            }

            foreach (ObjectViewColumn column in toBeDeleted)
            {
                Remove(column);
            }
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
                return (ObjectViewColumn) innerList[index];
            }
            set
            {
                innerList[index] = value;
            }
        }

        int IList.Add(object value)
        {
            if (!(value is ObjectViewColumn))
            {
                throw new ArgumentException("Can only add ObjectViewColumns.", "value");
            }
            Add((ObjectViewColumn) value);
            // Reports the first occurrence, which is earlier than the new end if the column was
            // already present.
            return IndexOf(value);
        }

        bool IList.Contains(object value)
        {
            return innerList.Contains(value);
        }

        void IList.Insert(int index, object value)
        {
            if (!(value is ObjectViewColumn))
            {
                throw new ArgumentException("Can only insert ObjectViewColumns.", "value");
            }
            Insert(index, (ObjectViewColumn) value);
        }

        void IList.Remove(object value)
        {
            if (!(value is ObjectViewColumn))
            {
                throw new ArgumentException("Invalid Type. Must be an ObjectViewColumn", "value");
            }
            ObjectViewColumn column = (ObjectViewColumn) value;
            Remove(column);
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
            // Enumerates innerList directly, so adding or removing columns during enumeration
            // makes the next MoveNext throw.
            return innerList.GetEnumerator();
        }
    }
}
