/*
 * Presents one source object and its key as a row of an ObjectView, reading and writing column
 * values by index or by name through the view's columns. Between BeginEdit and EndEdit, writes are
 * held in a per-row table keyed by column, where a sentinel marks columns not yet set. EndEdit
 * applies those values to the object, or re-keys the view's dictionary data source for a key
 * column, and then tells the view if anything changed. Child views are built on first request from
 * list-valued properties and then cached.
 */
using System;
using System.ComponentModel;

namespace ObjectViews 
{
    public class ObjectViewRow : IEditableObject, ICustomTypeDescriptor
    {
        private ObjectView objectView;

        /// <summary>
        /// Sentinel that differs from every real value, null included, so a column explicitly
        /// edited to null is not mistaken for an unedited column; with no Equals override,
        /// comparison is by reference to this one instance.
        /// </summary>
        private class Uninitialized 
        {
            private Uninitialized() {}
            public readonly static Uninitialized Value = new Uninitialized();
        }

        private object innerObject;
        private object innerKey;
        private bool isEdit;
        private bool isNew;

        /// <summary>
        /// Buffered edits keyed by column: filled with the sentinel by BeginEdit and emptied again
        /// by EndEdit and CancelEdit.
        /// </summary>
        private System.Collections.IDictionary newValues;
        /// <summary>
        /// Child views keyed by template Key; the Hashtable returns null for a missing key, which
        /// GetChildView reads as "not built yet".
        /// </summary>
        private System.Collections.IDictionary subListCache = new System.Collections.Hashtable();

        #region Public Interface Members
        public object this[int index]
        {
            get
            {
                return GetColumnValue(objectView.Columns[index]);
            }
	  
            set
            {
                SetColumnValue(objectView.Columns[index], value);
            }
        }

        public object this[string columnName]
        {
            get
            {
                return GetColumnValue(objectView.Columns[columnName]);
            }
	  
            set
            {
                SetColumnValue(objectView.Columns[columnName], value);
            }
        }

        public object InnerObject
        {
            get { return this.innerObject; } 
        }

        public object InnerKey 
        {
            get {return innerKey;}
        }

        public bool IsNew
        {
            get {return isNew;}
        }
        #endregion

        public ObjectViewRow(ObjectView objectView, object innerObject, object innerkey) : this(objectView, innerObject, innerkey, false) 
        {
        }

        public ObjectViewRow(ObjectView objectView, object innerObject, object innerkey, bool isNew) 
        {
            this.objectView = objectView;
            this.innerObject = innerObject;
            this.innerKey = innerkey;
            this.isNew = isNew;
            this.newValues = new System.Collections.Hashtable(objectView.Columns.Count);
        }

        /// <summary>
        /// While editing, a buffered non-sentinel value wins; otherwise a key column yields the
        /// row's key and any other column reads from the object. For example, after BeginEdit and
        /// row["Name"] = "x", reading "Name" gives "x" while the other columns still read from the
        /// object.
        /// </summary>
        internal object GetColumnValue(ObjectViewColumn column) 
        {
            if (isEdit && !Uninitialized.Value.Equals(newValues[column])) 
            {
                return (newValues[column]);
            }
            else 
            {
                if (column.IsKey)
                {
                    return innerKey;
                }
                else
                {
                    return column.GetValue(innerObject);
                }
            }
        }

        /// <summary>
        /// Reads the inner object's property named by the template Key and wraps it in a new child
        /// view; later calls return the cached view, even if the property has since started
        /// returning a different list.
        /// </summary>
        internal ObjectView GetChildView(ObjectView childObjectViewTemplate) 
        {
            if (subListCache[childObjectViewTemplate.Key]==null) 
            {
                System.Reflection.PropertyInfo pi = InnerObject.GetType().GetProperty(childObjectViewTemplate.Key);

                ObjectView childObjectView = new ChildObjectView(childObjectViewTemplate);

                // A property value that is not an IList leaves the data source null, an empty view,
                // rather than an error.
                System.Collections.IList list = pi.GetValue(InnerObject,null) as System.Collections.IList;
                if (list != null)
                    childObjectView.DataSource = list;
            
                subListCache[childObjectViewTemplate.Key] = childObjectView;
            }
          
            return (ObjectView)subListCache[childObjectViewTemplate.Key];
        }

        /// <summary>
        /// Outside an edit the value goes straight through, and for a key column it is written into
        /// the key object, which is not replaced. Inside an edit it is only buffered, so a key
        /// change becomes a re-key at EndEdit.
        /// </summary>
        internal void SetColumnValue(ObjectViewColumn column, object objectValue) 
        {
            if (isEdit) 
            {
                newValues[column] = objectValue;
            }
            else 
            {
                if (column.IsKey)
                {
                    column.SetValue(innerKey, objectValue);
                }
                else
                {
                    column.SetValue(innerObject, objectValue);
                }
            }
        }

        #region IEditableObject Members

        /// <summary>
        /// The guard matters because Add throws on a key already present, so a second BeginEdit
        /// without it would fail.
        /// </summary>
        public void BeginEdit() 
        {
            if (!this.isEdit) 
            {
                foreach (ObjectViewColumn column in objectView.Columns)
                {
                    newValues.Add(column, Uninitialized.Value);
                }

                this.isEdit = true;
            }
        }

        /// <summary>
        /// Only a row that is both new and being edited is dropped from the view; the buffer is
        /// cleared either way.
        /// </summary>
        public void CancelEdit() 
        {
            if (isEdit && isNew)
            {
                this.objectView.Remove(this);
            }

            newValues.Clear();
            this.isEdit = false;
        }

    
        public void EndEdit() 
        {
            if (isEdit) 
            {
                bool isChanged = false;

                // Hashtable enumeration order is not column order, so columns are applied in no
                // fixed order.
                foreach (System.Collections.DictionaryEntry newValue in newValues)
                {
                    if (!Uninitialized.Value.Equals(newValue.Value)) 
                    {
                        // Renaming a key rewrites the dictionary entry: an existing target key
                        // other than the row's own throws before anything is removed, so the old
                        // entry survives.
                        if (((ObjectViewColumn)newValue.Key).IsKey)
                        {
                            System.Collections.IDictionary d = this.objectView.DataSource as System.Collections.IDictionary;

                            // object.Equals copes with null keys, and "renaming" to the row's own
                            // key is allowed.
                            if (!object.Equals(newValue.Value, innerKey) && d.Contains(newValue.Value))
                            {
                                throw new InvalidOperationException("This Key exists in the DataSource");
                            }
                            else
                            {
                                // The entry is read before it is removed so the object survives
                                // the move; for example, renaming "a" to "b" stores the object
                                // held at "a" under "b".
                                object o = d[innerKey];
                                d.Remove(innerKey);
                                innerKey = newValue.Value;
                                d[innerKey]=o;
                            }
                        }
                        else
                        {
                            ((ObjectViewColumn)newValue.Key).SetValue(innerObject, newValue.Value);
                        }
                        isChanged = true;
                    }
                }
                // Flags are reset before OnRowChanged so that handlers see a committed,
                // no-longer-new row.
                this.isEdit = false;
                this.isNew = false;
                newValues.Clear();
        
                if (isChanged) 
                {
                    objectView.OnRowChanged(this);
                }
            }
        }

        #endregion

        #region ICustomTypeDescriptor Members

        /// <summary>
        /// Most descriptor members return null, so binding code gets its information only from the
        /// property descriptors.
        /// </summary>
        public TypeConverter GetConverter()
        {
            return null;
        }


        /// <summary>
        /// The overload with attributes returns an empty collection, while the parameterless one
        /// returns null.
        /// </summary>
        public EventDescriptorCollection GetEvents(Attribute[] attributes)
        {
            return new EventDescriptorCollection(null);
        }


        EventDescriptorCollection ICustomTypeDescriptor.GetEvents()
        {
            return null;
        }


        public string GetComponentName()
        {
            return null;
        }


        public object GetPropertyOwner(PropertyDescriptor pd)
        {
            return null;
        }


        public AttributeCollection GetAttributes()
        {
            return null;
        }


        /// <summary>
        /// Both overloads ignore any attribute filter and expose the view's column descriptors
        /// instead of the inner object's own properties.
        /// </summary>
        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            return this.objectView.GetPropertyDescriptors();
        }


        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
        {
            return this.objectView.GetPropertyDescriptors();
        }


        public object GetEditor(Type editorBaseType)
        {
            return null;
        }


        public PropertyDescriptor GetDefaultProperty()
        {
            return null;
        }


        public EventDescriptor GetDefaultEvent()
        {
            return null;
        }


        public string GetClassName()
        {
            return null;
        }
        #endregion
    }
}
