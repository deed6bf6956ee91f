/*
 * Asks the user, on the thread that owns BackgroundWindow.backgroundForm, for two compiler folders
 * (stored in TMS320C2XCOMPILERPATH and TMS320C3XCOMPILERPATH) and for acceptance of a pre-release
 * disclaimer. Each step has a Show wrapper that marshals the matching Async method through
 * Control.Invoke and unpacks the returned AsyncShowDialogResult into a UIActionResult plus an out
 * string. The string is a command of the form SetProperty NAME="value", which the caller receives
 * to apply. When CmdLineOptions.ClOptions.NoGui is set, no dialog opens: the path steps validate
 * and normalize the existing property in place and fail with Cancel, and the disclaimer step
 * returns Next. Every Async method ends by storing its result in LastDlgResult.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using torneTec.SetupGen.Bootstrapper.CommandLineOptions;
using torneTec.SetupGen.Bootstrapper.UserInterface;
using torneTec.SetupGen.Bootstrapper.UserInterface.Forms;
using torneTec.SetupGen.Bootstrapper.UserInterface.Forms.Resources;
using torneTec.SetupGen.Helpers;
using torneTec.SetupGen.Helpers.Logging;
using torneTec.SetupGen.Bootstrapper.DataStores;
using torneTec.SetupGen.Bootstrapper.ErrorStates;

namespace torneTec.SetupGen.Bootstrapper.DataStores
{
    public partial class UIActionStore
    {
        /// <summary>
        /// Result passed back across Invoke: the button the user ended with, and a SetProperty
        /// command string (empty or null when there is nothing to set).
        /// </summary>
        public class AsyncShowDialogResult
        { 
            public UIAction.UIActionResult uiActionResult;
            public string uiResultString;
        }

        /// <summary>
        /// Signature used with Control.Invoke so the dialog methods run on the UI thread; the
        /// caller's single args object is wrapped as the only element of this array.
        /// </summary>
        private delegate AsyncShowDialogResult AsyncShowDialogWithArgsDelegate(object[] args);

        /// <summary>
        /// Static, so one instance is shared by every UIActionStore; it starts as an empty result
        /// rather than null.
        /// </summary>
        private static AsyncShowDialogResult m_LastDlgResult = new AsyncShowDialogResult();

        private static bool readDefaultTargetDir = true;
        /// <summary>
        /// Asks for the TMS320C2x compiler folder. In GUI mode it reshows the dialog until the user
        /// skips, leaves by another button, or clicks Next with a path that passes both validation
        /// checks. In NoGui mode it checks the stored property instead and returns Cancel on
        /// failure.
        /// </summary>
        private AsyncShowDialogResult AsyncShowGetTMS320C2xCompilerPathDialog(object[] args)
        {
            AsyncShowDialogResult ret = new AsyncShowDialogResult();
            if (false == CmdLineOptions.ClOptions.NoGui)
            {
                bool doLoop = false;
                string origPath;
                string origPropVal;
                // The stored property may hold variable references, so it is expanded before being
                // used as the browser's starting folder; without the property the dialog opens
                // with no preset folder.
                if (Globals.Properties.Contains("TMS320C2XCOMPILERPATH"))
                {
                    origPropVal = Globals.Properties.GetProperty("TMS320C2XCOMPILERPATH");
                    origPath = VariablePattern.ReplaceVariables(origPropVal);
                    Log.Logger.Trace("AsyncShowGetTMS320C2xCompilerPathDialog: property \"{0}\" exists. Value: \"{1}\" translated: \"{2}\"", "TMS320C2XCOMPILERPATH", origPropVal, origPath);
                }
                else
                {
                    origPath = String.Empty;
                    Log.Logger.Trace("No property \"{0}\" found.", "TMS320C2XCOMPILERPATH");
                }

                do
                {
                    // Cleared at the start of each pass so that only a failed check in this pass
                    // causes another round.
                    doLoop = false;

                    // A new dialog is built on every pass, and its InitialDirectory is always
                    // origPath. After a rejected entry, the browser starts from the stored
                    // property again, not from the text the user typed.
                    TornetecGetPathTemplateDialog dlg = new TornetecGetPathTemplateDialog(new TornetecGetPathTemplateDialog.FolderOrFileBrowserInfoBlock { DialogKind = TornetecGetPathTemplateDialog.BrowseDialogKind.Folder, InitialDirectory = origPath, Title = Resources.TornetecGetPathTemplateDialog_FolderBrowserDialog_Description });
                    dlg.lblHeaderTitle.Text = Resources.GetTMS320C2xCompilerPathDialog_lblHeaderTitle;
                    dlg.lblHeaderText.Text = Resources.GetTMS320C2xCompilerPathDialog_lblHeaderText;
                    dlg.lblPathBoxInfo.Text = Resources.GetTMS320C2xCompilerPathDialog_lblPathBoxInfo;
                    dlg.lblPathBoxText.Text = Resources.GetTMS320C2xCompilerPathDialog_lblPathBoxText;
                    // Skip is made available here; choosing it stores an empty path instead of
                    // forcing a folder.
                    dlg.btnSkip.Enabled = true;
                    dlg.btnSkip.Visible = true;
                    ret.uiActionResult = UIAction.ShowUIDialogWithStdSize(dlg, BackgroundWindow.backgroundForm);

                    if (UIAction.UIActionResult.Next == ret.uiActionResult)
                    {
                        // The path is trimmed of whitespace and then of trailing backslashes, and
                        // the result is written back to the box. Example: "  C:\tools\c2x\\ "
                        // becomes "C:\tools\c2x", and "C:\" becomes "C:".
                        dlg.txtPath.Text = dlg.txtPath.Text.Trim();
                        dlg.txtPath.Text = dlg.txtPath.Text.TrimEnd('\\');
                        string normalizedPath = dlg.txtPath.Text;

                        doLoop = false;

                        // Only return codes 1, 2 and 3 are treated as errors, and each shows a
                        // message box and repeats the dialog. Any other code, 0 included, goes on
                        // to the installation-directory rule check in the default branch.
                        int checkErr = Helpers.ValidateDestinationPath(normalizedPath, Helpers.PathCheckFlags.CHECK_ALLRULES);
                        int checkInstallDirRulesErr = 0;

                        switch (checkErr)
                        {
                            case 1:
                                Log.Logger.Warn(Resources.Msg_Error_InvalidPath);
                                MessageBox.Show(BackgroundWindow.backgroundForm, Resources.Msg_Error_InvalidPath, Resources.Title_TornetecSetup, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                doLoop = true;
                                break;
                            case 2:
                                Log.Logger.Warn(Resources.Msg_InvalidCharactersInPath);
                                MessageBox.Show(BackgroundWindow.backgroundForm, Resources.Msg_InvalidCharactersInPath, Resources.Title_TornetecSetup, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                doLoop = true;
                                break;
                            case 3:
                                Log.Logger.Warn(Resources.Msg_DirNotSupported);
                                MessageBox.Show(BackgroundWindow.backgroundForm, Resources.Msg_DirNotSupported, Resources.Title_TornetecSetup, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                doLoop = true;
                                break;
                            default:
                                checkInstallDirRulesErr = Helpers.ValidateInstallationDirRules(normalizedPath, Helpers.PathCheckRulesFlags.CHECK_UNSUPPORTED_WORDS | Helpers.PathCheckRulesFlags.CHECK_UNSUPPORTED_CHARS);
                                break;
                        }; //end switch

                        // This second check runs only when the first passed. A failure is logged
                        // as a warning and the dialog reappears, with no message box shown.
                        if (checkInstallDirRulesErr != 0)
                        {
                            Log.Logger.Warn(Resources.Msg_Error_InvalidPath);
                            doLoop = true;
                        }

                        // Built even when the path was rejected; the next pass overwrites it.
                        // Example: C:\tools\c2x gives SetProperty
                        // TMS320C2XCOMPILERPATH="C:\tools\c2x".
                        ret.uiResultString = String.Format("{0} {1}=\"{2}\"", "SetProperty", "TMS320C2XCOMPILERPATH", normalizedPath);
                    }
                    else if (UIAction.UIActionResult.Skip == ret.uiActionResult)
                    {
                        // Skip ends the loop and produces a command that sets the property to an
                        // empty value.
                        ret.uiResultString = String.Format("{0} {1}=\"{2}\"", "SetProperty", "TMS320C2XCOMPILERPATH", String.Empty);
                        doLoop = false;
                    }
                } while (true == doLoop);
            }
            else
            {
                // NoGui: the stored value is transformed and written back before validation, so
                // the property keeps the transformed form even if validation then fails.
                string normalizedPath = Globals.Properties.GetProperty("TMS320C2XCOMPILERPATH");
                normalizedPath = Helpers.TransformPathString(normalizedPath);
                Globals.Properties.AddProperty("TMS320C2XCOMPILERPATH", normalizedPath);
                // An empty or absent path bypasses all checks, and no result button is chosen in
                // this branch.
                if (!String.IsNullOrEmpty(normalizedPath))
                {
                    bool terminate = false;
                    int checkErr = Helpers.ValidateDestinationPath(normalizedPath, Helpers.PathCheckFlags.CHECK_ALLRULES);
                    if (checkErr == 1)
                    {
                        Log.Logger.Error(Resources.Msg_Error_InvalidPath);
                        terminate = true;
                    }
                    else if (checkErr == 2)
                    {
                        Log.Logger.Error(Resources.Msg_InvalidCharactersInPath);
                        terminate = true;
                    }
                    else if (checkErr == 3)
                    {
                        Log.Logger.Error(Resources.Msg_Error_InvalidPath);
                        terminate = true;
                    }
                    
                    // The rule check runs only when ValidateDestinationPath returned none of 1, 2
                    // or 3, matching the order used in GUI mode.
                    if (terminate == false)
                    {
                        int checkInstallDirRulesErr = Helpers.ValidateInstallationDirRules(normalizedPath, Helpers.PathCheckRulesFlags.CHECK_UNSUPPORTED_WORDS | Helpers.PathCheckRulesFlags.CHECK_UNSUPPORTED_CHARS);
                        if (checkInstallDirRulesErr != 0)
                        {
                            Log.Logger.Error(Resources.Msg_Error_InvalidPath);
                            terminate = true;
                        }
                    }
                    
                    if (false == terminate)
                    {
                        ret.uiActionResult = UIAction.UIActionResult.Next;
                    }
                    else
                    {
                        // A failed check records -100 in PreMsiErrorLevel_3 and returns Cancel, so
                        // an unattended run stops instead of using the invalid path.
                        ErrorState.PreMsiErrorLevel_3 = -100;
                        ret.uiActionResult = UIAction.UIActionResult.Cancel;
                    }
                }
                // In NoGui mode no SetProperty command is returned, because the property was
                // already updated directly above.
                ret.uiResultString = String.Empty;
            }

            // Publishes this step's result through LastDlgResult before returning it to the Invoke
            // caller.
            LastDlgResult = ret;
            return ret;
        }

        /// <summary>
        /// Runs the C3x dialog synchronously on backgroundForm's thread through Invoke. A null
        /// result is logged and mapped to Cancel with an empty string, so the out parameter is
        /// assigned on every path.
        /// </summary>
        private UIAction.UIActionResult ShowGetTMS320C3xCompilerPathDialog(out string uiResultString, object args)
        {
            object res = BackgroundWindow.backgroundForm.Invoke(new AsyncShowDialogWithArgsDelegate(AsyncShowGetTMS320C3xCompilerPathDialog), new object[] { args });
            if (null != res)
            {
                // The result is read through an as-cast; the Async method always returns an
                // AsyncShowDialogResult.
                AsyncShowDialogResult res2 = res as AsyncShowDialogResult;
                uiResultString = res2.uiResultString;
                return res2.uiActionResult;
            }
            Log.Logger.Error("AsyncShowGetTMS320C3xCompilerPathDialog returned null.");
            uiResultString = String.Empty;
            return UIAction.UIActionResult.Cancel;
        }

        /// <summary>
        /// Same flow as the C2x method, but for TMS320C3XCOMPILERPATH and its own header and label
        /// texts: a GUI loop with Skip and two-stage validation, or NoGui validation that fails
        /// with Cancel and error level -100.
        /// </summary>
        private AsyncShowDialogResult AsyncShowGetTMS320C3xCompilerPathDialog(object[] args)
        {
            AsyncShowDialogResult ret = new AsyncShowDialogResult();
            if (false == CmdLineOptions.ClOptions.NoGui)
            {
                bool doLoop = false;
                string origPath;
                string origPropVal;
                if (Globals.Properties.Contains("TMS320C3XCOMPILERPATH"))
                {
                    origPropVal = Globals.Properties.GetProperty("TMS320C3XCOMPILERPATH");
                    origPath = VariablePattern.ReplaceVariables(origPropVal);
                    Log.Logger.Trace("AsyncShowGetTMS320C3xCompilerPathDialog: property \"{0}\" exists. Value: \"{1}\" translated: \"{2}\"", "TMS320C3XCOMPILERPATH", origPropVal, origPath);
                }
                else
                {
                    origPath = String.Empty;
                    Log.Logger.Trace("No property \"{0}\" found.", "TMS320C3XCOMPILERPATH");
                }

                do
                {
                    doLoop = false;

                    // Each retry again opens at the expanded stored property, not at the rejected
                    // entry.
                    TornetecGetPathTemplateDialog dlg = new TornetecGetPathTemplateDialog(new TornetecGetPathTemplateDialog.FolderOrFileBrowserInfoBlock { DialogKind = TornetecGetPathTemplateDialog.BrowseDialogKind.Folder, InitialDirectory = origPath, Title = Resources.TornetecGetPathTemplateDialog_FolderBrowserDialog_Description });
                    dlg.lblHeaderTitle.Text = Resources.GetTMS320C3xCompilerPathDialog_lblHeaderTitle;
                    dlg.lblHeaderText.Text = Resources.GetTMS320C3xCompilerPathDialog_lblHeaderText;
                    dlg.lblPathBoxInfo.Text = Resources.GetTMS320C3xCompilerPathDialog_lblPathBoxInfo;
                    dlg.lblPathBoxText.Text = Resources.GetTMS320C3xCompilerPathDialog_lblPathBoxText;
                    dlg.btnSkip.Enabled = true;
                    dlg.btnSkip.Visible = true;
                    ret.uiActionResult = UIAction.ShowUIDialogWithStdSize(dlg, BackgroundWindow.backgroundForm);

                    if (UIAction.UIActionResult.Next == ret.uiActionResult)
                    {
                        // Trimming example: " D:\c3x\ " becomes "D:\c3x" before validation and
                        // before it goes into the command string.
                        dlg.txtPath.Text = dlg.txtPath.Text.Trim();
                        dlg.txtPath.Text = dlg.txtPath.Text.TrimEnd('\\');
                        string normalizedPath = dlg.txtPath.Text;

                        doLoop = false;

                        int checkErr = Helpers.ValidateDestinationPath(normalizedPath, Helpers.PathCheckFlags.CHECK_ALLRULES);
                        int checkInstallDirRulesErr = 0;

                        // Codes 1 to 3 show a message box and loop; any other code goes to the
                        // rule check, whose failure loops without a message box.
                        switch (checkErr)
                        {
                            case 1:
                                Log.Logger.Warn(Resources.Msg_Error_InvalidPath);
                                MessageBox.Show(BackgroundWindow.backgroundForm, Resources.Msg_Error_InvalidPath, Resources.Title_TornetecSetup, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                doLoop = true;
                                break;
                            case 2:
                                Log.Logger.Warn(Resources.Msg_InvalidCharactersInPath);
                                MessageBox.Show(BackgroundWindow.backgroundForm, Resources.Msg_InvalidCharactersInPath, Resources.Title_TornetecSetup, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                doLoop = true;
                                break;
                            case 3:
                                Log.Logger.Warn(Resources.Msg_DirNotSupported);
                                MessageBox.Show(BackgroundWindow.backgroundForm, Resources.Msg_DirNotSupported, Resources.Title_TornetecSetup, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                doLoop = true;
                                break;
                            default:
                                checkInstallDirRulesErr = Helpers.ValidateInstallationDirRules(normalizedPath, Helpers.PathCheckRulesFlags.CHECK_UNSUPPORTED_WORDS | Helpers.PathCheckRulesFlags.CHECK_UNSUPPORTED_CHARS);
                                break;
                        }; //end switch

                        if (checkInstallDirRulesErr != 0)
                        {
                            Log.Logger.Warn(Resources.Msg_Error_InvalidPath);
                            doLoop = true;
                        }

                        // Example: D:\c3x gives SetProperty TMS320C3XCOMPILERPATH="D:\c3x"; the
                        // string is rebuilt on every accepted pass.
                        ret.uiResultString = String.Format("{0} {1}=\"{2}\"", "SetProperty", "TMS320C3XCOMPILERPATH", normalizedPath);
                    }
                    else if (UIAction.UIActionResult.Skip == ret.uiActionResult)
                    {
                        ret.uiResultString = String.Format("{0} {1}=\"{2}\"", "SetProperty", "TMS320C3XCOMPILERPATH", String.Empty);
                        doLoop = false;
                    }
                } while (true == doLoop);
            }
            else
            {
                // Unattended path: the stored value is normalized and saved back, and then
                // validated only if it is non-empty.
                string normalizedPath = Globals.Properties.GetProperty("TMS320C3XCOMPILERPATH");
                normalizedPath = Helpers.TransformPathString(normalizedPath);
                Globals.Properties.AddProperty("TMS320C3XCOMPILERPATH", normalizedPath);
                if (!String.IsNullOrEmpty(normalizedPath))
                {
                    bool terminate = false;
                    int checkErr = Helpers.ValidateDestinationPath(normalizedPath, Helpers.PathCheckFlags.CHECK_ALLRULES);
                    if (checkErr == 1)
                    {
                        Log.Logger.Error(Resources.Msg_Error_InvalidPath);
                        terminate = true;
                    }
                    else if (checkErr == 2)
                    {
                        Log.Logger.Error(Resources.Msg_InvalidCharactersInPath);
                        terminate = true;
                    }
                    else if (checkErr == 3)
                    {
                        Log.Logger.Error(Resources.Msg_Error_InvalidPath);
                        terminate = true;
                    }
                    if (terminate == false)
                    {
                        int checkInstallDirRulesErr = Helpers.ValidateInstallationDirRules(normalizedPath, Helpers.PathCheckRulesFlags.CHECK_UNSUPPORTED_WORDS | Helpers.PathCheckRulesFlags.CHECK_UNSUPPORTED_CHARS);
                        if (checkInstallDirRulesErr != 0)
                        {
                            Log.Logger.Error(Resources.Msg_Error_InvalidPath);
                            terminate = true;
                        }
                    }

                    if (false == terminate)
                    {
                        ret.uiActionResult = UIAction.UIActionResult.Next;
                    }
                    else
                    {
                        // Same failure handling as the C2x step: error level -100 and Cancel.
                        ErrorState.PreMsiErrorLevel_3 = -100;
                        ret.uiActionResult = UIAction.UIActionResult.Cancel;
                    }
                }
                ret.uiResultString = String.Empty;
            }

            LastDlgResult = ret;
            return ret;
        }

        /// <summary>
        /// Shows the disclaimer through Invoke on backgroundForm's thread; a null result becomes
        /// Cancel with an empty command string.
        /// </summary>
        private UIAction.UIActionResult ShowPreReleaseDisclaimerDialog(out string uiResultString, object args)
        {
            object res = BackgroundWindow.backgroundForm.Invoke(new AsyncShowDialogWithArgsDelegate(AsyncShowPreReleaseDisclaimerDialog), new object[] { args });
            if (null != res)
            {
                AsyncShowDialogResult res2 = res as AsyncShowDialogResult;
                uiResultString = res2.uiResultString;
                return res2.uiActionResult;
            }
            Log.Logger.Error("AsyncShowPreReleaseEulaDialog returned null.");
            uiResultString = String.Empty;
            return UIAction.UIActionResult.Cancel;
        }

        /// <summary>
        /// Shows the pre-release disclaimer in the EULA dialog. Next can only be clicked once the
        /// accept option is chosen, and accepting yields a command that sets
        /// PRERELEASEDICLAIMERACCEPTED to "1".
        /// </summary>
        private AsyncShowDialogResult AsyncShowPreReleaseDisclaimerDialog(object[] args)
        {
            AsyncShowDialogResult ret = new AsyncShowDialogResult();
            string acceptedProp = Globals.Properties.GetProperty("PRERELEASEDICLAIMERACCEPTED");
            // Only the exact string "1" counts as already accepted; any other value, such as
            // "true" or "0", starts with the decline option selected.
            bool setVal = ("1" == acceptedProp);

            if (!CmdLineOptions.ClOptions.NoGui)
            {
                TornetecEulaDialog dlg = new TornetecEulaDialog();
                dlg.lblHeaderTitle.Text = "PreRelease Disclaimer";
                dlg.lblHeaderText.Text = "Read the following prerelease disclaimer carefully.";
                // The radio buttons, the Next button and the initial focus all follow the earlier
                // acceptance. A user who already accepted lands on Next, and everyone else lands
                // on Cancel.
                dlg.radioButtonAcceptNo.Checked = !setVal;
                dlg.radioButtonAcceptYes.Checked = setVal;
                dlg.radioButtonAcceptNo.Text = "I &do not accept the terms of the prerelease disclaimer";
                dlg.radioButtonAcceptYes.Text = "I &accept the terms of the prerelease disclaimer";
                dlg.btnNext.Enabled = setVal;
                if (setVal == false)
                {
                    dlg.btnCancel.Select();
                }
                else
                {
                    dlg.btnNext.Select();
                }
                // Placeholder text that stays visible when no disclaimer file is found next to the
                // MSI search path.
                dlg.richTextBoxEula.Text = "Please read the PreRelease Disclaimer before continue torneTec Setup.";
                string msiSearchpath = Globals.Properties.GetProperty("MsiSearchPath");
                if (String.Empty != msiSearchpath)
                {
                    // The .txt file is tried first and the .rtf file only when no .txt exists, so
                    // a .txt wins if both are present. The box becomes read-only only when a
                    // search path is set.
                    string eulaFile = Filesystem.EndWithPathSeperator(msiSearchpath) + "PreReleaseDisclaimer.txt";
                    FileInfo fInfo = new FileInfo(eulaFile);
                    dlg.richTextBoxEula.ReadOnly = true;
                    if (fInfo.Exists)
                    {
                        // FileShare.ReadWrite lets the file be read even while another process
                        // holds it open for writing; disposing the reader also closes the stream.
                        FileStream fs = new FileStream(fInfo.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                        using (StreamReader sr = new StreamReader(fs))
                        {
                            string text = sr.ReadToEnd();
                            sr.Close();
                            dlg.richTextBoxEula.Text = text;
                        }
                    }
                    else
                    {
                        eulaFile = Filesystem.EndWithPathSeperator(msiSearchpath) + "PreReleaseDisclaimer.rtf";
                        fInfo = new FileInfo(eulaFile);
                        if (fInfo.Exists) 
                        {
                            FileStream fs = new FileStream(fInfo.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                            using (StreamReader sr = new StreamReader(fs))
                            {
                                string text = sr.ReadToEnd();
                                sr.Close();
                                // RTF content goes into the Rtf property so its markup is rendered
                                // rather than shown as raw text.
                                dlg.richTextBoxEula.Rtf = text;
                            }
                        }
                    }
                }
                ret.uiActionResult = UIAction.ShowUIDialogWithStdSize(dlg, BackgroundWindow.backgroundForm);

                // Only Next produces the acceptance command; any other result leaves
                // uiResultString unassigned (null) for the caller.
                if (UIAction.UIActionResult.Next == ret.uiActionResult)
                {
                    ret.uiResultString = String.Format("{0} {1}=\"{2}\"", "SetProperty", "PRERELEASEDICLAIMERACCEPTED", "1");
                }

            }
            else
            {
                // NoGui mode continues with Next without showing or recording acceptance, so the
                // property stays as it was.
                ret.uiActionResult = UIAction.UIActionResult.Next;
                ret.uiResultString = String.Empty;
            }
            LastDlgResult = ret;
            return ret;
        }

        /// <summary>
        /// Static flag shared by all instances, starting as false.
        /// </summary>
        private static bool m_CanCopySelectionStateFromFeature = false;
    }
}
