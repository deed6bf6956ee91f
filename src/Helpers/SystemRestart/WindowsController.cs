using System.ComponentModel;
using torneTec.SetupGen.Helpers.Logging;

namespace torneTec.SetupGen.Helpers.SystemRestart
{
    /// <summary>
    /// Restarts Windows on behalf of the setup.
    /// </summary>
    public static class WindowsController
    {
        private const uint EWX_REBOOT = 0x00000002;
        private const uint EWX_FORCEIFHUNG = 0x00000010;

        private const uint SHTDN_REASON_MAJOR_APPLICATION = 0x00040000;
        private const uint SHTDN_REASON_MINOR_INSTALLATION = 0x00000002;
        private const uint SHTDN_REASON_FLAG_PLANNED = 0x80000000;

        /// <summary>
        /// Asks Windows to restart the computer at once; applications that do not respond are closed.
        /// </summary>
        public static void InitiateSystemRebootNow()
        {
            Log.Logger.Info("Requesting a system reboot.");
            uint reason = SHTDN_REASON_MAJOR_APPLICATION | SHTDN_REASON_MINOR_INSTALLATION | SHTDN_REASON_FLAG_PLANNED;
            if (!global::SystemRestart.User32.ExitWindowsEx(EWX_REBOOT | EWX_FORCEIFHUNG, reason))
            {
                Log.Logger.Error("The system reboot request failed: {0}", new Win32Exception().Message);
            }
        }
    }
}
