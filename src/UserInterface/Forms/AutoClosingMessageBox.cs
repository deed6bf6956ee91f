using System;
using System.Drawing;
using System.Windows.Forms;

namespace torneTec.SetupGen.Bootstrapper.UserInterface.Forms
{
    /// <summary>
    /// A message box with OK and Cancel that closes by itself with OK when nobody answers within
    /// the given time, so an unattended setup goes on.
    /// </summary>
    public class AutoClosingMessageBox : Form
    {
        private Label lblText;
        private Button btnOk;
        private Button btnCancel;
        private Timer closeTimer;

        /// <summary>
        /// Creates the message box.
        /// </summary>
        /// <param name="text">The message.</param>
        /// <param name="caption">The title.</param>
        /// <param name="timeout">The time in milliseconds after which the box closes with OK.</param>
        private AutoClosingMessageBox(string text, string caption, int timeout)
        {
            this.lblText = new Label();
            this.btnOk = new Button();
            this.btnCancel = new Button();
            this.closeTimer = new Timer();
            this.SuspendLayout();

            this.lblText.AutoSize = true;
            this.lblText.Location = new Point(12, 12);
            this.lblText.MaximumSize = new Size(460, 0);
            this.lblText.UseMnemonic = false;
            this.lblText.Text = text;

            this.btnOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnOk.DialogResult = DialogResult.OK;
            this.btnOk.Size = new Size(75, 23);
            this.btnOk.TabIndex = 0;
            this.btnOk.Text = "OK";

            this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Cancel";

            this.closeTimer.Interval = timeout;
            this.closeTimer.Tick += new EventHandler(this.closeTimer_Tick);

            this.AcceptButton = this.btnOk;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.lblText);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.TopMost = true;
            this.Text = caption;

            // The box grows with the message; the buttons sit below it at the right.
            Size textSize = this.lblText.GetPreferredSize(new Size(460, 0));
            int width = Math.Max(textSize.Width + 24, 200);
            this.ClientSize = new Size(width, textSize.Height + 60);
            this.btnCancel.Location = new Point(width - 87, textSize.Height + 25);
            this.btnOk.Location = new Point(width - 168, textSize.Height + 25);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Shows the message box and waits for the answer or the end of the time.
        /// </summary>
        /// <param name="text">The message.</param>
        /// <param name="caption">The title.</param>
        /// <param name="timeout">The time in milliseconds after which the box closes with OK.</param>
        /// <returns>OK, or Cancel when the user cancelled.</returns>
        public static DialogResult Show(string text, string caption, int timeout)
        {
            using (AutoClosingMessageBox box = new AutoClosingMessageBox(text, caption, timeout))
            {
                box.closeTimer.Start();
                DialogResult result = box.ShowDialog();
                box.closeTimer.Stop();
                return result;
            }
        }

        /// <summary>
        /// Closes the box with OK when the time is up.
        /// </summary>
        private void closeTimer_Tick(object sender, EventArgs e)
        {
            this.closeTimer.Stop();
            this.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Clean up the resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.closeTimer.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
