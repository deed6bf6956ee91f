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
        /// Logs off, shuts down or restarts the system. Here the request is only recorded, as one
        /// line "ExitWindowsEx &lt;uFlags&gt; &lt;dwReason&gt;" appended to %windir%\host-calls.log.
        /// </summary>
        /// <param name="uFlags">EWX_* shutdown type and options.</param>
        /// <param name="dwReason">SHTDN_REASON_* reason code.</param>
        /// <returns>True when the request was accepted.</returns>
        public static bool ExitWindowsEx(uint uFlags, uint dwReason)
        {
            string windir = Environment.GetEnvironmentVariable("windir");
            Directory.CreateDirectory(windir);
            string line = String.Format(CultureInfo.InvariantCulture, "ExitWindowsEx 0x{0:X8} 0x{1:X8}", uFlags, dwReason);
            File.AppendAllText(Path.Combine(windir, "host-calls.log"), line + Environment.NewLine);
            return true;
        }
    }
}
