/*
 * Drives three setup wizard steps on the UI thread: the feature selection, the summary before
 * copying starts, and the maintenance choice between modify, repair and uninstall. Each step has a
 * public-facing wrapper that marshals an Async method onto the background form with Invoke and
 * unpacks its AsyncShowDialogResult. Each wrapper turns a null result into Cancel with an empty
 * result string. Every Async method stores its result in the shared LastDlgResult before
 * returning, and later steps read that field to tell whether the previous step ended with Next or
 * Back. Setup state is carried in global "1"-valued properties such as _BsInstall, _BsModify,
 * _BsRepair and _BsUninstall, which these steps both read and rewrite.
 */
using System;
using torneTec.SetupGen.Helpers.Logging;
using torneTec.SetupGen.Bootstrapper.CommandLineOptions;
using torneTec.SetupGen.Bootstrapper.UserInterface;
using torneTec.SetupGen.Bootstrapper.UserInterface.Forms;
using torneTec.SetupGen.Bootstrapper.UserInterface.Forms.Resources;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using torneTec.SetupGen.Bootstrapper.ErrorStates;
using System.Reflection;
using System.Text;
using torneTec.SetupGen.Bootstrapper.Datastores;

namespace torneTec.SetupGen.Bootstrapper.DataStores
{
    public partial class UIActionStore
    {
        #region private methods
        /// <summary>
        /// Builds the feature tree, lets the user edit it, and returns Next, Back or Cancel plus
        /// the tree state as a string. With --nogui nothing is shown and the tree is chosen from
        /// the _BsTreeStateAll and _BsTreeStateCustom properties instead.
        /// </summary>
        private AsyncShowDialogResult AsyncShowFeatureTreeSelectionDialog(object[] args)
        {
            AsyncShowDialogResult dialogResult = new AsyncShowDialogResult();

            #region GUI mode
            // The GUI branch shows the selection dialog in a loop. The else branch further down
            // decides everything without user input apart from the auto-closing warning.
            if (!CmdLineOptions.ClOptions.NoGui)
            {
                #region New selection tree
                FeatureTree selectionTree;
                string tmpString;
                // A custom tree state takes precedence over copying an existing selection. If
                // _BsTreeStateCustom is "1", the custom preset is used even when a selection was
                // already made earlier.
                if ("1" == PropertyStore.GlobalProperties.GetProperty("_BsTreeStateCustom"))
                {
                    Log.Logger.Trace("No saved FeatureTree - select custom.");
                    selectionTree = new FeatureTree(Globals.Features, FeatureTree.InitialSelectionState.SelectCustom);
                    // When the custom deselection rules failed to apply, the user decides whether
                    // to go on with the tree as built. OK continues into the dialog, and Cancel
                    // leaves this step immediately.
                    if (!Datastores.CustomFeatureTreeDeSelection.CustumDeSelectionSucceeded)
                    {
                        tmpString = new StringBuilder()
                            .Append("Error in CustomFeatureTreeDeSelection. Check configuration file INI section [CustomFeatureTreeDeSelection].")
                            .Append(System.Environment.NewLine)
                            .Append(System.Environment.NewLine)
                            .Append(Resources.AskOkCancelText)
                            .ToString();

                        Log.Logger.Trace(tmpString);

                        DialogResult errorResult = MessageBox.Show(
                                                        BackgroundWindow.backgroundForm,
                                                        tmpString,
                                                        Resources.Title_TornetecSetup,
                        MessageBoxButtons.OKCancel,
                        MessageBoxIcon.Warning);
                        // Returning here skips LastDlgResult, so the shared field keeps the
                        // previous step's result.
                        if (errorResult == DialogResult.Cancel)
                        {
                            dialogResult.uiResultString = String.Empty;
                            dialogResult.uiActionResult = UIAction.UIActionResult.Cancel;
                            return dialogResult;
                        }
                    }
                }
                else
                {
                    // The flag is set further down once the user leaves this dialog with Next.
                    // Coming back later, for example via Back from the next step, therefore starts
                    // from the features' current state rather than from a preset.
                    if (CanCopySelectionStateFromFeature)
                    {
                        // we have already a selection state
                        selectionTree = new FeatureTree(Globals.Features, FeatureTree.InitialSelectionState.CopySelectionStateFromFeature);
                    }
                    else //fresh setup
                    {
                        // Only a fresh install without a saved tree state preselects all top-level
                        // features. Modify runs, or installs with _BsSavedTreeState "1", start
                        // from the state already stored in the features.
                        if ("1" == Globals.Properties.GetProperty("_BsInstall") &&
                           "1" != Globals.Properties.GetProperty("_BsSavedTreeState"))
                        {
                            selectionTree = new FeatureTree(Globals.Features, FeatureTree.InitialSelectionState.SelectAllTopLevel);
                        }
                        else
                        {
                            selectionTree = new FeatureTree(Globals.Features, FeatureTree.InitialSelectionState.CopySelectionStateFromFeature);
                        }
                    }
                }
                #endregion

                // The loop is left eventually when a valid selection was made (includes enough disk space)
                bool showAgain;
                // The loop repeats while the user presses Next with nothing selected or with too
                // little disk space. Back and Cancel leave after a single pass.
                do
                {
                    showAgain = false;
                    // The install mode and the extra disk costs are re-read on every pass, so
                    // property changes made meanwhile are reflected the next time the dialog is
                    // built.
                    bool InstallMode = ("1" == PropertyStore.GlobalProperties.GetProperty("_BsInstall"));

                    long additionalDiskCost = Helpers.GetAdditionalDiskCost("AddDiskCost");
                    long additionalSysDiskCost = Helpers.GetAdditionalDiskCost("AddSysDiskCost");

                    FeatureTreeSelectionDialog ftsDlg = new FeatureTreeSelectionDialog(
                        selectionTree, InstallMode,
                        Globals.AlreadyInstalledSize, additionalDiskCost, additionalSysDiskCost);

                    // Sorts the tree view by the name column in ascending order before the dialog
                    // is shown.
                    ftsDlg.clmnName.SortOrder = SortOrder.Ascending;
                    dialogResult.uiActionResult = UIAction.ShowUIDialogWithStdSize(ftsDlg, BackgroundWindow.backgroundForm);

                    // Save current install disk size.
                    Globals.CurrentInstallSize = ftsDlg.CurrentInstallSizeInMBytes;

                    if (UIAction.UIActionResult.Next == dialogResult.uiActionResult)
                    {
                        #region Show warning and show again if no Feature is selected.
                        int selectedNodesCount = 0;
                        // Only nodes with Index of 1 or more are counted, so a node at index 0
                        // never satisfies the "something selected" test on its own.
                        foreach (FeatureTreeNode node in selectionTree)
                        {
                            if (1 <= node.Index)
                            {
                                if (node.Selected)
                                {
                                    selectedNodesCount++;
                                }
                            }
                        }
                        // With zero selected nodes the user is warned and the dialog reopens. The
                        // disk-space check below still runs on the same pass.
                        if (1 > selectedNodesCount)
                        {
                            Log.Logger.Warn("{0}", Resources.MSg_NoFeatureSelected);
                            MessageBox.Show(
                                BackgroundWindow.backgroundForm,
                                Resources.MSg_NoFeatureSelected,
                                Resources.Title_TornetecSetup,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Warning);
                            showAgain = true;
                        }
                        #endregion

                        #region Check if enough disk space is available.
                        // A failed disk check reopens the dialog and does not end setup, unlike
                        // the NoGui branch, which turns the same failure into Cancel.
                        if (!Helpers.CheckDiskSpace())
                        {
                            showAgain = true;
                        }
                        #endregion

                        // Save selection state as (semicolon separated) string.
                        dialogResult.uiResultString = Globals.Features.TreeStateToString();
                    }
                }
                while (showAgain);

                // Only a confirmed selection enables copying the state on the next visit. Back or
                // Cancel leaves the flag as it was.
                if (UIAction.UIActionResult.Next == dialogResult.uiActionResult)
                {
                    UIActionStore.CanCopySelectionStateFromFeature = true;
                }
            }
            #endregion

            #region NoGUI mode
            else
            {
                #region New selection tree
                // _BsTreeStateAll is checked before _BsTreeStateCustom. When neither is "1", the
                // result string stays empty and the features are left untouched.
                if ("1" == PropertyStore.GlobalProperties.GetProperty("_BsTreeStateAll"))
                {
                    Log.Logger.Trace("No saved FeatureTree - select all allowed.");
                    // The dialog object here and in the custom branch is constructed but never
                    // shown. The result string is then read from Globals.Features, not from the
                    // dialog.
                    FeatureTree tree = new FeatureTree(Globals.Features, FeatureTree.InitialSelectionState.SelectAllTopLevel);

                    long additionalDiskCost = Helpers.GetAdditionalDiskCost("AddDiskCost");
                    long additionalSysDiskCost = Helpers.GetAdditionalDiskCost("AddSysDiskCost");
                    bool InstallMode = ("1" == PropertyStore.GlobalProperties.GetProperty("_BsInstall"));
                    FeatureTreeSelectionDialog ftsDialog = new FeatureTreeSelectionDialog(
                        tree, InstallMode,
                        Globals.AlreadyInstalledSize, additionalDiskCost, additionalSysDiskCost);

                    dialogResult.uiResultString = Globals.Features.TreeStateToString();
                }
                else if ("1" == PropertyStore.GlobalProperties.GetProperty("_BsTreeStateCustom"))
                {
                    Log.Logger.Trace("No saved FeatureTree - select custom.");
                    FeatureTree tree = new FeatureTree(Globals.Features, FeatureTree.InitialSelectionState.SelectCustom);
                    // The unattended variant uses the same failure test as the GUI branch. The
                    // message is extended with a notice that setup goes on by itself.
                    if (!Datastores.CustomFeatureTreeDeSelection.CustumDeSelectionSucceeded)
                    {
                        StringBuilder tmpStringBuilder = new StringBuilder()
                            .Append("Error in CustomFeatureTreeDeSelection. Check configuration file INI section [CustomFeatureTreeDeSelection].")
                            .Append(System.Environment.NewLine)
                            .Append(System.Environment.NewLine)
                            .Append(Resources.AskOkCancelText)
                            .Append(System.Environment.NewLine)
                            .Append(System.Environment.NewLine)
                            .Append("Unattended Mode: Setup will continue automatically in about 20 seconds without user response.");

                        string tmpString = tmpStringBuilder.ToString();
                        
                        Log.Logger.Trace(tmpString);

                        // The third argument is a timeout of 20000 milliseconds, matching the 20
                        // seconds announced in the text. Only a Cancel result aborts, and any
                        // other result carries on with the custom tree.
                        DialogResult errorResult =
                            AutoClosingMessageBox.Show(
                            tmpString,
                            Resources.Title_TornetecSetup,
                            20000);
                        if (errorResult == DialogResult.Cancel)
                        {
                            dialogResult.uiResultString = String.Empty;
                            dialogResult.uiActionResult = UIAction.UIActionResult.Cancel;
                            return dialogResult;
                        }
                    }

                    long additionalDiskCost = Helpers.GetAdditionalDiskCost("AddDiskCost");
                    long additionalSysDiskCost = Helpers.GetAdditionalDiskCost("AddSysDiskCost");
                    bool InstallMode = ("1" == PropertyStore.GlobalProperties.GetProperty("_BsInstall"));
                    FeatureTreeSelectionDialog ftsDialog = new FeatureTreeSelectionDialog(
                        tree, InstallMode,
                        Globals.AlreadyInstalledSize, additionalDiskCost, additionalSysDiskCost);

                    dialogResult.uiResultString = Globals.Features.TreeStateToString();
                }
                else
                {
                    // With no tree-state property set, the empty string reports no selection while
                    // the result is still Next.
                    dialogResult.uiResultString = String.Empty;
                }
                #endregion

                // Unattended runs default to Next. The disk check below is the only other thing
                // that changes the result here.
                dialogResult.uiActionResult = UIAction.UIActionResult.Next;

                #region Check if enough disk space is available.
                // Without a user to ask, insufficient disk space ends the step with Cancel, logs
                // an error, and stores an error level in ErrorState for later use.
                if (!Helpers.CheckDiskSpace())
                {
                    dialogResult.uiActionResult = UIAction.UIActionResult.Cancel;
                    Log.Logger.Error("Insufficient disk space.");
                    ErrorState.GuiMsiErrorLevel_6 = -100000;
                }
                #endregion
            }
            #endregion

            // Both branches reach this line unless the custom-deselection prompt returned Cancel
            // early, so later steps see this outcome through LastDlgResult.
            LastDlgResult = dialogResult;

            return dialogResult;
        }

        /// <summary>
        /// Wrapper for the silent variant. Invoke runs the Async method on the thread that owns the
        /// background form and returns its return value, or null, which is mapped to Cancel with an
        /// empty result string.
        /// </summary>
        private UIAction.UIActionResult NoShowFeatureTreeSelectionDialog(out string uiResultString, object args)
        {
            object result = BackgroundWindow.backgroundForm.Invoke((AsyncShowDialogWithArgsDelegate)
                AsyncNoShowFeatureTreeSelectionDialog, new object[] { args });
            if (null != result)
            {
                AsyncShowDialogResult asyncShowDialogResults = result as AsyncShowDialogResult;
                uiResultString = asyncShowDialogResults.uiResultString;
                return asyncShowDialogResults.uiActionResult;
            }

            Log.Logger.Error("AsyncNoShowFeatureTreeSelectionDialog returned null.");
            uiResultString = string.Empty;
            return UIAction.UIActionResult.Cancel;
        }

        /// <summary>
        /// Computes a feature selection without showing any dialog, either on its own or right
        /// after the visible selection step. In GUI mode it only accepts the selection if
        /// LastDlgResult from the preceding step is Next; otherwise it returns Back.
        /// </summary>
        private AsyncShowDialogResult AsyncNoShowFeatureTreeSelectionDialog(object[] args)
        {
            AsyncShowDialogResult dialogResult = new AsyncShowDialogResult();


            // Cascaded runs take the NoGUI path even when a GUI is available, so they never reach
            // the LastDlgResult check below.
            if (!CmdLineOptions.ClOptions.NoGui && !CmdLineOptions.ClOptions.Cascaded)
            {
                #region Installer Gui Mode
                FeatureTree selectionTree;

                // Install preselects all top-level features, modify preselects installed features
                // plus new keys, and any other mode copies the state already stored in the
                // features.
                if ("1" == Globals.Properties.GetProperty("_BsInstall"))
                {
                    selectionTree = new FeatureTree(Globals.Features, FeatureTree.InitialSelectionState.SelectAllTopLevel);
                }
                else if ("1" == Globals.Properties.GetProperty("_BsModify"))
                {
                    // Used when _BsModify is "1" and _BsInstall is not; the install test above is
                    // checked first.
                    selectionTree = new FeatureTree(
                        Globals.Features, FeatureTree.InitialSelectionState.SelectAllInstalledAndNewKeys);
                }
                else
                {
                    selectionTree = new FeatureTree(
                        Globals.Features, FeatureTree.InitialSelectionState.CopySelectionStateFromFeature);
                }

                bool InstallMode = ("1" == PropertyStore.GlobalProperties.GetProperty("_BsInstall"));

                long additionalDiskCost = Helpers.GetAdditionalDiskCost("AddDiskCost");
                long additionalSysDiskCost = Helpers.GetAdditionalDiskCost("AddSysDiskCost");

                FeatureTreeSelectionDialog ftsDlg = new FeatureTreeSelectionDialog(
                        selectionTree, InstallMode,
                        Globals.AlreadyInstalledSize, additionalDiskCost, additionalSysDiskCost);

                // Provisional value; the LastDlgResult check below always overwrites it with Next
                // or Back.
                dialogResult.uiActionResult = UIAction.UIActionResult.Next;


                // Save current install disk size.
                Globals.CurrentInstallSize = ftsDlg.CurrentInstallSizeInMBytes;

                // LastDlgResult here still holds the previous step's result, because this method
                // only updates it at its end. A Next from the visible feature dialog is what lets
                // this silent step continue forward.
                if (UIAction.UIActionResult.Next == LastDlgResult.uiActionResult)
                {
                    // copy the selection sate of display to featurtree so we can use it
                    selectionTree.propagateSelectionStateToFeatures();

                    #region Show warning if no Feature is selected. The user may have selected features that are not ment to be installed.
                    int selectedFeaturesCount = 0;
                    // Counts features marked ToBeInstalled after propagation. With no dialog to
                    // reopen, an empty selection only produces a log warning and does not block
                    // the step.
                    foreach (Feature feature in Globals.Features.Features)
                    {
                        if (feature.ToBeInstalled)
                        {
                            selectedFeaturesCount++;
                        }
                    }
                    if (1 > selectedFeaturesCount)
                    {
                        Log.Logger.Warn("No Feature selected.");
                    }
                    #endregion

                    #region Check if enough disk space is available.
                    // Disk shortage sends the wizard Back instead of reshowing, since this step
                    // has no dialog of its own.
                    if (!Helpers.CheckDiskSpace())
                    {
                        dialogResult.uiActionResult = UIAction.UIActionResult.Back;
                    }
                    #endregion

                    else
                    {
                        dialogResult.uiActionResult = UIAction.UIActionResult.Next;
                    }

                }
                else
                {
                    // Any previous result other than Next, such as Back, is passed on as Back so
                    // the wizard keeps moving in the same direction. The tree state is still
                    // recorded below.
                    dialogResult.uiActionResult = UIAction.UIActionResult.Back;
                }

                // Save selection state as (semicolon separated) string.
                dialogResult.uiResultString = Globals.Features.TreeStateToString();
                #endregion
            }
            else
            {
                #region NoGUI mode
                // Cascaded setups always select all top-level features, just as if _BsTreeStateAll
                // were "1".
                if ("1" == PropertyStore.GlobalProperties.GetProperty("_BsTreeStateAll") || CmdLineOptions.ClOptions.Cascaded)
                {
                    Log.Logger.Trace("No saved FeatureTree - select all allowed.");
                    FeatureTree tree = new FeatureTree(Globals.Features, FeatureTree.InitialSelectionState.SelectAllTopLevel);

                    long additionalDiskCost = Helpers.GetAdditionalDiskCost("AddDiskCost");
                    long additionalSysDiskCost = Helpers.GetAdditionalDiskCost("AddSysDiskCost");
                    bool InstallMode = ("1" == PropertyStore.GlobalProperties.GetProperty("_BsInstall"));

                    FeatureTreeSelectionDialog ftsDialog = new FeatureTreeSelectionDialog(
                        tree, InstallMode,
                        Globals.AlreadyInstalledSize, additionalDiskCost, additionalSysDiskCost);

                    dialogResult.uiResultString = Globals.Features.TreeStateToString();
                }
                else
                {
                    dialogResult.uiResultString = String.Empty;
                }

                // As in the unattended feature selection, Next is the default and only a failed
                // disk check turns it into Cancel with an error level set.
                dialogResult.uiActionResult = UIAction.UIActionResult.Next;

                #region Check if enough disk space is available.
                if (!Helpers.CheckDiskSpace())
                {
                    dialogResult.uiActionResult = UIAction.UIActionResult.Cancel;
                    Log.Logger.Error("Insufficient disk space.");
                    ErrorState.GuiMsiErrorLevel_6 = -100000;
                }
                #endregion
                #endregion
            }

            // Stored so the next step can read this outcome through LastDlgResult, as the method
            // above does with the previous one.
            LastDlgResult = dialogResult;

            return dialogResult;

        }
        #endregion private methods

        #region StartCopyDialog

        /// <summary>
        /// Shows the summary before copying, and handles the /save option once the user confirms
        /// with Next. The wrapper, not the Async method, writes the settings file, so the file
        /// access runs on the calling thread and not inside Invoke.
        /// </summary>
        private UIAction.UIActionResult ShowStartCopyDialog(out string uiResultString, object args)
        {
            object result = BackgroundWindow.backgroundForm.Invoke(
                (AsyncShowDialogWithArgsDelegate)AsyncShowStartCopyDialog, new object[] { args });
            if (null != result)
            {
                AsyncShowDialogResult asyncShowDialogResults = result as AsyncShowDialogResult;
                uiResultString = asyncShowDialogResults.uiResultString;
                // Settings are written only when a save file name was given and the summary was
                // confirmed with Next. Back or Cancel writes nothing.
                if (0 != CmdLineOptions.ClOptions.SaveFileName.Length &&
                    UIAction.UIActionResult.Next == asyncShowDialogResults.uiActionResult)
                {
                    // save settings in /save specified file
                    FileInfo saveFile = new FileInfo(CmdLineOptions.ClOptions.SaveFileName);
                    // The target directory is created when missing so that writing the INI file
                    // does not fail on a new path. Refresh updates the cached DirectoryInfo after
                    // Create.
                    DirectoryInfo saveFileDir = new DirectoryInfo(saveFile.DirectoryName);
                    if (!saveFileDir.Exists)
                    {
                        saveFileDir.Create();
                        saveFileDir.Refresh();
                        Log.Logger.Trace("Created directory: \"{0}\"", saveFileDir.ToString());
                    }

                    //Save selection status
                    Globals.Actions.SaveResultStringsToIniFile(CmdLineOptions.ClOptions.SaveFileName);
                    Log.Logger.Info("File: {0} written.", CmdLineOptions.ClOptions.SaveFileName);

                    // In config-only mode the confirmed summary is reported as Cancel once the
                    // file is written, instead of the user's Next.
                    if (CmdLineOptions.ClOptions.ConfigOnly)
                    {
                        return UIAction.UIActionResult.Cancel;
                    }
                }
                // Without /save, or without Next, the dialog's own result passes through
                // unchanged.
                return asyncShowDialogResults.uiActionResult;
            }

            Log.Logger.Error("AsyncShowStartCopyDialog returned null.");
            uiResultString = string.Empty;
            return UIAction.UIActionResult.Cancel;
        }

        /// <summary>
        /// Fills the summary text box from Helpers.CollectSetupSummary and shows the dialog. With
        /// --nogui the summary is skipped and Next is returned with an empty result string.
        /// </summary>
        private AsyncShowDialogResult AsyncShowStartCopyDialog(object[] args)
        {
            AsyncShowDialogResult dialogResult = new AsyncShowDialogResult();

            #region GUI Mode
            if (!CmdLineOptions.ClOptions.NoGui)
            {
                StringBuilder tmpStringBuilder = new StringBuilder();
                StartCopyDialog scDialog = new StartCopyDialog();
                tmpStringBuilder.Append(Helpers.CollectSetupSummary());

                scDialog.textBoxSetupDetails.Text = tmpStringBuilder.ToString();
                // Select(0, 0) places the caret at the start without highlighting any text.
                scDialog.textBoxSetupDetails.Select(0, 0);
                // In config-only mode the header and the Next button are relabelled to a save
                // message and a Save caption, because the step then saves settings instead of
                // starting the copy.
                if (CmdLineOptions.ClOptions.ConfigOnly)
                {
                    scDialog.lblHeaderText.Text = Resources.SatrCopy_SaveMessage;
                    scDialog.btnNext.Text = Resources.ButtonText_Save;
                }
                // Only the action result is set here; the result string is set only in the NoGui
                // branch.
                dialogResult.uiActionResult = UIAction.ShowUIDialogWithStdSize(scDialog, BackgroundWindow.backgroundForm);
            }
            #endregion
            else
            {
                dialogResult.uiActionResult = UIAction.UIActionResult.Next;
                dialogResult.uiResultString = String.Empty;
            }

            // Both branches record their outcome in LastDlgResult for the following step.
            LastDlgResult = dialogResult;

            return dialogResult;
        }
        #endregion // StartCopyDialog

        #region ModifyRepairOrUninstallDialog
        /// <summary>
        /// Same marshalling pattern as the other wrappers. The Async method also rewrites the
        /// global mode properties, so those changes happen on the UI thread.
        /// </summary>
        private UIAction.UIActionResult ShowModifyRepairOrUninstallDialog(out string uiResultString,
                                    object args)
        {
            object result = BackgroundWindow.backgroundForm.Invoke(
                (AsyncShowDialogWithArgsDelegate)AsyncShowModifyRepairOrUninstallDialog, new object[] { args });
            if (null != result)
            {
                AsyncShowDialogResult asyncShowDialogResults = result as AsyncShowDialogResult;
                uiResultString = asyncShowDialogResults.uiResultString;
                return asyncShowDialogResults.uiActionResult;
            }

            Log.Logger.Error("AsyncShowModifyRepairOrUninstallDialog returned null.");
            uiResultString = string.Empty;
            return UIAction.UIActionResult.Cancel;
        }

        /// <summary>
        /// Show the dialog with the modify/repair/uninstall options.
        /// </summary>
        /// <param name="args">optional string 'NO_MODIFY' or \ and 'NO_REPAIR' </param>
        /// <returns></returns>
        private AsyncShowDialogResult AsyncShowModifyRepairOrUninstallDialog(object[] args)
        {
            bool noModify = false;
            bool noRepair = false;
            // args[0] holds a semicolon-separated option string, compared case-insensitively. For
            // example "NO_MODIFY;no_repair" sets both flags, and unknown entries are ignored.
            if (null != args)
            {
                string options = (string)args[0];
                string[] optArr = options.Split(';');
                foreach (string opt in optArr)
                {
                    if (opt.Equals("NO_MODIFY", StringComparison.OrdinalIgnoreCase))
                    {
                        noModify = true;
                    }
                    if (opt.Equals("NO_REPAIR", StringComparison.OrdinalIgnoreCase))
                    {
                        noRepair = true;
                    }
                }
            }

            AsyncShowDialogResult dialogResult = new AsyncShowDialogResult();

            if (!CmdLineOptions.ClOptions.NoGui)
            {
                // The maintenance label shows the install path prefix followed by the value of
                // DSTARGETDIR.
                ModifyRepairOrUninstallDialog modRepOrUninDlg = new ModifyRepairOrUninstallDialog();
                // Compose maintainance info to show installation path
                modRepOrUninDlg.lblMaintenanceInfo.Text = Resources.Summary_InstallPathPrefix + ' ' +
                    Globals.Properties.GetProperty("DSTARGETDIR");

                // When the wizard came back via Back, the radio button matching the mode chosen
                // last time is restored from the properties. On the first visit the command-line
                // options decide the preselection instead.
                if (UIAction.UIActionResult.Back == LastDlgResult.uiActionResult)
                {
                    if ("1" == Globals.Properties.GetProperty("_BsModify"))
                    {
                        Log.Logger.Trace("Remember modify radio button.");
                        modRepOrUninDlg.radModify.Select();
                    }
                    else if ("1" == Globals.Properties.GetProperty("_BsRepair"))
                    {
                        Log.Logger.Trace("Remember repair radio button.");
                        modRepOrUninDlg.radRepair.Select();
                    }
                    else if ("1" == Globals.Properties.GetProperty("_BsUninstall"))
                    {
                        Log.Logger.Trace("Remember uninstall radio button.");
                        modRepOrUninDlg.radUninstall.Select();
                    }
                    else
                    {
                        // With no mode property set, for example after a Cancel cleared them all,
                        // Modify is the default.
                        modRepOrUninDlg.radModify.Select();
                    }
                    // Disabling happens after preselection, so a restored choice can end up on a
                    // disabled button. The whole option, its label and its picture are greyed, and
                    // the icon is swapped for the disabled variant.
                    if (noModify)
                    {
                        modRepOrUninDlg.radModify.Enabled = false;
                        modRepOrUninDlg.lblModify.Enabled = false;
                        modRepOrUninDlg.picModify.Enabled = false;
                        modRepOrUninDlg.picModify.Image = Resources.Icon_Modify_Disabled;
                    }
                    if (noRepair)
                    {
                        modRepOrUninDlg.radRepair.Enabled = false;
                        modRepOrUninDlg.lblRepair.Enabled = false;
                        modRepOrUninDlg.picRepair.Enabled = false;
                        modRepOrUninDlg.picRepair.Image = Resources.Icon_Repair_Disabled;
                    }
                }
                else
                {
                    // --modify preselects Modify. If Modify is disabled it falls back to Repair,
                    // and if both are disabled it falls back to Uninstall.
                    if (null != CmdLineOptions.ClOptions.Modify &&
                        String.Empty != CmdLineOptions.ClOptions.Modify)
                    {
                        Log.Logger.Trace("Preselecting modify radio button.");
                        if (!noModify)
                        {
                            modRepOrUninDlg.radModify.Select();
                        }
                        else if (noModify && !noRepair)
                        {
                            // This branch is reached only when noModify is true. The next branch
                            // is reached only when both flags are true.
                            modRepOrUninDlg.radRepair.Select();
                        }
                        else if (noModify)
                        {
                            if (noRepair)
                            {
                                modRepOrUninDlg.radUninstall.Select();
                            }
                        }
                    }
                    else if (null != CmdLineOptions.ClOptions.Repair &&
                        String.Empty != CmdLineOptions.ClOptions.Repair)
                    {
                        Log.Logger.Trace("Preselecting repair radio button.");
                        // --repair mirrors the --modify case. If Repair is disabled it falls back
                        // to Modify, and if both are disabled it falls back to Uninstall.
                        if (!noRepair)
                        {
                            modRepOrUninDlg.radRepair.Select();
                        }
                        else if (noRepair && !noModify)
                        {
                            modRepOrUninDlg.radModify.Select();
                        }
                        else if (noRepair)
                        {
                            if (noModify)
                            {
                                modRepOrUninDlg.radUninstall.Select();
                            }
                        }
                    }
                    else if (null != CmdLineOptions.ClOptions.Uninstall &&
                        String.Empty != CmdLineOptions.ClOptions.Uninstall)
                    {
                        Log.Logger.Trace("Preselecting uninstall radio button.");
                        // Uninstall can never be disabled by the options, so it is selected
                        // directly.
                        modRepOrUninDlg.radUninstall.Select();
                    }
                    else
                    {
                        // With none of the three options given, Modify is preselected, even when
                        // NO_MODIFY disables it below.
                        modRepOrUninDlg.radModify.Select();
                    }
                    // Same disabling as in the Back branch, applied after the preselection.
                    if (noModify)
                    {
                        modRepOrUninDlg.radModify.Enabled = false;
                        modRepOrUninDlg.lblModify.Enabled = false;
                        modRepOrUninDlg.picModify.Enabled = false;
                        modRepOrUninDlg.picModify.Image = Resources.Icon_Modify_Disabled;
                    }
                    if (noRepair)
                    {
                        modRepOrUninDlg.radRepair.Enabled = false;
                        modRepOrUninDlg.lblRepair.Enabled = false;
                        modRepOrUninDlg.picRepair.Enabled = false;
                        modRepOrUninDlg.picRepair.Image = Resources.Icon_Repair_Disabled;
                    }
                }

                // The dialog reopens when no radio button is checked or when the user declines the
                // uninstall confirmation. Any other outcome leaves after one pass.
                bool showAgain = true;
                while (showAgain)
                {
                    showAgain = false;
                    // The checks below run whatever button closed the dialog. The mode properties
                    // and the progress bar are therefore updated even on Back or Cancel, and a
                    // Cancel is undone further down.
                    dialogResult.uiActionResult = UIAction.ShowUIDialogWithStdSize(modRepOrUninDlg, BackgroundWindow.backgroundForm);

                    // Exactly one mode property is left set to "1" and the other three are
                    // deleted. The progress bar maximum counts pre-MSI actions, installer files,
                    // post-MSI actions plus 2; for example 3, 2 and 1 give 8 steps.
                    if (modRepOrUninDlg.radModify.Checked)
                    {
                        // Count number of steps
                        int noOfAllSteps = Globals.Actions.PreMsiActions.Count + Globals.InstallerFiles.InstallerFiles.Count + Globals.Actions.PostMsiActions.Count + 2;
                        // The same step count is used for all three modes; only the activity text
                        // differs.
                        BackgroundWindow.SetProgressBarMaximum(noOfAllSteps);
                        BackgroundWindow.ShowProgressBar();
                        BackgroundWindow.SetProgressBarActivity(Resources.BackgroundWindow_Activity_ModifyingInstalledComponents);
                        Globals.Properties.DeleteProperty("_BsInstall");
                        Globals.Properties.AddProperty("_BsModify", "1");
                        Globals.Properties.DeleteProperty("_BsRepair");
                        Globals.Properties.DeleteProperty("_BsUninstall");
                        // The result string takes the form SetProperty _BsModify="1", recording
                        // the chosen mode as a property assignment.
                        dialogResult.uiResultString = String.Format("{0} {1}=\"{2}\"", "SetProperty", "_BsModify", "1");
                    }
                    else if (modRepOrUninDlg.radRepair.Checked)
                    {
                        // Count number of steps
                        int noOfAllSteps = Globals.Actions.PreMsiActions.Count + Globals.InstallerFiles.InstallerFiles.Count + Globals.Actions.PostMsiActions.Count + 2;
                        BackgroundWindow.SetProgressBarMaximum(noOfAllSteps);
                        BackgroundWindow.ShowProgressBar();
                        BackgroundWindow.SetProgressBarActivity(Resources.BackgroundWindow_Activity_RepairingInstalledComponents);
                        Globals.Properties.DeleteProperty("_BsInstall");
                        Globals.Properties.DeleteProperty("_BsModify");
                        Globals.Properties.AddProperty("_BsRepair", "1");
                        Globals.Properties.DeleteProperty("_BsUninstall");
                        dialogResult.uiResultString = String.Format("{0} {1}=\"{2}\"", "SetProperty", "_BsRepair", "1");
                    }
                    else if (modRepOrUninDlg.radUninstall.Checked)
                    {
                        // Count number of steps
                        int noOfAllSteps = Globals.Actions.PreMsiActions.Count + Globals.InstallerFiles.InstallerFiles.Count + Globals.Actions.PostMsiActions.Count + 2;
                        BackgroundWindow.SetProgressBarMaximum(noOfAllSteps);
                        BackgroundWindow.ShowProgressBar();
                        BackgroundWindow.SetProgressBarActivity(Resources.BackgroundWindow_Activity_Uninstalling);
                        Globals.Properties.DeleteProperty("_BsInstall");
                        Globals.Properties.DeleteProperty("_BsModify");
                        Globals.Properties.DeleteProperty("_BsRepair");
                        Globals.Properties.AddProperty("_BsUninstall", "1");
                        dialogResult.uiResultString = String.Format("{0} {1}=\"{2}\"", "SetProperty", "_BsUninstall", "1");

                        //Check to be sure they want to uninstall
                        if (UIAction.UIActionResult.Next == dialogResult.uiActionResult)
                        {
                            // Confirmation is asked only after Next. Any answer other than Yes
                            // reopens the dialog while keeping the uninstall radio button checked.
                            DialogResult doUninstallResult = MessageBoxes.Bootstrapper_Uninstall_ConfirmUninstall();
                            if (DialogResult.Yes != doUninstallResult)
                            {
                                Log.Logger.Info("User canceled uninstall.");
                                showAgain = true;
                            }
                        }
                    }
                    else
                    {
                        // With no checked radio button there is no mode to record, so the dialog
                        // reopens.
                        Log.Logger.Warn("No radio button checked - show dialog again.");
                        showAgain = true;
                    }
                }
            }
            else
            {
                Log.Logger.Trace("NoGui requested, The desired function must be supplied as --modify, --repair or --uninstall command line options.");
                dialogResult.uiActionResult = UIAction.UIActionResult.Next;
                dialogResult.uiResultString = String.Empty;
            }

            // Stored before the follow-up work so that a later visit can detect the Back case at
            // the top of this method.
            LastDlgResult = dialogResult;

            #region Split the Progress bar in several parts and execute if this UIAction was not canceled.
            // Next applies mode-specific changes to the feature set, while Cancel clears all four
            // mode flags. Back keeps the flags so the choice can be restored next time.
            if (UIAction.UIActionResult.Next == dialogResult.uiActionResult)
            {
                // For repair, the new selection state is brought back in line with the old,
                // installed state.
                if (null != Globals.Properties.GetProperty("_BsRepair") && "1" == Globals.Properties.GetProperty("_BsRepair"))
                {
                    #region "Re-Mark" the selected Features
                    Log.Logger.Trace("syncNewSelectionStateWithOldState");
                    
                    Globals.Features.syncNewSelectionStateWithOldState();
                    #endregion
                }
                // For uninstall, install marks are reset first, and then the new selection state
                // is changed to uninstall. The two calls run in this order.
                if (null != Globals.Properties.GetProperty("_BsUninstall") && "1" == Globals.Properties.GetProperty("_BsUninstall"))
                {
                    #region Uninstall: Mark all selected Features for uninstall, some are just added for this solely reason="uninstall"
                    Log.Logger.Trace("resetToBeInstalled");
                    Globals.Features.resetToBeInstalled();
                    Log.Logger.Trace("changeNewSelectionStateToUninstall");
                    Globals.Features.changeNewSelectionStateToUninstall();
                    #endregion
                }
            }
            else if (UIAction.UIActionResult.Cancel == dialogResult.uiActionResult)
            {
                // After Cancel the progress activity returns to collecting user input. All four
                // flags are removed, so a return to this dialog falls back to Modify.
                BackgroundWindow.SetProgressBarActivity(Resources.BackgroundWindow_Activity_CollectingUserInput);
                Globals.Properties.DeleteProperty("_BsInstall");
                Globals.Properties.DeleteProperty("_BsUninstall");
                Globals.Properties.DeleteProperty("_BsRepair");
                Globals.Properties.DeleteProperty("_BsModify");
            }
            #endregion
            // The returned result is the one stored in LastDlgResult; the feature and property
            // changes above do not alter it.
            return dialogResult;
        }
        #endregion // ModifyRepairOrUninstallDialog

    }
}
