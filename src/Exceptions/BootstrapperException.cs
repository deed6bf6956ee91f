using System;
using System.Runtime.Serialization;

namespace torneTec.SetupGen.Bootstrapper.Exceptions
{
    /// <summary>
    /// Thrown when the bootstrapper cannot go on with a setup run.
    /// </summary>
    [Serializable]
    public class BootstrapperException : Exception
    {
        public BootstrapperException(string message) : base(message) { }
        protected BootstrapperException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
