/*
 * Describes one wizard step of the bootstrapper UI and shows dialogs with a shared position and
 * size. A UIAction bundles a step name, the buttons it offers (Next, Cancel, Back), its arguments
 * and the delegate that shows it. ShowUIDialogWithStdSize is the common way to show a Form. Static
 * fields carry the last dialog's location and sizes over to the next dialog. The Windows Forms
 * dialog result is mapped to a UIActionResult, and Cancel is first confirmed by the user.
 */
using System.Windows.Forms;
using System.Drawing;
using torneTec.SetupGen.Helpers.Logging;
using torneTec.SetupGen.Bootstrapper.UserInterface;

namespace torneTec.SetupGen.Bootstrapper.DataStores
{
    public class UIAction
    {
        public enum UIActionResult { Next, Cancel, Back, Skip, SkippedFalseCondition };
        /// <summary>
        /// A show method reports the step's outcome as a UIActionResult and can return extra text
        /// through uiResult.
        /// </summary>
        public delegate UIActionResult ShowUIDialogWithArgsMethod(out string uiResult, object[] args);

        /// <summary>
        /// The setters are private, so the public constructor fixes these values.
        /// </summary>
        private object[] m_Arguments = new object[0];
        private bool m_HasNextButton = false;
        private bool m_HasCancelButton = false;
        private bool m_HasBackButton = false;

        private ShowUIDialogWithArgsMethod m_ShowWithArgs;

        private string m_Name = string.Empty;

        public object[] Arguments
        {
            get { return m_Arguments; }
            private set { m_Arguments = value; }
        }

        public string Name
        {
          get { return m_Name; }
          private set { m_Name = value; }
        }

        public bool HasNextButton
        {
            get { return m_HasNextButton; }
            private set { m_HasNextButton = value; }
        }

        public bool HasCancelButton
        {
            get { return m_HasCancelButton; }
            private set { m_HasCancelButton = value; }
        }

        public bool HasBackButton
        {
            get { return m_HasBackButton; }
            private set { m_HasBackButton = value; }
        }

        public ShowUIDialogWithArgsMethod ShowWithArgs
        {
            get { return m_ShowWithArgs; }
            private set { m_ShowWithArgs = value; }
        }

        /// <summary>
        /// arguments is stored as given, so passing null replaces the empty-array default.
        /// </summary>
        public UIAction(string name, bool hasNextButton, bool hasCancelButton, bool hasBackButton, object[] arguments, ShowUIDialogWithArgsMethod showMethod)
        {
            this.Name = name;
            this.HasNextButton = hasNextButton;
            this.HasCancelButton = hasCancelButton;
            this.HasBackButton = hasBackButton;
            this.ShowWithArgs = showMethod;
            this.Arguments = arguments;
        }


        /// <summary>
        /// Shared by every dialog shown through ShowUIDialogWithStdSize. Sizable and fixed-border
        /// dialogs keep separate sizes, so one kind does not resize the other.
        /// </summary>
        private static Point globalDialogLocation;
        private static Size globalDialogSize;
        private static Size globalDialogResizableSize;
        private static bool globalDialogLocationInitialized = false;

        /// <summary>
        /// Hides the parameterless constructor, so every instance comes through the public one.
        /// </summary>
        private UIAction()
        {
        }

        /// <summary>
        /// show the passed dialog and remember location and size to use these for every dialog (Cancel-Confirmation must be exluded)
        /// </summary>
        /// <param name="dialog"></param>
        /// <param name="parentDialog">Must be used always!
        /// It is needed to handle minimzing of bootstapper after cancel</param>
        /// <returns></returns>
        public static UIActionResult ShowUIDialogWithStdSize(Form dialog, Form parentDialog)
        {
            // A null parent leaves the dialog's existing owner untouched.
            if (parentDialog != null)
                if (dialog.Owner != parentDialog)
                    dialog.Owner = parentDialog;

            dialog.StartPosition = FormStartPosition.Manual;

            // The first dialog ever shown is centred on its parent at its own size. Later dialogs
            // open at the saved location with the saved size for their border style.
            if (globalDialogLocationInitialized)
            {
                dialog.Location = globalDialogLocation;
                if (dialog.FormBorderStyle == FormBorderStyle.Sizable)
                    dialog.Size = globalDialogResizableSize;
                else
                    dialog.Size = globalDialogSize;
            }
            else
                dialog.StartPosition = FormStartPosition.CenterParent;

            UIActionResult uiActionResult;
            bool repeatDialogBecauseOfCancel;
            do
            {
                repeatDialogBecauseOfCancel = false;

                // Call ShowDialog and evaluate result
                DialogResult showDialogResult = dialog.ShowDialog();

                // Read after ShowDialog returns, so it captures any move or resize the user made
                // before closing.
                if (dialog.FormBorderStyle == FormBorderStyle.Sizable)
                    globalDialogResizableSize = dialog.Size;
                else
                    globalDialogSize = dialog.Size;

                // Save this action's location
                if (globalDialogLocationInitialized)
                {
                    globalDialogLocation = dialog.Location;
                    dialog.Location = globalDialogLocation;
                    if (dialog.FormBorderStyle == FormBorderStyle.Sizable)
                        globalDialogResizableSize = dialog.Size;
                    else
                        globalDialogSize = dialog.Size;
                }
                else
                {
                    // Switching to Manual here makes a re-show after a declined cancel open where
                    // the user left it instead of re-centring. On this first pass both saved sizes
                    // take the dialog's size. For example, a 500x400 dialog sets 500x400 for fixed
                    // and sizable dialogs alike, until a sizable dialog is closed.
                    dialog.StartPosition = FormStartPosition.Manual;

                    globalDialogLocation = dialog.Location;
                    globalDialogSize = dialog.Size;
                    globalDialogResizableSize = globalDialogSize;
                    globalDialogLocationInitialized = true;
                }

                // This default covers any result the switch does not map, such as None, Yes, No or
                // Abort.
                uiActionResult = UIActionResult.Cancel;

                switch (showDialogResult)
                {
                    //cancel 
                    case DialogResult.Cancel:
                        // Only a Yes from the confirmation ends the loop with Cancel. Any other
                        // answer records "0" and shows the same dialog again.
                        DialogResult dialogResult = MessageBoxes.ShowUIDialogWithStdSize_ConfirmCancel(dialog);
                        if (DialogResult.Yes == dialogResult)
                        {
                            Log.Logger.Trace("Cancel confirmed.");
                            // Stored in the global properties: "1" marks a confirmed cancel and
                            // "0" a declined one.
                            Globals.Properties.AddProperty("_BsSkipSetupByUser", "1");
                            uiActionResult = UIActionResult.Cancel;
                        }
                        else
                        {
                            Log.Logger.Trace("Cancel canceled.");
                            Globals.Properties.AddProperty("_BsSkipSetupByUser", "0");
                            repeatDialogBecauseOfCancel = true;
                        }
                        break;
                    // A dialog reports Skip by closing with Ignore.
                    case DialogResult.Ignore:
                        uiActionResult = UIActionResult.Skip;
                        break;
                    // Next button
                    case DialogResult.OK:
                        uiActionResult = UIActionResult.Next;
                        break;
                    // Back button
                    case DialogResult.Retry:
                        uiActionResult = UIActionResult.Back;
                        break;
                    // should not be called
                    case DialogResult.None:
                        break;
                    // should not be called
                    case DialogResult.Yes:
                        break;
                    // should not be called
                    case DialogResult.No:
                        break;
                }

            } while (repeatDialogBecauseOfCancel);

            // A confirmed Cancel and an unmapped result both return Cancel. Only the
            // _BsSkipSetupByUser property set to "1" by this call marks a confirmed one.
            return uiActionResult;
        }
    }
}
