namespace torneTec.SetupGen.Bootstrapper.UserInterface.Forms
{
    /// <summary>
    /// Define a path selection form: the user enters a folder or a file or selects it with the
    /// browse button, which opens a folder or a file dialog as the browser information block says.
    /// </summary>
    public class TornetecGetPathTemplateDialog : global::System.Windows.Forms.Form
    {
        /// <summary>
        /// Define the component associated with the window.
        /// </summary>
        private global::System.ComponentModel.IContainer components;

        /// <summary>
        /// Define a top panel with the controls of the path selection screen.
        /// </summary>
        private global::System.Windows.Forms.Panel pnlTopPanel;

        /// <summary>
        /// Define the logo of a path selection screen.
        /// </summary>
        private global::System.Windows.Forms.PictureBox picTornetecLogo;

        /// <summary>
        /// Define a middle panel with the controls of a path selection screen.
        /// </summary>
        private global::System.Windows.Forms.Panel pnlMiddlePanel;

        /// <summary>
        /// Define a bottom panel with the controls of a path selection screen.
        /// </summary>
        private global::System.Windows.Forms.Panel pnlBottomPanel;

        /// <summary>
        /// Define the header title of a path selection screen.
        /// </summary>
        public global::System.Windows.Forms.Label lblHeaderTitle;

        /// <summary>
        /// Define the header title text of a path selection screen.
        /// </summary>
        public global::System.Windows.Forms.Label lblHeaderText;

        /// <summary>
        /// Define the cancel button of a path selection screen.
        /// </summary>
        private global::System.Windows.Forms.Button btnCancel;

        /// <summary>
        /// Define the back button of a path selection screen.
        /// </summary>
        public global::System.Windows.Forms.Button btnBack;

        /// <summary>
        /// Define the next button of a path selection screen.
        /// </summary>
        private global::System.Windows.Forms.Button btnNext;

        /// <summary>
        /// Define the skip button of a path selection screen.
        /// </summary>
        public global::System.Windows.Forms.Button btnSkip;

        /// <summary>
        /// Define the line between the middle panel and the bottom panel.
        /// </summary>
        private global::System.Windows.Forms.GroupBox gbxDividerMiddleBottomPanel;

        /// <summary>
        /// Define the line between the top panel and the middle panel.
        /// </summary>
        private global::System.Windows.Forms.GroupBox gbxDividerTopMiddlePanel;

        /// <summary>
        /// Define the information above the path box of a path selection screen.
        /// </summary>
        public global::System.Windows.Forms.Label lblPathBoxInfo;

        /// <summary>
        /// Define the path box of a path selection screen.
        /// </summary>
        public global::System.Windows.Forms.TextBox txtPath;

        /// <summary>
        /// Define the browse button of a path selection screen.
        /// </summary>
        private global::System.Windows.Forms.Button btnBrowse;

        /// <summary>
        /// Define the text below the path box of a path selection screen.
        /// </summary>
        public global::System.Windows.Forms.Label lblPathBoxText;

        /// <summary>
        /// Define the folder dialog of the browse button.
        /// </summary>
        private global::System.Windows.Forms.FolderBrowserDialog folderBrowserDialog;

        /// <summary>
        /// Define the file dialog of the browse button.
        /// </summary>
        private global::System.Windows.Forms.OpenFileDialog openFileDialog;

        /// <summary>
        /// Define what the browse button asks for.
        /// </summary>
        private FolderOrFileBrowserInfoBlock m_BrowserInfo;

        /// <summary>
        /// Initialize a new instance of the path selection screen window.
        /// </summary>
        /// <param name="browserInfo">Tells what the browse button asks for and the path shown first.</param>
        public TornetecGetPathTemplateDialog(FolderOrFileBrowserInfoBlock browserInfo)
        {
            InitializeComponent();

            // The browse button asks for the path as the information block says.
            this.m_BrowserInfo = browserInfo;

            // The path box starts with the initial path. A file path box completes file names as well.
            this.txtPath.Text = browserInfo.InitialDirectory;
            if (BrowseDialogKind.File == browserInfo.DialogKind)
            {
                this.txtPath.AutoCompleteSource = global::System.Windows.Forms.AutoCompleteSource.FileSystem;
            }
        }

        /// <summary>
        /// Define the event information of skip button.
        /// </summary>
        /// <param name="sender">The sender of skip button.</param>
        /// <param name="e">Contains the event data.</param>
        private void btnSkip_Click(object sender, global::System.EventArgs e)
        {
            // Set the ignore button as the DialogResult, the wizard takes it as a skipped step
            this.DialogResult = global::System.Windows.Forms.DialogResult.Ignore;
        }

        /// <summary>
        /// Define the event information of next button.
        /// </summary>
        /// <param name="sender">The sender of next button.</param>
        /// <param name="e">Contains the event data.</param>
        private void btnNext_Click(object sender, global::System.EventArgs e)
        {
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
        /// Define the event information of browse button: it opens the folder or the file dialog at
        /// the path entered so far and takes the selected path into the path box.
        /// </summary>
        /// <param name="sender">The sender of browse button.</param>
        /// <param name="e">Contains the event data.</param>
        private void btnBrowse_Click(object sender, global::System.EventArgs e)
        {
            string path = this.txtPath.Text.Trim();

            if (BrowseDialogKind.Folder == this.m_BrowserInfo.DialogKind)
            {
                this.folderBrowserDialog.Description = this.m_BrowserInfo.Title;
                this.folderBrowserDialog.SelectedPath = path;
                if (global::System.Windows.Forms.DialogResult.OK == this.folderBrowserDialog.ShowDialog(this))
                {
                    this.txtPath.Text = this.folderBrowserDialog.SelectedPath;
                }
            }
            else
            {
                this.openFileDialog.Title = this.m_BrowserInfo.Title;
                this.openFileDialog.Filter = this.m_BrowserInfo.Filter;

                // The dialog opens in the folder entered, or in the folder of the file entered.
                if (global::System.IO.Directory.Exists(path))
                {
                    this.openFileDialog.InitialDirectory = path;
                    this.openFileDialog.FileName = string.Empty;
                }
                else if (global::System.IO.File.Exists(path))
                {
                    this.openFileDialog.InitialDirectory = global::System.IO.Path.GetDirectoryName(path);
                    this.openFileDialog.FileName = global::System.IO.Path.GetFileName(path);
                }

                if (global::System.Windows.Forms.DialogResult.OK == this.openFileDialog.ShowDialog(this))
                {
                    this.txtPath.Text = this.openFileDialog.FileName;
                }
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
            global::System.ComponentModel.ComponentResourceManager resources = new global::System.ComponentModel.ComponentResourceManager(typeof(TornetecGetPathTemplateDialog));
            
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
            
            // Create an instance lblPathBoxInfo
            this.lblPathBoxInfo = new global::System.Windows.Forms.Label();
            
            // Create an instance txtPath
            this.txtPath = new global::System.Windows.Forms.TextBox();
            
            // Create an instance btnBrowse
            this.btnBrowse = new global::System.Windows.Forms.Button();
            
            // Create an instance lblPathBoxText
            this.lblPathBoxText = new global::System.Windows.Forms.Label();
            
            // Create an instance gbxDividerTopMiddlePanel
            this.gbxDividerTopMiddlePanel = new global::System.Windows.Forms.GroupBox();
            
            // Create an instance pnlBottomPanel
            this.pnlBottomPanel = new global::System.Windows.Forms.Panel();
            
            // Create an instance gbxDividerMiddleBottomPanel
            this.gbxDividerMiddleBottomPanel = new global::System.Windows.Forms.GroupBox();
            
            // Create an instance btnSkip
            this.btnSkip = new global::System.Windows.Forms.Button();
            
            // Create an instance btnBack
            this.btnBack = new global::System.Windows.Forms.Button();
            
            // Create an instance btnNext
            this.btnNext = new global::System.Windows.Forms.Button();
            
            // Create an instance btnCancel
            this.btnCancel = new global::System.Windows.Forms.Button();
            
            // Create an instance folderBrowserDialog
            this.folderBrowserDialog = new global::System.Windows.Forms.FolderBrowserDialog();
            
            // Create an instance openFileDialog
            this.openFileDialog = new global::System.Windows.Forms.OpenFileDialog();
            
            // Suspend layout of pnlTopPanel.
            this.pnlTopPanel.SuspendLayout();
            
            // Begin init of picTornetecLogo.
            ((global::System.ComponentModel.ISupportInitialize)(this.picTornetecLogo)).BeginInit();
            
            // Suspend layout of pnlMiddlePanel.
            this.pnlMiddlePanel.SuspendLayout();
            
            // Suspend layout of pnlBottomPanel.
            this.pnlBottomPanel.SuspendLayout();
            
            // Suspend layout of TornetecGetPathTemplateDialog.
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
            this.pnlMiddlePanel.Controls.Add(this.lblPathBoxInfo);
            this.pnlMiddlePanel.Controls.Add(this.txtPath);
            this.pnlMiddlePanel.Controls.Add(this.btnBrowse);
            this.pnlMiddlePanel.Controls.Add(this.lblPathBoxText);
            this.pnlMiddlePanel.Controls.Add(this.gbxDividerTopMiddlePanel);
            this.pnlMiddlePanel.Name = "pnlMiddlePanel";
            
            // 
            // lblPathBoxInfo
            // 
            resources.ApplyResources(this.lblPathBoxInfo, "lblPathBoxInfo");
            this.lblPathBoxInfo.AccessibleRole = global::System.Windows.Forms.AccessibleRole.StaticText;
            this.lblPathBoxInfo.Name = "lblPathBoxInfo";
            
            // 
            // txtPath
            // 
            resources.ApplyResources(this.txtPath, "txtPath");
            this.txtPath.AccessibleRole = global::System.Windows.Forms.AccessibleRole.Text;
            this.txtPath.AutoCompleteMode = global::System.Windows.Forms.AutoCompleteMode.SuggestAppend;
            this.txtPath.AutoCompleteSource = global::System.Windows.Forms.AutoCompleteSource.FileSystemDirectories;
            this.txtPath.Name = "txtPath";
            
            // 
            // btnBrowse
            // 
            resources.ApplyResources(this.btnBrowse, "btnBrowse");
            this.btnBrowse.AccessibleRole = global::System.Windows.Forms.AccessibleRole.PushButton;
            this.btnBrowse.UseVisualStyleBackColor = true;
            this.btnBrowse.Click += new global::System.EventHandler(this.btnBrowse_Click);
            this.btnBrowse.Name = "btnBrowse";
            
            // 
            // lblPathBoxText
            // 
            resources.ApplyResources(this.lblPathBoxText, "lblPathBoxText");
            this.lblPathBoxText.AccessibleRole = global::System.Windows.Forms.AccessibleRole.StaticText;
            this.lblPathBoxText.Name = "lblPathBoxText";
            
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
            this.pnlBottomPanel.Controls.Add(this.btnSkip);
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
            // btnSkip
            // 
            resources.ApplyResources(this.btnSkip, "btnSkip");
            this.btnSkip.AccessibleRole = global::System.Windows.Forms.AccessibleRole.PushButton;
            this.btnSkip.UseVisualStyleBackColor = true;
            this.btnSkip.Click += new global::System.EventHandler(this.btnSkip_Click);
            this.btnSkip.Name = "btnSkip";
            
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
            this.folderBrowserDialog.RootFolder = global::System.Environment.SpecialFolder.MyComputer;
            
            // 
            // openFileDialog
            // 
            this.openFileDialog.RestoreDirectory = true;
            
            // 
            // TornetecGetPathTemplateDialog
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
            this.Name = "TornetecGetPathTemplateDialog";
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
            
            // Resume layout of TornetecGetPathTemplateDialog.
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Define the kinds of dialog the browse button can open.
        /// </summary>
        public enum BrowseDialogKind
        {
            /// <summary>
            /// A folder dialog.
            /// </summary>
            Folder,

            /// <summary>
            /// A file dialog.
            /// </summary>
            File
        }

        /// <summary>
        /// Define what the browse button of a path selection screen asks for.
        /// </summary>
        public class FolderOrFileBrowserInfoBlock
        {
            /// <summary>
            /// Initialize a new browser information block for a folder.
            /// </summary>
            public FolderOrFileBrowserInfoBlock()
            {
            }

            /// <summary>
            /// Initialize a new browser information block for the given dialog kind.
            /// </summary>
            /// <param name="dialogKind">The kind of dialog the browse button opens.</param>
            public FolderOrFileBrowserInfoBlock(BrowseDialogKind dialogKind)
            {
                this.DialogKind = dialogKind;
            }

            /// <summary>
            /// Gets or sets the kind of dialog the browse button opens.
            /// </summary>
            public BrowseDialogKind DialogKind { get; set; }

            /// <summary>
            /// Gets or sets the path the path box starts with.
            /// </summary>
            public string InitialDirectory { get; set; }

            /// <summary>
            /// Gets or sets the description of the folder dialog or the title of the file dialog.
            /// </summary>
            public string Title { get; set; }

            /// <summary>
            /// Gets or sets the file filter of the file dialog.
            /// </summary>
            public string Filter { get; set; }
        }
    }
}
