/*
 * Exception type for failed installations; it needs a message, and an inner exception can carry
 * the cause.
 */
using System;

namespace torneTec.SetupGen.Helpers.MsInstallerInterface
{
    /// <summary>
    /// A Windows Installer installation failed.
    /// </summary>
    [Serializable]
    public class MsiInstallException : Exception
    {
        public MsiInstallException(string message)
            : base(message)
        {
        }

        public MsiInstallException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
