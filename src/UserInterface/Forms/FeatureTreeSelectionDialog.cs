namespace torneTec.SetupGen.Bootstrapper.UserInterface.Forms
{
    /// <summary>
    /// Define a feature selection form: it shows the feature tree with a state image per node,
    /// the user changes the selection by clicking the state image (or pressing the space bar), and
    /// it shows the description of the current node and the disk space the selection needs.
    /// The features carry the selection of the tree from the construction on, whether the form is
    /// shown or not.
    /// </summary>
    public class FeatureTreeSelectionDialog : global::System.Windows.Forms.Form
    {
        /// <summary>
        /// Define the component associated with the window.
        /// </summary>
        private global::System.ComponentModel.IContainer components;

        /// <summary>
        /// Define a top panel with the controls of the feature selection screen.
        /// </summary>
        private global::System.Windows.Forms.Panel pnlTopPanel;

        /// <summary>
        /// Define the logo of a feature selection screen.
        /// </summary>
        private global::System.Windows.Forms.PictureBox picTornetecLogo;

        /// <summary>
        /// Define a middle panel with the controls of a feature selection screen.
        /// </summary>
        private global::System.Windows.Forms.Panel pnlMiddlePanel;

        /// <summary>
        /// Define a bottom panel with the controls of a feature selection screen.
        /// </summary>
        private global::System.Windows.Forms.Panel pnlBottomPanel;

        /// <summary>
        /// Define the header title of a feature selection screen.
        /// </summary>
        private global::System.Windows.Forms.Label lblHeaderTitle;

        /// <summary>
        /// Define the header title text of a feature selection screen.
        /// </summary>
        private global::System.Windows.Forms.Label lblHeaderText;

        /// <summary>
        /// Define the cancel button of a feature selection screen.
        /// </summary>
        private global::System.Windows.Forms.Button btnCancel;

        /// <summary>
        /// Define the back button of a feature selection screen.
        /// </summary>
        private global::System.Windows.Forms.Button btnBack;

        /// <summary>
        /// Define the next button of a feature selection screen.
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
        /// Define the feature tree of a feature selection screen.
        /// </summary>
        private global::System.Windows.Forms.TreeView treeViewFeatures;

        /// <summary>
        /// Define the caption of the feature description of a feature selection screen.
        /// </summary>
        private global::System.Windows.Forms.Label lblDescriptionCaption;

        /// <summary>
        /// Define the description of the current feature of a feature selection screen.
        /// </summary>
        private global::System.Windows.Forms.Label lblDescription;

        /// <summary>
        /// Define the caption of the disk space of a feature selection screen.
        /// </summary>
        private global::System.Windows.Forms.Label lblDiskSpaceCaption;

        /// <summary>
        /// Define the disk space the selection needs of a feature selection screen.
        /// </summary>
        private global::System.Windows.Forms.Label lblDiskSpace;

        /// <summary>
        /// Define the state images of the feature nodes, in the order of FeatureTreeNodeState.
        /// </summary>
        private global::System.Windows.Forms.ImageList imgListStates;

        /// <summary>
        /// Define the name column of the feature tree; its sort order sorts the nodes.
        /// </summary>
        public FeatureTreeColumn clmnName;

        /// <summary>
        /// Define the feature tree shown.
        /// </summary>
        private global::torneTec.SetupGen.Bootstrapper.UserInterface.FeatureTree m_FeatureTree;

        /// <summary>
        /// Define whether the features are installed new (true) or an installation is maintained (false).
        /// </summary>
        private bool m_InstallMode;

        /// <summary>
        /// Define the size in bytes of the features installed so far.
        /// </summary>
        private long m_AlreadyInstalledSize;

        /// <summary>
        /// Define the additional disk space in MB of a new installation.
        /// </summary>
        private long m_AdditionalDiskCost;

        /// <summary>
        /// Define the additional disk space in MB of a new installation on the system drive.
        /// </summary>
        private long m_AdditionalSysDiskCost;

        /// <summary>
        /// Define the disk space in MB the selected features need.
        /// </summary>
        private long m_CurrentInstallSizeInMBytes;

        /// <summary>
        /// Gets the disk space in MB the selected features need: their whole size for a new
        /// installation, the size beyond the features installed so far for a maintenance.
        /// </summary>
        public long CurrentInstallSizeInMBytes
        {
            get { return m_CurrentInstallSizeInMBytes; }
        }

        /// <summary>
        /// Initialize a new instance of the feature selection screen window.
        /// </summary>
        /// <param name="tree">The feature tree to show; clicks change its selection.</param>
        /// <param name="installMode">True for a new installation, false for a maintenance of an installed one.</param>
        /// <param name="alreadyInstalledSize">The size in bytes of the features installed so far.</param>
        /// <param name="additionalDiskCost">The additional disk space in MB a new installation needs.</param>
        /// <param name="additionalSysDiskCost">The additional disk space in MB a new installation needs on the system drive.</param>
        public FeatureTreeSelectionDialog(global::torneTec.SetupGen.Bootstrapper.UserInterface.FeatureTree tree, bool installMode, long alreadyInstalledSize, long additionalDiskCost, long additionalSysDiskCost)
        {
            InitializeComponent();

            this.m_FeatureTree = tree;
            this.m_InstallMode = installMode;
            this.m_AlreadyInstalledSize = alreadyInstalledSize;
            this.m_AdditionalDiskCost = additionalDiskCost;
            this.m_AdditionalSysDiskCost = additionalSysDiskCost;

            // The name column sorts the nodes of the tree view.
            this.clmnName = new FeatureTreeColumn(this.treeViewFeatures);

            CreateStateImages();
            FillTreeView();

            // The features take the selection of the tree now, because the caller reads it right after
            // the construction, also when the form is never shown.
            this.m_FeatureTree.propagateSelectionStateToFeatures();
            UpdateInstallSize();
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
        /// Draw the state images, one per FeatureTreeNodeState in the order of its values, so that
        /// the StateImageIndex of a node selects its image: a check box that is checked for the
        /// selected states, mixed when not all children are selected and inactive when the user
        /// cannot change it.
        /// </summary>
        private void CreateStateImages()
        {
            foreach (global::torneTec.SetupGen.Bootstrapper.UserInterface.FeatureTreeNodeState state in global::System.Enum.GetValues(typeof(global::torneTec.SetupGen.Bootstrapper.UserInterface.FeatureTreeNodeState)))
            {
                global::System.Windows.Forms.ButtonState buttonState = global::System.Windows.Forms.ButtonState.Normal;
                bool mixed = false;
                switch (state)
                {
                    case global::torneTec.SetupGen.Bootstrapper.UserInterface.FeatureTreeNodeState.UnselectedForbiddenOrNotAlterable:
                        buttonState = global::System.Windows.Forms.ButtonState.Inactive;
                        break;
                    case global::torneTec.SetupGen.Bootstrapper.UserInterface.FeatureTreeNodeState.SelectedAllChildrenSelected:
                        buttonState = global::System.Windows.Forms.ButtonState.Checked;
                        break;
                    case global::torneTec.SetupGen.Bootstrapper.UserInterface.FeatureTreeNodeState.SelectedNotAllChildrenSelected:
                        buttonState = global::System.Windows.Forms.ButtonState.Checked;
                        mixed = true;
                        break;
                    case global::torneTec.SetupGen.Bootstrapper.UserInterface.FeatureTreeNodeState.SelectedForcedOrNotAlterableAllChildrenSelected:
                        buttonState = global::System.Windows.Forms.ButtonState.Checked | global::System.Windows.Forms.ButtonState.Inactive;
                        break;
                    case global::torneTec.SetupGen.Bootstrapper.UserInterface.FeatureTreeNodeState.SelectedForcedOrNotAlterableNotAllChildrenSelected:
                        buttonState = global::System.Windows.Forms.ButtonState.Checked | global::System.Windows.Forms.ButtonState.Inactive;
                        mixed = true;
                        break;
                }

                global::System.Drawing.Bitmap image = new global::System.Drawing.Bitmap(16, 16);
                using (global::System.Drawing.Graphics graphics = global::System.Drawing.Graphics.FromImage(image))
                {
                    global::System.Drawing.Rectangle box = new global::System.Drawing.Rectangle(1, 1, 13, 13);
                    if (mixed)
                    {
                        global::System.Windows.Forms.ControlPaint.DrawMixedCheckBox(graphics, box, buttonState);
                    }
                    else
                    {
                        global::System.Windows.Forms.ControlPaint.DrawCheckBox(graphics, box, buttonState);
                    }
                }
                this.imgListStates.Images.Add(image);
            }
        }

        /// <summary>
        /// Fill the tree view with one node per feature tree node, below the node of its parent.
        /// </summary>
        private void FillTreeView()
        {
            global::System.Collections.Generic.Dictionary<global::torneTec.SetupGen.Bootstrapper.UserInterface.FeatureTreeNode, global::System.Windows.Forms.TreeNode> viewNodes =
                new global::System.Collections.Generic.Dictionary<global::torneTec.SetupGen.Bootstrapper.UserInterface.FeatureTreeNode, global::System.Windows.Forms.TreeNode>();

            this.treeViewFeatures.BeginUpdate();
            this.treeViewFeatures.Nodes.Clear();

            // The feature tree lists a parent before its children.
            foreach (global::torneTec.SetupGen.Bootstrapper.UserInterface.FeatureTreeNode featureNode in this.m_FeatureTree)
            {
                global::System.Windows.Forms.TreeNode viewNode = new global::System.Windows.Forms.TreeNode(featureNode.Name);
                viewNode.Tag = featureNode;
                viewNode.StateImageIndex = featureNode.StateImageIndex;

                global::torneTec.SetupGen.Bootstrapper.UserInterface.FeatureTreeNode parentNode = featureNode.getParent();
                if (null == parentNode)
                {
                    this.treeViewFeatures.Nodes.Add(viewNode);
                }
                else
                {
                    viewNodes[parentNode].Nodes.Add(viewNode);
                }
                viewNodes.Add(featureNode, viewNode);
            }

            this.treeViewFeatures.ExpandAll();
            this.treeViewFeatures.EndUpdate();
        }

        /// <summary>
        /// Let the feature tree change the selection as for a click on the given node, then show the
        /// new states and disk space.
        /// </summary>
        /// <param name="viewNode">The node clicked.</param>
        private void ClickNode(global::System.Windows.Forms.TreeNode viewNode)
        {
            this.m_FeatureTree.nodeClicked((global::torneTec.SetupGen.Bootstrapper.UserInterface.FeatureTreeNode)viewNode.Tag);
            UpdateStateImages(this.treeViewFeatures.Nodes);
            UpdateInstallSize();
        }

        /// <summary>
        /// Set the state image of the given nodes and their children from the state of their feature node.
        /// </summary>
        /// <param name="viewNodes">The nodes to update.</param>
        private void UpdateStateImages(global::System.Windows.Forms.TreeNodeCollection viewNodes)
        {
            foreach (global::System.Windows.Forms.TreeNode viewNode in viewNodes)
            {
                viewNode.StateImageIndex = ((global::torneTec.SetupGen.Bootstrapper.UserInterface.FeatureTreeNode)viewNode.Tag).StateImageIndex;
                UpdateStateImages(viewNode.Nodes);
            }
        }

        /// <summary>
        /// Compute the disk space the selected features need and show it; a new installation also
        /// shows the additional disk space.
        /// </summary>
        private void UpdateInstallSize()
        {
            long installSize = this.m_FeatureTree.computeCurrentInstallSize();
            if (!this.m_InstallMode)
            {
                installSize -= this.m_AlreadyInstalledSize;
            }
            this.m_CurrentInstallSizeInMBytes = installSize / 1024 / 1024;

            long shownSize = this.m_CurrentInstallSizeInMBytes;
            if (this.m_InstallMode)
            {
                shownSize += this.m_AdditionalDiskCost + this.m_AdditionalSysDiskCost;
            }
            this.lblDiskSpace.Text = shownSize.ToString() + " MB";
        }

        /// <summary>
        /// Define the event information of the feature tree: a click on the state image of a node
        /// changes the selection.
        /// </summary>
        /// <param name="sender">The sender of the feature tree.</param>
        /// <param name="e">Contains the event data.</param>
        private void treeViewFeatures_NodeMouseClick(object sender, global::System.Windows.Forms.TreeNodeMouseClickEventArgs e)
        {
            global::System.Windows.Forms.TreeViewHitTestInfo hitTestInfo = this.treeViewFeatures.HitTest(e.Location);
            if (global::System.Windows.Forms.TreeViewHitTestLocations.StateImage == hitTestInfo.Location)
            {
                ClickNode(e.Node);
            }
        }

        /// <summary>
        /// Define the event information of the feature tree: the space bar changes the selection of
        /// the current node.
        /// </summary>
        /// <param name="sender">The sender of the feature tree.</param>
        /// <param name="e">Contains the event data.</param>
        private void treeViewFeatures_KeyDown(object sender, global::System.Windows.Forms.KeyEventArgs e)
        {
            if (global::System.Windows.Forms.Keys.Space == e.KeyCode && null != this.treeViewFeatures.SelectedNode)
            {
                ClickNode(this.treeViewFeatures.SelectedNode);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Define the event information of the feature tree: the description of the current node is shown.
        /// </summary>
        /// <param name="sender">The sender of the feature tree.</param>
        /// <param name="e">Contains the event data.</param>
        private void treeViewFeatures_AfterSelect(object sender, global::System.Windows.Forms.TreeViewEventArgs e)
        {
            this.lblDescription.Text = ((global::torneTec.SetupGen.Bootstrapper.UserInterface.FeatureTreeNode)e.Node.Tag).Description;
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
            // Create the container of the components.
            this.components = new global::System.ComponentModel.Container();
            
            // Create a new instance for component resource manager.
            global::System.ComponentModel.ComponentResourceManager resources = new global::System.ComponentModel.ComponentResourceManager(typeof(FeatureTreeSelectionDialog));
            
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
            
            // Create an instance treeViewFeatures
            this.treeViewFeatures = new global::System.Windows.Forms.TreeView();
            
            // Create an instance lblDescriptionCaption
            this.lblDescriptionCaption = new global::System.Windows.Forms.Label();
            
            // Create an instance lblDescription
            this.lblDescription = new global::System.Windows.Forms.Label();
            
            // Create an instance lblDiskSpaceCaption
            this.lblDiskSpaceCaption = new global::System.Windows.Forms.Label();
            
            // Create an instance lblDiskSpace
            this.lblDiskSpace = new global::System.Windows.Forms.Label();
            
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
            
            // Create an instance imgListStates
            this.imgListStates = new global::System.Windows.Forms.ImageList(this.components);
            
            // Suspend layout of pnlTopPanel.
            this.pnlTopPanel.SuspendLayout();
            
            // Begin init of picTornetecLogo.
            ((global::System.ComponentModel.ISupportInitialize)(this.picTornetecLogo)).BeginInit();
            
            // Suspend layout of pnlMiddlePanel.
            this.pnlMiddlePanel.SuspendLayout();
            
            // Suspend layout of pnlBottomPanel.
            this.pnlBottomPanel.SuspendLayout();
            
            // Suspend layout of FeatureTreeSelectionDialog.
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
            this.pnlMiddlePanel.Controls.Add(this.treeViewFeatures);
            this.pnlMiddlePanel.Controls.Add(this.lblDescriptionCaption);
            this.pnlMiddlePanel.Controls.Add(this.lblDescription);
            this.pnlMiddlePanel.Controls.Add(this.lblDiskSpaceCaption);
            this.pnlMiddlePanel.Controls.Add(this.lblDiskSpace);
            this.pnlMiddlePanel.Controls.Add(this.gbxDividerTopMiddlePanel);
            this.pnlMiddlePanel.Name = "pnlMiddlePanel";
            
            // 
            // treeViewFeatures
            // 
            resources.ApplyResources(this.treeViewFeatures, "treeViewFeatures");
            this.treeViewFeatures.AccessibleRole = global::System.Windows.Forms.AccessibleRole.Outline;
            this.treeViewFeatures.HideSelection = false;
            this.treeViewFeatures.StateImageList = this.imgListStates;
            this.treeViewFeatures.AfterSelect += new global::System.Windows.Forms.TreeViewEventHandler(this.treeViewFeatures_AfterSelect);
            this.treeViewFeatures.NodeMouseClick += new global::System.Windows.Forms.TreeNodeMouseClickEventHandler(this.treeViewFeatures_NodeMouseClick);
            this.treeViewFeatures.KeyDown += new global::System.Windows.Forms.KeyEventHandler(this.treeViewFeatures_KeyDown);
            this.treeViewFeatures.Name = "treeViewFeatures";
            
            // 
            // lblDescriptionCaption
            // 
            resources.ApplyResources(this.lblDescriptionCaption, "lblDescriptionCaption");
            this.lblDescriptionCaption.AccessibleRole = global::System.Windows.Forms.AccessibleRole.StaticText;
            this.lblDescriptionCaption.Name = "lblDescriptionCaption";
            
            // 
            // lblDescription
            // 
            resources.ApplyResources(this.lblDescription, "lblDescription");
            this.lblDescription.AccessibleRole = global::System.Windows.Forms.AccessibleRole.StaticText;
            this.lblDescription.Name = "lblDescription";
            
            // 
            // lblDiskSpaceCaption
            // 
            resources.ApplyResources(this.lblDiskSpaceCaption, "lblDiskSpaceCaption");
            this.lblDiskSpaceCaption.AccessibleRole = global::System.Windows.Forms.AccessibleRole.StaticText;
            this.lblDiskSpaceCaption.Name = "lblDiskSpaceCaption";
            
            // 
            // lblDiskSpace
            // 
            resources.ApplyResources(this.lblDiskSpace, "lblDiskSpace");
            this.lblDiskSpace.AccessibleRole = global::System.Windows.Forms.AccessibleRole.StaticText;
            this.lblDiskSpace.Name = "lblDiskSpace";
            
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
            // imgListStates
            // 
            this.imgListStates.ColorDepth = global::System.Windows.Forms.ColorDepth.Depth32Bit;
            this.imgListStates.ImageSize = new global::System.Drawing.Size(16, 16);
            this.imgListStates.TransparentColor = global::System.Drawing.Color.Transparent;
            
            // 
            // FeatureTreeSelectionDialog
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
            this.Name = "FeatureTreeSelectionDialog";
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
            
            // Resume layout of FeatureTreeSelectionDialog.
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Define a column of the feature tree. Setting its sort order sorts the nodes of the tree
        /// view by their text.
        /// </summary>
        public class FeatureTreeColumn
        {
            /// <summary>
            /// Define the tree view the column belongs to.
            /// </summary>
            private global::System.Windows.Forms.TreeView m_TreeView;

            /// <summary>
            /// Define the sort order of the column.
            /// </summary>
            private global::System.Windows.Forms.SortOrder m_SortOrder = global::System.Windows.Forms.SortOrder.None;

            /// <summary>
            /// Initialize a new column of the given tree view.
            /// </summary>
            /// <param name="treeView">The tree view the column belongs to.</param>
            public FeatureTreeColumn(global::System.Windows.Forms.TreeView treeView)
            {
                this.m_TreeView = treeView;
            }

            /// <summary>
            /// Gets or sets the sort order of the column; None leaves the nodes in their order.
            /// </summary>
            public global::System.Windows.Forms.SortOrder SortOrder
            {
                get { return m_SortOrder; }
                set
                {
                    m_SortOrder = value;
                    if (global::System.Windows.Forms.SortOrder.None != value)
                    {
                        this.m_TreeView.TreeViewNodeSorter = new NodeTextComparer(value);
                        this.m_TreeView.Sort();
                    }
                }
            }
        }

        /// <summary>
        /// Define the comparison of tree nodes by their text, ascending or descending.
        /// </summary>
        private class NodeTextComparer : global::System.Collections.IComparer
        {
            /// <summary>
            /// Define the sort order.
            /// </summary>
            private global::System.Windows.Forms.SortOrder m_SortOrder;

            /// <summary>
            /// Initialize a new comparer for the given sort order.
            /// </summary>
            /// <param name="sortOrder">Ascending or Descending.</param>
            public NodeTextComparer(global::System.Windows.Forms.SortOrder sortOrder)
            {
                this.m_SortOrder = sortOrder;
            }

            /// <summary>
            /// Compare two tree nodes by their text.
            /// </summary>
            /// <param name="x">The first node.</param>
            /// <param name="y">The second node.</param>
            /// <returns>Less than zero, zero or greater than zero as x comes before, with or after y.</returns>
            public int Compare(object x, object y)
            {
                int result = string.Compare(((global::System.Windows.Forms.TreeNode)x).Text, ((global::System.Windows.Forms.TreeNode)y).Text, global::System.StringComparison.CurrentCultureIgnoreCase);
                return (global::System.Windows.Forms.SortOrder.Descending == this.m_SortOrder) ? -result : result;
            }
        }
    }
}
