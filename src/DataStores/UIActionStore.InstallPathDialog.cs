/*
 * Asks for and checks the directory to install into, either through a folder dialog or, when setup
 * runs without a GUI, by checking the DSTARGETDIR property set earlier. Both paths run the same
 * checks in the same order: 8.3 short names on the system drive, path syntax and rules, an
 * existing folder that must be empty unless it is an upgrade of the main product, an existing
 * installation in the path, and 8.3 names on the target drive. In GUI mode a rejected path brings
 * the dialog back, and an accepted one becomes a SetProperty command string. Without a GUI, the
 * checks log every problem and end in Cancel or Next. A second method runs the license-file dialog
 * on the background form's thread and returns its result.
 */
using System;
using System.IO;
using System.Windows.Forms;
using torneTec.SetupGen.Bootstrapper.CommandLineOptions;
using torneTec.SetupGen.Helpers;
using torneTec.SetupGen.Helpers.Arp;
using torneTec.SetupGen.Helpers.Logging;
using torneTec.SetupGen.Bootstrapper.InternalBSFunctions;
using torneTec.SetupGen.Bootstrapper.UserInterface;
using torneTec.SetupGen.Bootstrapper.UserInterface.Forms;
using torneTec.SetupGen.Bootstrapper.UserInterface.Forms.Resources;
using torneTec.SetupGen.Bootstrapper.ErrorStates;

namespace torneTec.SetupGen.Bootstrapper.DataStores {
    public partial class UIActionStore {
        /// <summary>
        /// args may be null, which leaves both 8.3 flags off. Otherwise args[0] holds options
        /// separated by ';', and only whether warn8.3 or block8.3 is present matters, not their
        /// values. For example, "warn8.3;block8.3" turns both on.
        /// </summary>
        private AsyncShowDialogResult AsyncShowGetInstallPathDialog(object[] args)
        {
            // Determine warning and blocking level of 8.3 naming for system drive.
            bool warn8dot3 = false;
            bool block8dot3 = false;

            var result = new AsyncShowDialogResult();

            if (args != null)
            {
                var cmdArgs = new CmdArgParser(args[0].ToString().Split(';'));
                if (cmdArgs["warn8.3"] != null)
                    warn8dot3 = true;
                if (cmdArgs["block8.3"] != null)
                    block8dot3 = true;
            }

            // Stupid behaviour if upgrading the product
            // The Boolean is used to determine whether the dialog should be closed to
            // perform the upgrade
            bool updInstallation = false;

            // the charater which is used by directory path.
            char[] directoryPathSplitChar = { '\\' };

            // If it's executed in instlmode cmd, then the command 
            // line options may not reset DSTARGETDIR but use the default one.
            if (!CmdLineOptions.ClOptions.NoGui)
            {
                // The Windows folder's path identifies the system drive. If both flags are set,
                // the warning comes first, and answering OK still leads to the blocking message
                // below, which cancels.
                if (!DeviceIoControl.Is8dot3Enabled(Environment.GetFolderPath(Environment.SpecialFolder.Windows)))
                {
                    if (warn8dot3)
                    {
                        Log.Logger.Warn("8.3 name creation disabled for system drive!");

                        var result2 = MessageBox.Show(BackgroundWindow.backgroundForm,
                            UserInterface.Forms.Resources.Resources.Msg_Warn8_3NameCreationDisabledSystemDrive,
                            UserInterface.Forms.Resources.Resources.Title_8_3NameCreationDisabled,
                            MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation);

                        if (result2 == DialogResult.Cancel)
                        {
                            result.uiActionResult = UIAction.UIActionResult.Cancel;
                            result.uiResultString = string.Empty;
                            // Returning here leaves LastDlgResult unchanged, because it is only
                            // assigned at the end of the method.
                            return result;
                        }
                    }
                    if (block8dot3)
                    {
                        Log.Logger.Error("8.3 name creation disabled for system drive!");

                        MessageBox.Show(BackgroundWindow.backgroundForm,
                            UserInterface.Forms.Resources.Resources.Msg_Block8_3NameCreationDisabledSystemDrive,
                            UserInterface.Forms.Resources.Resources.Title_8_3NameCreationDisabled, MessageBoxButtons.OK,
                            MessageBoxIcon.Error);

                        result.uiActionResult = UIAction.UIActionResult.Cancel;
                        result.uiResultString = string.Empty;
                        return result;
                    }
                }

                // The initial folder is resolved once, before the loop, so every re-shown dialog
                // starts from the DSTARGETDIR value and not from the path typed last time.
                string path = Globals.Properties.GetProperty("DSTARGETDIR");
                string dialogInitialDir = VariablePattern.ReplaceVariables(path);

                //start of the loop which deals with the command line only if the user decides not to cancel
				//the install process on any of error messages box
                bool reenterPath;
                // Each pass builds a fresh dialog. The loop repeats only while a check below sets
                // reenterPath.
                do
                {
                    reenterPath = false;

                    // Create a dialog object
                    var dialog = new TornetecGetPathTemplateDialog(new TornetecGetPathTemplateDialog.FolderOrFileBrowserInfoBlock
                    {
                        DialogKind = TornetecGetPathTemplateDialog.BrowseDialogKind.Folder,
                        InitialDirectory = dialogInitialDir,
                        Title = Resources.TornetecGetPathTemplateDialog_FolderBrowserDialog_Description
                    });
                    // Setting dialog texts
                    dialog.lblHeaderTitle.Text = Resources.GetInstallPathDialog_lblHeaderTitle;
                    // These header texts are set again on every pass because each pass creates a
                    // new dialog instance.
                    dialog.lblHeaderText.Text = Resources.GetInstallPathDialog_lblHeaderText;
                    dialog.lblPathBoxInfo.Text = Resources.GetInstallPathDialog_lblPathBoxInfo;

                    // clear pathbox every time after creating new dialog box
                    dialog.lblPathBoxText.Text = "";


                    // Dialog creation and navigation will be done asynchronous, 
                    // because this action is not thread safe. :-(
                    result.uiActionResult = UIAction.ShowUIDialogWithStdSize(dialog, BackgroundWindow.backgroundForm);
                    // In a do-while, continue jumps to the loop condition. reenterPath is still
                    // false here, so any result other than Next (such as Cancel or Back) leaves
                    // the loop and is returned as is.
                    if (result.uiActionResult != UIAction.UIActionResult.Next) continue;

                    reenterPath = false;

                    // New stupid code for the stupid distinction between normal installs
                    // and updates
                    updInstallation = false;

                    // remove space char in path
                    dialog.txtPath.Text = dialog.txtPath.Text.Trim();
                    // remove last directory seperator, because it is always added as fix postfix of path.
                    dialog.txtPath.Text = dialog.txtPath.Text.TrimEnd(directoryPathSplitChar);

                    // Trim runs before TrimEnd, so every trailing separator is removed even behind
                    // spaces. For example, "  C:\Apps\Tool\\ " becomes "C:\Apps\Tool", and "D:\"
                    // becomes "D:".
                    var targetpath = dialog.txtPath.Text;

                    // Results 1 to 4 each show a message and bring the dialog back, and 1 and 3
                    // show the same text. Any other value, including 0, goes on to the rules check
                    // in the final else.
                    var errLevel = Helpers.ValidateDestinationPath(targetpath,
                        Helpers.PathCheckFlags.CHECK_ALLRULES);
                    if (errLevel == 1)
                    {
                        Log.Logger.Warn(Resources.Msg_Error_InvalidPath);
                        MessageBox.Show(BackgroundWindow.backgroundForm,
                            Resources.Msg_Error_InvalidPath, Resources.Title_TornetecSetup,
                            MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        reenterPath = true;
                    }
                    else if (errLevel == 2)
                    {
                        Log.Logger.Warn(Resources.Msg_InvalidCharactersInPath);
                        MessageBox.Show(BackgroundWindow.backgroundForm,
                            Resources.Msg_InvalidCharactersInPath, Resources.Title_TornetecSetup,
                            MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        reenterPath = true;
                    }
                    else if (errLevel == 3)
                    {
                        Log.Logger.Warn(Resources.Msg_Error_InvalidPath);
                        MessageBox.Show(BackgroundWindow.backgroundForm,
                            Resources.Msg_Error_InvalidPath, Resources.Title_TornetecSetup,
                            MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        reenterPath = true;
                    }
                    else if (errLevel == 4)
                    {
                        Log.Logger.Warn(Resources.Msg_Error_AcessDenied);
                        MessageBox.Show(BackgroundWindow.backgroundForm,
                            Resources.Msg_Error_AcessDenied, Resources.Title_TornetecSetup,
                            MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        reenterPath = true;
                    }
                    else
                    {
                        // A failure of the length, word or character rules only logs a warning and
                        // brings the dialog back, without a message box.
                        int verr = Helpers.ValidateInstallationDirRules(targetpath,
                            Helpers.PathCheckRulesFlags.CHECK_PATHLENGTH |
                            Helpers.PathCheckRulesFlags.CHECK_UNSUPPORTED_WORDS |
                            Helpers.PathCheckRulesFlags.CHECK_UNSUPPORTED_CHARS);
                        if (verr != 0)
                        {
                            Log.Logger.Warn(Resources.Msg_Error_InvalidPath);
                            reenterPath = true;
                        }
                        else
                        {
                            try
                            {
                                // The DirectoryInfo is created inside the try, so a path it
                                // rejects ends in the catch below and the dialog comes back.
                                var d1 = new DirectoryInfo(targetpath);
                                // Only setup kind "GR" looks for an existing installation. A
                                // target that is that installation's location or lies inside it,
                                // ignoring case, counts as an upgrade.
                                if ("GR" == Globals.Properties.GetProperty("_BsSetupKind"))
                                {
                                    var mainarp = new ArpMainEntry(Globals.Properties.GetProperty("MAINPRODUCTCODE"));
                                    if (mainarp != null)
                                    {
                                        string upinstloc = mainarp.InstallLocation;
                                        if (!string.IsNullOrEmpty(upinstloc))
                                        {
                                            Log.Logger.Trace("Installation of this product found in <{0}>", upinstloc);

                                            upinstloc = upinstloc.TrimEnd(directoryPathSplitChar);

                                            // Adding the backslash before StartsWith stops prefix
                                            // matches on sibling folders. With an install location
                                            // of "C:\Prog\App", the path "c:\prog\app\sub" counts
                                            // as an upgrade, but "C:\Prog\App2" does not.
                                            if (targetpath.Equals(upinstloc, StringComparison.OrdinalIgnoreCase) ||
                                                targetpath.StartsWith(upinstloc + "\\", StringComparison.OrdinalIgnoreCase))
                                            {
                                                Log.Logger.Trace("Update installation in <{0}>", targetpath);
                                                updInstallation = true;
                                            }
                                        }
                                    }
                                }

                                // A folder that exists but is not an upgrade target must be empty.
                                // Subfolders are checked first, and files are only listed when
                                // there are none.
                                if (d1.Exists && !updInstallation)
                                {
                                    var dir = d1.GetDirectories();
                                    if (dir.Length > 0)
                                    {
                                        MessageBoxes.UIAction_ShowGetInstallPathDialog_ErrorError(targetpath);
                                        // Setting errLevel to 99 keeps the existing-installation
                                        // check below from running for a path that is already
                                        // rejected.
                                        errLevel = 99;
                                        reenterPath = true;
                                    }
                                    else
                                    {
                                        var file = d1.GetFiles();
                                        if (file.Length > 0)
                                        {
                                            MessageBoxes.UIAction_ShowGetInstallPathDialog_ErrorError(targetpath);
                                            errLevel = 99;
                                            reenterPath = true;
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Any failure while inspecting the folder or the installed product
                                // sets this error level and sends the user back to the dialog
                                // instead of ending setup.
                                ErrorState.GuiMsiErrorLevel_6 = -100000;
                                Log.Logger.Error("Can't get info of path \"{0}\".", targetpath);
                                Log.Logger.Error("Stack trace: {0}", Log.FullStackTrace(ex));

                                MessageBoxes.UIAction_ShowGetInstallPathDialog_ErrorError(targetpath);
                                errLevel = 99;
                                reenterPath = true;
                            }
                        }
                    }

                    // errLevel is still 0 only when ValidateDestinationPath returned 0 and neither
                    // the folder checks nor the catch replaced it with 99.
                    if (errLevel == 0)
                    {
                        // A target recognized as an upgrade skips this check.
                        if (!updInstallation && Helpers.FindDSInstallationInPath(targetpath))
                        {
                            Log.Logger.Warn(Resources.Msg_PathAlreadyInUse);
                            MessageBox.Show(BackgroundWindow.backgroundForm,
                                Resources.Msg_PathAlreadyInUse, Resources.Title_TornetecSetup,
                                MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                            reenterPath = true;
                        }
                    }

                    // Additional warning for installing on drive with disabled 8.3 name creation.
                    if (!reenterPath && !DeviceIoControl.Is8dot3Enabled(targetpath))
                    {
                        // This runs only for a path that has passed everything above. Cancel on
                        // the warning brings the path dialog back instead of ending setup, unlike
                        // the system-drive warning. If the block flag is also set, its message
                        // still follows, and the dialog comes back after it as well.
                        Log.Logger.Warn("8.3 name creation disabled for installation drive!");

                        if (warn8dot3)
                        {
                            var result3 = MessageBox.Show(BackgroundWindow.backgroundForm,
                                UserInterface.Forms.Resources.Resources.Msg_Warn8_3NameCreationDisabledInstallationDrive,
                                UserInterface.Forms.Resources.Resources.Title_8_3NameCreationDisabled,
                                MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation);

                            if (result3 == DialogResult.Cancel)
                                reenterPath = true;
                        }

                        if (block8dot3)
                        {
                            MessageBox.Show(BackgroundWindow.backgroundForm,
                                UserInterface.Forms.Resources.Resources.Msg_Block8_3NameCreationDisabledInstallationDrive,
                                UserInterface.Forms.Resources.Resources.Title_8_3NameCreationDisabled,
                                MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

                            reenterPath = true;
                        }
                    }

                    // Only an accepted path is written back. The property, the result string and
                    // InstallationSetDirectory all get the same trimmed text.
                    if (!reenterPath)
                    {
                        Globals.Properties.AddProperty("DSTARGETDIR", dialog.txtPath.Text);
                        // For example, "C:\Apps\Tool" gives the string SetProperty
                        // DSTARGETDIR="C:\Apps\Tool".
                        result.uiResultString = string.Format("{0} {1}=\"{2}\"",
                                "SetProperty", "DSTARGETDIR",
                                dialog.txtPath.Text);
                        Globals.MATLABStore.InstallationSetDirectory = dialog.txtPath.Text;
                    }

                } while (reenterPath);
                // end of the loop which deals with the command line only if the user decides not to cancel
                //the install process on any of error messages box
            }
            else
            {
                //DSTARGETDIR is always ready in before the instlmode command is executed.
                bool systemDriveBlocked = false;
                // Without a GUI, the warning is only logged. Blocking records the error and
                // remembers it, but validation goes on so that any path problems are logged too,
                // and the final decision at the end still cancels.
                if (!DeviceIoControl.Is8dot3Enabled(Environment.GetFolderPath(Environment.SpecialFolder.Windows)))
                {
                    if (warn8dot3)
                    {
                        Log.Logger.Warn("8.3 name creation disabled for system drive!");
                    }
                    if (block8dot3)
                    {
                        Log.Logger.Error("8.3 name creation disabled for system drive!");
                        ErrorState.PreMsiErrorLevel_3 = -100;
                        result.uiActionResult = UIAction.UIActionResult.Cancel;
                        systemDriveBlocked = true;
                    }
                }

                // check if the command line specified installation path contains invalid characters i.e "/"
                string dsTarget = Globals.Properties.GetProperty("DSTARGETDIR");
                // The transformed value is written back to the property and
                // InstallationSetDirectory before it is validated, so these hold it even when the
                // path is rejected later.
                dsTarget = Helpers.TransformPathString(dsTarget);
                Globals.Properties.AddProperty("DSTARGETDIR", dsTarget);
                Globals.MATLABStore.InstallationSetDirectory = Globals.Properties.GetProperty("DSTARGETDIR");

                // This failure cancels at once and skips every check that follows, including the
                // blocking decision made above.
                if (!Helpers.ValidateProgramFilesPath(dsTarget))
                {
                    Log.Logger.Warn("Unsupported directory for this msi-bit size!");
                    ErrorState.PreMsiErrorLevel_3 = -100;
                    result.uiActionResult = UIAction.UIActionResult.Cancel;
                }
                else
                {

                    // isPathOk collects the result. Each failed check clears it, and the later
                    // path checks run only while it is still true.
                    bool isPathOk = true;

                    var errLevel = Helpers.ValidateDestinationPath(dsTarget,
                        Helpers.PathCheckFlags.CHECK_ALLRULES);
                    if (errLevel == 1)
                    {
                        Log.Logger.Error(Resources.Msg_Error_InvalidPath);
                        isPathOk = false;
                    }
                    else if (errLevel == 2)
                    {
                        Log.Logger.Error(Resources.Msg_InvalidCharactersInPath);
                        isPathOk = false;
                    }
                    else if (errLevel == 3)
                    {
                        Log.Logger.Error(Resources.Msg_Error_InvalidPath);
                        isPathOk = false;
                    }
                    else if (errLevel == 4)
                    {
                        Log.Logger.Error(Resources.Msg_Error_AcessDenied);
                        isPathOk = false;
                    }

                    // This mirrors the GUI rules check, but here it logs at error level and leads
                    // to cancellation instead of a prompt.
                    if (isPathOk)
                    {
                        int verr = Helpers.ValidateInstallationDirRules(dsTarget,
                            Helpers.PathCheckRulesFlags.CHECK_PATHLENGTH |
                            Helpers.PathCheckRulesFlags.CHECK_UNSUPPORTED_WORDS |
                            Helpers.PathCheckRulesFlags.CHECK_UNSUPPORTED_CHARS);
                        if (verr != 0)
                        {
                            Log.Logger.Error(Resources.Msg_Error_InvalidPath);
                            isPathOk = false;
                        }
                    }

                    if (isPathOk)
                    {
                        try
                        {
                            var d1 = new DirectoryInfo(dsTarget);

                            // This is the same upgrade detection as in the GUI branch. Here
                            // dsTarget is only trimmed of trailing separators when an install
                            // location is found.
                            if ("GR" == Globals.Properties.GetProperty("_BsSetupKind"))
                            {
                                var mainarp = new ArpMainEntry(
                                    Globals.Properties.GetProperty("MAINPRODUCTCODE"));
                                if (mainarp != null)
                                {
                                    string upinstloc = mainarp.InstallLocation;
                                    if (!string.IsNullOrEmpty(upinstloc))
                                    {
                                        Log.Logger.Trace("Installation of this product found in <{0}>", upinstloc);

                                        upinstloc = upinstloc.TrimEnd(directoryPathSplitChar);
                                        dsTarget = dsTarget.TrimEnd(directoryPathSplitChar);

                                        if (dsTarget.Equals(upinstloc, StringComparison.OrdinalIgnoreCase) ||
                                            dsTarget.StartsWith(upinstloc + "\\", StringComparison.OrdinalIgnoreCase))
                                        {
                                            Log.Logger.Trace("Update installation in <{0}>", dsTarget);
                                            updInstallation = true;
                                        }
                                    }
                                }
                            }

                            // As in the GUI branch, an existing folder that is not an upgrade
                            // target must contain no subfolders or files.
                            if (d1.Exists && !updInstallation)
                            {
                                var dir = d1.GetDirectories();
                                if (dir.Length > 0)
                                {
                                    isPathOk = false;
                                    Log.Logger.Error(
                                        Resources.UIAction_ShowGetInstallPathDialog_Error_Text, dsTarget);
                                    ErrorState.PreMsiErrorLevel_3 = -100;
                                }
                                else
                                {
                                    var file = d1.GetFiles();
                                    if (file.Length > 0)
                                    {
                                        isPathOk = false;
                                        Log.Logger.Error(
                                            Resources.UIAction_ShowGetInstallPathDialog_Error_Text, dsTarget);
                                        ErrorState.PreMsiErrorLevel_3 = -100;
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // An inspection failure only clears isPathOk. PreMsiErrorLevel_3 is
                            // then set by the final decision below.
                            isPathOk = false;
                            Log.Logger.Error("Can't get info of path \"{0}\".", dsTarget);
                            Log.Logger.Error("Stack trace: {0}", Log.FullStackTrace(ex));
                        }
                    }

                    // This check runs only if every earlier check passed and the target is not an
                    // upgrade.
                    if (isPathOk && !updInstallation && Helpers.FindDSInstallationInPath(dsTarget))
                    {
                        isPathOk = false;
                        Log.Logger.Error(Resources.Msg_PathAlreadyInUse);
                    }

                    // Unlike the GUI branch, this runs even when an earlier check has already
                    // rejected the path, so the drive's 8.3 state is still logged.
                    if (!DeviceIoControl.Is8dot3Enabled(dsTarget))
                    {
                        if (warn8dot3)
                        {
                            Log.Logger.Warn("8.3 name creation disabled for installation drive!");
                        }
                        if (block8dot3)
                        {
                            Log.Logger.Error("8.3 name creation disabled for installation drive!");
                            isPathOk = false;
                        }
                    }

                    // A blocked system drive and a rejected path end in the same Cancel with the
                    // same error level.
                    if (!isPathOk || systemDriveBlocked)
                    {
                        ErrorState.PreMsiErrorLevel_3 = -100;
                        result.uiActionResult = UIAction.UIActionResult.Cancel;
                    }
                    else
                    {
                        result.uiActionResult = UIAction.UIActionResult.Next;
                    }
                }
                // Without a GUI, no SetProperty command is returned, because DSTARGETDIR was
                // already written directly above.
                result.uiResultString = string.Empty;
 
            }
            // Store last dialog result to detect if no dialog has to be shown.
            LastDlgResult = result;
            return result;
        }

        /// <summary>
        /// Control.Invoke runs the dialog method on the background form's thread and blocks the
        /// caller until it returns. args is passed on as the single argument.
        /// </summary>
        private UIAction.UIActionResult ShowGetLicenseFilePathSkipDialog(out string uiResultString, object args)
        {
            var result = (((AsyncShowDialogResult)BackgroundWindow.backgroundForm.Invoke(
                        new AsyncShowDialogWithArgsDelegate(AsyncShowGetLicenseFilePathSkipDialog), args)));
            if (result != null)
            {
                AsyncShowDialogResult res = result as AsyncShowDialogResult;
                uiResultString = res.uiResultString;
                Log.Logger.Trace(
                    "AsyncShowGetLicenseFilePathSkipDialog returned: {0}.", uiResultString);
                return res.uiActionResult;
            }
            // A null result counts as Cancel with an empty result string, so callers always get a
            // defined out value.
            Log.Logger.Error("AsyncShowGetLicenseFilePathSkipDialog returned null.");
            uiResultString = string.Empty;
            return UIAction.UIActionResult.Cancel;
        }
    }
}
