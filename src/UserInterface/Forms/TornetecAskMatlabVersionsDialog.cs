/*
 * Shows a setup wizard page that hosts a MATLAB integration control and prepares the shared MATLAB
 * store before it appears. The constructor reads setup properties from Globals.Properties and
 * initializes Globals.MATLABStore.matlabIntegrationInfo once per run, using a flag property shared
 * with the preferred-version dialog. When a load file name is set, it verifies each directory in
 * the semicolon-separated _BsMatlabSets list and registers the valid ones as integrated. It then
 * passes the store's data to the control. The Next, Back and Cancel buttons close the page with
 * OK, Retry or Cancel for the caller to act on.
 */
using System;
using System.ComponentModel;
using System.Drawing;

using torneTec.SetupGen.Bootstrapper.CommandLineOptions;
using torneTec.SetupGen.Bootstrapper.DataStores;
using torneTec.SetupGen.Bootstrapper.MATLABIntegrationHelper;
using torneTec.SetupGen.Bootstrapper.UserInterface.Forms.Resources;
using torneTec.SetupGen.Bootstrapper.UserInterface.MatlabIntegration;

using torneTec.SetupGen.Helpers.Logging;

namespace torneTec.SetupGen.Bootstrapper.UserInterface.Forms
{
	/// <summary>
	/// The constructor does all the work, so the store is updated as soon as the dialog object is
	/// created, before it is shown.
	/// </summary>
	public class TornetecAskMatlabVersionsDialog : System.Windows.Forms.Form
	{
		public TornetecAskMatlabVersionsDialog()
		{
			InitializeComponent();
            
            // True only on an install run ("_BsInstall" equal to "1") with no stored MATLAB set
            // list. It is also passed on to the control.
            bool loadMatlabEntries = false;

            string dirs = Globals.Properties.GetProperty("_BsMatlabSets");
            string install = Globals.Properties.GetProperty("_BsInstall");
            string modify = Globals.Properties.GetProperty("_BsModify");

            string initMatlabIntegrationInfo = Globals.Properties.GetProperty("_BsMatlabIntegrationInfoInitielized");
            if (!string.IsNullOrEmpty(install) && string.Equals("1", install))
            {
                if (string.IsNullOrEmpty(dirs))
                {
                    loadMatlabEntries = true;
                }
            }

            // An empty flag means integration info has not been initialized in this run. Both
            // dialogs check the same flag, so whichever is built first does the initialization.
            if (string.IsNullOrEmpty(initMatlabIntegrationInfo))
            {
                try 
                {
                    Globals.MATLABStore.matlabIntegrationInfo.Initialize();
                }
                catch (Exception exc)
                {
                    Log.Logger.Warn("matlabintegration.xml corrupted: {0}. Creating a new one.", exc.Message);
                    Globals.MATLABStore.matlabIntegrationInfo.Clear();
                    Globals.MATLABStore.matlabIntegrationInfo.Initialize();
                }

                // The flag is set after initialization, so later dialogs skip this block.
                Globals.Properties.AddProperty("_BsMatlabIntegrationInfoInitielized", "initialized");
                Log.Logger.Info("_BsMatlabIntegrationInfoInitielized: initialized.");

                Globals.MATLABStore.InitMatlabInstallList();
            }

            // When loadMatlabEntries is true the list is empty, so directories are only processed
            // when a load file name is set and _BsMatlabSets has entries.
            if (loadMatlabEntries || !string.IsNullOrEmpty(CmdLineOptions.ClOptions.LoadFileName))
            {
                if (!string.IsNullOrEmpty(dirs))
                {
                    // ";C:\A;C:\B;" splits into "", "C:\A", "C:\B", "". The check below drops
                    // empty parts and one-character parts.
                    string[] tmpDirs = dirs.Split(Convert.ToChar(";"));
                    foreach (string v in tmpDirs)
                    {
                        if (!string.IsNullOrEmpty(v) && v.Length > 1)
                        {
                            Log.Logger.Info("Checking MATLAB directory: \"{0}\".", v);
                            if (System.IO.Directory.Exists(v))
                            {
                                try 
                                {
                                    // A fresh provider and install service is created for each
                                    // directory.
                                    InstallServiceProviderShim isps = new InstallServiceProviderShim();
                                    InstallServiceShim iss = isps.CreateInstallService(v);
                                    // Only installations that pass verification are added and
                                    // marked integrated for InstallationSetDirectory. An exception
                                    // is logged and skips just this directory, so the rest of the
                                    // list is still processed.
                                    if (iss.VerifyMatlabInstallation())
                                    {
                                        Globals.MATLABStore.matlabIntegrationInfo.AddMatlabInstallation(v);
                                        Globals.MATLABStore.matlabIntegrationInfo.SetIntegrated(Globals.MATLABStore.InstallationSetDirectory, v);
                                    }
                                    else
                                    {
                                        Log.Logger.Warn("Ignoring invalid / broken MATLAB installation at: \"{0}\"", v);
                                    }
                                }
                                catch (Exception verifyRegMLExc)
                                {
                                    Log.Logger.Warn("Unable to verify MATLAB directory: \"{0}\"! Will be ignored in MATLAB Configuration list.", v);
                                    Log.Logger.Warn("Reason: \"{0}\"", verifyRegMLExc.Message);
                                }
                            }
                            else
                            {
                                Log.Logger.Warn("No existing MATLAB directory: \"{0}\"! Will be ignored in MATLAB Configuration list.", v);
                            }
                        }
                    }
                }
            }
			
            // The control receives the shared store objects and the supported-version limits, so
            // choices made in the control act on Globals.MATLABStore.
            matlabIntegrationControl1.InitializeMatlabIntegrationControl(
				Globals.MATLABStore.matlabIntegrationInfo,
				Globals.MATLABStore.InstallationSetDirectory,
				Globals.MATLABStore.SupportedMatlabVersionList,
				Globals.MATLABStore.LeastSupportedMatlabVersion32,
				Globals.MATLABStore.LeastSupportedMatlabVersion64,
				Globals.MATLABStore.Ml64BitFlag,
                loadMatlabEntries);
		}

        #region "event handler"
        /// <summary>
        /// Next maps to OK, and Back maps to Retry, which the caller treats as going back.
        /// </summary>
        private void btnNext_Click(object sender, EventArgs e)
        {
            this.DialogResult = System.Windows.Forms.DialogResult.OK;
        }

        private void btnBack_Click(object sender, EventArgs e)
        {
            this.DialogResult = System.Windows.Forms.DialogResult.Retry;
        }

        /// <summary>
        /// The designer also gives btnCancel DialogResult.Cancel and makes it the form's
        /// CancelButton, so Esc gives the same result.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        }
        #endregion

        #region "Windows Form Designer generated code"
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // disposing is true only when called through Dispose(). Finalization skips the managed
            // components.
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Lays out a white header panel, a middle panel holding the integration control, and a
        /// bottom panel with the buttons. Sizes and texts come from the form's resources. Next is
        /// the AcceptButton, so Enter triggers it.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TornetecAskMatlabVersionsDialog));
            this.pnlTopPanel = new System.Windows.Forms.Panel();
            this.lblHeaderText = new System.Windows.Forms.Label();
            this.lblHeaderTitle = new System.Windows.Forms.Label();
            this.picTornetecLogo = new System.Windows.Forms.PictureBox();
            this.pnlMiddlePanel = new System.Windows.Forms.Panel();
            this.gbxDividerTopMiddlePanel = new System.Windows.Forms.GroupBox();
            this.pnlBottomPanel = new System.Windows.Forms.Panel();
            this.gbxDividerMiddleBottomPanel = new System.Windows.Forms.GroupBox();
            this.btnBack = new System.Windows.Forms.Button();
            this.btnNext = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.matlabIntegrationControl1 = new torneTec.SetupGen.Bootstrapper.UserInterface.MatlabIntegration.MatlabIntegrationControl();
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
            this.picTornetecLogo.Image = Resources.Resources.imgdSPACELogo;
            this.picTornetecLogo.InitialImage = null;
            this.picTornetecLogo.Name = "picTornetecLogo";
            this.picTornetecLogo.TabStop = false;
            // 
            // pnlMiddlePanel
            // 
            resources.ApplyResources(this.pnlMiddlePanel, "pnlMiddlePanel");
            this.pnlMiddlePanel.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this.pnlMiddlePanel.BackColor = System.Drawing.Color.Transparent;
            this.pnlMiddlePanel.Controls.Add(this.matlabIntegrationControl1);
            this.pnlMiddlePanel.Controls.Add(this.gbxDividerTopMiddlePanel);
            this.pnlMiddlePanel.Name = "pnlMiddlePanel";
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
            this.pnlBottomPanel.Controls.Add(this.btnBack);
            this.pnlBottomPanel.Controls.Add(this.btnNext);
            this.pnlBottomPanel.Controls.Add(this.btnCancel);
            this.pnlBottomPanel.Name = "pnlBottomPanel";
            // 
            // gbxDividerMiddleBottomPanel
            // 
            resources.ApplyResources(this.gbxDividerMiddleBottomPanel, "gbxDividerMiddleBottomPanel");
            this.gbxDividerMiddleBottomPanel.AccessibleRole = System.Windows.Forms.AccessibleRole.Separator;
            this.gbxDividerMiddleBottomPanel.Name = "gbxDividerMiddleBottomPanel";
            this.gbxDividerMiddleBottomPanel.TabStop = false;
            // 
            // btnBack
            // 
            resources.ApplyResources(this.btnBack, "btnBack");
            this.btnBack.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.btnBack.Name = "btnBack";
            this.btnBack.UseVisualStyleBackColor = true;
            this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
            // 
            // btnNext
            // 
            resources.ApplyResources(this.btnNext, "btnNext");
            this.btnNext.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.btnNext.Name = "btnNext";
            this.btnNext.UseVisualStyleBackColor = true;
            this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.AccessibleRole = System.Windows.Forms.AccessibleRole.PushButton;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // matlabIntegrationControl1
            // 
            resources.ApplyResources(this.matlabIntegrationControl1, "matlabIntegrationControl1");
            this.matlabIntegrationControl1.Name = "matlabIntegrationControl1";
            // 
            // TornetecAskMatlabVersionsDialog
            // 
            this.AcceptButton = this.btnNext;
            resources.ApplyResources(this, "$this");
            this.AccessibleRole = System.Windows.Forms.AccessibleRole.Dialog;
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ControlBox = false;
            this.Controls.Add(this.pnlBottomPanel);
            this.Controls.Add(this.pnlMiddlePanel);
            this.Controls.Add(this.pnlTopPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "TornetecAskMatlabVersionsDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.pnlTopPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.picTornetecLogo)).EndInit();
            this.pnlMiddlePanel.ResumeLayout(false);
            this.pnlMiddlePanel.PerformLayout();
            this.pnlBottomPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        private System.Windows.Forms.Panel pnlTopPanel;
        private System.Windows.Forms.PictureBox picTornetecLogo;
        private System.Windows.Forms.Panel pnlMiddlePanel;
        private System.Windows.Forms.Panel pnlBottomPanel;
        private System.Windows.Forms.Label lblHeaderTitle;
        private System.Windows.Forms.Label lblHeaderText;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnBack;
        private System.Windows.Forms.Button btnNext;
        private System.Windows.Forms.GroupBox gbxDividerMiddleBottomPanel;
        private System.Windows.Forms.GroupBox gbxDividerTopMiddlePanel;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Receives its data in the constructor through InitializeMatlabIntegrationControl, after
        /// InitializeComponent has created it.
        /// </summary>
        private MatlabIntegrationControl matlabIntegrationControl1;
    }
}
