namespace torneTec.SetupGen.Bootstrapper.InternalBSFunctions
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Thrown when a GlobalResourcesSetups operation fails.
    /// </summary>
    [Serializable]
    public class GlobalResourcesSetupsException : Exception
    {
        public GlobalResourcesSetupsException(string message) : base(message) { }
        public GlobalResourcesSetupsException(string message, Exception inner) : base(message, inner) { }
        /// <summary>
        /// Needed alongside [Serializable] so the exception can be rebuilt from serialized data,
        /// for example across an AppDomain boundary.
        /// </summary>
        protected GlobalResourcesSetupsException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
