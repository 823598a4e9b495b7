/*
 * Sample item types for the tests: a Person with a nested Customer for path columns and an Orders
 * list for child views. Views.Of builds a Person view over a new ArrayList copied from the
 * arguments; called with no arguments it gives an empty list that AddNew can grow.
 */
using System.Collections;
using ObjectViews;

namespace ObjectViews.Tests
{
    public class Customer
    {
        public string City { get; set; }
    }

    public class Order
    {
        public Order() { }
        public Order(int id) { Id = id; }
        public int Id { get; set; }
    }

    public class Person
    {
        public Person() { }
        public Person(string name, int age) { Name = name; Age = age; }
        public string Name { get; set; }
        public int Age { get; set; }
        public Customer Customer { get; set; }
        /// <summary>
        /// The setter lets a test set Orders to null and check that the child view comes out empty.
        /// </summary>
        public ArrayList Orders { get; set; } = new ArrayList();
    }

    internal static class Views
    {
        /// <summary>A view of Person with generated columns over a new ArrayList of the given people.</summary>
        public static ObjectView Of(params Person[] people)
        {
            ObjectView view = new ObjectView(typeof(Person)) { AutoGenerateColumns = true };
            view.DataSource = new ArrayList(people);
            return view;
        }
    }
}
