/*
 * Builds a window that shows three sample customers through one ObjectView of Customer. A DataGrid
 * and a PropertyGrid both bind to that same view, and a button runs the designer's Configure verb
 * against it. The view is set up in three steps: column generation is switched on, then Orders is
 * registered as a child list, and only then is the data source assigned. Cid is given no orders,
 * so his child list is empty.
 */
using System;
using System.Collections;
using System.ComponentModel.Design;
using System.Windows.Forms;
using ObjectViews;
using ObjectViews.Design;

namespace ObjectViewsExample
{
    public class Order
    {
        public Order() { }
        public Order(string product, int quantity) { Product = product; Quantity = quantity; }
        public string Product { get; set; }
        public int Quantity { get; set; }
    }

    public class Customer
    {
        public Customer() { }
        public Customer(string name, string city) { Name = name; City = city; }
        public string Name { get; set; }
        public string City { get; set; }
        public ArrayList Orders { get; } = new ArrayList();
    }

    /// <summary>
    /// The host's part: a grid bound to an ObjectView with one child view, a property window
    /// showing the view, and a button that does the forms designer's Configure verb.
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// This single view is shared by the grid, the property grid and ConfigureClick, so
        /// settings changed in either the property window or the dialog act on the rows the grid
        /// shows.
        /// </summary>
        private readonly ObjectView view = new ObjectView(typeof(Customer));

        public MainForm()
        {
            Customer ann = new Customer("Ann", "Oslo");
            ann.Orders.Add(new Order("Tea", 2));
            ann.Orders.Add(new Order("Cups", 6));
            Customer bob = new Customer("Bob", "Lyon");
            bob.Orders.Add(new Order("Coffee", 1));
            Customer cid = new Customer("Cid", "Porto");

            view.AutoGenerateColumns = true;
            // Registers each customer's Orders list as a child view of Order items, which lets the
            // grid navigate from a customer row to that customer's orders.
            view.CreateChildObjectView("Orders", typeof(Order));
            view.DataSource = new ArrayList { ann, bob, cid };

            DataGrid grid = new DataGrid { Dock = DockStyle.Fill, CaptionText = "Customers", DataSource = view };
            PropertyGrid properties = new PropertyGrid { Dock = DockStyle.Right, Width = 280, SelectedObject = view };
            Button configure = new Button { Dock = DockStyle.Bottom, Text = "Configure..." };
            configure.Click += ConfigureClick;

            Text = "ObjectViews example";
            Width = 800;
            Height = 450;
            // The grid is added first, so it sits at the front of the z-order. Dock.Fill then
            // takes only the space left after the right-docked property grid and the bottom-docked
            // button are laid out.
            Controls.Add(grid);
            Controls.Add(properties);
            Controls.Add(configure);
        }

        /// <summary>
        /// A new designer is created on each click and disposed afterwards. The verb is matched by
        /// its display text, so if no verb reads exactly "Configure" the click does nothing.
        /// </summary>
        private void ConfigureClick(object sender, EventArgs e)
        {
            using (ObjectViewDesigner designer = new ObjectViewDesigner())
            {
                designer.Initialize(view);
                foreach (DesignerVerb verb in designer.Verbs)
                    if (verb.Text == "Configure")
                        verb.Invoke();
            }
        }

        /// <summary>
        /// Windows Forms needs a single-threaded apartment on its UI thread for features such as
        /// the clipboard, drag and drop, and common dialogs.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            Application.Run(new MainForm());
        }
    }
}
