/*
 * Signals that CustomInstallBatch.Execute could not start the batch file, wrapping the cause, or
 * that the batch ended with a nonzero exit code.
 */
namespace torneTec.SetupGen.Bootstrapper.InternalBSFunctions
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Thrown when a CustomInstallBatch operation fails.
    /// </summary>
    [Serializable]
    public class CustomInstallBatchException : Exception
    {
        public CustomInstallBatchException(string message) : base(message) { }
        public CustomInstallBatchException(string message, Exception inner) : base(message, inner) { }
        /// <summary>
        /// Rebuilds the exception from serialized data.
        /// </summary>
        protected CustomInstallBatchException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
