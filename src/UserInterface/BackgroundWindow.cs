using System;
using System.Threading;
using System.Windows.Forms;
using torneTec.SetupGen.Bootstrapper.UserInterface.Forms;

namespace torneTec.SetupGen.Bootstrapper.UserInterface
{
    /// <summary>
    /// The main window of the setup, shown behind all wizard pages. It runs on a UI thread of its
    /// own, so it stays responsive while the setup works; every wizard page is shown on that thread
    /// through backgroundForm.Invoke, and the window owns the message boxes.
    /// </summary>
    public static class BackgroundWindow
    {
        /// <summary>
        /// The background form: owner of the dialogs and message boxes and the target of Invoke.
        /// Null until ShowBackgroundWindow has run.
        /// </summary>
        public static MainBackgroundForm backgroundForm = null;

        /// <summary>
        /// The UI thread that owns the background form.
        /// </summary>
        private static Thread m_UIThread = null;

        /// <summary>
        /// Creates the background form on a new UI thread, shows it and returns once it is shown.
        /// The form refuses to close, so the thread is a background thread that ends with the
        /// program. An error while creating the form is thrown to the caller.
        /// </summary>
        public static void ShowBackgroundWindow()
        {
            Exception createError = null;
            using (ManualResetEvent formShown = new ManualResetEvent(false))
            {
                m_UIThread = new Thread(() =>
                {
                    try
                    {
                        backgroundForm = new MainBackgroundForm();
                    }
                    catch (Exception ex)
                    {
                        createError = ex;
                        formShown.Set();
                        return;
                    }
                    backgroundForm.Shown += (sender, e) => formShown.Set();
                    Application.Run(backgroundForm);
                });
                m_UIThread.Name = "BackgroundWindow";
                m_UIThread.IsBackground = true;
                m_UIThread.SetApartmentState(ApartmentState.STA);
                m_UIThread.Start();
                formShown.WaitOne();
            }
            if (createError != null)
                throw new InvalidOperationException("The background window could not be created: " + createError.Message, createError);
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => EndBackgroundWindow();
        }

        /// <summary>
        /// Ends the UI thread of the background form when the program ends. The form cancels
        /// every attempt to close it, so its message loop is ended instead.
        /// </summary>
        private static void EndBackgroundWindow()
        {
            if (m_UIThread.IsAlive)
            {
                backgroundForm.BeginInvoke((MethodInvoker)Application.ExitThread);
                m_UIThread.Join(2000);
            }
        }

        /// <summary>
        /// Shows the current activity of the setup.
        /// </summary>
        /// <param name="activity">The activity text.</param>
        public static void SetProgressBarActivity(string activity)
        {
            RunOnFormThread(() => backgroundForm.lblActivity.Text = activity);
        }

        /// <summary>
        /// Sets the number of steps of the progress bar.
        /// </summary>
        /// <param name="maximum">The number of steps.</param>
        public static void SetProgressBarMaximum(int maximum)
        {
            RunOnFormThread(() =>
            {
                backgroundForm.pbarProgress.Maximum = maximum;
                backgroundForm.lblProgressTotal.Text = maximum.ToString();
                backgroundForm.lblProgressCount.Text = backgroundForm.pbarProgress.Value.ToString();
            });
        }

        /// <summary>
        /// Sets the current step of the progress bar.
        /// </summary>
        /// <param name="value">The current step.</param>
        public static void SetProgressBarValue(int value)
        {
            RunOnFormThread(() =>
            {
                backgroundForm.pbarProgress.Value = value;
                backgroundForm.lblProgressCount.Text = value.ToString();
            });
        }

        /// <summary>
        /// Moves the progress bar by the given number of steps; a negative number moves it back
        /// (Back in the wizard). The value stays between the bar's minimum and maximum.
        /// </summary>
        /// <param name="steps">The number of steps.</param>
        public static void ProgressBarIncrement(int steps)
        {
            RunOnFormThread(() =>
            {
                backgroundForm.pbarProgress.Increment(steps);
                backgroundForm.lblProgressCount.Text = backgroundForm.pbarProgress.Value.ToString();
            });
        }

        /// <summary>
        /// Shows the progress bar, which is hidden until the number of steps is known.
        /// </summary>
        public static void ShowProgressBar()
        {
            RunOnFormThread(() => backgroundForm.pnlProgress.Visible = true);
        }

        /// <summary>
        /// Shows the display name of the product being set up.
        /// </summary>
        /// <param name="displayName">The display name.</param>
        public static void SetLblDisplayname(string displayName)
        {
            RunOnFormThread(() => backgroundForm.lblDisplaynameSetupInfo.Text = displayName);
        }

        /// <summary>
        /// Shows the subtitle below the display name.
        /// </summary>
        /// <param name="subtitle">The subtitle.</param>
        public static void SetLblSubtitle(string subtitle)
        {
            RunOnFormThread(() => backgroundForm.lblSubtitle.Text = subtitle);
        }

        /// <summary>
        /// Runs the given change of the form on the thread that owns the form and waits for it.
        /// </summary>
        /// <param name="change">The change.</param>
        private static void RunOnFormThread(MethodInvoker change)
        {
            if (backgroundForm.InvokeRequired)
                backgroundForm.Invoke(change);
            else
                change();
        }
    }
}
