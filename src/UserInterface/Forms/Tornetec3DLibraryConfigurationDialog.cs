namespace torneTec.SetupGen.Bootstrapper.UserInterface.Forms
{
    /// <summary>
    /// Define a form that configures the 3-D library: the folder of the library (M3D_LIBRARY) and
    /// the folder of the custom objects (CUSTOMOBJECTS). It shows the values of these properties
    /// and Next writes the entered folders back to them.
    /// </summary>
    public class Tornetec3DLibraryConfigurationDialog : global::System.Windows.Forms.Form
    {
        /// <summary>
        /// Define the component associated with the window.
        /// </summary>
        private global::System.ComponentModel.IContainer components;

        /// <summary>
        /// Define a top panel with the controls of the 3-D library screen.
        /// </summary>
        private global::System.Windows.Forms.Panel pnlTopPanel;

        /// <summary>
        /// Define the logo of a 3-D library screen.
        /// </summary>
        private global::System.Windows.Forms.PictureBox picTornetecLogo;

        /// <summary>
        /// Define a middle panel with the controls of a 3-D library screen.
        /// </summary>
        private global::System.Windows.Forms.Panel pnlMiddlePanel;

        /// <summary>
        /// Define a bottom panel with the controls of a 3-D library screen.
        /// </summary>
        private global::System.Windows.Forms.Panel pnlBottomPanel;

        /// <summary>
        /// Define the header title of a 3-D library screen.
        /// </summary>
        private global::System.Windows.Forms.Label lblHeaderTitle;

        /// <summary>
        /// Define the header title text of a 3-D library screen.
        /// </summary>
        private global::System.Windows.Forms.Label lblHeaderText;

        /// <summary>
        /// Define the cancel button of a 3-D library screen.
        /// </summary>
        private global::System.Windows.Forms.Button btnCancel;

        /// <summary>
        /// Define the back button of a 3-D library screen.
        /// </summary>
        private global::System.Windows.Forms.Button btnBack;

        /// <summary>
        /// Define the next button of a 3-D library screen.
        /// </summary>
        private global::System.Windows.Forms.Button btnNext;

        /// <summary>
        /// Define the line between the middle panel and the bottom panel.
        /// </summary>
        private global::System.Windows.Forms.GroupBox gbxDividerMiddleBottomPanel;

        /// <summary>
        /// Define the line between the top panel and the middle panel.
        /// </summary>
        private global::System.Windows.Forms.GroupBox gbxDividerTopMiddlePanel;

        /// <summary>
        /// Define the caption of the library folder box of a 3-D library screen.
        /// </summary>
        private global::System.Windows.Forms.Label lblLibraryPath;

        /// <summary>
        /// Define the library folder box of a 3-D library screen.
        /// </summary>
        private global::System.Windows.Forms.TextBox txtLibraryPath;

        /// <summary>
        /// Define the browse button of the library folder box of a 3-D library screen.
        /// </summary>
        private global::System.Windows.Forms.Button btnBrowseLibraryPath;

        /// <summary>
        /// Define the caption of the custom objects folder box of a 3-D library screen.
        /// </summary>
        private global::System.Windows.Forms.Label lblCustomObjectsPath;

        /// <summary>
        /// Define the custom objects folder box of a 3-D library screen.
        /// </summary>
        private global::System.Windows.Forms.TextBox txtCustomObjectsPath;

        /// <summary>
        /// Define the browse button of the custom objects folder box of a 3-D library screen.
        /// </summary>
        private global::System.Windows.Forms.Button btnBrowseCustomObjectsPath;

        /// <summary>
        /// Define the information below the folder boxes of a 3-D library screen.
        /// </summary>
        private global::System.Windows.Forms.Label lblInfo;

        /// <summary>
        /// Define the folder dialog of the browse buttons.
        /// </summary>
        private global::System.Windows.Forms.FolderBrowserDialog folderBrowserDialog;

        /// <summary>
        /// Initialize a new instance of the 3-D library screen window with the folders configured so far.
        /// </summary>
        public Tornetec3DLibraryConfigurationDialog()
        {
            InitializeComponent();

            global::torneTec.SetupGen.Bootstrapper.DataStores.PropertyStore properties = global::torneTec.SetupGen.Bootstrapper.DataStores.PropertyStore.GlobalProperties;
            this.txtLibraryPath.Text = properties.GetProperty("M3D_LIBRARY");
            this.txtCustomObjectsPath.Text = properties.GetProperty("CUSTOMOBJECTS");
        }

        /// <summary>
        /// Define the event information of next button.
        /// </summary>
        /// <param name="sender">The sender of next button.</param>
        /// <param name="e">Contains the event data.</param>
        private void btnNext_Click(object sender, global::System.EventArgs e)
        {
            // The entered folders become the configuration of the 3-D library.
            global::torneTec.SetupGen.Bootstrapper.DataStores.PropertyStore properties = global::torneTec.SetupGen.Bootstrapper.DataStores.PropertyStore.GlobalProperties;
            properties.AddProperty("M3D_LIBRARY", this.txtLibraryPath.Text.Trim().TrimEnd('\\'));
            properties.AddProperty("CUSTOMOBJECTS", this.txtCustomObjectsPath.Text.Trim().TrimEnd('\\'));

            // Set the OK button as the DialogResult
            this.DialogResult = global::System.Windows.Forms.DialogResult.OK;
        }

        /// <summary>
        /// Define the event information of back button.
        /// </summary>
        /// <param name="sender">The sender of back button.</param>
        /// <param name="e">Contains the event data.</param>
        private void btnBack_Click(object sender, global::System.EventArgs e)
        {
            // Set the retry button as the DialogResult
            this.DialogResult = global::System.Windows.Forms.DialogResult.Retry;
        }

        /// <summary>
        /// Define the event information of Cancel button.
        /// </summary>
        /// <param name="sender">The sender of Cancel button.</param>
        /// <param name="e">Contains the event data.</param>
        private void btnCancel_Click(object sender, global::System.EventArgs e)
        {
            // Set the Cancel button as the DialogResult
            this.DialogResult = global::System.Windows.Forms.DialogResult.Cancel;
        }

        /// <summary>
        /// Define the event information of the browse button of the library folder.
        /// </summary>
        /// <param name="sender">The sender of the browse button.</param>
        /// <param name="e">Contains the event data.</param>
        private void btnBrowseLibraryPath_Click(object sender, global::System.EventArgs e)
        {
            BrowseForFolder(this.txtLibraryPath);
        }

        /// <summary>
        /// Define the event information of the browse button of the custom objects folder.
        /// </summary>
        /// <param name="sender">The sender of the browse button.</param>
        /// <param name="e">Contains the event data.</param>
        private void btnBrowseCustomObjectsPath_Click(object sender, global::System.EventArgs e)
        {
            BrowseForFolder(this.txtCustomObjectsPath);
        }

        /// <summary>
        /// Open the folder dialog at the folder of the given box and take the selected folder into it.
        /// </summary>
        /// <param name="pathBox">The box with the folder.</param>
        private void BrowseForFolder(global::System.Windows.Forms.TextBox pathBox)
        {
            this.folderBrowserDialog.SelectedPath = pathBox.Text.Trim();
            if (global::System.Windows.Forms.DialogResult.OK == this.folderBrowserDialog.ShowDialog(this))
            {
                pathBox.Text = this.folderBrowserDialog.SelectedPath;
            }
        }

        /// <summary>
        /// Clean up the resources being used.
        /// </summary>
        /// <param name="disposing">The disposing.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Initialize the controls of the dialog.
        /// </summary>
        private void InitializeComponent()
        {
            // Create a new instance for component resource manager.
            global::System.ComponentModel.ComponentResourceManager resources = new global::System.ComponentModel.ComponentResourceManager(typeof(Tornetec3DLibraryConfigurationDialog));
            
            // Create an instance pnlTopPanel
            this.pnlTopPanel = new global::System.Windows.Forms.Panel();
            
            // Create an instance lblHeaderText
            this.lblHeaderText = new global::System.Windows.Forms.Label();
            
            // Create an instance lblHeaderTitle
            this.lblHeaderTitle = new global::System.Windows.Forms.Label();
            
            // Create an instance picTornetecLogo
            this.picTornetecLogo = new global::System.Windows.Forms.PictureBox();
            
            // Create an instance pnlMiddlePanel
            this.pnlMiddlePanel = new global::System.Windows.Forms.Panel();
            
            // Create an instance lblLibraryPath
            this.lblLibraryPath = new global::System.Windows.Forms.Label();
            
            // Create an instance txtLibraryPath
            this.txtLibraryPath = new global::System.Windows.Forms.TextBox();
            
            // Create an instance btnBrowseLibraryPath
            this.btnBrowseLibraryPath = new global::System.Windows.Forms.Button();
            
            // Create an instance lblCustomObjectsPath
            this.lblCustomObjectsPath = new global::System.Windows.Forms.Label();
            
            // Create an instance txtCustomObjectsPath
            this.txtCustomObjectsPath = new global::System.Windows.Forms.TextBox();
            
            // Create an instance btnBrowseCustomObjectsPath
            this.btnBrowseCustomObjectsPath = new global::System.Windows.Forms.Button();
            
            // Create an instance lblInfo
            this.lblInfo = new global::System.Windows.Forms.Label();
            
            // Create an instance gbxDividerTopMiddlePanel
            this.gbxDividerTopMiddlePanel = new global::System.Windows.Forms.GroupBox();
            
            // Create an instance pnlBottomPanel
            this.pnlBottomPanel = new global::System.Windows.Forms.Panel();
            
            // Create an instance gbxDividerMiddleBottomPanel
            this.gbxDividerMiddleBottomPanel = new global::System.Windows.Forms.GroupBox();
            
            // Create an instance btnBack
            this.btnBack = new global::System.Windows.Forms.Button();
            
            // Create an instance btnNext
            this.btnNext = new global::System.Windows.Forms.Button();
            
            // Create an instance btnCancel
            this.btnCancel = new global::System.Windows.Forms.Button();
            
            // Create an instance folderBrowserDialog
            this.folderBrowserDialog = new global::System.Windows.Forms.FolderBrowserDialog();
            
            // Suspend layout of pnlTopPanel.
            this.pnlTopPanel.SuspendLayout();
            
            // Begin init of picTornetecLogo.
            ((global::System.ComponentModel.ISupportInitialize)(this.picTornetecLogo)).BeginInit();
            
            // Suspend layout of pnlMiddlePanel.
            this.pnlMiddlePanel.SuspendLayout();
            
            // Suspend layout of pnlBottomPanel.
            this.pnlBottomPanel.SuspendLayout();
            
            // Suspend layout of Tornetec3DLibraryConfigurationDialog.
            this.SuspendLayout();
            
            // 
            // pnlTopPanel
            // 
            resources.ApplyResources(this.pnlTopPanel, "pnlTopPanel");
            this.pnlTopPanel.AccessibleRole = global::System.Windows.Forms.AccessibleRole.Grouping;
            this.pnlTopPanel.BackColor = global::System.Drawing.Color.White;
            this.pnlTopPanel.Controls.Add(this.lblHeaderText);
            this.pnlTopPanel.Controls.Add(this.lblHeaderTitle);
            this.pnlTopPanel.Controls.Add(this.picTornetecLogo);
            this.pnlTopPanel.Name = "pnlTopPanel";
            
            // 
            // lblHeaderText
            // 
            resources.ApplyResources(this.lblHeaderText, "lblHeaderText");
            this.lblHeaderText.AccessibleRole = global::System.Windows.Forms.AccessibleRole.StaticText;
            this.lblHeaderText.AutoEllipsis = true;
            this.lblHeaderText.Name = "lblHeaderText";
            
            // 
            // lblHeaderTitle
            // 
            resources.ApplyResources(this.lblHeaderTitle, "lblHeaderTitle");
            this.lblHeaderTitle.AccessibleRole = global::System.Windows.Forms.AccessibleRole.StaticText;
            this.lblHeaderTitle.Name = "lblHeaderTitle";
            
            // 
            // picTornetecLogo
            // 
            resources.ApplyResources(this.picTornetecLogo, "picTornetecLogo");
            this.picTornetecLogo.AccessibleRole = global::System.Windows.Forms.AccessibleRole.Graphic;
            this.picTornetecLogo.Image = global::torneTec.SetupGen.Bootstrapper.UserInterface.Forms.Resources.Resources.imgdSPACELogo;
            this.picTornetecLogo.TabStop = false;
            this.picTornetecLogo.Name = "picTornetecLogo";
            
            // 
            // pnlMiddlePanel
            // 
            resources.ApplyResources(this.pnlMiddlePanel, "pnlMiddlePanel");
            this.pnlMiddlePanel.AccessibleRole = global::System.Windows.Forms.AccessibleRole.Grouping;
            this.pnlMiddlePanel.BackColor = global::System.Drawing.Color.Transparent;
            this.pnlMiddlePanel.Controls.Add(this.lblLibraryPath);
            this.pnlMiddlePanel.Controls.Add(this.txtLibraryPath);
            this.pnlMiddlePanel.Controls.Add(this.btnBrowseLibraryPath);
            this.pnlMiddlePanel.Controls.Add(this.lblCustomObjectsPath);
            this.pnlMiddlePanel.Controls.Add(this.txtCustomObjectsPath);
            this.pnlMiddlePanel.Controls.Add(this.btnBrowseCustomObjectsPath);
            this.pnlMiddlePanel.Controls.Add(this.lblInfo);
            this.pnlMiddlePanel.Controls.Add(this.gbxDividerTopMiddlePanel);
            this.pnlMiddlePanel.Name = "pnlMiddlePanel";
            
            // 
            // lblLibraryPath
            // 
            resources.ApplyResources(this.lblLibraryPath, "lblLibraryPath");
            this.lblLibraryPath.AccessibleRole = global::System.Windows.Forms.AccessibleRole.StaticText;
            this.lblLibraryPath.Name = "lblLibraryPath";
            
            // 
            // txtLibraryPath
            // 
            resources.ApplyResources(this.txtLibraryPath, "txtLibraryPath");
            this.txtLibraryPath.AccessibleRole = global::System.Windows.Forms.AccessibleRole.Text;
            this.txtLibraryPath.AutoCompleteMode = global::System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            this.txtLibraryPath.AutoCompleteSource = global::System.Windows.Forms.AutoCompleteSource.FileSystemDirectories;
            this.txtLibraryPath.Name = "txtLibraryPath";
            
            // 
            // btnBrowseLibraryPath
            // 
            resources.ApplyResources(this.btnBrowseLibraryPath, "btnBrowseLibraryPath");
            this.btnBrowseLibraryPath.AccessibleRole = global::System.Windows.Forms.AccessibleRole.PushButton;
            this.btnBrowseLibraryPath.UseVisualStyleBackColor = true;
            this.btnBrowseLibraryPath.Click += new global::System.EventHandler(this.btnBrowseLibraryPath_Click);
            this.btnBrowseLibraryPath.Name = "btnBrowseLibraryPath";
            
            // 
            // lblCustomObjectsPath
            // 
            resources.ApplyResources(this.lblCustomObjectsPath, "lblCustomObjectsPath");
            this.lblCustomObjectsPath.AccessibleRole = global::System.Windows.Forms.AccessibleRole.StaticText;
            this.lblCustomObjectsPath.Name = "lblCustomObjectsPath";
            
            // 
            // txtCustomObjectsPath
            // 
            resources.ApplyResources(this.txtCustomObjectsPath, "txtCustomObjectsPath");
            this.txtCustomObjectsPath.AccessibleRole = global::System.Windows.Forms.AccessibleRole.Text;
            this.txtCustomObjectsPath.AutoCompleteMode = global::System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            this.txtCustomObjectsPath.AutoCompleteSource = global::System.Windows.Forms.AutoCompleteSource.FileSystemDirectories;
            this.txtCustomObjectsPath.Name = "txtCustomObjectsPath";
            
            // 
            // btnBrowseCustomObjectsPath
            // 
            resources.ApplyResources(this.btnBrowseCustomObjectsPath, "btnBrowseCustomObjectsPath");
            this.btnBrowseCustomObjectsPath.AccessibleRole = global::System.Windows.Forms.AccessibleRole.PushButton;
            this.btnBrowseCustomObjectsPath.UseVisualStyleBackColor = true;
            this.btnBrowseCustomObjectsPath.Click += new global::System.EventHandler(this.btnBrowseCustomObjectsPath_Click);
            this.btnBrowseCustomObjectsPath.Name = "btnBrowseCustomObjectsPath";
            
            // 
            // lblInfo
            // 
            resources.ApplyResources(this.lblInfo, "lblInfo");
            this.lblInfo.AccessibleRole = global::System.Windows.Forms.AccessibleRole.StaticText;
            this.lblInfo.Name = "lblInfo";
            
            // 
            // gbxDividerTopMiddlePanel
            // 
            resources.ApplyResources(this.gbxDividerTopMiddlePanel, "gbxDividerTopMiddlePanel");
            this.gbxDividerTopMiddlePanel.AccessibleRole = global::System.Windows.Forms.AccessibleRole.Separator;
            this.gbxDividerTopMiddlePanel.BackColor = global::System.Drawing.Color.Transparent;
            this.gbxDividerTopMiddlePanel.TabStop = false;
            this.gbxDividerTopMiddlePanel.Name = "gbxDividerTopMiddlePanel";
            
            // 
            // pnlBottomPanel
            // 
            resources.ApplyResources(this.pnlBottomPanel, "pnlBottomPanel");
            this.pnlBottomPanel.AccessibleRole = global::System.Windows.Forms.AccessibleRole.Grouping;
            this.pnlBottomPanel.BackColor = global::System.Drawing.Color.Transparent;
            this.pnlBottomPanel.Controls.Add(this.gbxDividerMiddleBottomPanel);
            this.pnlBottomPanel.Controls.Add(this.btnBack);
            this.pnlBottomPanel.Controls.Add(this.btnNext);
            this.pnlBottomPanel.Controls.Add(this.btnCancel);
            this.pnlBottomPanel.Name = "pnlBottomPanel";
            
            // 
            // gbxDividerMiddleBottomPanel
            // 
            resources.ApplyResources(this.gbxDividerMiddleBottomPanel, "gbxDividerMiddleBottomPanel");
            this.gbxDividerMiddleBottomPanel.AccessibleRole = global::System.Windows.Forms.AccessibleRole.Separator;
            this.gbxDividerMiddleBottomPanel.TabStop = false;
            this.gbxDividerMiddleBottomPanel.Name = "gbxDividerMiddleBottomPanel";
            
            // 
            // btnBack
            // 
            resources.ApplyResources(this.btnBack, "btnBack");
            this.btnBack.AccessibleRole = global::System.Windows.Forms.AccessibleRole.PushButton;
            this.btnBack.UseVisualStyleBackColor = true;
            this.btnBack.Click += new global::System.EventHandler(this.btnBack_Click);
            this.btnBack.Name = "btnBack";
            
            // 
            // btnNext
            // 
            resources.ApplyResources(this.btnNext, "btnNext");
            this.btnNext.AccessibleRole = global::System.Windows.Forms.AccessibleRole.PushButton;
            this.btnNext.UseVisualStyleBackColor = true;
            this.btnNext.Click += new global::System.EventHandler(this.btnNext_Click);
            this.btnNext.Name = "btnNext";
            
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.AccessibleRole = global::System.Windows.Forms.AccessibleRole.PushButton;
            this.btnCancel.DialogResult = global::System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new global::System.EventHandler(this.btnCancel_Click);
            this.btnCancel.Name = "btnCancel";
            
            // 
            // folderBrowserDialog
            // 
            resources.ApplyResources(this.folderBrowserDialog, "folderBrowserDialog");
            this.folderBrowserDialog.RootFolder = global::System.Environment.SpecialFolder.MyComputer;
            
            // 
            // Tornetec3DLibraryConfigurationDialog
            // 
            this.AcceptButton = this.btnNext;
            resources.ApplyResources(this, "$this");
            this.AccessibleRole = global::System.Windows.Forms.AccessibleRole.Dialog;
            this.AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ControlBox = false;
            this.Controls.Add(this.pnlBottomPanel);
            this.Controls.Add(this.pnlMiddlePanel);
            this.Controls.Add(this.pnlTopPanel);
            this.FormBorderStyle = global::System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Tornetec3DLibraryConfigurationDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = global::System.Windows.Forms.SizeGripStyle.Hide;
            
            // Resume layout of pnlTopPanel.
            this.pnlTopPanel.ResumeLayout(false);
            
            // End init of picTornetecLogo.
            ((global::System.ComponentModel.ISupportInitialize)(this.picTornetecLogo)).EndInit();
            
            // Resume layout of pnlMiddlePanel.
            this.pnlMiddlePanel.ResumeLayout(false);
            
            // Resume layout of pnlBottomPanel.
            this.pnlBottomPanel.ResumeLayout(false);
            
            // Resume layout of Tornetec3DLibraryConfigurationDialog.
            this.ResumeLayout(false);
        }
    }
}
