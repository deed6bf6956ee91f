/*
 * Lets the user pick one preferred MATLAB installation from the directories in _BsMatlabSets and
 * stores the choice. The constructor first initializes the shared MATLAB integration info, guarded
 * by the same flag as the version-list dialog. It then queries each directory for release, bitness
 * and short version, and orders the directories through a SortedList keyed by their display
 * labels. A second pass over the reordered list fills matlabVersions, whose rows line up with the
 * combo box items. The entry matching PREFERREDMATLAB is preselected. Next writes the chosen root
 * and short version to PREFERREDMATLAB and PREFERREDMATLABVERSION.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using torneTec.SetupGen.Bootstrapper.DataStores;
using torneTec.SetupGen.Bootstrapper.MATLABIntegrationHelper;
using torneTec.SetupGen.Bootstrapper.UserInterface.Forms.Resources;
using static torneTec.SetupGen.Bootstrapper.DataStores.PropertyStore;

using torneTec.SetupGen.Helpers.Logging;

namespace torneTec.SetupGen.Bootstrapper.UserInterface.Forms
{
	public class TornetecAskPreferredMatlabVersionsDialog : System.Windows.Forms.Form
	{
		/// <summary>
		/// Rows of label and directory, in the input order of _BsMatlabSets.
		/// </summary>
		private string[,] matlabUnsortedVersions;
		/// <summary>
		/// Rows of label, directory and short version in sorted order. Row i matches combo box item
		/// i, which SelectedIndexChanged and btnNext_Click rely on.
		/// </summary>
		private string[,] matlabVersions;

		public TornetecAskPreferredMatlabVersionsDialog()
		{
			InitializeComponent();

			string dirs = Globals.Properties.GetProperty("_BsMatlabSets");
			string install = Globals.Properties.GetProperty("_BsInstall");
			string modify = Globals.Properties.GetProperty("_BsModify");

			string initMatlabIntegrationInfo = Globals.Properties.GetProperty("_BsMatlabIntegrationInfoInitielized");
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

				Globals.Properties.AddProperty("_BsMatlabIntegrationInfoInitielized", "initialized");
				Log.Logger.Info("_BsMatlabIntegrationInfoInitielized: initialized.");

				Globals.MATLABStore.InitMatlabInstallList();
			}

			// One provider serves both passes.
			InstallServiceProviderShim isps = new InstallServiceProviderShim();

            SortedList sl = new SortedList();

            // The row count Length - 2 assumes the list starts and ends with ';'. For example,
            // ";A;B;" gives four parts, two of them paths.
            string[] tmpDirs = dirs.Split(Convert.ToChar(";"));
            int j = 0;

            matlabUnsortedVersions = new string[(tmpDirs.Length - 2), 2];

			foreach (string v in tmpDirs)
			{
				// Any exception skips the directory silently, and j advances only on success.
				// SortedList.Add throws on a duplicate key, so a directory listed twice is kept
				// once.
				try
				{
					if (!string.IsNullOrEmpty(v) && v.Length > 1)
					{
						InstallServiceShim iss = isps.CreateInstallService(v);

                        string bitness = iss.IsNative64Bit ? " (64-bit)" : " (32-bit)";
                        // The label has the form "MATLAB <release> (64-bit) (<short version>)".
                        string matlabVersion = "MATLAB " + iss.MatlabRelease + bitness + " (" + iss.MatlabVersionShort + ")";

						matlabUnsortedVersions[j, 0] = matlabVersion;
                        matlabUnsortedVersions[j, 1] = v;
                        // Adding the path after "?" keeps keys distinct when two directories
                        // report the same label.
                        sl.Add(matlabVersion + "?" + v, v);
                        ++j;
					}
				}
				catch{}
			}

			dirs = string.Empty;
			StringBuilder resortedDirsBuffer = new StringBuilder();
			resortedDirsBuffer.Append(";");
			// Walking from the last key to the first gives descending label order. Wrapping in ';'
			// means n paths split into n + 2 parts, which the sizing below relies on.
			for (int k = (sl.Count - 1); k > -1; --k)
			{
				resortedDirsBuffer.Append((string)sl.GetByIndex(k));
				resortedDirsBuffer.Append(";");
			}

			dirs = resortedDirsBuffer.ToString();
			Log.Logger.Trace("resortedDirs: \"{0}\"", dirs);

			cbSelectMatlab.Items.Clear();

            string[] tmpResortedDirs = dirs.Split(Convert.ToChar(";"));
            matlabVersions = new string[(tmpResortedDirs.Length - 2), 3];

            int i = 0;
			foreach (string v in tmpResortedDirs)
			{
				try
				{
					if (!string.IsNullOrEmpty(v) && v.Length > 1)
					{
						// Each directory is queried again. If a query fails, its row at the end
						// stays null.
						InstallServiceShim iss = isps.CreateInstallService(v);

                        string bitness = iss.IsNative64Bit ? " (64-bit)" : " (32-bit)";
                        string matlabVersion = "MATLAB " + iss.MatlabRelease + bitness + " (" + iss.MatlabVersionShort + ")";

                        matlabVersions[i, 0] = matlabVersion;
                        matlabVersions[i, 1] = v;
                        matlabVersions[i, 2] = iss.MatlabVersionShort;
                        ++i;
					}
				}
				catch
				{}
			}

			// Length of a two-dimensional array counts every element, so Length / 3 is the row
			// count.
			for (int l = 0; l < (matlabVersions.Length / 3); ++l)
			{
				cbSelectMatlab.Items.Add(matlabVersions[l, 0]);
			}

			// Read through the statically imported PropertyStore, not through Globals.Properties
			// as above.
			string matlabRoot = GlobalProperties.GetProperty("PREFERREDMATLAB");

			if (!string.IsNullOrEmpty(matlabRoot))
			{
				bool found = false;
				for (int m = 0; m < (matlabVersions.Length / 3); ++m)
				{
					// The stored root must equal the directory string exactly.
					if (matlabRoot.Equals(matlabVersions[m, 1]))
					{
						cbSelectMatlab.Select(m, 1);
						// With the DropDownList style, setting Text to an item's string selects
						// that item. This raises SelectedIndexChanged, which fills lbMATLABRoot.
						cbSelectMatlab.Text = cbSelectMatlab.Items[m].ToString();
						found = true;
						break;
					}
				}
				if (!found)
				{
					// An unknown stored root falls back to the first item, the highest label.
					cbSelectMatlab.Select(0, 1);
					cbSelectMatlab.Text = cbSelectMatlab.Items[0].ToString();
					return;
				}
			}
			else
			{
				cbSelectMatlab.Select(0, 1);
				cbSelectMatlab.Text = cbSelectMatlab.Items[0].ToString();
			}
		}

        #region "event handler"
        /// <summary>
        /// Finds the row by its display label. If no row matches, both properties are written as
        /// empty strings.
        /// </summary>
        private void btnNext_Click(object sender, EventArgs e)
        {
            string matlabRoot = string.Empty;
            string matlabShortVersion = string.Empty;
            for (int i = 0; i < (matlabVersions.Length / 3); ++i)
            {
                if (cbSelectMatlab.Text.Equals(matlabVersions[i, 0]))
                {
                    matlabRoot = matlabVersions[i, 1];
                    matlabShortVersion = matlabVersions[i, 2];
                    break;
                }
            }

            GlobalProperties.AddProperty("PREFERREDMATLAB", matlabRoot);
            GlobalProperties.AddProperty("PREFERREDMATLABVERSION", matlabShortVersion);

            this.DialogResult = System.Windows.Forms.DialogResult.OK;
        }

        private void btnBack_Click(object sender, EventArgs e)
        {
            this.DialogResult = System.Windows.Forms.DialogResult.Retry;
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        }

        private void cbSelectMatlab_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Items were added in row order, so SelectedIndex indexes matlabVersions directly.
            lbMATLABRoot.Text = matlabVersions[cbSelectMatlab.SelectedIndex, 1];
        }
        #endregion

        #region Windows Form Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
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
        /// Builds the same header and button layout as the version-list dialog, plus a DropDownList
        /// combo box, so only listed entries can be chosen, and a label that shows the selected
        /// root.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TornetecAskPreferredMatlabVersionsDialog));
            this.pnlTopPanel = new System.Windows.Forms.Panel();
            this.lblHeaderText = new System.Windows.Forms.Label();
            this.lblHeaderTitle = new System.Windows.Forms.Label();
            this.picTornetecLogo = new System.Windows.Forms.PictureBox();
            this.pnlMiddlePanel = new System.Windows.Forms.Panel();
            this.lblAdditionalInfo = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.lbMATLABRoot = new System.Windows.Forms.Label();
            this.cbSelectMatlab = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.gbxDividerTopMiddlePanel = new System.Windows.Forms.GroupBox();
            this.pnlBottomPanel = new System.Windows.Forms.Panel();
            this.gbxDividerMiddleBottomPanel = new System.Windows.Forms.GroupBox();
            this.btnBack = new System.Windows.Forms.Button();
            this.btnNext = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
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
            this.pnlMiddlePanel.Controls.Add(this.lblAdditionalInfo);
            this.pnlMiddlePanel.Controls.Add(this.label2);
            this.pnlMiddlePanel.Controls.Add(this.lbMATLABRoot);
            this.pnlMiddlePanel.Controls.Add(this.cbSelectMatlab);
            this.pnlMiddlePanel.Controls.Add(this.label1);
            this.pnlMiddlePanel.Controls.Add(this.gbxDividerTopMiddlePanel);
            this.pnlMiddlePanel.Name = "pnlMiddlePanel";
            // 
            // lblAdditionalInfo
            // 
            resources.ApplyResources(this.lblAdditionalInfo, "lblAdditionalInfo");
            this.lblAdditionalInfo.Name = "lblAdditionalInfo";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // lbMATLABRoot
            // 
            resources.ApplyResources(this.lbMATLABRoot, "lbMATLABRoot");
            this.lbMATLABRoot.Name = "lbMATLABRoot";
            this.lbMATLABRoot.UseMnemonic = false;
            // 
            // cbSelectMatlab
            // 
            this.cbSelectMatlab.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbSelectMatlab.FormattingEnabled = true;
            resources.ApplyResources(this.cbSelectMatlab, "cbSelectMatlab");
            this.cbSelectMatlab.Name = "cbSelectMatlab";
            this.cbSelectMatlab.SelectedIndexChanged += new System.EventHandler(this.cbSelectMatlab_SelectedIndexChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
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
            // TornetecAskPreferredMatlabVersionsDialog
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
            this.Name = "TornetecAskPreferredMatlabVersionsDialog";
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

        private Panel pnlTopPanel;
        private PictureBox picTornetecLogo;
        private Panel pnlMiddlePanel;
        private Panel pnlBottomPanel;
        private Label lblHeaderTitle;
        private Label lblHeaderText;
        private Button btnCancel;
        private Button btnBack;
        private Button btnNext;
        private GroupBox gbxDividerMiddleBottomPanel;
        private GroupBox gbxDividerTopMiddlePanel;
        private Label label1;
        private ComboBox cbSelectMatlab;
        private Label lbMATLABRoot;
        private Label label2;
        private Label lblAdditionalInfo;
        /// <summary>
        /// Disposed in Dispose only when it is not null.
        /// </summary>
        private IContainer components;
    }
}
