using System;

namespace torneTec.SetupGen.Bootstrapper.InternalBSFunctions
{
    /// <summary>
    /// An MSI file could not be read, installed, repaired or uninstalled by an internal action.
    /// </summary>
    [Serializable]
    public class InternalMSIHelperException : Exception
    {
        public InternalMSIHelperException(string message)
            : base(message)
        {
        }

        public InternalMSIHelperException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
