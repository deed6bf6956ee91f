using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using torneTec.SetupGen.Helpers.Logging;

namespace torneTec.SetupGen.Helpers
{
    /// <summary>
    /// Programs that must not run during the setup. They are listed in a text file (programs.txt)
    /// by category: a line "[GUI]" or "[GUIless]" starts a category, each further line names a
    /// program file, e.g. "notepad.exe"; empty lines and lines starting with ";" are skipped.
    /// </summary>
    public static class RunningPrograms
    {
        /// <summary>
        /// Looks for running programs of one category of the list file.
        /// </summary>
        /// <param name="programListFile">The list file.</param>
        /// <param name="category">The category, e.g. "GUI" or "GUIless".</param>
        /// <param name="runningPrograms">The listed programs of the category that run, as listed.</param>
        /// <returns>True if at least one of them runs.</returns>
        public static bool CheckRunningPrograms(string programListFile, string category, out IList<string> runningPrograms)
        {
            runningPrograms = new List<string>();
            IList<string> programs;
            try
            {
                programs = ReadPrograms(programListFile, category);
            }
            catch (Exception ex)
            {
                Log.Logger.Error("Can't read the program list \"{0}\": {1}", programListFile, ex.Message);
                return false;
            }

            foreach (string program in programs)
            {
                Process[] processes = FindProcesses(program);
                if (processes.Length > 0)
                {
                    Log.Logger.Info("Program \"{0}\" ({1}) is running.", program, category);
                    runningPrograms.Add(program);
                }
                foreach (Process process in processes)
                {
                    process.Dispose();
                }
            }
            return runningPrograms.Count > 0;
        }

        /// <summary>
        /// Ends all running processes of the given programs.
        /// </summary>
        /// <param name="programs">Program file names, e.g. "agent.exe".</param>
        public static void KillProceses(IList<string> programs)
        {
            int ownId = Process.GetCurrentProcess().Id;
            foreach (string program in programs)
            {
                foreach (Process process in FindProcesses(program))
                {
                    try
                    {
                        if (process.Id != ownId)
                        {
                            Log.Logger.Info("Ending program \"{0}\" (process {1}).", program, process.Id);
                            process.Kill();
                            process.WaitForExit(10000);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Logger.Error("Can't end program \"{0}\" (process {1}): {2}", program, process.Id, ex.Message);
                    }
                    finally
                    {
                        process.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// The programs listed under the category (compared without regard to case).
        /// </summary>
        private static IList<string> ReadPrograms(string programListFile, string category)
        {
            List<string> programs = new List<string>();
            bool inCategory = false;
            foreach (string rawLine in File.ReadAllLines(programListFile))
            {
                string line = rawLine.Trim();
                if (line.Length == 0 || line.StartsWith(";"))
                {
                    continue;
                }
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    inCategory = String.Equals(line.Substring(1, line.Length - 2).Trim(), category, StringComparison.OrdinalIgnoreCase);
                    continue;
                }
                if (inCategory && !programs.Contains(line))
                {
                    programs.Add(line);
                }
            }
            return programs;
        }

        /// <summary>
        /// The running processes of a program file: process names are the file names without
        /// ".exe", compared without regard to case.
        /// </summary>
        private static Process[] FindProcesses(string program)
        {
            string name = program.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)
                ? program.Substring(0, program.Length - 4)
                : program;
            List<Process> found = new List<Process>();
            foreach (Process process in Process.GetProcesses())
            {
                string processName;
                try
                {
                    processName = process.ProcessName;
                }
                catch (Exception)
                {
                    // The process has ended meanwhile or can't be read.
                    process.Dispose();
                    continue;
                }
                if (String.Equals(processName, name, StringComparison.OrdinalIgnoreCase)
                    || String.Equals(processName, program, StringComparison.OrdinalIgnoreCase))
                {
                    found.Add(process);
                }
                else
                {
                    process.Dispose();
                }
            }
            return found.ToArray();
        }
    }
}
