using System.IO;

namespace torneTec.SetupGen.Helpers
{
    /// <summary>
    /// The console of the process that started the setup.
    /// </summary>
    public static class Console
    {
        /// <summary>
        /// Sends console output to the console (or redirected output) the setup was started from,
        /// writing each line through at once, so that it reaches the parent before the setup ends.
        /// </summary>
        public static void ConnectToParentConsole()
        {
            StreamWriter output = new StreamWriter(System.Console.OpenStandardOutput(), System.Console.OutputEncoding);
            output.AutoFlush = true;
            System.Console.SetOut(output);
            StreamWriter error = new StreamWriter(System.Console.OpenStandardError(), System.Console.OutputEncoding);
            error.AutoFlush = true;
            System.Console.SetError(error);
        }
    }
}
