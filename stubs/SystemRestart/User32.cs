// Stand-in for the Windows reboot/shutdown call (user32 ExitWindowsEx): records the request in %windir%\host-calls.log and never restarts this machine.
using System;
using System.Globalization;
using System.IO;

namespace SystemRestart
{
    /// <summary>
    /// The shutdown function of user32.dll as the bootstrapper calls it.
    /// </summary>
    public static class User32
    {
        /// <summary>
        /// Logs off, shuts down or restarts the system (here: records the request only).
        /// </summary>
        /// <param name="uFlags">EWX_* shutdown type and options.</param>
        /// <param name="dwReason">SHTDN_REASON_* reason code.</param>
        /// <returns>True when the request was accepted.</returns>
        public static bool ExitWindowsEx(uint uFlags, uint dwReason)
        {
            string windir = Environment.GetEnvironmentVariable("windir");
            Directory.CreateDirectory(windir);
            string line = String.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-ddTHH:mm:ss} ExitWindowsEx uFlags=0x{1:X8} dwReason=0x{2:X8}",
                DateTime.Now, uFlags, dwReason);
            File.AppendAllText(Path.Combine(windir, "host-calls.log"), line + Environment.NewLine);
            return true;
        }
    }
}
