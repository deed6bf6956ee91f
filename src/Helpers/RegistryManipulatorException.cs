namespace torneTec.SetupGen.Helpers
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Thrown when the bootstrapper's registry information cannot be written or removed.
    /// </summary>
    [Serializable]
    public class RegistryManipulatorException : Exception
    {
        public RegistryManipulatorException(string message) : base(message) { }
        public RegistryManipulatorException(string message, Exception inner) : base(message, inner) { }
        protected RegistryManipulatorException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
