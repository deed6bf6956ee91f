/*
 * Static helpers for the setup bootstrapper. They cover compressing strings to Base64 and back,
 * collecting and cleaning up log files, validating install, log and MSI search paths, writing and
 * merging license files, checking disk space, reading and writing HKLM registry entries, unpacking
 * zipped key files, and starting self-deleting batch scripts. State shared between calls sits in
 * three static logging-path fields and in the global property and info stores, so most results
 * depend on properties that earlier setup stages filled in. Validators report integer codes with 0
 * meaning success, while the copy and batch helpers log and rethrow. Cleanup routines catch and
 * discard their own exceptions so a failed delete does not abort the caller.
 */
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using torneTec.SetupGen.Bootstrapper.CommandLineOptions;
using torneTec.SetupGen.Bootstrapper.ErrorStates;
using torneTec.SetupGen.Bootstrapper.InternalBSFunctions;
using torneTec.SetupGen.Bootstrapper.UserInterface;
using torneTec.SetupGen.Bootstrapper.UserInterface.Forms.Resources;
using torneTec.SetupGen.Helpers;
using torneTec.SetupGen.Helpers.Logging;
using torneTec.SetupGen.Helpers.Parser;
using torneTec.SetupGen.Helpers.SystemInfo;
using Microsoft.Win32;

namespace torneTec.SetupGen.Bootstrapper.DataStores
{
    /// <summary>
    /// Helpers
    /// </summary>
    internal static class Helpers
    {
        private const int KEY_WOW64_64KEY = 0x100;
        /// <summary>
        /// Raw access mask handed to RegOpenKeyEx in SetIsActionRequired. The RegOpenKeyEx
        /// declaration takes a plain int for sam, so this constant is used instead of a RegSAM
        /// value.
        /// </summary>
        private const int KEY_READ = 0x20019;

        /// <summary>
        /// Default logging location: the user's temp path with a trailing separator plus a fixed
        /// folder name. CopyLogfiles wraps this value in a FileInfo and takes its Directory, so the
        /// *.log files it collects are those in the parent of this path. UnpackZippedLicenses and
        /// ClearUpZipCache place their UnzippedKeys folder directly beneath it.
        /// </summary>
        private static string m_LoggingDirFullName = Filesystem.EndWithPathSeperator(Path.GetTempPath()) + "torneTecInstaller";
        private static string m_LoggingFileName = string.Empty;
        /// <summary>
        /// Optional extra destination for CopyLogfiles. While it stays empty, the first copy pass
        /// in CopyLogfiles is skipped completely and only the product-specific folder receives the
        /// logs.
        /// </summary>
        private static string m_AdditionalLoggingDirFullName = string.Empty;

        /// <summary>
        /// PathCheckFlags
        /// </summary>
        [Flags]
        internal enum PathCheckFlags
        {
            /// <summary>
            /// Basic syntax checks: the path is non-empty, 3 to 256 characters long, starts with a
            /// drive or root, has no edge spaces, is accepted by DirectoryInfo and holds no invalid
            /// characters. ValidateDestinationPath switches this bit on whenever any other bit is
            /// set, so every non-zero flag set includes these checks.
            /// </summary>
            CHECK_INVALIDPATH = 1,
            /// <summary>
            /// Demands a leading letter and inspects the second and third characters for the drive
            /// form. It also rejects double backslashes and spaces next to a backslash. Paths
            /// starting with '/' skip this block.
            /// </summary>
            CHECK_ONLYLOCALDRIVES = 2,
            /// <summary>
            /// Probes write access by creating and deleting a test file, in the folder itself if it
            /// exists or otherwise in its existing parent.
            /// </summary>
            CHECK_READWRITEACESS = 4,
            /// <summary>
            /// Strictest level. It turns on the other three flags and adds further rules: a minimum
            /// length of 4, no double spaces, no folder names with leading or trailing dots,
            /// nothing under windir or the Program Files folder of the wrong bitness, and only
            /// existing fixed local drives outside the user and shared data folders.
            /// </summary>
            CHECK_ALLRULES = 8,
        }

        /// <summary>
        /// PathCheckRulesFlags
        /// </summary>
        [Flags]
        internal enum PathCheckRulesFlags
        {
            /// <summary>
            /// Each bit enables one rule in ValidateInstallationDirRules, and each rule reads its
            /// limit from a root attribute of SetupInfo.xml. This one compares the directory length
            /// with the MaxPathLength attribute.
            /// </summary>
            CHECK_PATHLENGTH = 1,
            /// <summary>
            /// Rejects a directory that contains any whole folder name listed in the
            /// semicolon-separated UnSupportedTargetDirWords attribute.
            /// </summary>
            CHECK_UNSUPPORTED_WORDS = 2,
            /// <summary>
            /// Matches the directory against a whitelist pattern of allowed folder-name characters.
            /// </summary>
            CHECK_UNSUPPORTED_CHARS = 4,
        }

        /// <summary>
        /// RegOption
        /// </summary>
        [Flags]
        public enum RegOption
        {
            /// <summary>
            /// Values for the dwOptions argument of RegCreateKeyEx. SetIsActionRequired passes
            /// Volatile, which makes Windows keep the created key only in memory, so it is gone
            /// after the next restart.
            /// </summary>
            NonVolatile = 0x0,
            Volatile = 0x1,
            CreateLink = 0x2,
            BackupRestore = 0x4,
            OpenLink = 0x8,
        }

        /// <summary>
        /// RegResult
        /// </summary>
        public enum RegResult
        {
            /// <summary>
            /// Disposition reported back by RegCreateKeyEx, telling whether the key was newly
            /// created or already existed.
            /// </summary>
            CreatedNewKey = 0x00000001,
            OpenedExistingKey = 0x00000002,
        }

        /// <summary>
        /// RegSAM
        /// </summary>
        [Flags]
        public enum RegSAM
        {
            /// <summary>
            /// Access rights for the samDesired argument of RegCreateKeyEx. Read and Execute carry
            /// the same value here, and SetIsActionRequired asks for AllAccess when it creates its
            /// key.
            /// </summary>
            QueryValue = 0x0001,
            SetValue = 0x0002,
            CreateSubKey = 0x0004,
            EnumerateSubKeys = 0x0008,
            Notify = 0x0010,
            CreateLink = 0x0020,
            WOW64_32Key = 0x0200,
            WOW64_64Key = 0x0100,
            WOW64_Res = 0x0300,
            Read = 0x00020019,
            Write = 0x00020006,
            Execute = 0x00020019,
            AllAccess = 0x000f003f,
        }

        /// <summary>
        /// Win32 registry entry points used only by SetIsActionRequired. A RegistryHive value is
        /// passed where the API expects a predefined root-key handle, because
        /// RegistryHive.LocalMachine has the same numeric value as that handle.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "RegCreateKeyEx", SetLastError = true)]
        private static extern int RegCreateKeyEx(RegistryHive hKey, string lpSubKey, int Reserved, string lpClass, RegOption dwOptions, RegSAM samDesired, RebootRequired.SECURITY_ATTRIBUTES lpSecurityAttributes, out UIntPtr phkResult, out RegResult lpdwDisposition);

        /// <summary>
        /// Unicode variant of RegOpenKeyEx whose sam argument is a plain int, so it takes a raw
        /// mask such as KEY_READ.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "RegOpenKeyEx", CharSet = CharSet.Unicode)]
        private static extern int RegOpenKeyEx(RegistryHive hKey, string subKey, uint options, int sam, out UIntPtr phkResult);

        /// <summary>
        /// Releases a handle returned by RegOpenKeyEx or RegCreateKeyEx.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "RegCloseKey", SetLastError = true)]
        private static extern int RegCloseKey(UIntPtr hKey);

        /// <summary>
        /// Reconnects a remembered network drive without a window handle. RestoreConnection uses
        /// this entry point on every system except one that OsInfo reports as WindowsXP.
        /// </summary>
        [DllImport("mpr.dll", EntryPoint = "WNetRestoreSingleConnectionW", CharSet = CharSet.Unicode)]
        private static extern int WNetRestoreSingleConnectionW(IntPtr phWnd, string psLocalDrive);

        /// <summary>
        /// Older reconnect entry point, which RestoreConnection calls only when OsInfo reports
        /// WindowsXP.
        /// </summary>
        [DllImport("mpr.dll", EntryPoint = "WNetRestoreConnectionW", CharSet = CharSet.Unicode)]
        private static extern int WNetRestoreConnectionW(IntPtr phWnd, string psLocalDrive);

        /// <summary>
        /// LoggingDirFullName
        /// </summary>
        internal static string LoggingDirFullName
        {
            // Plain accessor over the field. Setting it changes where CopyLogfiles looks for logs
            // and where zipped key files are unpacked and cleared.
            get { return m_LoggingDirFullName; }
            set { m_LoggingDirFullName = value; }
        }
        /// <summary>
        /// LoggingFileName 
        /// </summary>
        internal static string LoggingFileName
        {
            get { return m_LoggingFileName; }
            set { m_LoggingFileName = value; }
        }

        /// <summary>
        /// AdditionalLoggingDirFullName 
        /// </summary>
        internal static string AdditionalLoggingDirFullName
        {
            get { return m_AdditionalLoggingDirFullName; }
            set { m_AdditionalLoggingDirFullName = value; }
        }

        /// <summary>
        /// Compact
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        internal static string Compact(string source)
        {
            // The text is turned into bytes by Parser.ToUnicodeByteArray, gzip-compressed, and
            // returned as Base64 with a line break after every 76 characters. Expand undoes these
            // steps in reverse order, so both methods must keep using the same Parser byte
            // conversion or round trips will garble the text.
            string ret;
            // Get the stream of the source file.
            try
            {
                // Prepare for compress
                using (MemoryStream ms = new MemoryStream())
                {

                    // leaveOpen is true, so disposing the GZipStream at the end of this inner
                    // block writes the gzip trailer while ms stays usable. That is why ms.ToArray
                    // is read only after this block closes; reading it earlier would return an
                    // incomplete stream.
                    using (GZipStream cs = new GZipStream(ms, CompressionMode.Compress, true))
                    {
                        byte[] data = Parser.ToUnicodeByteArray(source);
                        cs.Write(data, 0, data.Length);
                    }

                    // Base64 en-/decoding
                    ret = Convert.ToBase64String(ms.ToArray(), Base64FormattingOptions.InsertLineBreaks);
                }
            }
            catch (Exception ex)
            {
                // Compression errors are logged with their message and full stack trace, then
                // rethrown unchanged so the caller decides how to fail.
                Log.Logger.Fatal("Can't compress the string. Exception: {0}.", ex.Message);
                Log.Logger.Fatal("Stack trace: {0}", Log.FullStackTrace(ex));
                throw;
            }

            return ret;
        }

        /// <summary>
        /// Expand
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        internal static string Expand(string source)
        {
            // Reverses Compact: the input is decoded from Base64, gunzipped in chunks of 4096
            // bytes into a growing buffer, and the first totalCount bytes are converted back to
            // text by Parser.FromUnicodeByteArray. Invalid Base64 or a corrupt gzip stream throws;
            // the error is logged here and rethrown.
            string ret;
            try
            {
                // The initial buffer holds 30 KB (30,720 bytes). Larger payloads make it grow
                // through the enlargement step inside the loop.
                byte[] uncBytesArr = new byte[30 * 1024];

                int totalCount = 0;

                // Base64 en-/decoding
                byte[] context = Convert.FromBase64String(source);
                // The MemoryStream is opened non-writable over the decoded bytes, and the
                // GZipStream reads from it in decompression mode.
                using (MemoryStream ms = new MemoryStream(context, false))
                // Prepare for decompress
                using (GZipStream cs = new GZipStream(ms, CompressionMode.Decompress))
                {
                    // Reset the memory stream position to begin decompression.
                    while (true)
                    {
                        byte[] tmp = new byte[4096];
                        int iRead = cs.Read(tmp, 0, tmp.Length);

                        // Read returns 0 only at the end of the decompressed data, which is the
                        // loop's only exit.
                        if (iRead == 0)
                            break;

                        // Growth is decided on the full chunk length rather than iRead, and the
                        // buffer grows by exactly 4096 bytes. For example, with 28,672 bytes
                        // stored in a 30,720-byte buffer, 28,672 + 4096 = 32,768 exceeds 30,720,
                        // so a 34,816-byte array replaces it before the copy.
                        if (totalCount + tmp.Length > uncBytesArr.Length)
                        {
                            byte[] enlargedArray = new byte[uncBytesArr.Length + tmp.Length];
                            uncBytesArr.CopyTo(enlargedArray, 0);
                            uncBytesArr = enlargedArray;
                        }

                        tmp.CopyTo(uncBytesArr, totalCount);

                        // totalCount advances only by the bytes actually read, so only that many
                        // bytes are turned back into text at the end.
                        totalCount += iRead;
                    }

                    ret = Parser.FromUnicodeByteArray(uncBytesArr, totalCount);
                }
            }
            catch (Exception ex)
            {
                Log.Logger.Fatal("Can't expand the string. Exception: {0}.", ex.Message);
                Log.Logger.Fatal("Stack trace: {0}", Log.FullStackTrace(ex));
                throw;
            }

            return ret;
        }

        /// <summary>
        /// GetInstallRefCount
        /// </summary>
        /// <returns></returns>
        internal static int GetInstallRefCount()
        {
            // The count stays 0, meaning no shared reference count, when the
            // CP_InstallRefCountPath property is missing or empty, or when the registry key it
            // names does not exist.
            int ret = 0;

            // get custom property to determine current ref count. if this
            // custom property is non existent the use default counter (= no shared
            // ref count) therefore we check for empty or null value first...
            string refCountName = PropertyStore.GlobalProperties.GetProperty("CP_InstallRefCountPath");
            if (!string.IsNullOrEmpty(refCountName))
            {
                RegistryKey key = null;

                Log.Logger.Trace("refCountName from CustomProperty \"CP_InstallRefCountPath\" is: {0}", refCountName);

                // The property value becomes the last segment of a fixed HKLM path. For example, a
                // value of Foo opens ...\SetupRefCounts\Foo.
                string keyPath =
                    @"Software\torneTec\SetupRefCounts"
                        + @"\"
                        + refCountName;

                // OpenSubKey returns null for a missing key, which leaves ret at 0.
                key = Registry.LocalMachine.OpenSubKey(keyPath, true);
                if (key != null)
                {
                    try
                    {
                        // GetValue returns the default ret (0) when the value is missing. A value
                        // stored as anything other than a DWORD fails the int cast and lands in
                        // the catch, which reports 1.
                        ret = (int)key.GetValue("InstallRefCount", ret);

                        Log.Logger.Trace("Current InstallRefCount is: {0}", ret);
                    }
                    catch
                    {
                        Log.Logger.Error("Error while reading InstallRefCount. Set counter to 1.");
                        ret = 1;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// GetOsVersionInfo
        /// </summary>
        /// <returns></returns>
        internal static MsiVersion GetOsVersionInfo()
        {
            // The file version of kernel32.dll under the expanded [%windir] variable serves as the
            // OS version. If the variable or the file cannot be resolved, the exception is logged
            // and rethrown.
            string windowsDir = VariablePattern.ReplaceVariables("[%windir]");
            string kernel32Dll = windowsDir + @"\System32\kernel32.dll";

            try
            {
                // get version information from the file
                return Filesystem.GetFileVersionInfo(kernel32Dll);
            }
            catch (Exception ex)
            {
                Log.Logger.Error("Can't set os version info default properties, exception: \"{0}\".", ex.Message);
                Log.FullStackTrace(ex);
                throw;
            }
        }

        /// <summary>
        /// GetLoggingDir
        /// </summary>
        /// <returns></returns>
        internal static string GetLoggingDir()
        {
            // Result shape: CommonAppDataFolder, then a fixed vendor folder, the main product code
            // without braces, and a fixed installer folder. The code is taken from the
            // CLEANMAINPRODUCTCODE property; only when that is empty does the method read it from
            // the MainProductCode attribute of a SetupInfo.xml.
            string logginDir = string.Empty;

            string maincproductCode = Globals.Properties.GetProperty("CLEANMAINPRODUCTCODE");
            if (string.IsNullOrEmpty(maincproductCode))
            {
                string SetupInfoFile = String.Empty;
                // A run with the install option reads SetupInfo.xml from the MSI search path.
                // Other runs first try the folder of the running bootstrapper and fall back to the
                // search path when no file exists there.
                if (CmdLineOptions.ClOptions.Install == true)
                {
                    SetupInfoFile = Filesystem.EndWithPathSeperator(CmdLineOptions.ClOptions.MsiSearchPath) + "SetupInfo.xml";
                }
                else
                {
                    SetupInfoFile = Filesystem.EndWithPathSeperator(Globals.Properties.GetProperty("RunningBootstrapperPath")) + "SetupInfo.xml";
                    if (!File.Exists(SetupInfoFile))
                    {
                        SetupInfoFile = Filesystem.EndWithPathSeperator(CmdLineOptions.ClOptions.MsiSearchPath) + "SetupInfo.xml";
                    }
                }
                // Any read error is discarded and leaves the code empty. The product segment is
                // then blank, so the result contains two adjacent separators where the code would
                // be.
                try
                {
                    maincproductCode = GetAttributeInfoFromXML(SetupInfoFile, "MainProductCode");
                }
                catch (Exception)
                {
                }


                if (!string.IsNullOrEmpty(maincproductCode))
                {
                    // Braces are stripped from both ends, so '{1234-ABCD}' becomes '1234-ABCD'
                    // before it is used as a folder name.
                    char[] charsToTrim = { '{', '}' };
                    maincproductCode = maincproductCode.Trim(charsToTrim);
                }
            }

            logginDir = Filesystem.EndWithPathSeperator(Globals.Properties.GetProperty("CommonAppDataFolder")) + @"torneTec\" + maincproductCode + @"\torneTecInstaller";

            return logginDir;
        }

        /// <summary>
        /// CopyLogfiles
        /// </summary>
        internal static void CopyLogfiles()
        {
            // copy logfiles to main log dir
            string targetDir = AdditionalLoggingDirFullName;
            // First pass: the *.log files beside the log directory are copied or appended into
            // AdditionalLoggingDirFullName, which is created if needed. Errors in either step are
            // swallowed so logging problems never stop the caller.
            if (!string.IsNullOrEmpty(targetDir))
            {
                try
                {
                    DirectoryInfo target = new DirectoryInfo(targetDir);
                    if (Directory.Exists(targetDir) == false)
                    {
                        // A failed Create is ignored here. The copy attempt below then fails
                        // inside its own try and is ignored as well.
                        target.Create();
                        target.Refresh();
                    }
                }
                catch (Exception)
                {
                }
                // Each copy pass waits 2 seconds first, and the second pass waits once more before
                // deleting. A full run therefore sleeps 4 seconds without an extra log directory
                // and 6 seconds with one.
                System.Threading.Thread.Sleep(2000);
                targetDir = Filesystem.EndWithPathSeperator(targetDir);
                try
                {
                    // The source folder is the parent of LoggingDirFullName, found through
                    // FileInfo.Directory. Only *.log files in that folder are taken, and
                    // subfolders are not searched.
                    FileInfo logFile = new FileInfo(LoggingDirFullName);
                    DirectoryInfo sourceDir = new DirectoryInfo(logFile.Directory.ToString());
                    FileInfo[] fileInfoList = sourceDir.GetFiles("*.log");

                    foreach (FileInfo file in fileInfoList)
                    {
                        CopyAppendLogfiles(file, targetDir);
                    }
                }
                catch (Exception)
                {
                }
            }

            // copy logfiles to temp dir
            targetDir = GetLoggingDir();
            // Second pass into the product-specific folder from GetLoggingDir. That method always
            // appends fixed folder names, so its result is never empty and this pass always runs.
            if (!string.IsNullOrEmpty(targetDir))
            {
                try
                {
                    DirectoryInfo target = new DirectoryInfo(targetDir);
                    if (Directory.Exists(targetDir) == false)
                    {
                        target.Create();
                        target.Refresh();
                    }
                }
                catch (Exception)
                {
                }
                System.Threading.Thread.Sleep(2000);
                targetDir = Filesystem.EndWithPathSeperator(targetDir);
                try
                {
                    // process logfiles
                    FileInfo logFile = new FileInfo(LoggingDirFullName);
                    DirectoryInfo sourceDir = new DirectoryInfo(logFile.Directory.ToString());
                    FileInfo[] fileInfoList = sourceDir.GetFiles("*.log");
                    // copy logfiles to internal log dir
                    foreach (FileInfo file in fileInfoList)
                    {
                        CopyAppendLogfiles(file, targetDir);
                    }

                    // After another pause the source logs are deleted. If one is still held open,
                    // Delete throws and the catch ends the remaining cleanup without any message.
                    System.Threading.Thread.Sleep(2000);

                    // delete logfile now
                    foreach (FileInfo file in sourceDir.GetFiles("*.log"))
                    {
                        file.Delete();
                    }

                    sourceDir.Refresh();

                    // The source folder is removed only when no files of any kind remain in it. A
                    // non-recursive Delete also throws if subfolders remain, and the catch absorbs
                    // that too.
                    FileInfo[] remainingFiles = sourceDir.GetFiles("*.*");
                    if (0 >= remainingFiles.Length)
                    {
                        //empty temp logging dir
                        sourceDir.Delete();
                    }

                }
                catch (Exception)
                {
                }
            }
        }


        /// <summary>
        /// CopyAppendLogfiles
        /// </summary>
        /// <param name="sourceFile"></param>
        /// <param name="targetDir"></param>
        internal static void CopyAppendLogfiles(FileInfo sourceFile, string targetDir)
        {
            // check if target already exists
            FileInfo targetFile = new FileInfo(targetDir + sourceFile.Name);
            // A log that is not yet at the target is copied as is. An existing target instead gets
            // a three-line banner followed by the whole source text, so repeated runs pile several
            // logs into one file, separated by banners.
            if (!targetFile.Exists)
            {
                // simple copy if file does not exist
                sourceFile.CopyTo(targetDir + sourceFile.Name, true);

            }
            else
            {
                // read sourceFile
                using (StreamReader sr = new StreamReader(File.OpenRead(sourceFile.FullName)))
                {
                    // The whole source log is read into memory at once before anything is
                    // appended.
                    string sourceContent = sr.ReadToEnd();
                    sr.Close();

                    // log aufspielen
                    using (StreamWriter sw = targetFile.AppendText())
                    {
                        sw.WriteLine("=============================================================");
                        sw.WriteLine("========================== new log ==========================");
                        sw.WriteLine("=============================================================");
                        // WriteLine adds a line break after the copied text, so the next appended
                        // block starts on its own line.
                        sw.WriteLine(sourceContent);
                        sw.Close();
                    }
                }

            }

        }
        /// <summary>
        /// CopyDirToTemp
        /// </summary>
        /// <param name="sourceDirName"></param>
        /// <returns></returns>
        internal static string CopyDirToTemp(string sourceDirName)
        {
            // Copies only the top-level files of one directory, without subfolders, into a newly
            // created, uniquely named directory and returns that directory's full path. Failures
            // are logged and thrown, and some of them also set ErrorState.PreMsiErrorLevel_3.
            Log.Logger.Trace("Prepare copying directory \"{0}\" to %temp%.", sourceDirName);

            if (String.IsNullOrEmpty(sourceDirName))
            {
                throw new ArgumentNullException("dirToCopy", "dirToCopy must not be null or empty.");
            }

            // source directory
            DirectoryInfo sourceDir;
            try
            {
                sourceDir = new DirectoryInfo(sourceDirName);
            }
            catch (Exception ex)
            {
                ErrorState.PreMsiErrorLevel_3 = -100;
                Log.Logger.Error("Can't get info of directory \"{0}\". Exception: \"{1}\".", sourceDirName, ex.Message);
                Log.Logger.Error("Stack trace: {0}", Log.FullStackTrace(ex));
                throw;
            }
            if (!sourceDir.Exists)
            {
                ErrorState.PreMsiErrorLevel_3 = -100;
                Log.Logger.Error("Source directory \"{0}\" does not exist.", sourceDirName);
                throw new InvalidOperationException(String.Format("Source directory \"{0}\" does not exist.", sourceDirName));
            }

            // target directory
            FileInfo fileUniqueDestDir;
            try
            {
                // Filesystem.CreateUniqueFileName supplies an unused name. Only the FullName of
                // the returned FileInfo is used, and that path is then created as a directory.
                fileUniqueDestDir = Filesystem.CreateUniqueFileName(null, "dSPACEtemp", "dir");
            }
            catch (Exception ex)
            {
                Log.Logger.Fatal("Can't get unique temporary directory name. Exception: \"{0}\".", ex.Message);
                Log.Logger.Fatal("Stack trace: {0}", Log.FullStackTrace(ex));
                throw;
            }
            string destDirName = fileUniqueDestDir.FullName;
            DirectoryInfo destDir;
            DirectoryInfo destDirCreated;
            try
            {
                destDir = new DirectoryInfo(destDirName);
                // If the generated name already exists as a directory, this is treated as a
                // collision and the copy is aborted.
                if (destDir.Exists)
                {
                    ErrorState.PreMsiErrorLevel_3 = -100;
                    Log.Logger.Error("Temporary destination directory \"{0}\" already exists.", destDirName);
                    throw new InvalidOperationException(String.Format("Temporary destination directory \"{0}\" already exists.", destDirName));
                }
                Log.Logger.Trace("Creating new destination directory \"{0}\".", destDirName);
                destDir.Create();
                // A fresh DirectoryInfo is taken because DirectoryInfo caches its Exists state,
                // and destDir would still describe the directory as it was before Create.
                destDirCreated = new DirectoryInfo(destDirName);
            }
            catch (Exception ex)
            {
                Log.Logger.Fatal("Can't create unique temporary directory. Exception: \"{0}\".", ex.Message);
                Log.Logger.Fatal("Stack trace: {0}", Log.FullStackTrace(ex));
                throw;
            }
            // A missing directory is only logged at this point. The copy loop below then fails,
            // and that failure is rethrown.
            if (!destDirCreated.Exists)
            {
                ErrorState.PreMsiErrorLevel_3 = -100;
                Log.Logger.Error("Failed to create the temporary directory \"{0}\".", destDirCreated.FullName);
            }
            else
            {
                Log.Logger.Trace("Created the temporary directory \"{0}\".", destDirCreated.FullName);
            }

            // copy source file to target directory
            uint filecount = 0;
            try
            {
                // GetFiles without a pattern lists only files in the top folder. CopyTo without
                // the overwrite flag throws if the target name already exists, and the catch
                // rethrows that error.
                foreach (FileInfo file in sourceDir.GetFiles())
                {
                    string targetFileName = destDirCreated.FullName + Path.DirectorySeparatorChar + file.Name;
                    Log.Logger.Trace("Copy file \"{0}\" to \"{1}\".", file.FullName, targetFileName);
                    file.CopyTo(targetFileName);
                    filecount++;
                }
            }
            catch (Exception ex)
            {
                Log.Logger.Fatal("Error copying the source files to the temporary directory. Exception: \"{0}\".", ex.Message);
                Log.Logger.Fatal("Stack trace: {0}", Log.FullStackTrace(ex));
                throw;
            }
            Log.Logger.Trace("Copied {0} files to the temporary directory \"{1}\".", filecount, destDir.FullName);
            return destDirName;
        }

        /// <summary>
        /// CreateAndStartSelfDeletingBatch
        /// </summary>
        /// <param name="dirToDeleteName"></param>
        /// <param name="mainFileToDeleteName"></param>
        internal static void CreateAndStartSelfDeletingBatch(string dirToDeleteName, string mainFileToDeleteName)
        {
            // Writes a batch script to a uniquely named file and starts it without a window. The
            // script retries deleting the main file until it is gone, then empties and removes the
            // directory and deletes itself. The retry loop is there because the delete fails while
            // the main file is still in use.
            Log.Logger.Trace("Create final batch file in %temp%. dirToDelete: \"{0}\", mainFileToDelete: \"{1}\"", dirToDeleteName, mainFileToDeleteName);

            if (String.IsNullOrEmpty(dirToDeleteName))
            {
                throw new ArgumentNullException("dirToDelete", "dirToDelete must not be null or empty.");
            }
            if (String.IsNullOrEmpty(mainFileToDeleteName))
            {
                throw new ArgumentNullException("mainFileToDelete", "mainFileToDelete must not be null or empty.");
            }

            DirectoryInfo dirToDelete;
            FileInfo mainFileToDelete;
            string mainFileToDeleteFullName;
            try
            {
                dirToDelete = new DirectoryInfo(dirToDeleteName);
                // The main file is looked up inside the directory. For example, directory C:\T and
                // name a.exe give C:\T\a.exe. The name is appended as given, so it must be a plain
                // file name relative to that directory.
                mainFileToDeleteFullName = Filesystem.EndWithPathSeperator(dirToDelete.FullName) + mainFileToDeleteName;
                mainFileToDelete = new FileInfo(mainFileToDeleteFullName);
            }
            catch (Exception ex)
            {
                Log.Logger.Fatal("Can't get info about dirToDeleteName \"{0}\" or mainFileToDeleteName \"{1}\". Exception: \"{2}\"", dirToDeleteName, mainFileToDeleteName, ex.Message);
                Log.Logger.Fatal("Stack trace: {0}", Log.FullStackTrace(ex));
                throw;
            }
            if (!dirToDelete.Exists)
            {
                Log.Logger.Fatal("dirToDelete \"{0}\" does not exist.", dirToDelete.FullName);
                throw new InvalidOperationException(String.Format("dirToDelete \"{0}\" does not exist.", dirToDelete.FullName));
            }

            if (!mainFileToDelete.Exists)
            {
                Log.Logger.Fatal("mainFileToDelete \"{0}\" does not exist.", mainFileToDelete.FullName);
                throw new InvalidOperationException(String.Format("mainFileToDelete \"{0}\" does not exist.", mainFileToDelete.FullName));
            }

            // {0} is filled with the directory and {1} with the main file's full path. Each pass
            // pings the local host 5 times, which takes about 4 seconds, so 120 passes bound the
            // wait at roughly 8 minutes. When the counter reaches 120, the script jumps to :exit
            // and leaves the directory and the batch file in place.
            string fileContent = string.Format(@"@echo off
set /a count=0
:Repeat
%windir%\system32\ping -n 5 127.0.0.1 > nul
del /f ""{1}""
set /a count=%count% + 1
if ""%count%"" == ""120"" goto exit
if exist ""{1}"" goto Repeat
del /f /q ""{0}\*""
rd /q ""{0}""
del /q ""%~f0""
goto :eof
:exit
", dirToDelete, mainFileToDelete);

            FileInfo tempBatch;
            try
            {
                // The script gets its own unique name, so running this method again does not
                // overwrite an earlier script that may still be polling.
                tempBatch = Filesystem.CreateUniqueFileName(null, "dSPACEfinal", ".bat");
            }
            catch (Exception ex)
            {
                Log.Logger.Fatal("Can't get unique temporary batch name. Exception: \"{0}\".", ex.Message);
                Log.Logger.Fatal("Stack trace: {0}", Log.FullStackTrace(ex));
                throw;
            }
            try
            {
                StreamWriter sw = tempBatch.CreateText();
                sw.Write(fileContent);
                sw.Close();
                sw.Dispose();
            }
            catch (Exception ex)
            {
                Log.Logger.Fatal("Can't create temporary batch file \"{0}\". Exception: \"{1}\".", tempBatch.FullName, ex.Message);
                Log.Logger.Fatal("Stack trace: {0}", Log.FullStackTrace(ex));
                throw;
            }
            Log.Logger.Trace("Created final batch file \"{0}\".", tempBatch.FullName);

            // With UseShellExecute false and CreateNoWindow true, the batch runs without a visible
            // console. The process is not waited for, so this method returns at once while the
            // script keeps polling in the background.
            Process process = new Process();
            process.StartInfo.FileName = tempBatch.FullName;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.UseShellExecute = false;
            try
            {
                process.Start();
                Log.Logger.Trace("Batch file started.");
            }
            catch (Exception ex)
            {
                Log.Logger.Fatal("Can't start temporary batch file \"{0}\". Exception: \"{1}\".", tempBatch.FullName, ex.Message);
                Log.Logger.Fatal("Stack trace: {0}", Log.FullStackTrace(ex));
                throw;
            }

        }

        /// <summary>
        /// TransformPathString
        /// </summary>
        /// <param name="myPath"></param>
        /// <returns></returns>
        internal static string TransformPathString(string myPath)
        {
            // The input is returned unchanged unless it passes the basic path check and starts
            // with a drive form such as C:\. In that case a non-empty junction target from
            // Filesystem.ReplaceJunctionTarget replaces it. Null or empty input gives
            // String.Empty, and any exception returns the input as it was.
            string ret = myPath;

            try
            {
                if (!String.IsNullOrEmpty(myPath))
                {
                    // Only CHECK_INVALIDPATH is requested here, so a result of 0 means the path is
                    // syntactically valid; it says nothing about write access or whether the drive
                    // is local.
                    int returnValue = ValidateDestinationPath(myPath, PathCheckFlags.CHECK_INVALIDPATH);
                    if (returnValue == 0)
                    {
                        // Requiring a length above 2 guarantees that myPath[1] and myPath[2] exist
                        // before they are indexed.
                        if (myPath.Length > 2)
                        {
                            //we must check if a drive beginning with C:\ is a junction !!!
                            if (myPath[1] == ':' && myPath[2] == '\\')
                            {
                                string junctionReplaced = Filesystem.ReplaceJunctionTarget(myPath);
                                if (!string.IsNullOrEmpty(junctionReplaced))
                                {
                                    ret = junctionReplaced;
                                }
                            }
                        }
                    }

                }
                else
                {
                    ret = String.Empty;
                }
            }
            catch (Exception)
            {
                ret = myPath;
                Log.Logger.Trace("Could not transform path string.");
            }

            return ret;
        }

        /// <summary>
        /// ValidateLogFilePath
        /// </summary>
        /// <param name="path"></param>
        /// <param name="flags"></param>
        /// <returns></returns>
        internal static int ValidateLogFilePath(string path, PathCheckFlags flags)
        {
            // Log paths and config paths use the same rule set as install destinations. Callers
            // choose how strict the check is through the flags.
            return ValidateDestinationPath(path, flags);
        }
        /// <summary>
        /// ValidateConfigFilePath
        /// </summary>
        /// <param name="path"></param>
        /// <param name="flags"></param>
        /// <returns></returns>
        internal static int ValidateConfigFilePath(string path, PathCheckFlags flags)
        {
            return ValidateDestinationPath(path, flags);
        }

        /// <summary>
        /// ValidateDestinationPath
        /// if EXTENDED_CHECK_RULES is activated the ring validation should succeed smoothly...
        /// </summary>
        /// <param name="path"></param>
        /// <param name="flags"></param>
        /// <returns></returns>
        internal static int ValidateDestinationPath(string path, PathCheckFlags flags)
        {
            // Checks run in a fixed order and the first failure returns at once. The codes are 1
            // for an empty, malformed or unreachable path, 2 for invalid characters or double
            // spaces, 3 for strict-rule violations such as system or user folders, 4 for a failed
            // write probe, and 0 when every requested check passes. With flags of 0, no check runs
            // at all.
            Log.Logger.Trace("Validating path: \"{0}\"", path);
            int retval = 0;

            // --------------------------------------------------------------------------
            if ((flags & PathCheckFlags.CHECK_ALLRULES) == PathCheckFlags.CHECK_ALLRULES)
            {
                //need basic settings...
                flags |= PathCheckFlags.CHECK_INVALIDPATH;
                // CHECK_ALLRULES adds the three basic bits, so flags equal to CHECK_ALLRULES (8)
                // become 15 before any check runs. Each of the two other bits adds
                // CHECK_INVALIDPATH on its own.
                flags |= PathCheckFlags.CHECK_ONLYLOCALDRIVES;
                flags |= PathCheckFlags.CHECK_READWRITEACESS;
            }
            // --------------------------------------------------------------------------
            else if ((flags & PathCheckFlags.CHECK_ONLYLOCALDRIVES) == PathCheckFlags.CHECK_ONLYLOCALDRIVES)
            {
                //need basic settings...
                flags |= PathCheckFlags.CHECK_INVALIDPATH;
            }
            // --------------------------------------------------------------------------
            else if ((flags & PathCheckFlags.CHECK_READWRITEACESS) == PathCheckFlags.CHECK_READWRITEACESS)
            {
                //need basic settings...
                flags |= PathCheckFlags.CHECK_INVALIDPATH;
            }
            // --------------------------------------------------------------------------
            else if ((flags & PathCheckFlags.CHECK_ONLYLOCALDRIVES) == PathCheckFlags.CHECK_ONLYLOCALDRIVES)
            {
                //need basic settings...
                flags |= PathCheckFlags.CHECK_INVALIDPATH;
            }


            // We need at least the basics to work with
            // --------------------------------------------------------------------------
            //   a) check for empty path names
            if ((flags & PathCheckFlags.CHECK_INVALIDPATH) == PathCheckFlags.CHECK_INVALIDPATH && String.IsNullOrEmpty(path))
            {
                // Every non-zero flag set reaches this check, so the later checks can safely
                // assume a non-null, non-empty path.
                Log.Logger.Warn("Path is empty!");
                return 1;
            }

            // --------------------------------------------------------------------------
            //   b) check for min/max path rules 
            if ((flags & PathCheckFlags.CHECK_INVALIDPATH) == PathCheckFlags.CHECK_INVALIDPATH)
            {
                // The basic length window is 3 to 256 characters, so 'C:\' (3 characters) passes
                // and 'C:' (2 characters) fails with 1.
                if (path.Length < 3 || path.Length > 256)
                {
                    Log.Logger.Warn("Invalid path length {0}!", path.Length);
                    return 1;
                }
            }

            // --------------------------------------------------------------------------
            //   b) check for min/max path rules 
            if ((flags & PathCheckFlags.CHECK_ALLRULES) == PathCheckFlags.CHECK_ALLRULES)
            {
                // The strict rules raise the minimum length to 4, so a bare drive root such as
                // 'C:\' fails with 1.
                if (path.Length < 4 || path.Length > 256)
                {
                    Log.Logger.Warn("Invalid path length {0}!", path.Length);
                    return 1;
                }
            }

            // --------------------------------------------------------------------------
            //   c) The path must have a driver or server name specified
            if ((flags & PathCheckFlags.CHECK_INVALIDPATH) == PathCheckFlags.CHECK_INVALIDPATH)
            {
                // Either a word character followed by ':' or a leading backslash, which admits UNC
                // paths like "\\server\share", or the root of a host whose paths start with '/'.
                Match myMatch = System.Text.RegularExpressions.Regex.Match(path, @"^(?:[\w]\:|\\|/)", RegexOptions.IgnoreCase);
                // A word character followed by a colon also admits forms such as '1:' or '_:'. The
                // stricter first-letter test under CHECK_ONLYLOCALDRIVES catches those.
                if (!myMatch.Success)
                {
                    Log.Logger.Warn("Must begin with drive or server name!");
                    return 1;
                }
            }

            // --------------------------------------------------------------------------
            //   d) No spaces leading or trailing
            if ((flags & PathCheckFlags.CHECK_INVALIDPATH) == PathCheckFlags.CHECK_INVALIDPATH)
            {
                // Only the two ends of the whole string are tested here. Spaces next to inner
                // separators are handled in the CHECK_ONLYLOCALDRIVES block.
                if (path.EndsWith(" ") || path.StartsWith(" "))
                {
                    Log.Logger.Warn("Leading / trailing spaces found in path name!");
                    return 1;
                }
            }

            // --------------------------------------------------------------------------
            //   e) Use DirectoryInfo to check validity - Refresh()-throws an exception if problems are found in string.
            if ((flags & PathCheckFlags.CHECK_INVALIDPATH) == PathCheckFlags.CHECK_INVALIDPATH)
            {
                try
                {
                    // The DirectoryInfo constructor throws on a malformed path string, for example
                    // one with illegal characters or a wrong format, and that counts as 1. Nothing
                    // on disk is touched by this check.
                    new DirectoryInfo(path);
                }
                catch (Exception ex)
                {
                    Log.Logger.Warn("Invalid path! Reason: \"{0}\": <{1}>", ex.Message, path);
                    return 1;
                }
            }

            // --------------------------------------------------------------------------
            //  f) check beginning of path - must starte with ONE LETTER (a host whose paths start with '/' has no drive letters)
            if ((flags & PathCheckFlags.CHECK_ONLYLOCALDRIVES) == PathCheckFlags.CHECK_ONLYLOCALDRIVES && !path.StartsWith("/"))
            {
                // For paths that do not start with '/', the first character must be an ASCII
                // letter. A UNC path such as \\server\share therefore fails here with 1.
                string driveletter = path.Substring(0, 1);
                Match myMatch = System.Text.RegularExpressions.Regex.Match(driveletter, @"[A-Za-z]", RegexOptions.IgnoreCase);
                if (!myMatch.Success)
                {
                    Log.Logger.Warn("first character must be a letter!");
                    return 1;
                }

                // --------------------------------------------------------------------------
                // Check first level part of path - must contain colon (only asked for drive based drives)
                if (path.Substring(1, 1) != ":" && path.Substring(2, 1) != "\\")
                {
                    // The path is rejected only when the second character is not ':' and the third
                    // is not '\' at the same time. For example, 'C:x' passes because the colon is
                    // present. The earlier length check guarantees that both characters exist.
                    Log.Logger.Warn("2nd or 3rd character are wrong!");
                    return 1;
                }

                // --------------------------------------------------------------------------
                //   e) double backslash checking
                if (path.Contains(@"\\"))
                {
                    // A '\\' anywhere in the path fails, so empty folder names between two
                    // separators are excluded.
                    Log.Logger.Warn("Double backslashes or leading / trailing spaces found in Folder name(s)!");
                    return 1;
                }
                //   f) leading / trailing space chars checking
                else if (path.Contains(@"\ ") || path.Contains(" \\"))
                {
                    // A space next to a backslash, as in 'C:\ a' or 'C:\a \b', marks a folder name
                    // with a leading or trailing space and fails with 1.
                    Log.Logger.Warn("Double backslashes or leading / trailing spaces found in Folder name(s)!");
                    return 1;
                }
            }

            // --------------------------------------------------------------------------
            //  g) check for characters contained that might be valid but not desireable
            if ((flags & PathCheckFlags.CHECK_INVALIDPATH) == PathCheckFlags.CHECK_INVALIDPATH)
            {
                // Any character from Path.GetInvalidPathChars fails with 2. The explicit list that
                // follows checks wildcard, redirection, quote, tab, newline and NUL characters on
                // its own, whatever that framework list contains.
                char[] invalidChars = Path.GetInvalidPathChars();

                foreach (char ch in invalidChars)
                {
                    if (path.Contains(ch.ToString()))
                    {
                        Log.Logger.Warn("Invalid path characters found in path name!");
                        return 2;
                    }
                }

                // A path starting with '/' may contain further slashes. Any other path containing
                // '/' fails with 2, for example 'C:/x'.
                if ((path.Contains("/") && !path.StartsWith("/"))
                    || path.Contains("*")
                    || path.Contains("?")
                    || path.Contains("<")
                    || path.Contains(">")
                    || path.Contains("|")
                    || path.Contains("\"")
                    || path.Contains("\t")
                    || path.Contains("\n")
                    || path.Contains("\0"))
                {
                    Log.Logger.Warn("Invalid path characters found in path name!");
                    return 2;
                }
            }

            // --------------------------------------------------------------------------
            //   h) check for double spaces
            if ((flags & PathCheckFlags.CHECK_ALLRULES) == PathCheckFlags.CHECK_ALLRULES
                && path.Contains("  "))
            {
                // Two consecutive spaces are rejected only under the strict rules, and the result
                // is 2.
                Log.Logger.Warn("double spaces \"  \" found in path name!");
                return 2;
            }

            // --------------------------------------------------------------------------
            //   i) leading dots are not allowed
            if ((flags & PathCheckFlags.CHECK_ALLRULES) == PathCheckFlags.CHECK_ALLRULES)
            {
                // Folder names that begin or end with a dot fail with 3. 'C:\.git' matches '\.',
                // 'C:\a.\b' matches '.\', and 'C:\a.' ends with a dot.
                if (path.Contains(@"\.")
                    || path.Contains(@".\")
                    || path.EndsWith(@".")
                    || path.StartsWith(@"."))
                {
                    Log.Logger.Warn("Unsupported leading / trailing dots \".\" found in folder name(s)!");
                    return 3;
                }
            }

            // --------------------------------------------------------------------------
            //   j) special dirs are not allowed
            // Get system directory
            if ((flags & PathCheckFlags.CHECK_ALLRULES) == PathCheckFlags.CHECK_ALLRULES && retval == 0)
            {
                // windir with a trailing separator is compared as a prefix of the path with a
                // separator added. So C:\Windows itself and all its subfolders fail with 3, while
                // C:\WindowsApps does not match.
                string str = Filesystem.EndWithPathSeperator(Environment.GetEnvironmentVariable("windir"));
                string newpath = Filesystem.EndWithPathSeperator(path);
                if (!String.IsNullOrEmpty(str) && newpath.StartsWith(str, StringComparison.OrdinalIgnoreCase))
                {
                    Log.Logger.Warn("System directory is not supported");
                    return 3;
                }
            }

            // --------------------------------------------------------------------------
            //   j) special dirs are not allowed
            //   Windows or Program Files directory is not allowed
            if ((flags & PathCheckFlags.CHECK_ALLRULES) == PathCheckFlags.CHECK_ALLRULES && retval == 0)
            {
                // The Program Files rule depends on the OS bitness and the MSI platform; see
                // ValidateProgramFilesPath.
                if (!ValidateProgramFilesPath(path))
                {
                    Log.Logger.Warn("Unsupported directory for this msi-bit size!");
                    return 3;
                }
            }

            // --------------------------------------------------------------------------
            //   j) special dirs are not allowed
            if ((flags & PathCheckFlags.CHECK_ALLRULES) == PathCheckFlags.CHECK_ALLRULES && retval == 0)
            {
                // The path must start with the root of an existing fixed drive. Removable,
                // network, optical and unknown drives all leave isExistingLocalDrive false, and
                // the method then ends with 3.
                string[] drives = Directory.GetLogicalDrives();
                bool isExistingLocalDrive = false;

                foreach (string item in drives)
                {
                    DriveInfo myDriveInfo = new DriveInfo(item);

                    if (myDriveInfo.DriveType == DriveType.Fixed && myDriveInfo.DriveType != DriveType.CDRom && myDriveInfo.DriveType != DriveType.Network && myDriveInfo.DriveType != DriveType.Unknown)
                    {
                        myDriveInfo.GetType();

                        // The prefix match uses upper-cased strings, so for example 'd:\data'
                        // matches the drive 'D:\'.
                        if (path.ToUpper().StartsWith(myDriveInfo.ToString().ToUpper()))
                        {
                            try
                            {
                                DirectoryInfo myDriveDirectoryInfo = new DirectoryInfo(myDriveInfo.ToString());

                                if (myDriveDirectoryInfo.Exists)
                                {
                                    isExistingLocalDrive = true;
                                    break;
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }

                // excludedFolder holds the special folder being tested, and the warnings log that
                // value.
                string excludedFolder = string.Empty;

                if (isExistingLocalDrive)
                {
                    // Folders directly under the drive root whose names start with Recycler or
                    // Recycled are excluded. Because this is a name-prefix test, 'C:\RecyclerData'
                    // is excluded as well.
                    DirectoryInfo rootDir = new DirectoryInfo(path);
                    string rootDirString = Filesystem.EndWithPathSeperator(rootDir.Root.ToString());

                    if (!String.IsNullOrEmpty(rootDirString))
                    {
                        // Recycle and Recycled folders
                        if (path.StartsWith(rootDirString + "Recycler", StringComparison.OrdinalIgnoreCase)
                            || path.StartsWith(rootDirString + "Recycled", StringComparison.OrdinalIgnoreCase))
                        {
                            isExistingLocalDrive = false;
                            Log.Logger.Warn("Path \"{0}\" is not allowed: Recycle Bin", excludedFolder);
                        }
                    }
                }

                if (isExistingLocalDrive)
                {
                    excludedFolder = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                    if (!String.IsNullOrEmpty(excludedFolder) && path.StartsWith(excludedFolder, StringComparison.OrdinalIgnoreCase))
                    {
                        isExistingLocalDrive = false;
                        Log.Logger.Warn("Path \"{0}\" is not allowed:  Profile directory", excludedFolder);
                    }
                }

                if (isExistingLocalDrive)
                {
                    // The roaming application data folder and all its subfolders are rejected.
                    excludedFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    if (!String.IsNullOrEmpty(excludedFolder) && path.StartsWith(excludedFolder, StringComparison.OrdinalIgnoreCase))
                    {
                        isExistingLocalDrive = false;
                        Log.Logger.Warn("Path \"{0}\" is not allowed: App data directory", excludedFolder);
                    }
                }

                if (isExistingLocalDrive)
                {
                    // The user's Startup folder is rejected, so programs are not placed where
                    // Windows starts them at logon.
                    excludedFolder = Environment.GetFolderPath(Environment.SpecialFolder.Startup);
                    if (!String.IsNullOrEmpty(excludedFolder) && path.StartsWith(excludedFolder, StringComparison.OrdinalIgnoreCase))
                    {
                        isExistingLocalDrive = false;
                        Log.Logger.Warn("Path \"{0}\" is not allowed: Startup directory", excludedFolder);
                    }
                }

                if (isExistingLocalDrive)
                {
                    // The Personal special folder, the user's documents location, is rejected.
                    excludedFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    if (!String.IsNullOrEmpty(excludedFolder) && path.StartsWith(excludedFolder, StringComparison.OrdinalIgnoreCase))
                    {
                        isExistingLocalDrive = false;
                        Log.Logger.Warn("Path \"{0}\" is not allowed: Documents folder", excludedFolder);
                    }
                }

                if (isExistingLocalDrive)
                {
                    excludedFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                    if (!String.IsNullOrEmpty(excludedFolder))
                    {
                        // On a system reported as WindowsXP, only the first two segments of the
                        // common data folder are kept. For example, 'C:\Documents and Settings\All
                        // Users\Application Data' gives 'C:\Documents and Settings\', which
                        // excludes that whole top folder. On other systems the full common data
                        // folder is the prefix.
                        string osName = OsInfo.GetOSString();

                        if (osName.Equals("WindowsXP", StringComparison.OrdinalIgnoreCase))
                        {
                            excludedFolder.TrimEnd('\\');
                            string[] splittedPath = excludedFolder.Split('\\');
                            excludedFolder = splittedPath[0] + "\\" + splittedPath[1] + "\\";

                            if (path.StartsWith(excludedFolder, StringComparison.OrdinalIgnoreCase))
                            {
                                isExistingLocalDrive = false;
                                Log.Logger.Warn("Path \"{0}\" is not allowed: Application Data and subdfolders", excludedFolder);
                            }
                        }
                        else
                        {
                            if (path.StartsWith(excludedFolder, StringComparison.OrdinalIgnoreCase))
                            {
                                isExistingLocalDrive = false;
                                Log.Logger.Warn("Path \"{0}\" is not allowed: Application Data and subdfolders", excludedFolder);
                            }
                        }
                    }
                }

                if (isExistingLocalDrive)
                {
                    excludedFolder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                    if (!String.IsNullOrEmpty(excludedFolder) && path.StartsWith(excludedFolder, StringComparison.OrdinalIgnoreCase))
                    {
                        isExistingLocalDrive = false;
                        Log.Logger.Warn("Path \"{0}\" is not allowed: Desktop folder", excludedFolder);
                    }
                }

                if (isExistingLocalDrive)
                {
                    excludedFolder = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                    if (!String.IsNullOrEmpty(excludedFolder) && path.StartsWith(excludedFolder, StringComparison.OrdinalIgnoreCase))
                    {
                        isExistingLocalDrive = false;
                        Log.Logger.Warn("Path \"{0}\" is not allowed: Desktop folder", excludedFolder);
                    }
                }

                if (isExistingLocalDrive)
                {
                    // DesktopDirectory is the physical folder that holds desktop items, and it is
                    // tested in addition to the Desktop special folder.
                    excludedFolder = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                    if (!String.IsNullOrEmpty(excludedFolder) && path.StartsWith(excludedFolder, StringComparison.OrdinalIgnoreCase))
                    {
                        isExistingLocalDrive = false;
                        Log.Logger.Warn("Path \"{0}\" is not allowed: Desktop", excludedFolder);
                    }
                }

                // Every exclusion above clears the flag, so all of them end here with 3.
                if (!isExistingLocalDrive)
                {
                    Log.Logger.Warn("Unsupported directory or drive type!");
                    return 3;
                }
            }

            // --------------------------------------------------------------------------
            //   h) write access checking
            if ((flags & PathCheckFlags.CHECK_READWRITEACESS) == PathCheckFlags.CHECK_READWRITEACESS && retval == 0)
            {
                DirectoryInfo testPath;

                try
                {
                    // The write probe needs the drive root to exist first. A path that
                    // DirectoryInfo cannot describe, or whose root is missing, returns 1.
                    testPath = new DirectoryInfo(path);
                }
                catch (Exception ex)
                {
                    Log.Logger.Warn("Cannot retrieve path information. Reason:");
                    Log.Logger.Warn("{0}", ex.Message);
                    return 1;
                }

                DirectoryInfo targetRoot;

                try
                {
                    // For drive-letter paths the root is the first three characters, so
                    // 'D:\apps\x' gives 'D:\'. Other forms use DirectoryInfo.Root.
                    if (path.Substring(1, 1) == ":" && path.Substring(2, 1) == @"\")
                    {
                        targetRoot = new DirectoryInfo(testPath.ToString().Substring(0, 3));
                    }
                    else
                    {
                        targetRoot = testPath.Root;
                    }

                    Log.Logger.Trace("Check drive: \"{0}\"", targetRoot.ToString());

                    if (!targetRoot.Exists)
                    {
                        Log.Logger.Warn("Drive not found: \"{0}\"", targetRoot.ToString());
                        return 1;
                    }
                }
                catch (Exception ex)
                {
                    Log.Logger.Warn("Cannot retrieve path root information. Reason:");
                    Log.Logger.Warn("{0}", ex.Message);
                    return 1;
                }

                // An existing folder is probed by creating and deleting
                // torneTecBootStrapperTestDir.txt. Any failure, including an existing read-only
                // file of that name, counts as no write access and gives 4.
                if (testPath.Exists)
                {
                    // check existing folder...
                    // get folder security information
                    try
                    {
                        // On Windows, GetAccessControl throws when the folder's access list cannot
                        // be read, which also counts as no access and returns 4. The
                        // create-and-delete probe then tests actual write permission.
                        if (Environment.OSVersion.Platform == PlatformID.Win32NT) Directory.GetAccessControl(testPath.FullName); // Mono has no ACLs: the write probe checks

                        FileInfo tempFileInfo = new FileInfo(Filesystem.EndWithPathSeperator(testPath.ToString()) + @"torneTecBootStrapperTestDir.txt");
                        // Create returns an open FileStream. It must be disposed before Delete, or
                        // the delete would fail on a file this process still holds open.
                        FileStream tempFile = tempFileInfo.Create();
                        tempFile.Dispose();
                        tempFileInfo.Refresh();
                        tempFileInfo.Delete();
                    }
                    catch (Exception ex)
                    {
                        Log.Logger.Warn("No Write access to: \"{0}\"", testPath.ToString());
                        Log.Logger.Warn("Reason: {0}", ex.Message);
                        return 4;
                    }
                }
                else
                {
                    // check parent folder...
                    DirectoryInfo parentDir = testPath.Parent;

                    // For a folder that does not exist yet, its parent is probed instead. If the
                    // parent is missing too, no probe runs and the method can still return 0.
                    if (parentDir != null && parentDir.Exists)
                    {
                        try
                        {
                            if (Environment.OSVersion.Platform == PlatformID.Win32NT) Directory.GetAccessControl(parentDir.FullName); // Mono has no ACLs: the write probe checks
                            FileInfo tempFileInfo = new FileInfo(Filesystem.EndWithPathSeperator(parentDir.FullName) + @"torneTecBootStrapperTestDir.txt");
                            FileStream tempFile = tempFileInfo.Create();
                            tempFile.Dispose();
                            tempFileInfo.Refresh();
                            tempFileInfo.Delete();
                        }
                        catch (Exception ex)
                        {
                            Log.Logger.Warn("No Write access to: \"{0}\"", parentDir.ToString());
                            Log.Logger.Warn("Reason: {0}", ex.Message);
                            return 4;
                        }
                    }

                }

            }

            return retval;
        }

        /// <summary>
        /// ValidateProgramFilesPath
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        internal static bool ValidateProgramFilesPath(string path)
        {
            // The rule applies only when the OSBitSize property is '64'. On other systems every
            // path passes. An x64 MSI may not go under the ProgramFiles special folder, an x86 MSI
            // may not go under the ProgramW6432 folder, and any other platform string passes.
            bool retval = true;

            string osBitSize = Globals.Properties.GetProperty("OSBitSize");
            if (osBitSize.Equals("64", StringComparison.OrdinalIgnoreCase))
            {
                string programFiles = Filesystem.EndWithPathSeperator(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles));
                string programw6432 = Filesystem.EndWithPathSeperator(Environment.GetEnvironmentVariable("ProgramW6432"));
                string msiBitSize = Globals.Properties.GetProperty("MsiPlatform");
                if (string.IsNullOrEmpty(msiBitSize))
                {
                    // On a 64-bit system, a missing MsiPlatform property rejects every path
                    // outright.
                    return false;
                }

                if (msiBitSize.Equals("x64", StringComparison.OrdinalIgnoreCase))
                {
                    // This StartsWith call uses no comparison option, so it is case-sensitive,
                    // unlike the case-insensitive prefix checks in ValidateDestinationPath.
                    if (!string.IsNullOrEmpty(programFiles) && path.StartsWith(programFiles))
                    {
                        Log.Logger.Warn("64-Bit application must not be installed into 32-bit folder: \"{0}\"", path);
                        return false;
                    }
                }
                else if (msiBitSize.Equals("x86", StringComparison.OrdinalIgnoreCase))
                {
                    if (!string.IsNullOrEmpty(programw6432) && path.StartsWith(programw6432))
                    {
                        Log.Logger.Warn("32-Bit application must not be installed into 64-bit folder: \"{0}\"", path);
                        return false;
                    }
                }
            }

            return retval;
        }

        /// <summary>
        /// FindDSInstallationInPath
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        internal static bool FindDSInstallationInPath(string path)
        {
            // Walks from the given folder up through its parents and returns true as soon as one
            // of them holds either marker file of another installation. The drive root is never
            // tested, because the loop stops once Parent is null. Exceptions raised inside the
            // walk are swallowed and yield false.
            bool retval = false;

            DirectoryInfo tempDir = new DirectoryInfo(path);
            try
            {
                DirectoryInfo tempDirInfo = tempDir;
                while (tempDirInfo != null && tempDirInfo.Parent != null)
                {
                    tempDirInfo.Refresh();
                    string tempDirStr = Filesystem.EndWithPathSeperator(tempDirInfo.ToString());

                    // Example: for C:\a\b, the folders C:\a\b\ and C:\a\ are checked, each for
                    // both marker files; C:\ itself is not checked.
                    if (File.Exists(tempDirStr + @"Config\tornetec.vs")
                        || File.Exists(tempDirStr + @"InstallationSet\Info\InstallationSetInstance.xml"))
                    {
                        Log.Logger.Warn("The path is part of another torneTec Installation: \"{0}\"", tempDirInfo.ToString());
                        retval = true;
                        break;
                    }

                    if (tempDirInfo.Parent != null)
                    {
                        tempDirInfo = new DirectoryInfo(tempDirInfo.Parent.FullName);
                    }
                }
            }
            catch (Exception)
            {
            }


            return retval;
        }

        /// <summary>
        /// ValidateMsiSearchPath
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        internal static int ValidateMsiSearchPath(string path)
        {
            // Returns 0 only when several conditions hold together. The folder exists, its
            // SetupInfo.xml holds this setup's main product code with the last digit normalised to
            // 0, an MSI file is present, and that MSI's version equals the installed version of
            // its instance-adjusted product code. Every other outcome, including any exception,
            // gives -1.
            int retval = 0;

            if (String.IsNullOrEmpty(path))
            {
                Log.Logger.Warn("No valid MSI Search path!");
                return -1;
            }

            try
            {
                // Get Folder path information
                RestoreConnectionForPath(path);

                // RestoreConnectionForPath runs first and reconnects a disconnected mapped drive,
                // so a share that is merely not connected is not reported as missing. Its
                // Win32Exception lands in the outer catch and gives -1.
                if (!Directory.Exists(path))
                {
                    Log.Logger.Warn(@"MSI Search path does not exist: ""{0}""", path);
                    return -1;
                }

                // First we have to check if the setup is the same as the already installed one...
                string setupinfofile = Filesystem.EndWithPathSeperator(path) + "SetupInfo.xml";
                if (File.Exists(setupinfofile))
                {
                    // compare mpc
                    string mpcfromsetupinfo = GetAttributeInfoFromXML(setupinfofile, "MainProductCode");
                    if (String.IsNullOrEmpty(mpcfromsetupinfo))
                    {
                        Log.Logger.Warn("No MAINPRODUCTCODE found in SetupInfo.xml!");
                        return -1;
                    }
                    else
                    {
                        string mpc = Globals.Properties.GetProperty("MAINPRODUCTCODE");

                        // starting from SetupGen 0.26, the last product code character may be different from Setup to Setup because of the new GUI dialog role (changing product to change).
                        // we have to replace the last character by '0' to ensure we compare the same setup type.
                        mpc = InstanceGuids.ReplaceLastDigit(mpc, '0');

                        Log.Logger.Info("This MPC             is: {0}", mpc);
                        Log.Logger.Info("MPC in SetupInfo.xml is: {0}", mpcfromsetupinfo);
                        // Both codes are upper-cased before the comparison, so '{ab...0}' and
                        // '{AB...0}' count as equal.
                        if (mpc.ToUpper().Equals(mpcfromsetupinfo.ToUpper()))
                        {
                            // for more stability, check <ProductCode> and <ProductVersion> from installer file against installed stuff too ...
                            MsiVersion msiVersion = null;
                            MsiVersion installedVersion = null;
                            // target directory
                            string[] msifiles = Directory.GetFiles(path, "*.msi");
                            string msifile_ProductCode = String.Empty;

                            // Only the first MSI returned by Directory.GetFiles is examined, and
                            // the order of that list is not defined.
                            if (msifiles.Length > 0)
                            {
                                Log.Logger.Info("Found MSI file: {0}", msifiles[0]);

                                FileInfo msiFileInfo = null;
                                string msiFileName = msifiles[0];

                                try
                                {
                                    msiFileInfo = new FileInfo(msiFileName);
                                }
                                catch (Exception ex)
                                {
                                    string outMsg = string.Format(@"Can't get FileInfo for MSI file ""{0}"". Exception: ""{1}"".", msiFileName, ex.Message);
                                    Log.Logger.Error(outMsg);
                                }
                                if (msiFileInfo == null || !msiFileInfo.Exists)
                                {
                                    string outMsg = string.Format(@"File ""{0}"" does not exist.", msiFileName);
                                    Log.Logger.Error(outMsg);
                                }


                                string msiSearchPath = Filesystem.EndWithPathSeperator(msiFileInfo.Directory.FullName);

                                try
                                {
                                    // InternalMSIHelper reads the version and product code from
                                    // the MSI file itself. If that fails, msiVersion stays null,
                                    // which later forces -1.
                                    string sourceProductVersion = InternalMSIHelper.GetMsiProductVersionProperty(msiFileInfo.FullName);
                                    msifile_ProductCode = InternalMSIHelper.GetMsiProductCodeProperty(msiFileInfo.FullName);

                                    Log.Logger.Info("ProductCode: {0}", msifile_ProductCode);

                                    // prepare version compare
                                    msiVersion = new MsiVersion(sourceProductVersion);
                                    Log.Logger.Info("ProductVersion: {0}", sourceProductVersion);
                                }
                                catch (Exception ex)
                                {
                                    string outMsg = string.Format(@"Can't get product code and/or version from MSI file ""{0}"". Exception: ""{1}"".", msiFileInfo.FullName, ex.Message);
                                    Log.Logger.Error(outMsg);
                                }
                            }
                            else
                            {
                                Log.Logger.Warn("No MSI file found!");
                                retval = -1;
                            }

                            if (retval != -1)
                            {
                                //because of the instance transformation, there is a change in the ProductCode (last digit = "0" or some digit between 1 and F)
                                //we have to replace it with the propper one because THIS setup may have another role than the previously installed one.
                                if (msifile_ProductCode.StartsWith("{"))
                                {
                                    // The MSI's product code ends with the instance digit before
                                    // '}'. That digit is replaced by this setup's digit, the
                                    // second-to-last character of MAINPRODUCTCODE. For example,
                                    // '{...A0}' with MAINPRODUCTCODE '{...B3}' becomes '{...A3}'.
                                    msifile_ProductCode = msifile_ProductCode.Remove(msifile_ProductCode.Length - 2, 2);

                                    string myLastChar = Globals.Properties.GetProperty("MAINPRODUCTCODE");
                                    myLastChar = myLastChar.Substring(myLastChar.Length - 2, 1);

                                    msifile_ProductCode = msifile_ProductCode + myLastChar + "}";

                                }
                                else
                                {
                                    // For a code without braces, only its final character is
                                    // replaced, using the same character taken from
                                    // MAINPRODUCTCODE.
                                    msifile_ProductCode = msifile_ProductCode.Remove(msifile_ProductCode.Length - 1, 1);

                                    string myLastChar = Globals.Properties.GetProperty("MAINPRODUCTCODE");
                                    myLastChar = myLastChar.Substring(myLastChar.Length - 2, 1);

                                    msifile_ProductCode = msifile_ProductCode + myLastChar;

                                }

                                // now get the version of the installed MSI file ...
                                try
                                {
                                    Log.Logger.Info("Try to get installed version of ProductCode: {0}", msifile_ProductCode);

                                    // now get the version of the installed MSI file ...
                                    string myinstalledProductVersion = InternalMSIHelper.GetInstalledProductVersion(msifile_ProductCode);
                                    // A null version means the adjusted product code is not
                                    // installed. The comparison below then fails and the result is
                                    // -1.
                                    if (myinstalledProductVersion != null)
                                    {
                                        Log.Logger.Info("ProductVersion: {0}", myinstalledProductVersion);
                                        installedVersion = new MsiVersion(myinstalledProductVersion);
                                    }
                                    else
                                    {
                                        Log.Logger.Warn("MSI file ist not installed!");
                                        installedVersion = null;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    string outMsg = string.Format(@"Can't get installed version of product ""{0}"". Exception: ""{1}"".", msifile_ProductCode, ex.Message);
                                    Log.Logger.Error(outMsg);
                                }

                                // The versions must be exactly equal. CompareTo returning anything
                                // other than 0 rejects an installed version that is older as well
                                // as one that is newer.
                                if (msiVersion == null || installedVersion == null || msiVersion.CompareTo(installedVersion) != 0)
                                {
                                    Log.Logger.Warn("MSI file version does not match installed version.");
                                    retval = -1;
                                }
                                else
                                {
                                    retval = 0;
                                }
                            }

                        }
                        else
                        {
                            Log.Logger.Warn("GUIDs do not match!");
                            return -1;
                        }
                    }
                }
                else
                {
                    Log.Logger.Warn("File not found: {0}", Filesystem.EndWithPathSeperator(path) + "SetupInfo.xml");
                    return -1;
                }

            }
            catch (Exception ex)
            {
                Log.Logger.Error("Failed to validate MsiSearchPath: \"{0}\"", path);
                Log.Logger.Error("Exception: {0}", ex.Message);

                return -1;
            }

            return retval;
        }


        /// <summary>
        /// UpdateLicenseDatFile
        /// </summary>
        /// <param name="licServerFile"></param>
        /// <returns></returns>
        internal static bool UpdateLicenseDatFile(FileInfo licServerFile)
        {
            // Overwrites an existing license file with a fixed network-license template that holds
            // the configured server name and port. A missing file is not created; the method
            // returns false instead and sets PreMsiErrorLevel_3.
            bool successful = true;

            string licServerName = Globals.Properties.GetProperty("LICENSE_SERVER_NAME");
            string licServerPort = Globals.Properties.GetProperty("LICENSE_SERVER_PORT");

            // set configstatus date value
            string statDateValue = DateTime.Now.ToShortDateString();

            // ToShortDateString follows the current culture, so the format of the Created line
            // depends on the regional settings.
            if (String.IsNullOrEmpty(statDateValue))
            {
                statDateValue = String.Empty;
            }

            if (String.IsNullOrEmpty(licServerName))
            {
                licServerName = String.Empty;
            }

            if (String.IsNullOrEmpty(licServerPort))
            {
                licServerPort = String.Empty;
            }

            // build network server line ...
            StringBuilder serverLine = new StringBuilder();
            serverLine.Append(@"# torneTec Floating Network License");
            serverLine.Append(Environment.NewLine);
            serverLine.Append(String.Format(@"# Created: {0}", statDateValue));
            serverLine.Append(Environment.NewLine);
            serverLine.Append(@"#");
            serverLine.Append(Environment.NewLine);
            serverLine.Append(@"# Usage: SERVER host hostid [port]");
            serverLine.Append(Environment.NewLine);
            serverLine.Append(@"# host: hostname or ip address - ip address must be in format ###.###.###.###");
            serverLine.Append(Environment.NewLine);
            serverLine.Append(@"# hostid: Always ANY !");
            serverLine.Append(Environment.NewLine);
            serverLine.Append(@"# port: TCP port on server - specify only if you really know this number otherwise leave this blank!");
            serverLine.Append(Environment.NewLine);
            serverLine.Append(@"#");
            serverLine.Append(Environment.NewLine);
            // An empty name or port leaves a blank in that place. For example, name srv1 with an
            // empty port gives 'SERVER srv1 ANY ' with a trailing space.
            serverLine.Append(String.Format(@"SERVER {0} ANY {1}", licServerName, licServerPort));
            serverLine.Append(Environment.NewLine);
            serverLine.Append(@"USE_SERVER");
            serverLine.Append(Environment.NewLine);
            serverLine.Append(@"VENDOR TORNETEC");
            serverLine.Append(Environment.NewLine);

            if (licServerFile.Exists == true)
            {
                if (!String.IsNullOrEmpty(serverLine.ToString()))
                {
                    // The StreamWriter path constructor truncates the existing file and writes
                    // UTF-8 without a byte order mark.
                    System.IO.StreamWriter writerBin = new System.IO.StreamWriter(licServerFile.FullName);
                    writerBin.Write(serverLine.ToString());
                    writerBin.Close();
                }
            }
            else
            {
                successful = false;
                ErrorState.PreMsiErrorLevel_3 = -100;
                Log.Logger.Error("Error configuring license file: {0}", licServerFile.FullName);
            }

            return successful;
        }

        /// <summary>
        /// SetPathExtensionRegistryValue
        /// </summary>
        internal static void SetPathExtensionRegistryValue()
        {
            // Writes the expanded DspInstExecSearchPath info value as InstallToolPath under an
            // HKLM key. Nothing is written when the InfoStore has no such entry. Each failure is
            // logged and sets PreMsiErrorLevel_3, and the method then returns normally instead of
            // throwing.
            Log.Logger.Trace("Setting path extension value for DSPInstExec.exe.");

            string pathinstkeypath = @"SOFTWARE\torneTec\Tools\Install";
            string pathExtension = string.Empty;
            string myPathExtension;
            RegistryKey key = null;

            // Keys.Contains is checked first because the indexer below would throw
            // KeyNotFoundException for a missing entry.
            if (Globals.InfoStore.Info.Keys.Contains("DspInstExecSearchPath"))
            {
                pathExtension = Globals.InfoStore.Info["DspInstExecSearchPath"];
            }
            else
            {
                Log.Logger.Trace("No \"DspInstExecSearchPath\" info in the InfoStore.");
                return;
            }

            myPathExtension = pathExtension;
            try
            {
                // If expanding the variables fails, myPathExtension keeps the raw value, and that
                // unexpanded text is what gets written.
                myPathExtension = VariablePattern.ReplaceVariables(pathExtension);
            }
            catch (Exception ex)
            {
                ErrorState.PreMsiErrorLevel_3 = -100;
                Log.Logger.Error("Error while expanding the path extension \"{0}\", exception: \"{1}\". Custom actions might fail.", pathExtension, ex.Message);
                Log.Logger.Error("Stack trace: {0}", Log.FullStackTrace(ex));
                // but continue...
            }

            try
            {
                // CreateSubKey opens the key if it exists or creates it, and in both cases returns
                // it writable. Without sufficient rights it throws, and the catch leaves key null.
                key = Registry.LocalMachine.CreateSubKey(pathinstkeypath);
            }
            catch (Exception ex)
            {
                key = null;
                ErrorState.PreMsiErrorLevel_3 = -100;
                Log.Logger.Error("Can't create registry key: \"{0}\". Exception: \"{1}\"", pathinstkeypath, ex.Message);
                Log.Logger.Error("Stack trace: {0}", Log.FullStackTrace(ex));
                // but continue...
            }

            if (key == null)
            {
                ErrorState.PreMsiErrorLevel_3 = -100;
                // but continue ...
                return;
            }

            try
            {
                key.SetValue("InstallToolPath", myPathExtension, RegistryValueKind.String);
                Log.Logger.Trace("Wrote registry key: \"{0}\" name: \"{1}\" value: \"{2}\".", pathinstkeypath, "InstallToolPath", myPathExtension);
            }
            catch (Exception ex)
            {
                ErrorState.PreMsiErrorLevel_3 = -100;
                Log.Logger.Error("Can't write registry key: \"{0}\" name: \"{1}\" value: \"{2}\". Exception: \"{3}\".", pathinstkeypath, "InstallToolPath", myPathExtension, ex.Message);
                Log.Logger.Error("Stack trace: {0}", Log.FullStackTrace(ex));
                // but continue...
            }
            finally
            {
                // The finally block closes the key whether SetValue succeeded or not.
                key.Close();
            }

        }

        /// <summary>
        /// RemovePathExtensionRegistryValue
        /// </summary>
        internal static void RemovePathExtensionRegistryValue()
        {
            // Reverse of SetPathExtensionRegistryValue: it deletes InstallToolPath if the key can
            // be opened for writing. A missing value raises ArgumentException, which is ignored.
            // Any other delete error sets PostMsiErrorLevel_7.
            Log.Logger.Trace("Deleting path extension value for DSPInstExec.exe.");

            string pathinstkeypath = @"SOFTWARE\torneTec\Tools\Install";

            RegistryKey key = null;

            try
            {
                key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(pathinstkeypath, true);
            }
            catch (Exception ex)
            {
                ErrorState.PreMsiErrorLevel_3 = -100;
                Log.Logger.Error("Can't open registry key \"{0}\" for write access. Exception: \"{1}\".", pathinstkeypath, ex.Message);
                Log.Logger.Error("Stack trace: {0}", Log.FullStackTrace(ex));
                return;
            }

            // A missing key is only a warning and sets no error level, unlike a failure to open
            // the key.
            if (key == null)
            {
                Log.Logger.Warn("Can't open registry key \"{0}\" for write access.", pathinstkeypath);
                Log.Logger.Warn("Registry key: \"{0}\" name: \"{1}\" not removed.", pathinstkeypath, "InstallToolPath");

                return;
            }

            try
            {
                key.DeleteValue("InstallToolPath");
                Log.Logger.Trace("Removed registry key: \"{0}\" name: \"{1}\"", pathinstkeypath, "InstallToolPath");
            }
            catch (System.ArgumentException)
            {
                // ignoring it but continue...
            }
            catch (Exception ex)
            {
                ErrorState.PostMsiErrorLevel_7 = -1000000;
                Log.Logger.Error("Can't delete registry key \"{0}\" name: \"{1}\", exception: \"{2}\"", pathinstkeypath, "InstallToolPath", ex.Message);
                Log.Logger.Error("Stack trace: {0}", Log.FullStackTrace(ex));
                // but continue ...
            }
        }

        /// <summary>
        /// CollectSetupSummary
        /// </summary>
        /// <returns></returns>
        internal static string CollectSetupSummary()
        {
            // Builds the summary page text in a fixed order. It starts with the saved config file
            // when one was given, followed by a heading and the display name. It ends with the
            // install directory and the license file, server and port lines, each added only when
            // its property is non-empty.
            StringBuilder summaryPageText = new StringBuilder();

            string tempFileName = CmdLineOptions.ClOptions.SaveFileName;
            if (!string.IsNullOrEmpty(tempFileName))
            {
                FileInfo tFile = new FileInfo(tempFileName);
                // FileInfo turns a relative SaveFileName into an absolute path, resolved against
                // the current directory.
                summaryPageText.Append(Resources.Summary_SavedConfigFilePrefix + @" " + Environment.NewLine + tFile.FullName);
                summaryPageText.Append(Environment.NewLine);
                summaryPageText.Append(Environment.NewLine);
            }



            summaryPageText.Append(Resources.Summary_SummaryPrefix_Text);
            summaryPageText.Append(Environment.NewLine);
            summaryPageText.Append(Environment.NewLine);

            string SetupDisplayName = string.Empty;

            if (Globals.InfoStore.Info.TryGetValue("DisplayName", out SetupDisplayName))
            {
                if (SetupDisplayName != null)
                {
                    // During a bootstrapper install the UIINSTANCE text is appended to the display
                    // name with no separator in between.
                    if (Globals.Properties.GetProperty("_BsInstall") != null && Globals.Properties.GetProperty("_BsInstall").Equals("1"))
                    {
                        summaryPageText.Append(SetupDisplayName + Globals.Properties.GetProperty("UIINSTANCE") + Environment.NewLine);
                    }
                    else
                    {
                        summaryPageText.Append(SetupDisplayName + Environment.NewLine);
                    }
                    summaryPageText.Append(Environment.NewLine);
                }
            }

            string InstallPathText = Resources.Summary_InstallPathPrefix;
            string projinstdir = Globals.Properties.GetProperty("DSTARGETDIR");
            if (!String.IsNullOrEmpty(projinstdir))
            {
                summaryPageText.Append(InstallPathText + @" " + projinstdir + Environment.NewLine);
            }

            string LicFileLocationText = Resources.Summary_LicFileLocationPrefix;
            string projlicfile = Globals.Properties.GetProperty("LICENSEFILE");
            if (!String.IsNullOrEmpty(projlicfile))
            {
                summaryPageText.Append(LicFileLocationText + @" " + projlicfile + Environment.NewLine);
            }

            string LicServNamePrefix = Resources.Summary_LicServNamePrefix;
            string licServName = Globals.Properties.GetProperty("LICENSE_SERVER_NAME");
            if (!String.IsNullOrEmpty(licServName))
            {
                summaryPageText.Append(LicServNamePrefix + @" " + licServName + Environment.NewLine);
            }

            string LicServPortPrefix = Resources.Summary_LicServPortPrefix;
            string licServPort = Globals.Properties.GetProperty("LICENSE_SERVER_PORT");
            if (!String.IsNullOrEmpty(licServPort))
            {
                summaryPageText.Append(LicServPortPrefix + @" " + licServPort + Environment.NewLine);
            }

            return summaryPageText.ToString();
        }

        /// <summary>
        /// CollectUninstallMessageText
        /// </summary>
        /// <returns></returns>
        internal static string CollectUninstallMessageText()
        {
            // Emits the display name line if there is one, then the install path line, and ends
            // with an empty line. The path line is always emitted, even when DSTARGETDIR is empty.
            StringBuilder summaryPageText = new StringBuilder();

            string SetupDisplayName = string.Empty;

            if (Globals.InfoStore.Info.TryGetValue("DisplayName", out SetupDisplayName))
            {
                if (SetupDisplayName != null)
                {
                    summaryPageText.Append(SetupDisplayName);
                    summaryPageText.Append(Environment.NewLine);
                }
            }
            summaryPageText.Append(Resources.Summary_InstallPathPrefix + @" " + Globals.Properties.GetProperty("DSTARGETDIR"));
            summaryPageText.Append(Environment.NewLine);

            summaryPageText.Append(Environment.NewLine);

            return summaryPageText.ToString();
        }

        /// <summary>
        /// GetDSInstanceName
        /// 
        /// </summary>
        /// <returns></returns>
        internal static string GetDSInstanceName(string instGuid)
        {
            // Builds an instance label from the digit InstanceGuids.GetLastDigit extracts from the
            // GUID. The label is the TransformationsNamePrefix info value plus that digit, or
            // '_Set ' plus the digit when no prefix exists. A GUID that is empty after brace
            // trimming gives ''.
            string instanceName = string.Empty;
            char[] charsToTrim = { '{', '}' };
            instGuid = instGuid.Trim(charsToTrim);
            if (!String.IsNullOrEmpty(instGuid))
            {
                // The digit character is used as returned, so a digit 'A' yields '_Set A'.
                // GetDSActualInstanceName instead converts the digit with base 16 and gives '_Set
                // 10' when there is no prefix.
                char lastDigit = InstanceGuids.GetLastDigit(instGuid);
                if (!Globals.InfoStore.Info.TryGetValue("TransformationsNamePrefix", out instanceName))
                {
                    instanceName = "_Set " + lastDigit;
                }
                else
                {
                    instanceName = instanceName + lastDigit;
                }
            }

            return instanceName;
        }

        /// <summary>
        /// GetDSActualInstanceName
        /// 
        /// </summary>
        /// <returns></returns>
        internal static string GetDSActualInstanceName()
        {
            // Works like GetDSInstanceName but reads MAINPRODUCTCODE. With a prefix, the raw digit
            // is appended. Without one, the digit is parsed as hexadecimal, so 'B' gives '_Set
            // 11'. An empty MAINPRODUCTCODE gives ''.
            string instanceName = string.Empty;
            if (!String.IsNullOrEmpty(Globals.Properties.GetProperty("MAINPRODUCTCODE")))
            {
                string helper;
                char lastDigit = InstanceGuids.GetLastDigit(Globals.Properties.GetProperty("MAINPRODUCTCODE"));
                // Convert.ToInt32 with base 16 throws FormatException for a character that is not
                // a hex digit, and nothing in this method catches it.
                int newInstance = Convert.ToInt32(lastDigit.ToString(), 16);

                if (Globals.InfoStore.Info.TryGetValue("TransformationsNamePrefix", out helper))
                {
                    instanceName = instanceName + helper + lastDigit;
                }
                else
                {
                    helper = newInstance.ToString();
                    instanceName = "_Set " + helper;
                }
            }

            Log.Logger.Info("instanceName: {0}", instanceName);

            return instanceName;
        }

        /// <summary>
        /// GetDisplayInstanceName
        /// 
        /// </summary>
        /// <returns></returns>
        internal static string GetDisplayInstanceName(string instGuid)
        {
            // Returns '(n)' only for instance digits above 1. So '0' and '1' give an empty string,
            // '2' gives '(2)' and 'C' gives '(12)'.
            string instanceString = string.Empty;
            char[] charsToTrim = { '{', '}' };
            instGuid = instGuid.Trim(charsToTrim);
            Log.Logger.Info("Generating UI String dependig on GUID: {0}", instGuid);
            if (!String.IsNullOrEmpty(instGuid))
            {
                char lastDigit = InstanceGuids.GetLastDigit(instGuid);

                int newInstance = Convert.ToInt32(lastDigit.ToString(), 16);

                if (newInstance > 1)
                {
                    instanceString = string.Format("({0})", newInstance.ToString());
                }
            }
            Log.Logger.Info("UI String is: {0}", instanceString);
            return instanceString;
        }

        /// <summary>
        /// ValidateMainProductCode
        /// </summary>
        /// <param name="guidString1"></param>
        /// <param name="guidString2"></param>
        /// <returns></returns>
        internal static bool ValidateMainProductCode(string guidString1, string guidString2)
        {
            // Two codes match when they are equal, ignoring case, after the braces are trimmed and
            // the last character is dropped. For example, '{...-1234560}' and '{...-1234563}'
            // match. A null argument gives false.
            bool ret = true;

            if (guidString1 == null || guidString2 == null)
            {
                ret = false;
            }
            else
            {
                Log.Logger.Info("Comparing MAINPRODUCTCODES: \"{0}\" and \"{1}\"", guidString1, guidString2);
                char[] charsToTrim = { '{', '}' };
                string guid1 = guidString1.Trim(charsToTrim);
                string guid2 = guidString2.Trim(charsToTrim);

                guid1 = guid1.Substring(0, guid1.Length - 1);
                guid2 = guid2.Substring(0, guid2.Length - 1);
                Log.Logger.Info("Comparing substring of MAINPRODUCTCODES: \"{0}\" and \"{1}\"", guid1, guid2);
                if (!guid1.Equals(guid2, StringComparison.OrdinalIgnoreCase))
                {
                    ret = false;
                }
            }

            return ret;
        }

        /// <summary>
        /// ReplaceMsiSearchPathInPathFileName
        /// </summary>
        /// <param name="pathName"></param>
        /// <returns></returns>
        internal static string ReplaceMsiSearchPathInPathFileName(string pathName)
        {
            // Keeps only the file name and places it in the MsiSearchPath property folder. For
            // example, 'D:\old\a.xml' with MsiSearchPath 'E:\setup' gives 'E:\setup\a.xml'.
            FileInfo aFile = new FileInfo(pathName);
            string lfileName = aFile.Name;

            string lMsiSearchPath = Filesystem.EndWithPathSeperator(Globals.Properties.GetProperty("MsiSearchPath"));
            string newPath = lMsiSearchPath + lfileName;

            Log.Logger.Trace("Old File Path name is: \"{0}\"", pathName);
            Log.Logger.Trace("New File Path name is: \"{0}\"", newPath);

            return newPath;
        }

        /// <summary>
        /// ValidateInstallationDirRules
        /// </summary>
        /// <param name="instDir"></param>
        /// <param name="flags"></param>
        /// <returns></returns>
        internal static int ValidateInstallationDirRules(string instDir, PathCheckRulesFlags flags)
        {
            // Rules are read from SetupInfo.xml in MsiSearchPath, and only during a bootstrapper
            // install (_BsInstall '1'); otherwise 0 is returned without any check. The codes are
            // -1 for a missing rules file, 1 for too long, 2 for an unsupported word and 3 for
            // unsupported characters. The character check runs even after an earlier rule failed,
            // and then replaces that code with 3.
            bool isInstAllowed = true;
            int retvalue = 0;
            string isBsInit = Globals.Properties.GetProperty("_BsInstall");
            string upperString = instDir.ToUpper();
            // Upper-casing and adding a trailing backslash let whole folder names be matched as
            // '\WORD\', the last folder included. For example, 'C:\Tools\Temp' becomes
            // 'C:\TOOLS\TEMP\', which contains '\TEMP\'.
            upperString += @"\";

            if (isBsInit != null && isBsInit.Equals("1"))
            {
                string setupInfoFileToUse = Globals.Properties.GetProperty("MsiSearchPath");
                setupInfoFileToUse = Filesystem.EndWithPathSeperator(setupInfoFileToUse) + @"SetupInfo.xml";

                FileInfo setupInfoFile = new FileInfo(setupInfoFileToUse);

                if ((!setupInfoFile.Exists))
                {
                    isInstAllowed = false;
                    retvalue = -1;
                    Log.Logger.Error("Failed to read installation rules file: \"{0}\"", setupInfoFileToUse);

                    ErrorState.PreMsiErrorLevel_3 = -100;

                }
                else
                {
                    // check for maxlength 
                    if ((flags & PathCheckRulesFlags.CHECK_PATHLENGTH) == PathCheckRulesFlags.CHECK_PATHLENGTH)
                    {
                        string maxLength = GetAttributeInfoFromXML(setupInfoFileToUse, "MaxPathLength");

                        if (!String.IsNullOrEmpty(maxLength))
                        {
                            // Convert.ToInt32 throws on a non-numeric attribute. Limits of 4 or
                            // less are ignored, while MaxPathLength 80 rejects a 95-character
                            // directory with 1.
                            Int32 len = Convert.ToInt32(maxLength);

                            if (len > 4 && instDir.Length > len)
                            {
                                isInstAllowed = false;
                                retvalue = 1;

                                // A message box appears only in an interactive, non-cascaded run.
                                // The warning is logged in every case.
                                if (!CmdLineOptions.ClOptions.NoGui && !CmdLineOptions.ClOptions.Cascaded)
                                {
                                    MessageBox.Show(BackgroundWindow.backgroundForm, String.Format(Resources.Msg_PathTooLong, instDir.Length.ToString(), maxLength), Resources.Title_TornetecSetup, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                }
                                Log.Logger.Warn(String.Format(Resources.Msg_PathTooLong, instDir.Length.ToString(), maxLength));
                            }
                        }
                    }

                    // check for unsupported words
                    if (isInstAllowed && (flags & PathCheckRulesFlags.CHECK_UNSUPPORTED_WORDS) == PathCheckRulesFlags.CHECK_UNSUPPORTED_WORDS)
                    {
                        string wordlist = GetAttributeInfoFromXML(setupInfoFileToUse, "UnSupportedTargetDirWords");

                        if (!String.IsNullOrEmpty(wordlist))
                        {
                            string[] unsupportedWords = wordlist.Split(';');

                            foreach (string word in unsupportedWords)
                            {
                                if (!String.IsNullOrEmpty(word))
                                {
                                    string tobecompared = @"\" + word + @"\";

                                    if (upperString.Contains(tobecompared.ToUpper()))
                                    {
                                        isInstAllowed = false;
                                        retvalue = 2;

                                        if (!CmdLineOptions.ClOptions.NoGui && !CmdLineOptions.ClOptions.Cascaded)
                                        {
                                            MessageBox.Show(BackgroundWindow.backgroundForm, String.Format(Resources.Msg_UnsupportedStringsInPath, wordlist), Resources.Title_TornetecSetup, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                        }
                                        Log.Logger.Warn(String.Format(Resources.Msg_UnsupportedStringsInPath, wordlist));

                                        break;
                                    }
                                }
                            }
                        }
                    }

                    // check for unsupported characters
                    if ((flags & PathCheckRulesFlags.CHECK_UNSUPPORTED_CHARS) == PathCheckRulesFlags.CHECK_UNSUPPORTED_CHARS)
                    {
                        // regexp pattern, path must start with drive letter (or the '/' root of a host without drives) and folders
                        System.Text.RegularExpressions.Regex myReg = new System.Text.RegularExpressions.Regex(@"^(?:[a-zA-Z]:|(?=/))([\\/]([a-zA-Z0-9_~\-\(\)]|[a-zA-Z0-9_~\-\(\)][a-zA-Z0-9_ \.~\-\(\)]*[a-zA-Z0-9_~\-\(\)]))+$");
                        // After the drive, each segment must be either a single allowed character
                        // or start and end with a letter, digit, '_', '~', '-', '(' or ')'. Spaces
                        // and dots are allowed only inside a segment. So 'C:\My App' passes, while
                        // 'C:\a.', 'C:\x\' and the bare roots 'C:' and 'C:\' fail.
                        System.Text.RegularExpressions.Match myMatch = myReg.Match(instDir);

                        if (!myMatch.Success)
                        {
                            isInstAllowed = false;
                            retvalue = 3;

                            if (!CmdLineOptions.ClOptions.NoGui && !CmdLineOptions.ClOptions.Cascaded)
                            {
                                MessageBox.Show(BackgroundWindow.backgroundForm, String.Format(Resources.Msg_UnsupportedCharsInPath, instDir), Resources.Title_TornetecSetup, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }
                            Log.Logger.Warn(String.Format(Resources.Msg_UnsupportedCharsInPath, instDir));
                        }
                    }
                }
            }

            return retvalue;
        }

        /// <summary>
        /// GetAdditionalDiskCost
        /// </summary>
        /// <param name="attributeName"></param>
        /// <returns></returns>
        internal static Int64 GetAdditionalDiskCost(string attributeName)
        {
            // Reads a numeric SetupInfo.xml attribute, which CheckDiskSpace adds to other sizes
            // and compares with free megabytes. A missing file sets PreMsiErrorLevel_3 and returns
            // 0, and a missing attribute also returns 0.
            Int64 value = 0;
            string setupInfoFileToUse = Globals.Properties.GetProperty("MsiSearchPath");
            setupInfoFileToUse = Filesystem.EndWithPathSeperator(setupInfoFileToUse) + @"SetupInfo.xml";

            FileInfo setupInfoFile = new FileInfo(setupInfoFileToUse);

            if (!setupInfoFile.Exists)
            {
                Log.Logger.Error("Failed to read installation rules file: \"{0}\"", setupInfoFileToUse);
                ErrorState.PreMsiErrorLevel_3 = -100;
            }
            else
            {
                string attributeValue = GetAttributeInfoFromXML(setupInfoFileToUse, attributeName);

                if (!string.IsNullOrEmpty(attributeValue))
                {
                    // The value is parsed as Int32, so anything above 2,147,483,647 throws
                    // OverflowException even though the method returns Int64.
                    value = Convert.ToInt32(attributeValue);
                }
            }

            return value;
        }

        /// <summary>
        /// GetAttributeInfoFromXML
        /// </summary>
        /// <param name="setupInfoFile"></param>
        /// <param name="attributeName"></param>
        /// <returns></returns>
        internal static string GetAttributeInfoFromXML(string setupInfoFile, string attributeName)
        {
            // Returns the named attribute of the document's root element. The result is '' when
            // the file is missing, the name is empty, the attribute is absent or the XML fails to
            // parse. Only XmlException is caught, so I/O errors during loading reach the caller.
            string retVal = string.Empty;
            FileInfo setupInfoFileInfo = new FileInfo(setupInfoFile);
            if (setupInfoFileInfo.Exists && !string.IsNullOrEmpty(attributeName))
            {
                //open SetupInfoFile
                System.Xml.XmlDocument myXmlDoc = new System.Xml.XmlDocument();
                // A null XmlResolver stops the loader from fetching external DTDs or entities that
                // the file references.
                myXmlDoc.XmlResolver = null;
                try
                {
                    myXmlDoc.Load(setupInfoFileInfo.FullName);

                    XmlNode root = myXmlDoc.DocumentElement;
                    XmlAttribute aAttribute = root.Attributes[attributeName];
                    if (aAttribute != null)
                    {
                        retVal = aAttribute.InnerText;
                    }
                }
                catch (XmlException xmlEx)
                {
                    Log.Logger.Warn("Cannot read attribute name: \"{0}\" Message:{1}", attributeName, xmlEx.Message);
                }
            }

            return retVal;
        }

        /// <summary>
        /// UpdateLicenseFile
        /// </summary>
        /// <param name="sourceLicenseFile"></param>
        /// <param name="destLicenseFile"></param>
        internal static void UpdateLicenseFile(string sourceLicenseFile, string destLicenseFile)
        {
            // Merges license lines from two files. Known lines already in the target stay, known
            // lines from the source are added, and unknown target lines survive unless they belong
            // to a feature deselected in this setup. The result is sorted, the old target is saved
            // as .bak and then rewritten. A missing source changes nothing.
            if (File.Exists(sourceLicenseFile))
            {
                Log.Logger.Info("Merging license source-file: \"{0}\" with license target-file: \"{1}\"", sourceLicenseFile, destLicenseFile);

                ArrayList sourceList = new ArrayList();
                ArrayList mergedList = new ArrayList();
                ArrayList unknownList = new ArrayList();

                FileInfo targetFileInfo = new FileInfo(destLicenseFile);

                // read source license file into temporary arraylist
                StreamReader srcReader = new StreamReader(sourceLicenseFile);
                // Peek returns -1 at end of file, so every line, empty ones included, is
                // collected.
                while (srcReader.Peek() > -1)
                {
                    sourceList.Add(srcReader.ReadLine());
                }
                srcReader.Close();

                // read target license file
                if (File.Exists(destLicenseFile))
                {
                    StreamReader trgReader = new StreamReader(destLicenseFile);
                    while (trgReader.Peek() > -1)
                    {
                        string licLine = trgReader.ReadLine();
                        // A known target line is taken only once. Unknown duplicates may enter
                        // unknownList twice, but the final loop adds each of them to mergedList
                        // only once.
                        if (!mergedList.Contains(licLine))
                        {
                            // collect licenses that are known, discard others
                            if (KeyStore.MatchLicenseAndFeature(licLine))
                            {
                                Log.Logger.Info("Copy existing license string: \"{0}\"", licLine);
                                mergedList.Add(licLine);

                            }
                            else
                            {
                                unknownList.Add(licLine);
                            }
                        }

                    }
                    trgReader.Close();
                }

                // merge source license file content with unknown keys
                foreach (string sourceLicLine in sourceList)
                {
                    // Source lines that KeyStore does not recognise are never added to the result.
                    if (!mergedList.Contains(sourceLicLine) && KeyStore.MatchLicenseAndFeature(sourceLicLine))
                    {
                        Log.Logger.Info("Adding license string: \"{0}\"", sourceLicLine);
                        mergedList.Add(sourceLicLine);
                    }
                }

                // check if unknown key belongs to feature, that was deselected by user in Setup
                // append all neither the selected features nor unknown key in list
                foreach (string unknownlicLine in unknownList)
                {
                    if (!mergedList.Contains(unknownlicLine))
                    {
                        if (KeyStore.MatchLicenseAndFeatureDeselected(unknownlicLine))
                        {
                            Log.Logger.Info("Remove license string of unselected feature: \"{0}\"", unknownlicLine);
                        }
                        else
                        {
                            Log.Logger.Info("Adding unknown license string: \"{0}\"", unknownlicLine);
                            mergedList.Add(unknownlicLine);
                        }
                    }
                }

                // save merged file here
                mergedList.Sort();

                // make a backup first ...
                if (targetFileInfo.Exists)
                {
                    // The backup overwrites any earlier .bak file, so license.dat is copied to
                    // license.dat.bak.
                    targetFileInfo.CopyTo(destLicenseFile + ".bak", true);
                }

                // The list is sorted with the default comparer, so line order follows
                // culture-aware string comparison rather than the order found in either file.
                string[] writeKeyFile = (string[])mergedList.ToArray(typeof(string));

                // delete old file and
                targetFileInfo.Delete();
                targetFileInfo.Refresh();

                // WriteAllLines creates the file anew and ends every line, the last one included,
                // with a newline.
                File.WriteAllLines(destLicenseFile, writeKeyFile);
            }
            else
            {
                Log.Logger.Warn("Source-License file <{0}> does not exist", sourceLicenseFile);
            }
        }

        /// <summary>
        /// CheckDiskSpace
        /// </summary>
        /// <returns></returns>
        internal static bool CheckDiskSpace()
        {
            // Checks free space on the system drive and, when the target directory lies on another
            // drive, on that drive too. Nothing is checked while Globals.CurrentInstallSize is 0
            // or less, and the method then returns true. During a bootstrapper install,
            // AddSysDiskCost and AddDiskCost are added to the need; otherwise only
            // CurrentInstallSize counts.
            bool isEnough = true;

            long addSysDiskCost = GetAdditionalDiskCost("AddSysDiskCost");
            long addDiskCost = GetAdditionalDiskCost("AddDiskCost");


            // get system drive
            DirectoryInfo sysdir = new DirectoryInfo(Path.Combine(Environment.GetEnvironmentVariable("windir"), "System32"));
            // The system drive is the root of %windir%\System32, for example 'C:\'.
            DirectoryInfo sysdrive = sysdir.Root;
            string sysdriveStr = Filesystem.EndWithPathSeperator(sysdrive.ToString());
            Log.Logger.Info("System drive is: \"{0}\"", sysdriveStr);

            if (Globals.CurrentInstallSize > 0)
            {
                // get free space of drive

                ulong FreeBytesAvailable;
                ulong TotalNumberOfBytes;
                ulong TotalNumberOfFreeBytes;

                if (!HardwareInfo.GetDiskFreeSpaceEx(sysdriveStr,
                                                 out FreeBytesAvailable,
                                                 out TotalNumberOfBytes,
                                                 out TotalNumberOfFreeBytes))
                {

                    //"The specified directory that is valid for this computer does not exist.
                    Log.Logger.Warn("Failed to check available disk space on drive: \"{0}\"", sysdriveStr);
                }

                // diskfreespace is in bytes!
                ulong driveFreespace = TotalNumberOfFreeBytes / 1024 / 1024;

                // get target drive
                DirectoryInfo targetDir = new DirectoryInfo(Globals.Properties.GetProperty("DSTARGETDIR"));
                DirectoryInfo targetDrive = targetDir.Root;
                string targetDriveStr = Filesystem.EndWithPathSeperator(targetDrive.ToString());

                // Free space is counted in whole megabytes, bytes / 1024 / 1024, so 5,368,709,120
                // bytes give 5120, and all needs are compared as megabytes. On the system drive
                // everything counts against one free value. With an install size of 3000,
                // AddSysDiskCost 500 and AddDiskCost 200, 3700 is needed.
                if (sysdriveStr == targetDriveStr)
                {
                    ulong diskSpaceNeeded = 0;

                    // Putting the literal '1' on the left keeps the comparison from dereferencing
                    // null when _BsInstall is unset.
                    if ("1" == Globals.Properties.GetProperty("_BsInstall"))
                    {
                        diskSpaceNeeded = (ulong)(Globals.CurrentInstallSize + addSysDiskCost + addDiskCost);
                    }
                    else
                    {
                        // When installing hofix we don't know the final size and must not calculate additional disk cost
                        diskSpaceNeeded = (ulong)(Globals.CurrentInstallSize);
                    }

                    if (diskSpaceNeeded > driveFreespace)
                    {
                        isEnough = false;

                        if (!CmdLineOptions.ClOptions.NoGui && !CmdLineOptions.ClOptions.Cascaded)
                        {
                            MessageBox.Show(BackgroundWindow.backgroundForm, String.Format(Resources.Msg_Error_DiskSpace_Target_System, driveFreespace.ToString(), sysdriveStr, diskSpaceNeeded.ToString()), Resources.Title_TornetecSetup, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                        Log.Logger.Warn("{0}", String.Format(Resources.Msg_Error_DiskSpace_Target_System, driveFreespace.ToString(), sysdriveStr, diskSpaceNeeded.ToString()));

                    }
                }
                else
                {
                    ulong driveFreespaceOnOtherDisk;

                    bool ispartialFail = false;


                    if (!HardwareInfo.GetDiskFreeSpaceEx(targetDriveStr,
                                                     out FreeBytesAvailable,
                                                     out TotalNumberOfBytes,
                                                     out driveFreespaceOnOtherDisk))
                    {
                        //"The specified directory that is valid for this computer does not exist.
                        Log.Logger.Warn("Failed to check available space on drive: \"{0}\"", sysdriveStr);

                    }
                    else
                    {

                        // With separate drives, only AddSysDiskCost has to fit on the system
                        // drive, while the install size plus AddDiskCost has to fit on the target
                        // drive. Either shortfall produces one combined message with the figures
                        // of both drives.
                        ulong diskSpaceNeededOnSysDrive = (ulong)addSysDiskCost;
                        if ("1" == Globals.Properties.GetProperty("_BsInstall") && diskSpaceNeededOnSysDrive > driveFreespace)
                        {
                            ispartialFail = true;
                        }

                        // Example: 2,147,483,648 free bytes on the target drive give 2048 MB, so a
                        // need of 2100 fails.
                        ulong driveFreespaceOnOtherDiskMB = driveFreespaceOnOtherDisk / 1024 / 1024;
                        ulong diskSpaceNeededOnOtherDisk = 0;
                        if ("1" == Globals.Properties.GetProperty("_BsInstall"))
                        {
                            diskSpaceNeededOnOtherDisk = (ulong)(Globals.CurrentInstallSize + addDiskCost);
                        }
                        else
                        {
                            // When installing hofix we don't know the final size and must not calculate additional disk cost
                            diskSpaceNeededOnOtherDisk = (ulong)(Globals.CurrentInstallSize);
                        }
                        if (diskSpaceNeededOnOtherDisk > driveFreespaceOnOtherDiskMB)
                        {
                            ispartialFail = true;
                        }

                        if (ispartialFail)
                        {
                            isEnough = false;
                            string msg = String.Format(Resources.Msg_Error_DiskSpace_Target_OtherDisk,
                                    driveFreespace.ToString(),
                                    sysdriveStr,
                                    diskSpaceNeededOnSysDrive.ToString(),
                                    driveFreespaceOnOtherDiskMB.ToString(),
                                    targetDriveStr,
                                    diskSpaceNeededOnOtherDisk.ToString());
                            if (!CmdLineOptions.ClOptions.NoGui && !CmdLineOptions.ClOptions.Cascaded)
                            {
                                MessageBox.Show(BackgroundWindow.backgroundForm, msg, Resources.Title_TornetecSetup, MessageBoxButtons.OK, MessageBoxIcon.Warning);

                            }
                            Log.Logger.Warn("{0}", msg);
                        }

                    }
                }
            }
            return isEnough;
        }

        /// <summary>
        /// ClearUpInitialConfigDir
        /// </summary>
        /// <param name="path"></param>
        internal static void ClearUpInitialConfigDir(string path)
        {
            // Removes two license data files, clearing their read-only flag first, and three
            // license subfolders with all their contents. Each step has its own try, so one
            // failure does not stop the rest.
            string configDir = Filesystem.EndWithPathSeperator(path);

            //try to clear up old files ...
            try
            {
                FileInfo licDspInfo = new FileInfo(configDir + @"License.dsp");
                // Delete single file
                if (licDspInfo.Exists)
                {
                    Log.Logger.Info("Removing obsolete data file: \"{0}\"", licDspInfo.FullName);
                    licDspInfo.IsReadOnly = false;
                    licDspInfo.Delete();
                }
            }
            catch (Exception ex)
            {
                Log.Logger.Warn("Failed to delete file: \"{0}\"", ex.Message);
            }

            try
            {
                FileInfo licDatInfo = new FileInfo(configDir + @"License.dat");
                // Delete single file
                if (licDatInfo.Exists)
                {
                    Log.Logger.Info("Removing obsolete data file: \"{0}\"", licDatInfo.FullName);
                    licDatInfo.IsReadOnly = false;
                    licDatInfo.Delete();
                }
            }
            catch (Exception ex)
            {
                Log.Logger.Warn("Failed to delete file: \"{0}\"", ex.Message);
            }

            //also remove 3rd party licenses
            try
            {
                // Directory.Delete with recursive true throws DirectoryNotFoundException for a
                // missing folder, which is silently ignored here.
                Directory.Delete(configDir + @"TargetLink", true);
            }
            catch (Exception)
            {
            }

            try
            {
                Directory.Delete(configDir + @"SystemDesk", true);
            }
            catch (Exception)
            {
            }

            try
            {
                Directory.Delete(configDir + @"ModelCompare", true);
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// ClearUpBSDir
        /// </summary>
        /// <param name="path"></param>
        internal static void ClearUpBSDir(string path)
        {

            // Deletes four leftover files from a bootstrapper folder. Each file is made writable
            // first, because FileInfo.Delete fails on read-only files. Each file has its own try,
            // so one failure is only logged.
            string configDir = Filesystem.EndWithPathSeperator(path);

            try
            {
                FileInfo obsoleteFile = new FileInfo(configDir + @"BootStrapper.data");
                // Delete single file
                if (obsoleteFile.Exists)
                {
                    Log.Logger.Info("Removing obsolete data file: \"{0}\"", obsoleteFile.FullName);
                    obsoleteFile.IsReadOnly = false;
                    obsoleteFile.Delete();
                }
            }
            catch (Exception ex)
            {
                Log.Logger.Warn("Failed to delete file: \"{0}\"", ex.Message);
            }

            // also remove Baseline Setup files
            try
            {
                FileInfo obsoleteFile = new FileInfo(configDir + @"SetupInfo.xml");
                // Delete single file
                if (obsoleteFile.Exists)
                {
                    Log.Logger.Info("Removing obsolete data file: \"{0}\"", obsoleteFile.FullName);
                    obsoleteFile.IsReadOnly = false;
                    obsoleteFile.Delete();
                }
            }
            catch (Exception ex)
            {
                Log.Logger.Warn("Failed to delete file: \"{0}\"", ex.Message);
            }

            try
            {
                FileInfo obsoleteFile = new FileInfo(configDir + @"programs.txt");
                // Delete single file
                if (obsoleteFile.Exists)
                {
                    Log.Logger.Info("Removing obsolete data file: \"{0}\"", obsoleteFile.FullName);
                    obsoleteFile.IsReadOnly = false;
                    obsoleteFile.Delete();
                }
            }
            catch (Exception ex)
            {
                Log.Logger.Warn("Failed to delete file: \"{0}\"", ex.Message);
            }

            try
            {
                FileInfo torneTecIconInfo = new FileInfo(configDir + @"torneTec.ico");
                // Delete single file
                if (torneTecIconInfo.Exists)
                {
                    Log.Logger.Info("Removing obsolete data file: \"{0}\"", torneTecIconInfo.FullName);
                    torneTecIconInfo.IsReadOnly = false;
                    torneTecIconInfo.Delete();
                }
            }
            catch (Exception ex)
            {
                Log.Logger.Warn("Failed to delete file: \"{0}\"", ex.Message);
            }
        }

        #region ----- external calls ---------------------------------------------------------
        /// <summary>
        /// this call restores the specified <drive> connection from share to local drive (observes disconnected network drives) 
        /// </summary>
        /// <param name="drive"></param>
        /// <returns></returns>
        public static void RestoreConnection(string drive)
        {
            // Reconnects one mapped drive such as 'Z:' through the WNet API, without a parent
            // window. A result above 0 is thrown as a Win32Exception that carries that error code.
            string osName = OsInfo.GetOSString();

            int myResult = 0;
            if (osName.Equals("WindowsXP", StringComparison.OrdinalIgnoreCase))
            {
                myResult = WNetRestoreConnectionW(IntPtr.Zero, drive);
            }
            else
            {
                myResult = WNetRestoreSingleConnectionW(IntPtr.Zero, drive);
            }

            // The WNet functions return 0 on success and a Win32 error code otherwise.
            if (myResult > 0)
            {
                throw new Win32Exception(myResult);
            }
        }

        /// <summary>
        /// GetTornetecRoots
        /// </summary>
        /// <returns></returns>
        public static string[] GetTornetecRoots()
        {
            // Collects installation root paths from two HKLM areas. The first is a path value in
            // every second-level subkey of the master setup key, and the second is
            // InstallationRoot in every subkey of the instances key. Empty and missing values are
            // skipped, and duplicates are kept. Any exception is logged and makes the method
            // return null, dropping roots already found.
            string[] array = null;
            ArrayList retV = new ArrayList();
            try
            {
                RegistryKey ComposerKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\torneTec\torneTec Master Setup");
                if (ComposerKey != null)
                {
                    string[] releaseKeyArr = ComposerKey.GetSubKeyNames();
                    ComposerKey.Close();

                    string subKey;
                    foreach (string releaseKey in releaseKeyArr)
                    {
                        object tornetecPath = string.Empty;
                        subKey = String.Empty;
                        // Each release key is reopened by name so that its patch subkeys can be
                        // listed.
                        ComposerKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\torneTec\torneTec Master Setup\" + releaseKey);
                        string[] patchnr = ComposerKey.GetSubKeyNames();
                        ComposerKey.Close();
                        foreach (string patch in patchnr)
                        {
                            subKey = @"SOFTWARE\torneTec\torneTec Master Setup\" + releaseKey + @"\" + patch;
                            RegistryKey HKLMsubKey = Registry.LocalMachine.OpenSubKey(subKey);
                            tornetecPath = HKLMsubKey.GetValue("torneTecPath");
                            if (tornetecPath != null)
                            {
                                if (string.IsNullOrEmpty(tornetecPath.ToString()))
                                {
                                    Log.Logger.Trace(@"""{0}"" has empty torneTecPath value", subKey);
                                }
                                else
                                {
                                    retV.Add(tornetecPath);
                                }
                            }
                            else
                            {
                                Log.Logger.Trace(@"""{0}"" has no torneTecPath value", subKey);
                            }
                            HKLMsubKey.Close();
                        }
                    }
                }

                ComposerKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\torneTec\InstallationInformation\InstallationInstances");
                if (ComposerKey != null)
                {
                    object tornetecPath = string.Empty;
                    string subKey = String.Empty;
                    string[] InstanceKeyArr = ComposerKey.GetSubKeyNames();
                    ComposerKey.Close();
                    foreach (string InstanceKey in InstanceKeyArr)
                    {
                        subKey = @"SOFTWARE\torneTec\InstallationInformation\InstallationInstances\" + InstanceKey;
                        ComposerKey = Registry.LocalMachine.OpenSubKey(subKey);
                        tornetecPath = ComposerKey.GetValue("InstallationRoot");
                        if (tornetecPath != null)
                        {
                            if (string.IsNullOrEmpty(tornetecPath.ToString()))
                            {
                                Log.Logger.Trace(@"""{0}"" has empty InstallationRoot value", subKey);
                            }
                            else
                            {
                                retV.Add(tornetecPath);
                            }
                        }
                        else
                        {
                            Log.Logger.Trace(@"""{0}"" has no InstallationRoot value", subKey);
                        }
                        ComposerKey.Close();
                    }
                }
                // ToArray with the String type produces a string[]. A value stored as another
                // registry kind makes this throw InvalidCastException, which ends in the catch.
                array = retV.ToArray(Type.GetType("System.String")) as string[];
            }
            catch (Exception ex)
            {
                Log.Logger.Error("{0}", ex.Message);
            }

            return array;
        }

        /// <summary>
        /// This method extracts a zip file which represents for example Job Options
        /// </summary>
        /// <param name="licenseFilePath"></param>
        /// <returns></returns>
        internal static string GetKeyFilesFromZip(string licenseFilePath)
        {
            // Accepts only .zip or .piz files that exist and whose size is between 1 byte and 3
            // MB, then unpacks them with UnpackZippedLicenses. Every rejection returns '', so
            // callers test for an empty result.
            if (String.IsNullOrEmpty(licenseFilePath))
            {
                Log.Logger.Warn("No file was given");
                return string.Empty;
            }
            else
            {
                if ((!licenseFilePath.EndsWith(".zip", StringComparison.OrdinalIgnoreCase)) && (!licenseFilePath.EndsWith(".piz", StringComparison.OrdinalIgnoreCase)))
                {
                    Log.Logger.Warn("Not a Zipfile: <{0}>", licenseFilePath);
                    return string.Empty;
                }
                else if (!File.Exists(licenseFilePath))
                {
                    Log.Logger.Warn("File not found: <{0}>", licenseFilePath);
                    return string.Empty;
                }
                else
                {
                    // to protect against unpacking a zip-bomb
                    FileInfo zipFile = new FileInfo(licenseFilePath);

                    // The cap is 3 * 1024 * 1024 = 3,145,728 bytes and limits the compressed size
                    // only. A file of exactly 3,145,728 bytes is allowed, and one of 3,145,729
                    // bytes is not.
                    if (zipFile.Length <= 0 || zipFile.Length > 3 * 1024 * 1024)
                    {
                        Log.Logger.Warn("Unusual file size : <{0}>", licenseFilePath);
                        return string.Empty;
                    }
                }
            }

            string extractedLicensesDir = string.Empty;

            extractedLicensesDir = UnpackZippedLicenses(licenseFilePath);

            return extractedLicensesDir;
        }

        /// <summary>
        /// ClearUpZipCache
        /// </summary>
        internal static void ClearUpZipCache()
        {
            // if there is an extracted directory from previous install, remove it
            try
            {
                // Removes the UnzippedKeys folder that an earlier extraction left under
                // LoggingDirFullName. Errors are ignored, so a locked file does not block the next
                // unpack.
                string unzippedKeysPath = Path.Combine(LoggingDirFullName, @"UnzippedKeys");
                if (Directory.Exists(unzippedKeysPath))
                {
                    DirectoryInfo unzippedKeysDirInfo = new DirectoryInfo(unzippedKeysPath);
                    Filesystem.DeleteDirectory(unzippedKeysDirInfo);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// UnpackZippedLicenses
        /// </summary>
        /// <param name="licenseFilePath"></param>
        /// <returns></returns>
        private static string UnpackZippedLicenses(string licenseFilePath)
        {
            // Returns the folder that holds the extracted keys,
            // LoggingDirFullName\UnzippedKeys\<zip name without extension>. It does so only when
            // the archive tests intact, extracts, and has keys.dsp at its top level. Every failure
            // returns ''.
            string extractedLicensesDir = string.Empty;

            // if there is an extracted directory from previous install, remove it
            ClearUpZipCache();

            // ClearUpZipCache has already run at this point, so each call starts from an empty
            // cache and any earlier extraction is gone.
            if (String.IsNullOrEmpty(licenseFilePath))
            {
                return string.Empty;
            }
            try
            {
                FileInfo sourceZipFileInfo = new FileInfo(licenseFilePath);

                extractedLicensesDir = Path.Combine(LoggingDirFullName, @"UnzippedKeys");
                Directory.CreateDirectory(extractedLicensesDir);

                #region --- temporary file usage

                // The copy always gets a .zip extension, so keys.piz is copied to
                // UnzippedKeys\keys.zip.
                string tempZipFileName = Path.GetFileNameWithoutExtension(licenseFilePath) + @".zip";
                string newTempZipPath = Path.Combine(extractedLicensesDir, tempZipFileName);

                // well, seems that SharpZipLib has a problem with seekable / non-seekable streams,so I am copying the file to another destination
                ZipFile ZipFile = new ZipFile(licenseFilePath);

                // With testData true, TestArchive checks the entry data as well as the headers,
                // before anything is copied or extracted.
                if (!ZipFile.TestArchive(true))
                {
                    // A silent run logs a damaged archive as an error and an interactive run logs
                    // it as a warning. Both return ''.
                    if (CmdLineOptions.ClOptions.NoGui)
                    {
                        Log.Logger.Error("Validation of zip archive failed (might be damaged): <{0}>!", licenseFilePath);
                    }
                    else
                    {
                        Log.Logger.Warn("Validation of zip archive failed (might be damaged): <{0}>!", licenseFilePath);
                    }
                    return string.Empty;
                }

                sourceZipFileInfo.CopyTo(newTempZipPath, true);

                string licensesFolder = Path.GetFileNameWithoutExtension(licenseFilePath);

                if (licensesFolder == null)
                {
                    if (CmdLineOptions.ClOptions.NoGui)
                    {
                        Log.Logger.Error("Constructing zip path failed!");
                    }
                    else
                    {
                        Log.Logger.Warn("Constructing zip path failed!");
                    }
                    return string.Empty;
                }
                string extractPath = Path.Combine(extractedLicensesDir, licensesFolder);

                //  extract content
                FastZip fastZip;
                try
                {
                    fastZip = new FastZip();
                    // Empty folders, file attributes and timestamps stored in the archive are
                    // reproduced on extraction.
                    fastZip.CreateEmptyDirectories = true;
                    fastZip.RestoreAttributesOnExtract = true;
                    fastZip.RestoreDateTimeOnExtract = true;
                    string fileFilter = null; // all files
                    fastZip.ExtractZip(newTempZipPath, extractPath, fileFilter);
                }
                catch (Exception ex)
                {
                    Log.Logger.Warn("Extracting license files failed Reason: {0}", ex.Message);
                    return string.Empty;
                }

                if (!Directory.Exists(extractPath))
                {
                    Log.Logger.Warn("Extracting license files failed! Extracted directory could not be found: {0}", extractPath);
                    return string.Empty;
                }

                //check if at least the keys file is here...
                string keyFileName = Path.Combine(extractPath, "keys.dsp");
                // keys.dsp must sit directly in the extract folder. An archive that keeps it in a
                // subfolder is rejected.
                if (!File.Exists(keyFileName))
                {
                    Log.Logger.Warn("Extracting license files failed! Keyfile could not be found: {0}", keyFileName);
                    return string.Empty;
                }

                extractedLicensesDir = extractPath;

                #endregion

            }
            catch (Exception ex)
            {
                Log.Logger.Warn("Extracting license files failed Reason: {0}", ex.Message);
                return string.Empty;
            }

            return extractedLicensesDir;
        }


        /// <summary>
        /// RestoreConnectionForPath
        /// </summary>
        /// <param name="path"></param>
        public static void RestoreConnectionForPath(string path)
        {
            // If the path's drive root is not reachable, Windows is asked to restore that mapped
            // drive. The path is then checked again, with one retry after 5 seconds. The outcome
            // is only logged, although a Win32Exception from RestoreConnection still propagates.
            DirectoryInfo sourceDir = new DirectoryInfo(path);
            DirectoryInfo sourceDrive = new DirectoryInfo(sourceDir.Root.ToString());
            if (sourceDrive.Exists == false)
            {
                char[] trimChar = { Path.DirectorySeparatorChar };

                // 'Z:\' is trimmed to 'Z:', the form that RestoreConnection passes to the WNet
                // call.
                string driveStr = sourceDrive.ToString().TrimEnd(trimChar);
                Log.Logger.Trace("RestoreConnection for drive: \"{0}\"", driveStr);
                RestoreConnection(driveStr);

                sourceDir.Refresh();
                if (sourceDir.Exists == false)
                {
                    System.Threading.Thread.Sleep(5000);
                    Log.Logger.Trace("Retry RestoreConnection for drive: \"{0}\"", driveStr);
                    RestoreConnection(driveStr);

                    sourceDir.Refresh();
                    if (sourceDir.Exists == false)
                    {
                        Log.Logger.Warn("Directory still not connected: \"{0}\". RestoreConnection might be failed.", sourceDir.ToString());
                    }
                    else
                    {
                        Log.Logger.Info("Directory now connected (retry): \"{0}\". RestoreConnection succeeded.", sourceDir.ToString());
                    }
                }
                else
                {
                    Log.Logger.Info("Directory now connected: \"{0}\". RestoreConnection succeeded.", sourceDir.ToString());
                }
            }
            else
            {
                Log.Logger.Trace("Directory already connected: \"{0}\". No RestoreConnection required.", sourceDir.ToString());
            }
        }

        /// <summary>
        /// ConstructChangedSearchPath
        /// </summary>
        /// <param name="msiSearchPath"></param>
        /// <param name="initialMsiSearchPath"></param>
        /// <param name="initialSearchPath"></param>
        internal static string ConstructChangedSearchPath(string msiSearchPath, string initialMsiSearchPath, string initialSearchPath)
        {
            // Moves an old search path to a new location after the MSI search path has moved,
            // reusing the part of msiSearchPath that replaced initialMsiSearchPath. Paths are
            // split into segments, and the leading segments shared by the two initial paths are
            // counted. The remaining tails decide the case. If the new MSI path does not end in
            // the old MSI tail, the old search path is returned. Exceptions set GuiMsiErrorLevel_6
            // and return ''.
            try
            {
                Log.Logger.Trace("msiSearchPath: \"{0}\"", msiSearchPath);
                Log.Logger.Trace("initialMsiSearchPath: \"{0}\"", initialMsiSearchPath);
                Log.Logger.Trace("initialSearchPath: \"{0}\"", initialSearchPath);

                // remove directory separators from path, because SplitPath needs path without trailing \
                msiSearchPath = msiSearchPath.TrimEnd(System.IO.Path.DirectorySeparatorChar);
                initialMsiSearchPath = initialMsiSearchPath.TrimEnd(System.IO.Path.DirectorySeparatorChar);
                initialSearchPath = initialSearchPath.TrimEnd(System.IO.Path.DirectorySeparatorChar);

                // case 1: MsiSearchPath == InitialMsiSearchPath

                if (msiSearchPath.Equals(initialMsiSearchPath, StringComparison.OrdinalIgnoreCase))
                {
                    // no change, return the old path
                    Log.Logger.Trace("Search path not changed. Nothing to do.");
                    return Filesystem.EndWithPathSeperator(initialSearchPath);
                }

                // explode the paths and find the common path suffix
                // we assume absolute paths and don't know whether a path is case sensitive. So ignore the case.

                //split path strings to items
                string[] splittingString = { System.IO.Path.DirectorySeparatorChar.ToString(), System.IO.Path.AltDirectorySeparatorChar.ToString() };

                string[] explodedInitialMsiSearchPath = initialMsiSearchPath.Split(splittingString, StringSplitOptions.None);
                string[] explodedInitialSearchPath = initialSearchPath.Split(splittingString, StringSplitOptions.None);
                string[] explodedMsiSearchPath = msiSearchPath.Split(splittingString, StringSplitOptions.None);

                // The common prefix counts leading segments that are equal ignoring case. For
                // example, D:\s\msi and D:\s\data share 2 segments, 'D:' and 's'.
                int maxCommonPrefixLength = Math.Min(explodedInitialMsiSearchPath.Length, explodedInitialSearchPath.Length);
                int commonPrefixLength = 0;
                for (; commonPrefixLength < maxCommonPrefixLength; commonPrefixLength++)
                {
                    if (String.Compare(explodedInitialMsiSearchPath[commonPrefixLength], explodedInitialSearchPath[commonPrefixLength], StringComparison.OrdinalIgnoreCase) != 0)
                    {
                        break;
                    }
                }

                // initialSearchPathSuffix may be empty, then initialMsiSearchPathSuffix is 'equal' to initialMsiSearchPath
                string[] explodedInitialMsiSearchPathSuffix = new string[explodedInitialMsiSearchPath.Length - commonPrefixLength];
                // The suffixes are what remains after that prefix, in that example 'msi' and
                // 'data'.
                string[] explodedInitialSearchPathSuffix = new string[explodedInitialSearchPath.Length - commonPrefixLength];

                Array.Copy(explodedInitialMsiSearchPath, commonPrefixLength, explodedInitialMsiSearchPathSuffix, 0, explodedInitialMsiSearchPath.Length - commonPrefixLength);
                Array.Copy(explodedInitialSearchPath, commonPrefixLength, explodedInitialSearchPathSuffix, 0, explodedInitialSearchPath.Length - commonPrefixLength);

                Log.Logger.Trace("explodedInitialMsiSearchPath ({1}): \"{0}\"", String.Join(System.IO.Path.DirectorySeparatorChar.ToString(), explodedInitialMsiSearchPath), explodedInitialMsiSearchPath.Length);
                Log.Logger.Trace("explodedInitialSearchPath ({1}): \"{0}\"", String.Join(System.IO.Path.DirectorySeparatorChar.ToString(), explodedInitialSearchPath), explodedInitialSearchPath.Length);
                Log.Logger.Trace("maxCommonPrefixLength: {0}", maxCommonPrefixLength);
                Log.Logger.Trace("commonPrefixLength: {0}", commonPrefixLength);
                Log.Logger.Trace("explodedInitialMsiSearchPathSuffix ({1}): \"{0}\"", String.Join(System.IO.Path.DirectorySeparatorChar.ToString(), explodedInitialMsiSearchPathSuffix), explodedInitialMsiSearchPathSuffix.Length);
                Log.Logger.Trace("explodedInitialSearchPathSuffix ({1}): \"{0}\"", String.Join(System.IO.Path.DirectorySeparatorChar.ToString(), explodedInitialSearchPathSuffix), explodedInitialSearchPathSuffix.Length);
                Log.Logger.Trace("explodedMsiSearchPath ({1}): \"{0}\"", String.Join(System.IO.Path.DirectorySeparatorChar.ToString(), explodedMsiSearchPath), explodedMsiSearchPath.Length);

                //check if the initial and the new MsiSearchPath has the same path sufixes
                bool sufixesOk = true;
                // Compares the old MSI tail with the end of the new MSI path, segment by segment
                // from the back. For example, the tail 'msi' matches E:\new\msi.
                for (int i = 0; i < explodedInitialMsiSearchPathSuffix.Length; i++)
                {
                    if (String.Compare(explodedInitialMsiSearchPath[explodedInitialMsiSearchPath.Length - i - 1], explodedMsiSearchPath[explodedMsiSearchPath.Length - i - 1], StringComparison.OrdinalIgnoreCase) != 0)
                    {
                        sufixesOk = false;
                    }
                }
                //if those sufixes differ, we assume a new installation location
                if (!sufixesOk)
                {
                    Log.Logger.Warn("The new MSI search path has a different path suffix than the old one.");
                    Log.Logger.Warn("Can't deduce the new searchPath from the new MsiSearchPath. Result (the old searchPath): \"{0}\".", initialSearchPath);
                    return Filesystem.EndWithPathSeperator(initialSearchPath);

                }

                // A prefix as long as the shorter path means one initial path contains the other,
                // or the two are equal.
                if (commonPrefixLength == maxCommonPrefixLength)
                {
                    if (explodedInitialMsiSearchPathSuffix.Length == explodedInitialSearchPathSuffix.Length)
                    {
                        //Case 2: {initialMsiSearchPath, initialSearchPath, msiSearchPath} has the same suffix
                        Log.Logger.Trace("Both search paths are the same. Result (msiSearchPath): \"{0}\".", msiSearchPath);
                        // Both suffixes are empty here, so the two initial paths are identical and
                        // the new search path is simply the new MSI path.
                        return Filesystem.EndWithPathSeperator(msiSearchPath);
                    }

                    if (explodedInitialMsiSearchPathSuffix.Length > explodedInitialSearchPathSuffix.Length)
                    {
                        // Case 3: initialMsiSearchPath (case 1) contains initialSearchPath
                        int copyLength = explodedMsiSearchPath.Length - explodedInitialMsiSearchPathSuffix.Length;
                        // Case 3 trace: initial MSI path D:\s\msi, search path D:\s and new MSI
                        // path E:\x\msi. The MSI tail is 'msi', and dropping it leaves E:\x as the
                        // result.
                        Log.Logger.Trace("initialMsiSearchPath is contained in initialSearchPath. copyLength: \"{0}\".", copyLength);
                        string[] resultPath = new string[copyLength];
                        Array.Copy(explodedMsiSearchPath, 0, resultPath, 0, copyLength);

                        // We do not concatenate with anything, result is the msiSearchPath itself without the its suffix
                        string resultPathString = String.Join(System.IO.Path.DirectorySeparatorChar.ToString(), resultPath);
                        Log.Logger.Trace("initialMsiSearchPath is contained in initialSearchPath. Result: \"{0}\".", resultPathString);
                        return Filesystem.EndWithPathSeperator(resultPathString);
                    }


                    // Case4: initialSearchPath (case 1) contains  initialMsiSearchPath
                    {
                        // Case 4 trace: initial MSI path D:\s, search path D:\s\data and new MSI
                        // path E:\x. The search tail 'data' is appended, which gives E:\x\data.
                        int copyLength = explodedMsiSearchPath.Length;
                        Log.Logger.Trace("initialSearchPath is contained in initialMsiSearchPath. copyLength: \"{0}\".", copyLength);
                        string[] resultPath = new string[copyLength + explodedInitialSearchPathSuffix.Length];
                        Array.Copy(explodedMsiSearchPath, 0, resultPath, 0, copyLength);
                        Array.Copy(explodedInitialSearchPathSuffix, 0, resultPath, copyLength, explodedInitialSearchPathSuffix.Length);

                        // We concatenate msiSearchPath (minus its suffix) with our initialSearchPath
                        string resultPathString = String.Join(System.IO.Path.DirectorySeparatorChar.ToString(), resultPath);
                        Log.Logger.Trace("initialSearchPath is contained in initialMsiSearchPath. Result: \"{0}\".", resultPathString);
                        return Filesystem.EndWithPathSeperator(resultPathString);
                    }
                }
                else
                {
                    // Case 5: initialSearchPath, initialMsiSearchPath and msiSearchPath has different suffixes.
                    int copyLength = explodedMsiSearchPath.Length - explodedInitialMsiSearchPathSuffix.Length;
                    // Case 5 trace: initial paths D:\s\msi and D:\s\data with new MSI path
                    // E:\new\msi. Dropping the tail 'msi' gives E:\new, and appending 'data' gives
                    // E:\new\data.
                    Log.Logger.Trace("initialSearchPath and initialMsiSerarchPath have different suffixes. copyLength: \"{0}\".", copyLength);
                    string[] resultPath = new string[copyLength + explodedInitialSearchPathSuffix.Length];
                    Array.Copy(explodedMsiSearchPath, 0, resultPath, 0, copyLength);
                    Array.Copy(explodedInitialSearchPathSuffix, 0, resultPath, copyLength, explodedInitialSearchPathSuffix.Length);

                    // We concatenate msiSearchPath (minus its suffix) with our initialSearchPath
                    string resultPathString = String.Join(System.IO.Path.DirectorySeparatorChar.ToString(), resultPath);
                    Log.Logger.Trace("Return (msiSearchPath minus initialMsiSearchPathSuffix) plus initialSearchPathSuffix. Result: \"{0}\".", resultPathString);
                    return Filesystem.EndWithPathSeperator(resultPathString);
                }
            }
            catch (Exception ex)
            {
                Log.Logger.Error("Failed to find the new search path. Reason: {0}", ex.Message);
                ErrorState.GuiMsiErrorLevel_6 = -100000;
                return String.Empty;
            }
        }

        /// <summary>
        /// ClearUpBootStrapper
        /// </summary>
        internal static void ClearUpBootStrapper(bool reboot)
        {
            // Acts only when the name of the executable's parent folder contains MAINPRODUCTCODE.
            // It writes a batch file two levels above the executable and starts it through cmd.exe
            // without a window. The script waits about five seconds, retries deleting that parent
            // folder tree up to 120 times without pausing, restarts the computer after 5 seconds
            // if reboot is set, and finally deletes itself.
            string path = Application.StartupPath;
            DirectoryInfo dir = new DirectoryInfo(path);
            DirectoryInfo parentDir1 = dir.Parent;
            // Example: an executable in C:\T\P\bin gives parentDir1 C:\T\P, and the batch is
            // written as C:\T\ClearUpBootStrapper.bat.
            DirectoryInfo parentDir2 = parentDir1.Parent;
            string myName = parentDir2.FullName + @"\ClearUpBootStrapper.bat";

            // String.Contains is ordinal and case-sensitive, so the folder name must contain
            // MAINPRODUCTCODE exactly as the property stores it.
            if (parentDir1.ToString().Contains(Globals.Properties.GetProperty("MAINPRODUCTCODE")))
            {
                if (File.Exists(myName))
                {
                    File.Delete(myName);
                }
                using (StreamWriter strWriter = File.CreateText(myName))
                {
                    strWriter.WriteLine(@"cd..\..");
                    strWriter.WriteLine(@"@echo off");
                    strWriter.WriteLine(@"ping -n 6 127.0.0.1 > nul");

                    strWriter.WriteLine(@"set /a count=0");
                    strWriter.WriteLine(@":Repeat");

                    strWriter.WriteLine(@"rd /S /Q """ + parentDir1.FullName + @"""");

                    strWriter.WriteLine(@"set /a count=%count% + 1");
                    strWriter.WriteLine(@"if ""%count%"" == ""120"" goto exit");

                    strWriter.WriteLine(@"if exist """ + parentDir1.FullName + @""" goto Repeat");

                    strWriter.WriteLine(@":exit");

                    if (reboot)
                    {
                        strWriter.WriteLine(@"shutdown -r -t 5 -c ""torneTec Setup restarts the computer now.""");
                    }

                    strWriter.WriteLine(@"del /F """ + myName + @"""");

                    strWriter.Close();
                    strWriter.Dispose();
                }

                Process startTool = new Process();
                // cmd.exe is located through BootStrapperCascaded.GetSystemProgram and run with
                // /c, so the console process ends once the script finishes.
                startTool.StartInfo.FileName = BootStrapperCascaded.GetSystemProgram("cmd.exe");
                startTool.StartInfo.Arguments = "/c \"" + myName + "\"";
                startTool.StartInfo.CreateNoWindow = true;
                startTool.StartInfo.UseShellExecute = false;
                startTool.Start();
            }
        }

        /// <summary>
        /// RemoveDirectoriesInList
        /// </summary>
        /// <param name="patchInstallerDirs"></param>
        internal static void RemoveDirectoriesInList(IList<string> patchInstallerDirs)
        {
            // Deletes each non-empty entry recursively through
            // Filesystem.DeleteDirectoryRecursive. An error on one folder is ignored and the loop
            // moves on to the next.
            if (patchInstallerDirs.Count > 0)
            {
                foreach (string patchInstallerDirectory in patchInstallerDirs)
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(patchInstallerDirectory))
                        {
                            DirectoryInfo dir = new DirectoryInfo(patchInstallerDirectory);
                            Log.Logger.Trace("Removing directory \"{0}\"", dir.ToString());
                            Filesystem.DeleteDirectoryRecursive(dir);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// GetPatchInstallerUninstallDirectories
        /// </summary>
        /// <returns></returns>
        public static IList<string> GetPatchInstallerUninstallDirectories()
        {
            // Scans the Windows uninstall entries for keys that start with MAINPRODUCTCODE without
            // being equal to it and that have a non-empty PatchVersion. Their UninstallString must
            // point to a merged patch installer executable. The folder in front of that relative
            // path is returned, but only if the executable really exists there.
            IList<string> retVal = new List<string>();

            string mpc = Globals.Properties.GetProperty("MAINPRODUCTCODE");

            RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall", false);
            if (key != null)
            {
                try
                {
                    string[] arp_names = key.GetSubKeyNames();
                    if (arp_names != null && arp_names.Length > 0)
                    {
                        foreach (string arpname in arp_names)
                        {
                            // The prefix test works on upper-cased strings. The entry for the
                            // product code itself is excluded, so only entries derived from it
                            // count.
                            if (arpname.ToUpper().StartsWith(mpc.ToUpper()) && !arpname.Equals(mpc, StringComparison.OrdinalIgnoreCase))
                            {
                                RegistryKey regKeySubKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\" + arpname, false);
                                if (regKeySubKey != null)
                                {
                                    object ValuePatchVersion = regKeySubKey.GetValue("PatchVersion", "");

                                    if (!string.IsNullOrEmpty(ValuePatchVersion.ToString()))
                                    {

                                        object uninstallStringValue = regKeySubKey.GetValue("UninstallString", "");
                                        string uninstallString = uninstallStringValue.ToString();
                                        if (!string.IsNullOrEmpty(uninstallString))
                                        {

                                            // Everything before the match is taken as the patch
                                            // folder. For example,
                                            // 'C:\P\PatchInstaller\MergedPatchInstaller.exe /x'
                                            // gives 'C:\P\', which Trim turns into 'C:\P'.
                                            int pos = uninstallString.IndexOf(@"PatchInstaller\MergedPatchInstaller.exe");
                                            if (pos >= 0)
                                            {
                                                string patchpath = uninstallString.Substring(0, pos);
                                                char[] convtrimm = { '\\' };
                                                // Candidates of 2 characters or fewer before
                                                // trimming are ignored.
                                                if (!string.IsNullOrEmpty(patchpath) && patchpath.Length > 2)
                                                {
                                                    //trimm  "\" at end of String
                                                    patchpath = patchpath.Trim(convtrimm);
                                                    if (File.Exists(patchpath + @"\PatchInstaller\MergedPatchInstaller.exe"))
                                                    {
                                                        Log.Logger.Trace("Found Patch ARP at \"{0}\"", patchpath);
                                                        retVal.Add(patchpath);
                                                    }
                                                }

                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            return retVal;
        }

        /// <summary>
        /// SetIsActionRequired()
        /// </summary>
        public static int SetIsActionRequired(bool setKey)
        {
            // With setKey true, the method creates a volatile HKLM key that disappears at the next
            // restart. It stores ActionDbData there as a binary value, plus DSDOKUTARGET when that
            // property is set. With setKey false, it deletes that subkey. It returns 0 on success
            // or when there is no data, 1 when the key cannot be created or reopened, and 2 on any
            // exception.
            int retval = 0;

            try
            {
                RebootRequired.SECURITY_ATTRIBUTES sa = new RebootRequired.SECURITY_ATTRIBUTES();
                string keyPath = @"SOFTWARE\Notepad";
                string subKey = "Action";
                string newkeyPath = keyPath + @"\" + subKey;

                UIntPtr keyHandle;
                RegResult result;

                if (setKey)
                {
                    RegOpenKeyEx(Microsoft.Win32.RegistryHive.LocalMachine, "Software", 0, KEY_READ, out keyHandle);
                    // RegCreateKeyEx returns 0 on success and a Win32 error code otherwise. Any
                    // non-zero result makes the method return 1.
                    int ret_v = RegCreateKeyEx(Microsoft.Win32.RegistryHive.LocalMachine, newkeyPath, 0, String.Empty, RegOption.Volatile, RegSAM.AllAccess, sa, out keyHandle, out result);
                    Log.Logger.Trace("Preparation State is: {0}", retval.ToString());

                    if (ret_v != 0)
                    {
                        RegCloseKey(keyHandle);
                        Log.Logger.Trace("Cancelling function.");
                        return 1;
                    }

                    // The Win32 handle is closed before the key is reopened through RegistryKey,
                    // so the values are written through the managed handle only.
                    byte[] dbData = Globals.InstallerFiles.ActionDbData;
                    if (null != dbData && dbData.Length > 0)
                    {
                        // Win 32 API Key handle
                        RegCloseKey(keyHandle);

                        // .Net Key Handle
                        RegistryKey myKey = Registry.LocalMachine.OpenSubKey(newkeyPath, true);

                        if (myKey != null)
                        {
                            myKey.SetValue("myAction", dbData, RegistryValueKind.Binary);
                            string dokuPath = Globals.Properties.GetProperty("DSDOKUTARGET");
                            if (!string.IsNullOrEmpty(dokuPath))
                            {
                                myKey.SetValue("DSDOKUTARGET", dokuPath, RegistryValueKind.String);
                            }

                            myKey.Close();
                        }
                        else
                        {
                            Log.Logger.Trace("No Action Key");
                            return 1;
                        }
                    }
                    else
                    {
                        Log.Logger.Trace("No Action Data");
                    }

                }
                else
                {
                    RegistryKey myKey = Registry.LocalMachine.OpenSubKey(keyPath, true);
                    if (myKey != null)
                    {
                        // With throwOnMissingSubKey false, deleting a subkey that does not exist
                        // does nothing.
                        myKey.DeleteSubKey(subKey, false);
                        myKey.Close();
                    }
                }
            }
            catch (Exception)
            {
                retval = 2;
            }

            Log.Logger.Trace("Return {0}", retval.ToString());
            return (retval);
        }

        /// <summary>
        /// RemovePathInstallerFiles()
        /// </summary>
        /// <param name="patchInstallerDirsToRemove"></param>
        public static void RemovePathInstallerFiles(IList<string> patchInstallerDirsToRemove)
        {
            // Removes the given patch folders only when no uninstall entry still starts with
            // MAINPRODUCTCODE minus its last two characters. For example, '{...A3}' gives the
            // prefix '{...A', so an entry for any instance digit of the same code keeps the files.
            bool canRemovePatchInstaller = true;
            if (patchInstallerDirsToRemove.Count > 0)
            {
                string myMainProductCode = Globals.Properties.GetProperty("MAINPRODUCTCODE");
                string shortMpc = myMainProductCode.Substring(0, myMainProductCode.Length - 2);
                Log.Logger.Trace("shortMpc is: {0}", shortMpc);

                // A missing uninstall key leaves canRemovePatchInstaller true, so the folders are
                // removed.
                RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall", false);

                if (key != null)
                {
                    string[] arp_names = key.GetSubKeyNames();

                    foreach (string arp_name in arp_names)
                    {
                        if (arp_name.ToUpper().StartsWith(shortMpc.ToUpper()))
                        {
                            Log.Logger.Trace("PatchInstaller files still required by: {0}", arp_name);
                            canRemovePatchInstaller = false;
                            break;
                        }
                    }

                }

                if (canRemovePatchInstaller)
                {
                    Log.Logger.Trace("PatchInstaller files not required any longer by any Setup.");
                    RemoveDirectoriesInList(patchInstallerDirsToRemove);
                }
            }
        }

        /// <summary>
        /// Deletes HKLM\Software\torneTec\MasterSetup with all subkeys if it exists. Failures such
        /// as missing rights are only traced.
        /// </summary>
        public static void  RemoveMasterSetupKey()
        {
            Log.Logger.Trace(@"Delete old MatserSetup key.");

            try
            {
                //SOFTWARE\torneTec\MasterSetup - delete this key if existing
                RegistryKey checkMasterSetupKey =  Registry.LocalMachine.OpenSubKey(@"Software\torneTec\MasterSetup", false);
                if(checkMasterSetupKey != null)
                {
                    // The read-only handle is closed first. The parent key is then reopened
                    // writable, because DeleteSubKeyTree needs write access on the parent.
                    checkMasterSetupKey.Close();
                    RegistryKey MainSubKey = Registry.LocalMachine.OpenSubKey(@"Software\torneTec", true);
                    if(MainSubKey != null)
                    {
                        MainSubKey.DeleteSubKeyTree("MasterSetup");
                    } 
                }
            }
            catch (Exception ex)
            {
                Log.Logger.Trace(@"Could not delete MatserSetup subkey. Reason: {0}", ex.Message);
            }

        }

        /// <summary>
        /// GetInstanceTransformedProductCode
        /// </summary>
        /// <param name="normalProductCode"></param>
        /// <returns></returns>
        public static string GetInstanceTransformedProductCode(string normalProductCode)
        {
            // Null or empty input is returned as it is, with a warning.
            if (String.IsNullOrEmpty(normalProductCode))
            {
                Log.Logger.Warn("Invalid parameter <normalProductCode> is null or empty.");
                return normalProductCode;
            }

            string instanceTransformed = normalProductCode;

            // get setup instance's last character in uppercase: 0..9 (.. 16)
            string mainProductCode = Globals.Properties.GetProperty("MAINPRODUCTCODE");
            // The instance digit is the character in MAINPRODUCTCODE just before the closing
            // brace.
            string myLastChar = mainProductCode.Substring(mainProductCode.Length - 2, 1);

            // the '}' character is required
            string newLastChar = myLastChar + "}";

            // replace '0}' with 'x}' (instance digit)
            instanceTransformed = normalProductCode.Replace("0}", newLastChar);

            // A code ending in '0}', such as '{...C0}', becomes '{...C4}' for instance digit 4. A
            // code ending in any other digit is returned unchanged.
            return instanceTransformed;
        }
        #endregion ----- external calls ---------------------------------------------------------
    }
}
