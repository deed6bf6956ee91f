using System.Windows.Forms;
using torneTec.SetupGen.Bootstrapper.UserInterface.Forms;

namespace torneTec.SetupGen.Bootstrapper.UserInterface
{
    /// <summary>
    /// The main window of the setup, shown behind all wizard pages. It belongs to the thread that
    /// shows it (the UI thread of the setup); the wizard pages are shown on that thread through
    /// backgroundForm.Invoke, and the window owns the message boxes. The form refuses to close, so
    /// it simply ends with the program.
    /// </summary>
    public static class BackgroundWindow
    {
        /// <summary>
        /// The background form: owner of the dialogs and message boxes and the target of Invoke.
        /// Null until ShowBackgroundWindow has run.
        /// </summary>
        public static MainBackgroundForm backgroundForm = null;

        /// <summary>
        /// Creates the background form and shows it.
        /// </summary>
        public static void ShowBackgroundWindow()
        {
            backgroundForm = new MainBackgroundForm();
            backgroundForm.Show();
            Application.DoEvents();
        }

        /// <summary>
        /// Shows the current activity of the setup.
        /// </summary>
        /// <param name="activity">The activity text.</param>
        public static void SetProgressBarActivity(string activity)
        {
            backgroundForm.lblActivity.Text = activity;
            Paint();
        }

        /// <summary>
        /// Sets the number of steps of the progress bar.
        /// </summary>
        /// <param name="maximum">The number of steps.</param>
        public static void SetProgressBarMaximum(int maximum)
        {
            backgroundForm.pbarProgress.Maximum = maximum;
            backgroundForm.lblProgressTotal.Text = maximum.ToString();
            backgroundForm.lblProgressCount.Text = backgroundForm.pbarProgress.Value.ToString();
            Paint();
        }

        /// <summary>
        /// Sets the current step of the progress bar.
        /// </summary>
        /// <param name="value">The current step.</param>
        public static void SetProgressBarValue(int value)
        {
            backgroundForm.pbarProgress.Value = value;
            backgroundForm.lblProgressCount.Text = value.ToString();
            Paint();
        }

        /// <summary>
        /// Moves the progress bar by the given number of steps; a negative number moves it back
        /// (Back in the wizard). The value stays between the bar's minimum and maximum.
        /// </summary>
        /// <param name="steps">The number of steps.</param>
        public static void ProgressBarIncrement(int steps)
        {
            backgroundForm.pbarProgress.Increment(steps);
            backgroundForm.lblProgressCount.Text = backgroundForm.pbarProgress.Value.ToString();
            Paint();
        }

        /// <summary>
        /// Shows the progress bar, which is hidden until the number of steps is known.
        /// </summary>
        public static void ShowProgressBar()
        {
            backgroundForm.pnlProgress.Visible = true;
            Paint();
        }

        /// <summary>
        /// Shows the display name of the product being set up.
        /// </summary>
        /// <param name="displayName">The display name.</param>
        public static void SetLblDisplayname(string displayName)
        {
            backgroundForm.lblDisplaynameSetupInfo.Text = displayName;
            Paint();
        }

        /// <summary>
        /// Shows the subtitle below the display name.
        /// </summary>
        /// <param name="subtitle">The subtitle.</param>
        public static void SetLblSubtitle(string subtitle)
        {
            backgroundForm.lblSubtitle.Text = subtitle;
            Paint();
        }

        /// <summary>
        /// Paints the window at once: while the setup works between the dialogs, no message loop
        /// runs that would paint it later.
        /// </summary>
        private static void Paint()
        {
            Application.DoEvents();
        }
    }
}
