// Stand-in for Windows programs (cmd.exe, netsh.exe, ...): records its call in %windir%\host-calls.log and changes nothing else.
using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace WindowsPrograms
{
    /// <summary>
    /// Appends one line "program argument ..." to the file host-calls.log in the folder named by the
    /// environment variable windir and exits with 0.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string name = Path.GetFileName(Assembly.GetEntryAssembly().Location);
            string line = string.Join(" ", new[] { name }.Concat(args.Select(a => a.Contains(" ") || a.Length == 0 ? "\"" + a + "\"" : a)));
            string windir = Environment.GetEnvironmentVariable("windir");
            if (!string.IsNullOrEmpty(windir))
            {
                File.AppendAllText(Path.Combine(windir, "host-calls.log"), line + Environment.NewLine);
            }

            Console.WriteLine(line);
            return 0;
        }
    }
}
