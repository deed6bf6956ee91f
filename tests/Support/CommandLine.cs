using System.Reflection;
using torneTec.SetupGen.Bootstrapper.CommandLineOptions;

namespace torneTec.SetupGen.Bootstrapper.Tests.Support
{
    /// <summary>
    /// Parses a command line as the program's start does. The program parses once per process
    /// (CmdLineOptions.IsInitialized); tests parse again after clearing that flag.
    /// </summary>
    internal static class CommandLine
    {
        public static bool Parse(params string[] args)
        {
            typeof(CmdLineOptions).GetField("m_IsInitialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            return CmdLineOptions.ParseCommandLine(args, false);
        }
    }
}
