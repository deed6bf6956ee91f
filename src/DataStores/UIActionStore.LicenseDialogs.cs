/*
 * Collects the location of a license key file, checks its keys against required keys and setup
 * features, and turns the outcome into a UIActionResult plus text made of lines of the form
 * SetProperty NAME="value". Two path dialogs do this: one shows a Skip button so setup can
 * continue without a key file, and one demands a file. With a GUI in a standalone setup the dialog
 * is shown on the UI thread through BackgroundWindow.backgroundForm.Invoke. In NoGui mode, or when
 * the master-setup or cascaded flag is "1", the LICENSEFILE property is used instead.
 * MatchKeysAndFeatures, used by both path dialogs, writes _BsTemp_LicenseDir and _BsLicServDlg,
 * which the license server dialog later reads, so the path dialog must run first.
 */
namespace torneTec.SetupGen.Bootstrapper.DataStores
{
    using torneTec.SetupGen.Bootstrapper;
    using torneTec.SetupGen.Bootstrapper.CommandLineOptions;
    using torneTec.SetupGen.Bootstrapper.ErrorStates;
    using torneTec.SetupGen.Bootstrapper.UserInterface;
    using torneTec.SetupGen.Bootstrapper.UserInterface.Forms;
    using torneTec.SetupGen.Bootstrapper.UserInterface.Forms.Resources;    
    using torneTec.SetupGen.Helpers.Logging;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using System.Windows.Forms;

    /// <summary>
    /// Stores user actions
    /// </summary>
    public partial class UIActionStore
    {
        /// <summary>
        /// Asynchronous Version of AsyncShowGetLicenseFilePathSkipDialog
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <returns>An AsyncShowDialogResult</returns>
        private UIActionStore.AsyncShowDialogResult AsyncShowGetLicenseFilePathSkipDialog(object[] args)
        {
            // Runs at every entry, before MatchKeysAndFeatures may open a zip or piz key archive
            // further down.
            Helpers.ClearUpZipCache();
            // Holds the current candidate path. It feeds the browser's InitialDirectory, and after
            // the user presses Next it holds the trimmed text from the text box.
            string lic_path = string.Empty;
            StringBuilder result_lic_sb = new StringBuilder();
            // Starts at Next so that NoGui runs where no branch assigns a result still emit the
            // Next properties below.
            UIAction.UIActionResult diaRslt = UIAction.UIActionResult.Next;
            // With a GUI the loop below shows or simulates the dialog. In NoGui mode only the
            // LICENSEFILE property is used and nothing is shown.
            if (!CmdLineOptions.ClOptions.NoGui)
            {
                // Set path
                if (Globals.Properties.Contains("LICENSEFILE"))
                {
                    // The stored value may contain variable patterns, so it is expanded before it
                    // is used as the dialog's starting location.
                    string pathPattern = Globals.Properties.GetProperty("LICENSEFILE");
                    lic_path = VariablePattern.ReplaceVariables(pathPattern);
                    Log.Logger.Trace("ShowGetLicenseFilePathSkipDialog: property \"{0}\" exists. Value: \"{1}\" expanded: \"{2}\"", "LICENSEFILE", pathPattern, lic_path);
                }
                else
                {
                    // Without a LICENSEFILE property the starting location is the expansion of an
                    // empty pattern.
                    lic_path = VariablePattern.ReplaceVariables("");
                    Log.Logger.Trace("ShowGetLicenseFilePathSkipDialog: property \"{0}\" does not exists. Using the default value: \"{1}\" expanded: \"{2}\"", "LICENSEFILE", "", lic_path);
                }

                //Get the License Path
                bool stayInLoop;
                do
                {
                    // Reset at the top of each pass, so only branches that ask for another try
                    // keep the dialog loop running.
                    stayInLoop = false;
                    // Clears text from an earlier pass, so a retried entry does not carry feature
                    // lines from a rejected key file.
                    result_lic_sb.Length = 0;

                    // A new dialog is built on each pass. On a retry InitialDirectory holds the
                    // text the user typed last time, so the browser opens there again.
                    TornetecGetPathTemplateDialog dlg = new TornetecGetPathTemplateDialog(new TornetecGetPathTemplateDialog.FolderOrFileBrowserInfoBlock(TornetecGetPathTemplateDialog.BrowseDialogKind.File)
                    {
                        Title = Resources.TornetecGetPathTemplateDialog_FileBrowserDialog_Description,
                        InitialDirectory = lic_path,
                        Filter = Resources.GetLicenseFilePathDialog_DefaultFilter
                    });

                    // AutoCompleteMode must be deactive, or the user can't enter "..."
                    dlg.txtPath.AutoCompleteMode = AutoCompleteMode.None;

                    // Set the properties for the dialog
                    dlg.lblHeaderTitle.Text = Resources.GetLicenseFilePathDialog_lblHeaderTitle;
                    // The header and path-box labels come from resources, and here the path-box
                    // text stays visible, unlike in the dialog without Skip.
                    dlg.lblHeaderText.Text = Resources.GetLicenseFilePathDialog_lblHeaderText;
                    dlg.lblPathBoxInfo.Text = Resources.GetLicenseFilePathDialog_lblPathBoxInfo;
                    dlg.lblPathBoxText.Text = Resources.GetLicenseFilePathDialog_lblPathBoxText;
                    //btnSkip auf angezeigt setzen
                    dlg.btnSkip.Visible = true;
                    // The Skip button is shown and enabled only in this variant. Pressing it
                    // yields UIActionResult.Skip, which the branch below handles.
                    dlg.btnSkip.Enabled = true;
                    // Preset from the previous result. This is the value used when the dialog is
                    // not shown because setup runs as a master or cascaded setup.
                    diaRslt = LastDlgResult.uiActionResult;
                    // The dialog is shown only when neither _BsMasterSetupEnabled nor
                    // _BsCascadedBootStrapper is "1", meaning a standalone setup with a GUI.
                    if ("1" != Globals.Properties.GetProperty("_BsMasterSetupEnabled")
                            && "1" != Globals.Properties.GetProperty("_BsCascadedBootStrapper"))
                    {
                        // Set it to the background form without the new offsets!
                        diaRslt = UIAction.ShowUIDialogWithStdSize(dlg, BackgroundWindow.backgroundForm);
                    }
                    else
                    {
                        // In master or cascaded mode the path is taken unexpanded from
                        // LICENSEFILE, as handed down by the calling setup, and no user input is
                        // read.
                        lic_path = Globals.Properties.GetProperty("LICENSEFILE");
                        Log.Logger.Trace("Keyfile from calling Parent Setup: \"{0}\"", lic_path);
                        // A parent that skipped its key file passes LICENSEFILE_SKIPPED="1", which
                        // turns this pass into a Skip.
                        if ("1" == Globals.Properties.GetProperty("LICENSEFILE_SKIPPED"))
                        {
                            diaRslt = UIAction.UIActionResult.Skip;
                        }
                        stayInLoop = false;
                    }

                    // Skip path: the license server settings are cleared and _BsLicServDlg is set
                    // to "0". MatchKeysAndFeatures then runs with an empty path, which builds a
                    // key store with no key file so the feature text can still be produced.
                    if (UIAction.UIActionResult.Skip == diaRslt)
                    {
                        CanCopySelectionStateFromFeature = false;
                        lic_path = string.Empty;
                        stayInLoop = false;
                        Globals.Properties.AddProperty("_BsLicServDlg", "0");
                        Globals.Properties.AddProperty("LICENSE_SERVER_NAME", string.Empty);
                        Globals.Properties.AddProperty("LICENSE_SERVER_PORT", string.Empty);
                        string fRes;
                        // If matching succeeds with no key file, its feature text is appended. If
                        // it fails, the Skip still goes through with only the property lines.
                        if (MatchKeysAndFeatures(string.Empty, out fRes))
                        {
                            result_lic_sb.Append(fRes);
                        }
                        else
                        {
                            Log.Logger.Warn("User selected \"SKIP: Continue without key file\". Encountered an error processing all features with licenses.");
                        }
                    }
                    else if (diaRslt == UIAction.UIActionResult.Next)
                    {
                        // Only in a standalone setup does the typed path replace lic_path. It is
                        // trimmed and written back to the text box, so a retry shows the cleaned
                        // value.
                        if ("1" != Globals.Properties.GetProperty("_BsMasterSetupEnabled")
                                && "1" != Globals.Properties.GetProperty("_BsCascadedBootStrapper"))
                        {
                            dlg.txtPath.Text = dlg.txtPath.Text.Trim();
                            lic_path = dlg.txtPath.Text;
                        }

                        // Check if the file exists
                        if (File.Exists(lic_path) == false)
                        {
                            Log.Logger.Warn("User selected a directory or not existing file. Show dialog again.");
                            //Message Box to inform user
                            MessageBoxes.UIAction_ShowGetLicenseFilePathDialog_KeyFileError();
                            stayInLoop = true;
                        }
                        else
                        {
                            string fRes;
                            // On success the feature text becomes the tail of the result, and the
                            // SetProperty lines are put in front of it below.
                            if (MatchKeysAndFeatures(lic_path, out fRes))
                            {
                                CanCopySelectionStateFromFeature = false;
                                stayInLoop = false;
                                result_lic_sb.Append(fRes);
                            }
                            else
                            {
                                Log.Logger.Warn("User selected \"Next\". Encountered an error processing all features with licenses. Show dialog again.");
                                // A standalone setup reports the mismatch and shows the dialog
                                // again. A master or cascaded child instead records
                                // LICENSEFILE_SKIPPED="1" globally and carries on with Next, so
                                // only features without licenses remain.
                                if ("1" != Globals.Properties.GetProperty("_BsMasterSetupEnabled")
                                        && "1" != Globals.Properties.GetProperty("_BsCascadedBootStrapper"))
                                {
                                    MessageBoxes.UIAction_ShowGetLicenseFilePathDialog_KeyFileError();
                                    stayInLoop = true;
                                }
                                else
                                {
                                    Log.Logger.Trace("No licenses for this setup found. Skipping Licensefile.");
                                    Log.Logger.Trace("Installing only non-licensed features from this setup.");
                                    stayInLoop = false;
                                    Globals.Properties.AddProperty("LICENSEFILE_SKIPPED", "1");
                                    diaRslt = UIAction.UIActionResult.Next;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Results other than Skip and Next, such as Back, keep the typed text and
                        // end the loop. No SetProperty lines are added for them below.
                        lic_path = dlg.txtPath.Text;
                        stayInLoop = false;
                    }
                }
                while (stayInLoop);
            }
            else
            {
                // set path
                string licProp = Globals.Properties.GetProperty("LICENSEFILE");
                // NoGui: the LICENSEFILE property is normalised by TransformPathString and stored
                // back before it is read again, so later readers see the transformed form.
                licProp = Helpers.TransformPathString(licProp);
                Globals.Properties.AddProperty("LICENSEFILE", licProp);

                string pathPattern = Globals.Properties.GetProperty("LICENSEFILE");
                // An empty or missing LICENSEFILE falls through to the LICENSEFILE_SKIPPED check,
                // then to cancellation.
                if (!string.IsNullOrEmpty(pathPattern))
                {
                    lic_path = VariablePattern.ReplaceVariables(pathPattern);
                    Log.Logger.Trace("ShowGetLicenseFilePathSkipDialog/nogui: property \"{0}\" exists. Value: \"{1}\" expanded: \"{2}\"", "LICENSEFILE", pathPattern, lic_path);
                    string fRes = string.Empty;
                    // Unattended matching has no retry. It either succeeds, turns into a Skip for
                    // a cascaded setup, or cancels.
                    if (MatchKeysAndFeatures(lic_path, out fRes))
                    {
                        result_lic_sb.Append(fRes);
                        diaRslt = UIAction.UIActionResult.Next;
                    }
                    else if ("1" == Globals.Properties.GetProperty("_BsCascadedBootStrapper"))
                        {
                        // A cascaded child with no matching keys skips its own key file instead of
                        // cancelling the whole run.
                        Log.Logger.Trace("Cascaded Mode: No matching keys for Cascaded Setup - set SKIP for this Setup.");
                        Globals.Properties.AddProperty("LICENSEFILE_SKIPPED", "1");
                        lic_path = string.Empty;
                        diaRslt = UIAction.UIActionResult.Skip;
                    }
                    else
                    {
                        Log.Logger.Error("Encountered an error processing all features with licenses.");
                        // On cancel the error level field ErrorState.GuiMsiErrorLevel_6 is set to
                        // -100000.
                        ErrorState.GuiMsiErrorLevel_6 = -100000;
                        diaRslt = UIAction.UIActionResult.Cancel;
                    }
                }
                else if ("1" == Globals.Properties.GetProperty("LICENSEFILE_SKIPPED"))
                {
                    // Skipping is accepted unattended only when the skip was requested explicitly
                    // through LICENSEFILE_SKIPPED="1".
                    lic_path = string.Empty;
                    diaRslt = UIAction.UIActionResult.Skip;
                }
                else
                {
                    Log.Logger.Error("LICENSEFILE and LICENSEFILE_SKIPPED have no value!");
                    ErrorState.GuiMsiErrorLevel_6 = -100000;
                    diaRslt = UIAction.UIActionResult.Cancel;
                }
            }

            
            // append licensing parameters to result string
            if (UIAction.UIActionResult.Skip == diaRslt)
            {
                // Each Insert at index 0 goes before the earlier one, so the final order is
                // LICENSEFILE, then LICENSEFILE_SKIPPED, then the feature text. For Skip this
                // gives: SetProperty LICENSEFILE="" newline SetProperty LICENSEFILE_SKIPPED="1"
                // newline, then the features.
                result_lic_sb.Insert(0,
                    string.Format(
                        "{0} {1}=\"{2}\"{3}",
                        new object[] { "SetProperty", 
                                       "LICENSEFILE_SKIPPED",
                                       "1",
                                       Environment.NewLine }));
                // clear LICFILE
                result_lic_sb.Insert(0,
                    string.Format(
                        "{0} {1}=\"{2}\"{3}",
                        new object[] { "SetProperty", 
                                       "LICENSEFILE",
                                       "",
                                       Environment.NewLine }));
            }
            else if (UIAction.UIActionResult.Next == diaRslt)
            {
                // For Next with a path such as D:\keys\keys.dsp the result starts with SetProperty
                // LICENSEFILE="D:\keys\keys.dsp" and then SetProperty LICENSEFILE_SKIPPED="". With
                // an empty path only LICENSEFILE="" is emitted.
                if (lic_path.Length != 0)
                {
                    result_lic_sb.Insert(0,
                        string.Format(
                            "{0} {1}=\"{2}\"{3}",
                             new object[] { "SetProperty", 
                                            "LICENSEFILE_SKIPPED",
                                            "",
                                            Environment.NewLine }));

                    result_lic_sb.Insert(0,
                        string.Format(
                            "{0} {1}=\"{2}\"{3}",
                            new object[] { "SetProperty", 
                                           "LICENSEFILE",
                                           lic_path,
                                           Environment.NewLine }));
                }
                else
                {
                    result_lic_sb.Insert(0,
                        string.Format(
                            "{0} {1}=\"{2}\"{3}",
                            new object[] { "SetProperty", 
                                           "LICENSEFILE",
                                           "",
                                           Environment.NewLine }));
                }
            }
            

            // Cancel and other results reach this point with an empty result string and no
            // SetProperty lines.
            AsyncShowDialogResult dlgRslt = new AsyncShowDialogResult();
            dlgRslt.uiResultString = result_lic_sb.ToString();
            dlgRslt.uiActionResult = diaRslt;
            //Store for ATI, if an instance is prepared.
            if (UIAction.UIActionResult.Skip == diaRslt)
            {
                // A Skip is stored as Next, together with the same text. Any later pass that takes
                // its result from LastDlgResult, such as an unshown master-mode pass, therefore
                // starts from Next.
                LastDlgResult.uiActionResult = UIAction.UIActionResult.Next;
                LastDlgResult.uiResultString = result_lic_sb.ToString();
            }
            else
            {
                LastDlgResult = dlgRslt;
            }
            return dlgRslt;
        }

        /// <summary>
        /// Shows the get license file path dialog.
        /// </summary>
        /// <param name="uiResultString">The result strin.</param>
        /// <param name="args">The arguments.</param>
        /// <returns>An UIActionResult</returns>
        private UIAction.UIActionResult ShowGetLicenseFilePathDialog(out string uiResultString, object args)
        {
            // Invoke runs the dialog code on the thread that owns the background form and blocks
            // until it returns. The caller receives the result object or null.
            object oRes = BackgroundWindow.backgroundForm.Invoke(new AsyncShowDialogWithArgsDelegate(AsyncShowGetLicenseFilePathDialog), args);
            if (null != oRes)
            {
                // The object returned by Invoke is unpacked into the out string and the action
                // result, and the text is traced to the log.
                AsyncShowDialogResult dRes = oRes as AsyncShowDialogResult;
                uiResultString = dRes.uiResultString;
                Log.Logger.Trace("AsyncShowGetLicenseFilePathDialog returned: {0}.", uiResultString);
                return dRes.uiActionResult;
            }
            else
            {
                // A null result is reported as Cancel with an empty result string.
                Log.Logger.Error("AsyncShowGetLicenseFilePathDialog returned null.");
                uiResultString = string.Empty;
                return UIAction.UIActionResult.Cancel;
            }
        }

        /// <summary>
        /// This function is used to Invoke and start another Thread because the forms should be
        /// displayed by the UI Thread! Otherwise, the GUI components may freeze!
        /// Asynchronous Version of AsyncShowLicenseFileDialog
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <returns>An AsyncShowDialogResult</returns>
        private AsyncShowDialogResult AsyncShowGetLicenseFilePathDialog(object[] args)
        {
            // Follows the same structure as the Skip variant, but without Skip handling. In master
            // or cascaded mode, and in NoGui mode, a bad key file cancels the setup instead of
            // being skipped.
            Helpers.ClearUpZipCache();
            string lic_path = string.Empty;
            StringBuilder result_lic_sb = new StringBuilder();
            // Left unassigned at declaration, because every branch below sets it before it is
            // read.
            UIAction.UIActionResult diaRslt;
            if (!CmdLineOptions.ClOptions.NoGui)
            {
                // Set path
                if (Globals.Properties.Contains("LICENSEFILE"))
                {
                    string pathPattern = Globals.Properties.GetProperty("LICENSEFILE");
                    lic_path = VariablePattern.ReplaceVariables(pathPattern);
                    Log.Logger.Trace("ShowGetLicenseFilePathDialog: property \"{0}\" exists. Value: \"{1}\" expanded: \"{2}\"", "LICENSEFILE", pathPattern, lic_path);
                }
                else
                {
                    lic_path = VariablePattern.ReplaceVariables("");
                    Log.Logger.Trace("ShowGetLicenseFilePathDialog: property \"{0}\" does not exists. Using the default value: \"{1}\" expanded: \"{2}\"", "LICENSEFILE", "", lic_path);
                }

                bool stayInLoop;
                do
                {
                    stayInLoop = false;
                    result_lic_sb.Length = 0;
                    TornetecGetPathTemplateDialog dlg = new TornetecGetPathTemplateDialog(new TornetecGetPathTemplateDialog.FolderOrFileBrowserInfoBlock(TornetecGetPathTemplateDialog.BrowseDialogKind.File)
                    {
                        Title = Resources.TornetecGetPathTemplateDialog_FileBrowserDialog_Description,
                        InitialDirectory = lic_path,
                        Filter = Resources.GetLicenseFilePathDialog_DefaultFilter
                    });

                    // AutoCompleteMode must be deactive, or the user can't enter "..."
                    dlg.txtPath.AutoCompleteMode = AutoCompleteMode.None;

                    // Set the properties for the dialog
                    dlg.lblHeaderTitle.Text = Resources.GetLicenseFilePathDialog_lblHeaderTitle;
                    dlg.lblHeaderText.Text = Resources.GetLicenseFilePathDialog_lblHeaderText;
                    dlg.lblPathBoxInfo.Text = Resources.GetLicenseFilePathDialog_lblPathBoxInfo;
                    // The explanatory path-box label is emptied and hidden in this variant.
                    dlg.lblPathBoxText.Text = string.Empty;
                    dlg.lblPathBoxText.Visible = false;

                    // The Skip button is disabled and hidden, so the dialog can only end with Next
                    // or a result such as Back or Cancel.
                    dlg.btnSkip.Enabled = false;
                    dlg.btnSkip.Visible = false;
                    // Preset from the previous result for passes where the dialog is not shown.
                    diaRslt = LastDlgResult.uiActionResult;
                    if ("1" != Globals.Properties.GetProperty("_BsMasterSetupEnabled")
                            && "1" != Globals.Properties.GetProperty("_BsCascadedBootStrapper")
                        )
                    {
                        // Set it to the background form without the new offsets!
                        diaRslt = UIAction.ShowUIDialogWithStdSize(dlg, BackgroundWindow.backgroundForm);
                    }
                    else
                    {
                        // In master or cascaded mode the unexpanded LICENSEFILE handed down by the
                        // calling setup is used as is.
                        lic_path = Globals.Properties.GetProperty("LICENSEFILE");
                        Log.Logger.Trace("Keyfile from calling Parent Setup: \"{0}\"", lic_path);

                        stayInLoop = false;
                    }

                    if (UIAction.UIActionResult.Next == diaRslt)
                    {
                        // Cleared as soon as Next is chosen, before the file is validated.
                        CanCopySelectionStateFromFeature = false;

                        if ("1" != Globals.Properties.GetProperty("_BsMasterSetupEnabled")
                            && "1" != Globals.Properties.GetProperty("_BsCascadedBootStrapper"))
                        {
                            dlg.txtPath.Text = dlg.txtPath.Text.Trim();
                            lic_path = dlg.txtPath.Text;
                        }

                        // Check if the file exists
                        if (File.Exists(lic_path) == false)
                        {
                            // A standalone setup warns and shows the dialog again. In master or
                            // cascaded mode the path could not have been corrected by the user, so
                            // setup cancels instead.
                            if ("1" != Globals.Properties.GetProperty("_BsMasterSetupEnabled")
                                && "1" != Globals.Properties.GetProperty("_BsCascadedBootStrapper"))
                            {
                                Log.Logger.Warn("User selected a directory or not existing file. Show dialog again.");
                                //Message Box to inform user
                                MessageBoxes.UIAction_ShowGetLicenseFilePathDialog_KeyFileError();
                                stayInLoop = true;
                            }
                            else
                            {
                                Log.Logger.Error("Incorrect value \"KeyDiskPath\" in registry key \"HKEY_LOCAL_MACHINE\\SOFTWARE\\Wow6432Node\\torneTec\\MasterSetup\\Settings\"");
                                // The error level field ErrorState.PreMsiErrorLevel_3 is set to
                                // -100, and Cancel ends the loop because stayInLoop is still
                                // false.
                                ErrorState.PreMsiErrorLevel_3 = -100;
                                diaRslt = UIAction.UIActionResult.Cancel;
                            }
                        }
                        else
                        {
                            string fRes;
                            // A successful match supplies the feature text that follows the
                            // SetProperty lines built below.
                            if (MatchKeysAndFeatures(lic_path, out fRes))
                            {
                                stayInLoop = false;
                                result_lic_sb.Append(fRes);

                            }
                            else
                            {
                                Log.Logger.Warn("User selected \"Next\". Encountered an error processing all features with licenses. Show dialog again.");
                                //Message Box to inform user
                                MessageBoxes.UIAction_ShowGetLicenseFilePathDialog_KeyFileError();
                                if ("1" != Globals.Properties.GetProperty("_BsMasterSetupEnabled")
                                    && "1" != Globals.Properties.GetProperty("_BsCascadedBootStrapper"))
                                {
                                    stayInLoop = true;
                                }
                                else
                                {
                                    Log.Logger.Error("Encountered an error processing all features with licenses. torneTec Setup aborts now.");
                                    stayInLoop = false;
                                    ErrorState.PreMsiErrorLevel_3 = -100;
                                    diaRslt = UIAction.UIActionResult.Cancel;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Results other than Next keep the typed text, end the loop and produce no
                        // SetProperty lines.
                        lic_path = dlg.txtPath.Text;
                        stayInLoop = false;
                    }
                }
                while (stayInLoop);
            }
            else
            {
                // set path
                string licProp = Globals.Properties.GetProperty("LICENSEFILE");
                // NoGui: the LICENSEFILE property is normalised and stored back before it is read
                // and expanded.
                licProp = Helpers.TransformPathString(licProp);
                Globals.Properties.AddProperty("LICENSEFILE", licProp);

                string pathPattern = Globals.Properties.GetProperty("LICENSEFILE");
                if (!string.IsNullOrEmpty(pathPattern))
                {
                    lic_path = VariablePattern.ReplaceVariables(pathPattern);
                    Log.Logger.Trace("ShowGetLicenseFilePathDialog/nogui: property \"{0}\" exists. Value: \"{1}\" expanded: \"{2}\"", "LICENSEFILE", pathPattern, lic_path);

                    string fRes = string.Empty;
                    // Unattended runs get a single attempt. A failed match cancels with
                    // ErrorState.PreMsiErrorLevel_3 = -100.
                    if (MatchKeysAndFeatures(lic_path, out fRes))
                    {
                        result_lic_sb.Append(fRes);
                        diaRslt = UIAction.UIActionResult.Next;
                    }
                    else
                    {
                        Log.Logger.Error("Encountered an error processing all features with licenses.");
                        ErrorState.PreMsiErrorLevel_3 = -100;
                        diaRslt = UIAction.UIActionResult.Cancel;
                    }
                }
                else
                {
                    Log.Logger.Error("LICENSEFILE has no value!");
                    // A missing or empty LICENSEFILE sets ErrorState.GuiMsiErrorLevel_6 instead of
                    // the field used for a failed match.
                    ErrorState.GuiMsiErrorLevel_6 = -100000;
                    diaRslt = UIAction.UIActionResult.Cancel;
                }
            }

            // fill in the necessary properties
            if (UIAction.UIActionResult.Next == diaRslt)
            {
                // Only Next produces properties, and here LICENSEFILE_SKIPPED is "0". After the
                // second insert at index 0 the order is: SetProperty LICENSEFILE="path" newline
                // SetProperty LICENSEFILE_SKIPPED="0" newline, then the feature text.
                result_lic_sb.Insert(0,
                    string.Format(
                       "{0} {1}=\"{2}\"{3}",
                        new object[] { "SetProperty", 
                                       "LICENSEFILE_SKIPPED",
                                       "0",
                                       Environment.NewLine }));


                if (lic_path.Length != 0)
                {
                    result_lic_sb.Insert(0,
                        string.Format(
                        "{0} {1}=\"{2}\"{3}",
                            new object[] { "SetProperty", 
                                           "LICENSEFILE",
                                           lic_path,
                                           Environment.NewLine }));
                }
                else
                {
                    result_lic_sb.Insert(0,
                        string.Format(
                            "{0} {1}=\"{2}\"{3}",
                            new object[] { "SetProperty", 
                                           "LICENSEFILE",
                                           "",
                                           Environment.NewLine }));
                }
            }
            // Unlike the Skip variant, every result, Cancel included, replaces LastDlgResult
            // unchanged.
            AsyncShowDialogResult dlgRslt = new AsyncShowDialogResult();
            dlgRslt.uiResultString = result_lic_sb.ToString();
            dlgRslt.uiActionResult = diaRslt;
            //Store for ATI, if an instance is prepared.
            LastDlgResult = dlgRslt;
            return dlgRslt;
        }

        /// <summary>
        /// Matches the keys of the license file with the features.
        /// </summary>
        /// <param name="licenseFileNameFullPath">The license file.</param>
        /// <param name="resultString">The result string.</param>
        /// <returns>True if the keys could be matched</returns>
        private bool MatchKeysAndFeatures(string licenseFileNameFullPath, out string resultString)
        {
            // Every path that reaches the feature matching below assigns keys first. All other
            // paths return false or throw into the outer catch.
            KeyStore keys;
            string keyFilesPath = string.Empty;
            try
            {
                // An empty path builds a key store without a file and sets _BsLicServDlg to "0".
                // The required-key and FNL checks are skipped, and execution goes straight to
                // feature matching.
                if (string.IsNullOrEmpty(licenseFileNameFullPath) || licenseFileNameFullPath.Length == 0)
                {
                    Log.Logger.Info("No or empty licenseFilePath supplied. Deny the installation of all features with a license.");
                    keys = new KeyStore(false);
                    Globals.Properties.AddProperty("_BsLicServDlg", "0");
                }
                else
                {
                    /* Check whether licenseFileNameFullPath  contains a file*/
                    /* if licenseFileNameFullPath  is zip use the file extension zip to find the keys.dsp */
                    FileAttributes fAttr = File.GetAttributes(licenseFileNameFullPath);
                    // A flag test on the attributes decides whether the path is a directory.
                    // File.GetAttributes throws for a missing path, and the outer catch turns that
                    // into a false result.
                    if ((fAttr & FileAttributes.Directory) == FileAttributes.Directory)
                    {
                        Log.Logger.Trace("Its a directory");
                        // A directory is taken to hold the key files directly.
                        keyFilesPath = licenseFileNameFullPath;
                    }
                    else
                    {
                        Log.Logger.Trace("Its a file");
                        if (licenseFileNameFullPath.EndsWith(".zip", StringComparison.OrdinalIgnoreCase)
                                    || licenseFileNameFullPath.EndsWith(".piz", StringComparison.OrdinalIgnoreCase))
                        {
                            // Zip and piz archives, compared without regard to case, are passed to
                            // GetKeyFilesFromZip, and the path it returns is used as the key
                            // directory.
                            keyFilesPath = Helpers.GetKeyFilesFromZip(licenseFileNameFullPath);
                        }
                        else if (licenseFileNameFullPath.EndsWith("keys.dsp", StringComparison.OrdinalIgnoreCase))
                        {
                            // A path ending in keys.dsp points to its containing directory. Any
                            // other file type leaves keyFilesPath empty and fails below.
                            keyFilesPath = Path.GetDirectoryName(licenseFileNameFullPath);
                        }
                    }

                    // Stored even when empty. ShowGetLicenseServerDialog reads this property to
                    // decide whether the server dialog is relevant.
                    Globals.Properties.AddProperty("_BsTemp_LicenseDir", keyFilesPath);

                    try
                    {
                        /* use the directory name to find the file keys.dsp */
                        if (!string.IsNullOrEmpty(keyFilesPath))
                        {
                            licenseFileNameFullPath = keyFilesPath;
                        }
                        else
                        {
                            // Any other file that is neither an archive nor keys.dsp also ends
                            // here, despite the wording of the message.
                            Log.Logger.Error("Could not find keys in zip file!");
                            resultString = string.Empty;
                            return false;
                        }

                        // The key store is built from the resolved directory. Any failure here
                        // reaches the outer catch and returns false.
                        keys = new KeyStore(licenseFileNameFullPath);
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                    #region Check Required Keys
                    /****** Check the Required Keys ******/
                    if ("1" == Globals.Properties.GetProperty("_BsInstall"))//Don't Check the ReqKeys on MasterSetup Repair etc.
                    {
                        string reqKeysPString = Globals.Properties.GetProperty("CP_RequiredKeys");
                        if (!string.IsNullOrEmpty(reqKeysPString))
                        {
                            //ModelDesk_desk_3138.00;QGEN_Range_Station specific_lic_1.20;QGEN; 5.00;SYNTHESIZE_SOURCECODE; 5.00;
                            string[] reqKeyList = reqKeysPString.Split(';');
                            bool allReq = false;
                            // The first token is a mode flag and is always removed. For example,
                            // "ALLREQUIRED;A;B" needs both A and B, while any other first token,
                            // as in "X;A;B", needs just one of them.
                            if (reqKeyList[0].Equals("ALLREQUIRED", StringComparison.OrdinalIgnoreCase))
                            {
                                allReq = true;
                            }
                            var reqKeysList = new List<string>(reqKeyList);
                            reqKeysList.RemoveAt(0);
                            // A property with only the mode token, such as "ALLREQUIRED", leaves
                            // no keys and is rejected.
                            if (reqKeysList.Count < 1)
                            {
                                Log.Logger.Error("Could not find any RequiredKeys in the PropertyString CP_RequiredKeys!");
                                resultString = string.Empty;
                                return false;
                            }
                            if (allReq)
                            {
                                foreach (string reqKey in reqKeysList)
                                {
                                    Log.Logger.Trace("ALLREQUIRED: Check required key: {0}", reqKey);
                                    // Each entry is trimmed before lookup, so spaces after the
                                    // separators do not matter. The first missing key rejects the
                                    // file.
                                    if (false == keys.CheckKey(reqKey.Trim()))
                                    {
                                        Log.Logger.Warn("ALLREQUIRED: Not found one of all required key: {0}", reqKey);
                                        resultString = string.Empty;
                                        return false;
                                    }
                                }
                            }
                            else
                            {
                                bool foundReqKey = false;
                                foreach (string reqKey in reqKeysList)
                                {
                                    // In optional mode the search stops at the first key found,
                                    // and the file is rejected only if none is found.
                                    if (keys.CheckKey(reqKey.Trim()))
                                    {
                                        Log.Logger.Trace("OPTREQUIRED: OK found one key: {0}", reqKey);
                                        foundReqKey = true;
                                        break;
                                    }
                                }
                                if (!foundReqKey)
                                {
                                    Log.Logger.Warn("OPTREQUIRED: Not found any key that is required.");
                                    resultString = string.Empty;
                                    return false;
                                }
                            }
                        }
                    }
                    #endregion /Check Required Keys
                    /* Check if a FNL Key exist */
                    if (keys.CheckKey("FNL,1.0"))
                    {
                        Log.Logger.Info("FNL key found.");
                        Globals.Properties.AddProperty("_BsLicServDlg", "1");
                    }
                    else
                    {
                        Log.Logger.Info("No FNL key found.");
                        Globals.Properties.AddProperty("_BsLicServDlg", "0");
                        //Reset the license settings
                        Globals.Properties.AddProperty("LICENSE_SERVER_NAME", string.Empty);
                        Globals.Properties.AddProperty("LICENSE_SERVER_PORT", string.Empty);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from resolving the path, extracting the archive, building the key
                // store or checking keys gives false with an empty result.
                Log.Logger.Error("Can't initialize key store: Error: \"{0}\".", ex.Message);
                Log.Logger.Error("Stack trace: {0}", Log.FullStackTrace(ex));
                resultString = string.Empty;
                return false;
            }

            StringBuilder result = new StringBuilder();

            //Result string must be build in any case (to set the whole list of features globally)
            {
                // Feature matching runs for both an empty-path key store and a loaded one, and it
                // reports whether this is an install.
                bool bIsInstall;
                try
                {
                    bIsInstall = "1" == Globals.Properties.GetProperty("_BsInstall");
                    // The text returned by keys.MatchFeaturesAndKeys for the global feature list
                    // becomes the caller's feature text.
                    result.Append(keys.MatchFeaturesAndKeys(Globals.Features.Features, bIsInstall));
                    // The result also needs KeyStore.MatchingKeysCount to be at least one,
                    // otherwise the key file is rejected for this release.
                    if (KeyStore.MatchingKeysCount < 1)
                    {
                        Log.Logger.Warn("No key found for this Release");
                        resultString = string.Empty;
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    Log.Logger.Error("Can't read the key file: exception: \"{0}\".", ex.Message);
                    Log.Logger.Error("Stack trace: {0}", Log.FullStackTrace(ex));
                    resultString = string.Empty;
                    return false;
                }
                resultString = result.ToString();
                return true;
            }
        }

        /// <summary>
        /// Shows the get license server dialog.
        /// </summary>
        /// <param name="uiResultString">The result string.</param>
        /// <param name="args">The arguments.</param>
        /// <returns>An UIActionResult</returns>
        private UIAction.UIActionResult ShowGetLicenseServerDialog(out string uiResultString, object args)
        {
            /* check if another license file path has been defined => do not show the license server dialog
             * and set the _BsLicServDlg to 0 => skip license server logic */
            string keyfileSkipped = Globals.Properties.GetProperty("LICENSEFILE_SKIPPED");
            // _BsTemp_LicenseDir is set by MatchKeysAndFeatures, and LICENSEFILE_SKIPPED is set by
            // the path dialogs or by the parent setup.
            string licPath = Globals.Properties.GetProperty("_BsTemp_LicenseDir");
            // The server dialog is shown only when a key directory is known and the key file was
            // not skipped. Otherwise Next is returned with an empty string, so no server
            // properties are emitted.
            if (!string.IsNullOrEmpty(licPath) && "1" != keyfileSkipped)
            {
                Log.Logger.Trace("licPath is: {0}", licPath);
                KeyStore keys = new KeyStore(licPath);
                // As with the path dialog, Invoke runs the dialog on the background form's thread
                // and blocks until it returns.
                object oRes = BackgroundWindow.backgroundForm.Invoke(new AsyncShowDialogWithArgsDelegate(AsyncShowGetLicenseServerDialog), args);
                if (null != oRes)
                {
                    AsyncShowDialogResult dRes = oRes as AsyncShowDialogResult;
                    uiResultString = dRes.uiResultString;
                    return dRes.uiActionResult;
                }
                else
                {
                    // A null result is reported as Cancel with an empty result string.
                    Log.Logger.Error("AsyncShowGetLicenseServerDialog returned null.");
                    uiResultString = string.Empty;
                    return UIAction.UIActionResult.Cancel;
                }
            }
            else
            {
                uiResultString = string.Empty;
                return UIAction.UIActionResult.Next;
            }
        }

        /// <summary>
        /// This function is used to Invoke and start another Thread because the forms should be
        /// displayed by the UI Thread! Otherwise, the GUI components may freeze!
        /// Asynchronous Version of AsyncShowGetLicenseServerDialog
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <returns>An AsyncShowDialogResult</returns>
        private AsyncShowDialogResult AsyncShowGetLicenseServerDialog(object[] args)
        {
            string licenseServerName = string.Empty;
            string licenseServerPort = string.Empty;
            StringBuilder result = new StringBuilder();
            // Starts at Next so that NoGui runs without server properties still continue with
            // empty values.
            UIAction.UIActionResult diaRslt = UIAction.UIActionResult.Next;

            AsyncShowDialogResult funcRslt = new AsyncShowDialogResult();
            // With a GUI the dialog is shown. In NoGui mode the values come from properties.
            if (!CmdLineOptions.ClOptions.NoGui)
            {
                // Set path
                if (Globals.Properties.Contains("LICENSEFILE"))
                {
                    string lsnPatt = Globals.Properties.GetProperty("LICENSE_SERVER_NAME");
                    licenseServerName = VariablePattern.ReplaceVariables(lsnPatt);
                    string lspPatt = Globals.Properties.GetProperty("LICENSE_SERVER_PORT");
                    licenseServerPort = VariablePattern.ReplaceVariables(lspPatt);
                    Log.Logger.Trace("ShowGetLicenseServerDialog: property \"{0}\" exists. Value: \"{1}\" expanded: \"{2}\"", "LICENSE_SERVER_NAME", lsnPatt, licenseServerName);
                    Log.Logger.Trace("ShowGetLicenseServerDialog: property \"{0}\" exists. Value: \"{1}\" expanded: \"{2}\"", "LICENSE_SERVER_PORT", lspPatt, licenseServerPort);
                }

                bool stayInLoop;
                do
                {
                    stayInLoop = false;
                    // The fields are filled from the unexpanded LICENSE_SERVER_NAME and
                    // LICENSE_SERVER_PORT properties.
                    TornetecLicenseServerDialog dlg = new TornetecLicenseServerDialog();

                    //Set the content of the fields
                    string msiLsName = Globals.Properties.GetProperty("LICENSE_SERVER_NAME");
                    string msiLsPort = Globals.Properties.GetProperty("LICENSE_SERVER_PORT");
                    dlg.txtLicServerName.Text = msiLsName;
                    dlg.txtLicServerPort.Text = msiLsPort;

                    // Set it to the background form without the new offsets!
                    diaRslt = UIAction.ShowUIDialogWithStdSize(dlg, BackgroundWindow.backgroundForm);
                    // On Next both fields are trimmed and written back. They are stored in one
                    // AddProperties call together with _BsLicServDlg="1", with no check of their
                    // format.
                    if (diaRslt == UIAction.UIActionResult.Next)
                    {
                        dlg.txtLicServerName.Text = dlg.txtLicServerName.Text.Trim();
                        licenseServerName = dlg.txtLicServerName.Text;
                        dlg.txtLicServerPort.Text = dlg.txtLicServerPort.Text.Trim();
                        licenseServerPort = dlg.txtLicServerPort.Text;
                        IDictionary<string, string> tmpDict = new Dictionary<string, string>();
                        tmpDict.Add("_BsLicServDlg", "1");
                        tmpDict.Add("LICENSE_SERVER_NAME", licenseServerName);
                        tmpDict.Add("LICENSE_SERVER_PORT", licenseServerPort);
                        Globals.Properties.AddProperties(tmpDict);
                    }
                    else
                    {
                        // Other results keep the untrimmed text, and the properties are not
                        // updated.
                        licenseServerName = dlg.txtLicServerName.Text;
                        licenseServerPort = dlg.txtLicServerPort.Text;
                        stayInLoop = false;
                    }
                }
                while (stayInLoop);
            }
            else
            {
                // set license server
                if (Globals.Properties.Contains("LICENSE_SERVER_NAME")
                   || Globals.Properties.Contains("LICENSE_SERVER_PORT"))
                {
                    // Uses the _BsLicServDlg flag from MatchKeysAndFeatures. Without the FNL key
                    // the flag is "0", and empty values are emitted.
                    if ("1" == Globals.Properties.GetProperty("_BsLicServDlg"))
                    {
                        string lsnPatt = Globals.Properties.GetProperty("LICENSE_SERVER_NAME");
                        // Empty patterns are not expanded and give an empty value.
                        if (string.IsNullOrEmpty(lsnPatt))
                        {
                            licenseServerName = string.Empty;
                        }
                        else
                        {
                            licenseServerName = VariablePattern.ReplaceVariables(lsnPatt);
                        }
                        string lspPatt = Globals.Properties.GetProperty("LICENSE_SERVER_PORT");
                        if (string.IsNullOrEmpty(lspPatt))
                        {
                            licenseServerPort = string.Empty;//default, e.g. ALM Server Port
                        }
                        else
                        {
                            licenseServerPort = VariablePattern.ReplaceVariables(lspPatt);
                        }
                        Log.Logger.Trace("ShowGetLicenseServerDialog/nogui: property \"{0}\" exists. Value: \"{1}\" expanded: \"{2}\"", "LICENSE_SERVER_NAME", lsnPatt, licenseServerName);
                        Log.Logger.Trace("ShowGetLicenseServerDialog/nogui: property \"{0}\" exists. Value: \"{1}\" expanded: \"{2}\"", "LICENSE_SERVER_PORT", lspPatt, licenseServerPort);
                        diaRslt = UIAction.UIActionResult.Next;
                    }
                    else
                    {
                        licenseServerName = string.Empty;
                        licenseServerPort = string.Empty;
                    }
                }
            }

            // Emitted for every result, including Cancel. Because of the inserts at index 0 the
            // name comes first: SetProperty LICENSE_SERVER_NAME="srv" newline SetProperty
            // LICENSE_SERVER_PORT="port" newline.
            result.Insert(0,
               string.Format(
               "{0} {1}=\"{2}\"{3}",
                   new object[]{
                        "SetProperty", 
                            "LICENSE_SERVER_PORT",licenseServerPort,
                            Environment.NewLine }));
            result.Insert(0,
               string.Format(
               "{0} {1}=\"{2}\"{3}",
                   new object[]{
                        "SetProperty", 
                            "LICENSE_SERVER_NAME",licenseServerName,
                            Environment.NewLine }));
            // Every result replaces LastDlgResult.
            funcRslt.uiActionResult = diaRslt;
            funcRslt.uiResultString = result.ToString();
            //Store for ATI, if an instance is prepared.
            LastDlgResult = funcRslt;
            return funcRslt;
        }
    }
}
