/*
 * Collects three installation folders (a MATLAB root, an SDGCC345 root and a QNX root) either
 * through a modal folder dialog or, when the NoGui command-line option is set, from the global
 * properties alone, and also holds the thread-marshalling wrapper for the feature tree selection
 * dialog. Each Show method calls Invoke on the background form so its Async counterpart runs on
 * the thread that owns that form, then unpacks the returned AsyncShowDialogResult into a result
 * code and an out string. In GUI mode each Async method loops, reopening the dialog until the
 * entered path passes its checks or the user leaves with something other than Next, and returns a
 * "SetProperty NAME=\"value\"" command string. In NoGui mode it checks the stored property,
 * records problems in ErrorState and returns an empty string. Every Async method here stores its
 * result in the shared LastDlgResult field before returning.
 */
using torneTec.SetupGen.Bootstrapper.CommandLineOptions;
using torneTec.SetupGen.Bootstrapper.ErrorStates;
using torneTec.SetupGen.Bootstrapper.UserInterface;
using torneTec.SetupGen.Bootstrapper.UserInterface.Forms;
using torneTec.SetupGen.Helpers;
using torneTec.SetupGen.Helpers.Logging;
using System;
using System.IO;
using System.Windows.Forms;

namespace torneTec.SetupGen.Bootstrapper.DataStores
{
    /// <summary>
    /// handles the definition of all UIActions (class)
    /// </summary>
    public partial class UIActionStore
    {
        /// <summary>
        /// Shows the get MATLAB path dialog.
        /// </summary>
        /// <param name="uiResultString">The ui result string.</param>
        /// <param name="args">The args.</param>
        /// <returns></returns>
        private UIAction.UIActionResult ShowGetMATLABPathDialog(out string uiResultString, object args)
        {
            // Control.Invoke runs the delegate on the thread that owns backgroundForm and blocks
            // the caller until it returns, so the dialog is built and shown on the UI thread; args
            // is wrapped in a one-element array so that it reaches the delegate as its single
            // argument.
            object o = BackgroundWindow.backgroundForm.Invoke(new AsyncShowDialogWithArgsDelegate(this.AsyncShowGetMATLABPathDialog), new object[] { args });

            // A null return from Invoke is turned into Cancel with an empty out string, so the
            // caller always receives a defined result code and a non-null string on this path.
            if (o != null)
            {
                // The Async method's AsyncShowDialogResult comes back typed as object and is cast
                // back to read its result code and command string.
                AsyncShowDialogResult res = o as AsyncShowDialogResult;
                uiResultString = res.uiResultString;
                return res.uiActionResult;
            }
            else
            {
                // Logged as an error because the dialog outcome is unknown, and the step is then
                // reported as cancelled.
                Log.Logger.Error("AsyncShowGetMATLABPathDialog returned null.");
                uiResultString = string.Empty;
                return UIAction.UIActionResult.Cancel;
            }
        }

        /// <summary>
        /// Shows the get MATLAB path dialog on the UI thread.
        /// </summary>
        /// <param name="args">The args.</param>
        /// <returns></returns>
        private AsyncShowDialogResult AsyncShowGetMATLABPathDialog(object[] args)
        {
            // One result object is filled by whichever branch runs below and is also stored in
            // LastDlgResult before it is returned.
            AsyncShowDialogResult result = new AsyncShowDialogResult();

            // The NoGui option selects the unattended branch further down, which shows no window
            // and only checks the MATLABPATH property.
            if (!CmdLineOptions.ClOptions.NoGui)
            {
                // read "default" value for InstallDir or if MATLABPATH property exists take the value as "default"
                string ipd;

                // An existing MATLABPATH property takes precedence over the built-in default as
                // the folder the browser opens in.
                if (Globals.Properties.Contains("MATLABPATH"))
                {
                    string mlpt = Globals.Properties.GetProperty("MATLABPATH");
                    // The raw property value is passed through VariablePattern.ReplaceVariables
                    // and the translated text only seeds InitialDirectory; the property itself is
                    // not changed here.
                    ipd = VariablePattern.ReplaceVariables(mlpt);
                    Log.Logger.Trace("ShowGetMATLABPathDialog: property \"{0}\" exists. Value: \"{1}\" translated: \"{2}\"",
                        "MATLABPATH", mlpt, ipd);
                }
                else
                {
                    // Without a MATLABPATH property, the default pattern is translated the same
                    // way so the browser still opens at a concrete folder.
                    ipd = VariablePattern.ReplaceVariables(@"[%ProgramFiles]\MATLAB");
                    Log.Logger.Trace("ShowGetMATLABPathDialog: property \"{0}\" does not exists. Using default value: \"{1}\" translated: \"{2}\"",
                        "MATLABPATH", @"[%ProgramFiles]\MATLAB", ipd);
                }

                // redoRequired drives the loop: it is cleared at the start of each pass and set
                // only when a check fails, so Back or Cancel leaves it false and ends the loop
                // with that result.
                bool redoRequired = false;
                do
                {
                    redoRequired = false;

                    // A fresh dialog is created on every pass, so after a failed check the folder
                    // browser again starts from ipd rather than from the rejected entry.
                    TornetecGetPathTemplateDialog dlgGetPath = new TornetecGetPathTemplateDialog(new TornetecGetPathTemplateDialog.FolderOrFileBrowserInfoBlock()
                    {
                        DialogKind = TornetecGetPathTemplateDialog.BrowseDialogKind.Folder,
                        InitialDirectory = ipd,
                        Title = UserInterface.Forms.Resources.Resources.TornetecGetMATLABPathDialog_FolderBrowserDialog_Description
                    });

                    // The shared path template dialog is given MATLAB-specific header and path box
                    // texts from the form resources.
                    dlgGetPath.lblHeaderTitle.Text = UserInterface.Forms.Resources.Resources.GetMATLABPathDialog_lblHeaderTitle;
                    dlgGetPath.lblHeaderText.Text = UserInterface.Forms.Resources.Resources.GetMATLABPathDialog_lblHeaderText;
                    dlgGetPath.lblPathBoxInfo.Text = UserInterface.Forms.Resources.Resources.GetMATLABPathDialog_lblPathBoxInfo;
                    dlgGetPath.lblPathBoxText.Text = UserInterface.Forms.Resources.Resources.GetMATLABPathDialog_lblPathBoxText;
                    // Hiding the skip button leaves the user only the dialog's remaining buttons,
                    // so this step cannot be skipped from here.
                    dlgGetPath.btnSkip.Visible = false;

                    // ShowUIDialogWithStdSize shows the dialog modally over the background form;
                    // its result code decides whether validation runs and is what this method
                    // finally returns.
                    result.uiActionResult = UIAction.ShowUIDialogWithStdSize(dlgGetPath, BackgroundWindow.backgroundForm);

                    // Validation runs only for Next; any other result goes straight to building
                    // the result string and leaves the loop.
                    if (result.uiActionResult == UIAction.UIActionResult.Next)
                    {
                        // Check if path correct by checking the version of MATLAB by scanning Toolbox\MATLAB\general\Contents.m
                        string path = dlgGetPath.txtPath.Text;
                        // path keeps the text as entered for the checks, while the text box is
                        // stripped of trailing backslashes so the result string carries
                        // "D:\Tools\MATLAB" for an entry of "D:\Tools\MATLAB\".
                        dlgGetPath.txtPath.Text = dlgGetPath.txtPath.Text.TrimEnd(new char[] { '\\' });

                        // check if directory exists and is readable
                        redoRequired = false;
                        // Declared outside the try block so the catch block can log which file was
                        // being read; it is still empty if the failure happens before the file
                        // name is built.
                        string toCheckFile = string.Empty;
                        try
                        {
                            // DirectoryInfo.Exists returns false rather than throwing for a
                            // missing folder, so a missing folder takes the message path while
                            // malformed input can still throw into the catch block.
                            DirectoryInfo di = new DirectoryInfo(path);
                            if (!di.Exists)
                            {
                                // The user is told the folder is not a usable MATLAB root and the
                                // dialog is shown again.
                                MessageBoxes.UIAction_ShowGetMATLABPathDialog_ErrorError(path);
                                redoRequired = true;
                            }
                            else
                            {
                                // The marker file is looked up below the chosen root; for
                                // "D:\Tools\MATLAB" this gives
                                // "D:\Tools\MATLAB\Toolbox\MATLAB\General\contents.m".
                                toCheckFile = path + Path.DirectorySeparatorChar + "Toolbox\\MATLAB\\General\\contents.m";

                                // check for file existence
                                if (!File.Exists(toCheckFile))
                                {
                                    // A folder without the marker file is rejected the same way as
                                    // a missing folder, with the checked file name added to the
                                    // log.
                                    MessageBoxes.UIAction_ShowGetMATLABPathDialog_ErrorError(path);
                                    Log.Logger.Error("Cannot find: {0}", toCheckFile);
                                    redoRequired = true;
                                }
                                // check for contents and version
                                else
                                {
                                    // The whole file is read into memory; any read error lands in
                                    // the catch block and reopens the dialog.
                                    string[] fileContent = File.ReadAllLines(toCheckFile);

                                    // Lines containing this prefix are taken as the version line
                                    // of the marker file.
                                    string versionLinePrefix = "% MATLAB Version ";
                                    string matlabVersion = "";

                                    // The scan continues over all lines, but once matlabVersion is
                                    // non-empty no further line is examined, so only the first
                                    // matching line counts.
                                    foreach (string line in fileContent)
                                    {
                                        if (matlabVersion == "")
                                        {
                                            if (line.Contains(versionLinePrefix))
                                            {
                                                // Five characters are taken starting at offset
                                                // prefix length minus one, counted from the start of
                                                // the line rather than from where the prefix was
                                                // found.
                                                matlabVersion = line.Substring(versionLinePrefix.Length - 1, 5);
                                                matlabVersion.Trim();
                                                // The version text is only logged; it does not take
                                                // part in deciding whether the path is accepted.
                                                Log.Logger.Info("MATLAB Version: {0}", matlabVersion);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any exception from the folder check or from reading the file is
                            // logged with its full stack trace, reported with the same message box
                            // and causes the dialog to reopen.
                            Log.Logger.Error("Exception while reading{0}.", toCheckFile);
                            Log.Logger.Error("Stack trace: {0}", Log.FullStackTrace(ex));
                            MessageBoxes.UIAction_ShowGetMATLABPathDialog_ErrorError(path);
                            redoRequired = true;
                        }
                    }
                    // Built after every pass, including Back and Cancel, from the trimmed text
                    // box, so for "D:\Tools\MATLAB" the command is SetProperty
                    // MATLABPATH="D:\Tools\MATLAB".
                    result.uiResultString = string.Format("{0} {1}=\"{2}\"", "SetProperty", "MATLABPATH", dlgGetPath.txtPath.Text);
                } while (redoRequired);
            }
            else
            {
                // command line operation: take installation path property "Default" transform and validate
                string mlpp = Globals.Properties.GetProperty("MATLABPATH");
                // The unattended path reads the property without checking that it exists,
                // transforms it with Helpers.TransformPathString and writes the result back below.
                mlpp = Helpers.TransformPathString(mlpp);
                // AddProperty under the same name replaces the stored value, so later steps read
                // the transformed path rather than the raw one.
                Globals.Properties.AddProperty("MATLABPATH", mlpp); // overwrite

                // check if directory exists and is readable
                DirectoryInfo di = new DirectoryInfo(mlpp);
                // Only existence is checked in unattended mode; the marker file and version scan
                // of the GUI branch are not repeated here.
                if (!di.Exists)
                {
                    // A missing folder sets PreMsiErrorLevel_3 to -100 and logs the resource text
                    // with the path as its argument.
                    ErrorState.PreMsiErrorLevel_3 = -100;
                    Log.Logger.Error(UserInterface.Forms.Resources.Resources.UIAction_ShowGetMATLABPathDialog_Error_Text, mlpp);
                    // The result is still Next when the folder is missing, so the unattended run
                    // carries on and only the error level records the problem.
                    result.uiActionResult = UIAction.UIActionResult.Next;
                }
                else
                {
                    result.uiActionResult = UIAction.UIActionResult.Next;
                }
                // An empty result string means no SetProperty command is issued for this step.
                result.uiResultString = string.Empty;// Default Behavior: take settings from MSI
            }

            // LastDlgResult keeps the most recent dialog result for other members of the class;
            // each Async method in this file overwrites it.
            LastDlgResult = result;

            return result;
        }

        /// <summary>
        /// Same marshalling pattern as the MATLAB wrapper: the SDGCC345 dialog runs on the UI
        /// thread through Invoke and a null return becomes Cancel.
        /// </summary>
        private UIAction.UIActionResult ShowGetSDGCC345PathDialog(out string uiResultString, object args)
        {
            // The args object is passed through unchanged as the delegate's single argument.
            object o = BackgroundWindow.backgroundForm.Invoke(new AsyncShowDialogWithArgsDelegate(this.AsyncShowGetSDGCC345PathDialog), new object[] { args });

            if (o != null)
            {
                AsyncShowDialogResult res = o as AsyncShowDialogResult;
                uiResultString = res.uiResultString;
                return res.uiActionResult;
            }
            else
            {
                Log.Logger.Error("AsyncShowGetSDGCC345PathDialog returned null.");
                uiResultString = string.Empty;
                return UIAction.UIActionResult.Cancel;
            }
        }

        /// <summary>
        /// Asks for an SDGCC345 root that must pass ValidateDestinationPath, then
        /// ValidateInstallationDirRules, and must either not exist or be an empty folder; the
        /// unattended branch applies the same three stages to the stored property and returns
        /// Cancel on any failure.
        /// </summary>
        private AsyncShowDialogResult AsyncShowGetSDGCC345PathDialog(object[] args)
        {
            AsyncShowDialogResult result = new AsyncShowDialogResult();

            // NoGui selects the unattended branch, which checks the SDGCC345_ROOT property without
            // showing a window.
            if (!CmdLineOptions.ClOptions.NoGui)
            {
                // read "default" value for InstallDir or if SDGCC345_ROOT property exists take the value as "default"
                string ipd;

                // An existing SDGCC345_ROOT property seeds the browser's start folder after
                // variable translation; otherwise the default pattern below is used.
                if (Globals.Properties.Contains("SDGCC345_ROOT"))
                {
                    string sdgcc345_root = Globals.Properties.GetProperty("SDGCC345_ROOT");
                    ipd = VariablePattern.ReplaceVariables(sdgcc345_root);
                    Log.Logger.Trace("ShowGetSDGCC345PathDialog: property \"{0}\" exists. Value: \"{1}\" translated: \"{2}\"",
                        "SDGCC345_ROOT", sdgcc345_root, ipd);
                }
                else
                {
                    // The fallback pattern is translated by VariablePattern.ReplaceVariables
                    // before it becomes the initial directory.
                    ipd = VariablePattern.ReplaceVariables(@"[%CommonProgramFiles]\torneTec\GCC3.4.5");
                    Log.Logger.Trace("ShowGetSDGCC345PathDialog: property \"{0}\" does not exists. Using default value: \"{1}\" translated: \"{2}\"",
                        "SDGCC345_ROOT", @"[%CommonProgramFiles]\torneTec\GCC3.4.5", ipd);
                }
                // As in the MATLAB dialog, a failed check sets redoRequired and the loop shows a
                // new dialog instance.
                bool redoRequired = false;
                do
                {
                    redoRequired = false;

                    // Uses the generic template description as the browser title; the skip button
                    // keeps whatever state the form gives it, unlike in the MATLAB and QNX
                    // dialogs.
                    TornetecGetPathTemplateDialog dlgGetPath = new TornetecGetPathTemplateDialog(new TornetecGetPathTemplateDialog.FolderOrFileBrowserInfoBlock()
                    {
                        DialogKind = TornetecGetPathTemplateDialog.BrowseDialogKind.Folder,
                        InitialDirectory = ipd,
                        Title = UserInterface.Forms.Resources.Resources.TornetecGetPathTemplateDialog_FolderBrowserDialog_Description
                    });

                    dlgGetPath.lblHeaderTitle.Text = UserInterface.Forms.Resources.Resources.GetSDGCC345PathDialog_lblHeaderTitle;
                    dlgGetPath.lblHeaderText.Text = UserInterface.Forms.Resources.Resources.GetSDGCC345PathDialog_lblHeaderText;
                    dlgGetPath.lblPathBoxInfo.Text = UserInterface.Forms.Resources.Resources.GetSDGCC345PathDialog_lblPathBoxInfo;
                    dlgGetPath.lblPathBoxText.Text = UserInterface.Forms.Resources.Resources.GetSDGCC345PathDialog_lblPathBoxText;

                    // The modal result is stored first so that Back or Cancel is returned
                    // unchanged when no validation runs.
                    result.uiActionResult = UIAction.ShowUIDialogWithStdSize(dlgGetPath, BackgroundWindow.backgroundForm);
                    // Filled right after the dialog closes; it is rebuilt at the end of the pass
                    // from the text box after trimming.
                    result.uiResultString = string.Format("{0} {1}=\"{2}\"", "SetProperty", "SDGCC345_ROOT", dlgGetPath.txtPath.Text);

                    if (result.uiActionResult == UIAction.UIActionResult.Next)
                    {
                        redoRequired = false;

                        // Check if path correct
                        dlgGetPath.txtPath.Text = dlgGetPath.txtPath.Text.Trim();
                        // Whitespace and then trailing backslashes are removed before path is
                        // read, so here the checks see the same text that goes into the result
                        // string: "  D:\GCC\ " becomes "D:\GCC".
                        dlgGetPath.txtPath.Text = dlgGetPath.txtPath.Text.TrimEnd(new char[] { '\\' });

                        string path = dlgGetPath.txtPath.Text;
                        // ValidateDestinationPath returns a code; 1 to 4 are handled as failures,
                        // each with a logged warning, a warning box and a redo, while any other
                        // value, including 0, moves on to the rule check.
                        int res = Helpers.ValidateDestinationPath(path, Helpers.PathCheckFlags.CHECK_ALLRULES);
                        if (1 == res)
                        {
                            // Invalid destination path
                            Log.Logger.Warn(UserInterface.Forms.Resources.Resources.Msg_Error_InvalidPath);
                            // The message box is owned by the background form so it opens over the
                            // setup window and blocks it until acknowledged.
                            MessageBox.Show(BackgroundWindow.backgroundForm,
                                UserInterface.Forms.Resources.Resources.Msg_Error_InvalidPath,
                                UserInterface.Forms.Resources.Resources.Title_TornetecSetup,
                                MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            redoRequired = true;
                        }
                        else if (2 == res)
                        {
                            // IC_USERVALIDINPUTPATH cannot be verified, path contains unspported characters
                            Log.Logger.Warn(UserInterface.Forms.Resources.Resources.Msg_InvalidCharactersInPath);
                            // Code 2 uses the invalid-characters text for both log and message
                            // box.
                            MessageBox.Show(BackgroundWindow.backgroundForm,
                                UserInterface.Forms.Resources.Resources.Msg_InvalidCharactersInPath,
                                UserInterface.Forms.Resources.Resources.Title_TornetecSetup,
                                MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            redoRequired = true;
                        }
                        else if (3 == res)
                        {
                            // IC_USERVALIDINPUTPATH cannot be verified, path contains unsupported words
                            Log.Logger.Warn(UserInterface.Forms.Resources.Resources.Msg_Error_InvalidPath);
                            // Code 3 reuses the general invalid-path text rather than a separate
                            // message.
                            MessageBox.Show(BackgroundWindow.backgroundForm,
                                UserInterface.Forms.Resources.Resources.Msg_Error_InvalidPath,
                                UserInterface.Forms.Resources.Resources.Title_TornetecSetup,
                                MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            redoRequired = true;
                        }
                        else if (4 == res)
                        {
                            // Access denied
                            Log.Logger.Warn(UserInterface.Forms.Resources.Resources.Msg_Error_AcessDenied);
                            // Code 4 reports access denied to the user; the dialog is shown again.
                            MessageBox.Show(BackgroundWindow.backgroundForm,
                                UserInterface.Forms.Resources.Resources.Msg_Error_AcessDenied,
                                UserInterface.Forms.Resources.Resources.Title_TornetecSetup,
                                MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            redoRequired = true;
                        }
                        else
                        {
                            // check the given path folder for rule compliance
                            int invalidPath = Helpers.ValidateInstallationDirRules(path, Helpers.PathCheckRulesFlags.CHECK_UNSUPPORTED_WORDS | Helpers.PathCheckRulesFlags.CHECK_UNSUPPORTED_CHARS);
                            if (invalidPath != 0)
                            {
                                // show error message for invalid directory name => done in "ValidateInstallationDirRules".
                                Log.Logger.Warn(UserInterface.Forms.Resources.Resources.Msg_Error_InvalidPath);
                                // Only logged here; redoRequired reopens the dialog.
                                redoRequired = true;
                            }
                            else
                            {
                                // check for existing installation folder
                                try
                                {
                                    // A folder that does not exist is accepted; an existing one
                                    // passes only when it has neither subfolders nor files, so an
                                    // empty "D:\GCC" passes but one holding a single file does
                                    // not.
                                    DirectoryInfo di = new DirectoryInfo(path);
                                    // check if directory already exists
                                    if (di.Exists)
                                    {
                                        // Folder or first subfolder that is non-empty
                                        DirectoryInfo[] subDirs = di.GetDirectories();
                                        // Subfolders are checked first, and files are only listed
                                        // when there are none.
                                        if (subDirs.Length > 0)
                                        {
                                            // Reuses the install-path error message with the
                                            // chosen path as its argument.
                                            MessageBoxes.UIAction_ShowGetInstallPathDialog_ErrorError(path);
                                            res = 99;
                                            redoRequired = true;
                                        }
                                        else
                                        {
                                            FileInfo[] filesInDir = di.GetFiles();
                                            if (filesInDir.Length > 0)
                                            {
                                                MessageBoxes.UIAction_ShowGetInstallPathDialog_ErrorError(path);
                                                res = 99;
                                                redoRequired = true;
                                            }
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    // Any exception while inspecting the folder, for example from
                                    // GetDirectories on an unreadable folder, sets
                                    // GuiMsiErrorLevel_6 to -100000, logs the stack trace, shows
                                    // the install-path error and reopens the dialog.
                                    ErrorState.GuiMsiErrorLevel_6 = -100000;
                                    Log.Logger.Error("Can't get info of path \"{0}\".", path);
                                    Log.Logger.Error("Stack trace: {0}", Log.FullStackTrace(e));
                                    MessageBoxes.UIAction_ShowGetInstallPathDialog_ErrorError(path);
                                    res = 99;
                                    redoRequired = true;
                                }
                            }
                        }
                    }
                    // Rebuilt after every pass from the trimmed text, so the last dialog's entry
                    // is what the caller receives as SetProperty SDGCC345_ROOT="...".
                    result.uiResultString = string.Format("{0} {1}=\"{2}\"", "SetProperty", "SDGCC345_ROOT", dlgGetPath.txtPath.Text);
                } while (redoRequired);
            }
            else
            {
                // The property is read, transformed and written back before any validation, so the
                // stored value is the transformed one even when validation fails below.
                string sdgcc345_root_path = Globals.Properties.GetProperty("SDGCC345_ROOT");
                // Save transformed path
                sdgcc345_root_path = Helpers.TransformPathString(sdgcc345_root_path);
                Globals.Properties.AddProperty("SDGCC345_ROOT", sdgcc345_root_path);

                // isPathOk gates each later stage, so the first failing stage skips the rest, and
                // every failure ends in Cancel below.
                bool isPathOk = true;

                // Same codes as the GUI branch, but only logged: codes 1, 3 and 4 as errors and
                // code 2 as a warning; any other code passes on to the rule check.
                int res = Helpers.ValidateDestinationPath(sdgcc345_root_path, Helpers.PathCheckFlags.CHECK_ALLRULES);
                if (1 == res)
                {
                    // Invalid destination path
                    Log.Logger.Error(UserInterface.Forms.Resources.Resources.Msg_Error_InvalidPath);
                    isPathOk = false;
                }
                else if (2 == res)
                {
                    // IC_USERVALIDINPUTPATH cannot be verified, path contains unspported characters
                    Log.Logger.Warn(UserInterface.Forms.Resources.Resources.Msg_InvalidCharactersInPath);
                    isPathOk = false;
                }
                else if (3 == res)
                {
                    // IC_USERVALIDINPUTPATH cannot be verified, path contains unsupported words
                    Log.Logger.Error(UserInterface.Forms.Resources.Resources.Msg_Error_InvalidPath);
                    isPathOk = false;
                }
                else if (4 == res)
                {
                    // Access denied
                    Log.Logger.Error(UserInterface.Forms.Resources.Resources.Msg_Error_AcessDenied);
                    isPathOk = false;
                }

                if (isPathOk)
                {
                    // check the given path folder for rule compliance
                    int invalidPath = Helpers.ValidateInstallationDirRules(sdgcc345_root_path, Helpers.PathCheckRulesFlags.CHECK_UNSUPPORTED_WORDS | Helpers.PathCheckRulesFlags.CHECK_UNSUPPORTED_CHARS);
                    if (invalidPath != 0)
                    {
                        // show error message for invalid directory name => done in "ValidateInstallationDirRules".
                        Log.Logger.Error(UserInterface.Forms.Resources.Resources.Msg_Error_InvalidPath);
                        isPathOk = false;
                    }
                }

                // The emptiness check follows the same rule as the GUI branch: a missing folder or
                // an empty one is accepted.
                if (isPathOk)
                {
                    // check for existing installation folder
                    try
                    {
                        DirectoryInfo di = new DirectoryInfo(sdgcc345_root_path);
                        // check if directory already exists
                        if (di.Exists)
                        {
                            DirectoryInfo[] subDirs = di.GetDirectories();
                            if (subDirs.Length > 0)
                            {
                                isPathOk = false;
                                Log.Logger.Error(UserInterface.Forms.Resources.Resources.UIAction_ShowGetInstallPathDialog_Error_Text, sdgcc345_root_path);
                                // The error level is set here and again in the common failure
                                // block below, so it ends at -100 either way.
                                ErrorState.PreMsiErrorLevel_3 = -100;
                            }
                            else
                            {
                                FileInfo[] filesInDir = di.GetFiles();
                                if (filesInDir.Length > 0)
                                {
                                    isPathOk = false;
                                    Log.Logger.Error(UserInterface.Forms.Resources.Resources.UIAction_ShowGetInstallPathDialog_Error_Text, sdgcc345_root_path);
                                    ErrorState.PreMsiErrorLevel_3 = -100;
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // An exception while inspecting the folder counts as a failure; the error
                        // level is set by the common block below.
                        isPathOk = false;
                        Log.Logger.Error("Can't get info of path \"{0}\".", sdgcc345_root_path);
                        Log.Logger.Error("Stack trace: {0}", Log.FullStackTrace(e));
                    }
                }

                if (isPathOk == false)
                {
                    // Every failure in unattended mode sets PreMsiErrorLevel_3 to -100 and returns
                    // Cancel, unlike the MATLAB step, which still returns Next.
                    ErrorState.PreMsiErrorLevel_3 = -100;
                    result.uiActionResult = UIAction.UIActionResult.Cancel;
                }
                else
                {
                    result.uiActionResult = UIAction.UIActionResult.Next;
                }
                // An empty result string means no SetProperty command is issued; the transformed
                // property has already been stored above.
                result.uiResultString = string.Empty;// Default Behavior: take settings from MSI
            }

            // Stored on both branches so LastDlgResult always matches the value returned.
            LastDlgResult = result;
            return result;
        }

        /// <summary>
        /// Same marshalling pattern as the other wrappers, running the QNX dialog on the UI thread
        /// and turning a null return into Cancel.
        /// </summary>
        private UIAction.UIActionResult ShowGetQNXPathDialog(out string uiResultString, object args)
        {
            object o = BackgroundWindow.backgroundForm.Invoke(new AsyncShowDialogWithArgsDelegate(this.AsyncShowGetQNXPathDialog), new object[] { args });

            if (o != null)
            {
                AsyncShowDialogResult res = o as AsyncShowDialogResult;
                uiResultString = res.uiResultString;
                return res.uiActionResult;
            }
            else
            {
                Log.Logger.Error("AsyncShowGetQNXPathDialog returned null.");
                uiResultString = string.Empty;
                return UIAction.UIActionResult.Cancel;
            }
        }

        /// <summary>
        /// Asks for a QNX root that must pass ValidateDestinationPath and
        /// ValidateInstallationDirRules and must not exist yet; the unattended branch applies the
        /// same stages to the stored QNX_ROOT property.
        /// </summary>
        private AsyncShowDialogResult AsyncShowGetQNXPathDialog(object[] args)
        {
            AsyncShowDialogResult result = new AsyncShowDialogResult();

            // NoGui selects the unattended branch, which checks QNX_ROOT without a window.
            if (!CmdLineOptions.ClOptions.NoGui)
            {
                // read "default" value for InstallDir or if QNX_ROOT property exist take the value as "default"
                string ipd;

                // An existing QNX_ROOT property, after variable translation, is where the folder
                // browser opens; otherwise the default pattern below is used.
                if (Globals.Properties.Contains("QNX_ROOT"))
                {
                    string qnxpath = Globals.Properties.GetProperty("QNX_ROOT");
                    ipd = VariablePattern.ReplaceVariables(qnxpath);
                    Log.Logger.Trace("ShowGetQNXPathDialog: property \"{0}\" exists. Value: \"{1}\" translated: \"{2}\"",
                        "QNX_ROOT", qnxpath, ipd);
                }
                else
                {
                    // The fallback pattern is translated before use, as in the other two dialogs.
                    ipd = VariablePattern.ReplaceVariables(@"[%CommonProgramFiles]\torneTec\QNX");
                    Log.Logger.Trace("ShowGetQNXPathDialog: property \"{0}\" does not exists. Using default value: \"{1}\" translated: \"{2}\"",
                        "QNX_ROOT", @"[%CommonProgramFiles]\torneTec\QNX", ipd);
                }

                // A failed check sets redoRequired and the loop shows a fresh dialog.
                bool redoRequired = false;
                do
                {
                    redoRequired = false;

                    TornetecGetPathTemplateDialog dlgGetPath = new TornetecGetPathTemplateDialog(new TornetecGetPathTemplateDialog.FolderOrFileBrowserInfoBlock()
                    {
                        DialogKind = TornetecGetPathTemplateDialog.BrowseDialogKind.Folder,
                        InitialDirectory = ipd,
                        Title = UserInterface.Forms.Resources.Resources.TornetecGetPathTemplateDialog_FolderBrowserDialog_Description
                    });

                    dlgGetPath.lblHeaderTitle.Text = UserInterface.Forms.Resources.Resources.GetQNXPathDialog_lblHeaderTitle;
                    dlgGetPath.lblHeaderText.Text = UserInterface.Forms.Resources.Resources.GetQNXPathDialog_lblHeaderText;
                    dlgGetPath.lblPathBoxInfo.Text = UserInterface.Forms.Resources.Resources.GetQNXPathDialog_lblPathBoxInfo;
                    dlgGetPath.lblPathBoxText.Text = UserInterface.Forms.Resources.Resources.GetQNXPathDialog_lblPathBoxText;
                    // The skip button is both disabled and hidden, so this step cannot be skipped.
                    dlgGetPath.btnSkip.Enabled = false;
                    dlgGetPath.btnSkip.Visible = false;

                    // The modal result is kept as the returned result code, and only Next triggers
                    // the checks below.
                    result.uiActionResult = UIAction.ShowUIDialogWithStdSize(dlgGetPath, BackgroundWindow.backgroundForm);

                    if (result.uiActionResult == UIAction.UIActionResult.Next)
                    {
                        // Check if path correct
                        dlgGetPath.txtPath.Text = dlgGetPath.txtPath.Text.Trim();

                        // path is taken after Trim but before trailing backslashes are removed,
                        // while the result string uses the text with both removed: " D:\QNX\ " is
                        // checked as "D:\QNX\" and stored as "D:\QNX".
                        string path = dlgGetPath.txtPath.Text;
                        dlgGetPath.txtPath.Text = dlgGetPath.txtPath.Text.TrimEnd(new char[] { '\\' });

                        redoRequired = false;

                        // Only codes 1 to 3 are handled here, with error-icon boxes; any other
                        // code, including 4, falls through to the rule check.
                        int res = Helpers.ValidateDestinationPath(path, Helpers.PathCheckFlags.CHECK_ALLRULES);
                        if (1 == res)
                        {
                            // Invalid destination path
                            Log.Logger.Warn(UserInterface.Forms.Resources.Resources.Msg_Error_InvalidPath);
                            MessageBox.Show(BackgroundWindow.backgroundForm,
                                UserInterface.Forms.Resources.Resources.Msg_Error_InvalidPath,
                                UserInterface.Forms.Resources.Resources.Title_TornetecSetup,
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                            redoRequired = true;
                        }
                        else if (2 == res)
                        {
                            // IC_USERVALIDINPUTPATH cannot be verified, path contains unspported characters
                            Log.Logger.Warn(UserInterface.Forms.Resources.Resources.Msg_InvalidCharactersInPath);
                            MessageBox.Show(BackgroundWindow.backgroundForm,
                                UserInterface.Forms.Resources.Resources.Msg_InvalidCharactersInPath,
                                UserInterface.Forms.Resources.Resources.Title_TornetecSetup,
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                            redoRequired = true;
                        }
                        else if (3 == res)
                        {
                            // path not supported, no drive and without folder are not supported
                            Log.Logger.Warn(UserInterface.Forms.Resources.Resources.Msg_DirNotSupported);
                            // Code 3 here uses the directory-not-supported text for both log and
                            // message box.
                            MessageBox.Show(BackgroundWindow.backgroundForm,
                                UserInterface.Forms.Resources.Resources.Msg_DirNotSupported,
                                UserInterface.Forms.Resources.Resources.Title_TornetecSetup,
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                            redoRequired = true;
                        }
                        else
                        {
                            // check the given path folder for rule compliance
                            int invalidPath = Helpers.ValidateInstallationDirRules(path, Helpers.PathCheckRulesFlags.CHECK_UNSUPPORTED_WORDS | Helpers.PathCheckRulesFlags.CHECK_UNSUPPORTED_CHARS);
                            if (invalidPath != 0)
                            {
                                // show error message for invalid directory name
                                Log.Logger.Error(UserInterface.Forms.Resources.Resources.Msg_Error_InvalidPath);
                                // The failure is logged and the dialog reopens.
                                redoRequired = true;
                            }
                            else
                            {
                                // check for existing installation folder
                                DirectoryInfo di = new DirectoryInfo(path);
                                // Any existing folder, even an empty one, is rejected here, which
                                // is stricter than the SDGCC345 check that accepts an empty
                                // folder.
                                if (di.Exists)
                                {
                                    // folder already exists => exit
                                    MessageBoxes.UIAction_ShowGetInstallPathDialog_ErrorError(path);
                                    redoRequired = true;
                                }
                            }
                        }
                    }
                    // Rebuilt after every pass from the fully trimmed text, so the caller receives
                    // SetProperty QNX_ROOT="..." for the last entry.
                    result.uiResultString = string.Format("{0} {1}=\"{2}\"", "SetProperty", "QNX_ROOT", dlgGetPath.txtPath.Text);
                } while (redoRequired);
            }
            else
            {
                // The property is read, transformed with Helpers.TransformPathString and written
                // back before validation, so the stored value stays transformed even on failure.
                string qnx = Globals.Properties.GetProperty("QNX_ROOT");
                // Save transformed path
                qnx = Helpers.TransformPathString(qnx);
                Globals.Properties.AddProperty("QNX_ROOT", qnx);

                // Check what type of path is set
                bool isPathOk = true;

                // Codes 1 to 3 mark failure and are all logged as errors; code 3 logs the general
                // invalid-path text rather than the directory-not-supported text used in the GUI
                // branch, and any other code passes on.
                int res = Helpers.ValidateDestinationPath(qnx, Helpers.PathCheckFlags.CHECK_ALLRULES);
                if (1 == res)
                {
                    // Invalid destination path
                    Log.Logger.Error(UserInterface.Forms.Resources.Resources.Msg_Error_InvalidPath);
                    isPathOk = false;
                }
                else if (2 == res)
                {
                    // IC_USERVALIDINPUTPATH cannot be verified, path contains unspported characters
                    Log.Logger.Error(UserInterface.Forms.Resources.Resources.Msg_InvalidCharactersInPath);
                    isPathOk = false;
                }
                else if (3 == res)
                {
                    // path not supported, no drive and without folder are not supported
                    Log.Logger.Error(UserInterface.Forms.Resources.Resources.Msg_Error_InvalidPath);
                    isPathOk = false;
                }

                // Skipped once an earlier stage has failed, so only the first failure is logged.
                if (isPathOk)
                {
                    // Perform Path Checking
                    // check the given path folder for rule compliance
                    int invalidPath = Helpers.ValidateInstallationDirRules(qnx, Helpers.PathCheckRulesFlags.CHECK_UNSUPPORTED_WORDS | Helpers.PathCheckRulesFlags.CHECK_UNSUPPORTED_CHARS);
                    if (invalidPath != 0)
                    {
                        // show error message for invalid directory name => Must be done in "ValidateInstallationDirRules"
                        Log.Logger.Error(UserInterface.Forms.Resources.Resources.Msg_Error_InvalidPath);
                        isPathOk = false;
                    }
                }

                // Existence alone counts as failure, matching the GUI rule that the QNX folder
                // must not exist yet.
                if (isPathOk)
                {
                    // check for existing installation folder
                    DirectoryInfo di = new DirectoryInfo(qnx);
                    if (di.Exists)
                    {
                        isPathOk = false;
                        // The install-path error text is logged with the path as its argument.
                        Log.Logger.Error(UserInterface.Forms.Resources.Resources.UIAction_ShowGetInstallPathDialog_Error_Text, qnx);
                    }
                }

                // Any failure sets PreMsiErrorLevel_3 to -100 and returns Cancel; a path that
                // passes all stages returns Next.
                if (!isPathOk)
                {
                    ErrorState.PreMsiErrorLevel_3 = -100;
                    result.uiActionResult = UIAction.UIActionResult.Cancel;
                }
                else
                {
                    result.uiActionResult = UIAction.UIActionResult.Next;
                }
                // An empty result string means no SetProperty command is issued for QNX_ROOT.
                result.uiResultString = string.Empty;// Default Behavior: take settings from MSI
            }

            // Stored on both branches so LastDlgResult always holds the value returned.
            LastDlgResult = result;
            return result;
        }


        /// <summary>
        /// Shows the FeatureTree selection dialog.
        /// </summary>
        /// <param name="uiResultString">The ui result string.</param>
        /// <param name="args">The args.</param>
        /// <returns></returns>
        private UIAction.UIActionResult ShowFeatureTreeSelectionDialog(out string uiResultString, object args)
        {
            // The same Invoke pattern runs AsyncShowFeatureTreeSelectionDialog on the background
            // form's thread; its result string and code are handed back, and a null return becomes
            // Cancel with an empty string.
            object o = BackgroundWindow.backgroundForm.Invoke(new AsyncShowDialogWithArgsDelegate(this.AsyncShowFeatureTreeSelectionDialog), new object[] { args });

            if (o != null)
            {
                AsyncShowDialogResult res = o as AsyncShowDialogResult;
                uiResultString = res.uiResultString;
                return res.uiActionResult;
            }
            else
            {
                Log.Logger.Error("AsyncShowFeatureTreeSelectionDialog returned null.");
                uiResultString = string.Empty;
                return UIAction.UIActionResult.Cancel;
            }
        }
    }
}
