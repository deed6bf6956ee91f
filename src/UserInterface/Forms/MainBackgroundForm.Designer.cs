using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace torneTec.SetupGen.Bootstrapper.UserInterface.Forms
{
    public class MainBackgroundForm : Form
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        private Label lblProgressText;
        private Label lblProgressOf;
        private Panel pnlActivity;
        private Label lblActivityText;
        public System.Windows.Forms.ProgressBar pbarProgress;
        public Label lblProgressCount;
        public Label lblProgressTotal;
        public Label lblActivity;
        public Panel pnlProgress;
        private Label lbldSPACEText;
        public Label lblDisplaynameSetupInfo;
        public Label lblSubtitle;

        public MainBackgroundForm()
        {
            InitializeComponent();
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainBackgroundForm));
            this.lbldSPACEText = new System.Windows.Forms.Label();
            this.pbarProgress = new System.Windows.Forms.ProgressBar();
            this.lblProgressText = new System.Windows.Forms.Label();
            this.lblProgressCount = new System.Windows.Forms.Label();
            this.lblProgressOf = new System.Windows.Forms.Label();
            this.lblProgressTotal = new System.Windows.Forms.Label();
            this.pnlActivity = new System.Windows.Forms.Panel();
            this.lblActivity = new System.Windows.Forms.Label();
            this.lblActivityText = new System.Windows.Forms.Label();
            this.pnlProgress = new System.Windows.Forms.Panel();
            this.lblDisplaynameSetupInfo = new System.Windows.Forms.Label();
            this.lblSubtitle = new System.Windows.Forms.Label();
            this.pnlActivity.SuspendLayout();
            this.pnlProgress.SuspendLayout();
            this.SuspendLayout();
            // 
            // lbldSPACEText
            // 
            this.lbldSPACEText.AccessibleRole = System.Windows.Forms.AccessibleRole.StaticText;
            resources.ApplyResources(this.lbldSPACEText, "lbldSPACEText");
            this.lbldSPACEText.BackColor = System.Drawing.Color.Transparent;
            this.lbldSPACEText.ForeColor = System.Drawing.Color.White;
            this.lbldSPACEText.Name = "lbldSPACEText";
            // 
            // pbarProgress
            // 
            this.pbarProgress.AccessibleRole = System.Windows.Forms.AccessibleRole.ProgressBar;
            resources.ApplyResources(this.pbarProgress, "pbarProgress");
            this.pbarProgress.Name = "pbarProgress";
            this.pbarProgress.Step = 1;
            this.pbarProgress.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            // 
            // lblProgressText
            // 
            resources.ApplyResources(this.lblProgressText, "lblProgressText");
            this.lblProgressText.AccessibleRole = System.Windows.Forms.AccessibleRole.StaticText;
            this.lblProgressText.Name = "lblProgressText";
            // 
            // lblProgressCount
            // 
            resources.ApplyResources(this.lblProgressCount, "lblProgressCount");
            this.lblProgressCount.AccessibleRole = System.Windows.Forms.AccessibleRole.Text;
            this.lblProgressCount.Name = "lblProgressCount";
            // 
            // lblProgressOf
            // 
            resources.ApplyResources(this.lblProgressOf, "lblProgressOf");
            this.lblProgressOf.AccessibleRole = System.Windows.Forms.AccessibleRole.StaticText;
            this.lblProgressOf.Name = "lblProgressOf";
            // 
            // lblProgressTotal
            // 
            resources.ApplyResources(this.lblProgressTotal, "lblProgressTotal");
            this.lblProgressTotal.AccessibleRole = System.Windows.Forms.AccessibleRole.Text;
            this.lblProgressTotal.Name = "lblProgressTotal";
            // 
            // pnlActivity
            // 
            resources.ApplyResources(this.pnlActivity, "pnlActivity");
            this.pnlActivity.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this.pnlActivity.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlActivity.Controls.Add(this.lblActivity);
            this.pnlActivity.Controls.Add(this.lblActivityText);
            this.pnlActivity.Controls.Add(this.pnlProgress);
            this.pnlActivity.Name = "pnlActivity";
            // 
            // lblActivity
            // 
            resources.ApplyResources(this.lblActivity, "lblActivity");
            this.lblActivity.MaximumSize = new System.Drawing.Size(562, 0);
            this.lblActivity.MinimumSize = new System.Drawing.Size(100, 0);
            this.lblActivity.Name = "lblActivity";
            // 
            // lblActivityText
            // 
            resources.ApplyResources(this.lblActivityText, "lblActivityText");
            this.lblActivityText.Name = "lblActivityText";
            // 
            // pnlProgress
            // 
            resources.ApplyResources(this.pnlProgress, "pnlProgress");
            this.pnlProgress.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this.pnlProgress.Controls.Add(this.pbarProgress);
            this.pnlProgress.Controls.Add(this.lblProgressText);
            this.pnlProgress.Controls.Add(this.lblProgressTotal);
            this.pnlProgress.Controls.Add(this.lblProgressOf);
            this.pnlProgress.Controls.Add(this.lblProgressCount);
            this.pnlProgress.Name = "pnlProgress";
            this.pnlProgress.Paint += new System.Windows.Forms.PaintEventHandler(this.pnlProgress_Paint);
            // 
            // lblDisplaynameSetupInfo
            // 
            this.lblDisplaynameSetupInfo.AccessibleRole = System.Windows.Forms.AccessibleRole.StaticText;
            this.lblDisplaynameSetupInfo.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.lblDisplaynameSetupInfo, "lblDisplaynameSetupInfo");
            this.lblDisplaynameSetupInfo.ForeColor = System.Drawing.Color.White;
            this.lblDisplaynameSetupInfo.Name = "lblDisplaynameSetupInfo";
            this.lblDisplaynameSetupInfo.UseMnemonic = false;
            // 
            // lblSubtitle
            // 
            this.lblSubtitle.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.lblSubtitle, "lblSubtitle");
            this.lblSubtitle.ForeColor = System.Drawing.Color.White;
            this.lblSubtitle.Name = "lblSubtitle";
            this.lblSubtitle.UseMnemonic = false;
            // 
            // MainBackgroundForm
            // 
            resources.ApplyResources(this, "$this");
            this.AccessibleRole = System.Windows.Forms.AccessibleRole.Application;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackgroundImage = torneTec.SetupGen.Bootstrapper.UserInterface.Forms.Resources.Resources.imgMainWindowBackground;
            this.ControlBox = false;
            this.Controls.Add(this.lblSubtitle);
            this.Controls.Add(this.lblDisplaynameSetupInfo);
            this.Controls.Add(this.pnlActivity);
            this.Controls.Add(this.lbldSPACEText);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MainBackgroundForm";
            this.ShowIcon = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainBackgroundForm_FormClosing);
            this.pnlActivity.ResumeLayout(false);
            this.pnlActivity.PerformLayout();
            this.pnlProgress.ResumeLayout(false);
            this.pnlProgress.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        private void pnlProgress_Paint(object sender, PaintEventArgs e)
        {

        }

        private void lblDisplayname_Click(object sender, System.EventArgs e)
        {

        }

        private void MainBackgroundForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Do nothing, just let others control the closing procedure.
            e.Cancel = true;
        }
    }
}
