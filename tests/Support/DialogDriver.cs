using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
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
                throw new InvalidOperationException(driver.m_Steps.Count + " step(s) left: fewer dialogs opened than expected: "
                    + string.Join(", ", driver.m_Seen.ConvertAll(Describe)));
            }
            return driver.m_Seen;
        }

        /// <summary>
        /// A step that clicks the button, radio button or check box of the given name on the
        /// dialog; as a mouse click does, it takes the focus first.
        /// </summary>
        public static Action<Form> Click(string buttonName)
        {
            return dialog =>
            {
                ButtonBase button = (ButtonBase)dialog.Controls.Find(buttonName, true)[0];
                button.Select();
                if (button is CheckBox)
                {
                    ((CheckBox)button).Checked = !((CheckBox)button).Checked;
                }
                else if (button is RadioButton)
                {
                    ((RadioButton)button).PerformClick();
                }
                else
                {
                    ((Button)button).PerformClick();
                }
            };
        }

        /// <summary>A step that answers a message box, when given, one with the given text.</summary>
        public static Action<Form> Answer(DialogResult answer, string text = null)
        {
            return dialog =>
            {
                if (dialog.GetType().Name != "MessageBoxForm" || (text != null && Describe(dialog) != Describe(dialog.Text, text)))
                {
                    throw new InvalidOperationException("expected a message box" + (text == null ? string.Empty : " \"" + text + "\"") + ", got " + Describe(dialog));
                }
                dialog.DialogResult = answer;
            };
        }

        /// <summary>The controls of the given type on the control, at any depth, in order.</summary>
        public static List<T> All<T>(Control control) where T : Control
        {
            List<T> found = new List<T>();
            foreach (Control child in control.Controls)
            {
                if (child is T)
                {
                    found.Add((T)child);
                }
                found.AddRange(All<T>(child));
            }
            return found;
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
                Fail(top, new InvalidOperationException("unexpected dialog " + Describe(top)));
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

        /// <summary>
        /// The dialog's type and title, and a message box's text (Mono keeps it in a field).
        /// </summary>
        private static string Describe(Form dialog)
        {
            FieldInfo text = dialog.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
            return text == null ? dialog.GetType().Name + " \"" + dialog.Text + "\"" : Describe(dialog.Text, (string)text.GetValue(dialog));
        }

        private static string Describe(string title, string text)
        {
            return "MessageBoxForm \"" + title + "\": " + text;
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
