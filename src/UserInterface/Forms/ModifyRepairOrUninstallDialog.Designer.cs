// Do not change this file manually. Use resources to change the properties of the screen.
namespace torneTec.SetupGen.Bootstrapper.UserInterface.Forms
{
    /// <summary>
    /// Define a maintenance form, which asks whether to modify, repair or uninstall the installed products.
    /// </summary>
    public class ModifyRepairOrUninstallDialog : global::System.Windows.Forms.Form
    {
        /// <summary>
        /// Define the component associated with the window.
        /// </summary>
        private global::System.ComponentModel.IContainer components;

        /// <summary>
        /// Define a top panel with the controls of the maintenance screen.
        /// </summary>
        private global::System.Windows.Forms.Panel pnlTopPanel;

        /// <summary>
        /// Define the logo of a maintenance screen.
        /// </summary>
        private global::System.Windows.Forms.PictureBox picTornetecLogo;

        /// <summary>
        /// Define a middle panel with the controls of a maintenance screen.
        /// </summary>
        private global::System.Windows.Forms.Panel pnlMiddlePanel;

        /// <summary>
        /// Define a bottom panel with the controls of a maintenance screen.
        /// </summary>
        private global::System.Windows.Forms.Panel pnlBottomPanel;

        /// <summary>
        /// Define the header title of a maintenance screen.
        /// </summary>
        private global::System.Windows.Forms.Label lblHeaderTitle;

        /// <summary>
        /// Define the header title text of a maintenance screen.
        /// </summary>
        private global::System.Windows.Forms.Label lblHeaderText;

        /// <summary>
        /// Define the cancel button of a maintenance screen.
        /// </summary>
        private global::System.Windows.Forms.Button btnCancel;

        /// <summary>
        /// Define the back button of a maintenance screen.
        /// </summary>
        private global::System.Windows.Forms.Button btnBack;

        /// <summary>
        /// Define the next button of a maintenance screen.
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
        /// Define the installation information of a maintenance screen.
        /// </summary>
        public global::System.Windows.Forms.Label lblMaintenanceInfo;

        /// <summary>
        /// Define the modify option of a maintenance screen.
        /// </summary>
        public global::System.Windows.Forms.RadioButton radModify;

        /// <summary>
        /// Define the modify description of a maintenance screen.
        /// </summary>
        public global::System.Windows.Forms.Label lblModify;

        /// <summary>
        /// Define the modify icon of a maintenance screen.
        /// </summary>
        public global::System.Windows.Forms.PictureBox picModify;

        /// <summary>
        /// Define the repair option of a maintenance screen.
        /// </summary>
        public global::System.Windows.Forms.RadioButton radRepair;

        /// <summary>
        /// Define the repair description of a maintenance screen.
        /// </summary>
        public global::System.Windows.Forms.Label lblRepair;

        /// <summary>
        /// Define the repair icon of a maintenance screen.
        /// </summary>
        public global::System.Windows.Forms.PictureBox picRepair;

        /// <summary>
        /// Define the uninstall option of a maintenance screen.
        /// </summary>
        public global::System.Windows.Forms.RadioButton radUninstall;

        /// <summary>
        /// Define the uninstall description of a maintenance screen.
        /// </summary>
        private global::System.Windows.Forms.Label lblUninstall;

        /// <summary>
        /// Define the uninstall icon of a maintenance screen.
        /// </summary>
        private global::System.Windows.Forms.PictureBox picUninstall;

        /// <summary>
        /// Initialize a new instance of the maintenance screen window.
        /// </summary>
        public ModifyRepairOrUninstallDialog()
        {
            InitializeComponent();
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
        /// Define the event information of loading the window: the option selected before the
        /// window is shown (radModify.Select() etc.) becomes the checked one, also where the
        /// selected control does not get the focus when the window is shown.
        /// </summary>
        /// <param name="sender">The sender of the window.</param>
        /// <param name="e">Contains the event data.</param>
        private void ModifyRepairOrUninstallDialog_Load(object sender, global::System.EventArgs e)
        {
            global::System.Windows.Forms.RadioButton selectedOption = this.ActiveControl as global::System.Windows.Forms.RadioButton;
            if (null != selectedOption)
            {
                selectedOption.Checked = true;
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
            global::System.ComponentModel.ComponentResourceManager resources = new global::System.ComponentModel.ComponentResourceManager(typeof(ModifyRepairOrUninstallDialog));
            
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
            
            // Create an instance lblMaintenanceInfo
            this.lblMaintenanceInfo = new global::System.Windows.Forms.Label();
            
            // Create an instance radModify
            this.radModify = new global::System.Windows.Forms.RadioButton();
            
            // Create an instance lblModify
            this.lblModify = new global::System.Windows.Forms.Label();
            
            // Create an instance picModify
            this.picModify = new global::System.Windows.Forms.PictureBox();
            
            // Create an instance radRepair
            this.radRepair = new global::System.Windows.Forms.RadioButton();
            
            // Create an instance lblRepair
            this.lblRepair = new global::System.Windows.Forms.Label();
            
            // Create an instance picRepair
            this.picRepair = new global::System.Windows.Forms.PictureBox();
            
            // Create an instance radUninstall
            this.radUninstall = new global::System.Windows.Forms.RadioButton();
            
            // Create an instance lblUninstall
            this.lblUninstall = new global::System.Windows.Forms.Label();
            
            // Create an instance picUninstall
            this.picUninstall = new global::System.Windows.Forms.PictureBox();
            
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
            
            // Suspend layout of pnlTopPanel.
            this.pnlTopPanel.SuspendLayout();
            
            // Begin init of picTornetecLogo.
            ((global::System.ComponentModel.ISupportInitialize)(this.picTornetecLogo)).BeginInit();
            
            // Suspend layout of pnlMiddlePanel.
            this.pnlMiddlePanel.SuspendLayout();
            
            // Begin init of picModify.
            ((global::System.ComponentModel.ISupportInitialize)(this.picModify)).BeginInit();
            
            // Begin init of picRepair.
            ((global::System.ComponentModel.ISupportInitialize)(this.picRepair)).BeginInit();
            
            // Begin init of picUninstall.
            ((global::System.ComponentModel.ISupportInitialize)(this.picUninstall)).BeginInit();
            
            // Suspend layout of pnlBottomPanel.
            this.pnlBottomPanel.SuspendLayout();
            
            // Suspend layout of ModifyRepairOrUninstallDialog.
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
            this.pnlMiddlePanel.Controls.Add(this.lblMaintenanceInfo);
            this.pnlMiddlePanel.Controls.Add(this.radModify);
            this.pnlMiddlePanel.Controls.Add(this.lblModify);
            this.pnlMiddlePanel.Controls.Add(this.picModify);
            this.pnlMiddlePanel.Controls.Add(this.radRepair);
            this.pnlMiddlePanel.Controls.Add(this.lblRepair);
            this.pnlMiddlePanel.Controls.Add(this.picRepair);
            this.pnlMiddlePanel.Controls.Add(this.radUninstall);
            this.pnlMiddlePanel.Controls.Add(this.lblUninstall);
            this.pnlMiddlePanel.Controls.Add(this.picUninstall);
            this.pnlMiddlePanel.Controls.Add(this.gbxDividerTopMiddlePanel);
            this.pnlMiddlePanel.Name = "pnlMiddlePanel";
            
            // 
            // lblMaintenanceInfo
            // 
            resources.ApplyResources(this.lblMaintenanceInfo, "lblMaintenanceInfo");
            this.lblMaintenanceInfo.AccessibleRole = global::System.Windows.Forms.AccessibleRole.StaticText;
            this.lblMaintenanceInfo.Name = "lblMaintenanceInfo";
            
            // 
            // radModify
            // 
            resources.ApplyResources(this.radModify, "radModify");
            this.radModify.AccessibleRole = global::System.Windows.Forms.AccessibleRole.RadioButton;
            this.radModify.Checked = true;
            this.radModify.TabStop = true;
            this.radModify.UseVisualStyleBackColor = true;
            this.radModify.Name = "radModify";
            
            // 
            // lblModify
            // 
            resources.ApplyResources(this.lblModify, "lblModify");
            this.lblModify.AccessibleRole = global::System.Windows.Forms.AccessibleRole.StaticText;
            this.lblModify.Name = "lblModify";
            
            // 
            // picModify
            // 
            resources.ApplyResources(this.picModify, "picModify");
            this.picModify.AccessibleRole = global::System.Windows.Forms.AccessibleRole.Graphic;
            this.picModify.TabStop = false;
            this.picModify.Name = "picModify";
            
            // 
            // radRepair
            // 
            resources.ApplyResources(this.radRepair, "radRepair");
            this.radRepair.AccessibleRole = global::System.Windows.Forms.AccessibleRole.RadioButton;
            this.radRepair.UseVisualStyleBackColor = true;
            this.radRepair.Name = "radRepair";
            
            // 
            // lblRepair
            // 
            resources.ApplyResources(this.lblRepair, "lblRepair");
            this.lblRepair.AccessibleRole = global::System.Windows.Forms.AccessibleRole.StaticText;
            this.lblRepair.Name = "lblRepair";
            
            // 
            // picRepair
            // 
            resources.ApplyResources(this.picRepair, "picRepair");
            this.picRepair.AccessibleRole = global::System.Windows.Forms.AccessibleRole.Graphic;
            this.picRepair.TabStop = false;
            this.picRepair.Name = "picRepair";
            
            // 
            // radUninstall
            // 
            resources.ApplyResources(this.radUninstall, "radUninstall");
            this.radUninstall.AccessibleRole = global::System.Windows.Forms.AccessibleRole.RadioButton;
            this.radUninstall.UseVisualStyleBackColor = true;
            this.radUninstall.Name = "radUninstall";
            
            // 
            // lblUninstall
            // 
            resources.ApplyResources(this.lblUninstall, "lblUninstall");
            this.lblUninstall.AccessibleRole = global::System.Windows.Forms.AccessibleRole.StaticText;
            this.lblUninstall.Name = "lblUninstall";
            
            // 
            // picUninstall
            // 
            resources.ApplyResources(this.picUninstall, "picUninstall");
            this.picUninstall.AccessibleRole = global::System.Windows.Forms.AccessibleRole.Graphic;
            this.picUninstall.TabStop = false;
            this.picUninstall.Name = "picUninstall";
            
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
            // ModifyRepairOrUninstallDialog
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
            this.Name = "ModifyRepairOrUninstallDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = global::System.Windows.Forms.SizeGripStyle.Hide;
            this.Load += new global::System.EventHandler(this.ModifyRepairOrUninstallDialog_Load);
            
            // Resume layout of pnlTopPanel.
            this.pnlTopPanel.ResumeLayout(false);
            
            // End init of picTornetecLogo.
            ((global::System.ComponentModel.ISupportInitialize)(this.picTornetecLogo)).EndInit();
            
            // Resume layout of pnlMiddlePanel.
            this.pnlMiddlePanel.ResumeLayout(false);
            
            // End init of picModify.
            ((global::System.ComponentModel.ISupportInitialize)(this.picModify)).EndInit();
            
            // End init of picRepair.
            ((global::System.ComponentModel.ISupportInitialize)(this.picRepair)).EndInit();
            
            // End init of picUninstall.
            ((global::System.ComponentModel.ISupportInitialize)(this.picUninstall)).EndInit();
            
            // Resume layout of pnlBottomPanel.
            this.pnlBottomPanel.ResumeLayout(false);
            
            // Resume layout of ModifyRepairOrUninstallDialog.
            this.ResumeLayout(false);
        }
    }
}
