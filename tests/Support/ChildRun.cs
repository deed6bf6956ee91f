using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace torneTec.SetupGen.Bootstrapper.Tests.Support
{
    /// <summary>
    /// Runs BootStrapper.exe under Mono as a child process with Windows folders and a registry of
    /// its own under a root folder (as tools/host-env.sh sets them for a run).
    /// </summary>
    internal static class ChildRun
    {
        /// <summary>
        /// Starts the program and waits for it.
        /// </summary>
        /// <param name="programFolder">folder holding BootStrapper.exe</param>
        /// <param name="root">root of the run's Windows folders and registry, created if needed</param>
        /// <param name="arguments">the command line</param>
        /// <param name="log">the text of every torneTecInstaller.log under the root</param>
        /// <returns>the process exit code (the low 8 bits of the program's exit code)</returns>
        public static int Run(string programFolder, string root, string arguments, out string log)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(programFolder, "BootStrapper.exe") + "\" " + arguments);
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            string windir = Path.Combine(root, "Windows");
            Set(start, Path.Combine(root, "Program Files"), "ProgramFiles", "ProgramW6432");
            Set(start, Path.Combine(root, "Program Files", "Common Files"), "CommonProgramFiles", "CommonProgramW6432");
            Set(start, Path.Combine(root, "ProgramData"), "ProgramData", "ALLUSERSPROFILE");
            Set(start, windir, "windir", "WINDIR", "SystemRoot");
            Set(start, Path.Combine(root, "Temp"), "TEMP", "TMP", "TMPDIR");
            Set(start, Path.Combine(root, "registry"), "MONO_REGISTRY_PATH");
            Directory.CreateDirectory(Path.Combine(windir, "assembly"));
            Directory.CreateDirectory(Path.Combine(windir, "System32"));
            // the Windows version comes from the stand-in kernel32.dll that the test run's windir holds
            File.Copy(Path.Combine(Environment.GetEnvironmentVariable("windir"), "System32", "kernel32.dll"),
                Path.Combine(windir, "System32", "kernel32.dll"), true);
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(start))
            {
                process.StandardOutput.ReadToEndAsync();
                process.StandardError.ReadToEndAsync();
                if (!process.WaitForExit(120000))
                {
                    process.Kill();
                    throw new TimeoutException("BootStrapper.exe did not end within two minutes.");
                }
                StringBuilder text = new StringBuilder();
                foreach (string file in Directory.GetFiles(root, "torneTecInstaller.log", SearchOption.AllDirectories))
                {
                    text.Append(File.ReadAllText(file));
                }
                log = text.ToString();
                return process.ExitCode;
            }
        }

        private static void Set(ProcessStartInfo start, string folder, params string[] names)
        {
            Directory.CreateDirectory(folder);
            foreach (string name in names)
            {
                start.EnvironmentVariables[name] = folder;
            }
        }
    }
}
