using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace torneTec.SetupGen.Bootstrapper.Tests.Support
{
    /// <summary>
    /// Runs BootStrapper.exe under Mono as a child process with Windows folders and a machine
    /// registry of its own under one root folder (the folders of tools/host-env.sh), and reads
    /// what the runs left there: exit code, log, files, registry values.
    /// </summary>
    /// <remarks>
    /// Several runs of one object share the root, as runs on one computer do (install, then
    /// modify, ...).
    /// </remarks>
    internal sealed class BootstrapperRun
    {
        /// <summary>How long a run may take before it is ended and the test fails.</summary>
        public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(120);

        private readonly Dictionary<string, string> m_folders = new Dictionary<string, string>();

        public BootstrapperRun()
        {
            Root = Path.Combine(Path.GetTempPath(), "run-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(Root);
            // the variables host-env.sh sets, each to its folder under the root
            foreach (Match line in Regex.Matches(File.ReadAllText(HostEnv), "^set_dir (\\w+) \"\\$root/([^\"]*)\"", RegexOptions.Multiline))
            {
                m_folders[line.Groups[1].Value] = Path.Combine(Root, line.Groups[2].Value);
            }
        }

        /// <summary>The repository (four levels above tests/bin/Debug/net48).</summary>
        public static string RepositoryFolder
        {
            get { return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(BootstrapperRun).Assembly.Location), "..", "..", "..", "..")); }
        }

        /// <summary>The build output of BootStrapper.exe with the assemblies it loads.</summary>
        public static string ProgramFolder
        {
            get { return Path.Combine(RepositoryFolder, "src", "bin", "Debug", "net48"); }
        }

        /// <summary>The built BootStrapper.exe.</summary>
        public static string Program
        {
            get { return Path.Combine(ProgramFolder, "BootStrapper.exe"); }
        }

        private static string HostEnv
        {
            get { return Path.Combine(RepositoryFolder, "tools", "host-env.sh"); }
        }

        /// <summary>The root of the Windows folders and the registry of the runs.</summary>
        public string Root { get; private set; }

        /// <summary>
        /// The folder a Windows folder variable (e.g. "CommonProgramFiles", "ProgramData",
        /// "TEMP") points to in the runs.
        /// </summary>
        public string Folder(string variable)
        {
            return m_folders[variable];
        }

        /// <summary>
        /// The folder where the installed bootstrapper of a product lives.
        /// </summary>
        public string InstalledBootstrapperFolder(string mainProductCode)
        {
            return Path.Combine(Folder("CommonProgramFiles"), "torneTec", "Setup", mainProductCode, "Bootstrapper");
        }

        /// <summary>
        /// The folder the logs of a product are copied to at the end of a run.
        /// </summary>
        public string LogFolder(string mainProductCode)
        {
            return Path.Combine(Folder("ProgramData"), "torneTec", mainProductCode.Trim('{', '}'), "torneTecInstaller");
        }

        /// <summary>
        /// Copies BootStrapper.exe and the assemblies beside it into a folder (e.g. an
        /// installation set) and gives the path of the copy.
        /// </summary>
        public static string CopyProgramTo(string folder)
        {
            foreach (string file in Directory.GetFiles(ProgramFolder))
            {
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)), true);
            }
            return Path.Combine(folder, "BootStrapper.exe");
        }

        /// <summary>
        /// Runs the built BootStrapper.exe with the arguments and waits for its end.
        /// </summary>
        public Result Run(params string[] args)
        {
            return RunProgram(Program, args);
        }

        /// <summary>
        /// Runs a BootStrapper.exe (e.g. a copy in an installation set) and waits for its end.
        /// </summary>
        public Result RunProgram(string exe, params string[] args)
        {
            return Drive(exe, null, args);
        }

        /// <summary>
        /// Runs a BootStrapper.exe, works its pages while it runs (e.g. with <see cref="Screen"/>)
        /// and waits for its end.
        /// </summary>
        /// <param name="exe">the program</param>
        /// <param name="pages">what a user does on the pages, or null</param>
        /// <param name="args">the arguments</param>
        public Result Drive(string exe, Action pages, params string[] args)
        {
            using (Process process = Start(exe, args))
            {
                StringBuilder output = new StringBuilder();
                process.OutputDataReceived += (sender, e) => { lock (output) { output.AppendLine(e.Data); } };
                process.ErrorDataReceived += (sender, e) => { lock (output) { output.AppendLine(e.Data); } };
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                try
                {
                    if (pages != null)
                    {
                        pages();
                    }
                }
                catch
                {
                    process.Kill();
                    throw;
                }
                if (!process.WaitForExit((int)Timeout.TotalMilliseconds))
                {
                    process.Kill();
                    throw new TimeoutException("BootStrapper.exe " + string.Join(" ", args) + " did not end within " + Timeout + ".");
                }
                process.WaitForExit();
                lock (output)
                {
                    return new Result(process.ExitCode, output.ToString(), NewestLog());
                }
            }
        }

        /// <summary>
        /// Starts a BootStrapper.exe without waiting, its output redirected.
        /// </summary>
        private Process Start(string exe, params string[] args)
        {
            StringBuilder arguments = new StringBuilder("-c '. \"$0\"; exec mono \"$@\"' ");
            arguments.Append(Quote(HostEnv)).Append(' ').Append(Quote(exe));
            foreach (string arg in args)
            {
                arguments.Append(' ').Append(Quote(arg));
            }
            ProcessStartInfo start = new ProcessStartInfo("bash", arguments.ToString());
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            start.EnvironmentVariables["root"] = Root;
            foreach (KeyValuePair<string, string> folder in m_folders)
            {
                start.EnvironmentVariables[folder.Key] = folder.Value;
            }
            start.EnvironmentVariables.Remove("TMPDIR");
            return Process.Start(start);
        }

        private static string Quote(string arg)
        {
            return "'" + arg.Replace("'", "'\\''") + "'";
        }

        /// <summary>
        /// The text of the newest log of a run under the root that has the run's end (the copy in
        /// ProgramData or, for runs that end early, the one in TEMP), else of the newest, or empty.
        /// </summary>
        private string NewestLog()
        {
            string newest = string.Empty;
            DateTime newestTime = DateTime.MinValue;
            bool newestEnds = false;
            foreach (string log in Directory.GetFiles(Root, "torneTecInstaller.log", SearchOption.AllDirectories))
            {
                string text = File.ReadAllText(log);
                bool ends = text.Contains("BOOTSTRAPPER_GLOBALRETURN");
                DateTime time = File.GetLastWriteTimeUtc(log);
                if ((ends && !newestEnds) || (ends == newestEnds && time > newestTime))
                {
                    newest = text;
                    newestTime = time;
                    newestEnds = ends;
                }
            }
            return newest;
        }

        /// <summary>
        /// A value of a key of the machine registry of the runs (HKLM), or null.
        /// </summary>
        public string RegistryValue(string key, string name)
        {
            string values = Path.Combine(RegistryFolder(key), "values.xml");
            if (!File.Exists(values))
            {
                return null;
            }
            XmlDocument document = new XmlDocument();
            document.Load(values);
            foreach (XmlElement value in document.DocumentElement.GetElementsByTagName("value"))
            {
                if (string.Equals(value.GetAttribute("name"), name, StringComparison.OrdinalIgnoreCase))
                {
                    return value.InnerText;
                }
            }
            return null;
        }

        /// <summary>
        /// Whether a key of the machine registry of the runs (HKLM) exists.
        /// </summary>
        public bool RegistryKeyExists(string key)
        {
            return Directory.Exists(RegistryFolder(key));
        }

        /// <summary>
        /// Writes a string value into the machine registry of the runs (HKLM) while no run is
        /// going on.
        /// </summary>
        public void SetRegistryValue(string key, string name, string value)
        {
            string folder = RegistryFolder(key);
            Directory.CreateDirectory(folder);
            XmlDocument document = new XmlDocument();
            string values = Path.Combine(folder, "values.xml");
            if (File.Exists(values))
            {
                document.Load(values);
            }
            else
            {
                document.AppendChild(document.CreateElement("values"));
            }
            XmlElement element = document.CreateElement("value");
            element.SetAttribute("name", name);
            element.SetAttribute("type", "string");
            element.InnerText = value;
            document.DocumentElement.AppendChild(element);
            document.Save(values);
        }

        /// <summary>
        /// The product codes that the Windows Installer stand-in registered as installed.
        /// </summary>
        public IList<string> InstalledProducts()
        {
            List<string> codes = new List<string>();
            string products = RegistryFolder(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products");
            if (Directory.Exists(products))
            {
                foreach (string product in Directory.GetDirectories(products))
                {
                    string uninstall = RegistryValue(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\" + Path.GetFileName(product) + @"\InstallProperties", "UninstallString");
                    if (uninstall != null)
                    {
                        codes.Add(uninstall.Substring(uninstall.IndexOf("/X", StringComparison.Ordinal) + 2).ToUpperInvariant());
                    }
                }
            }
            return codes;
        }

        /// <summary>
        /// The folder of a key in Mono's registry files (key names in lower case).
        /// </summary>
        private string RegistryFolder(string key)
        {
            return Path.Combine(Folder("MONO_REGISTRY_PATH"), "LocalMachine", key.ToLowerInvariant().Replace('\\', '/'));
        }

        /// <summary>
        /// What a run gave: the process exit code, its output and the log of the run.
        /// </summary>
        internal sealed class Result
        {
            public Result(int exitCode, string output, string log)
            {
                ExitCode = exitCode;
                Output = output;
                Log = log;
            }

            /// <summary>The exit code of the process (the low 8 bits of the code the program returns).</summary>
            public int ExitCode { get; private set; }

            public string Output { get; private set; }

            public string Log { get; private set; }

            /// <summary>
            /// The exit code the program computed (the last BOOTSTRAPPER_GLOBALRETURN of the log),
            /// or null when the log has none.
            /// </summary>
            public int? GlobalReturn
            {
                get
                {
                    MatchCollection returns = Regex.Matches(Log, "BOOTSTRAPPER_GLOBALRETURN: (-?\\d+)");
                    return returns.Count == 0 ? (int?)null : int.Parse(returns[returns.Count - 1].Groups[1].Value);
                }
            }

            public override string ToString()
            {
                // the end of the log tells why a run ended
                string[] lines = Log.Split('\n');
                return "exit code " + ExitCode + ", global return " + GlobalReturn + "\n" + Output + "\n"
                    + string.Join("\n", lines, Math.Max(0, lines.Length - 40), Math.Min(40, lines.Length));
            }
        }
    }
}
