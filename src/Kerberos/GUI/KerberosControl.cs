/*
 * Windows Forms control that edits a server-side KerberosService's users in a grid: a read-only
 * name column plus one checkbox column for each value of the enum T. Attach builds the columns,
 * fills the grid and wires the handlers. Ticking a box writes that row's permissions back through
 * UpdateUser. The Add and Remove buttons raise OnAdd and OnRemove, whose handlers change the
 * service and then refill the grid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Kerberos.Server;

namespace Kerberos.GUI
{
    public class KerberosControl : UserControl
    {

        public delegate void AddEvent(string name, string password);
        public delegate void RemoveEvent(string name);
        /// <summary>
        /// Raised by the Remove button after the user confirms. Attach adds a handler that removes
        /// the user and refreshes the grid.
        /// </summary>
        public RemoveEvent OnRemove = null;
        public AddEvent OnAdd = null;

        /// <summary>
        /// True while UpdateGrid writes cells, so the CellValueChanged handler ignores those
        /// programmatic changes instead of sending them back to the service.
        /// </summary>
        private bool stoped = false;

        #region Winforms designer stuff

        private IContainer components;

        #endregion

        private DataGridView dataGridUsers;
        private Button buttonRemove;
        private Button buttonAdd;
        private DataGridViewTextBoxColumn ColumnName;

        public KerberosControl()
        {
            InitializeComponent();
        }

        private void UpdateGrid<T>(KerberosService<T> service, T[] allPermissions)
        {
            stoped = true;
            var users = service.GetUsers();
            // Setting RowCount resizes the grid to the current user list. Existing rows are
            // reused, and every cell is overwritten below.
            dataGridUsers.RowCount = users.Length;
            for (int i = 0; i < users.Length; i++)
            {
                dataGridUsers.Rows[i].Cells[0].Value = users[i].Name;
                for (int j = 0; j < allPermissions.Length; j++)
                {
                    // Column j+1 matches allPermissions[j] because column 0 holds the name and
                    // Attach added the checkbox columns in enum order. For example, with values
                    // {Read, Write}, a user holding only Write gets the cells false, true.
                    dataGridUsers.Rows[i].Cells[j + 1].Value = users[i].Permissions.Contains(allPermissions[j]);
                }
            }
            stoped = false;
        }

        public void Attach<T>(KerberosService<T> service)
        {
            // T must be an enum type, or Enum.GetValues throws.
            T[] allPermissions = (T[])Enum.GetValues(typeof(T));

            foreach (var item in allPermissions)
            {
                var col = new DataGridViewCheckBoxColumn();
                col.HeaderText = item.ToString();
                col.Width = 50;
                dataGridUsers.Columns.Add(col);
            }

            UpdateGrid(service, allPermissions);



            // Commits each checkbox click at once, so CellValueChanged fires on the click rather
            // than when the cell loses focus.
            dataGridUsers.CurrentCellDirtyStateChanged += dataGridUsers_CurrentCellDirtyStateChanged;

            dataGridUsers.CellValueChanged += (object sender, DataGridViewCellEventArgs e) =>
            {
                if (stoped == true)
                    return;

                int row = e.RowIndex;

                string name = (string)dataGridUsers.Rows[row].Cells[0].Value;

                List<T> permissions = new List<T>();

                for (int i = 0; i < allPermissions.Length; i++)
                {
                    // Every checkbox in the row is read, so the service gets the row's whole
                    // permission set, not only the box that changed.
                    if ((bool)dataGridUsers.Rows[row].Cells[i + 1].Value)
                    {
                        permissions.Add(allPermissions[i]);
                    }
                }

                service.UpdateUser(name, permissions.ToArray());

            };

            this.OnAdd += (string name, string password) =>
            {
                // A new user starts with just the first enum value as its permission.
                T[] permissions = new T[] { allPermissions[0]};

                try
                {
                    service.AddUser(name, password, permissions);
                }
                catch (Exception ex)
                {
                    // A failed insert is reported in a dialog, and the grid is refreshed either
                    // way.
                    MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                UpdateGrid(service, allPermissions);
            };

            this.OnRemove += (string name) =>
            {
                service.RemoveUser(name);
                UpdateGrid(service, allPermissions);
            };
        }

        private void dataGridUsers_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            if (dataGridUsers.IsCurrentCellDirty)
            {
                dataGridUsers.CommitEdit(DataGridViewDataErrorContexts.Commit);
            }
        }

        private void buttonRemove_Click(object sender, EventArgs e)
        {
            // MultiSelect is off and selection is full-row, so at most one row can be selected
            // here.
            if (dataGridUsers.SelectedRows.Count > 0)
            {
                int index = dataGridUsers.SelectedRows[0].Index;

                string name = (string)dataGridUsers.Rows[index].Cells[0].Value;

                if (MessageBox.Show(string.Format("Do you realy want to remove user: {0}", name), "Confirmation", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
                {
                    if (this.OnRemove != null)
                        this.OnRemove(name);
                }

            }
        }

        private void buttonAdd_Click(object sender, EventArgs e)
        {
            EditUser dialog = new EditUser();

            if (dialog.ShowDialog() == DialogResult.OK)
            {
                if (this.OnAdd != null)
                    this.OnAdd(dialog.UserName, dialog.Password);
            }
        }

        #region WinForm desginer stuff

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.dataGridUsers = new System.Windows.Forms.DataGridView();
            this.buttonRemove = new System.Windows.Forms.Button();
            this.buttonAdd = new System.Windows.Forms.Button();
            this.ColumnName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridUsers)).BeginInit();
            this.SuspendLayout();
            // 
            // dataGridUsers
            // 
            this.dataGridUsers.AllowUserToAddRows = false;
            this.dataGridUsers.AllowUserToResizeColumns = false;
            this.dataGridUsers.AllowUserToResizeRows = false;
            this.dataGridUsers.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dataGridUsers.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridUsers.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ColumnName});
            this.dataGridUsers.Location = new System.Drawing.Point(0, 0);
            this.dataGridUsers.MultiSelect = false;
            this.dataGridUsers.Name = "dataGridUsers";
            this.dataGridUsers.RowHeadersVisible = false;
            this.dataGridUsers.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGridUsers.Size = new System.Drawing.Size(323, 296);
            this.dataGridUsers.TabIndex = 7;
            // 
            // buttonRemove
            // 
            this.buttonRemove.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonRemove.Location = new System.Drawing.Point(3, 302);
            this.buttonRemove.Name = "buttonRemove";
            this.buttonRemove.Size = new System.Drawing.Size(75, 41);
            this.buttonRemove.TabIndex = 8;
            this.buttonRemove.Text = "Remove";
            this.buttonRemove.UseVisualStyleBackColor = true;
            this.buttonRemove.Click += new System.EventHandler(this.buttonRemove_Click);
            // 
            // buttonAdd
            // 
            this.buttonAdd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonAdd.Location = new System.Drawing.Point(245, 302);
            this.buttonAdd.Name = "buttonAdd";
            this.buttonAdd.Size = new System.Drawing.Size(75, 41);
            this.buttonAdd.TabIndex = 9;
            this.buttonAdd.Text = "Add";
            this.buttonAdd.UseVisualStyleBackColor = true;
            this.buttonAdd.Click += new System.EventHandler(this.buttonAdd_Click);
            // 
            // ColumnName
            // 
            this.ColumnName.DataPropertyName = "Name";
            this.ColumnName.HeaderText = "Name";
            this.ColumnName.Name = "ColumnName";
            this.ColumnName.ReadOnly = true;
            // 
            // KerberosControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.buttonAdd);
            this.Controls.Add(this.buttonRemove);
            this.Controls.Add(this.dataGridUsers);
            this.Name = "KerberosControl";
            this.Size = new System.Drawing.Size(323, 346);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridUsers)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion



    }
}
