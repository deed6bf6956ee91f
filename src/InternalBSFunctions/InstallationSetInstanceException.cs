/*
 * Defines a serializable exception that holds only a message and an optional inner exception,
 * adding no state of its own to Exception.
 */
namespace torneTec.SetupGen.Bootstrapper.InternalBSFunctions
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Thrown when a InstallationSetInstance operation fails.
    /// </summary>
    [Serializable]
    public class InstallationSetInstanceException : Exception
    {
        public InstallationSetInstanceException(string message) : base(message) { }
        public InstallationSetInstanceException(string message, Exception inner) : base(message, inner) { }
        /// <summary>
        /// This constructor lets the exception be rebuilt from serialized data, which the
        /// Serializable attribute relies on.
        /// </summary>
        protected InstallationSetInstanceException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
