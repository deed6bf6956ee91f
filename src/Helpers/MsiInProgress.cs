using System.Threading;
using torneTec.SetupGen.Helpers.Logging;

namespace torneTec.SetupGen.Helpers
{
    /// <summary>
    /// Waits for Windows Installer operations of others (installations, open transactions).
    /// </summary>
    public static class MsiInProgress
    {
        /// <summary>
        /// Polls whether a Windows Installer operation is running, until none runs or the polls are used up.
        /// </summary>
        /// <param name="pollIntervalSeconds">seconds between two polls</param>
        /// <param name="maxPolls">the number of polls at most</param>
        /// <returns>true if an operation still runs after the last poll, false as soon as none
        /// runs</returns>
        public static bool PollIsMsiInProgress(int pollIntervalSeconds, int maxPolls)
        {
            for (int poll = 1; ; poll++)
            {
                if (!WindowsInstaller.InstallerService.IsInstallationInProgress())
                {
                    Log.Logger.Trace("No MSI operation in progress (poll {0}).", poll);
                    return false;
                }
                if (poll >= maxPolls)
                {
                    Log.Logger.Warn("An MSI operation is still in progress after {0} polls.", poll);
                    return true;
                }
                Log.Logger.Trace("An MSI operation is in progress (poll {0} of {1}), waiting {2} s.", poll, maxPolls, pollIntervalSeconds);
                Thread.Sleep(pollIntervalSeconds * 1000);
            }
        }
    }
}
