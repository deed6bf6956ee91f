using System;
using System.IO;

namespace torneTec.SetupGen.Helpers
{
    /// <summary>
    /// Folders that hold the shortcuts of all users.
    /// </summary>
    public static class ShortcutHelpers
    {
        /// <summary>
        /// The desktop folder of all users: %PUBLIC%\Desktop, or %ALLUSERSPROFILE%\Desktop where
        /// Windows sets no PUBLIC folder.
        /// </summary>
        public static string GetAllUsersDesktopFolder()
        {
            string publicFolder = Environment.GetEnvironmentVariable("PUBLIC");
            if (String.IsNullOrEmpty(publicFolder))
            {
                publicFolder = Environment.GetEnvironmentVariable("ALLUSERSPROFILE");
            }
            return Path.Combine(publicFolder, "Desktop");
        }

        /// <summary>
        /// The start menu programs folder of all users: %ProgramData%\Microsoft\Windows\Start
        /// Menu\Programs, or %ALLUSERSPROFILE%\Start Menu\Programs where Windows sets no
        /// ProgramData folder.
        /// </summary>
        public static string GetAllUsersProgramFolder()
        {
            string programData = Environment.GetEnvironmentVariable("ProgramData");
            if (String.IsNullOrEmpty(programData))
            {
                return Path.Combine(Environment.GetEnvironmentVariable("ALLUSERSPROFILE"), "Start Menu", "Programs");
            }
            return Path.Combine(programData, "Microsoft", "Windows", "Start Menu", "Programs");
        }
    }
}
