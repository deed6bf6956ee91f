using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace torneTec.SetupGen.Bootstrapper.UserInterface.Forms
{
    public class InternalErrorDialog : Form
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        private Panel pnlTopPanel;
        private PictureBox picTornetecLogo;
        private Panel pnlMiddlePanel;
        private Panel pnlBottomPanel;
        private Label lblHeaderTitle;
        private Label lblHeaderText;
        private Button btnOk;
        private GroupBox gbxDividerMiddleBottomPanel;
        private GroupBox gbxDividerTopMiddlePanel;
        public Label lblShortError;
        private Label lblLogfileLocationHeader;
        public Label lblLogfileLocation;

        /// <summary>
        /// Creates a new internal error dialog instance.
        /// </summary>
        public InternalErrorDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the modal dialog window with the error message.
        /// </summary>
        /// <param name="shortErrorMsg">A short message text.</param>
        /// <param name="longErrorMsg">A message text.</param>
        public static void ShowInternalErrorDialog(string shortErrorMsg, string longErrorMsg)
        {
            // Log this error message.
            Helpers.Logging.Log.Logger.Error("Show internal error message dialog:");
            Helpers.Logging.Log.Logger.Error("Short error message: \"{0}\".", shortErrorMsg);
            Helpers.Logging.Log.Logger.Error("Long error message:");
            using (System.IO.StringReader longErrorMsgReader = new System.IO.StringReader(longErrorMsg))
            {
                string line = longErrorMsgReader.ReadLine();
                while (line != null)
                {
                    Helpers.Logging.Log.Logger.Error("{0}", line);
                    line = longErrorMsgReader.ReadLine();
                }
            }
            Helpers.Logging.Log.Logger.Error("End of long error message.");

            NLog.LogManager.Configuration.FindTargetByName("memory");

            // Now show the error message dialog.
            using (InternalErrorDialog errorDialog = new InternalErrorDialog())
            {
                errorDialog.lblShortError.Text = shortErrorMsg;
                errorDialog.lblLogfileLocation.Text = longErrorMsg;
                DataStores.UIAction.ShowUIDialogWithStdSize(errorDialog, BackgroundWindow.backgroundForm);
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InternalErrorDialog));
            this.pnlTopPanel = new System.Windows.Forms.Panel();
            this.lblHeaderText = new System.Windows.Forms.Label();
            this.lblHeaderTitle = new System.Windows.Forms.Label();
            this.picTornetecLogo = new System.Windows.Forms.PictureBox();
            this.pnlMiddlePanel = new System.Windows.Forms.Panel();
            this.lblLogfileLocationHeader = new System.Windows.Forms.Label();
            this.lblLogfileLocation = new System.Windows.Forms.Label();
            this.lblShortError = new System.Windows.Forms.Label();
            this.gbxDividerTopMiddlePanel = new System.Windows.Forms.GroupBox();
            this.pnlBottomPanel = new System.Windows.Forms.Panel();
            this.gbxDividerMiddleBottomPanel = new System.Windows.Forms.GroupBox();
            this.btnOk = new System.Windows.Forms.Button();
            this.pnlTopPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picTornetecLogo)).BeginInit();
            this.pnlMiddlePanel.SuspendLayout();
            this.pnlBottomPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlTopPanel
            // 
            resources.ApplyResources(this.pnlTopPanel, "pnlTopPanel");
            this.pnlTopPanel.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this.pnlTopPanel.BackColor = System.Drawing.Color.White;
            this.pnlTopPanel.Controls.Add(this.lblHeaderText);
            this.pnlTopPanel.Controls.Add(this.lblHeaderTitle);
            this.pnlTopPanel.Controls.Add(this.picTornetecLogo);
            this.pnlTopPanel.Name = "pnlTopPanel";
            // 
            // lblHeaderText
            // 
            resources.ApplyResources(this.lblHeaderText, "lblHeaderText");
            this.lblHeaderText.AccessibleRole = System.Windows.Forms.AccessibleRole.StaticText;
            this.lblHeaderText.AutoEllipsis = true;
            this.lblHeaderText.Name = "lblHeaderText";
            // 
            // lblHeaderTitle
            // 
            resources.ApplyResources(this.lblHeaderTitle, "lblHeaderTitle");
            this.lblHeaderTitle.AccessibleRole = System.Windows.Forms.AccessibleRole.StaticText;
            this.lblHeaderTitle.Name = "lblHeaderTitle";
            // 
            // picTornetecLogo
            // 
            resources.ApplyResources(this.picTornetecLogo, "picTornetecLogo");
            this.picTornetecLogo.AccessibleRole = System.Windows.Forms.AccessibleRole.Graphic;
            this.picTornetecLogo.Image = torneTec.SetupGen.Bootstrapper.UserInterface.Forms.Resources.Resources.imgdSPACELogo;
            this.picTornetecLogo.Name = "picTornetecLogo";
            this.picTornetecLogo.TabStop = false;
            // 
            // pnlMiddlePanel
            // 
            resources.ApplyResources(this.pnlMiddlePanel, "pnlMiddlePanel");
            this.pnlMiddlePanel.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this.pnlMiddlePanel.BackColor = System.Drawing.Color.Transparent;
            this.pnlMiddlePanel.Controls.Add(this.lblLogfileLocationHeader);
            this.pnlMiddlePanel.Controls.Add(this.lblLogfileLocation);
            this.pnlMiddlePanel.Controls.Add(this.lblShortError);
            this.pnlMiddlePanel.Controls.Add(this.gbxDividerTopMiddlePanel);
            this.pnlMiddlePanel.Name = "pnlMiddlePanel";
            // 
            // lblLogfileLocationHeader
            // 
            resources.ApplyResources(this.lblLogfileLocationHeader, "lblLogfileLocationHeader");
            this.lblLogfileLocationHeader.AccessibleRole = System.Windows.Forms.AccessibleRole.StaticText;
            this.lblLogfileLocationHeader.Name = "lblLogfileLocationHeader";
            // 
            // lblLogfileLocation
            // 
            resources.ApplyResources(this.lblLogfileLocation, "lblLogfileLocation");
            this.lblLogfileLocation.AccessibleRole = System.Windows.Forms.AccessibleRole.StaticText;
            this.lblLogfileLocation.Name = "lblLogfileLocation";
            // 
            // lblShortError
            // 
            resources.ApplyResources(this.lblShortError, "lblShortError");
            this.lblShortError.AccessibleRole = System.Windows.Forms.AccessibleRole.StaticText;
            this.lblShortError.Name = "lblShortError";
            // 
            // gbxDividerTopMiddlePanel
            // 
            resources.ApplyResources(this.gbxDividerTopMiddlePanel, "gbxDividerTopMiddlePanel");
            this.gbxDividerTopMiddlePanel.AccessibleRole = System.Windows.Forms.AccessibleRole.Separator;
            this.gbxDividerTopMiddlePanel.BackColor = System.Drawing.Color.Transparent;
            this.gbxDividerTopMiddlePanel.Name = "gbxDividerTopMiddlePanel";
            this.gbxDividerTopMiddlePanel.TabStop = false;
            // 
            // pnlBottomPanel
            // 
            resources.ApplyResources(this.pnlBottomPanel, "pnlBottomPanel");
            this.pnlBottomPanel.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this.pnlBottomPanel.BackColor = System.Drawing.Color.Transparent;
            this.pnlBottomPanel.Controls.Add(this.gbxDividerMiddleBottomPanel);
            this.pnlBottomPanel.Controls.Add(this.btnOk);
            this.pnlBottomPanel.Name = "pnlBottomPanel";
            // 
            // gbxDividerMiddleBottomPanel
            // 
            resources.ApplyResources(this.gbxDividerMiddleBottomPanel, "gbxDividerMiddleBottomPanel");
            this.gbxDividerMiddleBottomPanel.AccessibleRole = System.Windows.Forms.AccessibleRole.Separator;
            this.gbxDividerMiddleBottomPanel.Name = "gbxDividerMiddleBottomPanel";
            this.gbxDividerMiddleBottomPanel.TabStop = false;
            // 
            // btnOk
            // 
            resources.ApplyResources(this.btnOk, "btnOk");
            this.btnOk.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Name = "btnOk";
            this.btnOk.UseVisualStyleBackColor = true;
            // 
            // InternalErrorDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AccessibleRole = System.Windows.Forms.AccessibleRole.Dialog;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnOk;
            this.ControlBox = false;
            this.Controls.Add(this.pnlBottomPanel);
            this.Controls.Add(this.pnlMiddlePanel);
            this.Controls.Add(this.pnlTopPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "InternalErrorDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.pnlTopPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.picTornetecLogo)).EndInit();
            this.pnlMiddlePanel.ResumeLayout(false);
            this.pnlBottomPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
