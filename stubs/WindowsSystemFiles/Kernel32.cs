// Stand-in for the Windows system file kernel32.dll: it carries only the file version of Windows 10.
namespace WindowsSystemFiles
{
    /// <summary>
    /// The file exists for its version resource (10.0.19041.1, Windows 10).
    /// </summary>
    internal static class Kernel32
    {
    }
}
