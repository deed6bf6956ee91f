using System;

namespace torneTec.SetupGen.Helpers.MsInstallerInterface
{
    /// <summary>
    /// A table is missing in a Windows Installer database.
    /// </summary>
    [Serializable]
    public class MsiTableNotFoundException : Exception
    {
        public MsiTableNotFoundException(string message)
            : base(message)
        {
        }
    }
}
