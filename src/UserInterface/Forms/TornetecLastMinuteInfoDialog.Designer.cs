// Do not change this file manually. Use resources to change the properties of the screen.
namespace torneTec.SetupGen.Bootstrapper.UserInterface.Forms
{
    /// <summary>
    /// Define a last minute information form, which shows the read-me text of the installation source.
    /// </summary>
    public class TornetecLastMinuteInfoDialog : global::System.Windows.Forms.Form
    {
        /// <summary>
        /// Define the component associated with the window.
        /// </summary>
        private global::System.ComponentModel.IContainer components;

        /// <summary>
        /// Define a top panel with the controls of the last minute information screen.
        /// </summary>
        private global::System.Windows.Forms.Panel pnlTopPanel;

        /// <summary>
        /// Define the logo of a last minute information screen.
        /// </summary>
        private global::System.Windows.Forms.PictureBox picTornetecLogo;

        /// <summary>
        /// Define a middle panel with the controls of a last minute information screen.
        /// </summary>
        private global::System.Windows.Forms.Panel pnlMiddlePanel;

        /// <summary>
        /// Define a bottom panel with the controls of a last minute information screen.
        /// </summary>
        private global::System.Windows.Forms.Panel pnlBottomPanel;

        /// <summary>
        /// Define the header title of a last minute information screen.
        /// </summary>
        private global::System.Windows.Forms.Label lblHeaderTitle;

        /// <summary>
        /// Define the header title text of a last minute information screen.
        /// </summary>
        private global::System.Windows.Forms.Label lblHeaderText;

        /// <summary>
        /// Define the cancel button of a last minute information screen.
        /// </summary>
        private global::System.Windows.Forms.Button btnCancel;

        /// <summary>
        /// Define the back button of a last minute information screen.
        /// </summary>
        private global::System.Windows.Forms.Button btnBack;

        /// <summary>
        /// Define the next button of a last minute information screen.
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
        /// Define the information text box of a last minute information screen.
        /// </summary>
        public global::System.Windows.Forms.RichTextBox richTextBoxInfo;

        /// <summary>
        /// Initialize a new instance of the last minute information screen window.
        /// </summary>
        public TornetecLastMinuteInfoDialog()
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
            global::System.ComponentModel.ComponentResourceManager resources = new global::System.ComponentModel.ComponentResourceManager(typeof(TornetecLastMinuteInfoDialog));
            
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
            
            // Create an instance richTextBoxInfo
            this.richTextBoxInfo = new global::System.Windows.Forms.RichTextBox();
            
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
            
            // Suspend layout of pnlBottomPanel.
            this.pnlBottomPanel.SuspendLayout();
            
            // Suspend layout of TornetecLastMinuteInfoDialog.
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
            this.pnlMiddlePanel.Controls.Add(this.richTextBoxInfo);
            this.pnlMiddlePanel.Controls.Add(this.gbxDividerTopMiddlePanel);
            this.pnlMiddlePanel.Name = "pnlMiddlePanel";
            
            // 
            // richTextBoxInfo
            // 
            resources.ApplyResources(this.richTextBoxInfo, "richTextBoxInfo");
            this.richTextBoxInfo.AccessibleRole = global::System.Windows.Forms.AccessibleRole.Text;
            this.richTextBoxInfo.BackColor = global::System.Drawing.SystemColors.Window;
            this.richTextBoxInfo.ReadOnly = true;
            this.richTextBoxInfo.Name = "richTextBoxInfo";
            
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
            // TornetecLastMinuteInfoDialog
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
            this.Name = "TornetecLastMinuteInfoDialog";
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
            
            // Resume layout of TornetecLastMinuteInfoDialog.
            this.ResumeLayout(false);
        }
    }
}
