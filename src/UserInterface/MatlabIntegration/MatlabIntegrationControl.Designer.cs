namespace torneTec.SetupGen.Bootstrapper.UserInterface.MatlabIntegration
{
    partial class MatlabIntegrationControl
    {
        private System.ComponentModel.IContainer components;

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
            this.components = new System.ComponentModel.Container();
            this.dataGridMatlabInstallations = new System.Windows.Forms.DataGridView();
            this.Selected = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.MLRelease = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.MatlabVersion = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.RootDir = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.buttonAddNewMatlabInstallation = new System.Windows.Forms.Button();
            this.toolTipButtons = new System.Windows.Forms.ToolTip(this.components);
            this.buttonRemoveNewMatlabInstallation = new System.Windows.Forms.Button();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridMatlabInstallations)).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // dataGridMatlabInstallations
            // 
            this.dataGridMatlabInstallations.AllowUserToAddRows = false;
            this.dataGridMatlabInstallations.AllowUserToDeleteRows = false;
            this.dataGridMatlabInstallations.AllowUserToResizeRows = false;
            this.dataGridMatlabInstallations.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridMatlabInstallations.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Selected,
            this.MLRelease,
            this.MatlabVersion,
            this.RootDir});
            this.dataGridMatlabInstallations.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridMatlabInstallations.Location = new System.Drawing.Point(3, 3);
            this.dataGridMatlabInstallations.MultiSelect = false;
            this.dataGridMatlabInstallations.Name = "dataGridMatlabInstallations";
            this.dataGridMatlabInstallations.RowHeadersVisible = false;
            this.dataGridMatlabInstallations.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGridMatlabInstallations.Size = new System.Drawing.Size(481, 248);
            this.dataGridMatlabInstallations.TabIndex = 0;
            this.dataGridMatlabInstallations.ColumnHeaderMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dataGridMatlabInstallations_ColumnHeaderMouseClick);
            this.dataGridMatlabInstallations.SelectionChanged += new System.EventHandler(this.dataGridMatlabInstallations_SelectionChanged);
            // 
            // Selected
            // 
            this.Selected.HeaderText = "Connect to";
            this.Selected.Name = "Selected";
            this.Selected.Width = 80;
            // 
            // MLRelease
            // 
            this.MLRelease.HeaderText = "MATLAB Release";
            this.MLRelease.Name = "MLRelease";
            this.MLRelease.ReadOnly = true;
            this.MLRelease.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            // 
            // MatlabVersion
            // 
            this.MatlabVersion.HeaderText = "MATLAB Version";
            this.MatlabVersion.Name = "MatlabVersion";
            this.MatlabVersion.ReadOnly = true;
            this.MatlabVersion.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.MatlabVersion.Width = 80;
            // 
            // RootDir
            // 
            this.RootDir.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.RootDir.HeaderText = "Root Directory";
            this.RootDir.MinimumWidth = 80;
            this.RootDir.Name = "RootDir";
            this.RootDir.ReadOnly = true;
            this.RootDir.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // buttonAddNewMatlabInstallation
            // 
            this.buttonAddNewMatlabInstallation.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonAddNewMatlabInstallation.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonAddNewMatlabInstallation.Location = new System.Drawing.Point(304, 3);
            this.buttonAddNewMatlabInstallation.Name = "buttonAddNewMatlabInstallation";
            this.buttonAddNewMatlabInstallation.Size = new System.Drawing.Size(174, 23);
            this.buttonAddNewMatlabInstallation.TabIndex = 1;
            this.buttonAddNewMatlabInstallation.Text = "Add MATLAB";
            this.toolTipButtons.SetToolTip(this.buttonAddNewMatlabInstallation, "Add MATLAB Installation to view");
            this.buttonAddNewMatlabInstallation.UseVisualStyleBackColor = true;
            this.buttonAddNewMatlabInstallation.Click += new System.EventHandler(this.buttonAddNewMatlabInstallation_Click);
            // 
            // buttonRemoveNewMatlabInstallation
            // 
            this.buttonRemoveNewMatlabInstallation.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonRemoveNewMatlabInstallation.Enabled = false;
            this.buttonRemoveNewMatlabInstallation.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonRemoveNewMatlabInstallation.Location = new System.Drawing.Point(104, 3);
            this.buttonRemoveNewMatlabInstallation.Name = "buttonRemoveNewMatlabInstallation";
            this.buttonRemoveNewMatlabInstallation.Size = new System.Drawing.Size(174, 23);
            this.buttonRemoveNewMatlabInstallation.TabIndex = 2;
            this.buttonRemoveNewMatlabInstallation.Text = "Remove MATLAB";
            this.toolTipButtons.SetToolTip(this.buttonRemoveNewMatlabInstallation, "Remove MATLAB Installation from view");
            this.buttonRemoveNewMatlabInstallation.UseVisualStyleBackColor = true;
            this.buttonRemoveNewMatlabInstallation.Click += new System.EventHandler(this.buttonRemoveNewMatlabInstallation_Click);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.dataGridMatlabInstallations, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 0, 1);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 35F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(487, 289);
            this.tableLayoutPanel1.TabIndex = 3;
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.tableLayoutPanel2.ColumnCount = 3;
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 200F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 200F));
            this.tableLayoutPanel2.Controls.Add(this.buttonAddNewMatlabInstallation, 1, 0);
            this.tableLayoutPanel2.Controls.Add(this.buttonRemoveNewMatlabInstallation, 1, 0);
            this.tableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel2.Location = new System.Drawing.Point(3, 257);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 1;
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.Size = new System.Drawing.Size(481, 29);
            this.tableLayoutPanel2.TabIndex = 1;
            // 
            // MatlabIntegrationControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.AutoSize = true;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F);
            this.Name = "MatlabIntegrationControl";
            this.Size = new System.Drawing.Size(487, 289);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridMatlabInstallations)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.DataGridView dataGridMatlabInstallations;
        private System.Windows.Forms.Button buttonAddNewMatlabInstallation;
        private System.Windows.Forms.ToolTip toolTipButtons;
        private System.Windows.Forms.DataGridViewCheckBoxColumn Selected;
        private System.Windows.Forms.DataGridViewTextBoxColumn MLRelease;
        private System.Windows.Forms.DataGridViewTextBoxColumn MatlabVersion;
        private System.Windows.Forms.DataGridViewTextBoxColumn RootDir;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.Button buttonRemoveNewMatlabInstallation;
    }
}
