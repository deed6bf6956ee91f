using System;
using System.IO;
using torneTec.SetupGen.Bootstrapper.UserInterface;

namespace torneTec.SetupGen.Bootstrapper.Tests.Support
{
    /// <summary>
    /// The state the program sets up before it runs actions, for tests that call its classes
    /// in-process: the command line of an unattended install and the (hidden) background window,
    /// which the program shows once per run.
    /// </summary>
    internal static class InProcess
    {
        public static void Start()
        {
            CommandLine.Parse("--install", "--nogui", "--all");
            if (BackgroundWindow.backgroundForm == null)
            {
                BackgroundWindow.ShowBackgroundWindow();
                BackgroundWindow.backgroundForm.Hide();
            }
        }

        /// <summary>
        /// A new empty folder under %TEMP%.
        /// </summary>
        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "test-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
