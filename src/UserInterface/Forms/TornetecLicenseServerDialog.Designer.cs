// Do not change this file manually. Use resources to change the properties of the screen.
namespace torneTec.SetupGen.Bootstrapper.UserInterface.Forms
{
    /// <summary>
    /// Define a license server form.
    /// </summary>
    public class TornetecLicenseServerDialog : global::System.Windows.Forms.Form
    {
        /// <summary>
        /// Define the component associated with the window.
        /// </summary>
        private global::System.ComponentModel.IContainer components;

        /// <summary>
        /// Define a top panel with the controls of the license server screen.
        /// </summary>
        private global::System.Windows.Forms.Panel pnlTopPanel;

        /// <summary>
        /// Define the dSPACElogo of a license server screen.
        /// </summary>
        private global::System.Windows.Forms.PictureBox picTornetecLogo;

        /// <summary>
        /// Define a middle panel with the controls of a license server screen.
        /// </summary>
        private global::System.Windows.Forms.Panel pnlMiddlePanel;

        /// <summary>
        /// Define a bottom panel with the controls of a license server screen.
        /// </summary>
        private global::System.Windows.Forms.Panel pnlBottomPanel;

        /// <summary>
        /// Define the header title of a license server screen.
        /// </summary>
        private global::System.Windows.Forms.Label lblHeaderTitle;

        /// <summary>
        /// Define the header title text of a license server screen.
        /// </summary>
        private global::System.Windows.Forms.Label lblHeaderText;

        /// <summary>
        /// Define the cancel button of a license server screen.
        /// </summary>
        private global::System.Windows.Forms.Button btnCancel;

        /// <summary>
        /// Define the back button of a license server screen.
        /// </summary>
        private global::System.Windows.Forms.Button btnBack;

        /// <summary>
        /// Define the next button of a license server screen.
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
        /// Define the License server name label of a license server screen.
        /// </summary>
        private global::System.Windows.Forms.Label lblLicServerName;

        /// <summary>
        /// Define the License server port label of a license server screen.
        /// </summary>
        private global::System.Windows.Forms.Label lblLicServerPort;

        /// <summary>
        /// Define the License server label name info of a license server screen.
        /// </summary>
        private global::System.Windows.Forms.Label lblLicServerNameInfo;

        /// <summary>
        /// Define the License server port label port info of a license server screen.
        /// </summary>
        private global::System.Windows.Forms.Label lblLicServerPortInfo;

        /// <summary>
        /// Define the License server label 2 of a license server screen.
        /// </summary>
        private global::System.Windows.Forms.Label lblLicServer2;

        /// <summary>
        /// Define the License server label 3 of a license server screen.
        /// </summary>
        private global::System.Windows.Forms.Label lblLicServer3;

        /// <summary>
        /// Define the License server textbox.
        /// </summary>
        public global::System.Windows.Forms.TextBox txtLicServerName;

        /// <summary>
        /// Define the License server port textbox.
        /// </summary>
        public global::System.Windows.Forms.TextBox txtLicServerPort;

        /// <summary>
        /// Initialize a new instance of the license server screen window.
        /// </summary>
        public TornetecLicenseServerDialog()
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
            // Set the cancel button as the DialogResult
            this.DialogResult = global::System.Windows.Forms.DialogResult.Cancel;
        }

        /// <summary>
        /// Define the event information of license server name label.
        /// </summary>
        /// <param name="sender">The sender of license server name label.</param>
        /// <param name="e">Contains the event data.</param>
        private void label1_Click(object sender, global::System.EventArgs e)
        {
        }

        /// <summary>
        /// Define the event information of license server port textbox.
        /// </summary>
        /// <param name="sender">The sender of license server port textbox.</param>
        /// <param name="e">Contains the event data.</param>
        private void txtLicServerPort_TextChanged(object sender, global::System.EventArgs e)
        {
        }

        /// <summary>
        /// Define the event information of license server port textbox key down event.
        /// </summary>
        /// <param name="sender">The sender of license server port textbox key down event.</param>
        /// <param name="e">Contains the event data.</param>
        private void txtLicServerPort_KeyDown(object sender, global::System.Windows.Forms.KeyEventArgs e)
        {
        }

        /// <summary>
        /// Define the event information of license sever port textbox key press event.
        /// </summary>
        /// <param name="sender">The sender of license server port textbox key press event.</param>
        /// <param name="e">Contains the event data.</param>
        private void txtLicServerPort_KeyPress(object sender, global::System.Windows.Forms.KeyPressEventArgs e)
        {
            // The allowed characters are the digits and '\b'
            string charAllowed = "1234567890\b";

            // To check does not matched with characters in charallowed string.
            if (charAllowed.IndexOf(e.KeyChar.ToString()) < 0)
            {
                // if e.handled is true then event cancel.
                e.Handled = true;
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
            global::System.ComponentModel.ComponentResourceManager resources = new global::System.ComponentModel.ComponentResourceManager(typeof(TornetecLicenseServerDialog));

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

            // Create an instance lblLicServer3
            this.lblLicServer3 = new global::System.Windows.Forms.Label();

            // Create an instance lblLicServer2
            this.lblLicServer2 = new global::System.Windows.Forms.Label();

            // Create an instance lblLicServerPortInfo
            this.lblLicServerPortInfo = new global::System.Windows.Forms.Label();

            // Create an instance lblLicServerNameInfo
            this.lblLicServerNameInfo = new global::System.Windows.Forms.Label();

            // Create an instance txtLicServerPort
            this.txtLicServerPort = new global::System.Windows.Forms.TextBox();

            // Create an instance lblLicServerPort
            this.lblLicServerPort = new global::System.Windows.Forms.Label();

            // Create an instance txtLicServerName
            this.txtLicServerName = new global::System.Windows.Forms.TextBox();

            // Create an instance lblLicServerName
            this.lblLicServerName = new global::System.Windows.Forms.Label();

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

            // Suspend layout of TornetecLicenseServerDialog.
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
            this.picTornetecLogo.InitialImage = null;
            this.picTornetecLogo.Name = "picTornetecLogo";
            this.picTornetecLogo.TabStop = false;
            // 
            // pnlMiddlePanel
            // 
            resources.ApplyResources(this.pnlMiddlePanel, "pnlMiddlePanel");
            this.pnlMiddlePanel.AccessibleRole = global::System.Windows.Forms.AccessibleRole.Grouping;
            this.pnlMiddlePanel.BackColor = global::System.Drawing.Color.Transparent;
            this.pnlMiddlePanel.Controls.Add(this.lblLicServer3);
            this.pnlMiddlePanel.Controls.Add(this.lblLicServer2);
            this.pnlMiddlePanel.Controls.Add(this.lblLicServerPortInfo);
            this.pnlMiddlePanel.Controls.Add(this.lblLicServerNameInfo);
            this.pnlMiddlePanel.Controls.Add(this.txtLicServerPort);
            this.pnlMiddlePanel.Controls.Add(this.lblLicServerPort);
            this.pnlMiddlePanel.Controls.Add(this.txtLicServerName);
            this.pnlMiddlePanel.Controls.Add(this.lblLicServerName);
            this.pnlMiddlePanel.Controls.Add(this.gbxDividerTopMiddlePanel);
            this.pnlMiddlePanel.Name = "pnlMiddlePanel";

            // 
            // lblLicServer3
            // 
            resources.ApplyResources(this.lblLicServer3, "lblLicServer3");
            this.lblLicServer3.Name = "lblLicServer3";

            // 
            // lblLicServer2
            // 
            resources.ApplyResources(this.lblLicServer2, "lblLicServer2");
            this.lblLicServer2.Name = "lblLicServer2";

            // 
            // lblLicServerPortInfo
            // 
            resources.ApplyResources(this.lblLicServerPortInfo, "lblLicServerPortInfo");
            this.lblLicServerPortInfo.Name = "lblLicServerPortInfo";

            // 
            // lblLicServerNameInfo
            // 
            resources.ApplyResources(this.lblLicServerNameInfo, "lblLicServerNameInfo");
            this.lblLicServerNameInfo.Name = "lblLicServerNameInfo";

            // 
            // txtLicServerPort
            // 
            resources.ApplyResources(this.txtLicServerPort, "txtLicServerPort");
            this.txtLicServerPort.Name = "txtLicServerPort";
            this.txtLicServerPort.TextChanged += new global::System.EventHandler(this.txtLicServerPort_TextChanged);
            this.txtLicServerPort.KeyDown += new global::System.Windows.Forms.KeyEventHandler(this.txtLicServerPort_KeyDown);
            this.txtLicServerPort.KeyPress += new global::System.Windows.Forms.KeyPressEventHandler(this.txtLicServerPort_KeyPress);

            // 
            // lblLicServerPort
            // 
            resources.ApplyResources(this.lblLicServerPort, "lblLicServerPort");
            this.lblLicServerPort.Name = "lblLicServerPort";

            // 
            // txtLicServerName
            // 
            resources.ApplyResources(this.txtLicServerName, "txtLicServerName");
            this.txtLicServerName.Name = "txtLicServerName";

            // 
            // lblLicServerName
            // 
            resources.ApplyResources(this.lblLicServerName, "lblLicServerName");
            this.lblLicServerName.Name = "lblLicServerName";
            this.lblLicServerName.Click += new global::System.EventHandler(this.label1_Click);
            // 
            // gbxDividerTopMiddlePanel
            // 
            resources.ApplyResources(this.gbxDividerTopMiddlePanel, "gbxDividerTopMiddlePanel");
            this.gbxDividerTopMiddlePanel.AccessibleRole = global::System.Windows.Forms.AccessibleRole.Separator;
            this.gbxDividerTopMiddlePanel.BackColor = global::System.Drawing.Color.Transparent;
            this.gbxDividerTopMiddlePanel.Name = "gbxDividerTopMiddlePanel";
            this.gbxDividerTopMiddlePanel.TabStop = false;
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
            this.gbxDividerMiddleBottomPanel.Name = "gbxDividerMiddleBottomPanel";
            this.gbxDividerMiddleBottomPanel.TabStop = false;
            // 
            // btnBack
            // 
            resources.ApplyResources(this.btnBack, "btnBack");
            this.btnBack.AccessibleRole = global::System.Windows.Forms.AccessibleRole.PushButton;
            this.btnBack.Name = "btnBack";
            this.btnBack.UseVisualStyleBackColor = true;
            this.btnBack.Click += new global::System.EventHandler(this.btnBack_Click);

            // 
            // btnNext
            // 
            resources.ApplyResources(this.btnNext, "btnNext");
            this.btnNext.AccessibleRole = global::System.Windows.Forms.AccessibleRole.PushButton;
            this.btnNext.Name = "btnNext";
            this.btnNext.UseVisualStyleBackColor = true;
            this.btnNext.Click += new global::System.EventHandler(this.btnNext_Click);

            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.AccessibleRole = global::System.Windows.Forms.AccessibleRole.PushButton;
            this.btnCancel.DialogResult = global::System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new global::System.EventHandler(this.btnCancel_Click);

            // 
            // TornetecLicenseServerDialog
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
            this.Name = "TornetecLicenseServerDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = global::System.Windows.Forms.SizeGripStyle.Hide;

            // Resume Layout of TopPanel.
            this.pnlTopPanel.ResumeLayout(false);
            ((global::System.ComponentModel.ISupportInitialize)(this.picTornetecLogo)).EndInit();

            // Resume Layout of MiddlePanel.
            this.pnlMiddlePanel.ResumeLayout(false);
            this.pnlMiddlePanel.PerformLayout();

            // Resume Layout of BottomPanel.
            this.pnlBottomPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
