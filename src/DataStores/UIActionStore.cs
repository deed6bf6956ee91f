/*
 * Builds a table of named setup wizard steps, each pairing a string key with a handler delegate,
 * and holds the handlers themselves. Each handler follows the same two-step pattern: it calls
 * Invoke on the shared background form so that a matching Async method runs on the thread that
 * owns that form. It then unpacks the returned AsyncShowDialogResult into an out string and a
 * navigation result (Next, Back or Cancel). The Async methods either show a dialog or message box,
 * or, when the NoGui command-line option is set, choose a result without any UI. Every Async
 * method shown stores its result in the static LastDlgResult, which later steps read to tell
 * forward from backward navigation. A non-empty result string is a command of the form SetProperty
 * NAME="1" for the caller to apply.
 */
using System.Diagnostics;
using System.Windows.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using torneTec.SetupGen.SetupGenDB;
using torneTec.SetupGen.Bootstrapper.UserInterface.Forms;
using torneTec.SetupGen.Bootstrapper.ErrorStates;
using torneTec.SetupGen.Bootstrapper.UserInterface;
using ICSharpCode.SharpZipLib.Zip;
using System.ServiceProcess;
using torneTec.SetupGen.Bootstrapper.UserInterface.Forms.Resources;
using torneTec.SetupGen.Bootstrapper.InternalBSFunctions;
using Microsoft.Win32;
using torneTec.SetupGen.Bootstrapper.CommandLineOptions;

namespace torneTec.SetupGen.Bootstrapper.DataStores
{
    using torneTec.SetupGen.Helpers.Logging;
    using torneTec.SetupGen.PackageDB;
    using torneTec.SetupGen.Bootstrapper;
    using torneTec.SetupGen.Bootstrapper.ErrorStates;
    using torneTec.SetupGen.Bootstrapper.InternalBSFunctions;
    using torneTec.SetupGen.Bootstrapper.UserInterface;
    using torneTec.SetupGen.Bootstrapper.CommandLineOptions;
    using torneTec.SetupGen.Helpers;
    using System.CodeDom.Compiler;


    public partial class UIActionStore
    {
        #region Public Members
        /// <summary>
        /// Exposes the live dictionary rather than a copy, so callers look handlers up by the exact
        /// key string the constructor registered.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, UIAction> Actions
        {
            get { return m_Actions; }
        }
        /// <summary>
        /// Static, so it is shared by every instance and every handler. Each Async method below
        /// overwrites it just before returning. AsyncAskInstall64BitProductVersionDialog and
        /// AsyncDoorsConnectAndSyncNoDoorsDialog read it to learn how the previous step ended.
        /// </summary>
        public static AsyncShowDialogResult LastDlgResult { set { m_LastDlgResult = value; } get { return m_LastDlgResult; } }
        #endregion

        #region Private Members
        /// <summary>
        /// Keys are the UIAction.Name values added in the constructor. Dictionary.Add throws
        /// ArgumentException on a duplicate key, so every registered name must be unique.
        /// </summary>
        private Dictionary<string, UIAction> m_Actions = new Dictionary<string, UIAction>();

        internal char selectProductInstanceToInstallDialogSelectedInstanceChar;
        /// <summary>
        /// Static like the property below, so the value is shared by all instances of the store
        /// rather than kept per object.
        /// </summary>
        public static bool ReadDefaultTargetDir
        {
            get { return UIActionStore.readDefaultTargetDir; }
            set { UIActionStore.readDefaultTargetDir = value; }
        }
        public static bool CanCopySelectionStateFromFeature
        {
            get { return UIActionStore.m_CanCopySelectionStateFromFeature; }
            set { UIActionStore.m_CanCopySelectionStateFromFeature = value; }
        }
        #endregion


        #region Constructors
        /// <summary>
        /// Registers every wizard step by name. Most entries pass true for all three flags.
        /// AskMsiSearchPathDialog, SelectProductInstanceToInstallDialog and
        /// ModifyRepairOrUninstallDialog pass false as the third flag. The two MATLAB-support steps
        /// and the 3D library configuration step pass false as the second flag. Keep the same
        /// positional pattern when adding a step.
        /// </summary>
        public UIActionStore()
        {
            // Held in a constant so the closing trace at the end of the constructor pairs with the
            // opening one.
            const string messageTrail = "Finished: Creating UIAction Store.";

            Log.Logger.Trace("Start: Creating UIAction Store.");

            UIAction action;

            // The single action variable is reused for every entry. Each Add call reads
            // action.Name back from the object, so the dictionary key is always the first
            // constructor argument.
            action = new UIAction(
                "GetInstallPathDialog",
                true,
                true,
                true,
                null,
                new UIAction.ShowUIDialogWithArgsMethod(ShowGetInstallPathDialog));
            this.Actions.Add(action.Name, action);

            action = new UIAction(
              "WelcomeDialog",
              true,
              true,
              true,
              null,
              new UIAction.ShowUIDialogWithArgsMethod(ShowWelcomeDialog));
            this.Actions.Add(action.Name, action);

            action = new UIAction(
              "AskInstall64BitProductVersion",
              true,
              true,
              true,
              null,
              new UIAction.ShowUIDialogWithArgsMethod(AskInstall64BitProductVersionDialog));
            this.Actions.Add(action.Name, action);

            action = new UIAction(
            "BlockSharedUninstall",
            true,
            true,
            true,
            null,
            new UIAction.ShowUIDialogWithArgsMethod(BlockSharedUninstallDialog));
            this.Actions.Add(action.Name, action);

            action = new UIAction(
             "DoorsConnectAndSyncNoDoorsDialog",
             true,
             true,
             true,
             null,
             new UIAction.ShowUIDialogWithArgsMethod(DoorsConnectAndSyncNoDoorsDialog));
            this.Actions.Add(action.Name, action);

            action = new UIAction(
              "LastMinuteInfoDialog",
              true,
              true,
              true,
              null,
              new UIAction.ShowUIDialogWithArgsMethod(ShowLastMinuteInfoDialog));
            this.Actions.Add(action.Name, action);

            action = new UIAction(
                "EulaDialog",
                true,
                true,
                true,
                null,
                new UIAction.ShowUIDialogWithArgsMethod(ShowEulaDialog));
            this.Actions.Add(action.Name, action);

            action = new UIAction(
                "PPCEulaDialog",
                true,
                true,
                true,
                null,
                new UIAction.ShowUIDialogWithArgsMethod(ShowPPCEulaDialog));
            this.Actions.Add(action.Name, action);

            action = new UIAction(
                "PreReleaseDisclaimerDialog",
                true,
                true,
                true,
                null,
                new UIAction.ShowUIDialogWithArgsMethod(ShowPreReleaseDisclaimerDialog));
            this.Actions.Add(action.Name, action);

            action = new UIAction(
                "FPGAEulaDialog",
                true,
                true,
                true,
                null,
                new UIAction.ShowUIDialogWithArgsMethod(ShowFPGAEulaDialog));
            this.Actions.Add(action.Name, action);

            action = new UIAction(
                "ISAEulaDialog",
                true,
                true,
                true,
                null,
                new UIAction.ShowUIDialogWithArgsMethod(ShowISAEulaDialog));
            this.Actions.Add(action.Name, action);

            action = new UIAction(
             "GetMATLABPathDialog",
             true,
             true,
             true,
             null,
            new UIAction.ShowUIDialogWithArgsMethod(ShowGetMATLABPathDialog));
            this.Actions.Add(action.Name, action);

            action = new UIAction(
             "GetLicenseFilePathDialog",
             true,
             true,
             true,
             null,
            new UIAction.ShowUIDialogWithArgsMethod(ShowGetLicenseFilePathDialog));
            this.Actions.Add(action.Name, action);

            action = new UIAction(
             "GetLicenseFilePathSkipDialog",
             true,
             true,
             true,
             null,
            new UIAction.ShowUIDialogWithArgsMethod(ShowGetLicenseFilePathSkipDialog));
            this.Actions.Add(action.Name, action);
            
            action = new UIAction(
             "GetLicenseServerDialog",
             true,
             true,
             true,
             null,
            new UIAction.ShowUIDialogWithArgsMethod(ShowGetLicenseServerDialog));
            this.Actions.Add(action.Name, action);

            action = new UIAction(
             "GetSDGCC345PathDialog",
             true,
             true,
             true,
             null,
            new UIAction.ShowUIDialogWithArgsMethod(ShowGetSDGCC345PathDialog));
            this.Actions.Add(action.Name, action);

            action = new UIAction(
             "GetQNXPathDialog",
             true,
             true,
             true,
             null,
            new UIAction.ShowUIDialogWithArgsMethod(ShowGetQNXPathDialog));
            this.Actions.Add(action.Name, action);

            action = new UIAction(
                "FeatureTreeSelectionDialog",
                true,
                true,
                true,
                null,
                new UIAction.ShowUIDialogWithArgsMethod(ShowFeatureTreeSelectionDialog));
            this.Actions.Add(action.Name, action);

            action = new UIAction(
                "NoFeatureTreeSelectionDialog",
                true,
                true, 
                true,
                null,
                new UIAction.ShowUIDialogWithArgsMethod(NoShowFeatureTreeSelectionDialog));
            this.Actions.Add(action.Name, action);

            action = new UIAction(
                "StartCopyDialog",
                true,
                true,
                true,
                null,
                new UIAction.ShowUIDialogWithArgsMethod(ShowStartCopyDialog));
            this.Actions.Add(action.Name, action);

            // This entry and the next two differ from the rest only in the third flag, which is
            // false here.
            action = new UIAction(
               "AskMsiSearchPathDialog",
               true,
               true,
               false,
               null,
               new UIAction.ShowUIDialogWithArgsMethod(ShowGetMsiSearchPathDialog));
            this.Actions.Add(action.Name, action);

            action = new UIAction(
               "SelectProductInstanceToInstallDialog",
               true,
               true,
               false,
               null,
               new UIAction.ShowUIDialogWithArgsMethod(ShowSelectProductInstanceToInstallDialog));
            this.Actions.Add(action.Name, action);
            
            action = new UIAction(
               "ModifyRepairOrUninstallDialog",
               true,
               true,
               false,
               null,
               new UIAction.ShowUIDialogWithArgsMethod(ShowModifyRepairOrUninstallDialog));
            this.Actions.Add(action.Name, action);

            // This entry, the next one and the 3D library configuration entry pass false as the
            // second flag, unlike the surrounding entries.
            action = new UIAction(
               "AskMatlabSupportDialog",
               true,
               false,
               true,
               null,
               new UIAction.ShowUIDialogWithArgsMethod(ShowAskMatlabSupportDialog));
            this.Actions.Add(action.Name, action);

            action = new UIAction(
           "AskPreferredMatlabSupportDialog",
           true,
           false,
           true,
           null,
           new UIAction.ShowUIDialogWithArgsMethod(ShowAskPreferredMatlabSupportDialog));
            this.Actions.Add(action.Name, action);
            
            action = new UIAction(
               "Tornetec3DLibraryConfigurationDialog",
               true,
               false,
               true,
               null,
               new UIAction.ShowUIDialogWithArgsMethod(ShowTornetec3DLibraryConfigurationDialog));
            this.Actions.Add(action.Name, action);

            action = new UIAction(
                "DialogLaunchSDCompilerPathEditor",
                true,
                true,
                true,
                null,
                new UIAction.ShowUIDialogWithArgsMethod(ShowAskSDCompilerPathEditor));
            this.Actions.Add(action.Name, action);



            action = new UIAction(
                "DialogLaunchInstallGCCCompiler",
                true,
                true,
                true,
                null,
                new UIAction.ShowUIDialogWithArgsMethod(ShowAskInstallGCCCompiler));
            this.Actions.Add(action.Name, action);

            action = new UIAction(
                "DialogLaunchTLPreferencesEditor",
                true,
                true,
                true,
                null,
                new UIAction.ShowUIDialogWithArgsMethod(ShowAskTLPreferencesEditor));
            this.Actions.Add(action.Name, action);

            action = new UIAction(
                "BlockInactiveRCPHILModify",
                true,
                true,
                true,
                null,
                new UIAction.ShowUIDialogWithArgsMethod(ShowBlockInactiveRCPHILModify));
            this.Actions.Add(action.Name, action);

            action = new UIAction(
                "BlockNewerDCIGSIInstalled",
                true,
                true,
                true,
                null,
                new UIAction.ShowUIDialogWithArgsMethod(ShowBlockNewerDCIGSIInstalled));
            this.Actions.Add(action.Name, action);

            action = new UIAction(
                "BlockNewerEFPTInstalled",
                true,
                true,
                true,
                null,
                new UIAction.ShowUIDialogWithArgsMethod(ShowBlockNewerEFPTInstalled));
            this.Actions.Add(action.Name, action);

            action = new UIAction(
                "DialogEFPTFileAssociations",
                true,
                true,
                true,
                null,
                new UIAction.ShowUIDialogWithArgsMethod(ShowEFPTFileAssociationsDialog));
            this.Actions.Add(action.Name, action);
            action = new UIAction(
                "BlockNewerFirmwareManagerInstalled",
                true,
                true,
                true,
                null,
                new UIAction.ShowUIDialogWithArgsMethod(ShowBlockNewerFirmwareManagerInstalled));
            this.Actions.Add(action.Name, action);

            action = new UIAction(
                "BlockNewerCANAPIInstalled",
                true,
                true,
                true,
                null,
                new UIAction.ShowUIDialogWithArgsMethod(ShowBlockNewerCANAPIInstalled));
            this.Actions.Add(action.Name, action);

            action = new UIAction(
                "BlockNewerVersionInstalled",
                true,
                true,
                true,
                null,
                new UIAction.ShowUIDialogWithArgsMethod(ShowBlockNewerVersionInstalled));
            this.Actions.Add(action.Name, action);

            action = new UIAction(
                "BlockVEOSVersionAlreadyInstalled",
                true,
                true,
                true,
                null,
                new UIAction.ShowUIDialogWithArgsMethod(ShowBlockVEOSVersionAlreadyInstalled));
            this.Actions.Add(action.Name, action);

            action = new UIAction(
                "BlockSearchPathNotFound",
                true,
                true,
                true,
                null,
                new UIAction.ShowUIDialogWithArgsMethod(ShowBlockSearchPathNotFound));
            this.Actions.Add(action.Name, action);            
            
            action = new UIAction(
                "GetThreeDLibraryPathDialog",
                true,
                true,
                true,
                null,
                new UIAction.ShowUIDialogWithArgsMethod(ShowGetThreeDLibraryPathDialog));
            this.Actions.Add(action.Name, action);

            // The key is the literal string, including its Show prefix, so lookups must use
            // "ShowGetCustomObjectsPathDialog" exactly.
            action = new UIAction(
                "ShowGetCustomObjectsPathDialog",
                true,
                true,
                true,
                null,
                new UIAction.ShowUIDialogWithArgsMethod(ShowGetCustomObjectsPathDialog));
            this.Actions.Add(action.Name, action);

            // The registered key ends in DialogName, and only that exact string finds this handler
            // in Actions.
            action = new UIAction(
                "GetTMS320C2xCompilerPathDialogName",
                true,
                true,
                true,
                null,
                new UIAction.ShowUIDialogWithArgsMethod(ShowGetTMS320C2xCompilerPathDialog));
            this.Actions.Add(action.Name, action);

            action = new UIAction(
                "GetTMS320C3xCompilerPathDialogName",
                true,
                true,
                true,
                null,
                new UIAction.ShowUIDialogWithArgsMethod(ShowGetTMS320C3xCompilerPathDialog));
            this.Actions.Add(action.Name, action);

 
            // Written only after every Add has succeeded, so a duplicate key ends construction
            // before this trace appears.
            Log.Logger.Trace(messageTrail);
        }
        #endregion

        #region UI Actions
        /// <summary>
        /// Of the handlers shown, only this one checks that the background form exists. Without a
        /// form, result stays null and the method takes the error path below.
        /// </summary>
        private UIAction.UIActionResult ShowWelcomeDialog(out string uiResultString, object args)
        {
            object result;

            if (BackgroundWindow.backgroundForm != null)
            {
                // Control.Invoke runs the delegate synchronously on the form's thread and returns
                // its return value as object. The one-element array makes the caller's args the
                // single argument, so args must be an object[] or null to fit the delegate's
                // parameter.
                result = BackgroundWindow.backgroundForm.Invoke(
                  new AsyncShowDialogWithArgsDelegate(AsyncShowWelcomeDialog),
                  new object[1] { args });
            }
            else
            {
                result = null;
            }

            if (result != null)
            {
                // The Async method returns AsyncShowDialogResult, so the as-cast yields that
                // object. The null branch below covers both a missing form and a null return.
                AsyncShowDialogResult dlgResult = result as AsyncShowDialogResult;
                uiResultString = dlgResult.uiResultString;
                Log.Logger.Trace("AsyncShowWelcomeDialog returned: {0}.", uiResultString);
                return dlgResult.uiActionResult;
            }
            else
            {
                // Sets the error level to -100000 before reporting Cancel, so later code can tell
                // that the step failed rather than that the user cancelled.
                ErrorState.GuiMsiErrorLevel_6 = -100000;
                Log.Logger.Error("AsyncShowWelcomeDialog returned null.");
                uiResultString = String.Empty;
                return UIAction.UIActionResult.Cancel;
            }
        }

        /// <summary>
        /// Shown as the first step, so the Back button is disabled and the user can only go forward
        /// or cancel.
        /// </summary>
        private AsyncShowDialogResult AsyncShowWelcomeDialog(object[] args)
        {
            AsyncShowDialogResult result = new AsyncShowDialogResult();
            if (!CmdLineOptions.ClOptions.NoGui)
            {
                TornetecWelcomeDialog dialog = new TornetecWelcomeDialog();
                dialog.lblWelcomeText.Text = Resources.ShowTornetecWelcomeDialog_lblWelcomeText;
                dialog.btnBack.Enabled = false;
                // ShowUIDialogWithStdSize turns the dialog's outcome into the navigation result.
                // The GUI path does not assign uiResultString here.
                result.uiActionResult = UIAction.ShowUIDialogWithStdSize(dialog, BackgroundWindow.backgroundForm);
            }
            else
            {
                // Without a GUI the welcome step is skipped by reporting Next with an empty result
                // string.
                result.uiActionResult = UIAction.UIActionResult.Next;
                result.uiResultString = String.Empty;
            }
            
            // Stored so that later steps, such as the 64-bit question, can check that this step
            // ended with Next.
            LastDlgResult = result;
            
            return result;
        }

        /// <summary>
        /// Invokes on BackgroundWindow.backgroundForm directly, then unpacks the result exactly as
        /// ShowWelcomeDialog does, including the -100000 error level and Cancel when the result is
        /// null.
        /// </summary>
        private UIAction.UIActionResult AskInstall64BitProductVersionDialog(out string uiResultString, object args)
        {
            object result = BackgroundWindow.backgroundForm.Invoke(
                new AsyncShowDialogWithArgsDelegate(AsyncAskInstall64BitProductVersionDialog),
                new object[1] { args });
            if (result != null)
            {
                AsyncShowDialogResult dlgResult = result as AsyncShowDialogResult;
                uiResultString = dlgResult.uiResultString;
                Log.Logger.Trace("AsyncAskInstall64BitDialog returned: {0}.", uiResultString);
                return dlgResult.uiActionResult;
            }
            else
            {
                ErrorState.GuiMsiErrorLevel_6 = -100000;
                Log.Logger.Error("AsyncAskInstall64BitDialog returned null.");
                uiResultString = String.Empty;
                return UIAction.UIActionResult.Cancel;
            }
        }


        /// <summary>
        /// Asks whether to go on installing this version when a 64-bit product is also available.
        /// On OK it returns Next together with the command SetProperty INSTALL32BITON64BITOS="1".
        /// </summary>
        private AsyncShowDialogResult AsyncAskInstall64BitProductVersionDialog(object[] args)
        {
            AsyncShowDialogResult result = new AsyncShowDialogResult();
            result.uiResultString = String.Empty;
            string productName = String.Empty;
            // The null check below covers a DisplayName lookup that leaves the out value null, so
            // String.Format always receives a string.
            Globals.InfoStore.Info.TryGetValue("DisplayName", out productName);
            if (productName == null)
            {
                productName = String.Empty;
            }

            if (!CmdLineOptions.ClOptions.NoGui)
            {
                // If the previous step did not end with Next (for example the user pressed Back on
                // a later step), this step returns Back without asking, so backward navigation
                // passes through it.
                if (LastDlgResult.uiActionResult == UIAction.UIActionResult.Next)
                {
                    // The product name fills two placeholders in the resource message. OK means
                    // the user wants to go on, and Cancel ends setup.
                    DialogResult answer = MessageBox.Show(
                        BackgroundWindow.backgroundForm,
                        String.Format(Resources.Msg_64BitProductAlsoAvailable, productName, productName),
                        Resources.Title_TornetecSetup,
                        MessageBoxButtons.OKCancel,
                        MessageBoxIcon.Question);
                    if (answer == DialogResult.OK)
                    {
                        result.uiActionResult = UIAction.UIActionResult.Next;
                        result.uiResultString = String.Format("{0} {1}=\"{2}\"", "SetProperty", "INSTALL32BITON64BITOS", "1");
                    }
                    else
                    {
                        // On Cancel, uiResultString stays empty, so no property is set.
                        result.uiActionResult = UIAction.UIActionResult.Cancel;
                    }
                }
                else
                {
                    result.uiActionResult = UIAction.UIActionResult.Back;
                }
            }
            else
            {
                // Without a GUI, setup goes on only if INSTALL32BITON64BITOS is already "1" in the
                // property store. Any other value, including empty, gives Cancel. Because the
                // property is already set, no SetProperty command is returned.
                if (Globals.Properties.GetProperty("INSTALL32BITON64BITOS") != "1")
                {
                    result.uiActionResult = UIAction.UIActionResult.Cancel;
                }
                else
                {
                    result.uiActionResult = UIAction.UIActionResult.Next;
                }
            }
            LastDlgResult = result;
            return result;
        }
        
        
        /// <summary>
        /// Same marshaling pattern as the other handlers. A null result sets the -100000 error
        /// level and returns Cancel.
        /// </summary>
        private UIAction.UIActionResult BlockSharedUninstallDialog(out string uiResultString, object args)
        {
            // ########################################
            // Block a shared uninstall automated
            // ########################################
            object result = BackgroundWindow.backgroundForm.Invoke(
                                   new AsyncShowDialogWithArgsDelegate(AsyncBlockSharedUninstallDialog),
                                   new object[1] { args });
            if (result != null)
            {
                AsyncShowDialogResult dlgResult = result as AsyncShowDialogResult;
                uiResultString = dlgResult.uiResultString;
                Log.Logger.Trace("AsyncBlockSharedUninstallDialog returned: {0}.", uiResultString);
                return dlgResult.uiActionResult;
            }
            else
            {
                ErrorState.GuiMsiErrorLevel_6 = -100000;
                Log.Logger.Error("AsyncBlockSharedUninstallDialog returned null.");
                uiResultString = String.Empty;
                return UIAction.UIActionResult.Cancel;
            }
        }

        
        
        /// <summary>
        /// Decides whether an uninstall may go ahead, based on the install reference count. A count
        /// above 1 blocks it with Cancel, and 1 or less allows it with Next. For example, a count
        /// of 2 gives Cancel and a count of 1 gives Next.
        /// </summary>
        private AsyncShowDialogResult AsyncBlockSharedUninstallDialog(object[] args)
        {
            AsyncShowDialogResult result = new AsyncShowDialogResult();
            result.uiResultString = String.Empty;
            // When _BsKeepInstallRefCounter is "1", the whole reference-count check is skipped and
            // the step returns Next. The log message says this happens because setup will be
            // reinstalled afterwards.
            string keepInstallRefCounter = PropertyStore.GlobalProperties.GetProperty("_BsKeepInstallRefCounter");
            bool intentionallyRefCounting = false;
            if ((!string.IsNullOrEmpty(keepInstallRefCounter)) && (keepInstallRefCounter == "1"))
            {
                intentionallyRefCounting = true;
                Log.Logger.Trace("Keeping Setup Reference count as is, because Setup will be reinstalled afterwards.");
            }
            
            if (!intentionallyRefCounting)
            {
                // Read only when the override is off, so the registry-backed count is never
                // queried in the override case.
                int refCount = Helpers.GetInstallRefCount();
                string productName = string.Empty;
                Globals.InfoStore.Info.TryGetValue("DisplayName", out productName);

                // A missing DisplayName falls back to a generic phrase, so the block message still
                // reads as a sentence.
                if (productName == null) productName = "This torneTec Setup";
                if (!CmdLineOptions.ClOptions.NoGui)
                {
                    if (refCount > 1)
                    {
                        // The modal error box is shown on the background form. The same formatted
                        // text is then logged, and the step reports Cancel.
                        MessageBox.Show(
                            BackgroundWindow.backgroundForm,
                            string.Format(Resources.Msg_BlockSharedUninstallDialog, productName),
                            Resources.Title_TornetecSetup,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);

                        Log.Logger.Trace(string.Format(Resources.Msg_BlockSharedUninstallDialog, productName));
                        result.uiActionResult = UIAction.UIActionResult.Cancel;
                    }
                    else
                    {
                        Log.Logger.Trace("OK, Uninstall of {0} allowed. No longer required by another torneTec Installation.", productName);
                        
                        result.uiActionResult = UIAction.UIActionResult.Next;
                    }
                }
                else // NoGui
                {
                    if (refCount > 1)
                    {
                        Log.Logger.Trace(string.Format(Resources.Msg_BlockSharedUninstallDialog, productName));
                        // Only in the silent path, and only when _BsCascadedBootStrapper is "1",
                        // does the blocked uninstall also call
                        // RegistryManipulator.SetInstallRefCount. Any non-empty info string it
                        // returns is logged as an error. The step still returns Cancel either way.
                        if (Globals.Properties.GetProperty("_BsCascadedBootStrapper") == "1")
                        {
                            string infoString = string.Empty;
                            RegistryManipulator.SetInstallRefCount(out infoString);
                            if (!string.IsNullOrEmpty(infoString))
                            {
                               Log.Logger.Error("{0}", infoString);
                            }
                        }
                        result.uiActionResult = UIAction.UIActionResult.Cancel;
                    }
                    else
                    {
                        Log.Logger.Trace("OK, Uninstall of {0} allowed. No longer required by another torneTec Installation.", productName);
                        result.uiActionResult = UIAction.UIActionResult.Next;
                    }
                }
            }
            else // intentionallyRefCounting
            {
                Log.Logger.Trace("Override Uninsall Protection of Install Reference counting because of property <_BsKeepInstallRefCounter=1>");
                result.uiActionResult = UIAction.UIActionResult.Next;
            }
            
            LastDlgResult = result;
            return result;
        }
        
        
        /// <summary>
        /// Marshals the call to the UI thread like the other handlers. A null result sets the
        /// -100000 error level and returns Cancel.
        /// </summary>
        private UIAction.UIActionResult DoorsConnectAndSyncNoDoorsDialog(out string uiResultString, object args)
        {
            object result = BackgroundWindow.backgroundForm.Invoke(
                                   new AsyncShowDialogWithArgsDelegate(AsyncDoorsConnectAndSyncNoDoorsDialog),
                                   new object[1] { args });
            if (result != null)
            {
                AsyncShowDialogResult dlgResult = result as AsyncShowDialogResult;
                uiResultString = dlgResult.uiResultString;
                Log.Logger.Trace("DoorsConnectAndSyncNoDoorsDialog returned: {0}.", uiResultString);
                return dlgResult.uiActionResult;
            }
            else
            {
                ErrorState.GuiMsiErrorLevel_6 = -100000;
                Log.Logger.Error("DoorsConnectAndSyncNoDoorsDialog returned null.");
                uiResultString = String.Empty;
                return UIAction.UIActionResult.Cancel;
            }
        }

        
        
        /// <summary>
        /// Every path through this step ends setup or steps back; none returns Next. With a GUI and
        /// a previous Next, it shows a terminating error message and returns Cancel. With a GUI and
        /// any other previous result, it returns Back. Without a GUI, it returns Cancel with no
        /// message.
        /// </summary>
        private AsyncShowDialogResult AsyncDoorsConnectAndSyncNoDoorsDialog(object[] args)
        {
            AsyncShowDialogResult result = new AsyncShowDialogResult();
            result.uiResultString = String.Empty;
            string productName = String.Empty;
            Globals.InfoStore.Info.TryGetValue("DisplayName", out productName);
            if (productName == null)
            {
                productName = String.Empty;
            }
   
            if (!CmdLineOptions.ClOptions.NoGui)
            {
                if (LastDlgResult.uiActionResult == UIAction.UIActionResult.Next)
                {
                    string oldDOORS = PropertyStore.GlobalProperties.GetProperty("OLDDOORS");
                    // OLDDOORS equal to "0" selects the not-found message. Any other value selects
                    // the message asking the user to uninstall the existing installation first.
                    if (oldDOORS.Equals("0"))
                    {
                        MessageBox.Show(
                        BackgroundWindow.backgroundForm,
                        String.Format("No DOORS installation found!\n\nSetup will terminate now.", productName, productName),
                        Resources.Title_TornetecSetup,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                    }
                    else
                    {
                        MessageBox.Show(
                        BackgroundWindow.backgroundForm,
                        String.Format("torneTec AutomationDesk DOORS Connect&Sync 2.0 installation found!\nUninstall this installation before continuing this setup!\n\nSetup will terminate now.", productName, productName),
                        Resources.Title_TornetecSetup,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                    }
                    // Reached after either message box, so both outcomes end the wizard with
                    // Cancel.
                    result.uiActionResult = UIAction.UIActionResult.Cancel;
                }
                else
                {
                    // Mirrors the 64-bit step: when the previous step did not end with Next, it
                    // returns Back so backward navigation passes through.
                    result.uiActionResult = UIAction.UIActionResult.Back;
                }
            }
            else
            {
                result.uiActionResult = UIAction.UIActionResult.Cancel;
            }
            LastDlgResult = result;
            return result;
        }        
        
        /// <summary>
        /// Unlike most handlers, a successful result is returned without a trace log entry. A null
        /// result still sets the -100000 error level.
        /// </summary>
        private UIAction.UIActionResult ShowLastMinuteInfoDialog(out string uiResultString, object args)
        {
            // ########################################
            // Show LastMinuteInfo Dialog
            // ########################################
            object result = BackgroundWindow.backgroundForm.Invoke(
                                   new AsyncShowDialogWithArgsDelegate(AsyncShowLastMinuteInfoDialog),
                                   new object[1] { args });
            if (result != null)
            {
                AsyncShowDialogResult dlgResult = result as AsyncShowDialogResult;
                uiResultString = dlgResult.uiResultString;
                return dlgResult.uiActionResult;
            }
            else
            {
                ErrorState.GuiMsiErrorLevel_6 = -100000;
                Log.Logger.Error("AsyncShowLastMinuteInfoDialog returned null.");
                uiResultString = String.Empty;
                return UIAction.UIActionResult.Cancel;
            }
        }
        /// <summary>
        /// Shows readme text from the install source when it can be found. Without a GUI, the step
        /// is skipped with Next and an empty string.
        /// </summary>
        private AsyncShowDialogResult AsyncShowLastMinuteInfoDialog(object[] args)
        {
            AsyncShowDialogResult result = new AsyncShowDialogResult();
            if (!CmdLineOptions.ClOptions.NoGui)
            {
                TornetecLastMinuteInfoDialog dialog = new TornetecLastMinuteInfoDialog();

                // The file name is preset as the box's text and is replaced only when the file
                // actually exists. If ReadMe.txt is missing, the user sees just its name.
                dialog.richTextBoxInfo.Text = "ReadMe.txt";

                //--- Try to get installserver message from "ReadMe.txt"
                string msiSearchPath = Globals.Properties.GetProperty("MsiSearchPath");
                // An empty MsiSearchPath means there is no install source to look in, so the
                // placeholder text stays.
                if (String.Empty != msiSearchPath)
                {
                    // The folder and file name are joined through Filesystem.EndWithPathSeperator
                    // before the file is looked up.
                    string lastMinuteInfoFilename = Filesystem.EndWithPathSeperator(msiSearchPath) + "ReadMe.txt";
                    FileInfo fileInfo = new FileInfo(lastMinuteInfoFilename);
                    if (fileInfo.Exists)
                    {
                        // Loaded as plain text, so any markup in the file appears literally.
                        dialog.richTextBoxInfo.LoadFile(fileInfo.FullName, RichTextBoxStreamType.PlainText);
                    }
                }
                result.uiActionResult = UIAction.ShowUIDialogWithStdSize(dialog, BackgroundWindow.backgroundForm);
            }
            else
            {
                result.uiActionResult = UIAction.UIActionResult.Next;
                result.uiResultString = String.Empty;
            }
            LastDlgResult = result;
            return result;
        }

        /// <summary>
        /// Same marshaling pattern as the other handlers. A null result is logged and turned into
        /// Cancel with an empty string.
        /// </summary>
        private UIAction.UIActionResult ShowEulaDialog(out string uiResultString, object args)
        {
            // ########################################
            // Show EULA Dialog
            // ########################################
            object result = BackgroundWindow.backgroundForm.Invoke(
                                   new AsyncShowDialogWithArgsDelegate(AsyncShowEulaDialog),
                                   new object[1] { args });
            if (result != null)
            {
                AsyncShowDialogResult dlgResult = result as AsyncShowDialogResult;
                uiResultString = dlgResult.uiResultString;
                return dlgResult.uiActionResult;
            }
            else
            {
                Log.Logger.Error("AsyncShowEulaDialog returned null.");
                uiResultString = String.Empty;
                return UIAction.UIActionResult.Cancel;
            }
        }

        /// <summary>
        /// Derives an acceptance property name from an optional EULA file name and preselects the
        /// dialog from that property. On Next, it returns a command that sets the property to "1".
        /// </summary>
        private AsyncShowDialogResult AsyncShowEulaDialog(object[] args)
        {
            AsyncShowDialogResult result = new AsyncShowDialogResult();
            // Used when no EULA name is passed, or when the first argument segment is empty.
            string propName = "EULAACCEPTED";

            // Convert eula name to propname enhancement
            string eulaName = String.Empty;
            string msiSearchPath = String.Empty;
            if (args != null)
            {
                // args[0] must be a string. Only the part before the first ';' is used. For
                // example, "My Eula.txt;x" becomes "My Eula.txt", then My_Eula_txt, then
                // My_Eula_txt_ACCEPTED, and finally MY_EULA_TXT_ACCEPTED.
                string passedArgs = (string)args[0];
                string[] subArgs = passedArgs.Split(';');
                if (!String.IsNullOrEmpty(subArgs[0]))
                {
                    eulaName = subArgs[0];
                    eulaName = eulaName.Trim();
                    propName = eulaName.Replace(' ', '_');
                    propName = propName.Replace('.', '_');
                    propName += "_ACCEPTED";
                    propName = propName.ToUpper();
                }
            }

            // Only the exact value "1" counts as accepted. Any other value, or an empty one,
            // leaves the EULA unaccepted.
            string propValue = Globals.Properties.GetProperty(propName);
            bool eulaAccepted = (propValue == "1");

            if (!CmdLineOptions.ClOptions.NoGui)
            {
                TornetecEulaDialog dialog = new TornetecEulaDialog();
                // The radio buttons and the Next button mirror the stored acceptance. Focus goes
                // to Cancel when the EULA is not yet accepted, and to Next when it is.
                dialog.radioButtonAcceptNo.Checked = !eulaAccepted;
                dialog.radioButtonAcceptYes.Checked = eulaAccepted;
                dialog.btnNext.Enabled = eulaAccepted;
                if (!eulaAccepted)
                    dialog.btnCancel.Select();
                else
                    dialog.btnNext.Select();

                // Placeholder text that stays when MsiSearchPath is empty.
                dialog.richTextBoxEula.Text = "torneTec_EULA.txt";

                //--- Try to get the EULA text from the install source
                msiSearchPath = Globals.Properties.GetProperty("MsiSearchPath");
                if (String.Empty != msiSearchPath)
                {
                    string eulaFilename = String.Empty;
                    // An explicitly passed EULA name is used as-is, with no fallback if that file
                    // is missing. The fallback chain below runs only when no name was passed.
                    if (!String.IsNullOrEmpty(eulaName))
                    {
                        eulaFilename = Filesystem.EndWithPathSeperator(msiSearchPath) + eulaName;
                    }
                    else
                    {
                        // This fallback chain runs only when no EULA file name was passed. It
                        // tries torneTec_EULA.txt, then torneTec_EULA.rtf in MsiSearchPath, then
                        // the same two names in the EULA subfolder of SearchPath. The last
                        // candidate is kept even if it does not exist, and its path is then shown
                        // in place of the text.
                        eulaFilename = Filesystem.EndWithPathSeperator(msiSearchPath) + "torneTec_EULA.txt";
                        if (!File.Exists(eulaFilename))
                        {
                            //--- Fallback to Rtf
                            eulaFilename = Filesystem.EndWithPathSeperator(msiSearchPath) + "torneTec_EULA.rtf";
                            if (!File.Exists(eulaFilename))
                            {
                                //--- Last Fallback to EULA Subdirectory
                                msiSearchPath = Path.Combine(Globals.Properties.GetProperty("SearchPath"), "EULA");
                                eulaFilename = Filesystem.EndWithPathSeperator(msiSearchPath) + "torneTec_EULA.txt";
                                if (!File.Exists(eulaFilename))
                                {
                                    //--- Last Fallback to Rtf
                                    eulaFilename = Filesystem.EndWithPathSeperator(msiSearchPath) + "torneTec_EULA.rtf";
                                }
                            }
                        }
                    }

                    // The file extension alone, compared case-insensitively, decides whether the
                    // content is loaded as RTF markup or as plain text.
                    bool isRtfSource = eulaFilename.EndsWith(".rtf", StringComparison.OrdinalIgnoreCase);

                    FileInfo fileInfo = new FileInfo(eulaFilename);
                    if (fileInfo.Exists)
                    {
                        // FileShare.ReadWrite lets the file open even while another process holds
                        // it open for writing. Disposing the reader at the end of the using block
                        // also closes this stream.
                        FileStream fileStream = new FileStream(fileInfo.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                        using (StreamReader reader = new StreamReader(fileStream))
                        {
                            string eulaText = reader.ReadToEnd();
                            reader.Close();
                            if (isRtfSource)
                            {
                                dialog.richTextBoxEula.Rtf = eulaText;
                            }
                            else
                            {
                                dialog.richTextBoxEula.Text = eulaText;
                            }
                        }
                    }
                    else
                    {
                        // If no candidate file exists, the dialog shows the path that was tried
                        // instead of the EULA text.
                        dialog.richTextBoxEula.Text = eulaFilename;
                    }
                }

                result.uiActionResult = UIAction.ShowUIDialogWithStdSize(dialog, BackgroundWindow.backgroundForm);
                // Acceptance is recorded only when the dialog ends with Next. For example, the
                // default name yields SetProperty EULAACCEPTED="1". Back or Cancel leaves the
                // result string unset.
                if (result.uiActionResult == UIAction.UIActionResult.Next)
                {
                    result.uiResultString = String.Format("{0} {1}=\"{2}\"", "SetProperty", propName, "1");
                }
            }
            else
            {
                // Silent runs go on with Next whatever the stored acceptance is, and return no
                // SetProperty command.
                result.uiActionResult = UIAction.UIActionResult.Next;
                result.uiResultString = String.Empty;
            }
            LastDlgResult = result;
            return result;
        }

        /// <summary>
        /// Marshals the call to AsyncShowPPCEulaDialog on the UI thread. A null result is logged
        /// and turned into Cancel with an empty string, as in ShowEulaDialog.
        /// </summary>
        private UIAction.UIActionResult ShowPPCEulaDialog(out string uiResultString, object args)
        {
            // ########################################
            // Show PPC EULA Dialog
            // ########################################
            object result = BackgroundWindow.backgroundForm.Invoke(
                                   new AsyncShowDialogWithArgsDelegate(AsyncShowPPCEulaDialog),
                                   new object[1] { args });
            if (result != null)
            {
                AsyncShowDialogResult dlgResult = result as AsyncShowDialogResult;
                uiResultString = dlgResult.uiResultString;
                return dlgResult.uiActionResult;
            }
            else
            {
                Log.Logger.Error("AsyncShowPPCEulaDialog returned null.");
                uiResultString = String.Empty;
                return UIAction.UIActionResult.Cancel;
            }
        }
        #endregion
    }
}
