using System;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace torneTec.SetupGen.Bootstrapper.UserInterface.Forms
{
    /// <summary>
    /// The splash screen shown while the setup starts. The caller sets the picture
    /// (BackgroundImage), the status text and the version text.
    /// </summary>
    public class SplashDialog : Form
    {
        /// <summary>
        /// The shortest time in milliseconds the splash screen stays on the screen.
        /// </summary>
        private const int MinimumDisplayTime = 2000;

        /// <summary>
        /// The status text, at the bottom left.
        /// </summary>
        public Label lblStatus;

        /// <summary>
        /// The name, version and copyright of the setup, at the bottom right.
        /// </summary>
        public Label lblBsVersion;

        /// <summary>
        /// Measures how long the splash screen has been shown.
        /// </summary>
        private Stopwatch m_DisplayTime = new Stopwatch();

        /// <summary>
        /// Creates the splash screen.
        /// </summary>
        public SplashDialog()
        {
            this.lblStatus = new Label();
            this.lblBsVersion = new Label();
            this.SuspendLayout();

            this.lblStatus.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.lblStatus.AutoSize = true;
            this.lblStatus.BackColor = Color.Transparent;
            this.lblStatus.Location = new Point(12, 272);
            this.lblStatus.UseMnemonic = false;

            this.lblBsVersion.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.lblBsVersion.BackColor = Color.Transparent;
            this.lblBsVersion.Location = new Point(150, 272);
            this.lblBsVersion.Size = new Size(338, 16);
            this.lblBsVersion.TextAlign = ContentAlignment.TopRight;
            this.lblBsVersion.UseMnemonic = false;

            this.BackgroundImageLayout = ImageLayout.Stretch;
            this.ClientSize = new Size(500, 300);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.lblBsVersion);
            this.FormBorderStyle = FormBorderStyle.None;
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "torneTec Setup";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Starts measuring the display time.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            m_DisplayTime.Start();
            base.OnShown(e);
        }

        /// <summary>
        /// Closes the splash screen, but not before it has been shown for the minimum time, so
        /// that a fast start does not merely flash it.
        /// </summary>
        public void DelayClose()
        {
            while (m_DisplayTime.IsRunning && m_DisplayTime.ElapsedMilliseconds < MinimumDisplayTime)
            {
                Application.DoEvents();
                Thread.Sleep(50);
            }
            this.Close();
        }
    }
}
