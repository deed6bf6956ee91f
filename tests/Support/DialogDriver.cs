using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;

namespace torneTec.SetupGen.Bootstrapper.Tests.Support
{
    /// <summary>
    /// Plays the user in front of the modal dialogs that code under test shows on the test's
    /// thread: a WinForms timer (it ticks inside the dialogs' message loops) hands each dialog
    /// that opens to the next step, which checks it and clicks one of its buttons or answers it.
    /// A failing step, a dialog no step is left for or a dialog that stays open closes the dialog
    /// with Abort; Run then throws.
    /// </summary>
    internal sealed class DialogDriver
    {
        private readonly Queue<Action<Form>> m_Steps;
        private readonly List<Form> m_Seen = new List<Form>();
        private readonly Stopwatch m_Since = new Stopwatch();
        private Form m_Current;
        private ExceptionDispatchInfo m_Failure;

        private DialogDriver(Action<Form>[] steps)
        {
            m_Steps = new Queue<Action<Form>>(steps);
        }

        /// <summary>
        /// Runs the code with one step per dialog it opens, in order.
        /// </summary>
        /// <returns>The dialogs the steps were given, in order.</returns>
        public static List<Form> Run(System.Action code, params Action<Form>[] steps)
        {
            DialogDriver driver = new DialogDriver(steps);
            using (Timer timer = new Timer { Interval = 50 })
            {
                timer.Tick += driver.OnTick;
                timer.Start();
                code();
            }
            if (driver.m_Failure != null)
            {
                driver.m_Failure.Throw();
            }
            if (driver.m_Steps.Count != 0)
            {
                throw new InvalidOperationException(driver.m_Steps.Count + " step(s) left: fewer dialogs opened than expected");
            }
            return driver.m_Seen;
        }

        /// <summary>A step that clicks the button of the given name on the dialog.</summary>
        public static Action<Form> Click(string buttonName)
        {
            return dialog => Button(dialog, buttonName).PerformClick();
        }

        /// <summary>A step that answers a message box.</summary>
        public static Action<Form> Answer(DialogResult answer)
        {
            return dialog =>
            {
                if (dialog.GetType().Name != "MessageBoxForm")
                {
                    throw new InvalidOperationException("expected a message box, got " + dialog.GetType().Name);
                }
                dialog.DialogResult = answer;
            };
        }

        /// <summary>The button of the given name on the dialog.</summary>
        public static Button Button(Form dialog, string buttonName)
        {
            return (Button)dialog.Controls.Find(buttonName, true)[0];
        }

        private void OnTick(object sender, EventArgs e)
        {
            if (m_Current != null && m_Current.Visible && !m_Current.IsDisposed)
            {
                // a dialog a step acted on must close before the next step comes
                if (m_Since.Elapsed > TimeSpan.FromSeconds(10))
                {
                    Fail(m_Current, new TimeoutException(m_Current.GetType().Name + " stayed open after its step"));
                }
                return;
            }
            m_Current = null;
            Form top = null;
            foreach (Form form in Application.OpenForms)
            {
                if (form.Visible && form.Modal)
                {
                    top = form;
                }
            }
            if (top == null)
            {
                return;
            }
            m_Current = top;
            m_Since.Restart();
            m_Seen.Add(top);
            if (m_Failure != null || m_Steps.Count == 0)
            {
                Fail(top, new InvalidOperationException("unexpected dialog " + top.GetType().Name + " \"" + top.Text + "\""));
                return;
            }
            try
            {
                m_Steps.Dequeue()(top);
            }
            catch (Exception exception)
            {
                Fail(top, exception);
            }
        }

        private void Fail(Form dialog, Exception exception)
        {
            if (m_Failure == null)
            {
                m_Failure = ExceptionDispatchInfo.Capture(exception);
            }
            m_Steps.Clear();
            dialog.DialogResult = DialogResult.Abort;
        }
    }
}
