//---------------------------------------------using---------------------------------------------
using System;
using System.Collections;
using System.Collections.Generic;

using torneTec.SetupGen.Bootstrapper.DataStores.Interfaces;
using torneTec.SetupGen.Bootstrapper.DataStores;

using torneTec.SetupGen.Helpers.Logging;

using torneTec.SetupGen.Bootstrapper.Datastores;
using torneTec.SetupGen.Bootstrapper.ErrorStates;

namespace torneTec.SetupGen.Bootstrapper.UserInterface
{
    /// <summary>
    /// Flat list of FeatureTreeNode objects in the order they were created. Creation is
    /// depth-first, so a parent always sits before its children, and each node's Index equals its
    /// position in the list. The constructor builds the nodes from an IFeatureStore and applies an
    /// initial selection. Every later click goes through nodeClicked, which updates ancestors and
    /// descendants. It then writes the resulting selection back to the store's features through
    /// propagateSelectionStateToFeatures.
    /// </summary>
    public class FeatureTree : ArrayList
    {
        /// <summary>
        /// Chooses which selection routine the constructor runs once the nodes exist.
        /// CopySelectionStateFromFeature maps to restoreInstalledPackagesAsSelection, and
        /// SelectCustom maps to select-all followed by the configured deselection.
        /// </summary>
        public enum InitialSelectionState
        {
            SelectNothing = 0, SelectAllTopLevel = 1, CopySelectionStateFromFeature = 2,
            SelectAllInstalledAndNewKeys = 3, SelectCustom = 4
        };

        /// <summary>
        /// Store handed to the constructor; it is read again whenever sizes are computed or the
        /// selection is written back to the features.
        /// </summary>
        IFeatureStore m_FeatureStore;
        private IFeatureStore FeatureStore { get { return m_FeatureStore; } set { m_FeatureStore = value; } }

        private FeatureTree() { }
        #region constructor
        /// <summary>
        /// The order matters. Sizes can only be calculated after all nodes exist, because a
        /// sub-feature is counted only when no node of its own represents it. The selection
        /// routines need the finished tree, and each click they make already pushes its state into
        /// the store.
        /// </summary>
        public FeatureTree(IFeatureStore featureStore, InitialSelectionState selectState)
        {
            this.FeatureStore = featureStore;
            
            clearTreeNodeStructure();
            createTreeNodeStructure(featureStore);
            // Runs before any selection change, so InstallSize depends only on the tree shape and
            // licensing, never on what is selected.
            calculateInstallSizeForNodes();
            // An unknown value leaves every node with the Selected value AddFeatureNode copied
            // from feature.ToBeInstalled.
            switch (selectState)
            {
                case InitialSelectionState.SelectNothing:
                    resetSelection();
                    break;
                case InitialSelectionState.SelectAllTopLevel:
                    selectAllAccessibleNodes();
                    break;
                case InitialSelectionState.SelectCustom:
                    selectAllAccessibleNodes();  // start with "Select All"...
                    unselectCustomNodes();        // ...and remove all nodesin the section "CustomFeatureTreeDeselection"
                    break;
                case InitialSelectionState.CopySelectionStateFromFeature:
                    restoreInstalledPackagesAsSelection();
                    break;
                case InitialSelectionState.SelectAllInstalledAndNewKeys:
                    selectInstalledPackagesAsSelectionAndNewKeys();
                    break;
            }
        }
        #endregion

        #region clearTreeNodeStructure
        /// <summary>
        /// Empties the node list so that building always starts from an empty tree.
        /// </summary>
        private void clearTreeNodeStructure()
        {
            if (this != null) Clear();
        }
        #endregion clearTreeNodeStructure

        #region createTreeNodeStructure
        /// <summary>
        /// This method creates the TreeNode structure from the feature structure.
        /// </summary>
        /// <param name="featureStore">Contains the feature information.</param>
        private void createTreeNodeStructure(IFeatureStore featureStore)
        {
            // Rules per top-level feature. A licensed feature is skipped when ForceByPackageData
            // is false; otherwise (null or true) it gets a clickable node with children. An
            // unlicensed feature gets a non-clickable node without children only when
            // ForceByPackageData is true, and is otherwise left out.
            foreach (Feature feature in featureStore.TopLevelFeatures)
            {
                FeatureTreeNode treeNode = null;
                if (feature.LicenseOk)
                {
                    if (feature.ForceByPackageData != null)
                    {
                        if (!(bool)feature.ForceByPackageData) continue;
                    }

                    // Roots have no parent, so ParentIndex becomes -1 and the node is created
                    // without a parent link.
                    treeNode = AddFeatureNode(feature, feature.Package.UIName, feature.Package.UIDescription, "", null, false);
                    AddChildrenNodes(treeNode, feature);
                }
                else
                {
                    if (feature.ForceByPackageData != null && (bool)feature.ForceByPackageData)
                    {
                        treeNode = AddFeatureNode(feature, feature.Package.UIName, feature.Package.UIDescription, "", null, true);
                    }
                }
            }
        }
        #endregion createTreeNodeStructure

        #region calculateInstallSizeForNodes
        /// <summary>
        /// Calculates the installation size for the nodes in the treeview structure
        /// This calculation is done after creating the tree, because some nodes in the tree contain
        /// the package of the same feature, e.g. setupcomponent VdLib runtimelibrary and developer.
        /// </summary>
        private void calculateInstallSizeForNodes()
        {
            // First pass: collects each distinct feature that has at least one node. A feature can
            // appear under several nodes, so Contains keeps the list free of repeats.
            IList<Feature> featureListWithNodes = new List<Feature>();

            foreach (FeatureTreeNode node in this)
            {
                Feature feature = node.Feature;
                if (!featureListWithNodes.Contains(feature)) featureListWithNodes.Add(feature);
            }

            // Second pass: a node's size is its own feature's Size plus every licensed sub-feature
            // reachable from it that has no node of its own. For example, if A (10) requires B (5,
            // no node) and has optional C (7, own node), A's node gets 15. Unlicensed features get
            // 0.
            foreach (FeatureTreeNode node in this)
            {
                Feature feature = node.Feature;
                long installSize = 0;
                if (feature.LicenseOk)
                {
                    installSize = feature.Size;
                    installSize = sizeOfSubFeatures(feature, installSize, featureListWithNodes);
                }
                node.InstallSize = installSize;
            }
        }
        #endregion calculateInstallSizeForNodes

        /// <summary>
        /// Adds the sizes of required and optional sub-features to the running total and recurses
        /// into each one it counts. A sub-feature that has a node, or is unlicensed, is skipped
        /// together with everything below it.
        /// </summary>
        private long sizeOfSubFeatures(Feature feature, long installSize, IList<Feature> featureListWithNodes)
        {
            List<Feature> subFeatures = new List<Feature>();
            subFeatures.AddRange(feature.RequiredFeatures);
            subFeatures.AddRange(feature.OptionalFeatures);
            foreach (Feature subFeature in subFeatures)
            {
                // Stopping at features with their own node keeps their size on that node rather
                // than also adding it to an ancestor.
                if (!featureListWithNodes.Contains(subFeature) && subFeature.LicenseOk)
                {
                    installSize += subFeature.Size;
                    installSize = sizeOfSubFeatures(subFeature, installSize, featureListWithNodes);
                }
            }
            return installSize;
        }

        #region AddChildrenNodes
        /// <summary>
        /// Required children get a node only when ForceByPackageData is true, and that node is
        /// non-clickable. Otherwise the required child stays invisible and its own children attach
        /// to the current parent node. Optional licensed children are clickable unless
        /// ForceByPackageData is false. Optional unlicensed children appear as non-clickable nodes
        /// only when forced.
        /// </summary>
        private void AddChildrenNodes(FeatureTreeNode parentNode, Feature parent)
        {
            foreach (Feature child in parent.RequiredFeatures) // List.ForEach() + anonyme Methode geht nicht, da Abstaende zwischen den Nodes entstehen
            {
                // Starts as the parent, so when no node is created for this child, the
                // grandchildren are hung directly on the parent node.
                FeatureTreeNode childTreeNode = parentNode;

                if (child.ForceByPackageData != null)
                {
                    if ((bool)child.ForceByPackageData)
                    {
                        childTreeNode = AddFeatureNode(child, child.Package.UIName, child.Package.UIDescription, "", parentNode, true);
                    }
                }

                // Only licensed required features are descended into; an unlicensed required
                // feature hides its whole sub-structure.
                if (child.LicenseOk) AddChildrenNodes(childTreeNode, child); // show only accessable features
            }

            foreach (Feature child in parent.OptionalFeatures) // List.ForEach() + anonyme Methode geht nicht, da Abstaende zwischen den Nodes entstehen
            {
                FeatureTreeNode childTreeNode = parentNode;

                // An optional licensed child whose ForceByPackageData is false gets no node, but
                // its children are still added under the current parent.
                if (child.LicenseOk)   // show only if features in section FeatureListEnabledFeatures
                {
                    if (child.ForceByPackageData == null || (bool)child.ForceByPackageData)
                    {
                        childTreeNode = AddFeatureNode(child, child.Package.UIName, child.Package.UIDescription, "", parentNode, false);
                    }

                    AddChildrenNodes(childTreeNode, child);
                }
                else
                {
                    // Unlicensed optional children are never descended into, so at most this one
                    // forced node appears for them.
                    if (child.ForceByPackageData != null)
                    {
                        if ((bool)child.ForceByPackageData)
                        {
                            childTreeNode = AddFeatureNode(child, child.Package.UIName, child.Package.UIDescription, "", parentNode, true);
                        }
                    }

                }
            }
        }
        #endregion AddChildrenNodes

        #region AddFeatureNode
        /// <summary>
        /// this method aggregates the information of a feature to create a treenode.
        /// </summary>
        private FeatureTreeNode AddFeatureNode(Feature feature, string name, string description, string note, FeatureTreeNode parent, bool forced)
        {
            // Taken before Add, so the new node's Index equals its position in this list;
            // ParentIndex is therefore the parent's list position.
            int index = this.Count;
            int parentIndex = (parent != null ? parent.Index : -1);
            // The leaf flag (no required features) is passed as the node's AutomaticDeselect. Only
            // such nodes are cleared by updateUpperNodesDeselect when their last selected child is
            // deselected.
            bool isLeaf = (feature.RequiredFeatures.Count == 0);
            // A forced node is built with DirectlyClickable false, so nodeClicked ignores it and
            // it shows a forced or not-alterable state.
            FeatureTreeNode treeNode = new FeatureTreeNode(feature, name, description, note, index, parentIndex, parent, !forced, isLeaf);
            // Copies the feature's current install flag. The Selected setter refuses true for
            // unlicensed features and leaves them unselected.
            treeNode.Selected = feature.ToBeInstalled;
            this.Add(treeNode);
            return treeNode;
        }
        #endregion

        #region selection and deselection helpers
        #region computeCurrentInstallSize
        /// <summary>
        /// Sums Size over the store's features flagged ToBeInstalled, counting a feature once even
        /// if the store lists it more than once. The result reflects the feature flags, not the
        /// tree nodes, so it is current only after propagateSelectionStateToFeatures has run.
        /// </summary>
        public long computeCurrentInstallSize()
        {
            long size = 0;
            ICollection<Feature> featureList = new System.Collections.Generic.List<Feature>();
            System.Collections.Generic.ICollection<System.Guid> guidList = Globals.Features.SelectedPackageGuids;
            Log.Logger.Trace("Packages to be installed start");
            foreach (Feature feature in FeatureStore.Features)
            {
                if (feature.ToBeInstalled && !featureList.Contains(feature))
                {
                    size += feature.Size;
                    featureList.Add(feature);
                }
            }
            return size;
        }
        #endregion

        #region resetSelection
        /// <summary>
        /// Sets Selected false directly on every node, without nodeClicked, so the feature flags
        /// are not updated here.
        /// </summary>
        private void resetSelection()
        {
            foreach (FeatureTreeNode fNode in this)
            {
                fNode.Selected = false;
            }
        }
        #endregion resetSelection

        #region selectAllAccessableNodes
        /// <summary>
        /// Clears everything, then clicks each root. After the reset, each click turns a
        /// selectable, clickable root on and selects its whole selectable subtree. Forced or
        /// unlicensed roots stay unselected.
        /// </summary>
        public void selectAllAccessibleNodes()
        {
            resetSelection();

            foreach (FeatureTreeNode node in this)
            {
                if (node.getParent() == null)
                {
                    nodeClicked(node);
                }
            }
        }
        #endregion selectAllAccessableNodes

        #region unselectCustomNodes
        /// <summary>
        /// Deselect custom types of the class FeatureTree
        /// </summary>
        public void unselectCustomNodes()
        {
            // Stays true only if every configured path was deselected. The loop keeps going after
            // a failure, so every bad entry gets logged.
            bool deselectSucceeded = true;

            int itemNo = 0;
            // With no entries configured, the deselection is marked as failed and an error level
            // is set, and nothing is deselected.
            if (CustomFeatureTreeDeSelection.LoadedCustomFeatureTreeDeSelection.Count < 1)
            {
                Log.Logger.Error("No data in CustomFeatureTreeDeSelection INI - Section or missing section!. Check configuration file INI section [CustomFeatureTreeDeSelection].");
                CustomFeatureTreeDeSelection.CustumDeSelectionSucceeded = false;
                ErrorState.GuiMsiErrorLevel_6 = -100000;
                return;
            }

            foreach (string currentNodePath in CustomFeatureTreeDeSelection.LoadedCustomFeatureTreeDeSelection)
            {
                Log.Logger.Trace("CustomFeatureTreeDeSelection: ----------- Preparing deselection of: <{0}> -----------", currentNodePath);

                itemNo += 1;
                // Each path is resolved from a root node by UI names and then clicked off. The
                // entries are processed in configured order, and each click also clears the
                // subtree of the node it deselects.
                bool isSingleNodeDeselevtionSucceeded = UnSelectNodeByUiPath(currentNodePath);
                if (!isSingleNodeDeselevtionSucceeded)
                {
                    Log.Logger.Error("CustomFeatureTreeDeSelection: Node path not deselected: <{0}>. Check CustomFeatureTreeDeSelection INI-Section Block (Entry Number: {1})", currentNodePath, itemNo);
                    ErrorState.InternalBSActionStoreErrorLevel_5 = -10000;
                    deselectSucceeded = false;
                }
            }
            // Any single failure marks the whole custom deselection as failed and sets the GUI
            // error level once more.
            if (!deselectSucceeded)
            {
                Log.Logger.Error("Error in CustomFeatureTreeDeSelection. One or meore nodes could not be proceeded! Check configuration file INI section [CustomFeatureTreeDeSelection].");
                CustomFeatureTreeDeSelection.CustumDeSelectionSucceeded = false;
                ErrorState.GuiMsiErrorLevel_6 = -100000;
            }
        }


        /// <summary>
        /// Unselect single node defined by path
        /// </summary>
        /// <param name="nodePath">UiName path of Node</param>
        /// <returns>true when successfully deselected, false on error</returns>
        private bool UnSelectNodeByUiPath(string nodePath)
        {
            // The C# literal is two backslash characters, so UI names must be separated by a
            // double backslash. For example, "Root\\Sub" splits into "Root" and "Sub", while a
            // single backslash does not split.
            string[] stringSeparators = new string[] { "\\\\" }; // Right side of Separator unimportant. Only escape char is to escape.
            string[] arrOfNodes = nodePath.Split(stringSeparators, System.StringSplitOptions.None);

            // Split with StringSplitOptions.None returns at least one element, so an empty path
            // still gives one empty part here. That part then fails to match any root name.
            if (arrOfNodes.Length > 0)
            {
                var rootNodeName = arrOfNodes[0];
                if (rootNodeName == null)
                {
                    Log.Logger.Error("CustomFeatureTreeDeSelection: Cannot get root node name! Check Ini Section.");
                    ErrorState.GuiMsiErrorLevel_6 = -100000;
                    return false;
                }

                var lastRelevantNodeName = arrOfNodes[arrOfNodes.Length - 1];
                if (lastRelevantNodeName == null)
                {
                    Log.Logger.Error("CustomFeatureTreeDeSelection: Cannot get last node name! Check Ini Section.");
                    ErrorState.GuiMsiErrorLevel_6 = -100000;
                    return false;
                }

                foreach (FeatureTreeNode node in this) // outer loop: search all nodes in treeview for root node name
                {
                    // Only root nodes are compared with the first part; matching is exact and
                    // case-sensitive through string.Equals.
                    if (node.getParent() == null && node.Name.Equals(rootNodeName))
                    {
                        // A one-part path, or any path whose first and last parts are equal, is
                        // handled as a request to deselect the root node itself.
                        if (rootNodeName.Equals(lastRelevantNodeName))
                        {
                            if (node.Selected)
                            {
                                nodeClicked(node);
                                if (!node.Selected)
                                {
                                    Log.Logger.Trace("CustomFeatureTreeDeSelection: Root Node successfully unselected: <{0}>. (Full Path: <{1}>)", node.Name, nodePath);
                                    return true;
                                }
                                else
                                {
                                    Log.Logger.Error("CustomFeatureTreeDeSelection: FAILED to unselect Root Node (myabe not allowed): <{0}>. (Full Path: <{1}>)", node.Name, nodePath);
                                    ErrorState.GuiMsiErrorLevel_6 = -100000;
                                    return false;
                                }
                            }
                            else
                            {
                                Log.Logger.Warn("CustomFeatureTreeDeSelection: Root Node is already unselected: <{0}>. (Full Path: <{1}>)", node.Name, nodePath);
                                Log.Logger.Warn("CustomFeatureTreeDeSelection: That might cause unwanted Feature Configuration! Check INI file and Deselection Order!");
                                return true;
                            }
                        }

                        // Walks down one level per path part. For example, "A\\B\\C" moves from
                        // root A to its child B, and then to B's child C, which is the node to be
                        // deselected.
                        FeatureTreeNode NextParentNode = node;
                        for (int curPartIndex = 1; curPartIndex < arrOfNodes.Length; curPartIndex++) // inner loop: jump from parent to parent node  
                        {
                            var currentPart = arrOfNodes[curPartIndex];
                            if (string.IsNullOrEmpty(currentPart))
                            {
                                Log.Logger.Error("CustomFeatureTreeDeSelection: invalid parameter for node UI name (Check for obsolete double backslashes or missing node names)! Subnode Index: {0}. (Full Path: <{1}>)", curPartIndex, nodePath);
                                ErrorState.GuiMsiErrorLevel_6 = -100000;
                                return false;
                            }
                            // Only direct Children of the current node are searched, so an
                            // intermediate node with no node of its own cannot appear in the path.
                            var curChildNode = GetChildNodeByUiName(NextParentNode, currentPart); // if empty or not found: get next child node by UiName
                            // GetChildNodeByUiName signals "not found" by returning the parent
                            // itself. FeatureTreeNode does not override Equals, so this is a
                            // reference comparison. Note that the log message then names the
                            // parent node.
                            if (curChildNode.Equals(NextParentNode))
                            {
                                Log.Logger.Error("CustomFeatureTreeDeSelection: ParentNode: <{0}> has no child node with UI name: <{1}>!", curChildNode.Name, currentPart);
                                ErrorState.GuiMsiErrorLevel_6 = -100000;
                                return false;
                            }

                            NextParentNode = curChildNode;
                            // Reaching the last part means the target node was found. It is
                            // clicked off only when it is currently selected; a node that is
                            // already off counts as success but logs a warning.
                            if (curPartIndex == arrOfNodes.Length - 1)
                            {
                                if (curChildNode.Selected)
                                {
                                    nodeClicked(curChildNode);
                                    if (!curChildNode.Selected)
                                    {
                                        Log.Logger.Trace("CustomFeatureTreeDeSelection: Node successfully unselected: <{0}>. (Full Path: <{1}>)", curChildNode.Name, nodePath);
                                        return true;
                                    }
                                    else
                                    {
                                        Log.Logger.Error("CustomFeatureTreeDeSelection: FAILED to unselect Node (myabe not allowed): <{0}>. (Full Path: <{1}>)", curChildNode.Name, nodePath);
                                        ErrorState.GuiMsiErrorLevel_6 = -100000;
                                        return false;
                                    }
                                }
                                else
                                {
                                    Log.Logger.Warn("CustomFeatureTreeDeSelection: Node is already unselected: <{0}>. (Full Path: <{1}>)", curChildNode.Name, nodePath);
                                    Log.Logger.Warn("CustomFeatureTreeDeSelection: That might cause unwanted Feature Configuration! Check INI file and Deselection Order!");
                                    return true;
                                }
                            }
                        }
                        break; // ...on root level there is only one matching node
                    } // END: found root node in TreeView
                }  // END: search root node in TreeView
            }
            else // must contain path as value
            {
                Log.Logger.Error("CustomFeatureTreeDeSelection: Empty configuration block!");
                ErrorState.GuiMsiErrorLevel_6 = -100000;
            }

            // Reached when no root node matches the first path part.
            Log.Logger.Error("CustomFeatureTreeDeSelection: Node not found.");
            ErrorState.GuiMsiErrorLevel_6 = -100000;
            return false;
        }


        /// <summary>
        /// Find child node by UI name
        /// </summary>
        /// <param name="curParentNode">Parent node where to search</param>
        /// <param name="curPart">UI name to search for</param>
        /// <returns>Node if found, parent node if part is empty or if not found</returns>
        private FeatureTreeNode GetChildNodeByUiName(FeatureTreeNode curParentNode, string curPart)
        {
            // Returning the parent for an empty name means the caller treats an empty part as "not
            // found" as well; its own empty check runs earlier.
            if (string.IsNullOrEmpty(curPart))
            {
                return curParentNode;
            }
            else
            {
                foreach (FeatureTreeNode node in curParentNode.Children)
                {
                    if (node.Name.Equals(curPart))
                    {
                        Log.Logger.Trace("CustomFeatureTreeDeSelection: Node found: {0}", node.Name);
                        return node;
                    }
                }
                return curParentNode;
            }
        }
        #endregion unselectCustomNodes

        #region selectInstalledPackagesAsSelectionAndNewKeys
        /// <summary>
        /// select all installed packages and add new packages (used when registered as maintainance)
        /// </summary>
        public void selectInstalledPackagesAsSelectionAndNewKeys()
        {
            // Restores the installed state first. The loop below then also turns on every licensed
            // node still off, such as features new to this setup.
            restoreInstalledPackagesAsSelection();

            // Runs in list order, so ancestors are visited before their descendants. A descendant
            // already switched on by an earlier click is skipped. Non-clickable nodes are left to
            // nodeClicked, which ignores them.
            foreach (FeatureTreeNode node in this)
            {
                if (!node.Selected && node.Feature.LicenseOk)
                {
                    nodeClicked(node);
                }
            }
        }
        #endregion selectInstalledPackagesAsSelectionasSelection

        #region restoreInstalledPackagesAsSelection
        /// <summary>
        /// select all installed packages
        /// </summary>
        public void restoreInstalledPackagesAsSelection()
        {   // include only installed packages
            // Only unselected roots whose feature is flagged ToBeInstalled are clicked. Each click
            // calls propagateSelectionStateToFeatures, which changes ToBeInstalled. Later roots in
            // this loop are therefore tested against the flags left by earlier clicks.
            foreach (FeatureTreeNode node in this)
            {
                if (node.getParent() == null && node.Feature.ToBeInstalled && !node.Selected)
                {
                    nodeClicked(node);
                    deselectChildrenIfNecessary(node);
                }
            }
        }

        /// <summary>
        /// Walks the children of a node that was just clicked on, descending through children whose
        /// feature is flagged ToBeInstalled. When it finds a child that is not flagged, it clicks
        /// the node passed in (not the child) while that node is still selected, which turns the
        /// node and its subtree off.
        /// </summary>
        private void deselectChildrenIfNecessary(FeatureTreeNode node)
        {
            IEnumerator<FeatureTreeNode> enumOfChildNodes = node.enumOfChildren();
            while (enumOfChildNodes.MoveNext())
            {
                FeatureTreeNode childNode = enumOfChildNodes.Current;
                string name = childNode.Feature.Package.UIName;
                if (childNode.Feature.ToBeInstalled)
                {
                    deselectChildrenIfNecessary(childNode);
                }
                else
                {
                    // The Selected check keeps a second unflagged child from clicking the node
                    // back on.
                    if (node.Selected)
                        nodeClicked(node);
                }
            }
        }
        #endregion restoreInstalledPackagesAsSelection

        #region nodeClicked
        /// <summary>
        /// Entry point for a user toggle. Unlicensed or non-clickable nodes are ignored. Otherwise
        /// the node flips, ancestors are adjusted first, and then the whole selectable subtree
        /// takes the node's new state. Finally the feature store is rebuilt from the tree, so every
        /// successful click costs a full pass over all nodes.
        /// </summary>
        public void nodeClicked(FeatureTreeNode clickedNode)
        {
            if (clickedNode.isSelectable && clickedNode.DirectlyClickable)
            {
                clickedNode.Selected = !clickedNode.Selected;
                if (clickedNode.Selected)
                    updateUpperNodesSelect(clickedNode);
                else
                    updateUpperNodesDeselect(clickedNode);
                // Runs after the ancestor update, so a deselect checks siblings while the clicked
                // node's own subtree is still selected.
                updateSubtree(clickedNode, clickedNode.Selected);
                propagateSelectionStateToFeatures();
            }
        }

        /// <summary>
        /// Recursively sets selectable descendants to the given state. An unselectable child is
        /// skipped together with its entire subtree, even if deeper nodes could be selected.
        /// </summary>
        private void updateSubtree(FeatureTreeNode clickedNode, bool selected)
        {
            IEnumerator<FeatureTreeNode> enumOfChildNodes = clickedNode.enumOfChildren();
            while (enumOfChildNodes.MoveNext())
            {
                FeatureTreeNode childNode = enumOfChildNodes.Current;
                if (childNode.isSelectable)
                {
                    childNode.Selected = selected;
                    updateSubtree(childNode, selected);
                }
            }
        }

        /// <summary>
        /// Climbs from the clicked node and selects each selectable ancestor, stopping at the first
        /// unselectable one. Each selected ancestor is queued so that its children whose features
        /// it requires are selected too, level by level through the queue, provided they are
        /// selectable. Optional children of ancestors keep their state.
        /// </summary>
        private void updateUpperNodesSelect(FeatureTreeNode clickedNode)
        {
            Queue<FeatureTreeNode> queueOfFeatures = new Queue<FeatureTreeNode>();
            FeatureTreeNode curParentNode = clickedNode.getParent();
            while (curParentNode != null)
            {
                // The first unselectable ancestor ends the climb; nodes above it keep their
                // current state.
                if (curParentNode.isSelectable)
                {
                    curParentNode.Selected = clickedNode.Selected;
                    queueOfFeatures.Enqueue(curParentNode);
                    curParentNode = curParentNode.getParent();
                }
                else
                    curParentNode = null;

                // The queue is drained on every climb step, so required children are filled in for
                // each ancestor before moving one level further up.
                while (queueOfFeatures.Count != 0)
                {
                    FeatureTreeNode queuedNode = queueOfFeatures.Dequeue();
                    foreach (FeatureTreeNode childNode in queuedNode.Children)
                    {
                        if (queuedNode.Feature.RequiredFeatures.Contains(childNode.Feature) && childNode.isSelectable)
                        {
                            childNode.Selected = true;
                            queueOfFeatures.Enqueue(childNode);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Climbs from the clicked node and clears ancestors that are selectable, selected, flagged
        /// AutomaticDeselect and have no selected child left. The climb stops at the first ancestor
        /// that does not meet all of these, or that still has a selected child.
        /// </summary>
        private void updateUpperNodesDeselect(FeatureTreeNode clickedNode)
        {
            FeatureTreeNode curParentNode = clickedNode.getParent();
            while (curParentNode != null)
            {
                // AutomaticDeselect comes from the leaf flag given in AddFeatureNode, so only
                // ancestors with no required features are cleared this way.
                if (curParentNode.isSelectable && curParentNode.AutomaticDeselect && curParentNode.Selected)
                {
                    bool anyChildSelected = false;
                    IEnumerator<FeatureTreeNode> enumOfChildNodes = curParentNode.enumOfChildren();
                    while (!anyChildSelected && enumOfChildNodes.MoveNext())
                    {
                        anyChildSelected = enumOfChildNodes.Current.Selected;
                    }
                    if (!anyChildSelected)
                    {
                        curParentNode.Selected = false;
                        curParentNode = curParentNode.getParent();
                    }
                    else
                    {
                        curParentNode = null;
                    }
                }
                else
                    curParentNode = null;
            }
        }

        #endregion nodeClicked

        #endregion selection and deselection helpers

        #region propagateSelectionStateToFeatures
        /// <summary>
        /// This method propagates the selection state of the treenodes to the features. If features
        /// were selected through the composition of other features all features of that composition 
        /// shall also be selected. Therefore the method markFeatureAsToBeInstalled is used.
        /// </summary>
        public void propagateSelectionStateToFeatures()
        {
            // Rebuilds the install flags from scratch: it resets them through the store, sets them
            // from the selected nodes and their dependencies, and then tells the store a new
            // selection exists.
            IFeatureStore featureStore = FeatureStore;

            featureStore.resetToBeInstalled();

            // Lists every distinct feature that has a node. Optional features in this list are
            // left to their own nodes instead of being pulled in by a parent.
            IList<Feature> featureListWithNodes = new List<Feature>();
            foreach (FeatureTreeNode node in this)
            {
                if (node.Feature != null)
                {
                    Feature feature = node.Feature;
                    if (!featureListWithNodes.Contains(feature))
                    {
                        Log.Logger.Trace("Adding FeatureTreeNode with Feature: \"{0}\".", node.Name);
                        featureListWithNodes.Add(feature);
                    }
                    else
                    {
                        Log.Logger.Trace("Skipping FeatureTreeNode without Feature: \"{0}\".", node.Name);
                    }
                }
            }

            // Several nodes can share a feature, so a feature is marked if any of its nodes is
            // selected.
            foreach (FeatureTreeNode node in this)
            {
                if (node.Selected)
                {
                    Feature feature = node.Feature;
                    feature.ToBeInstalled = true;
                    markFeatureAsToBeInstalled(feature, featureListWithNodes);
                }
            }
            featureStore.setNewSelectionState();
        }

        /// <summary>
        /// Marks dependencies recursively. Every licensed required feature is marked, even one with
        /// its own unselected node. Optional features are marked only when ForceByPackageData is
        /// explicitly false, they are licensed and they have no node. A null ForceByPackageData
        /// never pulls an optional feature in.
        /// </summary>
        private void markFeatureAsToBeInstalled(Feature feature, IList<Feature> featureListWithNodes)
        {
            // There is no visited set, so a feature reachable along several paths is visited once
            // per path.
            foreach (Feature requiredFeature in feature.RequiredFeatures)
            {
                if (requiredFeature.LicenseOk)
                {
                    requiredFeature.ToBeInstalled = true;
                    markFeatureAsToBeInstalled(requiredFeature, featureListWithNodes);
                }
            }
            foreach (Feature optionalFeature in feature.OptionalFeatures)
            {
                if (optionalFeature.ForceByPackageData != null)
                {
                    if (!(bool)optionalFeature.ForceByPackageData)
                    {
                        if (!featureListWithNodes.Contains(optionalFeature) && optionalFeature.LicenseOk)
                        {
                            optionalFeature.ToBeInstalled = true;
                            markFeatureAsToBeInstalled(optionalFeature, featureListWithNodes);
                        }
                    }
                }
            }
        }
        #endregion
    }
    #region FeatureTreeNode
    /// <summary>
    /// One visible row of the feature tree. It holds the display data, a two-way parent/child link,
    /// the selection flag and a cached AllChildrenSelected flag, which every change to Selected
    /// keeps current up the chain of ancestors.
    /// </summary>
    public class FeatureTreeNode
    {
        private Feature m_Feature;
        public Feature Feature { get { return m_Feature; } }

        /// <summary>
        /// An unlicensed node always reports UnselectedForbiddenOrNotAlterable. A selected node
        /// reports a forced or a normal variant depending on DirectlyClickable, split by
        /// AllChildrenSelected. An unselected, non-clickable node also reports
        /// UnselectedForbiddenOrNotAlterable.
        /// </summary>
        public FeatureTreeNodeState State
        { get 
            {
                FeatureTreeNodeState state = FeatureTreeNodeState.Unselected;
                if (!isSelectable)
                {
                    state = FeatureTreeNodeState.UnselectedForbiddenOrNotAlterable;
                }
                else
                {
                    if (Selected)
                    {
                        if (!DirectlyClickable)
                        {
                            if (AllChildrenSelected)
                            {
                                state = FeatureTreeNodeState.SelectedForcedOrNotAlterableAllChildrenSelected;
                            }
                            else
                            {
                                state = FeatureTreeNodeState.SelectedForcedOrNotAlterableNotAllChildrenSelected;
                            }
                        }
                        else
                        {
                            if (AllChildrenSelected)
                            {
                                state = FeatureTreeNodeState.SelectedAllChildrenSelected;
                            }
                            else
                            {
                                state = FeatureTreeNodeState.SelectedNotAllChildrenSelected;
                            }
                        }
                    }
                    else
                    {
                        if (!DirectlyClickable)
                        {
                            state = FeatureTreeNodeState.UnselectedForbiddenOrNotAlterable;
                        }
                        else
                        {
                            state = FeatureTreeNodeState.Unselected;
                        }
                    }
                }
                return state;
            } 
        }
        /// <summary>
        /// The numeric value of the State enum, exposed as an image index, so the enum's member
        /// order must match the order of the state images.
        /// </summary>
        public int StateImageIndex { get { return (int)State; } }

        private string m_Name;
        public string Name { get { return m_Name; } }
        private long m_InstallSize;
        public long InstallSize { get { return m_InstallSize; } set { m_InstallSize = value; } }
        private string m_Description;
        public string Description { get { return m_Description; } }
        private string m_Note;
        public string Note { get { return m_Note; } }
        private int m_Index;
        /// <summary>
        /// The node's position in the owning FeatureTree list, fixed when the node was added.
        /// </summary>
        public int Index { get { return m_Index; } }
        private int m_ParentIndex;
        public int ParentIndex { get { return m_ParentIndex; } }
        private FeatureTreeNode m_Parent;
        public FeatureTreeNode getParent() { return m_Parent; }
        /// <summary>
        /// Keeps both sides of the link in sync. The guards (node != m_Parent, hasInChildren) stop
        /// the mutual calls with addToChildren and removeFromChildren after one round.
        /// </summary>
        public void setParent(FeatureTreeNode node)
        {
            if (node != m_Parent)
            {
                if (m_Parent != null)
                {
                    FeatureTreeNode oldParent = m_Parent;
                    // Cleared before the old parent is told to remove this node. The
                    // removeFromChildren callback to setParent(null) then finds nothing to change
                    // and returns.
                    m_Parent = null;
                    oldParent.removeFromChildren(this);
                }
                m_Parent = node;
                if (m_Parent != null)
                {
                    m_Parent.addToChildren(this);
                }
            }
        }
        private bool m_DirectlyClickable;
        public bool DirectlyClickable { get { return m_DirectlyClickable; } }
        private bool m_AutomaticDeselect;
        public bool AutomaticDeselect { get { return m_AutomaticDeselect; } }

        /// <summary>
        /// Selectability comes only from the feature's license.
        /// </summary>
        public bool isSelectable { get { return Feature.LicenseOk; } }

        public bool hasInChildren(FeatureTreeNode node) { return m_Children.Contains(node); }
        /// <summary>
        /// Adding a child also sets the child's parent. The nested setParent call then finds the
        /// parent already set and does nothing more.
        /// </summary>
        public void addToChildren(FeatureTreeNode node) {
            if (!hasInChildren(node))
            {
                m_Children.Add(node);
                node.setParent(this);
            }
        }
        public void removeFromChildren(FeatureTreeNode node) { 
            if (hasInChildren(node))
            {
                m_Children.Remove(node);
                node.setParent(null);
            }
        }
        public IEnumerator<FeatureTreeNode> enumOfChildren() { return m_Children.GetEnumerator(); }
        private IList<FeatureTreeNode> m_Children = new List<FeatureTreeNode>();
        public IList<FeatureTreeNode> Children { get { return m_Children; } }
        /// <summary>
        /// Starts true, so a node that has never had a child changed reports all children selected.
        /// </summary>
        private bool m_AllChildrenSelected = true;
        public bool AllChildrenSelected { get { return m_AllChildrenSelected; } }
        private bool m_Selected;
        /// <summary>
        /// Setting true on an unlicensed node is refused with a warning and leaves the value
        /// unchanged; setting false always applies. Every accepted assignment recomputes
        /// AllChildrenSelected on all ancestors, even if the value did not change.
        /// </summary>
        public bool Selected { 
            get { return m_Selected; } 
            set {
                if (value && !isSelectable)
                {
                    Log.Logger.Warn("Feature {0} is not selectable!", this.Name);
                    return;
                }
                m_Selected = value;
                propagateSelectedToParent(m_Selected);
            } 
        }
        /// <summary>
        /// The node links itself into the parent's Children here, so building a node is enough to
        /// attach it to the tree.
        /// </summary>
        public FeatureTreeNode(Feature feature, string name, string description, string note, int index, int parentIndex, FeatureTreeNode parent, bool directlyClickable, bool automaticDeselect)
        {
            m_Feature = feature;
            m_Name = name;
            m_Description = description;
            m_Note = note;
            m_Index = index;
            m_ParentIndex = parentIndex;
            setParent(parent);            
            m_DirectlyClickable = directlyClickable;
            m_AutomaticDeselect = automaticDeselect;

            // Goes through the setter, so the new node's false state immediately marks every
            // ancestor as not having all children selected.
            Selected = false;
        }

        /// <summary>
        /// Passes a flag up the chain of ancestors. A deselect sends false, so every ancestor gets
        /// AllChildrenSelected false. A select starts from this node's own flag, and each ancestor
        /// forwards its recomputed value to the next one up.
        /// </summary>
        private void propagateSelectedToParent(bool selected)
        {
            FeatureTreeNode parentNode = getParent();
            bool childSelected = AllChildrenSelected;
            while (parentNode != null)
            {
                childSelected = parentNode.updateAllChildrenSelected(selected ? childSelected : false);
                parentNode = parentNode.getParent();
            }
        }
        /// <summary>
        /// A false input sets the flag without looking at the children. A true input rescans only
        /// the direct children. For example, with children X (selected) and Y (not selected), the
        /// result is false, and with no children it is true.
        /// </summary>
        private bool updateAllChildrenSelected(bool childSelected)
        {
            if (!childSelected)
            {
                m_AllChildrenSelected = false;
            }
            else
            {
                bool allChiildrenSelected = true;
                IEnumerator<FeatureTreeNode> enumOfChildNodes = enumOfChildren();
                while (allChiildrenSelected && enumOfChildNodes.MoveNext())
                {
                    allChiildrenSelected = enumOfChildNodes.Current.Selected;
                }
                m_AllChildrenSelected = allChiildrenSelected;
            }
            return AllChildrenSelected;
        }
    }
    #endregion FeatureTreeNode

}
