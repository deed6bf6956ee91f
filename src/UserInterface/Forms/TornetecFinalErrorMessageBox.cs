/*
 * Builds a fixed-size error dialog in code, with an error icon, a message label, a link label and
 * an OK button, all placed at fixed pixel positions. The message label and the link label get no
 * text here, so their text has to be set before the dialog is shown. Clicking the link passes the
 * link label's text as a path to Process.Start. If that fails, the error is only logged.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using torneTec.SetupGen.Helpers.Logging;

namespace torneTec.SetupGen.Bootstrapper.UserInterface.Forms
{
    /// <summary>
    /// The message at the end of a setup with errors. It names the folder of the log files as a
    /// link that opens the folder.
    /// </summary>
    public class TornetecFinalErrorMessageBox : Form
    {
        /// <summary>
        /// The error message.
        /// </summary>
        public Label lblErrorMessage;

        /// <summary>
        /// The folder of the log files; clicking it opens the folder.
        /// </summary>
        public LinkLabel linkLabelLogDir;

        private PictureBox picErrorIcon;
        private Button btnOk;

        /// <summary>
        /// Creates the message box.
        /// </summary>
        public TornetecFinalErrorMessageBox()
        {
            this.picErrorIcon = new PictureBox();
            this.lblErrorMessage = new Label();
            this.linkLabelLogDir = new LinkLabel();
            this.btnOk = new Button();
            ((System.ComponentModel.ISupportInitialize)(this.picErrorIcon)).BeginInit();
            // Layout stays suspended until ResumeLayout at the end, so the controls are placed
            // without a relayout after each setting.
            this.SuspendLayout();

            this.picErrorIcon.Image = SystemIcons.Error.ToBitmap();
            this.picErrorIcon.Location = new Point(16, 16);
            this.picErrorIcon.Size = new Size(32, 32);
            this.picErrorIcon.TabStop = false;

            this.lblErrorMessage.Location = new Point(60, 16);
            this.lblErrorMessage.Size = new Size(360, 44);
            // With mnemonics off, an ampersand in the message shows as itself instead of marking
            // an access key.
            this.lblErrorMessage.UseMnemonic = false;

            // AutoEllipsis only shortens what is drawn, so a click still uses the full path held
            // in Text.
            this.linkLabelLogDir.AutoEllipsis = true;
            this.linkLabelLogDir.Location = new Point(60, 64);
            this.linkLabelLogDir.Size = new Size(360, 34);
            this.linkLabelLogDir.TabIndex = 1;
            this.linkLabelLogDir.TabStop = true;
            this.linkLabelLogDir.UseMnemonic = false;
            this.linkLabelLogDir.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabelLogDir_LinkClicked);

            this.btnOk.DialogResult = DialogResult.OK;
            // The button's right edge (345 + 75 = 420) lines up with the labels' right edge (60 +
            // 360 = 420), leaving 16 pixels to the client width of 436.
            this.btnOk.Location = new Point(345, 108);
            this.btnOk.Size = new Size(75, 23);
            this.btnOk.TabIndex = 0;
            this.btnOk.Text = "OK";

            this.AcceptButton = this.btnOk;
            // Because OK is both the accept and the cancel button, Enter and Esc both close the
            // dialog with DialogResult.OK.
            this.CancelButton = this.btnOk;
            this.ClientSize = new Size(436, 143);
            this.Controls.Add(this.picErrorIcon);
            this.Controls.Add(this.lblErrorMessage);
            this.Controls.Add(this.linkLabelLogDir);
            this.Controls.Add(this.btnOk);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowIcon = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = Resources.Resources.Title_TornetecSetup;
            ((System.ComponentModel.ISupportInitialize)(this.picErrorIcon)).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Opens the log folder.
        /// </summary>
        private void linkLabelLogDir_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                Process.Start(this.linkLabelLogDir.Text);
                // The link is marked visited only after Process.Start returned without throwing.
                this.linkLabelLogDir.LinkVisited = true;
            }
            catch (Exception ex)
            {
                // The failure is logged and not shown, so the dialog stays open with no message to
                // the user.
                Log.Logger.Error("Cannot open the log folder \"{0}\": {1}", this.linkLabelLogDir.Text, ex.Message);
            }
        }
    }
}
