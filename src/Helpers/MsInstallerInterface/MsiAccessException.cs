/*
 * Signals a failed open, query or short row when the connector reads an installer database.
 */
using System;

namespace torneTec.SetupGen.Helpers.MsInstallerInterface
{
    /// <summary>
    /// Reading a Windows Installer database failed.
    /// </summary>
    [Serializable]
    public class MsiAccessException : Exception
    {
        public MsiAccessException()
        {
        }

        public MsiAccessException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Wraps the underlying failure, such as a query's COMException, as the inner exception.
        /// </summary>
        public MsiAccessException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
