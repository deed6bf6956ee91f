/*
 * InstallationSetInstanceProduct throws this exception: the message-only form when the un argument
 * is missing, and the wrapping form around registry, file or instance-name lookup failures.
 */
namespace torneTec.SetupGen.Bootstrapper.InternalBSFunctions
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Thrown when a InstallationSetInstanceProduct operation fails.
    /// </summary>
    [Serializable]
    public class InstallationSetInstanceProductException : Exception
    {
        public InstallationSetInstanceProductException(string message) : base(message) { }
        /// <summary>
        /// Keeps the caught failure as InnerException.
        /// </summary>
        public InstallationSetInstanceProductException(string message, Exception inner) : base(message, inner) { }
        protected InstallationSetInstanceProductException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
