/*
 * Shows a fixed-size dialog that edits one ObjectView's updatability flags, its
 * AutoGenerateColumns setting and its column list at design time. The constructor builds the
 * controls through InitializeComponent and then stores the view. The Load handler, wired up in
 * InitializeComponent, binds each check box's Checked to the view and points the grid at the
 * view's Columns, so the view must be stored before the form is shown. Edits reach the view
 * through these bindings.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace ObjectViews.Design
{
    /// <summary>
    /// Dialog for configuring an ObjectView at design time.
    /// </summary>
    public class ObjectViewConfigurationDialog : System.Windows.Forms.Form
    {

        /// <summary>
        /// The view being edited. The constructor sets it once, and only the Load handler reads it.
        /// </summary>
        private ObjectView objectView;

        private System.Windows.Forms.CheckBox allowNewCheckBox;
        private System.Windows.Forms.CheckBox allowEditCheckBox;
        private System.Windows.Forms.CheckBox allowRemoveCheckBox;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.DataGrid columnsGrid;
        private System.Windows.Forms.CheckBox autoGenerateColumnsCheckBox;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// InitializeComponent only subscribes to Load, so the view can be stored after it. Nothing
        /// reads the view until the form loads.
        /// </summary>
        public ObjectViewConfigurationDialog(ObjectView objectView)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            this.objectView = objectView;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if(disposing)
            {
                if (components != null)
                {
                    // The shown InitializeComponent never creates components, so this branch only
                    // matters once components are placed in it.
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.allowNewCheckBox = new System.Windows.Forms.CheckBox();
            this.allowEditCheckBox = new System.Windows.Forms.CheckBox();
            this.allowRemoveCheckBox = new System.Windows.Forms.CheckBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.columnsGrid = new System.Windows.Forms.DataGrid();
            this.autoGenerateColumnsCheckBox = new System.Windows.Forms.CheckBox();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.columnsGrid)).BeginInit();
            this.SuspendLayout();
            // 
            // allowNewCheckBox
            // 
            this.allowNewCheckBox.Location = new System.Drawing.Point(8, 16);
            this.allowNewCheckBox.Name = "allowNewCheckBox";
            this.allowNewCheckBox.Size = new System.Drawing.Size(104, 20);
            this.allowNewCheckBox.TabIndex = 0;
            this.allowNewCheckBox.Text = "Allow New";
            // 
            // allowEditCheckBox
            // 
            this.allowEditCheckBox.Location = new System.Drawing.Point(8, 40);
            this.allowEditCheckBox.Name = "allowEditCheckBox";
            this.allowEditCheckBox.Size = new System.Drawing.Size(104, 20);
            this.allowEditCheckBox.TabIndex = 1;
            this.allowEditCheckBox.Text = "Allow Edit";
            // 
            // allowRemoveCheckBox
            // 
            this.allowRemoveCheckBox.Location = new System.Drawing.Point(8, 64);
            this.allowRemoveCheckBox.Name = "allowRemoveCheckBox";
            this.allowRemoveCheckBox.TabIndex = 2;
            this.allowRemoveCheckBox.Text = "Allow Remove";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.allowNewCheckBox);
            this.groupBox1.Controls.Add(this.allowRemoveCheckBox);
            this.groupBox1.Controls.Add(this.allowEditCheckBox);
            this.groupBox1.Location = new System.Drawing.Point(8, 8);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(116, 92);
            this.groupBox1.TabIndex = 3;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Updatability";
            // 
            // columnsGrid
            // 
            this.columnsGrid.CaptionText = "Columns";
            this.columnsGrid.DataMember = "";
            this.columnsGrid.HeaderForeColor = System.Drawing.SystemColors.ControlText;
            this.columnsGrid.Location = new System.Drawing.Point(136, 36);
            this.columnsGrid.Name = "columnsGrid";
            this.columnsGrid.Size = new System.Drawing.Size(616, 320);
            this.columnsGrid.TabIndex = 4;
            // 
            // autoGenerateColumnsCheckBox
            // 
            this.autoGenerateColumnsCheckBox.Location = new System.Drawing.Point(136, 8);
            this.autoGenerateColumnsCheckBox.Name = "autoGenerateColumnsCheckBox";
            this.autoGenerateColumnsCheckBox.Size = new System.Drawing.Size(192, 24);
            this.autoGenerateColumnsCheckBox.TabIndex = 5;
            this.autoGenerateColumnsCheckBox.Text = "Auto Generate Columns";
            // 
            // ObjectViewConfigurationDialog
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(762, 368);
            this.Controls.Add(this.autoGenerateColumnsCheckBox);
            this.Controls.Add(this.columnsGrid);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "ObjectViewConfigurationDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "ObjectView Configuration";
            this.Load += new System.EventHandler(this.ObjectViewConfigurationDialog_Load);
            this.groupBox1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.columnsGrid)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Bindings are added on Load, once InitializeComponent has created the check boxes and the
        /// constructor has stored objectView. Each check box writes back to the matching ObjectView
        /// property, and the grid lists the view's columns. The check boxes bind through a
        /// one-element array, because the view is itself a list and binding to it directly would
        /// look the property up among its row columns.
        /// </summary>
        private void ObjectViewConfigurationDialog_Load(object sender, System.EventArgs e)
        {
            ObjectView[] view = new ObjectView[] { objectView };
            allowNewCheckBox.DataBindings.Add("Checked", view, "AllowNew");
            allowEditCheckBox.DataBindings.Add("Checked", view, "AllowEdit");
            allowRemoveCheckBox.DataBindings.Add("Checked", view, "AllowRemove");
            autoGenerateColumnsCheckBox.DataBindings.Add("Checked", view, "AutoGenerateColumns");
            // The grid is given the view's own column collection, not a copy.
            columnsGrid.DataSource = objectView.Columns;
        }
    }
}
