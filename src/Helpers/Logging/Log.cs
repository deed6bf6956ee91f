using System;
using System.Collections;
using System.IO;
using System.Text;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace torneTec.SetupGen.Helpers.Logging
{
    /// <summary>
    /// The bootstrapper's logger: NLog writing to one log file and keeping the messages in memory.
    /// </summary>
    public static class Log
    {
        private const string Layout = "${longdate} ${level:uppercase=true:padding=-5} ${message}";

        private static string m_LogFileName;

        static Log()
        {
            LoggingConfiguration config = new LoggingConfiguration();
            MemoryTarget memory = new MemoryTarget("memory") { Layout = Layout };
            config.AddTarget(memory);
            config.LoggingRules.Add(new LoggingRule("*", LogLevel.Trace, memory));
            LogManager.Configuration = config;
            Logger = LogManager.GetLogger("Bootstrapper");
        }

        /// <summary>
        /// The logger all code writes to.
        /// </summary>
        public static Logger Logger { get; private set; }

        /// <summary>
        /// The file the log is written to at present; null before SetNewLoggingFile.
        /// </summary>
        public static string LogFileName
        {
            get { return m_LogFileName; }
        }

        /// <summary>
        /// Creates the folder of the given log file and sends all further messages to that file.
        /// </summary>
        public static void SetNewLoggingFile(string fileName)
        {
            string fullName = Path.GetFullPath(fileName);
            Directory.CreateDirectory(Path.GetDirectoryName(fullName));

            LoggingConfiguration config = LogManager.Configuration;
            if (config.FindTargetByName("file") != null)
            {
                config.RemoveTarget("file");
            }
            FileTarget file = new FileTarget("file")
            {
                FileName = fullName,
                Layout = Layout,
                Encoding = Encoding.UTF8,
                KeepFileOpen = false,
                ConcurrentWrites = true
            };
            config.AddTarget(file);
            config.LoggingRules.Add(new LoggingRule("*", LogLevel.Trace, file));
            LogManager.Configuration = config;
            m_LogFileName = fullName;
        }

        /// <summary>
        /// Writes every environment variable of the process to the log.
        /// </summary>
        public static void LogEnvars()
        {
            Logger.Trace("Environment variables:");
            foreach (DictionaryEntry entry in Environment.GetEnvironmentVariables())
            {
                Logger.Trace("    {0}={1}", entry.Key, entry.Value);
            }
        }

        /// <summary>
        /// The exception's stack trace followed by those of all inner exceptions.
        /// </summary>
        public static string FullStackTrace(this Exception exception)
        {
            StringBuilder trace = new StringBuilder();
            for (Exception e = exception; e != null; e = e.InnerException)
            {
                if (e != exception)
                {
                    trace.AppendLine();
                    trace.AppendFormat("Inner exception {0}: {1}", e.GetType().FullName, e.Message);
                    trace.AppendLine();
                }
                trace.Append(e.StackTrace);
            }
            return trace.ToString();
        }
    }
}
