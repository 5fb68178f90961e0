using System;
using System.IO;
using System.Windows.Forms;

namespace Licensemanager
{
    /// <summary>
    /// Main window: lists the configured product with its licence and trial state and opens
    /// ManageForm for it. Shows German text when ActivationForm.bDe is true, English otherwise.
    /// </summary>
    public class LicenseManager : Form
    {
        readonly bool bDe = ActivationForm.bDe;
        readonly ActivationForm.LicenseInfo _info = ActivationForm.license;

        DataGridView grid;
        Button btnManage;

        public LicenseManager()
        {
            InitializeComponent();

            Text = bDe ? "Lizenzverwaltung" : "License manager";
            grid.Columns.Add("product", bDe ? "Produkt" : "Product");
            grid.Columns.Add("license", bDe ? "Lizenz" : "License");
            grid.Columns.Add("trial", "Trial");
            btnManage.Text = bDe ? "Verwalten…" : "Manage…";

            RefreshRow();
        }

        /// <summary>
        /// Re-reads the product's licence and trial state and shows it in the grid's row.
        /// </summary>
        private void RefreshRow()
        {
            ActivationForm.CheckLicense(_info);
            grid.Rows.Clear();
            grid.Rows.Add(_info.Product, _info.Status, _info.TrialStatus);
        }

        private void manageBtn_Click(object sender, EventArgs e)
        {
            using (var form = new ManageForm(_info, RefreshRow, bDe))
                form.ShowDialog(this);
        }

        /// <summary>
        /// Appends time, code and message of a LexActivator error to error.log in the working
        /// directory.
        /// </summary>
        public static void LogError(Cryptlex.LexActivatorException ex) =>
            File.AppendAllText("error.log", $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {ex.Code} {ex.Message}{Environment.NewLine}");

        private void InitializeComponent()
        {
            this.grid = new System.Windows.Forms.DataGridView();
            this.btnManage = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.grid)).BeginInit();
            this.SuspendLayout();

            this.grid.Location = new System.Drawing.Point(12, 12);
            this.grid.Size = new System.Drawing.Size(516, 120);
            this.grid.ReadOnly = true;
            this.grid.AllowUserToAddRows = false;
            this.grid.AllowUserToDeleteRows = false;
            this.grid.RowHeadersVisible = false;
            this.grid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.grid.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.grid.CellDoubleClick += (s, e) => { if (e.RowIndex >= 0) manageBtn_Click(s, e); };

            this.btnManage.Location = new System.Drawing.Point(12, 145);
            this.btnManage.Width = 165;
            this.btnManage.Height = 30;
            this.btnManage.Click += new System.EventHandler(this.manageBtn_Click);

            ClientSize = new System.Drawing.Size(540, 190);
            this.Controls.AddRange(new System.Windows.Forms.Control[] { this.grid, this.btnManage });
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;

            ((System.ComponentModel.ISupportInitialize)(this.grid)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
