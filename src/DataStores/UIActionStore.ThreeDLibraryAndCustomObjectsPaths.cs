/*
 * Collects and checks two folder paths for setup: the 3-D library location (M3D_LIBRARY) and the
 * custom objects location (CUSTOMOBJECTS). It also marshals path dialogs onto the thread of the
 * background form. In GUI mode, each Async method seeds a folder dialog from existing properties.
 * It then shows the dialog again and again until the path passes its checks or the user leaves the
 * dialog without Next, and returns a SetProperty NAME="value" string for the caller to apply. With
 * the NoGui option, the stored property is transformed and checked instead; failures are logged,
 * an error level of -100 is recorded and Cancel is returned. Each Async method stores its result
 * in LastDlgResult, and the Show wrappers unpack it into an out string and an action result.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using torneTec.SetupGen.Bootstrapper.CommandLineOptions;
using torneTec.SetupGen.Bootstrapper.ErrorStates;
using torneTec.SetupGen.Bootstrapper.UserInterface;
using torneTec.SetupGen.Bootstrapper.UserInterface.Forms;
using torneTec.SetupGen.Bootstrapper.UserInterface.Forms.Resources;
using torneTec.SetupGen.Helpers;
using torneTec.SetupGen.Helpers.Logging;
using static torneTec.SetupGen.Bootstrapper.DataStores.PropertyStore;

namespace torneTec.SetupGen.Bootstrapper.DataStores
{
    /// The UIActionStore is an open store for UIActions.
    public partial class UIActionStore
    {
        /// <summary>
        /// Runs the 3-D library path step and returns both the button outcome and the property
        /// assignment text; args is not read.
        /// </summary>
        private AsyncShowDialogResult
            AsyncShowGetThreeDLibraryPathDialog(object[] args)
        {
            // Filled in along each branch; on the NoGui path with an empty M3D_LIBRARY its
            // uiActionResult is never assigned, so it keeps the value a new AsyncShowDialogResult
            // starts with.
            var res = new AsyncShowDialogResult();

            if (!CmdLineOptions.ClOptions.NoGui)
            {
                // Initial folder for the browse dialog, chosen in this order: an existing
                // M3D_LIBRARY value, then the default moved onto the drive of DSTARGETDIR, then
                // the expanded default itself.
                string restoreM3DLibraryPath;
                if (Globals.Properties.Contains("M3D_LIBRARY"))
                {
                    string m3DLibraryPath = Globals.Properties.GetProperty("M3D_LIBRARY");
                    // Stored values may hold variable placeholders, so they are expanded before
                    // use as the dialog's initial directory.
                    restoreM3DLibraryPath = VariablePattern.ReplaceVariables(m3DLibraryPath);
                    Log.Logger.Trace("AsyncShowGet3DLibraryPathDialog: property \"{0}\" exists. Value: \"{1}\" translated: \"{2}\"",
                        "M3D_LIBRARY", m3DLibraryPath, restoreM3DLibraryPath);
                }
                else
                {
                    string installRoot = Globals.Properties.GetProperty("DSTARGETDIR");
                    // Without a target directory there is no drive to borrow, so the expanded
                    // default is used as it is.
                    if (String.IsNullOrEmpty(installRoot))
                    {
                        Log.Logger.Warn("Property \"{0}\" not set or empty. Using path \"{1}\" as default.",
                                        "DSTARGETDIR", "C:\\3DLibrary");
                        restoreM3DLibraryPath = VariablePattern.ReplaceVariables("C:\\3DLibrary");
                    }
                    else
                    {
                        Log.Logger.Trace("Property \"{0}\" found: \"{1}\".", "DSTARGETDIR", installRoot);
                        // Only the first character is examined; ToUpper makes a lower-case drive
                        // such as "d:\Tools" yield 'D'.
                        var driveChar = installRoot.ToUpper()[0];

                        // A path such as "\\server\share" starts with a backslash and falls
                        // through to the else branch.
                        if (driveChar >= 'A' && driveChar <= 'Z')
                        {
                            // Keeps everything after the first character of the expanded default
                            // and puts the install drive in front. With DSTARGETDIR "d:\Tools" and
                            // a default that expands to itself, the result is "D:\3DLibrary".
                            restoreM3DLibraryPath = driveChar +
                                VariablePattern.ReplaceVariables("C:\\3DLibrary").Substring(1);
                            Log.Logger.Debug("Install path starts with drive letter '{0}'. Setting initial 3D library path to \"{1}\".", driveChar, restoreM3DLibraryPath);
                        }
                        else
                        {
                            restoreM3DLibraryPath = VariablePattern.ReplaceVariables("C:\\3DLibrary");
                            Log.Logger.Debug("Install path does not start with a drive letter. Setting initial 3D library path to \"{0}\".",
                                             restoreM3DLibraryPath);
                        }
                    }
                }

                // Set to true by any failed check on a pass, which sends the user into a fresh
                // dialog; cleared again at the start of every pass.
                bool bPathInvalid;
                do
                {
                    bPathInvalid = false;

                    // A new dialog is built every pass from the same initial directory, not from
                    // the rejected entry.
                    var dlg = new TornetecGetPathTemplateDialog(
                        new TornetecGetPathTemplateDialog.FolderOrFileBrowserInfoBlock
                        {
                            DialogKind = TornetecGetPathTemplateDialog.BrowseDialogKind.Folder,
                            InitialDirectory = restoreM3DLibraryPath,
                            Title = Resources.TornetecGetPathTemplateDialog_FolderBrowserDialog_Description
                        });
                    dlg.lblHeaderTitle.Text = Resources.GetThreeDLibraryPathDialog_lblHeaderTitle;
                    dlg.lblHeaderText.Text = Resources.GetThreeDLibraryPathDialog_lblHeaderText;
                    dlg.lblPathBoxInfo.Text = Resources.GetThreeDLibraryPathDialog_lblPathBoxInfo;
                    dlg.lblPathBoxText.Text = Resources.GetThreeDLibraryPathDialog_lblPathBoxText;
                    // The 3-D library path is mandatory in this step, so the Skip button is hidden
                    // and disabled.
                    dlg.btnSkip.Enabled = false;
                    dlg.btnSkip.Visible = false;

                    // Modal on the background form; any result other than Next bypasses
                    // validation, leaves bPathInvalid false and ends the loop.
                    res.uiActionResult = UIAction.ShowUIDialogWithStdSize(dlg, BackgroundWindow.backgroundForm);
                    if (res.uiActionResult == UIAction.UIActionResult.Next)
                    {
                        // The cleaned value is written back into the text box because the result
                        // string below is built from txtPath.Text. For example, " D:\Lib\ "
                        // becomes "D:\Lib", and "D:\" becomes "D:".
                        dlg.txtPath.Text = dlg.txtPath.Text.Trim();
                        dlg.txtPath.Text = dlg.txtPath.Text.TrimEnd('\\');
                        string strDestinationDir = dlg.txtPath.Text;

                        bPathInvalid = false;

                        // Return codes 1, 2 and 3 select the invalid-path, invalid-characters and
                        // directory-not-supported messages; any other value moves on to the
                        // further rules.
                        int pathCheckResult = Helpers.ValidateDestinationPath(strDestinationDir, Helpers.PathCheckFlags.CHECK_ALLRULES);

                        // Each failure logs, shows an error box with only an OK button, then marks
                        // the pass invalid so the dialog appears again.
                        if (1 == pathCheckResult)
                        {
                            Log.Logger.Warn(Resources.Msg_Error_InvalidPath);

                            /* Show error message box and start again to validate user input (note that cancel will cause termination of the app!) */
                            MessageBox.Show(BackgroundWindow.backgroundForm, Resources.Msg_Error_InvalidPath,
                                            Resources.Title_TornetecSetup, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            bPathInvalid = true;
                        }
                        else if (2 == pathCheckResult)
                        {
                            Log.Logger.Warn(Resources.Msg_InvalidCharactersInPath);

                            /* Show error message box and start again to validate user input (note that cancel will cause termination of the app!) */
                            MessageBox.Show(BackgroundWindow.backgroundForm, Resources.Msg_InvalidCharactersInPath,
                                            Resources.Title_TornetecSetup, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            bPathInvalid = true;
                        }
                        else if (3 == pathCheckResult)
                        {
                            Log.Logger.Warn(Resources.Msg_DirNotSupported);

                            /* Show error message box and start again to validate user input (note that cancel will cause termination of the app!) */
                            MessageBox.Show(BackgroundWindow.backgroundForm, Resources.Msg_DirNotSupported,
                                            Resources.Title_TornetecSetup, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            bPathInvalid = true;
                        }
                        else
                        {
                            // additional HelpFireReportErrorHandling::ValidateInstallationDirRules GLOBALCHECKS
                            int resValidate = Helpers.ValidateInstallationDirRules(strDestinationDir, Helpers.PathCheckRulesFlags.CHECK_PATHLENGTH | Helpers.PathCheckRulesFlags.CHECK_UNSUPPORTED_WORDS | Helpers.PathCheckRulesFlags.CHECK_UNSUPPORTED_CHARS);
                            // A failure of these rules is logged and re-prompts, but no message
                            // box is shown for it.
                            if (resValidate != 0)
                            {
                                Log.Logger.Warn(Resources.Msg_Error_InvalidPath);

                                bPathInvalid = true;
                            }
                            else
                            {
                                // A null array means there are no roots to test against, so the
                                // root check is skipped.
                                string[] existingTornetecRoots = Helpers.GetTornetecRoots();
                                bool insideTornetecRoot = false;

                                // check that arbitrary path does ot lie within any TORNETEC_ROOT
                                if (null != existingTornetecRoots)
                                {
                                    foreach (string currentTornetecRoot in existingTornetecRoots)
                                    {
                                        // Case-insensitive prefix test on the raw strings; with a
                                        // root "C:\TT", the entry "c:\tt\lib" counts as inside it.
                                        if (strDestinationDir.ToUpper().StartsWith(currentTornetecRoot.ToUpper()))
                                        {
                                            insideTornetecRoot = true;
                                            break;
                                        }
                                    }
                                }

                                // This is the first check in the chain that shows a box; the later
                                // ones are guarded by false == bPathInvalid, so at most one error
                                // box appears per pass.
                                if (insideTornetecRoot)
                                {
                                    /* Show error message box and start again to validate user input (note that cancel will cause termination of the app!) */
                                    MessageBox.Show(BackgroundWindow.backgroundForm, Resources.Msg_Path_Inside_TORNETEC_ROOT,
                                                    Resources.Title_TornetecSetup, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    bPathInvalid = true;
                                }

                                // Only an existing folder triggers the confirmation, and only when
                                // no earlier check on this pass failed.
                                var instDirInfo = new DirectoryInfo(strDestinationDir);
                                if (instDirInfo.Exists && false == bPathInvalid)
                                {
                                    DialogResult result = MessageBoxes.UIAction_ShowGetInstallPathDialog_WarningWarning(strDestinationDir);
                                    // Cancel in the warning means re-prompt; any other answer
                                    // accepts the existing folder.
                                    if (result.Equals(DialogResult.Cancel))
                                    {
                                        bPathInvalid = true;
                                    }
                                }

                                // Rejects paths under DSTARGETDIR, compared case-insensitively,
                                // with the TORNETEC_ROOT message. It runs after the
                                // existing-folder warning, so a user can confirm an existing
                                // folder and still be rejected here.
                                if (!String.IsNullOrEmpty(GlobalProperties.GetProperty("DSTARGETDIR")) && strDestinationDir.StartsWith(GlobalProperties.GetProperty("DSTARGETDIR"), StringComparison.OrdinalIgnoreCase) && false == bPathInvalid)
                                {
                                    /* Show error message box and start again to validate user input (note that cancel will cause termination of the app!) */
                                    MessageBox.Show(BackgroundWindow.backgroundForm, Resources.Msg_Path_Inside_TORNETEC_ROOT,
                                                    Resources.Title_TornetecSetup, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    bPathInvalid = true;
                                }

                                // The keyword match is case-insensitive and may occur anywhere in
                                // the path; for example, "D:\Old\md3dlib_backup" is rejected.
                                if (strDestinationDir.ToUpper().Contains("MD3DLIB") && false == bPathInvalid)
                                {
                                    /* Show error message box and start again to validate user input (note that cancel will cause termination of the app!) */
                                    MessageBox.Show(BackgroundWindow.backgroundForm, Resources.Msg_Path_Contains_MD3DLib,
                                                    Resources.Title_TornetecSetup, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    bPathInvalid = true;
                                }
                            }
                        }
                    }
                    // Built after every pass, whatever the button, from the current text box
                    // content, e.g. SetProperty M3D_LIBRARY="D:\Lib"; only the string from the
                    // last pass is returned.
                    res.uiResultString = String.Format(
                        "{0} {1}=\"{2}\"",
                        "SetProperty",
                        "M3D_LIBRARY",
                        dlg.txtPath.Text);
                }
                while (bPathInvalid);
            }
            else
            {
                // --NOGUI switch is on, check the value against dest and root dir's
                string strM3DLibraryPath = Globals.Properties.GetProperty("M3D_LIBRARY");
                // check the path
                strM3DLibraryPath = Helpers.TransformPathString(strM3DLibraryPath);
                // The transformed value replaces the stored property before any check, so it stays
                // even when validation fails.
                Globals.Properties.AddProperty("M3D_LIBRARY", strM3DLibraryPath);
                // An empty value skips every check and leaves uiActionResult unassigned.
                if(!String.IsNullOrEmpty(strM3DLibraryPath))
                {
                    // Unlike the GUI path, each stage runs only if the previous one passed, and
                    // failures are only logged, since there is no user to re-prompt.
                    bool bOk = true;
                    // check user defined paths against given destination path
                    int pathCheckResult = Helpers.ValidateDestinationPath(strM3DLibraryPath, Helpers.PathCheckFlags.CHECK_ALLRULES);
                    if (1 == pathCheckResult)
                    {
                        Log.Logger.Error(Resources.Msg_Error_InvalidPath);
                        bOk = false;
                    }
                    else if (2 == pathCheckResult)
                    {
                        Log.Logger.Error(Resources.Msg_InvalidCharactersInPath);
                        bOk = false;
                    }
                    else if (3 == pathCheckResult)
                    {
                        Log.Logger.Error(Resources.Msg_Error_InvalidPath);
                        bOk = false;
                    }
                    if (bOk)
                    {
                        // additional HelpFireReportErrorHandling::ValidateInstallationDirRules GLOBALCHECKS
                        int resValidate = Helpers.ValidateInstallationDirRules(strM3DLibraryPath, Helpers.PathCheckRulesFlags.CHECK_PATHLENGTH | Helpers.PathCheckRulesFlags.CHECK_UNSUPPORTED_WORDS | Helpers.PathCheckRulesFlags.CHECK_UNSUPPORTED_CHARS);
                        if (resValidate != 0)
                        {
                            Log.Logger.Error(Resources.Msg_Error_InvalidPath);
                            bOk = false;
                        }
                    }
                    if (bOk)
                    {
                        // check user defined 3D lib path against existing destinations and roots
                        string[] existingTornetecRoots = Helpers.GetTornetecRoots();
                        if (null != existingTornetecRoots)
                        {
                            foreach (string currentTornetecRoot in existingTornetecRoots)
                            {
                                // Same case-insensitive prefix rule as the GUI root check.
                                if (strM3DLibraryPath.ToUpper().StartsWith(currentTornetecRoot.ToUpper()))
                                {
                                    Log.Logger.Error(Resources.Msg_Path_Inside_TORNETEC_ROOT);
                                    bOk = false;
                                    break;
                                }
                            }
                        }
                    }
                    // A failure records -100 in ErrorState.PreMsiErrorLevel_3 for the exit code
                    // and cancels the step.
                    if (!bOk)
                    {
                        // save error state for Exit code
                        ErrorState.PreMsiErrorLevel_3 = -100;
                        res.uiActionResult = UIAction.UIActionResult.Cancel;
                    }
                    else
                    {
                        res.uiActionResult = UIAction.UIActionResult.Next;
                    }

                }
                // The property was already written directly, so no SetProperty text is returned in
                // NoGui mode.
                res.uiResultString = string.Empty;
            }

            // Stored on both the GUI and NoGui paths, so LastDlgResult matches what this method
            // returns.
            LastDlgResult = res;
            return res;
        }

        /// <summary>
        /// Synchronous entry for the custom objects step; args is wrapped in a one-element array to
        /// fit the delegate's object[] parameter.
        /// </summary>
        private UIAction.UIActionResult ShowGetCustomObjectsPathDialog(out string uiResultString, object args)
        {
            // Control.Invoke runs the dialog method on the thread that owns the background form,
            // blocks until it returns, and hands back its result as object.
            var retObj = BackgroundWindow.backgroundForm.Invoke(new AsyncShowDialogWithArgsDelegate(AsyncGetCustomObjectsPathDialog), new[] { args });
            if (retObj != null)
            {
                // The two fields of the result are copied to the out parameter and the return
                // value.
                var res = retObj as AsyncShowDialogResult;
                uiResultString = res.uiResultString;
                return res.uiActionResult;
            }
            // A null result is logged and treated as Cancel with an empty property string.
            Log.Logger.Error("AsyncGetCustomObjectsPathDialog returned null.");
            uiResultString = string.Empty;
            return UIAction.UIActionResult.Cancel;
        }


        /// <summary>
        /// Runs the optional custom objects path step; unlike the 3-D library step, it offers Skip
        /// and records in SHOW3DLIBRARYCONFIGDIALOG whether a path was configured. args is not
        /// read.
        /// </summary>
        private AsyncShowDialogResult AsyncGetCustomObjectsPathDialog(object[] args)
        {
            var res = new AsyncShowDialogResult();

            if (!CmdLineOptions.ClOptions.NoGui)
            {
                string sPath;
                if (Globals.Properties.Contains("CUSTOMOBJECTS"))
                {
                    string sPropertyValue = Globals.Properties.GetProperty("CUSTOMOBJECTS");
                    sPath = VariablePattern.ReplaceVariables(sPropertyValue);
                    Log.Logger.Trace("AsyncGetCustomObjectsPathDialog: property \"{0}\" exists. Value: \"{1}\" translated: \"{2}\"",
                        "CUSTOMOBJECTS", sPropertyValue, sPath);
                }
                else
                {
                    // With no stored value the browse dialog starts with an empty initial
                    // directory.
                    sPath = "";
                }

                bool bPathInvalid;
                do
                {
                    bPathInvalid = false;

                    var dlg = new TornetecGetPathTemplateDialog(
                    new TornetecGetPathTemplateDialog.FolderOrFileBrowserInfoBlock
                    {
                        DialogKind = TornetecGetPathTemplateDialog.BrowseDialogKind.Folder,
                        InitialDirectory = sPath,
                        Title = Resources.TornetecGetPathTemplateDialog_FolderBrowserDialog_Description
                    });

                    // Header and info texts are literal strings here rather than resource entries.
                    dlg.lblHeaderTitle.Text = "torneTec 3-D Library Configuration";
                    dlg.lblHeaderText.Text = "Select location of customer objects for the 3-D Library";
                    dlg.lblPathBoxInfo.Text =
                        "Specifies the location for the customer objects in the 3-D library used in the tools like MotionDesk, ModelDesk etc." + "\n" +
                        "To specify a path, use the Browse button.";
                    dlg.lblPathBoxText.Text =
                        "Specify a location for this outside the torneTec root folder to ensure that the custom objects library is independent of future torneTec releases." + "\n" +
                        "Your customer objects library has a new format, COLLADA, since RCP and HIL Release 7.3. The specified path to the library must not contain the keyword called 'MD3DLib' to avoid confusing the new and old library formats.";

                    // With UseMnemonic false, an ampersand in these labels is shown as text
                    // instead of marking an access key.
                    dlg.lblPathBoxText.UseMnemonic = false;
                    dlg.lblHeaderTitle.UseMnemonic = false;
                    // Skip is offered because this path is optional.
                    dlg.btnSkip.Enabled = true;
                    dlg.btnSkip.Visible = true;
                    // The text box is disabled, so the path cannot be typed into it.
                    dlg.txtPath.Enabled = false;
                    res.uiActionResult = UIAction.ShowUIDialogWithStdSize(dlg, BackgroundWindow.backgroundForm);
                    if (res.uiActionResult == UIAction.UIActionResult.Next)
                    {
                        // Same trimming as the 3-D library step, written back so the result string
                        // uses the cleaned text.
                        dlg.txtPath.Text = dlg.txtPath.Text.Trim();
                        dlg.txtPath.Text = dlg.txtPath.Text.TrimEnd('\\');
                        string strDestinationDir = dlg.txtPath.Text;

                        bPathInvalid = false;

                        // Only CHECK_INVALIDPATH is requested here, a narrower set than
                        // CHECK_ALLRULES, and on this GUI path ValidateInstallationDirRules is not
                        // called.
                        int pathCheckResult = Helpers.ValidateDestinationPath(strDestinationDir, Helpers.PathCheckFlags.CHECK_INVALIDPATH);

                        if (1 == pathCheckResult)
                        {
                            Log.Logger.Warn(Resources.Msg_Error_InvalidPath);

                            /* Show error message box and start again to validate user input (note that cancel will cause termination of the app!) */
                            MessageBox.Show(BackgroundWindow.backgroundForm, Resources.Msg_Error_InvalidPath,
                                            Resources.Title_TornetecSetup, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            bPathInvalid = true;
                        }
                        else if (2 == pathCheckResult)
                        {
                            Log.Logger.Warn(Resources.Msg_InvalidCharactersInPath);

                            /* Show error message box and start again to validate user input (note that cancel will cause termination of the app!) */
                            MessageBox.Show(BackgroundWindow.backgroundForm, Resources.Msg_InvalidCharactersInPath,
                                            Resources.Title_TornetecSetup, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            bPathInvalid = true;
                        }
                        else if (3 == pathCheckResult)
                        {
                            Log.Logger.Warn(Resources.Msg_DirNotSupported);

                            /* Show error message box and start again to validate user input (note that cancel will cause termination of the app!) */
                            MessageBox.Show(BackgroundWindow.backgroundForm, Resources.Msg_DirNotSupported,
                                            Resources.Title_TornetecSetup, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            bPathInvalid = true;
                        }
                        else
                        {
                            // From here the checks follow the 3-D library step (TORNETEC roots,
                            // DSTARGETDIR and the MD3DLIB keyword), but with no existing-folder
                            // warning.
                            string[] existingTornetecRoots = Helpers.GetTornetecRoots();
                            bool insideTornetecRoot = false;

                            // check that arbitrary path does ot lie within any TORNETEC_ROOT
                            if (null != existingTornetecRoots)
                            {
                                foreach (string currentTornetecRoot in existingTornetecRoots)
                                {
                                    if (strDestinationDir.ToUpper().StartsWith(currentTornetecRoot.ToUpper()))
                                    {
                                        insideTornetecRoot = true;
                                        break;
                                    }
                                }
                            }

                            if (insideTornetecRoot)
                            {
                                /* Show error message box and start again to validate user input (note that cancel will cause termination of the app!) */
                                MessageBox.Show(BackgroundWindow.backgroundForm, Resources.Msg_Path_Inside_TORNETEC_ROOT,
                                                Resources.Title_TornetecSetup, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                bPathInvalid = true;
                            }

                            // Guarded by false == bPathInvalid so that only the first failing
                            // check of this chain shows a box.
                            if (!String.IsNullOrEmpty(GlobalProperties.GetProperty("DSTARGETDIR")) && strDestinationDir.StartsWith(GlobalProperties.GetProperty("DSTARGETDIR"), StringComparison.OrdinalIgnoreCase) && false == bPathInvalid)
                            {
                                /* Show error message box and start again to validate user input (note that cancel will cause termination of the app!) */
                                MessageBox.Show(BackgroundWindow.backgroundForm, Resources.Msg_Path_Inside_TORNETEC_ROOT,
                                                Resources.Title_TornetecSetup, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                bPathInvalid = true;
                            }

                            if (strDestinationDir.ToUpper().Contains("MD3DLIB") && false == bPathInvalid)
                            {
                                /* Show error message box and start again to validate user input (note that cancel will cause termination of the app!) */
                                MessageBox.Show(BackgroundWindow.backgroundForm, Resources.Msg_Path_Contains_MD3DLib,
                                                Resources.Title_TornetecSetup, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                bPathInvalid = true;
                            }
                        }

                        // The result string and flag are set on every Next pass, including
                        // rejected ones; the values from the last pass are the ones that count.
                        res.uiResultString = String.Format(
                            "{0} {1}=\"{2}\"",
                            "SetProperty",
                            "CUSTOMOBJECTS",
                            dlg.txtPath.Text);
                        // "1" records that a custom objects path was chosen through the dialog.
                        GlobalProperties.AddProperty("SHOW3DLIBRARYCONFIGDIALOG", "1");
                    }
                    else if (UIAction.UIActionResult.Skip == res.uiActionResult)
                    {
                        // skip pressed
                        res.uiResultString = String.Format(
                            "{0} {1}=\"{2}\"",
                            "SetProperty",
                            "CUSTOMOBJECTS",
                            String.Empty);
                        // Skip stores an empty CUSTOMOBJECTS and sets the flag to "0"; Cancel or
                        // any other result touches neither the string nor the flag.
                        GlobalProperties.AddProperty("SHOW3DLIBRARYCONFIGDIALOG", "0");
                    }    
                }
                while (bPathInvalid);
            }
            else
            {
                // --NOGUI switch is on, check the value against dest and root dir's
                string strCustomObjectsPath = Globals.Properties.GetProperty("CUSTOMOBJECTS");
                // In NoGui mode an empty CUSTOMOBJECTS means the step is skipped: the flag becomes
                // "0" and the step reports Next.
                if (String.IsNullOrEmpty(strCustomObjectsPath))
                {
                    GlobalProperties.AddProperty("SHOW3DLIBRARYCONFIGDIALOG", "0");
                    res.uiActionResult = UIAction.UIActionResult.Next;
                }
                else
                {
                    // Reads the property again and stores its transformed form before any check,
                    // so the rewritten value stays even if validation fails.
                    string strCustomObjectsPathTransf = Globals.Properties.GetProperty("CUSTOMOBJECTS");
                    strCustomObjectsPathTransf = Helpers.TransformPathString(strCustomObjectsPathTransf);
                    Globals.Properties.AddProperty("CUSTOMOBJECTS", strCustomObjectsPathTransf);
                    // Set to "1" before validation, so it stays "1" when the path is rejected.
                    GlobalProperties.AddProperty("SHOW3DLIBRARYCONFIGDIALOG", "1");
                    bool bOk = true;
                    // check user defined paths against given destination path
                    int pathCheckResult = Helpers.ValidateDestinationPath(strCustomObjectsPathTransf, Helpers.PathCheckFlags.CHECK_INVALIDPATH);
                    // Codes 1, 2 and 3 log the same three messages the GUI path shows.
                    if (1 == pathCheckResult)
                    {
                        Log.Logger.Error(Resources.Msg_Error_InvalidPath);
                        bOk = false;
                    }
                    else if (2 == pathCheckResult)
                    {
                        Log.Logger.Error(Resources.Msg_InvalidCharactersInPath);
                        bOk = false;
                    }
                    else if (3 == pathCheckResult)
                    {
                        Log.Logger.Error(Resources.Msg_DirNotSupported);
                        bOk = false;
                    }
                    if (bOk)
                    {
                        // additional HelpFireReportErrorHandling::ValidateInstallationDirRules GLOBALCHECKS
                        int resValidate = Helpers.ValidateInstallationDirRules(strCustomObjectsPathTransf, Helpers.PathCheckRulesFlags.CHECK_PATHLENGTH | Helpers.PathCheckRulesFlags.CHECK_UNSUPPORTED_WORDS | Helpers.PathCheckRulesFlags.CHECK_UNSUPPORTED_CHARS);
                        // Unlike the GUI custom objects path, the install-directory rules are
                        // applied in NoGui mode.
                        if (resValidate != 0)
                        {
                            Log.Logger.Error(Resources.Msg_Error_InvalidPath);
                            bOk = false;
                        }
                    }
                    if (bOk)
                    {
                        // check user defined custom objects path against existing roots
                        string[] existingTornetecRoots = Helpers.GetTornetecRoots();
                        if (null != existingTornetecRoots)
                        {
                            foreach (string currentTornetecRoot in existingTornetecRoots)
                            {
                                // Same case-insensitive prefix test as the other root checks.
                                if (strCustomObjectsPathTransf.ToUpper().StartsWith(currentTornetecRoot.ToUpper()))
                                {
                                    bOk = false;
                                    Log.Logger.Error(Resources.Msg_Path_Inside_TORNETEC_ROOT);
                                    break;
                                }
                            }
                        }
                    }
                    // This check and the keyword check below run whether or not an earlier check
                    // failed, so several errors can be logged for one path.
                    if (!String.IsNullOrEmpty(GlobalProperties.GetProperty("DSTARGETDIR")) && strCustomObjectsPathTransf.StartsWith(GlobalProperties.GetProperty("DSTARGETDIR"), StringComparison.OrdinalIgnoreCase))
                    {
                        bOk = false;
                        Log.Logger.Error(Resources.Msg_Path_Inside_TORNETEC_ROOT);
                    }
                    // Case-insensitive match anywhere in the transformed path.
                    if (strCustomObjectsPathTransf.ToUpper().Contains("MD3DLIB"))
                    {
                        bOk = false;
                        Log.Logger.Error(Resources.Msg_Path_Contains_MD3DLib);
                    }
                    // Same exit handling as the 3-D library step: -100 in the error level and
                    // Cancel.
                    if (!bOk)
                    {
                        // save error state for Exit code
                        ErrorState.PreMsiErrorLevel_3 = -100;
                        res.uiActionResult = UIAction.UIActionResult.Cancel;
                    }
                    else
                    {
                        res.uiActionResult = UIAction.UIActionResult.Next;
                    }
                }
                // Empty because the property was written directly above.
                res.uiResultString = string.Empty;
            }

            // Stored on every path, matching the returned object.
            LastDlgResult = res;
            return res;
        }

        /// <summary>
        /// The same marshaling wrapper as ShowGetCustomObjectsPathDialog, for the compiler path
        /// dialog method.
        /// </summary>
        private UIAction.UIActionResult ShowGetTMS320C2xCompilerPathDialog(out string uiResultString, object args)
        {
            // Blocks the calling thread until the dialog method finishes on the form's thread.
            var retObj = BackgroundWindow.backgroundForm.Invoke(new AsyncShowDialogWithArgsDelegate(AsyncShowGetTMS320C2xCompilerPathDialog), new[] { args });
            if (retObj != null)
            {
                var res = retObj as AsyncShowDialogResult;
                uiResultString = res.uiResultString;
                return res.uiActionResult;
            }
            // A null result is logged and mapped to Cancel with an empty string.
            Log.Logger.Error("AsyncShowGetTMS320C2xCompilerPathDialog returned null.");
            uiResultString = string.Empty;
            return UIAction.UIActionResult.Cancel;
        }
    }
}
