/*
 * Unit tests of ObjectView's list behaviour with no control involved. They cover column generation
 * and selection, buffered row edits, adding and removing through the bound source, dictionary
 * sources keyed through a column, sorting and searching, child views, DataTable export, cloning
 * and deferred initialisation. Most views come from Views.Of, which generates the Person columns
 * over a fresh ArrayList. Cells are read through the row indexers and also through the
 * PropertyDescriptors that GetItemProperties returns, which is the path a bound grid takes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using Xunit;

namespace ObjectViews.Tests
{
    public class ObjectViewTests
    {
        /// <summary>
        /// Gives each row's Name cell in view order; the sort tests compare against it.
        /// </summary>
        private static string[] Names(ObjectView view)
        {
            return view.Cast<ObjectViewRow>().Select(r => (string)r["Name"]).ToArray();
        }

        [Fact]
        public void ViewList_GivesRowPerItemAndColumnPerProperty()
        {
            ObjectView view = new ObjectView(typeof(Person)) { AutoGenerateColumns = true };
            List<ListChangedType> changes = new List<ListChangedType>();
            view.ListChanged += (s, e) => changes.Add(e.ListChangedType);
            ArrayList list = new ArrayList { new Person("Ann", 30), new Person("Bob", 40) };

            // Assigning the source is expected to raise exactly one Reset and no per-item events.
            view.DataSource = list;

            // The generated columns are expected to be Name, Age and Customer only; Person's
            // Orders list does not become a column.
            Assert.Equal(new[] { "Name", "Age", "Customer" }, view.Columns.Cast<ObjectViewColumn>().Select(c => c.PropertyName));
            Assert.Equal(2, view.Count);
            // A row can be indexed by column position or by column name: index 0 is Name, so this
            // reads "Bob".
            Assert.Equal("Bob", view[1][0]);
            Assert.Equal(40, view[1]["Age"]);
            Assert.Equal(ListChangedType.Reset, Assert.Single(changes));

            // A Queue source is refused with NotSupportedException, and the refusal leaves the
            // previous list and its two rows in place.
            Assert.Throws<NotSupportedException>(() => view.DataSource = new Queue());
            Assert.Same(list, view.DataSource);
            Assert.Equal(2, view.Count);
        }

        [Fact]
        public void ChooseColumns_ReadsThroughPathsAliasesAndMarksUnknownOnes()
        {
            ObjectView view = new ObjectView(typeof(Person));
            // The third argument acts as a read-only flag: Name is added with true and checked as
            // read-only, while Customer.City is added with false and checked as writable.
            view.Columns.Add("Name", "Who", true);
            view.Columns.Add("Customer.City", "Town", false);
            view.Columns.Add("this");
            view.Columns.Add("Missing");
            Person ann = new Person("Ann", 30) { Customer = new Customer { City = "Oslo" } };
            view.DataSource = new ArrayList { ann, new Person("Bob", 40) };

            // The descriptors are named by alias, not by property path, so grids show "Who" and
            // "Town".
            Assert.Equal(new[] { "Who", "Town", "this", "Missing" }, view.GetItemProperties(null).Cast<PropertyDescriptor>().Select(p => p.Name));
            Assert.Equal("Oslo", view[0]["Customer.City"]);
            // Bob has no Customer, so the Customer.City path is expected to read null rather than
            // throw.
            Assert.Null(view[1]["Customer.City"]);
            // A path column takes the type of its last property, here City, a string.
            Assert.Equal(typeof(string), view.Columns["Customer.City"].Type);
            // The "this" column reads the item itself and is read-only, while an unknown property
            // reads the shared InvalidColumn sentinel and is read-only too.
            Assert.Same(ann, view[0]["this"]);
            Assert.Same(ObjectViewColumn.InvalidColumn.Value, view[0]["Missing"]);
            Assert.True(view.Columns["Name"].IsReadOnly);
            Assert.True(view.Columns["this"].IsReadOnly);
            Assert.True(view.Columns["Missing"].IsReadOnly);
            Assert.False(view.Columns["Customer.City"].IsReadOnly);

            // Inserting at position 0 shifts the positions, so index 0 now reads Age, which is 30
            // for Ann.
            view.Columns.Insert(0, new ObjectViewColumn("Age"));
            Assert.Equal(30, view[0][0]);
        }

        [Fact]
        public void ChooseColumns_FromString()
        {
            ObjectView view = new ObjectView(typeof(Person));
            // Entries are separated by commas, and "as" sets the alias. An entry without "as"
            // keeps its property name as its alias, and the "me" column is expected to be typed as
            // Person.
            view.Columns.CreateFromString("Name, Customer.City as Town, me");

            Assert.Equal(new[] { "Name", "Customer.City", "me" }, view.Columns.Cast<ObjectViewColumn>().Select(c => c.PropertyName));
            Assert.Equal(new[] { "Name", "Town", "me" }, view.Columns.Cast<ObjectViewColumn>().Select(c => c.Alias));
            Assert.Equal(typeof(Person), view.Columns["me"].Type);
        }

        [Fact]
        public void ChooseColumns_WithoutTypeThrows()
        {
            ObjectView view = new ObjectView();
            // With no Type set on the view, adding a column throws.
            Assert.Throws<InvalidOperationException>(() => view.Columns.Add("Name"));
        }

        [Fact]
        public void Edit_BuffersUntilEndEditAndConvertsGridValues()
        {
            Person bob = new Person("Bob", 40);
            ObjectView view = Views.Of(bob);
            // Adds a second, read-only column named FixedAge over the same Age property.
            view.Columns.Add("Age", "FixedAge", true);
            int changedIndex = -1;
            view.ListChanged += (s, e) => { if (e.ListChangedType == ListChangedType.ItemChanged) changedIndex = e.NewIndex; };
            ObjectViewRow row = view[0];

            // Between BeginEdit and EndEdit the row reads its buffer: Age shows 5 while bob still
            // holds 40. EndEdit writes the buffer to bob and raises ItemChanged with index 0.
            row.BeginEdit();
            row["Age"] = 5;
            Assert.Equal(5, row["Age"]);
            Assert.Equal("Bob", row["Name"]);
            Assert.Equal(40, bob.Age);
            row.EndEdit();
            Assert.Equal(5, bob.Age);
            Assert.Equal(0, changedIndex);

            PropertyDescriptorCollection props = view.GetItemProperties(null);
            // A descriptor write converts the grid's text "42" to int. DBNull is stored as null,
            // and a null is read back as DBNull, which is the convention grids use. Writing to the
            // read-only alias throws.
            props["Age"].SetValue(row, "42");
            Assert.Equal(42, bob.Age);
            props["Name"].SetValue(row, DBNull.Value);
            Assert.Null(bob.Name);
            Assert.Equal(DBNull.Value, props["Name"].GetValue(row));
            Assert.Throws<InvalidOperationException>(() => props["FixedAge"].SetValue(row, 1));
        }

        [Fact]
        public void Edit_CancelDiscardsTheBufferAndAnUnchangedEndRaisesNothing()
        {
            Person bob = new Person("Bob", 40);
            ObjectView view = Views.Of(bob);
            int changes = 0;
            view.ListChanged += (s, e) => changes++;
            ObjectViewRow row = view[0];

            // Two BeginEdit calls are undone by one CancelEdit, which restores 40 and keeps the
            // same row instance. A later BeginEdit and EndEdit with no change raises no
            // ListChanged at all.
            row.BeginEdit();
            row.BeginEdit();
            row["Age"] = 5;
            row.CancelEdit();
            Assert.Equal(40, bob.Age);
            Assert.Equal(40, row["Age"]);
            Assert.Same(row, view[0]);

            row.BeginEdit();
            row.EndEdit();
            Assert.Equal(0, changes);
        }

        [Fact]
        public void Add_NewRowGoesIntoViewAndSourceAndCancelTakesItOut()
        {
            ArrayList list = new ArrayList();
            ObjectView view = Views.Of();
            view.DataSource = list;
            Person supplied = new Person("New", 1);
            view.RowAdding += (s, e) => e.Instance = supplied;

            // AddNew raises RowAdding, and the handler's Instance becomes the new item. The row is
            // new and unkeyed, and it is already present in both the view and the source list.
            // Cancelling its first edit removes it from both.
            ObjectViewRow row = (ObjectViewRow)view.AddNew();

            Assert.True(row.IsNew);
            Assert.Null(row.InnerKey);
            Assert.Same(supplied, row.InnerObject);
            Assert.Same(row, view[0]);
            Assert.Same(supplied, list[0]);
            row.BeginEdit();
            row.CancelEdit();
            Assert.Empty(view);
            Assert.Empty(list);

            // With AllowNew off, AddNew throws NotSupportedException.
            view.AllowNew = false;
            Assert.Throws<NotSupportedException>(() => view.AddNew());
        }

        [Fact]
        public void Add_WithoutHandlerUsesDefaultConstructorAndEndEditKeepsTheRow()
        {
            ObjectView view = Views.Of();
            // With no RowAdding handler, the item is built with Person's default constructor.
            // EndEdit clears IsNew, so a later CancelEdit only reverts edits and the row stays.
            ObjectViewRow row = (ObjectViewRow)view.AddNew();
            Assert.IsType<Person>(row.InnerObject);

            row.BeginEdit();
            row["Name"] = "Kept";
            row.EndEdit();
            Assert.False(row.IsNew);
            row.BeginEdit();
            row.CancelEdit();
            Assert.Single(view);
            Assert.Equal("Kept", ((Person)((IList)view.DataSource)[0]).Name);
        }

        [Fact]
        public void Add_FailingAddLeavesNoRow()
        {
            ObjectView view = Views.Of();
            // An Order supplied for a Person view is refused with ArgumentException, and no row is
            // left.
            view.RowAdding += (s, e) => e.Instance = new Order();
            Assert.Throws<ArgumentException>(() => view.AddNew());
            Assert.Empty(view);

            ObjectView arrayView = Views.Of();
            // A Person[] is fixed-size and its IList.Add throws NotSupportedException; the view is
            // expected to pass that through and keep no row.
            arrayView.DataSource = new Person[0];
            Assert.Throws<NotSupportedException>(() => arrayView.AddNew());
            Assert.Empty(arrayView);
        }

        [Fact]
        public void AddItem_GivesNewUnkeyedRowThatCancelTakesOut()
        {
            ArrayList list = new ArrayList();
            ObjectView view = Views.Of();
            view.DataSource = list;
            Person item = new Person("Item", 2);

            // AddItem gives the same new, unkeyed row that cancelling removes. It differs from
            // AddNew in its errors: a wrong item type throws ArgumentException, and AllowNew off
            // throws InvalidOperationException rather than NotSupportedException.
            view.AddItem(item);

            ObjectViewRow row = view[0];
            Assert.True(row.IsNew);
            Assert.Null(row.InnerKey);
            Assert.Same(item, list[0]);
            row.BeginEdit();
            row.CancelEdit();
            Assert.Empty(view);
            Assert.Empty(list);

            Assert.Throws<ArgumentException>(() => view.AddItem(new Order()));
            view.AllowNew = false;
            Assert.Throws<InvalidOperationException>(() => view.AddItem(item));
        }

        [Fact]
        public void Remove_TakesItemOutOfSourceAndReportsIt()
        {
            Person ann = new Person("Ann", 30), bob = new Person("Bob", 40), cid = new Person("Cid", 50);
            ArrayList list = new ArrayList { ann, bob, cid };
            ObjectView view = Views.Of();
            view.DataSource = list;
            object removed = null;
            int deletedIndex = -1;
            // RowRemoved carries the removed item, and ListChanged reports the ItemDeleted index,
            // which is 1 for bob.
            view.RowRemoved += (s, e) => removed = e.Instance;
            view.ListChanged += (s, e) => { if (e.ListChangedType == ListChangedType.ItemDeleted) deletedIndex = e.NewIndex; };

            view.RemoveAt(1);
            Assert.Same(bob, removed);
            Assert.Equal(1, deletedIndex);
            Assert.Equal(new object[] { ann, cid }, list.ToArray());

            view.Remove(view[0]);
            Assert.Same(ann, removed);
            Assert.Equal(new object[] { cid }, list.ToArray());
            // Remove expects a row of this view: a raw item throws, and so does a row left over
            // from before Clear.
            Assert.Throws<ArgumentException>(() => view.Remove(cid));

            ObjectViewRow stale = view[0];
            view.Clear();
            Assert.Empty(view);
            Assert.Empty(list);
            Assert.Throws<ArgumentException>(() => view.Remove(stale));
        }

        [Fact]
        public void Dictionary_KeysRowsAndRenamesEntriesThroughTheKeyColumn()
        {
            Person ann = new Person("Ann", 30);
            // With KeyType int, the key column is named after the key type, "Int32", and is marked
            // IsKey. Each row's InnerKey is the entry's key.
            Hashtable table = new Hashtable { { 1, ann }, { 2, new Person("Bob", 40) } };
            ObjectView view = new ObjectView(typeof(Person)) { AutoGenerateColumns = true };
            view.KeyType = typeof(int);
            view.DataSource = table;

            Assert.True(view.Columns["Int32"].IsKey);
            ObjectViewRow row = view.Cast<ObjectViewRow>().Single(r => r.InnerObject == ann);
            Assert.Equal(1, row["Int32"]);

            // A grid edits the key cell through the descriptor with the typed text.
            PropertyDescriptor key = view.GetItemProperties(null)["Int32"];
            Assert.Equal(typeof(int), key.PropertyType);
            row.BeginEdit();
            // The text "3" is converted to int, and EndEdit moves ann's entry from key 1 to key 3.
            key.SetValue(row, "3");
            row.EndEdit();
            Assert.Equal(3, row.InnerKey);
            Assert.False(table.ContainsKey(1));
            Assert.Same(ann, table[3]);

            row.BeginEdit();
            // Key 2 already belongs to Bob, so EndEdit throws and CancelEdit leaves ann under 3.
            // Setting the key to the value it already has succeeds and changes nothing.
            row["Int32"] = 2;
            Assert.Throws<InvalidOperationException>(() => row.EndEdit());
            row.CancelEdit();
            Assert.Same(ann, table[3]);
            row.BeginEdit();
            key.SetValue(row, "3");
            row.EndEdit();
            Assert.Same(ann, table[3]);

            // The exported key column keeps its int type, and both entries become rows.
            DataTable exported = view.CreateDataTable("t");
            Assert.Equal(typeof(int), exported.Columns["Int32"].DataType);
            Assert.Equal(2, exported.Rows.Count);

            // Removing the row deletes its table entry, so only key 2 remains.
            view.Remove(row);
            Assert.Equal(new object[] { 2 }, table.Keys.Cast<object>());
        }

        [Fact]
        public void Dictionary_AddNewWithValueTypeKeyAndFailedAddsLeaveNoRow()
        {
            Hashtable table = new Hashtable();
            ObjectView view = new ObjectView(typeof(Person));
            view.KeyType = typeof(int);
            view.DataSource = table;

            // The new row's key is 0, the default int, and its item is stored under 0. A second
            // AddNew throws ArgumentException and AddItem throws ArgumentNullException; neither
            // leaves a row.
            ObjectViewRow row = (ObjectViewRow)view.AddNew();

            Assert.Equal(0, row.InnerKey);
            Assert.Same(row.InnerObject, table[0]);
            Assert.Throws<ArgumentException>(() => view.AddNew());
            Assert.Throws<ArgumentNullException>(() => view.AddItem(new Person()));
            Assert.Single(view);
        }

        [Fact]
        public void Sort_OrdersViewRowsOnlyInEitherDirection()
        {
            ArrayList list = new ArrayList { new Person("Cid", 50), new Person("Ann", 40), new Person("Bob", 30) };
            object[] sourceOrder = list.ToArray();
            ObjectView view = Views.Of();
            view.DataSource = list;

            // Ascending by Age gives Bob 30, Ann 40, Cid 50. Only the view's order changes; the
            // source list keeps Cid, Ann, Bob.
            view.ApplySort("Age", ListSortDirection.Ascending);
            Assert.Equal(new[] { "Bob", "Ann", "Cid" }, Names(view));
            Assert.True(view.IsSorted);
            Assert.Equal("Age", view.SortProperty.Name);
            Assert.Equal(sourceOrder, list.ToArray());

            view.ApplySort(view.GetItemProperties(null)["Name"], ListSortDirection.Descending);
            Assert.Equal(new[] { "Cid", "Bob", "Ann" }, Names(view));
            Assert.Equal(ListSortDirection.Descending, view.SortDirection);

            // RemoveSort clears the sort state but keeps the last sorted order, Cid, Bob, Ann,
            // instead of going back to the source order Cid, Ann, Bob.
            view.RemoveSort();
            Assert.False(view.IsSorted);
            Assert.Null(view.SortProperty);
            Assert.Equal(new[] { "Cid", "Bob", "Ann" }, Names(view));
        }

        [Fact]
        public void Sort_RefusesUnknownAliasAndDisabledSorting()
        {
            ObjectView view = Views.Of(new Person("Ann", 40));
            // An unknown alias throws ArgumentException. With sorting disabled, a valid alias
            // throws InvalidOperationException and no sort is recorded.
            Assert.Throws<ArgumentException>(() => view.ApplySort("Nope", ListSortDirection.Ascending));
            view.SupportsSorting = false;
            Assert.Throws<InvalidOperationException>(() => view.ApplySort("Age", ListSortDirection.Ascending));
            Assert.False(view.IsSorted);
        }

        [Fact]
        public void Sort_PutsNullsWithEmptyStrings()
        {
            ObjectView view = Views.Of(new Person("Bob", 1), new Person(null, 2), new Person("", 3));
            // Expected ages 2, 3, 1: the null and empty names both come before "Bob", null first
            // as in the source.
            view.ApplySort("Name", ListSortDirection.Ascending);
            Assert.Equal(new[] { 2, 3, 1 }, view.Cast<ObjectViewRow>().Select(r => (int)r["Age"]));
        }

        [Fact]
        public void Find_SearchesSortedPropertyBinaryAndOthersLinearly()
        {
            ObjectView view = Views.Of(new Person("Cid", 50), new Person("Ann", 40), new Person("Bob", 30));
            // Unsorted, Find scans the rows, giving 2 for Bob and -1 for a missing name.
            Assert.Equal(2, view.Find("Name", "Bob"));
            Assert.Equal(-1, view.Find("Name", "Zed"));

            // Sorted by Age descending, the rows are 50, 40, 30, so 30 is found at 2 and 50 at 0.
            // A missing 45 is only required to give some negative number, not -1.
            view.ApplySort("Age", ListSortDirection.Descending);
            Assert.Equal(2, view.Find(view.GetItemProperties(null)["Age"], 30));
            Assert.Equal(0, view.Find("Age", 50));
            Assert.True(view.Find("Age", 45) < 0);
            Assert.Throws<ArgumentException>(() => view.Find("Nope", 1));
        }

        [Fact]
        public void MasterDetail_ChildDescriptorGivesViewOverRowList()
        {
            Person ann = new Person("Ann", 30);
            ann.Orders.Add(new Order(1));
            ann.Orders.Add(new Order(2));
            ObjectView view = Views.Of(ann, new Person("Bob", 40) { Orders = null });

            // The child view is created once and found again by name. The Orders descriptor gives
            // a view over that row's own list, and the same view object on repeated reads. Bob's
            // null Orders gives an empty view.
            ObjectView child = view.CreateChildObjectView("Orders", typeof(Order));

            Assert.Same(child, view.GetChildObjectView("Orders"));
            PropertyDescriptor orders = view.GetItemProperties(null)["Orders"];
            ObjectView ordersOfAnn = (ObjectView)orders.GetValue(view[0]);
            Assert.Same(ordersOfAnn, orders.GetValue(view[0]));
            Assert.Equal(2, ordersOfAnn.Count);
            Assert.Equal(2, ordersOfAnn[1]["Id"]);
            Assert.Empty((ObjectView)orders.GetValue(view[1]));
            // Passing the child descriptor selects the child's columns (Id) and its list name.
            // Without it, the name is the item type's name. Name is not accepted as a child list.
            Assert.Equal(new[] { "Id" }, view.GetItemProperties(new[] { orders }).Cast<PropertyDescriptor>().Select(p => p.Name));
            Assert.Equal("Orders", view.GetListName(new[] { orders }));
            Assert.Equal("Person", view.GetListName(null));
            Assert.Throws<ArgumentException>(() => view.CreateChildObjectView("Name", typeof(Order)));
        }

        [Fact]
        public void Export_CreatesUnchangedTableWithDbNulls()
        {
            ObjectView view = Views.Of(new Person("Ann", 30), new Person(null, 40));

            // The table takes the column names and the Age type from the view. A null Name becomes
            // DBNull, and every row starts Unchanged.
            DataTable table = view.CreateDataTable("people");

            Assert.Equal("people", table.TableName);
            Assert.Equal(new[] { "Name", "Age", "Customer" }, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(typeof(int), table.Columns["Age"].DataType);
            Assert.Equal(2, table.Rows.Count);
            Assert.Equal("Ann", table.Rows[0]["Name"]);
            Assert.Equal(DBNull.Value, table.Rows[1]["Name"]);
            Assert.All(table.Rows.Cast<DataRow>(), r => Assert.Equal(DataRowState.Unchanged, r.RowState));
        }

        [Fact]
        public void CloneAndRefresh()
        {
            ArrayList list = new ArrayList { new Person("Ann", 30) };
            ObjectView view = Views.Of();
            view.DataSource = list;
            view.AllowRemove = false;
            view.SupportsSorting = false;
            view.Columns.Add("Customer.City", "Town");
            int adding = 0;
            view.RowAdding += (s, e) => adding++;

            // The clone keeps the type, the flags, the columns and the RowAdding handlers
            // (copy.AddNew bumps adding), but none of the rows.
            ObjectView copy = (ObjectView)view.Clone();

            Assert.Equal(typeof(Person), copy.Type);
            Assert.False(copy.AllowRemove);
            Assert.False(copy.SupportsSorting);
            Assert.Equal(view.Columns.Cast<ObjectViewColumn>().Select(c => c.Alias), copy.Columns.Cast<ObjectViewColumn>().Select(c => c.Alias));
            Assert.Empty(copy);
            copy.AddNew();
            Assert.Equal(1, adding);

            // An ArrayList raises no change events, so the view keeps one row until Refresh
            // rereads the source.
            list.Add(new Person("Bob", 40));
            Assert.Single(view);
            view.Refresh();
            Assert.Equal(new[] { "Ann", "Bob" }, Names(view));
        }

        [Fact]
        public void DesignerLoad_DefersColumnGenerationAndChecksUntilEndInit()
        {
            ObjectView view = new ObjectView();
            // Inside BeginInit and EndInit, adding a column before Type is set does not throw, and
            // the column's type stays unresolved. Setting Type does not generate columns yet.
            // EndInit resolves Customer.City to string and appends the generated columns after the
            // manual one.
            view.BeginInit();
            view.Columns.Add("Customer.City", "Town");
            view.AutoGenerateColumns = true;
            view.Type = typeof(Person);
            Assert.Single(view.Columns);
            Assert.Null(view.Columns["Customer.City"].Type);

            view.EndInit();

            Assert.Equal(new[] { "Customer.City", "Name", "Age", "Customer" }, view.Columns.Cast<ObjectViewColumn>().Select(c => c.PropertyName));
            Assert.Equal(typeof(string), view.Columns["Customer.City"].Type);
        }
    }
}
