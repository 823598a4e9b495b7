/*
 * Drives real Windows Forms controls against ObjectView. One test binds a DataGrid to two people
 * and checks reading cells, writing a cell through the currency manager, and navigating into the
 * Orders child list. The other test invokes the designer's Configure verb and inspects the dialog
 * from an Application.Idle handler. The asserts placed after Invoke depend on that handler having
 * already read and closed the dialog, so Invoke is expected to block while the dialog runs.
 */
using System;
using System.ComponentModel.Design;
using System.Linq;
using System.Windows.Forms;
using ObjectViews.Design;
using Xunit;

namespace ObjectViews.Tests
{
    /// <summary>
    /// Application.Idle and Application.OpenForms are process-wide, so parallel runs are switched
    /// off to keep another test's forms out of the handler's search.
    /// </summary>
    [CollectionDefinition("Forms", DisableParallelization = true)]
    public class FormsCollection
    {
    }

    /// <summary>Shows real forms, so the suite runs under a display (xvfb-run -a).</summary>
    [Collection("Forms")]
    public class FormTests
    {
        /// <summary>
        /// Searches every descendant, not just direct children. Single throws when the name matches
        /// no control or more than one, so a renamed or duplicated control fails the test at this
        /// point.
        /// </summary>
        private static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).Single();
        }

        [Fact]
        public void Grid_ShowsRowsWritesEditsAndExpandsChildRows()
        {
            Person ann = new Person("Ann", 30);
            ann.Orders.Add(new Order(7));
            ObjectView view = Views.Of(ann, new Person("Bob", 40));
            view.CreateChildObjectView("Orders", typeof(Order));

            using (Form form = new Form())
            {
                DataGrid grid = new DataGrid { Dock = DockStyle.Fill };
                form.Controls.Add(grid);
                grid.DataSource = view;
                // The form is shown so the controls are created and the grid's cells and binding
                // context are in place before they are read.
                form.Show();

                // Cells are indexed as [row, column]: row 1 is Bob, and column 0 is Name in the
                // generated column order Name, Age, Customer.
                Assert.Equal("Bob", grid[1, 0]);
                Assert.Equal(2, grid.BindingContext[view].Count);
                // This writes Ann's Age cell. EndCurrentEdit commits the row edit, and only after
                // that does the value reach ann.
                grid[0, 1] = 31;
                grid.BindingContext[view].EndCurrentEdit();
                Assert.Equal(31, ann.Age);

                // Moves the grid into row 0's Orders list, so cell [0, 0] becomes the Id of Ann's
                // only order, 7.
                grid.NavigateTo(0, "Orders");
                Assert.Equal(7, grid[0, 0]);
            }
        }

        [Fact]
        public void Designer_ConfigureVerbOpensDialogBoundToTheView()
        {
            // AllowEdit is turned off and AllowNew keeps its default. The dialog's checkboxes are
            // then expected to mirror these, showing false and true.
            ObjectView view = new ObjectView(typeof(Person)) { AutoGenerateColumns = true, AllowEdit = false };
            ObjectViewDesigner designer = new ObjectViewDesigner();
            designer.Initialize(view);
            bool? allowEditShown = null, allowNewShown = null;
            object gridSource = null;

            EventHandler onIdle = null;
            // Runs on every idle pass of the dialog's message loop and returns early until the
            // dialog is visible. It then unsubscribes itself first so it runs only once, records
            // what the dialog shows, clears the auto-generate box, and closes the dialog.
            onIdle = (s, e) =>
            {
                Form dialog = Application.OpenForms.OfType<ObjectViewConfigurationDialog>().FirstOrDefault();
                if (dialog == null || !dialog.Visible)
                    return;
                Application.Idle -= onIdle;
                allowEditShown = Find<CheckBox>(dialog, "allowEditCheckBox").Checked;
                allowNewShown = Find<CheckBox>(dialog, "allowNewCheckBox").Checked;
                gridSource = Find<DataGrid>(dialog, "columnsGrid").DataSource;
                CheckBox autoGenerate = Find<CheckBox>(dialog, "autoGenerateColumnsCheckBox");
                autoGenerate.Checked = false;
                // WriteValue pushes the checkbox's new value into the bound property straight
                // away, before the dialog closes.
                autoGenerate.DataBindings["Checked"].WriteValue();
                dialog.Close();
            };
            Application.Idle += onIdle;

            DesignerVerb configure = designer.Verbs.Cast<DesignerVerb>().Single(v => v.Text == "Configure");
            configure.Invoke();

            Assert.False(allowEditShown);
            Assert.True(allowNewShown);
            // The dialog's grid is bound to the view's own Columns collection. Switching off
            // generation in the dialog is expected to leave that collection empty.
            Assert.Same(view.Columns, gridSource);
            Assert.False(view.AutoGenerateColumns);
            Assert.Empty(view.Columns);
        }
    }
}
