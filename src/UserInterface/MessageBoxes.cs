using System.Windows.Forms;
using torneTec.SetupGen.Bootstrapper.CommandLineOptions;
using torneTec.SetupGen.Bootstrapper.UserInterface.Forms.Resources;

namespace torneTec.SetupGen.Bootstrapper.UserInterface
{
    /// <summary>
    /// The message boxes of the setup that more than a plain MessageBox.Show call needs. All of
    /// them belong to the background window, except the cancel confirmation, which belongs to the
    /// page being cancelled.
    /// </summary>
    public static class MessageBoxes
    {
        /// <summary>
        /// Asks whether the setup shall really be cancelled.
        /// </summary>
        /// <param name="owner">The wizard page on which Cancel was clicked.</param>
        /// <returns>Yes to cancel the setup, No to stay on the page.</returns>
        public static DialogResult ShowUIDialogWithStdSize_ConfirmCancel(Form owner)
        {
            return MessageBox.Show(owner, "Do you really want to cancel the setup?", Resources.Title_TornetecSetup,
                MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
        }

        /// <summary>
        /// Tells that the chosen installation folder is not empty or cannot be used.
        /// </summary>
        /// <param name="path">The chosen folder.</param>
        public static void UIAction_ShowGetInstallPathDialog_ErrorError(string path)
        {
            MessageBox.Show(BackgroundWindow.backgroundForm, string.Format(Resources.UIAction_ShowGetInstallPathDialog_Error_Text, path),
                Resources.Title_TornetecSetup, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Warns that the chosen folder exists already.
        /// </summary>
        /// <param name="path">The chosen folder.</param>
        /// <returns>OK to use the folder, Cancel to choose another one.</returns>
        public static DialogResult UIAction_ShowGetInstallPathDialog_WarningWarning(string path)
        {
            return MessageBox.Show(BackgroundWindow.backgroundForm,
                string.Format("The folder \"{0}\" already exists. Click OK to use it or Cancel to select another folder.", path),
                Resources.Title_TornetecSetup, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
        }

        /// <summary>
        /// Tells that no valid key file was chosen.
        /// </summary>
        public static void UIAction_ShowGetLicenseFilePathDialog_KeyFileError()
        {
            MessageBox.Show(BackgroundWindow.backgroundForm, "The key file does not exist or is not valid. Select a valid key file.",
                Resources.Title_TornetecSetup, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Tells that the chosen folder holds no MATLAB installation.
        /// </summary>
        /// <param name="path">The chosen folder.</param>
        public static void UIAction_ShowGetMATLABPathDialog_ErrorError(string path)
        {
            MessageBox.Show(BackgroundWindow.backgroundForm, string.Format(Resources.UIAction_ShowGetMATLABPathDialog_Error_Text, path),
                Resources.Title_TornetecSetup, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Asks whether the product shall really be removed.
        /// </summary>
        /// <returns>Yes to remove the product.</returns>
        public static DialogResult Bootstrapper_Uninstall_ConfirmUninstall()
        {
            return MessageBox.Show(BackgroundWindow.backgroundForm, "Do you really want to remove the product from your computer?",
                Resources.Title_TornetecSetup, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
        }

        /// <summary>
        /// Tells that the product is installed already and asks whether to install a further
        /// instance of it.
        /// </summary>
        /// <returns>Yes to install a further instance, No to end the setup.</returns>
        public static DialogResult Bootstrapper_InstallOrModify()
        {
            return MessageBox.Show(BackgroundWindow.backgroundForm,
                "The product is already installed.\n\nClick Yes to install a further instance of the product or No to end the setup. " +
                "To modify, repair or remove an installed instance, run the setup from the list of installed programs.",
                Resources.Title_TornetecSetup, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
        }

        /// <summary>
        /// Asks whether the computer may be restarted now to complete the setup.
        /// </summary>
        /// <returns>OK to restart now, Cancel to restart later. A silent run (--nogui) asks no one
        /// and restarts: keeping it from that is what --noreboot, allowed only with --nogui, is for.</returns>
        public static DialogResult Bootstrapper_AskForReboot()
        {
            if (CmdLineOptions.ClOptions.NoGui)
            {
                return DialogResult.OK;
            }
            return MessageBox.Show(BackgroundWindow.backgroundForm,
                "The computer must be restarted to complete the setup. Click OK to restart now or Cancel to restart later.",
                Resources.Title_TornetecSetup, MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
        }

        /// <summary>
        /// Tells that the setup needs administrator rights.
        /// </summary>
        public static void Bootstrapper_CheckPreconditions_NotAdminError()
        {
            // a silent run (--nogui) shows nothing: the log and the exit code tell
            if (CmdLineOptions.ClOptions.NoGui)
            {
                return;
            }
            MessageBox.Show(BackgroundWindow.backgroundForm,
                "torneTec Setup needs administrator rights. Run the setup as an administrator.",
                Resources.Title_TornetecSetup, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Tells that the setup needs Windows Installer 4.5 or later.
        /// </summary>
        public static void Bootstrapper_CheckPreconditions_NotMsi45Error()
        {
            // a silent run (--nogui) shows nothing: the log and the exit code tell
            if (CmdLineOptions.ClOptions.NoGui)
            {
                return;
            }
            MessageBox.Show(BackgroundWindow.backgroundForm,
                "torneTec Setup needs Windows Installer 4.5 or later. Install it and run the setup again.",
                Resources.Title_TornetecSetup, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Tells that the installation, modification or repair is complete.
        /// </summary>
        public static void Bootstrapper_Finished_Note()
        {
            MessageBox.Show(BackgroundWindow.backgroundForm, "torneTec Setup has completed successfully.",
                Resources.Title_TornetecSetup, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Tells that the product has been removed.
        /// </summary>
        public static void Bootstrapper_Finished_Remove_Note()
        {
            MessageBox.Show(BackgroundWindow.backgroundForm, "The product has been removed from your computer.",
                Resources.Title_TornetecSetup, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}
