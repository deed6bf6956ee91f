/*
 * Drives a series of setup wizard pages: choosing a product instance slot, picking MATLAB versions
 * and the preferred MATLAB, a 3D library configuration page, and prompts for launching external
 * tools or installing a compiler. Each page is a pair of methods. The Show method calls
 * backgroundForm.Invoke to run its Async counterpart on the UI thread, then passes back the action
 * result and a result string. The Async methods show a dialog unless the NoGui option is set, in
 * which case most of them answer Next without user input. Choices are exchanged through
 * Globals.Properties, and LastDlgResult carries the last page's result, which some pages read to
 * pass a Back navigation through without showing anything.
 */
using torneTec.SetupGen.Bootstrapper.ErrorStates;
using torneTec.SetupGen.Helpers;
using torneTec.SetupGen.Helpers.Arp;
using torneTec.SetupGen.Helpers.Logging;
using System.Collections.Generic;
using System.Diagnostics;
using System;
using System.Reflection;
using System.Text;
using System.Linq;
using System.Windows.Forms;
using torneTec.SetupGen.Bootstrapper.UserInterface;
using torneTec.SetupGen.Bootstrapper.UserInterface.Forms;
using torneTec.SetupGen.Bootstrapper.UserInterface.Forms.Resources;
using torneTec.SetupGen.Bootstrapper.CommandLineOptions;
using torneTec.SetupGen.Bootstrapper.MATLABIntegrationHelper;
using DevExpress.XtraEditors.Controls;
using torneTec.SetupGen.Bootstrapper;

namespace torneTec.SetupGen.Bootstrapper.DataStores
{
    partial class UIActionStore
    {
        /// <summary>
        /// Runs the instance selection on the UI thread through Invoke and returns its action
        /// result. The out string is the "SetProperty MAINPRODUCTCODE=..." command built by the
        /// Async method. When Invoke yields null, the out string is empty and the result is Cancel.
        /// </summary>
        private UIAction.UIActionResult ShowSelectProductInstanceToInstallDialog(out string uiResultString, object args)
        {
            object o = BackgroundWindow.backgroundForm.Invoke(new AsyncShowDialogWithArgsDelegate(AsyncShowSelectProductInstanceToInstallDialog), new object[] { args });
            if (o != null)
            {
                var result = o as AsyncShowDialogResult;
                uiResultString = result.uiResultString;
                Log.Logger.Trace("AsyncShowSelectProductInstanceToInstallDialog returned: {0}", uiResultString);
                return result.uiActionResult;
            }
            else
            {
                Log.Logger.Error("AsyncShowSelectProductInstanceToInstallDialog returned null.");
                uiResultString = string.Empty;
                return UIAction.UIActionResult.Cancel;
            }
        }

        /// <summary>
        /// Chooses which of fifteen instance slots the product installs into by replacing the last
        /// character of MAINPRODUCTCODE, then derives the dependent properties from it. With no
        /// installed instance, slot '1' is taken without asking. With installed instances and a
        /// GUI, a radio group lists every slot, with occupied ones disabled. In NoGui mode the code
        /// is left unchanged.
        /// </summary>
        private AsyncShowDialogResult AsyncShowSelectProductInstanceToInstallDialog(object[] args)
        {
            // Initialize AsyncShowDialogResult.
            AsyncShowDialogResult asyncShowDialogResult = new AsyncShowDialogResult();

            // Get a copy of the package code.
            string tmpPackageCode = Globals.Properties.GetProperty("MAINPRODUCTCODE");

            // Initialize target package code to install.
            // At the moment the original package code is returned in case of an error
            // or there is no need to replace the package code.
            string targetPackageCode = tmpPackageCode;
            string displayPackageCode = Helpers.GetDisplayInstanceName(tmpPackageCode);

            // These are the slot characters in radio-group order. The index of each radio item
            // equals the index of its character here, which is what lets the selected index be
            // mapped back to a character once the dialog closes. '0' is not among the fifteen
            // entries.
            char[] instanceChars = { '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F' };

            // Do checks only, if bootstrapper detected installed instances.
            if (null != InstanceStore.InstalledInstances)
            {
                // -------------------------------------------------------------------------
                // Check #1 - Is there any installed instance?
                // -------------------------------------------------------------------------
                if (0 == InstanceStore.InstalledInstances.Count)
                {
                    Log.Logger.Info("No instance installed - using  first instance.");

                    // Don't show the dialog!

                    // Replace last character and change MAINPRODUCTCODE.
                    targetPackageCode = InstanceGuids.ReplaceLastDigit(tmpPackageCode, '1');
                    // The dialog is skipped, so the result of the previously shown page is reused
                    // as this page's result, and the wizard keeps moving in the same direction
                    // (Next or Back).
                    asyncShowDialogResult.uiActionResult = LastDlgResult.uiActionResult;
                }
                // -------------------------------------------------------------------------
                // Check #2 - Are there any installed instances?
                // -------------------------------------------------------------------------
                else if (0 < InstanceStore.InstalledInstances.Count)
                {
                    // Any positive count lands here. A GUI run builds and shows the dialog, while
                    // a NoGui run keeps the original product code.
                    Log.Logger.Info("One or more instances installed - use first unused instance.");

                    if (!CmdLineOptions.ClOptions.NoGui)
                    {                        
                        var selectProductInstanceToModifyDialog = new SelectProductInstanceToModifyDialog();

                        // Existing items are cleared because the radio indices must line up
                        // exactly with instanceChars; a leftover item would shift every index by
                        // one.
                        selectProductInstanceToModifyDialog.radGrpInstances.Properties.Items.Clear();

                        selectProductInstanceToModifyDialog.listViewInstances.Items.Clear();
                        // The list view is a single headerless column that shows only the
                        // installed instances, as "name: location" text.
                        selectProductInstanceToModifyDialog.listViewInstances.Columns.Add("Instance");
                        selectProductInstanceToModifyDialog.listViewInstances.View = System.Windows.Forms.View.Details;
                        selectProductInstanceToModifyDialog.listViewInstances.Columns[0].AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
                        selectProductInstanceToModifyDialog.listViewInstances.HeaderStyle = ColumnHeaderStyle.None;

                        // Pre select matching instanceChar...
                        bool alreadyPreselected = false;

                        // Count offset... (counter for instanceChars)
                        int instanceCnt = 0;

                        // Iterate over all possible instance chars to fill the dialogs radio button group.
                        foreach (char instanceChar in instanceChars)
                        {
                            // This flag stays true while no installed instance uses the current
                            // character, so true means the slot is free.
                            bool instCharFound = true;                            

                            // Search for matching installed instance itself.
                            foreach (ArpMainEntry installedInstance in InstanceStore.InstalledInstances)
                            {
                                // An installed instance occupies a slot when the last character of
                                // its ARP registry key name equals the slot character. The break
                                // after the first match means each slot produces exactly one radio
                                // item. For example, installed keys ending in '1' and '3' give
                                // disabled items at indices 0 and 2.
                                if (installedInstance.ArpRegistryKeyName.GetLastDigit() == instanceChar)
                                {
                                    // Instance already installed.
                                    string instanceName = Helpers.GetDisplayInstanceName(installedInstance.ArpRegistryKeyName);
                                    
                                    // Create display text for radio group button.
                                    string displayString = instanceName + ": " + installedInstance.InstallLocation;

                                    Log.Logger.Trace("Setting dialog radio group item '{0}'.", displayString);
                                    // The third argument disables the item, so an occupied slot is
                                    // shown with its install location but cannot be selected.
                                    selectProductInstanceToModifyDialog.radGrpInstances.Properties.Items.Add(new RadioGroupItem(null, displayString, false));

                                    instCharFound = false;

                                    string listViewString = string.Empty;
                                    string displayListViewNameString = Helpers.GetDisplayInstanceName(installedInstance.ArpRegistryKeyName);

                                    Log.Logger.Trace("Reading ARP Registry: '{0}'", installedInstance.ArpRegistryKeyName);
                                    if (!String.IsNullOrEmpty(instanceName))
                                    {
                                        // Falls back to the bare install location when the display
                                        // name is empty, so the list entry never starts with ": ".
                                        listViewString = instanceName + ": " + installedInstance.InstallLocation;
                                    }
                                    else
                                    {
                                        listViewString = installedInstance.InstallLocation;
                                    }
                                    ListViewItem listViewItem = new ListViewItem();
                                    listViewItem.Text = displayString;
                                    selectProductInstanceToModifyDialog.listViewInstances.Items.Add(listViewString);

                                    break;
                                }
                            }

                            // Create new radio group entry, if no instance found for current char.
                            if (instCharFound)
                            {
                                string displayString = instanceChar + ":";
                                // Free slots are added enabled and are labelled with just the
                                // character and a colon, for example "4:".
                                selectProductInstanceToModifyDialog.radGrpInstances.Properties.Items.Add(new RadioGroupItem(null, displayString, true));

                                // Only the first free slot is preselected; alreadyPreselected
                                // stops later free slots from moving the selection.
                                if (!alreadyPreselected)
                                {
                                    char mySelected = InstanceGuids.GetLastDigit(Globals.Properties.GetProperty("MAINPRODUCTCODE"));
                                    if ((instanceChar == mySelected) || ('0' == instanceChar))
                                    {
                                        // Both branches yield the same index, because exactly one
                                        // item is added per character, so Items.Count - 1 equals
                                        // instanceCnt at this point. For example, with '1' and '2'
                                        // occupied, the first free slot is '3' at index 2, and it
                                        // is selected either way.
                                        selectProductInstanceToModifyDialog.radGrpInstances.SelectedIndex = selectProductInstanceToModifyDialog.radGrpInstances.Properties.Items.Count - 1;
                                    }
                                    else
                                    {
                                        selectProductInstanceToModifyDialog.radGrpInstances.SelectedIndex = instanceCnt;
                                    }
                                    alreadyPreselected = true;
                                }
                            }

                            // Increment instance char counter.
                            instanceCnt++;
                        }

                        selectProductInstanceToModifyDialog.lblHeaderTitle.Text = Resources.ShowSelectProductInstanceToInstallDialog_HeaderTitle;
                        selectProductInstanceToModifyDialog.lblHeaderText.Text = Resources.ShowSelectProductInstanceToInstallDialog_HeaderText;
                        selectProductInstanceToModifyDialog.lblDescription.Text = Resources.ShowSelectProductInstanceToInstallDialog_DescrText;
                        selectProductInstanceToModifyDialog.checkBoxNext.Text = Resources.ShowSelectProductInstance_CheckNext;

                        selectProductInstanceToModifyDialog.btnNext.Enabled = selectProductInstanceToModifyDialog.checkBoxNext.Checked;

                        selectProductInstanceToModifyDialog.listViewInstances.Columns[0].AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
                        // The checkbox is restored from _BSInstallNewInstance, so coming back to
                        // this page shows the earlier choice. Any value other than "1" leaves it
                        // unchecked.
                        selectProductInstanceToModifyDialog.checkBoxNext.Checked = (Globals.Properties.GetProperty("_BSInstallNewInstance") == "1");
                        asyncShowDialogResult.uiActionResult = UIAction.ShowUIDialogWithStdSize(selectProductInstanceToModifyDialog, BackgroundWindow.backgroundForm);

                        {
                            // Convert boolean to string and set result.
                            asyncShowDialogResult.uiResultString = selectProductInstanceToModifyDialog.checkBoxNext.Checked.ToString();
                            // The checkbox state is stored as "1" or "0" whichever button closed
                            // the dialog, so a later visit shows the same choice.
                            Globals.Properties.AddProperty("_BSInstallNewInstance", 
                                (selectProductInstanceToModifyDialog.checkBoxNext.Checked ? "1" : "0"));

                            // The radio index maps directly into instanceChars because items were
                            // added one per character, in the same order.
                            int instanceIndex = selectProductInstanceToModifyDialog.radGrpInstances.SelectedIndex;
                            char instanceChar = instanceChars[instanceIndex];

                            // Occupied slots were added disabled, so a disabled selection would
                            // point at an existing instance. The method aborts with
                            // InvalidOperationException rather than install over it.
                            if (false == selectProductInstanceToModifyDialog.radGrpInstances.Properties.Items[instanceIndex].Enabled)
                            {
                                // This should never be executed.
                                Log.Logger.Fatal("User selected disabled instance {0}.", instanceIndex);
                                throw new InvalidOperationException(string.Format("User selected disabled instance {0}.", instanceIndex));
                            }
                            else
                            {
                                Log.Logger.Trace("Selected instance {0}, InstanceChar is '{1}'.", instanceIndex, instanceChar);
                                // The chosen character is kept in a field and written into the
                                // target code whatever the dialog result was, because the result
                                // is not checked before this point.
                                selectProductInstanceToInstallDialogSelectedInstanceChar = instanceChar;
                                targetPackageCode = InstanceGuids.ReplaceLastDigit(tmpPackageCode, instanceChar);
                            }                            
                        }
                    }
                    else
                    {
                        // In NoGui mode, targetPackageCode stays equal to the original
                        // MAINPRODUCTCODE and the page reports Next.
                        asyncShowDialogResult.uiActionResult = UIAction.UIActionResult.Next;
                    }
                }
                // Reached from both the zero-instance and the installed-instance paths. It
                // replaces any result string set above, so the caller always receives "SetProperty
                // MAINPRODUCTCODE=\"<code>\"" here.
                asyncShowDialogResult.uiResultString = String.Format("{0} {1}=\"{2}\"", "SetProperty", "MAINPRODUCTCODE", targetPackageCode);
                // MAINPRODUCTCODE is stored before the path is built because the pattern on the
                // next statement refers to [MAINPRODUCTCODE].
                Globals.Properties.AddProperty("MAINPRODUCTCODE", targetPackageCode);

                Globals.Properties.AddProperty("InstalledBootstrapperPath",
                    VariablePattern.ReplaceVariables(@"[%CommonProgramFiles]\torneTec\Setup\[MAINPRODUCTCODE]\Bootstrapper\"));

                string cleanMainProductCode = Globals.Properties.GetProperty("MAINPRODUCTCODE");
                char[] curlyBracketsChars = { '{', '}' };
                // Only leading and trailing braces are trimmed before uppercasing, so "{ab12-cd}"
                // becomes "AB12-CD".
                cleanMainProductCode = cleanMainProductCode.Trim(curlyBracketsChars);
                Globals.Properties.AddProperty("CLEANMAINPRODUCTCODE", cleanMainProductCode.ToUpper());

                //setting INSTANCE with info from ARP or actual installation

                string instanceNo = Helpers.GetDSActualInstanceName();

                // INSTANCE is set whatever the dialog result was, while TRANSFORMS and UIINSTANCE
                // below are set only when the result is Next.
                Globals.Properties.AddProperty("INSTANCE", instanceNo);

                if (UIAction.UIActionResult.Next == asyncShowDialogResult.uiActionResult)
                {
                    // TRANSFORMS is the instance name with a leading colon, so an instance name
                    // "X" gives ":X".
                    Globals.Properties.AddProperty("TRANSFORMS", ":" + instanceNo);
                    Globals.Properties.AddProperty("INSTANCE", instanceNo);

                    // UIINSTANCE gets a leading space only when it is non-empty. A display name
                    // "X" becomes " X", while an empty name stays empty.
                    string uiInstanceTag = Helpers.GetDisplayInstanceName(cleanMainProductCode);
                    if (!String.IsNullOrEmpty(uiInstanceTag))
                    {
                        uiInstanceTag = " " + uiInstanceTag;
                    }
                    Globals.Properties.AddProperty("UIINSTANCE", uiInstanceTag);

                    // Read target dir if in GUI mode
                    if (!CmdLineOptions.ClOptions.NoGui)
                    {
                        // The flag makes the default target directory be read only on the first
                        // Next in GUI mode. Clearing it keeps later passes, after going Back and
                        // forward again, from reading it again.
                        if(ReadDefaultTargetDir)
                        {
                            Globals.ReadDefaultTargetDir();
                            ReadDefaultTargetDir = false;
                        }
                    }
                }
            }
            else
            {
                Log.Logger.Error("Failed to retrieve installed instances!");
                ErrorState.GuiMsiErrorLevel_6 = -100000; //TO AVOID EDIT OR REPAIR APPLICATION TO BE SHOWN
                // Without installed-instance information no slot can be chosen. The page reports
                // Cancel with an empty string and leaves MAINPRODUCTCODE and the derived
                // properties untouched.
                asyncShowDialogResult.uiActionResult = UIAction.UIActionResult.Cancel;
                asyncShowDialogResult.uiResultString = String.Empty;
            }
            // Every path through this method ends here, so LastDlgResult always holds this page's
            // result afterwards.
            LastDlgResult = asyncShowDialogResult;
            return asyncShowDialogResult;
        }

        /// <summary>
        /// Same Invoke pattern as the instance page: a null from Invoke becomes Cancel with an
        /// empty string.
        /// </summary>
        private UIAction.UIActionResult ShowAskPreferredMatlabSupportDialog(out string uiResultString, object args)
        {
            object o = BackgroundWindow.backgroundForm.Invoke(new AsyncShowDialogWithArgsDelegate(AsyncShowAskPreferredMatlabSupportDialog), new object[] { args });
            if (o != null)
            {
                var result = o as AsyncShowDialogResult;
                uiResultString = result.uiResultString;
                return result.uiActionResult;
            }
            else
            {
                Log.Logger.Error("ShowAskPreferredMatlabSupportDialog returned null.");
                uiResultString = string.Empty;
                return UIAction.UIActionResult.Cancel;
            }
        }

        /// <summary>
        /// Sets PREFERREDMATLAB from the ';'-separated set list in _BsMatlabSets. With no entries,
        /// the preferred properties are deleted. With one entry, it is chosen without asking. With
        /// several, a selection dialog opens.
        /// </summary>
        private AsyncShowDialogResult AsyncShowAskPreferredMatlabSupportDialog(object[] args)
        {
            AsyncShowDialogResult asyncShowDialogResult = new AsyncShowDialogResult();

            // First, check which matlab versions do support this torneTec version
            string matlabVersionsInstallationSets = Globals.Properties.GetProperty("_BsMatlabSets");
            char[] separators = { ';' };
            // RemoveEmptyEntries makes leading and trailing separators harmless: ";A;B;" yields
            // two entries and ";" yields none. That matches the form in which the MATLAB support
            // page in this class writes _BsMatlabSets.
            string[] mlSetsArray = matlabVersionsInstallationSets.Split(separators, StringSplitOptions.RemoveEmptyEntries);
            int mlSetCount = mlSetsArray.Length;

            // A length is never negative, so this branch handles exactly zero sets. It then falls
            // through to the warning at the end of the method without updating LastDlgResult.
            if (0 >= mlSetCount)
            {
                // Ignore preferred Matlab
                PropertyStore.GlobalProperties.DeleteProperty("PREFERREDMATLAB");
                PropertyStore.GlobalProperties.DeleteProperty("PREFERREDMATLABVERSION");                
            }
            else if (1 < mlSetCount)
            {
                // Create dialog if Product supports different matlab versions.
                TornetecAskPreferredMatlabVersionsDialog tornetecAskPreferredMatlabVersionsDialog = new TornetecAskPreferredMatlabVersionsDialog();

                if (!CmdLineOptions.ClOptions.NoGui)
                {
                    asyncShowDialogResult.uiActionResult = UIAction.ShowUIDialogWithStdSize(tornetecAskPreferredMatlabVersionsDialog, BackgroundWindow.backgroundForm);
                    // The preferred root is read back from the properties after the dialog
                    // returns. When it is empty, the dialog's action result is still returned,
                    // only with an empty result string.
                    string preferredMatlabRoot = Globals.Properties.GetProperty("PREFERREDMATLAB");

                    if (!string.IsNullOrEmpty(preferredMatlabRoot))
                    {
                        asyncShowDialogResult.uiResultString = String.Format("{0} {1}=\"{2}\"", "SetProperty", "PREFERREDMATLAB", preferredMatlabRoot);
                        Log.Logger.Info("installationsetRoot is: {0}", preferredMatlabRoot);
                    }
                    else
                    {
                        Log.Logger.Warn("Selected preferred MALTALB Root has no value!");
                        asyncShowDialogResult.uiResultString = String.Empty;
                    }
                }
                else
                {
                    // In NoGui mode with several sets, the page reports Next without choosing, so
                    // PREFERREDMATLAB keeps whatever value it had.
                    asyncShowDialogResult.uiActionResult = UIAction.UIActionResult.Next;
                    asyncShowDialogResult.uiResultString = String.Empty;
                }
                LastDlgResult = asyncShowDialogResult;
                return asyncShowDialogResult;
            }
            else if (1 == mlSetCount)
            {
                // only one MATLAB supported
                if (UIAction.UIActionResult.Back == LastDlgResult.uiActionResult)
                {
                    asyncShowDialogResult.uiActionResult = UIAction.UIActionResult.Back;
                    asyncShowDialogResult.uiResultString = String.Empty;
                    return asyncShowDialogResult;
                }

                InstallServiceProviderShim installServiceProvider = new InstallServiceProviderShim();

                // The install service created for the single set supplies the short MATLAB version
                // that is stored alongside the set path.
                InstallServiceShim installService = installServiceProvider.CreateInstallService(mlSetsArray[0]);

                PropertyStore.GlobalProperties.AddProperty("PREFERREDMATLAB", mlSetsArray[0]);
                PropertyStore.GlobalProperties.AddProperty("PREFERREDMATLABVERSION", installService.MatlabVersionShort);

                asyncShowDialogResult.uiActionResult = UIAction.UIActionResult.Next;
                asyncShowDialogResult.uiResultString = String.Format("{0} {1}=\"{2}\"", "SetProperty", "PREFERREDMATLAB", mlSetsArray[0]);

                LastDlgResult = asyncShowDialogResult;
                return asyncShowDialogResult;
            }
            // Reached only with zero sets, because the one-set and several-set branches both
            // return before this point.
            Log.Logger.Warn("No MATLAB version connected to torneTec set.");
            // If Matlab is optional, do not cancel setup, may be connected manually
            if (UIAction.UIActionResult.Back == LastDlgResult.uiActionResult)
            {
                asyncShowDialogResult.uiActionResult = UIAction.UIActionResult.Back;
                asyncShowDialogResult.uiResultString = String.Empty;
                return asyncShowDialogResult;
            }
            // On the forward path, nothing in this method sets the action result, so it stays as
            // the AsyncShowDialogResult constructor left it.
            asyncShowDialogResult.uiResultString = String.Empty;
            return asyncShowDialogResult;
        }

        /// <summary>
        /// Same Invoke pattern: a null return becomes Cancel with an empty string.
        /// </summary>
        private UIAction.UIActionResult ShowTornetec3DLibraryConfigurationDialog(out string uiResultString, object args)
        {
            object returnObject = BackgroundWindow.backgroundForm.Invoke(new AsyncShowDialogWithArgsDelegate(AsyncShowTornetec3DLibraryConfigurationDialog), new object[] { args });
            if (returnObject != null)
            {
                var result = returnObject as AsyncShowDialogResult;
                uiResultString = result.uiResultString;
                return result.uiActionResult;
            }
            else
            {
                Log.Logger.Error("ShowTornetec3DLibraryConfigurationDialog returned null.");
                uiResultString = string.Empty;
                return UIAction.UIActionResult.Cancel;
            }
        }

        /// <summary>
        /// Shows the 3D library configuration page in GUI mode, while NoGui answers Next. The
        /// result string is empty on every path, and LastDlgResult is updated before the Back check
        /// below reads it.
        /// </summary>
        private AsyncShowDialogResult AsyncShowTornetec3DLibraryConfigurationDialog(object[] args)
        {
            AsyncShowDialogResult asyncShowDialogResult = new AsyncShowDialogResult();

            if (!CmdLineOptions.ClOptions.NoGui)
            {
                Tornetec3DLibraryConfigurationDialog tornetec3DLibraryConfigurationDialog = new Tornetec3DLibraryConfigurationDialog();
                asyncShowDialogResult.uiActionResult = UIAction.ShowUIDialogWithStdSize(tornetec3DLibraryConfigurationDialog, BackgroundWindow.backgroundForm);
                LastDlgResult = asyncShowDialogResult;                   
            }
            else
            {
                asyncShowDialogResult.uiActionResult = UIAction.UIActionResult.Next;
                asyncShowDialogResult.uiResultString = String.Empty;
                LastDlgResult = asyncShowDialogResult;
                return asyncShowDialogResult;
            }
            // Back is returned as Back. Any other action result from the dialog is passed through
            // unchanged.
            if (UIAction.UIActionResult.Back == LastDlgResult.uiActionResult)
            {
                asyncShowDialogResult.uiActionResult = UIAction.UIActionResult.Back;
                asyncShowDialogResult.uiResultString = String.Empty;
                return asyncShowDialogResult;
            }
            asyncShowDialogResult.uiResultString = String.Empty;
            return asyncShowDialogResult;
        }

        /// <summary>
        /// Same Invoke pattern: a null return becomes Cancel with an empty string.
        /// </summary>
        private UIAction.UIActionResult ShowAskMatlabSupportDialog(out string uiResultString, object args)
        {
            object o = BackgroundWindow.backgroundForm.Invoke(new AsyncShowDialogWithArgsDelegate(AsyncShowAskMatlabSupportDialog), new object[] { args });
            if (o != null)
            {
                var result = o as AsyncShowDialogResult;
                uiResultString = result.uiResultString;
                return result.uiActionResult;
            }
            else
            {
                Log.Logger.Error("AsyncShowAskSimKernelServerDialog returned null.");
                uiResultString = string.Empty;
                return UIAction.UIActionResult.Cancel;
            }
        }

        /// <summary>
        /// After the page returns Next, this rebuilds _BsMatlabSets as the MATLAB installations
        /// found to be integrated with the target directory. The preferred-MATLAB page splits that
        /// list later.
        /// </summary>
        private AsyncShowDialogResult AsyncShowAskMatlabSupportDialog(object[] args)
        {
            AsyncShowDialogResult asyncShowDialogResult = new AsyncShowDialogResult();

            // The dialog is constructed even in NoGui mode, where it is never shown.
            TornetecAskMatlabVersionsDialog tornetecAskMatlabVersionsDialog = new TornetecAskMatlabVersionsDialog();

            if (!CmdLineOptions.ClOptions.NoGui)
            {
                asyncShowDialogResult.uiActionResult = UIAction.ShowUIDialogWithStdSize(tornetecAskMatlabVersionsDialog, BackgroundWindow.backgroundForm);

                // Integration is checked against DSTARGETDIR as it stands when the dialog returns.
                String targetDir = Globals.Properties.GetProperty("DSTARGETDIR");
                Log.Logger.Info("installationsetRoot is: {0}", targetDir);

                if (UIAction.UIActionResult.Next == asyncShowDialogResult.uiActionResult)
                {
                    StringBuilder matlabVersionsInstallationSetsBuilder = new StringBuilder();
                    // The list starts with ';' and each entry is followed by one. Integrated
                    // installations "X" and "Y" give ";X;Y;", and none gives just ";".
                    matlabVersionsInstallationSetsBuilder.Append(";");
                    // Installations come filtered by PlatformFilterMatlab, and empty names are
                    // skipped below.
                    IList<string> ml = Globals.MATLABStore.matlabIntegrationInfo.GetMatlabInstallations(Globals.MATLABStore.PlatformFilterMatlab);
                    foreach (string matlabVersionInstallationSet in ml)
                    {
                        if (!String.IsNullOrEmpty(matlabVersionInstallationSet))
                        {
                            Log.Logger.Info("matlabIntegrationInfo.MatlabInstallations contains: {0}", matlabVersionInstallationSet);
                            // If checking one installation throws, the error is logged and that
                            // installation is left out, so the scan continues with the rest.
                            try
                            {
                                if (Globals.MATLABStore.matlabIntegrationInfo.IsIntegrated(targetDir, matlabVersionInstallationSet))
                                {
                                    Log.Logger.Info("IsIntegrated contains: for installationsetRoot {0}: {1}", targetDir, matlabVersionInstallationSet);
                                    matlabVersionsInstallationSetsBuilder.Append(matlabVersionInstallationSet);
                                    matlabVersionsInstallationSetsBuilder.Append(";");
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.Logger.Warn("Not a valid MATLAB installation: instRoot: \"{0}\", mlSet2: \"{1}\"", targetDir, matlabVersionInstallationSet);
                                Log.Logger.Warn("Message: {0}", ex.Message);
                            }
                        }
                    }

                    asyncShowDialogResult.uiResultString = String.Format("{0} {1}=\"{2}\"", "SetProperty", "_BsMatlabSets",
                        matlabVersionsInstallationSetsBuilder.ToString());
                    // Only Next rewrites the set list; Back or Cancel leave the previous
                    // _BsMatlabSets in place.
                    Globals.Properties.AddProperty("_BsMatlabSets", matlabVersionsInstallationSetsBuilder.ToString());
                }
            }
            else
            {
                // In NoGui mode, _BsMatlabSets is left unchanged and the page reports Next.
                asyncShowDialogResult.uiActionResult = UIAction.UIActionResult.Next;
                asyncShowDialogResult.uiResultString = String.Empty;
            }

            LastDlgResult = asyncShowDialogResult;
            return asyncShowDialogResult;
        }

        /// <summary>
        /// Same Invoke pattern: a null return becomes Cancel with an empty string.
        /// </summary>
        private UIAction.UIActionResult ShowAskSDCompilerPathEditor(out string uiResultString, object args)
        {
            object o = BackgroundWindow.backgroundForm.Invoke(new AsyncShowDialogWithArgsDelegate(AsyncShowAskSDCompilerPathEditor), new object[] { args });
            if (o != null)
            {
                var result = o as AsyncShowDialogResult;
                uiResultString = result.uiResultString;
                return result.uiActionResult;
            }
            else
            {
                Log.Logger.Error("AsyncShowAskSimKernelServerDialog returned null.");
                uiResultString = string.Empty;
                return UIAction.UIActionResult.Cancel;
            }
        }

        /// <summary>
        /// Asks whether to launch the SD compiler path editor and records the answer as "1" or "0"
        /// in _BsLaunchExternalProgram. NoGui always stores "0".
        /// </summary>
        private AsyncShowDialogResult AsyncShowAskSDCompilerPathEditor(object[] args)
        {
            AsyncShowDialogResult asyncShowDialogResult = new AsyncShowDialogResult();

            if (!CmdLineOptions.ClOptions.NoGui)
            {                
                AskRunExternalProgamDialog askRunExternalProgamDialog = new AskRunExternalProgamDialog();
                askRunExternalProgamDialog.lblHeaderText.Text = Resources.UIAction_AskRunExternalProgamDialog_HeaderText;
                askRunExternalProgamDialog.lblHeaderTitle.Text = Resources.UIAction_AskRunExternalProgamDialog_SD_HeaderTitle;
                askRunExternalProgamDialog.checkBoxStartPrgram.Text = Resources.UIAction_AskRunExternalProgamDialog_SD_CheckboxText;
                askRunExternalProgamDialog.lblDescription.Text = Resources.UIAction_SDCompilerPathEditor_Text;                

                // The old value is read before record mode can overwrite the property, so the
                // checkbox default reflects the value from before this visit.
                string launchExternalProgram = Globals.Properties.GetProperty("_BsLaunchExternalProgram");
                // A non-empty SaveFileName switches the texts to record-mode wording and sets the
                // property to "0". The checkbox still starts from the value read above.
                if (CmdLineOptions.ClOptions.SaveFileName.Length != 0)
                {
                    Globals.Properties.AddProperty("_BsLaunchExternalProgram", "0");
                    askRunExternalProgamDialog.lblDescription.Text = Resources.UIAction_SDCompilerPathEditor_RecordMode_Text;
                    askRunExternalProgamDialog.checkBoxStartPrgram.Text = Resources.UIAction_AskRunExternalProgamDialog_RecordMode_SD_CheckboxText;
                }

                // The box is checked unless the value read is exactly "0"; unset, empty or any
                // other value leaves it checked.
                askRunExternalProgamDialog.checkBoxStartPrgram.Checked = true;
                if (!String.IsNullOrEmpty(launchExternalProgram) && launchExternalProgram.Equals("0"))
                {
                    askRunExternalProgamDialog.checkBoxStartPrgram.Checked = false;
                }

                asyncShowDialogResult.uiActionResult = UIAction.ShowUIDialogWithStdSize(askRunExternalProgamDialog, BackgroundWindow.backgroundForm);
                // Only Next stores the choice. Back or Cancel leave the property as it was, apart
                // from the record-mode reset above.
                if (UIAction.UIActionResult.Next == asyncShowDialogResult.uiActionResult)
                {
                    if (askRunExternalProgamDialog.checkBoxStartPrgram.Checked)
                    {
                        Globals.Properties.AddProperty("_BsLaunchExternalProgram", "1");
                    }
                    else
                    {
                        Globals.Properties.AddProperty("_BsLaunchExternalProgram", "0");
                    }
                }                              
            }
            else
            {
                asyncShowDialogResult.uiActionResult = UIAction.UIActionResult.Next;
                asyncShowDialogResult.uiResultString = String.Empty;
                Globals.Properties.AddProperty("_BsLaunchExternalProgram", "0");
            }
            LastDlgResult = asyncShowDialogResult;
            return asyncShowDialogResult;
        }

        /// <summary>
        /// Same Invoke pattern: a null return becomes Cancel with an empty string.
        /// </summary>
        private UIAction.UIActionResult ShowAskMatlabVersionsDialog(out string uiResultString, object args)
        {
            object o = BackgroundWindow.backgroundForm.Invoke(new AsyncShowDialogWithArgsDelegate(AsyncShowAskMatlabVersionsDialog), new object[] { args });
            if (o != null)
            {
                var result = o as AsyncShowDialogResult;
                uiResultString = result.uiResultString;
                return result.uiActionResult;
            }
            else
            {
                Log.Logger.Error("AsyncShowAskMatlabVersionsDialog returned null.");
                uiResultString = string.Empty;
                return UIAction.UIActionResult.Cancel;
            }
        }

        /// <summary>
        /// Shows the MATLAB versions page without touching any property here, while NoGui answers
        /// Next. Both paths update LastDlgResult.
        /// </summary>
        private AsyncShowDialogResult AsyncShowAskMatlabVersionsDialog(object[] args)
        {
            
            AsyncShowDialogResult asyncShowDialogResult = new AsyncShowDialogResult();

            AskMatlabVersionsDialog askMatlabVersionsDialog = new AskMatlabVersionsDialog();

            if (!CmdLineOptions.ClOptions.NoGui)
            {
                asyncShowDialogResult.uiActionResult = UIAction.ShowUIDialogWithStdSize(askMatlabVersionsDialog, BackgroundWindow.backgroundForm);
            }
            else
            {
                asyncShowDialogResult.uiActionResult = UIAction.UIActionResult.Next;
                asyncShowDialogResult.uiResultString = String.Empty;
            }

            LastDlgResult = asyncShowDialogResult;
            return asyncShowDialogResult;
        }

        //-------------------------------- TL 9 Support ---------------------------------        
       
        private UIAction.UIActionResult ShowAskInstallGCCCompiler(out string uiResultString, object args)
        {
            // The wrapper ignores the Async method's result string and reports the INSTALL_GCC
            // property as it stands after the page, as "SetProperty INSTALL_GCC=\"<value>\"".
            object o = BackgroundWindow.backgroundForm.Invoke(new AsyncShowDialogWithArgsDelegate(AsyncShowAskInstallGCCCompiler), new object[] { args });
            if (o != null)
            {
                var result = o as AsyncShowDialogResult;
                uiResultString = String.Format("{0} {1}=\"{2}\"", "SetProperty", "INSTALL_GCC",
                    Globals.Properties.GetProperty("INSTALL_GCC"));
                return result.uiActionResult;
            }
            else
            {
                Log.Logger.Error("AsyncShowAskInstallGCCCompiler returned null.");
                uiResultString = string.Empty;
                return UIAction.UIActionResult.Cancel;
            }
        }

        /// <summary>
        /// Asks whether to install the GCC compiler, using fixed English texts rather than resource
        /// strings.
        /// </summary>
        private AsyncShowDialogResult AsyncShowAskInstallGCCCompiler(object[] args)
        {
            AsyncShowDialogResult asyncShowDialogResult = new AsyncShowDialogResult();
            AskRunExternalProgamDialog askRunExternalProgamDialog = new AskRunExternalProgamDialog();
            askRunExternalProgamDialog.lblHeaderTitle.Text = "Compiler GNU GCC 4.8";
            askRunExternalProgamDialog.lblHeaderText.Text = "Select whether to install this compiler";
            askRunExternalProgamDialog.checkBoxStartPrgram.Text = "Install compiler GNU GCC 4.8.";
            askRunExternalProgamDialog.lblDescription.Text = "The GNU GCC 4.8 compiler compiles C code.";

            string installGCC = Globals.Properties.GetProperty("INSTALL_GCC");
            askRunExternalProgamDialog.checkBoxStartPrgram.Checked = true;
            // The box starts checked unless INSTALL_GCC is exactly "0", so an unset property
            // defaults to installing.
            if (!String.IsNullOrEmpty(installGCC) && installGCC.Equals("0"))
            {
                askRunExternalProgamDialog.checkBoxStartPrgram.Checked = false;
            }

            if (!CmdLineOptions.ClOptions.NoGui)
            {
                asyncShowDialogResult.uiActionResult = UIAction.ShowUIDialogWithStdSize(askRunExternalProgamDialog, BackgroundWindow.backgroundForm);
            }
            else
            {
                // NoGui returns Next without writing INSTALL_GCC, so the wrapper reports whatever
                // value the property already had.
                asyncShowDialogResult.uiActionResult = UIAction.UIActionResult.Next;
                asyncShowDialogResult.uiResultString = String.Empty;
                LastDlgResult = asyncShowDialogResult;
                return asyncShowDialogResult;
            }

            // Only Next writes "1" or "0"; Back or Cancel keep the earlier value.
            if (UIAction.UIActionResult.Next == asyncShowDialogResult.uiActionResult)
            {
                if (askRunExternalProgamDialog.checkBoxStartPrgram.Checked)
                {
                    Globals.Properties.AddProperty("INSTALL_GCC", "1");
                }
                else
                {
                    Globals.Properties.AddProperty("INSTALL_GCC", "0");
                }
            }

            LastDlgResult = asyncShowDialogResult;
            return asyncShowDialogResult;
        }

        /// <summary>
        /// Same Invoke pattern: a null return becomes Cancel with an empty string.
        /// </summary>
        private UIAction.UIActionResult ShowAskTLPreferencesEditor(out string uiResultString, object args)
        {
            object o = BackgroundWindow.backgroundForm.Invoke(new AsyncShowDialogWithArgsDelegate(AsyncShowAskTLPreferencesEditor), new object[] { args });
            if (o != null)
            {
                var result = o as AsyncShowDialogResult;
                uiResultString = result.uiResultString;
                return result.uiActionResult;
            }
            else
            {
                Log.Logger.Error("AsyncShowAskTLPreferencesEditor returned null.");
                uiResultString = string.Empty;
                return UIAction.UIActionResult.Cancel;
            }
        }

        /// <summary>
        /// Asks whether to launch the TL preferences editor and stores the answer in the same
        /// _BsLaunchExternalProgram property that the SD editor page uses.
        /// </summary>
        private AsyncShowDialogResult AsyncShowAskTLPreferencesEditor(object[] args)
        {
            AsyncShowDialogResult asyncShowDialogResult = new AsyncShowDialogResult();

            if (!CmdLineOptions.ClOptions.NoGui)
            {
                AskRunExternalProgamDialog askRunExternalProgamDialog = new AskRunExternalProgamDialog();
                askRunExternalProgamDialog.lblHeaderText.Text = Resources.UIAction_AskRunExternalProgamDialog_HeaderText;
                askRunExternalProgamDialog.lblHeaderTitle.Text = Resources.UIAction_AskRunExternalProgamDialog_TL_HeaderTitle;
                askRunExternalProgamDialog.checkBoxStartPrgram.Text = Resources.UIAction_AskRunExternalProgamDialog_TL_CheckboxText;
                askRunExternalProgamDialog.lblDescription.Text = Resources.UIAction_TLCompilerPathEditor_Text;
                if (CmdLineOptions.ClOptions.SaveFileName.Length != 0)
                {
                    Globals.Properties.AddProperty("_BsLaunchExternalProgram", "0");
                    askRunExternalProgamDialog.lblDescription.Text = Resources.UIAction_TLCompilerPathEditor_RecordMode_Text;
                    askRunExternalProgamDialog.checkBoxStartPrgram.Text = Resources.UIAction_AskRunExternalProgamDialog_TL_RecordMode_CheckboxText;
                }

                // Unlike the SD editor page, the box starts checked only when the property is
                // exactly "1", so an unset property leaves it unchecked. In record mode the
                // property was just set to "0", so the box always starts unchecked there.
                askRunExternalProgamDialog.checkBoxStartPrgram.Checked = ("1" == Globals.Properties.GetProperty("_BsLaunchExternalProgram"));
                asyncShowDialogResult.uiActionResult = UIAction.ShowUIDialogWithStdSize(askRunExternalProgamDialog, BackgroundWindow.backgroundForm);
                // Only Next stores the choice; Back or Cancel leave the property as it was, apart
                // from the record-mode reset.
                if (UIAction.UIActionResult.Next == asyncShowDialogResult.uiActionResult)
                {
                    if (askRunExternalProgamDialog.checkBoxStartPrgram.Checked)
                    {
                        Globals.Properties.AddProperty("_BsLaunchExternalProgram", "1");
                    }
                    else
                    {
                        Globals.Properties.AddProperty("_BsLaunchExternalProgram", "0");
                    }
                }
            }
            else
            {
                asyncShowDialogResult.uiActionResult = UIAction.UIActionResult.Next;
                asyncShowDialogResult.uiResultString = String.Empty;
                // NoGui stores "0", so no external program is launched in unattended runs.
                Globals.Properties.AddProperty("_BsLaunchExternalProgram", "0");
            }
            LastDlgResult = asyncShowDialogResult;
            return asyncShowDialogResult;
        }        
    }
}
