using System;
using System.IO;
using System.Windows.Forms;

using torneTec.SetupGen.Bootstrapper.CommandLineOptions;
using torneTec.SetupGen.Bootstrapper.InternalBSFunctions;
using torneTec.SetupGen.Bootstrapper.UserInterface;
using torneTec.SetupGen.Bootstrapper.UserInterface.Forms;
using torneTec.SetupGen.Bootstrapper.UserInterface.Forms.Resources;
using torneTec.SetupGen.Helpers.Logging;

namespace torneTec.SetupGen.Bootstrapper.DataStores
{
    /// <summary>
    /// Data store for user interface actions.
    /// </summary>
    public partial class UIActionStore
    {
        /// <summary>
        /// Blocks the setup when the installed torneTec ECU Flash Programming Tool is newer or the
        /// same version, and asks before an older one is updated: the general version check with
        /// the tool's name.
        /// </summary>
        /// <param name="args">the action's arguments (not used)</param>
        /// <returns>Result of this action</returns>
        private UIAction.UIActionResult ShowBlockNewerEFPTInstalled(out string uiResultString, object args)
        {
            return ShowBlockNewerVersionInstalled(out uiResultString, new object[] { "name=torneTec ECU Flash Programming Tool" });
        }

        /// <summary>
        /// Asks whether the ECU Flash Programming Tool's file types are associated with it. The
        /// answer is kept in the property EFPT_FILEASSOCIATIONS ("1" or "0"), which the condition of
        /// the internal action ECUFlashProgrammingToolCreateFileAssociations can read.
        /// </summary>
        private UIAction.UIActionResult ShowEFPTFileAssociationsDialog(out string uiResultString, object args)
        {
            object o = BackgroundWindow.backgroundForm.Invoke(new AsyncShowDialogWithArgsDelegate(AsyncShowEFPTFileAssociationsDialog), new object[] { args });
            if (o != null)
            {
                var result = o as AsyncShowDialogResult;
                uiResultString = result.uiResultString;
                return result.uiActionResult;
            }
            Log.Logger.Error("AsyncShowEFPTFileAssociationsDialog returned null.");
            uiResultString = string.Empty;
            return UIAction.UIActionResult.Cancel;
        }

        /// <summary>
        /// Shows the file association question on the background form's thread. Without GUI the
        /// property keeps its value, and is "1" when it has none.
        /// </summary>
        private AsyncShowDialogResult AsyncShowEFPTFileAssociationsDialog(object[] args)
        {
            AsyncShowDialogResult asyncShowDialogResult = new AsyncShowDialogResult();
            string associate = PropertyStore.GlobalProperties.GetProperty("EFPT_FILEASSOCIATIONS");

            if (!CmdLineOptions.ClOptions.NoGui)
            {
                AskRunExternalProgamDialog askRunExternalProgamDialog = new AskRunExternalProgamDialog();
                askRunExternalProgamDialog.lblHeaderTitle.Text = "torneTec ECU Flash Programming Tool";
                askRunExternalProgamDialog.lblHeaderText.Text = "File associations";
                askRunExternalProgamDialog.checkBoxStartPrgram.Text = "Associate the ECU Flash Programming Tool's file types with it";
                askRunExternalProgamDialog.lblDescription.Text = "Files of the ECU Flash Programming Tool's types then open with it when you double-click them.";
                askRunExternalProgamDialog.checkBoxStartPrgram.Checked = ("0" != associate);
                asyncShowDialogResult.uiActionResult = UIAction.ShowUIDialogWithStdSize(askRunExternalProgamDialog, BackgroundWindow.backgroundForm);
                if (UIAction.UIActionResult.Next == asyncShowDialogResult.uiActionResult)
                {
                    PropertyStore.GlobalProperties.AddProperty("EFPT_FILEASSOCIATIONS", askRunExternalProgamDialog.checkBoxStartPrgram.Checked ? "1" : "0");
                }
            }
            else
            {
                asyncShowDialogResult.uiActionResult = UIAction.UIActionResult.Next;
                asyncShowDialogResult.uiResultString = String.Empty;
                PropertyStore.GlobalProperties.AddProperty("EFPT_FILEASSOCIATIONS", "0" == associate ? "0" : "1");
            }
            LastDlgResult = asyncShowDialogResult;
            return asyncShowDialogResult;
        }

        /// <summary>
        /// Blocks the setup when the folder of the property SearchPath does not exist.
        /// </summary>
        /// <param name="args">the action's arguments (not used)</param>
        /// <returns>Result of this action</returns>
        private UIAction.UIActionResult ShowBlockSearchPathNotFound(out string uiResultString, object args)
        {
            uiResultString = string.Empty;
            string searchPath = PropertyStore.GlobalProperties.GetProperty("SearchPath");

            if (!String.IsNullOrEmpty(searchPath) && Directory.Exists(searchPath))
            {
                return UIAction.UIActionResult.Next;
            }

            Log.Logger.Error("The search path <{0}> does not exist. Setup will abort now.", searchPath);
            BackgroundWindow.backgroundForm.Invoke((AsyncShowDialogWithArgsDelegate)this.AsyncShowBlockSearchPathNotFound, new object[] { new object[] { searchPath } });
            return UIAction.UIActionResult.Cancel;
        }

        /// <summary>
        /// Asynchronously shows a message informing, that the search path does not exist
        /// </summary>
        /// <param name="args">the search path</param>
        /// <returns>last dialog result.</returns>
        private AsyncShowDialogResult AsyncShowBlockSearchPathNotFound(object[] args)
        {
            AsyncShowDialogResult showResult = new AsyncShowDialogResult();

            if (!CmdLineOptions.ClOptions.NoGui)
            {
                MessageBox.Show(BackgroundWindow.backgroundForm,
                                string.Format("The search path \"{0}\" does not exist." + "\n\n" +
                                "Setup will abort now.", args[0]),
                                Resources.Title_TornetecSetup,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
            }

            LastDlgResult = showResult;

            return showResult;
        }

        /// <summary>
        /// Same pattern as ShowGetCustomObjectsPathDialog: the dialog runs on the background form's
        /// thread, and a null return is treated as Cancel with an empty result string.
        /// </summary>
        private UIAction.UIActionResult ShowGetThreeDLibraryPathDialog(out string uiResultString, object args)
        {
            var retObj = BackgroundWindow.backgroundForm.Invoke(new AsyncShowDialogWithArgsDelegate(AsyncShowGetThreeDLibraryPathDialog), new[] { args });
            if (retObj != null)
            {
                var res = retObj as AsyncShowDialogResult;
                uiResultString = res.uiResultString;
                return res.uiActionResult;
            }
            Log.Logger.Error("AsyncShowGetThreeDLibraryPathDialog returned null.");
            uiResultString = string.Empty;
            return UIAction.UIActionResult.Cancel;
        }

        /// <summary>
        /// Asynchronously shows a question, if an older installed version of the product named in
        /// the "name" argument is to be updated
        /// </summary>
        /// <param name="args">more arguments</param>
        /// <returns>last dialog result.</returns>
        private AsyncShowDialogResult AsyncShowWarningOlderVersionInstalled(object[] args)
        {
            String productName = ProductNameFromArgs(args);
            AsyncShowDialogResult showResult = new AsyncShowDialogResult();

            if (!CmdLineOptions.ClOptions.NoGui)
            {
                // Cancel is preselected as the default, so an accidental Enter leaves the
                // installed version in place.
                DialogResult yesNoResult = MessageBox.Show(BackgroundWindow.backgroundForm,
                                "An older version of " + productName + " is already installed." + "\n\n" +
                                "Click OK to update " + productName + " or Cancel to exit.",
                                Resources.Title_TornetecSetup,
                                MessageBoxButtons.OKCancel,
                                MessageBoxIcon.Information,
                                MessageBoxDefaultButton.Button2);

                if (yesNoResult == DialogResult.OK)
                {
                    showResult.uiActionResult = UIAction.UIActionResult.Next;
                }
                else if (yesNoResult == DialogResult.Cancel)
                {
                    showResult.uiActionResult = UIAction.UIActionResult.Cancel;
                }
            }

            LastDlgResult = showResult;

            return showResult;
        }

        /// <summary>
        /// Asynchronously shows a message informing, that the same version of the product named in
        /// the "name" argument is already installed
        /// </summary>
        /// <param name="args">more arguments</param>
        /// <returns>last dialog result.</returns>
        private AsyncShowDialogResult AsyncShowBlockSameVersionInstalled(object[] args)
        {
            String productName = ProductNameFromArgs(args);
            AsyncShowDialogResult showResult = new AsyncShowDialogResult();

            if (!CmdLineOptions.ClOptions.NoGui)
            {
                MessageBox.Show(BackgroundWindow.backgroundForm,
                                productName + " is already installed." + "\n\n" +
                                "Setup will abort now.",
                                Resources.Title_TornetecSetup,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
            }

            LastDlgResult = showResult;

            return showResult;
        }

        /// <summary>
        /// The "name" entry of the semicolon-separated parts of args[0], as the version checks read it.
        /// </summary>
        private static String ProductNameFromArgs(object[] args)
        {
            String productName = "Unknown Product";

            if (args != null)
            {
                CmdArgParser parser = new CmdArgParser(args[0].ToString().Split(';'));

                if (parser["name"] != null && parser["name"][0] != null)
                    productName = parser["name"][0].ToString();
            }
            return productName;
        }
    }
}
