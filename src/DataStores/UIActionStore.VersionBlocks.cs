/*
 * Runs installer pre-checks that each return Next to let setup continue or Cancel to stop it. The
 * checks look at the registry, at the first MSI file in the folder named by the MsiSearchPath
 * property, and at installed product versions. Each Show method decides on the calling thread and
 * shows its message through BackgroundWindow.backgroundForm.Invoke, which runs a paired AsyncShow
 * method on the form's thread and waits for it to return. Every AsyncShow method skips its message
 * box when the NoGui command-line option is set, stores its result in the shared LastDlgResult
 * field and returns it. The version checks block on an equal or newer installed version and ask
 * the user when an older one is found; if the user agrees, they set the global IsUpdate property
 * to "1".
 */
using System;
using System.Windows.Forms;
using System.IO;
using Microsoft.Win32;

using torneTec.SetupGen.Helpers.Logging;
using torneTec.SetupGen.Bootstrapper.CommandLineOptions;
using torneTec.SetupGen.Bootstrapper.UserInterface.Forms.Resources;
using torneTec.SetupGen.Bootstrapper.UserInterface;
using torneTec.SetupGen.Bootstrapper.InternalBSFunctions;
using torneTec.SetupGen.PackageDB;
using System.IO.Compression;

namespace torneTec.SetupGen.Bootstrapper.DataStores
{
    /// <summary>
    /// Data store for user interface actions.
    /// </summary>
    public partial class UIActionStore
    {
        /// <summary>
        /// Shows a message informing, that this set is not active
        /// </summary>
        /// <param name="args">empty</param>
        /// <returns>Result of this action</returns>
        private UIAction.UIActionResult ShowBlockInactiveRCPHILModify(out string uiResultString, object args)
        {
            // The target directory is read before the registry walk. Setup continues only if it
            // matches the registry-derived root, ignoring case.
            String dsTargetDir = PropertyStore.GlobalProperties.GetProperty("DSTARGETDIR");

            // Starts empty, so any early exit from the registry walk leaves a value that cannot
            // match a non-empty target directory.
            String torneTecRoot = string.Empty;

            try
            {
                RegistryKey regKey = Registry.LocalMachine;
                // The active set is found through three registry levels. The root key names the
                // ActiveVersion. That version's subkey names the ActiveSet. The set's subkey holds
                // torneTecPath. A missing key or value at any level leaves torneTecRoot empty.
                regKey = Registry.LocalMachine.OpenSubKey(@"Software\torneTec\torneTec Master Setup", false);
                if (regKey != null)
                {
                    Object tmpActiveVersion = regKey.GetValue("ActiveVersion");
                    if (tmpActiveVersion != null)
                    {
                        // Before each deeper level is opened, the key for the previous level is
                        // closed. Each path is rebuilt in full from HKLM instead of being opened
                        // relative to the key already open.
                        regKey.Close();
                        regKey = Registry.LocalMachine.OpenSubKey(@"Software\torneTec\torneTec Master Setup\" + tmpActiveVersion.ToString(), false);
                        if (regKey != null)
                        {
                            Object tmpActiveSet = regKey.GetValue("ActiveSet");
                            if (tmpActiveSet != null)
                            {
                                regKey.Close();
                                regKey = Registry.LocalMachine.OpenSubKey(@"Software\torneTec\torneTec Master Setup\" + tmpActiveVersion.ToString() + @"\" + tmpActiveSet.ToString(), false);
                                if (regKey != null)
                                {
                                    // Only this innermost value fills torneTecRoot. The trace
                                    // lines run only when all three levels were found.
                                    Object tmpdSPACERoot = regKey.GetValue("torneTecPath");
                                    if (tmpdSPACERoot != null)
                                    {
                                        torneTecRoot = tmpdSPACERoot.ToString();

                                        Log.Logger.Trace("ActiveVersion: " + tmpActiveVersion.ToString());
                                        Log.Logger.Trace("ActiveSet: " + tmpActiveSet.ToString());
                                        Log.Logger.Trace("torneTecRoot: " + torneTecRoot);
                                    }
                                }
                            }
                        }
                    }
                }

                // A path found in the registry is still rejected if that directory is not on disk.
                // For example, a value that points at a deleted folder is cleared to empty here,
                // so the comparison below fails and the block dialog is shown.
                if (torneTecRoot == null || Directory.Exists(torneTecRoot) == false)
                {
                    Log.Logger.Trace("torneTecRoot does not exist.");
                    torneTecRoot = string.Empty;
                }
            }
            catch (Exception exc)
            {
                // Registry or file system errors are only traced. torneTecRoot then keeps whatever
                // value it had when the error was thrown, and the comparison still runs.
                Log.Logger.Trace(exc.Message);
            }

            // The out parameter is assigned before the only two returns, as C# requires on every
            // path.
            uiResultString = string.Empty;

            // Ordinal case-insensitive comparison with no path normalization. For example,
            // "C:\Tools\Set" and "c:\tools\set" match and give Next, but "C:\Tools\Set\" against
            // "C:\Tools\Set" differs by the trailing backslash, so the dialog is shown and the
            // method returns Cancel.
            if (!dsTargetDir.Equals(torneTecRoot, StringComparison.OrdinalIgnoreCase))
            {
                // Control.Invoke runs the dialog method on the thread that owns the background
                // form and blocks until it returns. args is typed object, so it is passed as the
                // single argument, and the dialog method receives that same object[].
                BackgroundWindow.backgroundForm.Invoke((AsyncShowDialogWithArgsDelegate)this.AsyncShowBlockInactiveRCPHILModify, args);

                Log.Logger.Error("AsyncShowBlockInactiveRCPHILModify returned null.");

                // A mismatch always cancels. The object returned by the dialog is not inspected.
                return UIAction.UIActionResult.Cancel;
            }

            return UIAction.UIActionResult.Next;

        }

        /// <summary>
        /// Asynchronously shows a message informing, that this set is not active
        /// </summary>
        /// <param name="args">more arguments</param>
        /// <returns>last dialog result.</returns>
        private AsyncShowDialogResult AsyncShowBlockInactiveRCPHILModify(object[] args)
        {
            // The message box only offers OK, so nothing in showResult is changed after it is
            // constructed.
            AsyncShowDialogResult showResult = new AsyncShowDialogResult();

            // With NoGui the box is skipped, but the result is still stored and returned. The
            // caller's Cancel path therefore runs the same way in silent mode.
            if (!CmdLineOptions.ClOptions.NoGui)
            {
                MessageBox.Show(BackgroundWindow.backgroundForm,
                                string.Format("This torneTec set is not active." + "\n\n" +
                                "Please use the torneTec Installation Manager to activate this set before executing this setup."),

                                Resources.Title_TornetecSetup,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
            }

            // LastDlgResult is class state that every dialog method in this file overwrites just
            // before returning.
            LastDlgResult = showResult;

            return showResult;
        }

        /// <summary>
        /// Shows a message informing, that this VEOS version is already installed
        /// </summary>
        /// <param name="args">product info and installation entry, separated by ';'</param>
        /// <returns>Result of this action</returns>
        private UIAction.UIActionResult ShowBlockVEOSVersionAlreadyInstalled(out string uiResultString, object args)
        {
            // Set first so that every return, including the early Cancel for bad arguments, leaves
            // the out value assigned.
            uiResultString = string.Empty;

            // args must be an object[] whose first element is a string of the form info;entry. For
            // example, "Product 2.0;EntryA" gives veosInfo "Product 2.0" and uninstallEntry
            // "EntryA". A different shape throws here, outside the try below.
            string[] tokens = ((string)((object[])args)[0]).Split(';');

            // Exactly two tokens are required. "A;B;C" yields three and a string with no ';'
            // yields one; both return Cancel after a trace line, with no dialog.
            if(tokens.Length != 2)
            {
                Log.Logger.Trace("Wrong number of arguments!");

                return UIAction.UIActionResult.Cancel;
            }

            string veosInfo = tokens[0];
            string uninstallEntry = tokens[1];

            try
            {
                // The check is whether a subkey named by the entry exists under the installation
                // instances key. None of its values are read.
                RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\torneTec\InstallationInformation\InstallationInstances\" + uninstallEntry);
                if(key != null)
                {
                    key.Close();

                    Log.Logger.Trace("{0} is already installed!", veosInfo);

                    // The user is told before Cancel is returned. The dialog's result does not
                    // change the outcome.
                    BackgroundWindow.backgroundForm.Invoke((AsyncShowDialogWithArgsDelegate)this.AsyncShowBlockVEOSVersionAlreadyInstalled, args);
                    return UIAction.UIActionResult.Cancel;
                }
            }
            catch
            { }

            // Reached when the subkey is absent, and also when opening it threw, because the empty
            // catch above swallows the error. A registry failure therefore lets setup continue the
            // same way as an uninstalled product.
            return UIAction.UIActionResult.Next;
        }

        /// <summary>
        /// Shows a message informing, that this VEOS version is already installed
        /// </summary>
        /// <param name="args">more arguments</param>
        /// <returns>last dialog result.</returns>
        private AsyncShowDialogResult AsyncShowBlockVEOSVersionAlreadyInstalled(object[] args)
        {
            // Splits the same first argument again and relies on the caller having already checked
            // that it has exactly two tokens. Only the first token appears in the message.
            string veosInfo         = ((string) args[0]).Split(';')[0];            
            string uninstallEntry   = ((string) args[0]).Split(';')[1];

            AsyncShowDialogResult showResult = new AsyncShowDialogResult();

            if (!CmdLineOptions.ClOptions.NoGui)
            {
                MessageBox.Show(BackgroundWindow.backgroundForm,
                                string.Format("{0} is already installed." + "\n\n" +
                                "Setup will abort now.", veosInfo),
                                Resources.Title_TornetecSetup,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
            }

            // Stored as the most recent dialog outcome, even though the box only offers OK.
            LastDlgResult = showResult;

            return showResult;
        }

        /// <summary>
        /// Shows a message informing, that a newer DCI-GSI Configuration version is already installed
        /// </summary>
        /// <param name="args">empty</param>
        /// <returns>Result of this action</returns>
        private UIAction.UIActionResult ShowBlockNewerDCIGSIInstalled(out string uiResultString, object args)
        {
            // Assigned up front because the method has several return paths, including the early
            // Cancel when no MSI file is found.
            uiResultString = string.Empty;

            string versionCompStr = string.Empty;

            // Only the top level of this folder is searched for *.msi files. Subfolders are
            // ignored.
            string msiSearchPath = PropertyStore.GlobalProperties.GetProperty("MsiSearchPath");
            String[] msiInPath = Directory.GetFiles(msiSearchPath, "*.msi", SearchOption.TopDirectoryOnly);

            // Without a package there is no candidate version to compare. The check cancels with
            // an error log and no dialog.
            if (msiInPath.Length < 1)
            {
                Log.Logger.Error("No MSI file found in: <{0}>. Action will not be executed.", msiSearchPath);

                return UIAction.UIActionResult.Cancel;
            }
            
            // When several MSI files are present, whichever one Directory.GetFiles lists first is
            // used as the candidate.
            String msiFilePath = msiInPath[0];
            // The ProductVersion property of that MSI file is the version being installed, and it
            // is compared below with the installed one.
            String msiProductVersion = InternalMSIHelper.GetMsiProductVersionProperty(msiFilePath);

            Log.Logger.Trace("ProductVersion: {0}", msiProductVersion);

            try
            {
                // The installed version comes from a fixed registry key. If the key or its Version
                // value is missing, the dereference throws inside this try, and the empty catch
                // leaves versionCompStr empty.
                RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\torneTec\DCIGSIConfigurationPackage");
                versionCompStr = key.GetValue("Version").ToString();
                key.Close();

                Log.Logger.Trace("versionCompStr: {0}", versionCompStr);
            }
            catch
            { }


            // An empty string means no installed version was found. The comparison is skipped and
            // the method returns Next without a dialog.
            if (string.IsNullOrEmpty(versionCompStr) == false)
            {
                // System.Version compares numeric components in order, not text. So "2.10.0" is
                // greater than "2.9.1", and "1.2" is less than "1.2.0" because an undefined build
                // part counts as lower. Both strings are parsed here, outside the try, so an
                // unparsable string throws.
                Version msiVersion = new Version(msiProductVersion);
                Version versionComp = new Version(versionCompStr);


                // A negative result means the installed version is newer than the package. Setup
                // is blocked and cancelled.
                if (msiVersion.CompareTo(versionComp) < 0)
                {
                    BackgroundWindow.backgroundForm.Invoke((AsyncShowDialogWithArgsDelegate)this.AsyncShowBlockNewerDCIGSIInstalled, args);

                    Log.Logger.Trace("A newer version of torneTec DCI-GSI Configuration Package is already installed.");

                    return UIAction.UIActionResult.Cancel;
                }
                else if (msiVersion.CompareTo(versionComp) > 0)
                {
                    // Invoke returns the dialog method's return value as object. It is cast back
                    // to AsyncShowDialogResult to read the user's choice.
                    object dialogResult = BackgroundWindow.backgroundForm.Invoke((AsyncShowDialogWithArgsDelegate)this.AsyncShowWarningOlderDCIGSIInstalled, args);

                    // Cancel from the question dialog ends setup here, with no property change.
                    if (((AsyncShowDialogResult)dialogResult).uiActionResult == UIAction.UIActionResult.Cancel)
                    {
                        Log.Logger.Trace("An older version of torneTec DCI-GSI Configuration Package is already installed. User canceled update.");
                        return UIAction.UIActionResult.Cancel;

                    }
                    else if (((AsyncShowDialogResult)dialogResult).uiActionResult == UIAction.UIActionResult.Next)
                    {
                        Log.Logger.Trace("An older version of torneTec DCI-GSI Configuration Package is already installed. User wants to update.");
                        // IsUpdate is set only after an explicit OK, so later steps can treat this
                        // run as an update of the older installation.
                        PropertyStore.GlobalProperties.AddProperty("IsUpdate", "1");

                        return UIAction.UIActionResult.Next;
                    }
                }
                else
                {
                    // Equal versions, such as "3.0.1" against "3.0.1", are blocked the same way as
                    // a newer installed version: the user is told and setup is cancelled.
                    BackgroundWindow.backgroundForm.Invoke((AsyncShowDialogWithArgsDelegate)this.AsyncShowBlockSameDCIGSIInstalled, args);
                    Log.Logger.Trace("Same version of torneTec DCI-GSI Configuration Package is already installed.");

                    return UIAction.UIActionResult.Cancel;
                }
            }

            // Reached when no installed version was found. It is also reached when the question
            // dialog's result was neither Cancel nor Next, because neither branch above is taken;
            // in that case IsUpdate is not set.
            return UIAction.UIActionResult.Next;
        }

        /// <summary>
        /// Asynchronously shows a message informing, that a newer version is already installed
        /// </summary>
        /// <param name="args">more arguments</param>
        /// <returns>last dialog result.</returns>
        private AsyncShowDialogResult AsyncShowBlockNewerDCIGSIInstalled(object[] args)
        {
            // Constructed and returned as is. An OK-only message cannot change the result.
            AsyncShowDialogResult showResult = new AsyncShowDialogResult();

            // In NoGui mode the caller still receives this result and still returns Cancel.
            if (!CmdLineOptions.ClOptions.NoGui)
            {
                MessageBox.Show(BackgroundWindow.backgroundForm,
                                string.Format("A newer version of torneTec DCI-GSI Configuration Package is already installed." + "\n\n" +
                                "Setup will abort now."),

                                Resources.Title_TornetecSetup,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
            }

            // Overwrites the shared last-dialog state, as each dialog method here does.
            LastDlgResult = showResult;

            return showResult;
        }

        /// <summary>
        /// Asynchronously shows a message informing, that the same version is already installed
        /// </summary>
        /// <param name="args">more arguments</param>
        /// <returns>last dialog result.</returns>
        private AsyncShowDialogResult AsyncShowBlockSameDCIGSIInstalled(object[] args)
        {
            // Plain notification object; the caller cancels whatever it contains.
            AsyncShowDialogResult showResult = new AsyncShowDialogResult();

            if (!CmdLineOptions.ClOptions.NoGui)
            {
                // Shown for the equal-version case. It reuses the title resource used by every
                // message box in this file.
                MessageBox.Show(BackgroundWindow.backgroundForm,
                                string.Format("torneTec DCI-GSI Configuration Package is already installed." + "\n\n" +
                                "Setup will abort now."),

                                Resources.Title_TornetecSetup,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
            }

            // Recorded as the latest dialog result before returning to the blocked Invoke call.
            LastDlgResult = showResult;

            return showResult;
        }

        /// <summary>
        /// Asynchronously shows a question, if older version of torneTec DCI-GSI Configuration Package wants to be updated
        /// </summary>
        /// <param name="args">more arguments</param>
        /// <returns>last dialog result.</returns>
        private AsyncShowDialogResult AsyncShowWarningOlderDCIGSIInstalled(object[] args)
        {
            // uiActionResult is changed below only when a message box is actually shown.
            AsyncShowDialogResult showResult = new AsyncShowDialogResult();

            if (!CmdLineOptions.ClOptions.NoGui)
            {
                // Cancel is the default button (Button2), so pressing Enter without choosing
                // declines the update.
                DialogResult yesNoResult = MessageBox.Show(BackgroundWindow.backgroundForm,
                                string.Format("An older version of torneTec DCI-GSI Configuration Package is already installed." + "\n\n" +
                                "Click OK to update the DCI-GSI Configuration Package or Cancel to exit."),

                                Resources.Title_TornetecSetup, 
                                MessageBoxButtons.OKCancel,
                                MessageBoxIcon.Information,
                                MessageBoxDefaultButton.Button2);

                // OK maps to Next and Cancel to Cancel; the caller turns Next into an update run.
                // In NoGui mode neither assignment runs, and the field keeps the value set by the
                // constructor.
                if (yesNoResult == DialogResult.OK)
                {
                    showResult.uiActionResult = UIAction.UIActionResult.Next;
                }
                else if (yesNoResult == DialogResult.Cancel)
                {
                    showResult.uiActionResult = UIAction.UIActionResult.Cancel;
                }
            }

            // The returned object and LastDlgResult are the same instance.
            LastDlgResult = showResult;

            return showResult;
        }

        /// <summary>
        /// Shows a message informing, that a newer torneTec Firmware Manager version is already installed
        /// </summary>
        /// <param name="args">empty</param>
        /// <returns>Result of this action</returns>
        private UIAction.UIActionResult ShowBlockNewerFirmwareManagerInstalled(out string uiResultString, object args)
        {
            // Assigned first because the method has several early returns.
            uiResultString = string.Empty;

            string versionCompStr = string.Empty;

            // Same package lookup as the DCI-GSI check: top-level *.msi files in the MsiSearchPath
            // folder.
            string msiSearchPath = PropertyStore.GlobalProperties.GetProperty("MsiSearchPath");
            String[] msiInPath = Directory.GetFiles(msiSearchPath, "*.msi", SearchOption.TopDirectoryOnly);

            // No package found means there is nothing to compare, so the check cancels without a
            // dialog.
            if (msiInPath.Length < 1)
            {
                Log.Logger.Error("No MSI file found in: <{0}>. Action will not be executed.", msiSearchPath);

                return UIAction.UIActionResult.Cancel;
            }

            // The first file returned is the one whose version is checked.
            String msiFilePath = msiInPath[0];
            // The candidate version is read from the MSI's ProductVersion property.
            String msiProductVersion = InternalMSIHelper.GetMsiProductVersionProperty(msiFilePath);

            Log.Logger.Trace("ProductVersion: {0}", msiProductVersion);

            try
            {
                // Unlike the DCI-GSI check, the installed version is looked up by the product code
                // held in the global ProductCode property, not read from a fixed registry key. Any
                // failure of this lookup is swallowed, and the product is treated as not
                // installed.
                versionCompStr = InternalMSIHelper.GetInstalledProductVersion(PropertyStore.GlobalProperties.GetProperty("ProductCode"));
                Log.Logger.Trace("versionCompStr: {0}", versionCompStr);
            }
            catch
            { }


            // Only a non-empty installed version triggers any of the three outcomes below.
            // Otherwise the method returns Next.
            if (string.IsNullOrEmpty(versionCompStr) == false)
            {
                // Parsed outside the try, so a version string that System.Version cannot parse
                // throws out of this method.
                Version msiVersion = new Version(msiProductVersion);
                Version versionComp = new Version(versionCompStr);


                // Installed newer than the package: block and cancel.
                if (msiVersion.CompareTo(versionComp) < 0)
                {
                    BackgroundWindow.backgroundForm.Invoke((AsyncShowDialogWithArgsDelegate)this.AsyncShowBlockNewerFirmwareManagerInstalled, args);

                    Log.Logger.Trace("A newer version of torneTec Firmware Manager is already installed.");

                    return UIAction.UIActionResult.Cancel;
                }
                else if (msiVersion.CompareTo(versionComp) > 0)
                {
                    // Asks whether to update. The returned object is the dialog method's
                    // AsyncShowDialogResult.
                    object dialogResult = BackgroundWindow.backgroundForm.Invoke((AsyncShowDialogWithArgsDelegate)this.AsyncShowWarningOlderFirmwareManagerInstalled, args);

                    // The user declined the update, so setup stops.
                    if (((AsyncShowDialogResult)dialogResult).uiActionResult == UIAction.UIActionResult.Cancel)
                    {
                        Log.Logger.Trace("An older version of torneTec Firmware Manager is already installed. User canceled update.");
                        return UIAction.UIActionResult.Cancel;

                    }
                    else if (((AsyncShowDialogResult)dialogResult).uiActionResult == UIAction.UIActionResult.Next)
                    {
                        Log.Logger.Trace("An older version of torneTec Firmware Manager is already installed. User wants to update.");
                        // Marks the run as an update for later steps. This happens only on Next.
                        PropertyStore.GlobalProperties.AddProperty("IsUpdate", "1");

                        return UIAction.UIActionResult.Next;
                    }
                }
                else
                {
                    // Equal versions also cancel, after the same-version notice.
                    BackgroundWindow.backgroundForm.Invoke((AsyncShowDialogWithArgsDelegate)this.AsyncShowBlockSameFirmwareManagerInstalled, args);
                    Log.Logger.Trace("Same version of torneTec Firmware Manager is already installed.");

                    return UIAction.UIActionResult.Cancel;
                }
            }

            // Reached when nothing is installed, or when the question dialog returned a value
            // other than Cancel or Next.
            return UIAction.UIActionResult.Next;
        }

        /// <summary>
        /// Asynchronously shows a message informing, that a newer version is already installed
        /// </summary>
        /// <param name="args">more arguments</param>
        /// <returns>last dialog result.</returns>
        private AsyncShowDialogResult AsyncShowBlockNewerFirmwareManagerInstalled(object[] args)
        {
            // Result of a notification with only an OK button; the caller ignores its contents.
            AsyncShowDialogResult showResult = new AsyncShowDialogResult();

            // The message box is skipped in NoGui mode, but the result is still stored.
            if (!CmdLineOptions.ClOptions.NoGui)
            {
                MessageBox.Show(BackgroundWindow.backgroundForm,
                                string.Format("A newer version of torneTec Firmware Manager is already installed." + "\n\n" +
                                "Setup will abort now."),

                                Resources.Title_TornetecSetup,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
            }

            // Overwrites the shared last-dialog field.
            LastDlgResult = showResult;

            return showResult;
        }

        /// <summary>
        /// Asynchronously shows a message informing, that the same version is already installed
        /// </summary>
        /// <param name="args">more arguments</param>
        /// <returns>last dialog result.</returns>
        private AsyncShowDialogResult AsyncShowBlockSameFirmwareManagerInstalled(object[] args)
        {
            // Result object for the same-version notice; the caller cancels regardless of its
            // contents.
            AsyncShowDialogResult showResult = new AsyncShowDialogResult();

            // Suppressed in NoGui mode, like every dialog in this file.
            if (!CmdLineOptions.ClOptions.NoGui)
            {
                MessageBox.Show(BackgroundWindow.backgroundForm,
                                string.Format("torneTec Firmware Manager is already installed." + "\n\n" +
                                "Setup will abort now."),

                                Resources.Title_TornetecSetup,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
            }

            // Stored before returning through Invoke to the waiting caller.
            LastDlgResult = showResult;

            return showResult;
        }

        /// <summary>
        /// Asynchronously shows a question, if older version of torneTec Firmware Manager wants to be updated
        /// </summary>
        /// <param name="args">more arguments</param>
        /// <returns>last dialog result.</returns>
        private AsyncShowDialogResult AsyncShowWarningOlderFirmwareManagerInstalled(object[] args)
        {
            // Left as constructed unless a message box is shown and answered.
            AsyncShowDialogResult showResult = new AsyncShowDialogResult();

            if (!CmdLineOptions.ClOptions.NoGui)
            {
                // OK/Cancel question with Cancel as the default button.
                DialogResult yesNoResult = MessageBox.Show(BackgroundWindow.backgroundForm,
                                string.Format("An older version of torneTec Firmware Manager is already installed." + "\n\n" +
                                "Click OK to update the torneTec Firmware Manager or Cancel to exit."),

                                Resources.Title_TornetecSetup,
                                MessageBoxButtons.OKCancel,
                                MessageBoxIcon.Information,
                                MessageBoxDefaultButton.Button2);

                // OK becomes Next, which the caller turns into an update with IsUpdate set to "1".
                if (yesNoResult == DialogResult.OK)
                {
                    showResult.uiActionResult = UIAction.UIActionResult.Next;
                }
                else if (yesNoResult == DialogResult.Cancel)
                {
                    showResult.uiActionResult = UIAction.UIActionResult.Cancel;
                }
            }

            // Recorded whether or not a box was shown.
            LastDlgResult = showResult;

            return showResult;
        }

        /// <summary>
        /// Shows a message informing, that a newer torneTec CAN API version is already installed
        /// </summary>
        /// <param name="args">empty</param>
        /// <returns>Result of this action</returns>
        private UIAction.UIActionResult ShowBlockNewerCANAPIInstalled(out string uiResultString, object args)
        {
            // Assigned before the first possible return.
            uiResultString = string.Empty;

            string versionCompStr = string.Empty;

            // Same top-level *.msi search as the other version checks.
            string msiSearchPath = PropertyStore.GlobalProperties.GetProperty("MsiSearchPath");
            String[] msiInPath = Directory.GetFiles(msiSearchPath, "*.msi", SearchOption.TopDirectoryOnly);

            // Cancels with an error log when the folder holds no MSI file.
            if (msiInPath.Length < 1)
            {
                Log.Logger.Error("No MSI file found in: <{0}>. Action will not be executed.", msiSearchPath);

                return UIAction.UIActionResult.Cancel;
            }

            // The first listed package is the candidate.
            String msiFilePath = msiInPath[0];
            // The version to install is read from the package itself.
            String msiProductVersion = InternalMSIHelper.GetMsiProductVersionProperty(msiFilePath);

            Log.Logger.Trace("ProductVersion: {0}", msiProductVersion);

            try
            {
                // The installed version is resolved through the ProductCode global property.
                // Exceptions are swallowed, which is treated as not installed.
                versionCompStr = InternalMSIHelper.GetInstalledProductVersion(PropertyStore.GlobalProperties.GetProperty("ProductCode"));
                Log.Logger.Trace("versionCompStr: {0}", versionCompStr);
            }
            catch
            { }


            // An empty result skips the comparison and lets setup continue.
            if (string.IsNullOrEmpty(versionCompStr) == false)
            {
                // System.Version comparison is numeric per component. For example, "1.9" against
                // "1.10" makes the package older, so the update question is shown.
                Version msiVersion = new Version(msiProductVersion);
                Version versionComp = new Version(versionCompStr);


                // Installed CAN API is newer: block and cancel.
                if (msiVersion.CompareTo(versionComp) < 0)
                {
                    BackgroundWindow.backgroundForm.Invoke((AsyncShowDialogWithArgsDelegate)this.AsyncShowBlockNewerCANAPIInstalled, args);

                    Log.Logger.Trace("A newer version of torneTec CAN API is already installed.");

                    return UIAction.UIActionResult.Cancel;
                }
                else if (msiVersion.CompareTo(versionComp) > 0)
                {
                    // Installed CAN API is older: ask the user. Invoke blocks until the question
                    // is answered.
                    object dialogResult = BackgroundWindow.backgroundForm.Invoke((AsyncShowDialogWithArgsDelegate)this.AsyncShowWarningOlderCANAPIInstalled, args);

                    if (((AsyncShowDialogResult)dialogResult).uiActionResult == UIAction.UIActionResult.Cancel)
                    {
                        Log.Logger.Trace("An older version of torneTec CAN API is already installed. User canceled update.");
                        return UIAction.UIActionResult.Cancel;

                    }
                    else if (((AsyncShowDialogResult)dialogResult).uiActionResult == UIAction.UIActionResult.Next)
                    {
                        Log.Logger.Trace("An older version of torneTec CAN API is already installed. User wants to update.");
                        // The update flag is set only on the user's explicit OK.
                        PropertyStore.GlobalProperties.AddProperty("IsUpdate", "1");

                        return UIAction.UIActionResult.Next;
                    }
                }
                else
                {
                    // Same version: notify and cancel.
                    BackgroundWindow.backgroundForm.Invoke((AsyncShowDialogWithArgsDelegate)this.AsyncShowBlockSameCANAPIInstalled, args);
                    Log.Logger.Trace("Same version of torneTec CAN API is already installed.");

                    return UIAction.UIActionResult.Cancel;
                }
            }

            // No installed version, or a question result that matched neither Cancel nor Next.
            return UIAction.UIActionResult.Next;
        }

        /// <summary>
        /// Asynchronously shows a message informing, that a newer version is already installed
        /// </summary>
        /// <param name="args">more arguments</param>
        /// <returns>last dialog result.</returns>
        private AsyncShowDialogResult AsyncShowBlockNewerCANAPIInstalled(object[] args)
        {
            // The notification result is returned unchanged.
            AsyncShowDialogResult showResult = new AsyncShowDialogResult();

            if (!CmdLineOptions.ClOptions.NoGui)
            {
                MessageBox.Show(BackgroundWindow.backgroundForm,
                                string.Format("A newer version of torneTec CAN API is already installed." + "\n\n" +
                                "Setup will abort now."),

                                Resources.Title_TornetecSetup,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
            }

            // Overwrites LastDlgResult, as every dialog method here does.
            LastDlgResult = showResult;

            return showResult;
        }

        /// <summary>
        /// Asynchronously shows a message informing, that the same version is already installed
        /// </summary>
        /// <param name="args">more arguments</param>
        /// <returns>last dialog result.</returns>
        private AsyncShowDialogResult AsyncShowBlockSameCANAPIInstalled(object[] args)
        {
            // Same-version notice result; it carries no user choice.
            AsyncShowDialogResult showResult = new AsyncShowDialogResult();

            if (!CmdLineOptions.ClOptions.NoGui)
            {
                MessageBox.Show(BackgroundWindow.backgroundForm,
                                string.Format("torneTec CAN API is already installed." + "\n\n" +
                                "Setup will abort now."),

                                Resources.Title_TornetecSetup,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
            }

            // Stored before returning to the blocked caller.
            LastDlgResult = showResult;

            return showResult;
        }

        /// <summary>
        /// Asynchronously shows a question, if older version of torneTec CAN API wants to be updated
        /// </summary>
        /// <param name="args">more arguments</param>
        /// <returns>last dialog result.</returns>
        private AsyncShowDialogResult AsyncShowWarningOlderCANAPIInstalled(object[] args)
        {
            // Keeps its constructed value in NoGui mode, because no question is asked.
            AsyncShowDialogResult showResult = new AsyncShowDialogResult();

            if (!CmdLineOptions.ClOptions.NoGui)
            {
                // Cancel is the default button, so an update needs a deliberate OK.
                DialogResult yesNoResult = MessageBox.Show(BackgroundWindow.backgroundForm,
                                string.Format("An older version of torneTec CAN API is already installed." + "\n\n" +
                                "Click OK to update the torneTec CAN API or Cancel to exit."),

                                Resources.Title_TornetecSetup,
                                MessageBoxButtons.OKCancel,
                                MessageBoxIcon.Information,
                                MessageBoxDefaultButton.Button2);

                // The two buttons map directly to Next and Cancel.
                if (yesNoResult == DialogResult.OK)
                {
                    showResult.uiActionResult = UIAction.UIActionResult.Next;
                }
                else if (yesNoResult == DialogResult.Cancel)
                {
                    showResult.uiActionResult = UIAction.UIActionResult.Cancel;
                }
            }

            // The returned object and LastDlgResult are the same instance.
            LastDlgResult = showResult;

            return showResult;
        }
        

        /// <summary>
        /// Shows a message informing, that a newer version is already installed
        /// </summary>
        /// <param name="args">more arguments</param>
        /// <returns>Result of this action</returns>
        private UIAction.UIActionResult ShowBlockNewerVersionInstalled(out string uiResultString, object args)
        {
            // The raw first argument is traced as received, before it is parsed.
            Log.Logger.Trace(((object[])args)[0].ToString());
            // Fallback name used when the arguments give no name value.
            String productName = "Unknown Product";

            if (args != null)
            {
                CmdArgParser parser;
                // The first argument is split on ';' and the pieces are given to CmdArgParser. The
                // first value it returns for the name key becomes productName. In this method the
                // name only appears in trace messages.
                parser = new CmdArgParser(((object[])args)[0].ToString().Split(';'));

                // Both the name entry and its first value must be non-null. Otherwise the fallback
                // name stays.
                if (parser["name"] != null && parser["name"][0] != null)
                    productName = parser["name"][0].ToString();
            }


            Log.Logger.Trace(productName);
            uiResultString = string.Empty;

            string versionCompStr = string.Empty;

            // The package version check from here on follows the same steps as the
            // product-specific checks above, using the ProductCode global property.
            string msiSearchPath = PropertyStore.GlobalProperties.GetProperty("MsiSearchPath");
            String[] msiInPath = Directory.GetFiles(msiSearchPath, "*.msi", SearchOption.TopDirectoryOnly);

            // No MSI file in the search folder cancels before any version is compared.
            if (msiInPath.Length < 1)
            {
                Log.Logger.Error("No MSI file found in: <{0}>. Action will not be executed.", msiSearchPath);

                return UIAction.UIActionResult.Cancel;
            }

            // The first MSI file listed is the one compared.
            String msiFilePath = msiInPath[0];
            String msiProductVersion = InternalMSIHelper.GetMsiProductVersionProperty(msiFilePath);

            Log.Logger.Trace("ProductVersion: {0}", msiProductVersion);

            try
            {
                // A failed installed-version lookup is swallowed and treated as nothing installed.
                versionCompStr = InternalMSIHelper.GetInstalledProductVersion(PropertyStore.GlobalProperties.GetProperty("ProductCode"));
                Log.Logger.Trace("versionCompStr: {0}", versionCompStr);
            }
            catch
            { }


            // Only a non-empty installed version leads to one of the three outcomes below.
            if (string.IsNullOrEmpty(versionCompStr) == false)
            {
                // Both strings are parsed by System.Version. A string it cannot parse throws,
                // because this is outside the try.
                Version msiVersion = new Version(msiProductVersion);
                Version versionComp = new Version(versionCompStr);


                // Installed version is newer: show the block dialog and cancel.
                if (msiVersion.CompareTo(versionComp) < 0)
                {
                    // The dialog method receives the same args and parses the product name again
                    // itself.
                    BackgroundWindow.backgroundForm.Invoke((AsyncShowDialogWithArgsDelegate)this.AsyncShowBlockNewerVersionInstalled, args);
                    Log.Logger.Trace("A newer version of " + productName + " is already installed.");

                    return UIAction.UIActionResult.Cancel;
                }
                else if (msiVersion.CompareTo(versionComp) > 0)
                {
                    // Installed version is older: the answer to the question decides between
                    // cancelling and an update run.
                    object dialogResult = BackgroundWindow.backgroundForm.Invoke((AsyncShowDialogWithArgsDelegate)this.AsyncShowWarningOlderVersionInstalled, args);

                    if (((AsyncShowDialogResult)dialogResult).uiActionResult == UIAction.UIActionResult.Cancel)
                    {
                        Log.Logger.Trace("An older version of " + productName + " is already installed. User canceled update.");
                        return UIAction.UIActionResult.Cancel;

                    }
                    else if (((AsyncShowDialogResult)dialogResult).uiActionResult == UIAction.UIActionResult.Next)
                    {
                        Log.Logger.Trace("An older version of " + productName + " is already installed. User wants to update.");
                        // Flags the run as an update only after the user chose OK.
                        PropertyStore.GlobalProperties.AddProperty("IsUpdate", "1");

                        return UIAction.UIActionResult.Next;
                    }
                }
                else
                {
                    // Equal versions are blocked after a same-version notice.
                    BackgroundWindow.backgroundForm.Invoke((AsyncShowDialogWithArgsDelegate)this.AsyncShowBlockSameVersionInstalled, args);
                    Log.Logger.Trace("Same version of " + productName + " is already installed.");

                    return UIAction.UIActionResult.Cancel;
                }
            }

            // Reached when no installed version was found, or when the question's result matched
            // neither Cancel nor Next.
            return UIAction.UIActionResult.Next;
        }

        /// <summary>
        /// Asynchronously shows a message informing, that a newer version is already installed
        /// </summary>
        /// <param name="args">more arguments</param>
        /// <returns>last dialog result.</returns>
        private AsyncShowDialogResult AsyncShowBlockNewerVersionInstalled(object[] args)
        {
            // Fallback shown in the message when the arguments carry no name value.
            String productName = "Unknown Product";

            if (args != null)
            {
                CmdArgParser parser;
                // Repeats the caller's parsing of the first argument, so the name here matches the
                // one in the caller's traces.
                parser = new CmdArgParser(args[0].ToString().Split(';'));

                if (parser["name"] != null && parser["name"][0] != null)
                    productName = parser["name"][0].ToString();
            }


            // Returned without change. The caller cancels regardless of its contents.
            AsyncShowDialogResult showResult = new AsyncShowDialogResult();

            // In NoGui mode nothing is shown, but the result is still recorded and returned.
            if (!CmdLineOptions.ClOptions.NoGui)
            {
                MessageBox.Show(BackgroundWindow.backgroundForm,
                                string.Format("A newer version of " + productName + " is already installed." + "\n\n" +
                                "Setup will abort now."),

                                Resources.Title_TornetecSetup,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
            }

            // Overwrites the shared LastDlgResult just before returning through Invoke.
            LastDlgResult = showResult;

            return showResult;
        }
    }
}
