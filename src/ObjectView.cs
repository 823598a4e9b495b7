/*
 * Presents any IList or IDictionary of objects as a bindable table. ObjectView wraps each element
 * in an ObjectViewRow and exposes its Columns, plus one entry per child view, as
 * PropertyDescriptors through ITypedList, so data binding sees the configured columns instead of
 * the objects' own properties. Assigning DataSource picks a list or dictionary strategy. Every
 * add, remove or clear then goes through that strategy to the underlying collection, then to the
 * rows list, and ends with a ListChanged event. Columns come from manual additions, from KeyType,
 * or from reflection over Type when AutoGenerateColumns is on; generation waits while BeginInit is
 * pending. ChildObjectView forwards its schema to a shared template view, and
 * ColumnPropertyDescriptor converts values between binding clients and column types.
 */
using System;
using System.Collections;
using System.Reflection;
using System.ComponentModel;
using System.Globalization;
using System.ComponentModel.Design.Serialization;

namespace ObjectViews
{
    /// <summary>
    /// ObjectView gives a spreadsheet like (tabular) view on any collection of objects.
    /// </summary>
    [Designer(typeof(ObjectViews.Design.ObjectViewDesigner)), TypeConverter(typeof(ObjectView.ObjectViewTypeConverter))]
    public class ObjectView : Component, ISupportInitialize, IBindingList, IList, ICollection, IEnumerable, ITypedList, ICloneable
    {

        /// <summary>
        /// Gets or sets the .NET type of the objects. The 
        /// columns will be generated based on the properties of this type.
        /// </summary>
        [DefaultValue(null), TypeConverter(typeof(ObjectViews.Design.TypeTypeConverter)), Category("Data")]
        public virtual Type Type
        {
            get { return type; }
            set
            {
                // Type objects are compared by reference, so assigning the current type again
                // skips InitializeType and leaves the columns untouched.
                if (value != type)
                {
                    type = value;
                    // InitializeType calls ClearAutoGenerated on Columns. It then regenerates
                    // columns from the new type only when AutoGenerateColumns is true and no
                    // BeginInit is pending.
                    InitializeType();
                }
            }
        }

        /// <summary>
        /// Gets or sets the .NET type of the key of objects. Used for sorting or 
        /// binary search.
        /// </summary>
        [DefaultValue(null), Category("Data"), TypeConverter(typeof(ObjectViews.Design.TypeTypeConverter))]
        public virtual Type KeyType
        {
            get { return keyType; }
            set
            {
                // Each assignment of a different non-null type appends one more column named after
                // the type. A column added for an earlier key type is not removed here.
                if (value != keyType)
                {
                    keyType = value;
                    if (keyType != null)
                    {
                        // The column's alias is also keyType.Name, so the key column appears to
                        // binding clients under the type's short name, for example "Int32" for
                        // typeof(int).
                        ObjectViewColumn column = new ObjectViewColumn(keyType.Name, keyType.Name, false, true, true);
                        columns.Add(column);
                    }
                }
            }
        }

        /// <summary>
        /// Determines whether the columns are automatically generated based
        /// on properties of the <see cref="Type" />
        /// </summary>
        [DefaultValue(false), Category("Data")]
        public bool AutoGenerateColumns
        {
            get { return autoGenerateColumns; }
            set
            {
                autoGenerateColumns = value;
                InitializeType();
            }
        }

        /// <summary>
        /// Gets the columns in this ObjectView. The columns may be automatically 
        /// generated based on the .NET properties of the <see cref="Type" />. 
        /// They may also have been added manually. Manually added columns may 
        /// override automatically generated ones.
        /// </summary>
        [Category("Data"), DesignerSerializationVisibility(DesignerSerializationVisibility.Content), Editor(typeof(ObjectViews.Design.ObjectViewColumnCollectionEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public virtual ObjectViewColumnCollection Columns
        {
            get { return columns; }
        }

        /// <summary>
        /// Gets or sets the DataSource for this ObjectView. The DataSource may be 
        /// an <c>IList</c> Type or <c>IDictionary</c> type collection. Every time an <c>ObjectView</c> 
        /// is binded to a new <c>DataSource</c> all the <c>ObjectViewRows</c> are recreated.
        /// </summary>
        [Browsable(false)]
        public System.Collections.ICollection DataSource
        {
            get { return dataSource; }
            set
            {
                // GetInterfaces lists every interface the runtime type implements, inherited ones
                // included. Only the non-generic IDictionary and IList are matched, by exact type.
                Type dictionaryInterface = null;
                Type listInterface = null;
                Type[] interfaces = value.GetType().GetInterfaces();
                foreach (Type interf in interfaces)
                {
                    if (interf == typeof (IDictionary))
                        dictionaryInterface = interf;
                    else if (interf == typeof (IList))
                        listInterface = interf;
                }

                // Only a source implementing neither interface is rejected. The old DataSource,
                // strategy and rows are kept in that case, because nothing has been assigned yet.
                if (dictionaryInterface == null && listInterface == null)
                    throw new NotSupportedException("The Collection assigned to Datasource must implement IList or IDictionary Interface");

                // Assigned before the strategy is created, because both strategies read
                // objectview.dataSource directly rather than keeping their own reference.
                dataSource = value;

                // When a type implements both interfaces, the dictionary strategy wins, so rows
                // get keys. For example, a Hashtable gets DictionaryStrategy and an ArrayList gets
                // ListStrategy.
                if (dictionaryInterface != null)
                    colStrategy = new DictionaryStrategy(this);
                else
                    colStrategy = new ListStrategy(this);

                // CreateRows clears the current rows and rebuilds one row per element, so any
                // earlier sort order in rows is lost.
                colStrategy.CreateRows();

                // A Reset with index -1 tells bound controls to re-read the whole list rather than
                // one item.
                OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
            }
        }

        /// <summary>
        /// Gets the <c>ObjectViewRows</c> in this <c>ObjectView</c>
        /// that provide an <i>abstraction</i> for the <c>DataSource</c>
        /// of this <c>ObjectView</c>. <c>ObjectViewRows</c> complement 
        /// with the <c>Columns</c> to build a tabular view on a collection
        /// of objects.
        /// </summary>
        [Browsable(false)]
        public ObjectViewRowCollection Rows
        {
            get { return rows; }
        }


        [DefaultValue(true), Category("Data")]
        public bool AllowNew
        {
            get { return allowNew; }
            set { allowNew = value; }
        }

        [DefaultValue(true), Category("Data")]
        public bool AllowEdit
        {
            get { return allowEdit; }
            set { allowEdit = value; }
        }

        [DefaultValue(true), Category("Data")]
        public bool AllowRemove
        {
            get { return allowRemove; }
            set { allowRemove = value; }
        }

        [DefaultValue(true), Category("Data")]
        public bool SupportsSorting
        {
            get { return supportsSorting; }
            set { supportsSorting = value; }
        }

        [DefaultValue(true), Category("Data")]
        public bool SupportsSearching
        {
            get { return supportsSearching; }
            set { supportsSearching = value; }
        }
        #region row events
        /// <summary>
        /// Occurs before a new row is being added. You can put code to execute here, or specify the
        /// Key and Instance in the InstanceEventArgs. If you don't specify an Instance, one will be created
        /// using the default constructor (with no arguments). To set the Key as well use InstanceEventArgs.Key.
        /// </summary>
        public event NewInstanceEventHandler RowAdding;

        /// <summary>
        /// Internal and virtual so that ChildObjectView can redirect the event to its template's
        /// handlers.
        /// </summary>
        internal virtual void OnRowAdding(InstanceEventArgs e)
        {
            if (RowAdding != null)
                RowAdding(this, e);
        }

        /// <summary>
        /// Occurs after a row has been deleted from the collection. The Instance property 
        /// of the InstanceEventArgs parameter will be set to the Instance object that has just been
        /// removed from the collection.
        /// </summary>
        public event RemovedInstanceEventHandler RowRemoved;

        internal virtual void OnRowRemoved(InstanceEventArgs e)
        {
            if (RowRemoved != null)
                RowRemoved(this, e);
        }

        #endregion

        [Category("Data"), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public virtual ObjectViewCollection ChildViews
        {
            get { return childViews; }
        }

        /// <summary>
        /// Key is the name GetListName reports, and the name under which a child view's
        /// ChildViewPropertyDescriptor is created and looked up in ChildViews.
        /// </summary>
        internal virtual string Key
        {
            get { return key; }
            set { key = value; }
        }

        /// <summary>
        /// Returns collection of ObjectViewRow
        /// </summary>
        private ObjectViewRowCollection rows = new ObjectViewRowCollection();
        /// <summary>
        /// Replaced by the constructor's DataSource assignment. Afterwards it always holds a
        /// collection that implements IList or IDictionary.
        /// </summary>
        private System.Collections.ICollection dataSource = new System.Collections.ArrayList();
        private bool allowNew = true;
        private bool allowEdit = true;
        private bool allowRemove = true;
        private bool supportsSorting = true;
        private bool supportsSearching = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="ObjectView" /> class.
        /// </summary>
        public ObjectView()
        {
            // Columns must exist before DataSource is assigned. Assigning DataSource also sets
            // colStrategy, which RemoveAt, Clear, AddNew and Refresh depend on.
            columns = new ObjectViewColumnCollection(this);
            DataSource = new System.Collections.ArrayList();
            // Forwards column additions and removals as PropertyDescriptorAdded and
            // PropertyDescriptorDeleted ListChanged events through ColumnsColumnChanged.
            columns.ColumnChanged += new CollectionChangeEventHandler(ColumnsColumnChanged);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ObjectView" /> class.
        /// </summary>
        /// <param name="type">Type of the objects in the view</param>
        public ObjectView(Type type)
            : this()
        {
            // Goes through the Type setter, so Key becomes the type name. Because
            // AutoGenerateColumns defaults to false, no columns are generated until it is switched
            // on.
            this.Type = type;
        }

        [Obsolete]
        public ObjectView CreateChildObjectView(string collectionProperty, Type childType)
        {
            // Only a public property of Type whose declared type implements IList qualifies. Any
            // other name ends in the ArgumentException below.
            PropertyInfo prop = this.Type.GetProperty(collectionProperty);
            if (prop != null && typeof(IList).IsAssignableFrom(prop.PropertyType))
            {
                ObjectView childView = new ObjectView(childType);
                // The child view's Key is the property name. GetPropertyDescriptors names the
                // child's descriptor after it, and ChildViews lookups use it.
                childView.Key = collectionProperty;
                childView.AutoGenerateColumns = this.AutoGenerateColumns;
                // Added before the event is raised, because GetPropertyDescriptors builds the
                // descriptor for collectionProperty from ChildViews.
                childViews.Add(childView);
                // signal list change
                OnListChanged(new ListChangedEventArgs(ListChangedType.PropertyDescriptorAdded, GetPropertyDescriptors()[collectionProperty]));
                return childView;
            }
            else
                throw new ArgumentException(String.Format("Can't create a child ObjectView for the property {0}.", collectionProperty));
        }

        public ObjectView GetChildObjectView(string propertyName)
        {
            return childViews[propertyName];
        }

        /// <summary>
        /// The alias is resolved through GetPropertyDescriptorFromAlias, so an unknown alias throws
        /// ArgumentException instead of returning -1.
        /// </summary>
        public int Find(string propertyAlias, object value)
        {
            PropertyDescriptor prop = GetPropertyDescriptorFromAlias(propertyAlias);
            return Find(prop, value);
        }

        /// <summary>
        /// Builds a detached DataTable snapshot with one DataColumn per descriptor, child-view
        /// descriptors included, and one DataRow per current row in the view's present order.
        /// </summary>
        public System.Data.DataTable CreateDataTable(string tableName)
        {
            PropertyDescriptorCollection propDescCollection = GetPropertyDescriptors();

            // Maps each PropertyDescriptor to its DataColumn, so the fill loop can address columns
            // by descriptor instead of by name.
            Hashtable fromDataPropertyToDataColumn = new Hashtable(propDescCollection.Count);

            System.Data.DataTable table = new System.Data.DataTable(tableName);

            foreach (PropertyDescriptor prop in propDescCollection)
            {
                // A ColumnPropertyDescriptor's name is the column alias. A child-view descriptor
                // produces a column of type ObjectView.
                System.Data.DataColumn column = new System.Data.DataColumn(prop.Name, prop.PropertyType);
                table.Columns.Add(column);
                fromDataPropertyToDataColumn[prop] = column;
            }

            foreach (ObjectViewRow row in Rows)
            {
                System.Data.DataRow newRow = table.NewRow();
                foreach (PropertyDescriptor prop in propDescCollection)
                {
                    // Values are read through the descriptors, so a null column value arrives as
                    // DBNull.Value from ColumnPropertyDescriptor.GetValue.
                    newRow[(System.Data.DataColumn)fromDataPropertyToDataColumn[prop]] = prop.GetValue(row);
                }
                table.Rows.Add(newRow);
            }
            // AcceptChanges marks every filled row as Unchanged, so the table starts with no
            // pending additions.
            table.AcceptChanges();
            return table;
        }

        #region internals
        /// <summary>
        /// Generates and returns a PropertyDescriptorCollection based on the Columns
        /// in this ObjectView.
        /// </summary>
        /// <remarks><b>Used internally.</b></remarks>
        /// <returns>PropertyDescriptors for the columns in this ObjectView.</returns>
        internal PropertyDescriptorCollection GetPropertyDescriptors()
        {
            // Descriptors follow the order of Columns, and child-view descriptors are appended
            // after them. With three columns and one child view, the collection has four entries.
            PropertyDescriptor[] properties = new PropertyDescriptor[Columns.Count];
            int count;
            for (count = 0; count < Columns.Count; count++)
                properties[count] = Columns[count].GetPropertyDescriptor();

            PropertyDescriptorCollection props = new PropertyDescriptorCollection(properties);
            // One ChildViewPropertyDescriptor is created per child view, named by that child's
            // Key.
            foreach (ObjectView child in ChildViews)
                props.Add(new ChildViewPropertyDescriptor(child.Key, this));
            return props;
        }

        internal void OnRowChanged(ObjectViewRow row)
        {
            // IndexOf is evaluated at event time, so after ApplySort the reported index is the
            // row's sorted position.
            OnListChanged(new ListChangedEventArgs(ListChangedType.ItemChanged, this.rows.IndexOf(row)));
        }
        #endregion
        #region private
        private void InitializeType()
        {
            this.Columns.ClearAutoGenerated();
            // Key is set only once. A later change of Type keeps the first type's name as Key.
            if (Key == null && this.Type != null)
                Key = Type.Name;

            // During BeginInit/EndInit generation is skipped, and EndInit calls this method again
            // to generate once all properties are set.
            if (this.Type != null && this.AutoGenerateColumns && !this.IsInitializing)
                GenerateColumnsFromType();

        }

        private void GenerateColumnsFromType()
        {
            // Only public instance properties are considered; static and non-public ones never
            // become columns.
            PropertyInfo[] properties = this.Type.GetProperties(BindingFlags.Instance | BindingFlags.Public);
            // Properties whose type implements ICollection, such as arrays or lists, are left out.
            // They are candidates for child views rather than scalar columns.
            foreach (PropertyInfo prop in properties)
                if (!typeof(ICollection).IsAssignableFrom(prop.PropertyType))
                    this.Columns.Add(new ObjectViewColumn(prop.Name, null, false, true, false));
        }

        private ObjectView GetChildObjectViewFromListAccessors(PropertyDescriptor[] propertyDescriptors)
        {
            // Descends one level per accessor, matching each accessor's name against ChildViews of
            // the current view. For accessors [Orders, Lines], it returns
            // this.ChildViews["Orders"].ChildViews["Lines"].
            ObjectView view = this;
            foreach (PropertyDescriptor prop in propertyDescriptors)
            {
                view = view.ChildViews[prop.Name];
            }
            return view;
        }

        private PropertyDescriptor GetPropertyDescriptorFromAlias(string propertyAlias)
        {
            // Lookup is by descriptor name, which for columns is the alias rather than the
            // underlying property name.
            PropertyDescriptor prop = GetPropertyDescriptors()[propertyAlias];
            if (prop != null)
                return prop;
            else
                throw new ArgumentException("Non-existing propertyAlias: " + propertyAlias);

        }
        #endregion

        #region IList Members

        [Browsable(false)]
        public bool IsReadOnly
        {
            // True only when editing, adding and removing are all disallowed. Any single allowed
            // operation makes the view writable.
            get { return !this.allowEdit && !this.allowNew && !this.allowRemove; }
        }

        [Browsable(false)]
        public ObjectViewRow this[int index]
        {
            // Returns the row wrapper, not the underlying object. The object is reached through
            // the row.
            get { return rows[index]; }
            // Rows cannot be replaced by index. Changes go through AddNew, AddItem, RemoveAt,
            // Remove or Clear.
            set { throw new NotSupportedException("The indexer property is read-only."); }
        }

        object System.Collections.IList.this[int index]
        {
            get { return this[index]; }
            set { throw new NotSupportedException("The indexer property is read-only."); }
        }


        public void RemoveAt(int index)
        {
            // Reads the row before removal so its object and key can still be passed to the
            // strategy and the RowRemoved event.
            ObjectViewRow row = rows[index];
            // The underlying collection is changed first. A list source removes by object and a
            // dictionary source by key, so each strategy uses only one of the two arguments.
            this.colStrategy.Remove(row.InnerObject, row.InnerKey);
            rows.RemoveAt(index);
            InstanceEventArgs args = new InstanceEventArgs(this.Type, this.KeyType);
            args.Instance = row.InnerObject;
            // RowRemoved fires after both the underlying collection and the rows list no longer
            // contain the item.
            this.OnRowRemoved(args);
            // Reports the old index. Removing index 2 of 5 rows leaves 4 rows, and the event
            // carries 2.
            OnListChanged(new ListChangedEventArgs(ListChangedType.ItemDeleted, index));
        }

        public void Insert(int index, object value)
        {
            throw new NotSupportedException("Inserting new rows is not supported.");
        }

        public void Remove(object value)
        {
            // A value that is not an ObjectViewRow is passed to IndexOf as null. A row not in this
            // view ends in the ArgumentException below.
            int index = rows.IndexOf(value as ObjectViewRow);
            if (index > -1)
                RemoveAt(index);
            else
                throw new ArgumentException("The row to delete was not found in the ObjectView.");

        }

        public bool Contains(object value)
        {
            ObjectViewRow row = value as ObjectViewRow;
            return (row != null && rows.IndexOf(row) > -1);
        }

        public void Clear()
        {
            // Both the rows and the underlying collection are emptied. No RowRemoved events are
            // raised, only a single Reset.
            this.rows.Clear();
            this.colStrategy.Clear();
            OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        public int IndexOf(object value)
        {
            ObjectViewRow row = value as ObjectViewRow;
            if (row != null)
                return rows.IndexOf(row);
            else return -1;
        }

        /// <summary>
        /// Rebuilds rows from the current contents of the data source, for use after the collection
        /// was changed without going through this view. The sort fields are not touched.
        /// </summary>
        public void Refresh()
        {
            this.colStrategy.CreateRows();
            OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        
        /// <summary>
        /// Adding goes through AddNew or AddItem instead, which both require AllowNew.
        /// </summary>
        public int Add(object value)
        {
            throw new NotSupportedException("Not yet supported.");
        }

        /// <summary>
        /// Adds a new item to the IList
        /// </summary>
        /// <param name="newItem"></param>
        [Obsolete("This method may change name or move but will be available in some form.")]
        public void AddItem(object newItem)
        {
            // AllowNew is checked before the type check, so a disallowed add fails with
            // InvalidOperationException whatever the item is.
            if (!this.AllowNew)
                throw new InvalidOperationException("Unable to add. AllowNew = false.");

            // Requires the exact runtime type. An instance of a subclass of Type is rejected.
            if (newItem.GetType() != this.Type)
                throw new ArgumentException(String.Format("Can't add value of type {0} to a list of type {1}.", newItem.GetType().FullName, this.Type.FullName));

            ObjectViewRow row = new ObjectViewRow(this, newItem, null, true);
            // No key is passed. List sources ignore it; a dictionary throws, before any row is added.
            this.colStrategy.Add(newItem, null);
            rows.Add(row);
            OnListChanged(new ListChangedEventArgs(ListChangedType.ItemAdded, rows.Count - 1));
        }

        [Browsable(false)]
        public bool IsFixedSize
        {
            // Fixed size only when both adding and removing are disallowed. AllowEdit does not
            // affect it.
            get { return !allowNew && !allowRemove; }
        }
        #endregion

        #region IEnumerable Members
        #region ICollection Members
        [Browsable(false)]
        public bool IsSynchronized
        {
            get { return false; }
        }

        [Browsable(false)]
        public int Count
        {
            get
            {
                // Guards the call made by the DataSource setter in the constructor path, where
                // rows is read through the strategy.
                if (rows == null)
                    return 0;
                else
                    return rows.Count;
            }
        }

        public void CopyTo(System.Array array, int index)
        {
            rows.CopyTo(array, index);
        }

        [Browsable(false)]
        public object SyncRoot
        {
            get { return null; }
        }
        #endregion
        public IEnumerator GetEnumerator()
        {
            return rows.GetEnumerator();
        }

        #endregion

        #region IBindingList Members

        /// <summary>
        /// Occurs when the list changes or an item in the list changes.
        /// </summary>
        public event ListChangedEventHandler ListChanged;


        /// <summary>
        /// Protected and virtual so derived views can observe or reroute change notifications.
        /// Every mutation in this class funnels through here.
        /// </summary>
        protected virtual void OnListChanged(ListChangedEventArgs e)
        {
            if (ListChanged != null)
                ListChanged(this, e);
        }

        [Browsable(false)]
        public bool SupportsChangeNotification
        {
            get { return true; }
        }

        public object AddNew()
        {
            if (allowNew)
            {

                // The event args carry Type and KeyType, so a RowAdding handler knows what
                // instance and key to supply.
                InstanceEventArgs args = new InstanceEventArgs(this.Type, this.KeyType);

                // Handlers run before any object is created. A handler may set Instance and Key,
                // or throw to cancel the add.
                OnRowAdding(args);

                object newInstance = args.Instance;
                object newKey = args.Key;
                
                // Without a handler-supplied instance, Type must have a public parameterless
                // constructor, or Activator throws.
                if (newInstance == null)
                    newInstance = Activator.CreateInstance(Type);
               
                // A key is generated only when KeyType is set and the handler gave none. For
                // KeyType int, the default key is 0, so a second such add into a dictionary source
                // fails on the duplicate key.
                if (KeyType != null && newKey == null)
                    newKey = Activator.CreateInstance(KeyType);

                ObjectViewRow row = new ObjectViewRow(this, newInstance, newKey, true);
                // The instance and key go into the underlying collection before the row is added
                // to the view, so a collection that refuses them leaves the view unchanged.
                this.colStrategy.Add(newInstance, newKey);
                rows.Add(row);
                OnListChanged(new ListChangedEventArgs(ListChangedType.ItemAdded, rows.Count - 1));
                return row;
            }

            throw new NotSupportedException("This ObjectView is doesn't allow adding new rows.");
        }

        [Browsable(false)]
        public PropertyDescriptor SortProperty
        {
            get { return sortProperty; }
        }

        [Browsable(false)]
        public bool IsSorted
        {
            get { return isSorted; }
        }

        private PropertyDescriptor sortProperty;
        private bool isSorted;
        private ListSortDirection sortDirection;

        [Browsable(false)]
        public ListSortDirection SortDirection
        {
            get { return sortDirection; }
        }

        /// <summary>
        /// Sorts the rows list in place. The underlying collection keeps its own order.
        /// </summary>
        public void ApplySort(PropertyDescriptor property, ListSortDirection direction)
        {
            if (this.supportsSorting)
            {
                this.sortProperty = property;
                this.sortDirection = direction;
                // The direction is stored before sorting so that a later Find with the same
                // property can binary-search with a comparer of the same direction.
                this.rows.Sort(new ObjectViewComparer(property, direction));
                isSorted = true;
                OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
            }
            else
                throw new InvalidOperationException("Sorting is not supported.");
        }

        /// <summary>
        /// Resolves the alias to a descriptor first, so an unknown alias throws ArgumentException
        /// before any sort state changes.
        /// </summary>
        public void ApplySort(string propertyAlias, ListSortDirection direction)
        {
            PropertyDescriptor prop = this.GetPropertyDescriptorFromAlias(propertyAlias);
            ApplySort(prop, direction);
        }

        /// <summary>
        /// Clears only the recorded sort state. Rows stay in their sorted order until Refresh or a
        /// new DataSource rebuilds them.
        /// </summary>
        public void RemoveSort()
        {
            sortProperty = null;
            isSorted = false;
            OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        /// <summary>
        /// Returns the index of the first row whose property value compares equal to key, or -1
        /// when none does.
        /// </summary>
        public int Find(PropertyDescriptor property, object key)
        {
            ObjectViewComparer comp = new ObjectViewComparer(property, this.sortDirection);
            // Binary search is used only for the current sort property, whose order the rows
            // already follow.
            if (property.Equals(this.sortProperty))
                return this.rows.BinarySearch(key, comp);
            else
            {
                // For any other property, the search is a linear scan in row order using the same
                // comparer on each row's descriptor value.
                for (int i = 0; i < this.rows.Count; i++)
                {
                    if (comp.Compare(key, property.GetValue(this.rows[i])) == 0)
                        return i;
                }
                return -1;
            }

        }

        public void AddIndex(PropertyDescriptor property)
        {
            throw new NotSupportedException("Adding an index is not supported.");
        }

        public void RemoveIndex(PropertyDescriptor property)
        {
            throw new NotSupportedException("Removing an index is not supported.");
        }

        bool IBindingList.AllowNew
        {
            get { return this.AllowNew; }
        }

        bool IBindingList.AllowEdit
        {
            get { return this.AllowEdit; }
        }

        bool IBindingList.AllowRemove
        {
            get { return this.AllowRemove; }
        }

        bool IBindingList.SupportsSorting
        {
            get { return SupportsSorting; }
        }

        bool IBindingList.SupportsSearching
        {
            get { return this.SupportsSearching; }
        }

        #endregion



        #region ITypedList Members

        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
        {
            // With no accessors, the descriptors describe this view's own rows. Otherwise they
            // describe the child view the accessors lead to.
            if (listAccessors == null || listAccessors.Length == 0)
                return GetPropertyDescriptors();
            else
            {
                // Nested binding such as a master-detail grid passes the path of child-view
                // descriptors. The matching child reports its own schema.
                ObjectView listView = GetChildObjectViewFromListAccessors(listAccessors);
                if (listView != null)
                    return listView.GetItemProperties(null);
                else
                    return new PropertyDescriptorCollection(null);

            }

        }

        /// <summary>
        /// Mirrors GetItemProperties. The list name is the Key of the view reached by the
        /// accessors, or of this view when there are none.
        /// </summary>
        public string GetListName(PropertyDescriptor[] listAccessors)
        {
            if (listAccessors == null || listAccessors.Length == 0)
                return this.Key;
            else
            {
                ObjectView listView = GetChildObjectViewFromListAccessors(listAccessors);
                if (listView != null)
                    return listView.Key;
                else
                    return String.Empty;

            }
        }

        #endregion

        #region ICloneable Members

        /// <summary>
        /// Copies configuration, not data. The clone is built with the default empty ArrayList
        /// DataSource, so it has no rows.
        /// </summary>
        public object Clone()
        {
            // AutoGenerateColumns is not copied and stays false, so the clone's columns come only
            // from the loop below.
            ObjectView view = new ObjectView(this.Type);
            view.AllowNew = this.allowNew;
            view.AllowEdit = this.allowEdit;
            view.AllowRemove = this.AllowRemove;
            view.Key = this.Key;
            view.SupportsSearching = this.supportsSearching;
            view.SupportsSorting = this.supportsSorting;
            // The same column objects are added to the clone's collection, so both views share
            // column instances.
            foreach (ObjectViewColumn col in this.Columns)
                view.Columns.Add(col);
            // copy delegates
            view.RowAdding += this.RowAdding;
            // Handlers attached to this view are also attached to the clone. A later subscription
            // to either view does not affect the other.
            view.RowRemoved += this.RowRemoved;
            view.ListChanged += this.ListChanged;
            return view;
        }

        #endregion

        /// <summary>
        /// A custom type converter to support code serialization
        /// </summary>
        public class ObjectViewTypeConverter : TypeConverter
        {
            /// <summary>
            /// Announcing InstanceDescriptor support lets the designer's code serializer ask
            /// ConvertTo how to recreate the view.
            /// </summary>
            public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
            {
                if (destinationType == typeof(InstanceDescriptor))
                    return true;

                return base.CanConvertTo(context, destinationType);
            }

            public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
            {
                if (destinationType == typeof(InstanceDescriptor))
                {
                    if (!(value is ObjectView))
                        throw new ArgumentException("Can only convert ObjectViews.", "value");

                    ObjectView view = (ObjectView)value;
                    // Selects the ObjectView(Type) constructor, so generated code recreates the
                    // view with its Type. Other settings are serialized as separate property
                    // assignments.
                    ConstructorInfo info = typeof(ObjectView).GetConstructor(new Type[] { typeof(Type) });

                    // True marks the descriptor as complete.
                    return new InstanceDescriptor(info, new object[] { view.Type }, true);
                }

                return base.ConvertTo(context, culture, value, destinationType);
            }
        }
        private void ColumnsColumnChanged(object sender, System.ComponentModel.CollectionChangeEventArgs e)
        {
            // Column additions and removals become schema-change notifications with index -1.
            // Other collection actions raise nothing.
            switch (e.Action)
            {
                case CollectionChangeAction.Add:
                    OnListChanged(new System.ComponentModel.ListChangedEventArgs(ListChangedType.PropertyDescriptorAdded, -1));
                    break;
                case CollectionChangeAction.Remove:
                    OnListChanged(new System.ComponentModel.ListChangedEventArgs(ListChangedType.PropertyDescriptorDeleted, -1));
                    break;
            }
        }

        /// <summary>
        /// Set by the DataSource setter, and replaced whenever a new source is assigned. All
        /// changes to the underlying collection go through it.
        /// </summary>
        private ICollectionStrategy colStrategy;

        #region collection strategies
        /// <summary>
        /// Treats the source as an IList. Row keys are always null and the key arguments are
        /// ignored.
        /// </summary>
        private class ListStrategy : ICollectionStrategy
        {
            private ObjectView objectview;

            public ListStrategy(ObjectView o)
            {
                objectview = o;
            }

            /// <summary>
            /// Rows are created in the source's enumeration order, with a null key.
            /// </summary>
            public void CreateRows()
            {
                this.objectview.rows.Clear();
                foreach (Object obj in this.objectview.dataSource)
                {
                    this.objectview.rows.Add(new ObjectViewRow(this.objectview, obj, null));
                }
            }

            /// <summary>
            /// IList.Remove removes the first element equal to innerobject. With duplicate entries,
            /// that may be a different occurrence than the row's own.
            /// </summary>
            public void Remove(Object innerobject, Object innerkey)
            {
                (this.objectview.dataSource as System.Collections.IList).Remove(innerobject);
            }

            public void Clear()
            {
                (this.objectview.dataSource as System.Collections.IList).Clear();
            }

            /// <summary>
            /// Appends to the end of the list, matching the new row being appended to rows.
            /// </summary>
            public void Add(Object element, Object key)
            {
                (this.objectview.dataSource as System.Collections.IList).Add(element);
            }
        }

        /// <summary>
        /// Treats the source as an IDictionary. Each row carries its dictionary key, and removal
        /// and addition use that key.
        /// </summary>
        private class DictionaryStrategy : ICollectionStrategy
        {
            private ObjectView objectview;

            public DictionaryStrategy(ObjectView o)
            {
                objectview = o;
            }

            /// <summary>
            /// Rows follow the enumeration order of Keys. For a Hashtable, that order is not the
            /// insertion order.
            /// </summary>
            public void CreateRows()
            {
                this.objectview.rows.Clear();
                foreach (Object key in (this.objectview.dataSource as System.Collections.IDictionary).Keys)
                {
                    // The value is looked up by key, so each row pairs the stored object with the
                    // key it is stored under.
                    this.objectview.rows.Add(new ObjectViewRow(this.objectview, (this.objectview.dataSource as System.Collections.IDictionary)[key], key));
                }
            }

            /// <summary>
            /// Removes by key only. innerobject is not consulted.
            /// </summary>
            public void Remove(Object innerobject, Object innerkey)
            {
                (this.objectview.dataSource as System.Collections.IDictionary).Remove(innerkey);
            }

            public void Clear()
            {
                (this.objectview.dataSource as System.Collections.IDictionary).Clear();
            }

            /// <summary>
            /// IDictionary.Add rejects a duplicate key and, for Hashtable, a null key. AddNew and
            /// AddItem rely on that exception to leave the view's rows unchanged.
            /// </summary>
            public void Add(Object element, Object key)
            {
                (this.objectview.dataSource as System.Collections.IDictionary).Add(key, element);
            }
        }
        #endregion
        #region ISupportInitialize Members

        /// <summary>
        /// Read by InitializeType to postpone column generation until EndInit.
        /// </summary>
        internal bool IsInitializing
        {
            get { return this.initializing; }
        }

        /// <summary>
        /// Called by designer-generated code before Type, AutoGenerateColumns and Columns are
        /// assigned, so setting them does not regenerate columns repeatedly.
        /// </summary>
        public void BeginInit()
        {

            this.initializing = true;
        }

        /// <summary>
        /// EndInit must follow BeginInit. It generates columns once with the final settings, then
        /// has each column verify itself.
        /// </summary>
        public void EndInit()
        {

                this.initializing = false;
                InitializeType();
                foreach (ObjectViewColumn col in this.Columns)
                    col.VerifyColumn();

        }

        private void ResetColumns()
        {
        }
        private Type type;
        private Type keyType;
        private string key;
        private bool autoGenerateColumns = false;
        private ObjectViewColumnCollection columns;
        /// <summary>
        /// Holds the child views whose Keys name properties of Type. Both GetPropertyDescriptors
        /// and GetChildObjectViewFromListAccessors walk it.
        /// </summary>
        private ObjectViewCollection childViews = new ObjectViewCollection();
        private bool initializing;
        #endregion
    }

    /// <summary>
    /// A view with its own rows and data source whose schema is borrowed. Type, Columns,
    /// ChildViews, Key and row events all forward to a template view shared by several child views.
    /// </summary>
    public class ChildObjectView : ObjectView
    {
        private ObjectView template;

        /// <summary>
        /// The base constructor runs before template is assigned, so a forwarded member reached
        /// during it would see a null template.
        /// </summary>
        internal ChildObjectView(ObjectView template)
        {
            this.template = template;
        }

        /// <summary>
        /// Gets the template of the child view. The template is potentially
        /// shared by several (potentially nested) <c>ChildObjectView</c>s.
        /// </summary>
        public ObjectView Template
        {
            get { return this.template; }
            set { this.template = value; }
        }

        /// <summary>
        /// Gets or sets the .NET type of the objects. The 
        /// columns will be generated based on the properties of this type.
        /// Forwards the property to the Template.
        /// </summary>
        public override Type Type
        {
            // Setting Type here changes the template, and so every child view that shares it.
            get { return this.Template.Type; }
            set { this.Template.Type = value; }
        }

        /// <summary>
        /// The view's own columns collection, created by the base constructor, is bypassed.
        /// Descriptors and data tables use the template's columns.
        /// </summary>
        public override ObjectViewColumnCollection Columns
        {
            // Forward to Template.
            get
            {
                return this.Template.Columns;
            }
        }

        public override ObjectViewCollection ChildViews
        {
            get
            {
                // Forward to Template
                return this.Template.ChildViews;
            }
        }

        /// <summary>
        /// Forwarded so that GetListName and descriptor names report the template's name.
        /// </summary>
        internal override string Key
        {
            get
            {
                return Template.Key;
            }
            set
            {
                Template.Key = value;
            }
        }
        /// <summary>
        /// Handlers attached to the template receive RowAdding for rows added to any child view
        /// sharing it, with the template passed as sender.
        /// </summary>
        internal override void OnRowAdding(InstanceEventArgs e)
        {
            template.OnRowAdding(e);
        }

        internal override void OnRowRemoved(InstanceEventArgs e)
        {
            template.OnRowRemoved(e);
        }
    }

    /// <summary>
    /// Exposes a child view as a read-only column of each row, so a binding client can descend from
    /// a row into its nested list.
    /// </summary>
    public class ChildViewPropertyDescriptor : PropertyDescriptor
    {
        private ObjectView parentObjectView;
        private ObjectView childObjectViewTemplate;

        public override Type ComponentType
        {
            get { return typeof(ObjectViewRow); }
        }

        public override Type PropertyType
        {
            get { return typeof(ObjectView); }
        }

        public override bool IsReadOnly
        {
            get { return true; }
        }

        public ChildViewPropertyDescriptor(string propertyName, ObjectView parentObjectView)
            : base(propertyName, null)
        {
            this.parentObjectView = parentObjectView;
            // The template is looked up once, at construction. A child view later replaced in
            // ChildViews is not seen by an existing descriptor.
            this.childObjectViewTemplate = parentObjectView.ChildViews[propertyName];

        }

        /// <summary>
        /// Only ObjectViewRow components are accepted, because the child view is obtained from the
        /// row.
        /// </summary>
        public override object GetValue(object component)
        {
            ObjectViewRow row = component as ObjectViewRow;
            if (row == null)
                throw new ArgumentException("Type of ObjectViewRow expected.", "component");
            else
            {
                // The row supplies its child view for this template. The descriptor itself holds
                // no per-row state.
                return row.GetChildView(childObjectViewTemplate);

            }
        }

        public override void SetValue(object component, object value)
        {
            throw new NotSupportedException("Can't set the value of a ChildViewPropertyDescriptor.");
        }

        public override bool CanResetValue(object component)
        {
            return false;
        }

        public override void ResetValue(object component)
        {
            // Do nothing.
        }

        public override bool ShouldSerializeValue(object component)
        {
            return false;
        }
    }

    /// <summary>
    /// Binds one ObjectViewColumn to data binding. The column alias serves as both name and display
    /// name, and values pass through DBNull and type conversion.
    /// </summary>
    public class ColumnPropertyDescriptor : PropertyDescriptor
    {
        private ObjectViewColumn column;


        public override Type ComponentType
        {
            get { return typeof(ObjectViewRow); }
        }

        public override Type PropertyType
        {
            get { return column.Type; }
        }

        public override bool IsReadOnly
        {
            get { return column.IsReadOnly; }
        }

        public override string DisplayName
        {
            get { return column.Alias; }
        }

        /// <summary>
        /// The descriptor's Name is the column alias, which is what alias lookups and
        /// CreateDataTable column names match on.
        /// </summary>
        public ColumnPropertyDescriptor(ObjectViewColumn column)
            : base(column.Alias, null)
        {
            this.column = column;
        }

        public override bool CanResetValue(object component)
        {
            return false;
        }

        /// <summary>
        /// A null column value is returned as DBNull.Value, the null form that data-bound controls
        /// and DataTable columns expect.
        /// </summary>
        public override object GetValue(object component)
        {
            return ConvertFromPropertyType(((ObjectViewRow)component).GetColumnValue(column));
        }

        /// <summary>
        /// Converts the incoming value to the column type first. ValueChanged is raised only after
        /// SetColumnValue returns without throwing.
        /// </summary>
        public override void SetValue(object component, object value)
        {
            ((ObjectViewRow)component).SetColumnValue(column, ConvertToPropertyType(value));
            OnValueChanged(component, EventArgs.Empty);
        }

        public override bool ShouldSerializeValue(object component)
        {
            return false;
        }

        public override void ResetValue(object component)
        {
            //do nothing
        }

        private object ConvertFromPropertyType(object value)
        {
            if (value != null)
                return value;
            else
                return System.DBNull.Value;
        }

        /// <summary>
        /// Converts in order. Null and DBNull become null, an assignable value passes through, then
        /// a TypeConverter is tried. For an int column, the string "42" becomes 42 through the
        /// Int32 converter.
        /// </summary>
        private object ConvertToPropertyType(object value)
        {
            if (value == null) return null;
            if (Convert.IsDBNull(value))
                return null;

            // Checked before conversion, so a value that already fits, including a subclass
            // instance, is never converted.
            if (PropertyType.IsAssignableFrom(value.GetType()))
                return value;

            // Only a converter that reports it can convert from the value's runtime type is used.
            // ConvertFrom can still throw on malformed input.
            TypeConverter conv = TypeDescriptor.GetConverter(PropertyType);
            if (conv != null && conv.CanConvertFrom(value.GetType()))
                return conv.ConvertFrom(value);

            // If nothing can convert the value, it is passed to SetColumnValue unchanged.
            return value;

        }
    }
}
