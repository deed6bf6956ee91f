using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using torneTec.SetupGen.Helpers.Logging;

namespace torneTec.SetupGen.Helpers
{
    /// <summary>
    /// File and folder operations of the setup.
    /// </summary>
    public static class Filesystem
    {
        #region Private data
        /// <summary>
        /// Access bits giving everyone read and write access: rwxrwxrwx for folders, rw-rw-rw- for
        /// files.
        /// </summary>
        private const uint UnixFolderModeEveryoneModify = 0x1FF;
        private const uint UnixFileModeEveryoneModify = 0x1B6;

        [DllImport("libc", SetLastError = true)]
        private static extern int chmod(string path, uint mode);

        [DllImport("libc", SetLastError = true)]
        private static extern int readlink(string path, byte[] buffer, int size);
        #endregion

        #region Public methods
        /// <summary>
        /// A file name in the given folder (the temp folder if none is given) that names neither
        /// a file nor a folder yet: prefix, eight random hex digits, extension. Nothing is created.
        /// </summary>
        /// <param name="directory">The folder, or null for the temp folder.</param>
        /// <param name="prefix">The start of the name.</param>
        /// <param name="extension">The end of the name, e.g. ".log".</param>
        public static FileInfo CreateUniqueFileName(string directory, string prefix, string extension)
        {
            if (String.IsNullOrEmpty(directory))
            {
                directory = Path.GetTempPath();
            }
            FileInfo file;
            do
            {
                string name = prefix + Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant() + extension;
                file = new FileInfo(EndWithPathSeperator(directory) + name);
            }
            while (file.Exists || Directory.Exists(file.FullName));
            return file;
        }

        /// <summary>
        /// Deletes the folder with all its content.
        /// </summary>
        public static void DeleteDirectory(DirectoryInfo directory)
        {
            Log.Logger.Trace("Deleting directory \"{0}\".", directory.FullName);
            directory.Delete(true);
        }

        /// <summary>
        /// Deletes the folder with all its content, also read-only files. Linked folders
        /// (junctions) inside are removed as links; their targets are kept.
        /// </summary>
        public static void DeleteDirectoryRecursive(DirectoryInfo directory)
        {
            foreach (DirectoryInfo subDirectory in directory.GetDirectories())
            {
                if ((subDirectory.Attributes & FileAttributes.ReparsePoint) != 0)
                {
                    subDirectory.Delete();
                }
                else
                {
                    DeleteDirectoryRecursive(subDirectory);
                }
            }
            foreach (FileInfo file in directory.GetFiles())
            {
                if (file.IsReadOnly)
                {
                    file.IsReadOnly = false;
                }
                file.Delete();
            }
            Log.Logger.Trace("Deleting directory \"{0}\".", directory.FullName);
            directory.Delete();
        }

        /// <summary>
        /// Deletes the empty folders of the tree below and including the given folder; folders that
        /// hold files, directly or below, are kept.
        /// </summary>
        public static void DeleteEmptyDirectoryRecursive(string directory)
        {
            DirectoryInfo directoryInfo = new DirectoryInfo(directory);
            if (!directoryInfo.Exists)
            {
                Log.Logger.Trace("Directory \"{0}\" does not exist.", directory);
                return;
            }
            foreach (DirectoryInfo subDirectory in directoryInfo.GetDirectories())
            {
                if ((subDirectory.Attributes & FileAttributes.ReparsePoint) == 0)
                {
                    DeleteEmptyDirectoryRecursive(subDirectory.FullName);
                }
            }
            if (directoryInfo.GetFileSystemInfos().Length == 0)
            {
                Log.Logger.Trace("Deleting empty directory \"{0}\".", directory);
                directoryInfo.Delete();
            }
            else
            {
                Log.Logger.Trace("Directory \"{0}\" is not empty; it is kept.", directory);
            }
        }

        /// <summary>
        /// The path with a directory separator at its end; null and empty paths stay as they are.
        /// </summary>
        public static string EndWithPathSeperator(string path)
        {
            if (String.IsNullOrEmpty(path))
            {
                return path;
            }
            char last = path[path.Length - 1];
            if (last == '\\' || last == Path.DirectorySeparatorChar || last == Path.AltDirectorySeparatorChar)
            {
                return path;
            }
            return path + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Finds a program file. A rooted name is taken as it is; any other name is looked for in
        /// the search path, then in the order Windows searches: the folder of this program, the
        /// current folder, the system folder, the Windows folder and the folders of PATH.
        /// </summary>
        /// <param name="fileName">The file name, possibly with a relative or full path.</param>
        /// <param name="searchPath">The folder searched first; may be empty.</param>
        /// <returns>The file found, or null.</returns>
        public static FileInfo FindFile(string fileName, string searchPath)
        {
            if (Path.IsPathRooted(fileName))
            {
                FileInfo rootedFile = new FileInfo(fileName);
                return rootedFile.Exists ? rootedFile : null;
            }

            List<string> folders = new List<string>();
            folders.Add(searchPath);
            folders.Add(AppDomain.CurrentDomain.BaseDirectory);
            folders.Add(Environment.CurrentDirectory);
            string windowsFolder = Environment.GetEnvironmentVariable("windir");
            if (!String.IsNullOrEmpty(windowsFolder))
            {
                folders.Add(EndWithPathSeperator(windowsFolder) + "System32");
                folders.Add(windowsFolder);
            }
            string pathVariable = Environment.GetEnvironmentVariable("PATH");
            if (!String.IsNullOrEmpty(pathVariable))
            {
                folders.AddRange(pathVariable.Split(Path.PathSeparator));
            }

            foreach (string folder in folders)
            {
                if (String.IsNullOrEmpty(folder))
                {
                    continue;
                }
                FileInfo file = new FileInfo(EndWithPathSeperator(folder) + fileName);
                if (file.Exists)
                {
                    Log.Logger.Trace("Found \"{0}\" as \"{1}\".", fileName, file.FullName);
                    return file;
                }
            }
            Log.Logger.Trace("File \"{0}\" not found.", fileName);
            return null;
        }

        /// <summary>
        /// The file version kept in the version resource of a program file.
        /// </summary>
        /// <exception cref="FileNotFoundException">The file does not exist.</exception>
        public static MsiVersion GetFileVersionInfo(string fileName)
        {
            FileVersionInfo info = FileVersionInfo.GetVersionInfo(fileName);
            return new MsiVersion(String.Format("{0}.{1}.{2}.{3}",
                info.FileMajorPart, info.FileMinorPart, info.FileBuildPart, info.FilePrivatePart));
        }

        /// <summary>
        /// The path in double quotes if it holds a blank (or always, if asked), so that it can be
        /// passed on a command line; a path already in quotes is returned as it is.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="alwaysQuote">Quote even a path without blanks.</param>
        public static string LongPathToQuote(string path, bool alwaysQuote)
        {
            if (String.IsNullOrEmpty(path) || (path.Length > 1 && path.StartsWith("\"") && path.EndsWith("\"")))
            {
                return path;
            }
            if (alwaysQuote || path.IndexOf(' ') >= 0 || path.IndexOf('\t') >= 0)
            {
                return "\"" + path + "\"";
            }
            return path;
        }

        /// <summary>
        /// Replaces linked folders (junctions; symbolic links on this machine's file system) in the
        /// path by the folders they point to.
        /// </summary>
        /// <returns>The path with its links resolved, or an empty string if it passes no link.</returns>
        public static string ReplaceJunctionTarget(string path)
        {
            string current = Path.GetPathRoot(path);
            string[] parts = path.Substring(current.Length).Split(new char[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
            bool replaced = false;
            foreach (string part in parts)
            {
                current = (current.Length == 0 ? String.Empty : EndWithPathSeperator(current)) + part;
                DirectoryInfo directory = new DirectoryInfo(current);
                if (directory.Exists && (directory.Attributes & FileAttributes.ReparsePoint) != 0)
                {
                    string target = ReadLinkTarget(directory.FullName);
                    if (!String.IsNullOrEmpty(target))
                    {
                        if (!Path.IsPathRooted(target))
                        {
                            target = Path.GetFullPath(Path.Combine(directory.Parent.FullName, target));
                        }
                        Log.Logger.Trace("\"{0}\" is a link to \"{1}\".", current, target);
                        current = target;
                        replaced = true;
                    }
                }
            }
            return replaced ? current : String.Empty;
        }

        /// <summary>
        /// Lets everyone read, write, create and delete in the folder and everything below it
        /// (the Everyone/Modify rule, inherited by the content, in the access bits of this
        /// machine's file system).
        /// </summary>
        public static void SetFolderPermissionsEveryoneModify(string folder)
        {
            Log.Logger.Trace("Granting everyone modify access to \"{0}\".", folder);
            SetEveryoneModifyRecursive(new DirectoryInfo(folder));
        }

        /// <summary>
        /// Sets the read-only attribute of the file.
        /// </summary>
        public static void SetReadonlyFlagToFile(string fileName)
        {
            Log.Logger.Trace("Setting the read-only flag of \"{0}\".", fileName);
            File.SetAttributes(fileName, File.GetAttributes(fileName) | FileAttributes.ReadOnly);
        }
        #endregion

        #region Private methods
        /// <summary>
        /// The path with Windows directory separators turned into Unix ones, as the file system
        /// calls of this machine need them.
        /// </summary>
        private static string ToUnixPath(string path)
        {
            return path.Replace('\\', '/');
        }

        /// <summary>
        /// The target a symbolic link points to, as stored in the link.
        /// </summary>
        private static string ReadLinkTarget(string link)
        {
            byte[] buffer = new byte[4096];
            int length = readlink(ToUnixPath(link), buffer, buffer.Length);
            if (length < 0)
            {
                Log.Logger.Warn("Can't read the link \"{0}\" (error {1}).", link, Marshal.GetLastWin32Error());
                return null;
            }
            return Encoding.UTF8.GetString(buffer, 0, length);
        }

        /// <summary>
        /// Gives everyone read and write access to the folder, its subfolders and files.
        /// </summary>
        private static void SetEveryoneModifyRecursive(DirectoryInfo folder)
        {
            if (chmod(ToUnixPath(folder.FullName), UnixFolderModeEveryoneModify) != 0)
            {
                throw new IOException(String.Format("Can't change the access rights of \"{0}\" (error {1}).",
                    folder.FullName, Marshal.GetLastWin32Error()));
            }
            foreach (FileInfo file in folder.GetFiles())
            {
                if (chmod(ToUnixPath(file.FullName), UnixFileModeEveryoneModify) != 0)
                {
                    throw new IOException(String.Format("Can't change the access rights of \"{0}\" (error {1}).",
                        file.FullName, Marshal.GetLastWin32Error()));
                }
            }
            foreach (DirectoryInfo subFolder in folder.GetDirectories())
            {
                if ((subFolder.Attributes & FileAttributes.ReparsePoint) == 0)
                {
                    SetEveryoneModifyRecursive(subFolder);
                }
            }
        }
        #endregion
    }
}
