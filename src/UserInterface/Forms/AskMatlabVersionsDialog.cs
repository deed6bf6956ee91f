namespace torneTec.SetupGen.Bootstrapper.UserInterface.Forms
{
    /// <summary>
    /// Define the form of the MATLAB versions screen. UIActionStore.AsyncShowAskMatlabVersionsDialog
    /// creates it and shows it with the standard dialog size.
    /// </summary>
    public class AskMatlabVersionsDialog : global::System.Windows.Forms.Form
    {
    }
}
