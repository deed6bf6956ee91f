/*
 * Runs a Windows Installer bootstrapper from start to exit code. Main installs handlers for
 * unhandled exceptions and holds a named mutex so that only one non-cascaded instance runs. It
 * then moves logging to a temp folder, validates the command line and the environment, shows the
 * background window, and calls BootstrapperMain. BootstrapperMain checks for running programs and
 * picks DoInstall or DoModifyRepairOrUninstall from the --install, --repair, --modify and
 * --uninstall options, or from what is already installed. Those two methods read MSI metadata into
 * Globals, run pre-MSI actions, the MSI operation, license file handling and post-MSI actions,
 * then save or remove the persisted settings. State passes through the static Globals.Properties
 * flags (_BsInstall, _BsSkipSetupByUser and others) and the ErrorState levels, which Main adds
 * into the process exit code after AskAndMarkForReboot.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;
using System.Diagnostics;
using System.Text;
using System.Drawing;
using System.Security.Principal;
using Microsoft.Win32;
using torneTec.SetupGen.Helpers;
using torneTec.SetupGen.Helpers.Arp;
using torneTec.SetupGen.Helpers.GlobalLogging;
using torneTec.SetupGen.Helpers.Logging;
using torneTec.SetupGen.Helpers.SystemRestart;
using torneTec.SetupGen.Bootstrapper.UserInterface;
using torneTec.SetupGen.Bootstrapper.UserInterface.Forms;
using torneTec.SetupGen.Bootstrapper.UserInterface.Forms.Resources;
using torneTec.SetupGen.Bootstrapper.DataStores;
using torneTec.SetupGen.Bootstrapper.DataStores.Interfaces;
using torneTec.SetupGen.Bootstrapper.MATLABIntegrationHelper;
using torneTec.SetupGen.Bootstrapper.ErrorStates;
using torneTec.SetupGen.Bootstrapper.CommandLineOptions;
using torneTec.SetupGen.Bootstrapper.InternalBSFunctions;
using torneTec.SetupGen.Bootstrapper.Exceptions;


namespace torneTec.SetupGen.Bootstrapper
{
    /// <summary>
    /// Holds only static members: Main is the process entry point and every other method is reached
    /// from it. Results travel between the methods through the static Globals,
    /// CmdLineOptions.ClOptions and ErrorState stores rather than through return values, so the
    /// order of the calls in Main matters.
    /// </summary>
    class Bootstrapper
    {
        /// <summary>
        /// Windows Forms needs a single-threaded apartment on the thread that creates forms and
        /// message boxes, and this thread shows every dialog of the run.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            // Registered before any form is created, so an exception raised on the UI thread goes
            // to UIThreadException and is logged to the event log. SetUnhandledExceptionMode must
            // be called before the first control exists or it throws.
            System.Windows.Forms.Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(UIThreadException);
            System.Windows.Forms.Application.SetUnhandledExceptionMode(System.Windows.Forms.UnhandledExceptionMode.CatchException);
            // Catches exceptions on any thread that nothing else handled; the handler can log them
            // but cannot keep the process alive.
            System.AppDomain.CurrentDomain.UnhandledException += new System.UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

            bool created;
            // The mutex is requested as initially owned; created is false when another process
            // already holds a mutex of this name. Every return in Main lies inside this using
            // block, so the handle stays open for the whole run.
            using (Mutex m = new Mutex(true, "nameMutex", out created))
            {
                // The outer try catches what the inner catch cannot: exceptions from the culture
                // setup and exceptions thrown while the inner catch itself logs or shows its
                // message box.
                try
                {
                    // Ensure the current culture is english.
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US", false);
                    // With both cultures fixed to en-US, formatting such as the log timestamp
                    // below and resource lookups do not depend on the machine's regional settings.
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("en-US", false);

                    // Becomes the process exit code: 0 means success and every failure is
                    // negative. On the normal path, the result of BootstrapperMain and
                    // ErrorState.ErrorLevelCollected are added to it before return.
                    int retErrorLevel = 0;
                    // Receives the return value of BootstrapperMain, 0 or -10, and is added into
                    // the exit code both on the normal path and in the inner catch.
                    int sideConditionErrorLevel = 0;

                    try
                    {
                        // These methods should always be at the top of Main to avoid that the designer loses initialization.
                        Application.EnableVisualStyles();
                        Application.SetCompatibleTextRenderingDefault(false);

                        // The flags are read from the raw arguments here, before CmdLineOptions
                        // parses them, because the single-instance check and the log directory
                        // choice below need them first.
                        bool cascaded = false;

                        // The "--nogui" argument skips the UI aspects.
                        bool guiMode = true;

                        // Builds a log-friendly copy of the arguments; for example, the arguments
                        // --nogui and --install become "<--nogui> <--install>" once the trailing
                        // space is removed below.
                        StringBuilder argsToStrBuilder = new StringBuilder();
                        foreach (string scanArgument in args)
                        {
                            argsToStrBuilder.Append("<");
                            argsToStrBuilder.Append(scanArgument);
                            argsToStrBuilder.Append("> ");
                            // The pre-scan uses exact, case-sensitive comparisons, so only these
                            // literal spellings set the flags at this stage.
                            if ("--nogui" == scanArgument)
                            {
                                guiMode = false;
                            }
                            else if ("--cascaded" == scanArgument)
                            {
                                cascaded = true;
                            }
                        }
                        // Drops the single trailing space. The guard matters: with no arguments
                        // the builder is empty and Remove(-1, 1) would throw.
                        if (args.Length >= 1)
                        {
                            argsToStrBuilder.Remove(argsToStrBuilder.Length - 1, 1);
                        }

                        // A second instance is turned away only when it is not cascaded. A
                        // cascaded run started by another bootstrapper may run while the first one
                        // still holds the mutex.
                        if ((created == false) && (cascaded == false))
                        {
                            Log.Logger.Trace("A second instance of BootStrapper.exe was started.");
                            Log.Logger.Warn(Resources.Msg_BS_AlreadyRunning);

                            // guiMode comes from the pre-scan because CmdLineOptions has not been
                            // parsed yet.
                            if (guiMode == true)
                            {
                                System.Windows.Forms.MessageBox.Show(torneTec.SetupGen.Bootstrapper.UserInterface.BackgroundWindow.backgroundForm, Resources.Msg_BS_AlreadyRunning, Resources.Title_TornetecSetup, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }
                            Log.Logger.Trace("Closing second instance of BootStrapper.exe.");
                            // Returns before the log file is redirected, so a rejected second
                            // instance never touches the log of the running instance.
                            return -1;
                        }

                        // Redirect log file
                        string logSubDir = @"\";
                        // Each cascaded run gets its own timestamped subdirectory, so a child
                        // cannot overwrite the parent's log in the shared torneTecInstaller temp
                        // folder.
                        if (cascaded)
                        {
                            // The format gives year-month-day, an underscore, then
                            // hours-minutes-seconds-hundredths. With the culture fixed to en-US
                            // above, the digits and separators do not depend on the machine.
                            string timestamp = String.Format("{0:yyyy-MM-dd_HH-mm-ss-ff}", DateTime.Now);
                            // A non-cascaded run writes directly into the fixed temp folder. A
                            // cascaded run writes into a folder whose name has the suffix
                            // _cascaded, and into a timestamped subfolder inside it.
                            logSubDir = @"_cascaded\" + timestamp + @"\";
                        }

                        // Ensures a new temp dir and log file and switches LogManager to write messages to the new log.
                        DataStores.Helpers.LoggingDirFullName = Filesystem.EndWithPathSeperator(System.IO.Path.GetTempPath()) + @"torneTecInstaller" + logSubDir;
                        DataStores.Helpers.LoggingFileName = DataStores.Helpers.LoggingDirFullName + @"torneTecInstaller.log";
                        // Everything logged from here on goes to the new file, which CopyLogfiles
                        // later copies away on the exit paths that call it.
                        Log.SetNewLoggingFile(DataStores.Helpers.LoggingFileName);

                        Log.Logger.Info("Operating System is: \"{0}\"", OsInfo.GetOSString());
                        // Logs the bracketed rendering built above, so empty arguments and
                        // arguments with embedded spaces stay visible in the log.
                        Log.Logger.Trace("Argument line has {0} parameter(s): \"{1}\"", args.Length, argsToStrBuilder.ToString());
                        Log.LogEnvars();
                        Log.Logger.Trace("Temporary Logfile is: \"{0}\"", Log.LogFileName);

                        #region CHECKING ARGUMENTS

                        // Parse the command line arguments.
                        bool retValue;
                        // ParseCommandLine fills the CmdLineOptions.ClOptions singleton that the
                        // whole program reads. A throw and a false return are both handled as a
                        // parse failure with exit code -1.
                        try
                        {
                            retValue = CmdLineOptions.ParseCommandLine(args, false);
                        }
                        catch (Exception exc)
                        {
                            retErrorLevel = -1;
                            Log.Logger.Fatal(String.Format(Resources.Msg_Error_ParseCmdLine, exc.Message));
                            Log.Logger.Fatal("Stack trace: {0}", Log.FullStackTrace(exc));
                            // From here on the dialog decision reads the parsed
                            // CmdLineOptions.ClOptions instead of the pre-scan flags. Every
                            // message box in this file is guarded by NoGui == false and Cascaded
                            // == false, so silent and cascaded runs never wait on a dialog.
                            if ((CmdLineOptions.ClOptions.NoGui == false) && (CmdLineOptions.ClOptions.Cascaded == false))
                            {
                                System.Windows.Forms.MessageBox.Show(torneTec.SetupGen.Bootstrapper.UserInterface.BackgroundWindow.backgroundForm, String.Format(torneTec.SetupGen.Bootstrapper.UserInterface.Forms.Resources.Resources.Msg_Error_ParseCmdLine, exc.Message), torneTec.SetupGen.Bootstrapper.UserInterface.Forms.Resources.Resources.Title_TornetecSetup, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }
                            retValue = false;
                            Log.Logger.Error("An error occurred while processing command line parameters.");
                            Log.Logger.Info("Collected Errorcodes: {0}", retErrorLevel.ToString());
                            Log.Logger.Info("BOOTSTRAPPER_GLOBALRETURN: {0}", retErrorLevel.ToString());
                            // Returns -1 at once; on this path no zip cache cleanup or log copying
                            // takes place.
                            return retErrorLevel;
                        }

                        // A false return from the parser is reported with a fixed message and ends
                        // with the same -1 exit code as an exception.
                        if (retValue == false)
                        {
                            if ((CmdLineOptions.ClOptions.NoGui == false) && (CmdLineOptions.ClOptions.Cascaded == false))
                            {
                                System.Windows.Forms.MessageBox.Show(torneTec.SetupGen.Bootstrapper.UserInterface.BackgroundWindow.backgroundForm, "An error occurred while processing command line parameters.", torneTec.SetupGen.Bootstrapper.UserInterface.Forms.Resources.Resources.Title_TornetecSetup, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }
                            retErrorLevel = -1;
                            Log.Logger.Error("An error occurred while processing command line parameters.");
                            Log.Logger.Info("Collected Errorcodes: {0}", retErrorLevel.ToString());
                            Log.Logger.Info("BOOTSTRAPPER_GLOBALRETURN: {0}", retErrorLevel.ToString());
                            return retErrorLevel;
                        }

                        // check load file
                        if (string.IsNullOrEmpty(CmdLineOptions.ClOptions.LoadFileName) == false)
                        {
                            // Only checks that the --load file can be opened for reading. Any
                            // exception, such as a missing file or denied access, shows its
                            // message and ends the run with -1.
                            try
                            {
                                FileInfo fileInfo = new FileInfo(CmdLineOptions.ClOptions.LoadFileName);
                                // try to open file
                                fileInfo.OpenRead();
                            }
                            catch (Exception ex)
                            {
                                if ((CmdLineOptions.ClOptions.NoGui == false) && (CmdLineOptions.ClOptions.Cascaded == false))
                                {
                                    System.Windows.Forms.MessageBox.Show(torneTec.SetupGen.Bootstrapper.UserInterface.BackgroundWindow.backgroundForm, String.Format(torneTec.SetupGen.Bootstrapper.UserInterface.Forms.Resources.Resources.Msg_Error_LoadConfigFile, CmdLineOptions.ClOptions.LoadFileName, ex.Message), torneTec.SetupGen.Bootstrapper.UserInterface.Forms.Resources.Resources.Title_TornetecSetup, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                }
                                retErrorLevel = -1;
                                Log.Logger.Error(Resources.Msg_Error_LoadConfigFile, CmdLineOptions.ClOptions.LoadFileName, ex.Message);
                                Log.Logger.Info("Collected Errorcodes: {0}", retErrorLevel.ToString());
                                Log.Logger.Info("BOOTSTRAPPER_GLOBALRETURN: {0}", retErrorLevel.ToString());
                                return retErrorLevel;
                            }
                        }

                        // check save file and path
                        if (string.IsNullOrEmpty(CmdLineOptions.ClOptions.SaveFileName) == false)
                        {
                            try
                            {
                                FileInfo fileInfo = new FileInfo(CmdLineOptions.ClOptions.SaveFileName);
                                // The return code of ValidateConfigFilePath decides the outcome:
                                // 1, 2 and 3 are reported as an invalid directory, 4 as a
                                // read-only directory, and any other value lets the checks
                                // continue.
                                int pathcheck = DataStores.Helpers.ValidateConfigFilePath(fileInfo.DirectoryName, DataStores.Helpers.PathCheckFlags.CHECK_READWRITEACESS);
                                if (pathcheck == 1 || pathcheck == 2 || pathcheck == 3)
                                {
                                    if ((CmdLineOptions.ClOptions.NoGui == false) && (CmdLineOptions.ClOptions.Cascaded == false))
                                    {
                                        System.Windows.Forms.MessageBox.Show(torneTec.SetupGen.Bootstrapper.UserInterface.BackgroundWindow.backgroundForm, String.Format(torneTec.SetupGen.Bootstrapper.UserInterface.Forms.Resources.Resources.Msg_Error_ConfigFileDirectoryInvalid, CmdLineOptions.ClOptions.SaveFileName), torneTec.SetupGen.Bootstrapper.UserInterface.Forms.Resources.Resources.Title_TornetecSetup, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    }
                                    retErrorLevel = -1;
                                    Log.Logger.Error(Resources.Msg_Error_ConfigFileDirectoryInvalid, CmdLineOptions.ClOptions.SaveFileName);
                                    Log.Logger.Info("Collected Errorcodes: {0}", retErrorLevel.ToString());
                                    Log.Logger.Info("BOOTSTRAPPER_GLOBALRETURN: {0}", retErrorLevel.ToString());
                                    return retErrorLevel;
                                }
                                if (pathcheck == 4)
                                {
                                    if ((CmdLineOptions.ClOptions.NoGui == false) && (CmdLineOptions.ClOptions.Cascaded == false))
                                    {
                                        System.Windows.Forms.MessageBox.Show(torneTec.SetupGen.Bootstrapper.UserInterface.BackgroundWindow.backgroundForm, String.Format(torneTec.SetupGen.Bootstrapper.UserInterface.Forms.Resources.Resources.Msg_Error_ConfigFileDirectoryReadOnly, CmdLineOptions.ClOptions.SaveFileName), torneTec.SetupGen.Bootstrapper.UserInterface.Forms.Resources.Resources.Title_TornetecSetup, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    }
                                    retErrorLevel = -1;
                                    Log.Logger.Error(Resources.Msg_Error_ConfigFileReadOnly, CmdLineOptions.ClOptions.SaveFileName);
                                    Log.Logger.Info("Collected Errorcodes: {0}", retErrorLevel.ToString());
                                    Log.Logger.Info("BOOTSTRAPPER_GLOBALRETURN: {0}", retErrorLevel.ToString());
                                    return retErrorLevel;
                                }

                                // check file access right 
                                DirectoryInfo dirinfo = new DirectoryInfo(fileInfo.DirectoryName);
                                // Rejects a --save target only when both the directory and the
                                // file already exist and the file is read-only; a file that does
                                // not exist yet passes this check.
                                if (dirinfo.Exists && fileInfo.Exists && fileInfo.IsReadOnly == true)
                                {
                                    if ((CmdLineOptions.ClOptions.NoGui == false) && (CmdLineOptions.ClOptions.Cascaded == false))
                                    {
                                        System.Windows.Forms.MessageBox.Show(torneTec.SetupGen.Bootstrapper.UserInterface.BackgroundWindow.backgroundForm, String.Format(torneTec.SetupGen.Bootstrapper.UserInterface.Forms.Resources.Resources.Msg_Error_ConfigFileReadOnly, fileInfo.ToString()), torneTec.SetupGen.Bootstrapper.UserInterface.Forms.Resources.Resources.Title_TornetecSetup, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    }
                                    retErrorLevel = -1;
                                    Log.Logger.Error(Resources.Msg_Error_ConfigFileReadOnly, fileInfo.ToString());
                                    Log.Logger.Info("Collected Errorcodes: {0}", retErrorLevel.ToString());
                                    Log.Logger.Info("BOOTSTRAPPER_GLOBALRETURN: {0}", retErrorLevel.ToString());
                                    return retErrorLevel;
                                }
                            }
                            catch (Exception ex)
                            {
                                // Reached when the FileInfo or DirectoryInfo constructors reject
                                // the path, for example because it contains invalid characters, or
                                // when the validation helper throws; the run ends with -1.
                                if ((CmdLineOptions.ClOptions.NoGui == false) && (CmdLineOptions.ClOptions.Cascaded == false))
                                {
                                    System.Windows.Forms.MessageBox.Show(torneTec.SetupGen.Bootstrapper.UserInterface.BackgroundWindow.backgroundForm, String.Format(torneTec.SetupGen.Bootstrapper.UserInterface.Forms.Resources.Resources.Msg_Error_ParseCmdLine, ex.Message), torneTec.SetupGen.Bootstrapper.UserInterface.Forms.Resources.Resources.Title_TornetecSetup, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                }
                                retErrorLevel = -1;
                                Log.Logger.Error("Invalid Filename or Path for: --save \"{0}\"!", CmdLineOptions.ClOptions.SaveFileName);
                                Log.Logger.Info("Collected Errorcodes: {0}", retErrorLevel.ToString());
                                Log.Logger.Info("BOOTSTRAPPER_GLOBALRETURN: {0}", retErrorLevel.ToString());
                                return retErrorLevel;
                            }
                        }

                        // Update the logging directory in case the log path was entered as command line parameter
                        if (!String.IsNullOrEmpty(CmdLineOptions.ClOptions.LogFile))
                        {
                            // A --log path given on the command line is stored as an extra logging
                            // directory in addition to the temp log directory set above.
                            DataStores.Helpers.AdditionalLoggingDirFullName = CmdLineOptions.ClOptions.LogFile;
                        }

                        // Chooses where SetupInfo.xml is read for the log banner below: the
                        // --msipath folder when given, otherwise the folder held in the
                        // RunningBootstrapperPath property. The name is recomputed after the
                        // background window is created.
                        String fullSetupInfoFileName = String.Empty;
                        if (String.IsNullOrEmpty(CmdLineOptions.ClOptions.MsiSearchPath) == true)
                        {
                            if (String.IsNullOrEmpty(Path.Combine(Globals.Properties.GetProperty("RunningBootstrapperPath"))) == false)
                            {
                                // Path.Combine adds the separator, so a folder value with or
                                // without a trailing backslash both give a valid file name.
                                fullSetupInfoFileName = Path.Combine(Globals.Properties.GetProperty("RunningBootstrapperPath"), "SetupInfo.xml");
                            }
                        }
                        else
                        {
                            fullSetupInfoFileName = Filesystem.EndWithPathSeperator(CmdLineOptions.ClOptions.MsiSearchPath) + "SetupInfo.xml";
                        }

                        // log the setup information
                        try
                        {
                            // The banner is wrapped in its own try, so a missing or unreadable
                            // SetupInfo.xml only logs the error and does not stop the run.
                            Log.Logger.Trace("======================================================================================================================================");
                            Log.Logger.Trace("DisplayName:    \"{0}\".", DataStores.Helpers.GetAttributeInfoFromXML(fullSetupInfoFileName, "DisplayName"));
                            String subTitle = DataStores.Helpers.GetAttributeInfoFromXML(fullSetupInfoFileName, "Subtitle");
                            if (subTitle != null && !subTitle.Equals(String.Empty))
                                Log.Logger.Trace("Subtitle:       \"{0}\".", DataStores.Helpers.GetAttributeInfoFromXML(fullSetupInfoFileName, "Subtitle"));
                            Log.Logger.Trace("ReleaseVersion: \"{0}\".", DataStores.Helpers.GetAttributeInfoFromXML(fullSetupInfoFileName, "ReleaseVersion"));
                            Log.Logger.Trace("MsiPlatform:    \"{0}\".", DataStores.Helpers.GetAttributeInfoFromXML(fullSetupInfoFileName, "MsiPlatform"));
                            String prerelease = DataStores.Helpers.GetAttributeInfoFromXML(fullSetupInfoFileName, "PreRelease");
                            if (prerelease != null)
                            {
                                // The banner shows the pre-release marker when the attribute is
                                // "1" or "true" in any letter case.
                                if (prerelease.Equals("1") || prerelease.Equals("true", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    Log.Logger.Trace("PreRelease");
                                }
                            }
                            Log.Logger.Trace("======================================================================================================================================");
                        }
                        catch (Exception ex)
                        {
                            Log.Logger.Error(ex.Message);
                        }

                        #endregion CHECKING ARGUMENTS

                        #region Design Time

                        // Splash Screen
                        torneTec.SetupGen.Bootstrapper.UserInterface.Forms.SplashDialog splashDialog = new torneTec.SetupGen.Bootstrapper.UserInterface.Forms.SplashDialog();
                        // Records whether the splash was shown, so that it is only closed and
                        // disposed later when it exists on screen.
                        bool displayedSplash = false;
                        // The splash appears only in an interactive, non-cascaded run without a
                        // --pid value and with an --msipath, because the picture is looked up in
                        // that folder.
                        if ((CmdLineOptions.ClOptions.NoGui == false) && (CmdLineOptions.ClOptions.Cascaded == false) && (CmdLineOptions.ClOptions.Pid.Length == 0) && String.IsNullOrEmpty(CmdLineOptions.ClOptions.MsiSearchPath) == false)
                        {
                            try
                            {
                                String splashPicture = Filesystem.EndWithPathSeperator(CmdLineOptions.ClOptions.MsiSearchPath) + "Setup.bmp";
                                FileInfo fileinfo = new FileInfo(splashPicture);
                                if (fileinfo.Exists == true)
                                {
                                    // The splash picture is Setup.bmp from the MSI search folder;
                                    // the catch below ignores any failure to load the image or
                                    // show the dialog, so the splash is optional.
                                    Bitmap splashPic = new Bitmap(splashPicture);
                                    splashDialog.BackgroundImage = splashPic;
                                    splashDialog.lblStatus.Text = Resources.BackgroundWindow_Activity_Initializing;

                                    string executingAssemblyFullName = new DirectoryInfo(Application.StartupPath).FullName;

                                    // Either the bootstrapper is running from the installation set directory with the version DLL
                                    string bsVerDll = Filesystem.EndWithPathSeperator(executingAssemblyFullName) + "torneTec.SetupGen.BSVerDll.dll";
                                    if (File.Exists(bsVerDll))
                                    {
                                        FileVersionInfo executingAssemblyFileVersion = FileVersionInfo.GetVersionInfo(bsVerDll);
                                        splashDialog.lblBsVersion.Text = "torneTec Setup " + executingAssemblyFileVersion.FileVersion + " " + executingAssemblyFileVersion.LegalCopyright;
                                    }
                                    // or the bootstrapper is running standalone
                                    else
                                    {
                                        splashDialog.lblBsVersion.Text = System.Windows.Forms.Application.ProductName + " " + System.Windows.Forms.Application.ProductVersion + " " + torneTec.SetupGen.Bootstrapper.UserInterface.Forms.Resources.Resources.CopyRight_String;
                                    }

                                    splashDialog.Show();
                                    splashDialog.Update();
                                    displayedSplash = true;

                                    // DoEvents lets the splash paint now, because the work that
                                    // follows runs on this same thread without a message loop.
                                    System.Windows.Forms.Application.DoEvents();
                                }
                            }
                            catch (Exception)
                            {
                                // Ignore
                            }
                        }

                        #endregion Design Time

                        Log.Logger.Trace("Connecting to parent console...");
                        // Connecting to the parent console lets the Console.WriteLine messages
                        // below, such as the reboot warnings, reach the command window that
                        // started the bootstrapper.
                        torneTec.SetupGen.Helpers.Console.ConnectToParentConsole();

                        #region Compatibility Layer

                        // Windows sets __COMPAT_LAYER when a program runs in compatibility mode.
                        // The run aborts with -1 when the value starts with any of the listed
                        // prefixes, compared in upper case. For example "WinXPSp3" starts with
                        // "WINXP" and is refused, while a value such as "RunAsInvoker" passes.
                        string compatLayer = Environment.GetEnvironmentVariable("__COMPAT_LAYER");
                        if (compatLayer != null)
                        {
                            if (compatLayer.ToUpper().StartsWith("Vista".ToUpper())
                                || compatLayer.ToUpper().StartsWith("Win95".ToUpper()) || compatLayer.ToUpper().StartsWith("Win98".ToUpper()) || compatLayer.ToUpper().StartsWith("NT4".ToUpper()) || compatLayer.ToUpper().StartsWith("Win2000".ToUpper()) || compatLayer.ToUpper().StartsWith("WinXP".ToUpper()) || compatLayer.ToUpper().StartsWith("WinSRV".ToUpper()))
                            {
                                if ((CmdLineOptions.ClOptions.NoGui == false) && (CmdLineOptions.ClOptions.Cascaded == false))
                                {
                                    System.Windows.Forms.MessageBox.Show(torneTec.SetupGen.Bootstrapper.UserInterface.BackgroundWindow.backgroundForm, Resources.Msg_NoCompatLayer, Resources.Title_NoCompatLayer, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                }
                                Log.Logger.Warn(Resources.Msg_NoCompatLayer);
                                Log.Logger.Fatal("ERROR: Aborting: Exit code: -1");
                                retErrorLevel = -1;
                                return retErrorLevel;
                            }
                        }
                        #endregion Compatibility Layer

                        // Setting the current directory to the executable's folder makes relative
                        // paths used later resolve there instead of in the caller's working
                        // directory.
                        String bootstapperDirectoryName = Application.StartupPath;
                        // Try to change the current directory.
                        try
                        {
                            // Set the current Directory
                            Directory.SetCurrentDirectory(@bootstapperDirectoryName);
                        }
                        catch (Exception ex)
                        {
                            Log.Logger.Error("ERROR: Can't set the current directory to the path of the bootstrapper. Exception: {0}", ex.Message);
                            Log.Logger.Fatal("Stack trace: {0}", Log.FullStackTrace(ex));
                            // Decrementing from 0 gives an exit code of -1, the same value the
                            // other early exits use.
                            retErrorLevel--;
                            return retErrorLevel;
                        }

                        Log.Logger.Trace("Number of command line parameters: {0}", args.Length);
                        foreach (String arg in args)
                        {
                            Log.Logger.Trace("    <{0}>", arg);
                        }

                        // It is important that the argument check is inside the using block.
                        if (retValue == false)
                        {
                            retErrorLevel = -1;
                            Log.Logger.Fatal("ERROR: Aborting: Exit code: -1");
                            Log.Logger.Info("Collected Errorcodes: {0}", retErrorLevel.ToString());
                            Log.Logger.Info("BOOTSTRAPPER_GLOBALRETURN: {0}", retErrorLevel.ToString());
                            // The zip cache is cleared before the log files are copied. Several
                            // exit paths below repeat these two calls in this order.
                            DataStores.Helpers.ClearUpZipCache();
                            DataStores.Helpers.CopyLogfiles();
                            return retErrorLevel;
                        }

                        // _BsSkipSetupByUser starts as "1", meaning no setup ran. The install and
                        // maintenance paths call AddDefaultProperty with "0" when they start and
                        // with "1" again when the user cancels. Main reads the flag at the end to
                        // decide the global log entry, the finished dialog and the uninstall
                        // cleanup.
                        Globals.Properties.AddDefaultProperty("_BsSkipSetupByUser", "1");

                        if (CmdLineOptions.ClOptions.NoGui)
                            Globals.Properties.AddProperty("_BsNoGui", "1");

                        // BootstrapperMain reads this property to install right away in a cascaded
                        // run, even when the product is already installed.
                        Globals.Properties.AddProperty("_BsCascadedBootStrapper", CmdLineOptions.ClOptions.Cascaded ? "1" : "0");

                        // Get the location of the MATLAB service module and set it in a private global property.
                        string assemblyPath = MATLABIntegrationFactory.GetMlServiceAssemblyPath();
                        if (string.IsNullOrEmpty(assemblyPath))
                        {
                            Log.Logger.Fatal(Resources.Msg_Error_FindMLServiceModule);
                            if ((CmdLineOptions.ClOptions.NoGui == false) && (CmdLineOptions.ClOptions.Cascaded == false))
                            {
                                System.Windows.Forms.MessageBox.Show(torneTec.SetupGen.Bootstrapper.UserInterface.BackgroundWindow.backgroundForm, Resources.Msg_Error_FindMLServiceModule, Resources.Title_TornetecSetup, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }
                            retErrorLevel = -1;
                            return retErrorLevel;
                        }
                        Globals.Properties.AddProperty("_BsMLServiceAssemblyPath", assemblyPath);

                        // Create the background window for UI message boxes
                        Log.Logger.Trace("Creating the global background window.");
                        try
                        {
                            // The background window owns every message box shown later. In a
                            // cascaded run it is hidden and kept out of the taskbar, so only the
                            // parent run is visible.
                            UserInterface.BackgroundWindow.ShowBackgroundWindow();
                            if (CmdLineOptions.ClOptions.Cascaded == true)
                            {
                                UserInterface.BackgroundWindow.backgroundForm.Hide();
                                UserInterface.BackgroundWindow.backgroundForm.ShowInTaskbar = false;
                            }
                            UserInterface.BackgroundWindow.SetProgressBarActivity(Resources.BackgroundWindow_Activity_Initializing);

                            // SetupInfo.xml is located again here: the --msipath folder when
                            // --install is given, otherwise the executable's own folder. The
                            // properties read below come from this file.
                            if (CmdLineOptions.ClOptions.Install == true)
                            {
                                fullSetupInfoFileName = Filesystem.EndWithPathSeperator(CmdLineOptions.ClOptions.MsiSearchPath) + "SetupInfo.xml";
                            }
                            else
                            {
                                fullSetupInfoFileName = (System.IO.Path.Combine(Application.StartupPath, "SetupInfo.xml"));
                            }
                            String prerelease = DataStores.Helpers.GetAttributeInfoFromXML(fullSetupInfoFileName, "PreRelease");
                            if (!String.IsNullOrEmpty(prerelease))
                            {
                                // PRERELEASE is always defined after this block, with "0" as the
                                // default, because Main later calls
                                // GetProperty("PRERELEASE").Equals("1") when it builds the global
                                // log entry and needs a value there.
                                Globals.Properties.AddProperty("PRERELEASE", prerelease);
                                if (prerelease.Equals("1", StringComparison.OrdinalIgnoreCase))
                                {
                                    Log.Logger.Trace("PreRelease flag found.");
                                }
                            }
                            else // will need later, so add with default value
                            {
                                Globals.Properties.AddProperty("PRERELEASE", "0");
                            }

                            String subTitle = DataStores.Helpers.GetAttributeInfoFromXML(fullSetupInfoFileName, "Subtitle");
                            if (!String.IsNullOrEmpty(subTitle))
                            {
                                // Stored as a property so that the global log entry at the end of
                                // Main can add the subtitle to the product name.
                                Globals.Properties.AddProperty("Subtitle", subTitle);
                            
                                Log.Logger.Trace("Subtitle found: \"{0}\"", subTitle);
                            }

                            String creationTimestamp = DataStores.Helpers.GetAttributeInfoFromXML(fullSetupInfoFileName, "CreationTimestamp");
                            if (!String.IsNullOrEmpty(creationTimestamp))
                            {
                                // Stored for the global log entry, which appends it after the
                                // subtitle in the pre-release name.
                                Globals.Properties.AddProperty("CreationTimestamp", creationTimestamp);

                                Log.Logger.Trace("CreationTimestamp found: \"{0}\"", creationTimestamp);
                            }

                            if (CmdLineOptions.ClOptions.Install == true)
                            {
                                String displayName = DataStores.Helpers.GetAttributeInfoFromXML(fullSetupInfoFileName, "DisplayName");
                                if (!String.IsNullOrEmpty(displayName))
                                {
                                    UserInterface.BackgroundWindow.SetLblDisplayname(displayName);
                                }
                                String subtitle = DataStores.Helpers.GetAttributeInfoFromXML(fullSetupInfoFileName, "Subtitle");
                                if (!String.IsNullOrEmpty(subtitle))
                                {
                                    UserInterface.BackgroundWindow.SetLblSubtitle(subtitle);
                                }
                                // _BsSetupKind defaults to "Product" and is overwritten by the
                                // SetupKind attribute when present. BootstrapperMain treats the
                                // value "GR" as a silent update that compares versions.
                                Globals.Properties.AddProperty("_BsSetupKind", "Product");
                                string setupKind = String.Empty;
                                setupKind = DataStores.Helpers.GetAttributeInfoFromXML(fullSetupInfoFileName, "SetupKind");
                                if (!String.IsNullOrEmpty(setupKind))
                                {
                                    Globals.Properties.AddProperty("_BsSetupKind", setupKind);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any failure while creating the window or reading SetupInfo.xml ends
                            // the run with -1. The splash is not closed on this path.
                            Log.Logger.Error("Create the global background window failed. Exception \"{0}\"", ex.Message);
                            Log.Logger.Error("Stack trace: {0}", Log.FullStackTrace(ex));
                            retErrorLevel = -1;
                            return retErrorLevel;
                        }
                        if (CmdLineOptions.ClOptions.Cascaded == false)
                        {
                            // The splash is closed only after the background window exists, so the
                            // user is not left without a window between the two.
                            if (displayedSplash == true)
                            {
                                splashDialog.DelayClose();
                                splashDialog.Dispose();
                                Application.DoEvents(); // update splash screen
                            }
                        }

                        UserInterface.BackgroundWindow.SetProgressBarActivity(Resources.BackgroundWindow_Activity_Initializing);

                        // Preconditions
                        if (CheckPreconditions() == false)
                        {
                            // CheckPreconditions has already shown its own message box; here only
                            // the exit code -2, the cleanup and the log copy remain.
                            retErrorLevel = -2;
                            Log.Logger.Fatal("ERROR: Aborting: preconditions not met!");
                            Log.Logger.Fatal("ERROR: Aborting: Exit code: -2");
                            Log.Logger.Info("Collected Errorcodes: {0}", retErrorLevel.ToString());
                            Log.Logger.Info("BOOTSTRAPPER_GLOBALRETURN: {0}", retErrorLevel.ToString());
                            DataStores.Helpers.ClearUpZipCache();
                            DataStores.Helpers.CopyLogfiles();
                            return retErrorLevel;
                        }

                        UserInterface.BackgroundWindow.SetProgressBarActivity(Resources.BackgroundWindow_Activity_WaitMSI);

                        // Check, if any other MSI operations are running. If so, abort.
                        Log.Logger.Warn(Resources.BackgroundWindow_Activity_WaitMSI);
                        // PollIsMsiInProgress is called with 1 and 10. A true result means another
                        // MSI operation is still running, and the run stops with -2 before
                        // anything is installed.
                        if (MsiInProgress.PollIsMsiInProgress(1, 10))
                        {
                            if ((CmdLineOptions.ClOptions.NoGui == false) && (CmdLineOptions.ClOptions.Cascaded == false))
                            {
                                System.Windows.Forms.MessageBox.Show(torneTec.SetupGen.Bootstrapper.UserInterface.BackgroundWindow.backgroundForm, torneTec.SetupGen.Bootstrapper.UserInterface.Forms.Resources.Resources.Msg_Error_RunningMsiOperations, torneTec.SetupGen.Bootstrapper.UserInterface.Forms.Resources.Resources.Title_TornetecSetup, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }
                            retErrorLevel = -2;
                            Log.Logger.Error("An external MSI operation is still in progress. torneTec Setup can't continue.");
                            Log.Logger.Info("Collected Errorcodes: {0}", retErrorLevel.ToString());
                            Log.Logger.Info("BOOTSTRAPPER_GLOBALRETURN: {0}", retErrorLevel.ToString());
                            DataStores.Helpers.CopyLogfiles();
                            return retErrorLevel;
                        }

                        if (CmdLineOptions.ClOptions.Verbose == true)
                        {
                            // BsVerboseMsiLog must be set before SetMSILogMode runs, so that the
                            // MSI log mode can take the verbose request into account.
                            Globals.Properties.AddProperty("BsVerboseMsiLog", "1");
                        }
                        InstallerFileStore.SetMSILogMode();

                        #region CHECKING FOR PENDING REBOOT

                        // A reboot left over from an earlier run is checked first. The
                        // PendingFileRenameOperations registry value is only checked when that
                        // finds nothing.
                        bool rebootRequired = false;
                        rebootRequired = RebootRequired.CheckIsPreviousRebootRequired();
                        if (!rebootRequired)
                            rebootRequired = RebootRequired.CheckPendingFileRenameOperationsKeyValue();

                        if (rebootRequired)
                        {
                            // With --ignorependingreboot the pending reboot is only reported to
                            // the log and the console. Without it the run stops with -1 and, when
                            // interactive, shows an error box.
                            if (CmdLineOptions.ClOptions.IgnorePendingReboot)
                            {
                                Log.Logger.Warn("Pending reboot was detected!");
                                Log.Logger.Warn("torneTec Setup will ignore required reboots before or after installing torneTec products.");
                                System.Console.WriteLine("WARN: Pending reboot was detected!");
                                System.Console.WriteLine("torneTec Setup will ignore required reboots before or after installing torneTec products.");
                            }
                            else
                            {
                                Log.Logger.Error("{0}", Resources.Msg_Error_PreviousRebootRequired);
                                if ((CmdLineOptions.ClOptions.NoGui == false) && (CmdLineOptions.ClOptions.Cascaded == false))
                                {
                                    System.Windows.Forms.MessageBox.Show(torneTec.SetupGen.Bootstrapper.UserInterface.BackgroundWindow.backgroundForm, torneTec.SetupGen.Bootstrapper.UserInterface.Forms.Resources.Resources.Msg_Error_PreviousRebootRequired, torneTec.SetupGen.Bootstrapper.UserInterface.Forms.Resources.Resources.Title_TornetecSetup, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                }
                                retErrorLevel = -1;
                                return retErrorLevel;
                            }
                        }

                        #endregion CHECKING FOR PENDING REBOOT

                        // This longer poll, with 1 and 60, only waits; its result is ignored here,
                        // and the install and maintenance paths poll again before they start an
                        // MSI.
                        MsiInProgress.PollIsMsiInProgress(1, 60); // the result is not relevant here

                        // The options parsed from the command line are stored in a static singleton class
                        // which can be accessed at every location of this program via CmdLineOptions.ClOptions.

                        string logDirForRegistry = LogInfoForRegistry.GetRegistryInfoForLog();

                        // The value read just before, which in a cascaded run belongs to the
                        // parent bootstrapper, is kept. Then the registry points to this run's log
                        // directory. After BootstrapperMain, a top-level run removes the entry and
                        // a cascaded run restores the saved value.
                        LogInfoForRegistry.SetRegistryInfoForLog(DataStores.Helpers.LoggingDirFullName);

                        if (!CmdLineOptions.ClOptions.Install && !CmdLineOptions.ClOptions.Cascaded)
                        {
                            // The master setup key is removed only by a top-level run without
                            // --install, for example a maintenance run started from the installed
                            // bootstrapper.
                            DataStores.Helpers.RemoveMasterSetupKey();
                        }

                        // Returns 0 or -10. Exceptions from DoInstall or DoModifyRepairOrUninstall
                        // that BootstrapperMain does not catch end up in the catch below with exit
                        // code -9.
                        sideConditionErrorLevel = BootstrapperMain(args);

                        if (CmdLineOptions.ClOptions.Cascaded == false)
                        {
                            Log.Logger.Trace("Not Cascaded: Remove the registry info of the temporary BootStrapper logging dir");
                            LogInfoForRegistry.RemoveRegistryInfoForLog();
                        }
                        else
                        {
                            Log.Logger.Trace("Cascaded: Restore the saved value of parent BootStrapper Logging dir");
                            LogInfoForRegistry.SetRegistryInfoForLog(logDirForRegistry);
                        }

                        // Must run after BootstrapperMain, because it reads the reboot properties
                        // that the MSI packages and actions set during setup. It returns true only
                        // when the user agreed to an immediate reboot.
                        bool actionRequiresImmediateReboot = AskAndMarkForReboot();

                        // Example: with 0 here, -10 from BootstrapperMain and -100 collected by
                        // ErrorState, the exit code is -110. Any non-zero sum later brings up the
                        // error dialog in an interactive run.
                        retErrorLevel = retErrorLevel + sideConditionErrorLevel + ErrorState.ErrorLevelCollected;
                        Log.Logger.Info("Collected Errorcodes: {0}", retErrorLevel.ToString());
                        Log.Logger.Info("BOOTSTRAPPER_GLOBALRETURN: {0}", retErrorLevel.ToString());

                        DataStores.Helpers.ClearUpZipCache();
                        DataStores.Helpers.CopyLogfiles();

                        // The logging directory is used both for the global log entry and as the
                        // link in the final error dialog.
                        string loggingNetworkPath = DataStores.Helpers.GetLoggingDir();
                        // A global log entry is written only when a setup actually ran, that is
                        // when _BsSkipSetupByUser is not "1".
                        if ("1" != DataStores.Globals.Properties.GetProperty("_BsSkipSetupByUser"))
                        {
                            string productLongName = String.Empty;
                            string displayName = String.Empty;
                            // Builds the product name for the log entry. For example DisplayName
                            // "Product 1.0" with PRERELEASE "1", Subtitle "Beta" and
                            // CreationTimestamp "T" gives "Product 1.0 (PreRelease Beta T)".
                            // Without the pre-release flag only the trimmed display name is used.
                            if (Globals.InfoStore.Info.TryGetValue("DisplayName", out displayName) && displayName != null)
                            {
                                productLongName = displayName.Trim();
                                if (torneTec.SetupGen.Bootstrapper.DataStores.PropertyStore.GlobalProperties.GetProperty("PRERELEASE").Equals("1"))
                                {
                                    productLongName += " (PreRelease";

                                    String subTitle = torneTec.SetupGen.Bootstrapper.DataStores.PropertyStore.GlobalProperties.GetProperty("Subtitle");
                                    if (subTitle != null && !String.Empty.Equals(subTitle))
                                    {
                                        productLongName += " " + subTitle;
                                    }
                                    String sCreationTimestamp = torneTec.SetupGen.Bootstrapper.DataStores.PropertyStore.GlobalProperties.GetProperty("CreationTimestamp");
                                    if (sCreationTimestamp != null && !String.Empty.Equals(sCreationTimestamp))
                                    {
                                        productLongName += " " + sCreationTimestamp;
                                    }

                                    productLongName += ")";
                                }
                            }
                            // The first mode flag equal to "1" wins, in the order Install, Modify,
                            // Repair, Uninstall; the mode stays empty when none is set.
                            String mode = String.Empty;
                            if (Globals.Properties.GetProperty("_BsInstall") == "1")
                                mode = "Install";
                            else if (Globals.Properties.GetProperty("_BsModify") == "1")
                                mode = "Modify";
                            else if (Globals.Properties.GetProperty("_BsRepair") == "1")
                                mode = "Repair";
                            else if (Globals.Properties.GetProperty("_BsUninstall") == "1")
                                mode = "Uninstall";
                            String version = "Setup";
                            GlobalLog gLog = new GlobalLog();
                            gLog.CreateGlobalLogEntry(productLongName, version, mode, loggingNetworkPath);
                        }

                        // show error dialog
                        if (retErrorLevel != 0 && (CmdLineOptions.ClOptions.NoGui == false) && (CmdLineOptions.ClOptions.Cascaded == false))
                        {
                            // When a logging directory is known, a dialog with a link to it is
                            // shown. Otherwise a plain message box reports that errors occurred.
                            if (!string.IsNullOrEmpty(loggingNetworkPath))
                            {
                                TornetecFinalErrorMessageBox TornetecLoggingDirDialog = new TornetecFinalErrorMessageBox();
                                TornetecLoggingDirDialog.lblErrorMessage.Text = Resources.Msg_Error_GlobalErrors;
                                TornetecLoggingDirDialog.linkLabelLogDir.Text = loggingNetworkPath;
                                TornetecLoggingDirDialog.ShowDialog();
                            }
                            else
                            {
                                System.Windows.Forms.MessageBox.Show(torneTec.SetupGen.Bootstrapper.UserInterface.BackgroundWindow.backgroundForm, torneTec.SetupGen.Bootstrapper.UserInterface.Forms.Resources.Resources.Msg_Error_GlobalErrors, torneTec.SetupGen.Bootstrapper.UserInterface.Forms.Resources.Resources.Title_TornetecSetup, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }
                        }

                        if (actionRequiresImmediateReboot == true)
                        {
                            // An immediate reboot is started only when the run was not an
                            // uninstall; the uninstall cleanup below is told about the reboot
                            // instead.
                            if (Globals.Properties.GetProperty("_BsUninstall") != "1")
                            {
                                WindowsController.InitiateSystemRebootNow();
                            }
                        }
                        else if ("1" != DataStores.Globals.Properties.GetProperty("_BsSkipSetupByUser"))
                        {
                            if ((CmdLineOptions.ClOptions.NoGui == false) && (CmdLineOptions.ClOptions.Cascaded == false))
                            {
                                // The finished note is suppressed when _BsSkipFinishedDialog is
                                // "1", which BootstrapperMain sets after reporting that the
                                // product is already installed or that a newer version is
                                // installed.
                                if ("1" != DataStores.Globals.Properties.GetProperty("_BsSkipFinishedDialog"))
                                {
                                    if (Globals.Properties.GetProperty("_BsUninstall") == "1")
                                    {
                                        UserInterface.MessageBoxes.Bootstrapper_Finished_Remove_Note();
                                    }
                                    else
                                    {
                                        UserInterface.MessageBoxes.Bootstrapper_Finished_Note();
                                    }
                                }
                            }
                        }

                        if (Globals.Properties.GetProperty("_BsUninstall") == "1" && (Globals.Properties.GetProperty("_BsSkipSetupByUser") != "1"))
                        {
                            // After an uninstall that ran, the bootstrapper's own files are
                            // cleaned up. The reboot flag is passed on so the helper knows whether
                            // a reboot was agreed.
                            DataStores.Helpers.ClearUpBootStrapper(actionRequiresImmediateReboot);
                        }
                        // Closes any open forms, such as the background window, before the exit
                        // code is returned.
                        Application.Exit();

                        return retErrorLevel;
                    }
                    catch (Exception e)
                    {
                        // Any exception that escapes the setup lands here. The exit code starts at
                        // -9 and adds the collected levels, so for example -9 + 0 + -100 gives
                        // -109.
                        Log.Logger.Fatal("ERROR: Exception occurred in the bootstrapper: \"{0}\"", e.Message);
                        Log.Logger.Fatal("Stack trace: {0}", Log.FullStackTrace(e));
                        if ((CmdLineOptions.ClOptions.NoGui == false) && (CmdLineOptions.ClOptions.Cascaded == false))
                        {
                            System.Windows.Forms.MessageBox.Show(torneTec.SetupGen.Bootstrapper.UserInterface.BackgroundWindow.backgroundForm, string.Format("ERROR: Exception occurred in the bootstrapper: \"{0}\"", e.Message), torneTec.SetupGen.Bootstrapper.UserInterface.Forms.Resources.Resources.Title_TornetecSetup, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }

                        retErrorLevel = -9;
                        retErrorLevel = retErrorLevel + sideConditionErrorLevel + ErrorState.ErrorLevelCollected;

                        Log.Logger.Fatal("ERROR: Aborting: Exit code: {0}", retErrorLevel.ToString());
                        Log.Logger.Info("Collected Errorcodes: {0}", retErrorLevel.ToString());
                        Log.Logger.Info("BOOTSTRAPPER_GLOBALRETURN: {0}", retErrorLevel.ToString());
                        DataStores.Helpers.ClearUpZipCache();
                        DataStores.Helpers.CopyLogfiles();
                        return retErrorLevel;
                    }
                }
                catch (Exception e)
                {
                    // Reached only when something fails outside the inner try, including inside
                    // its catch. This message box has no owner window and is suppressed only for
                    // cascaded runs; the exit code is -1.
                    Log.Logger.Info("Error: {0}", e.Message);
                    if (CmdLineOptions.ClOptions.Cascaded == false)
                    {
                        System.Windows.Forms.MessageBox.Show(string.Format("{0}", e.Message));
                    }
                    return -1;
                }
            }// end mutex
        }

        /// <summary>
        /// Chooses the setup path and returns 0 or -10 for Main to add into the exit code. It first
        /// handles the programs listed in programs.txt. Then --install, --repair, --modify or
        /// --uninstall, or the default path, decide between DoInstall and
        /// DoModifyRepairOrUninstall. Exceptions thrown by those methods are not caught here.
        /// </summary>
        static private int BootstrapperMain(String[] args)
        {
            // Early returns leave ret at 0 when the user cancels, and set -10 for errors that stop
            // the run.
            int ret = 0; // return value, define at topmost scope so it is available throughout
            
            #region CHECKING FOR RUNNING PROGRAMS

            Log.Logger.Info("Checking running processes start:");
            // checking for need to close running progs
            StringBuilder sb = new StringBuilder();
            IList<String> txtProgramList = new List<String>();
            string programListFile = String.Empty;
            // With --install, programs.txt is read from the MSI search folder. Otherwise it is
            // read from the executable's folder, where DoInstall copies it for later maintenance
            // runs.
            if (CmdLineOptions.ClOptions.Install)
            {
                programListFile = Filesystem.EndWithPathSeperator(CmdLineOptions.ClOptions.MsiSearchPath) + "programs.txt";
            }
            else
            {
                programListFile = Filesystem.EndWithPathSeperator(Application.StartupPath) + "programs.txt";
            }
            FileInfo fileinfo = new FileInfo(programListFile);
            // With no programs.txt, both the running-program check and the process kill are
            // skipped.
            if (fileinfo.Exists)
            {
                UserInterface.BackgroundWindow.SetProgressBarActivity(Resources.BackgroundWindow_Activity_CheckRunningProgs);

                if ((CmdLineOptions.ClOptions.NoGui == false) && (CmdLineOptions.ClOptions.Cascaded == false))
                {
                    // Interactive loop: it lists running GUI programs from programs.txt and asks
                    // the user to close them. OK waits four seconds and checks again; Cancel marks
                    // the setup as skipped and returns 0. The loop ends when the list is empty or
                    // the out parameter came back null.
                    do
                    {
                        txtProgramList.Clear();
                        if (RunningPrograms.CheckRunningPrograms(programListFile, "GUI", out txtProgramList))
                        {
                            if (txtProgramList != null && txtProgramList.Count > 0)
                            {
                                // List.Remove drops only the first exact, case-sensitive match, so
                                // another bootstrapper process does not block the run.
                                txtProgramList.Remove("BootStrapper.exe"); // allow the run of another cascaded BootStrapper instance
                            }
                            if (txtProgramList != null && txtProgramList.Count > 0)
                            {
                                sb.Remove(0, sb.Length);
                                sb.Append(Resources.Msg_CloseRunningPrograms);
                                sb.Append(Environment.NewLine);
                                sb.Append(Environment.NewLine);
                                foreach (String str in txtProgramList)
                                {
                                    Log.Logger.Info("Close the following programs first: {0}", str);
                                    sb.Append(str + Environment.NewLine);
                                }
                                DialogResult retErrCheckRuns = System.Windows.Forms.MessageBox.Show(torneTec.SetupGen.Bootstrapper.UserInterface.BackgroundWindow.backgroundForm, sb.ToString(), Resources.Title_RunningPrograms, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
                                if (DialogResult.Cancel == retErrCheckRuns)
                                {
                                    Log.Logger.Info("User cancelled Setup.");
                                    Globals.Properties.AddDefaultProperty("_BsSkipSetupByUser", "1");
                                    return ret;
                                }
                                else
                                {
                                    // sleep four seconds
                                    Thread.Sleep(4000);
                                }
                            }
                        }
                        if (txtProgramList == null)
                        {
                            break;
                        }
                    }
                    while (txtProgramList.Count > 0);
                }
                else
                {
                    // Silent or cascaded runs cannot ask, so any remaining GUI program is logged
                    // and the run ends with -10.
                    txtProgramList.Clear();
                    if (RunningPrograms.CheckRunningPrograms(programListFile, "GUI", out txtProgramList))
                    {
                        if (txtProgramList != null && txtProgramList.Count > 0)
                        {
                            txtProgramList.Remove("BootStrapper.exe"); // allow the run of another cascaded BootStrapper instance
                        }
                        // Keep track of running programs during silent installation
                        if (txtProgramList != null && txtProgramList.Count > 0)
                        {
                            Log.Logger.Error("Running programs found:");
                            foreach (String str in txtProgramList)
                            {
                                Log.Logger.Error("Close the following programs first: {0}", str);
                            }
                            Log.Logger.Error("and restart torneTec Setup.");
                            Log.Logger.Error("torneTec Setup aborts.");

                            ret = -10;
                            return ret;
                        }
                    }
                }

                IList<String> txtProgramListGuiLess = new List<String>();
                // Programs marked as GUI-less in programs.txt are ended without asking, in both
                // interactive and silent runs.
                if (RunningPrograms.CheckRunningPrograms(programListFile, "GUIless", out txtProgramListGuiLess))
                {
                    if (txtProgramListGuiLess != null && txtProgramListGuiLess.Count > 0)
                    {
                        txtProgramListGuiLess.Remove("BootStrapper.exe"); // allow the run of another cascaded BootStrapper instance
                    }
                    if (txtProgramListGuiLess != null && txtProgramListGuiLess.Count > 0)
                    {
                        RunningPrograms.KillProceses(txtProgramListGuiLess);
                    }
                }
                Log.Logger.Info("Checking running processes finished.");
            }

            #endregion CHECKING FOR RUNNING PROGRAMS

            UserInterface.BackgroundWindow.SetProgressBarActivity(Resources.BackgroundWindow_Activity_CollectingUserInput);

            Log.Logger.Info("Checking for valid command line parameters.");

            #region INSTALL

            if (CmdLineOptions.ClOptions.Install)
            {
                bool doInstall = false;
                Log.Logger.Trace("--install command line parameter found. Check, if the product is already installed.");
                List<ArpMainEntry> installedInstances;
                try
                {
                    // CheckIfProductIsAlreadyInstalled reads the MSI files into Globals and
                    // returns the installed instances of the main product. It throws when this
                    // fails, which the catch below turns into -10.
                    installedInstances = CheckIfProductIsAlreadyInstalled();
                    // If we're going to install, we are not the last instance, we are going to create a new one.
                    Globals.Properties.AddProperty("NOTLASTINSTANCE", "0");
                }
                catch (Exception e)
                {
                    Log.Logger.Fatal("Error while checking for installed instances. Exception: \"{0}\".", e.Message);
                    Log.Logger.Fatal("Stack trace: {0}", Log.FullStackTrace(e));

                    installedInstances = null;
                    ret = -10;
                }

                // A null list means the check failed; the message box, if any, was shown inside
                // the check, so only -10 is returned.
                if (installedInstances == null)
                {
                    doInstall = false;
                    Log.Logger.Error("Error while checking for installed instances. Error message box already shown.");
                    ret = -10;
                    return ret;
                }

                // Nothing installed yet: install right away.
                if (installedInstances.Count == 0)
                {
                    doInstall = true;
                    DoInstall();
                }
                else if (0 < installedInstances.Count)
                {
                    #region Silent update handling
                    // If we install from a wrapper (cascaded), install immediately even if a previous version is installed.
                    if ("1" == torneTec.SetupGen.Bootstrapper.DataStores.Globals.Properties.GetProperty("_BsCascadedBootStrapper"))
                    {
                        // A cascaded run installs even over an existing installation.
                        doInstall = true;
                    }
                    else if ("GR" == torneTec.SetupGen.Bootstrapper.DataStores.Globals.Properties.GetProperty("_BsSetupKind")) // GR -> SilentUpdate AU -> AutoUpdate
                    {
                        // Silent update: the version of the first installed instance is compared
                        // with the ProductVersion of an MSI package in the MSI search folder.
                        MsiVersion installedVersion = (installedInstances[0]).Version;
                        Log.Logger.Trace("installedVersion: {0}", installedVersion.ToString());

                        // Get the version of the MSI package
                        MsiVersion retMsiFileVersion = null;
                        // Only the first .msi file returned is examined; when there is none,
                        // retMsiFileVersion stays null and no update is chosen.
                        string[] msiFiles = Directory.GetFiles(Globals.Properties.GetProperty("MsiSearchPath"), "*.msi");

                        if (msiFiles.Length > 0) // ^= more than 0 MSIs available
                        {
                            Log.Logger.Info("Found MSI file: {0}", msiFiles[0]);
                            FileInfo fileInfo = null;
                            String msiPackageFile = msiFiles[0];
                            try
                            {
                                fileInfo = new FileInfo(msiPackageFile);
                            }
                            catch (Exception e)
                            {
                                string logMsg = string.Format("Can't get FileInfo for MSI file \"{0}\". Exception: \"{1}\".", msiPackageFile, e.Message);
                                Log.Logger.Error(logMsg);
                            }
                            if (fileInfo == null || !fileInfo.Exists)
                            {
                                string s = string.Format("File \"{0}\" does not exist.", msiPackageFile);
                                Log.Logger.Error(s);
                            }
                            String cachedMsiFilenameWithFilepath = Filesystem.EndWithPathSeperator(fileInfo.Directory.FullName);
                            try
                            {
                                // The ProductVersion string read from the package is parsed into
                                // an MsiVersion. Any failure is logged and leaves
                                // retMsiFileVersion null, so the existing installation is kept.
                                string msiProductVersion = InternalBSFunctions.InternalMSIHelper.GetMsiProductVersionProperty(fileInfo.FullName);
                                retMsiFileVersion = new MsiVersion(msiProductVersion);
                                Log.Logger.Info("ProductVersion: {0}", msiProductVersion);
                            }
                            catch (Exception e)
                            {
                                string logMsg = string.Format("Can't get product code and/or version from MSI file \"{0}\". Exception: \"{1}\".", fileInfo.FullName, e.Message);
                                Log.Logger.Error(logMsg);
                            }
                        }

                        // Update if the package version is higher than the installed one
                        if (retMsiFileVersion != null && installedVersion.CompareTo(retMsiFileVersion) < 0)
                        {
                            doInstall = true;
                        }
                    }
                    #endregion Silent update handling

                    if (doInstall == true)
                    {
                        DoInstall();
                    }
                    else if (installedInstances != null)
                    {
                        Log.Logger.Info("The product is already installed {0} times.", installedInstances.Count);

                        // check, if transformations are disabled
                        if (!Globals.InfoStore.Info.ContainsKey("Transformations") || Globals.InfoStore.Info["Transformations"] == "0")
                        {
                            Log.Logger.Info("The product is already {0} times installed, but the installation of product transformations is not enabled.", installedInstances.Count);

                            if ((CmdLineOptions.ClOptions.NoGui == false) && (CmdLineOptions.ClOptions.Cascaded == false))
                            {
                                // Outside silent updates, the user is told the product is already
                                // installed and the finished dialog is suppressed, because nothing
                                // was installed.
                                if (!Globals.Properties.GetProperty("_BsSetupKind").Equals("GR"))
                                {
                                    System.Windows.Forms.MessageBox.Show(torneTec.SetupGen.Bootstrapper.UserInterface.BackgroundWindow.backgroundForm, torneTec.SetupGen.Bootstrapper.UserInterface.Forms.Resources.Resources.Msg_ProductAlreadyInstalled, torneTec.SetupGen.Bootstrapper.UserInterface.Forms.Resources.Resources.Title_TornetecSetup, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    Globals.Properties.AddProperty("_BsSkipFinishedDialog", "1");
                                }
                                else
                                {
                                    // In a silent update the version comparison is repeated. A
                                    // newer package installs, an equal version reports that the
                                    // product is already installed, and an older package reports
                                    // that a newer version is installed; the last two suppress the
                                    // finished dialog.
                                    MsiVersion installedVersion = (installedInstances[0]).Version;
                                    Log.Logger.Trace("installedVersion: {0}", installedVersion.ToString());

                                    // Get the version of the MSI package
                                    MsiVersion retMsiFileVersion = null;
                                    string[] msiFiles = Directory.GetFiles(Globals.Properties.GetProperty("MsiSearchPath"), "*.msi");
                                    if (msiFiles.Length > 0) // ^= more than 0 MSIs available
                                    {
                                        Log.Logger.Info("Found MSI file: {0}", msiFiles[0]);
                                        FileInfo fileInfo = null;
                                        String msiPackageFile = msiFiles[0];
                                        try
                                        {
                                            fileInfo = new FileInfo(msiPackageFile);
                                        }
                                        catch (Exception e)
                                        {
                                            string logMsg = string.Format("Can't get FileInfo for MSI file \"{0}\". Exception: \"{1}\".", msiPackageFile, e.Message);
                                            Log.Logger.Error(logMsg);
                                        }
                                        if (fileInfo == null || !fileInfo.Exists)
                                        {
                                            string s = string.Format("File \"{0}\" does not exist.", msiPackageFile);
                                            Log.Logger.Error(s);
                                        }
                                        String cachedMsiFilenameWithFilepath = Filesystem.EndWithPathSeperator(fileInfo.Directory.FullName);
                                        try
                                        {
                                            string msiProductVersion = InternalBSFunctions.InternalMSIHelper.GetMsiProductVersionProperty(fileInfo.FullName);
                                            retMsiFileVersion = new MsiVersion(msiProductVersion);
                                            Log.Logger.Info("ProductVersion: {0}", msiProductVersion);
                                        }
                                        catch (Exception e)
                                        {
                                            string logMsg = string.Format("Can't get product code and/or version from MSI file \"{0}\". Exception: \"{1}\".", fileInfo.FullName, e.Message);
                                            Log.Logger.Error(logMsg);
                                        }
                                    }

                                    if (retMsiFileVersion != null)
                                    {
                                        if (installedVersion.CompareTo(retMsiFileVersion) < 0)
                                        {
                                            DoInstall();
                                        }
                                        else if (installedVersion.CompareTo(retMsiFileVersion) == 0)
                                        {
                                            System.Windows.Forms.MessageBox.Show(torneTec.SetupGen.Bootstrapper.UserInterface.BackgroundWindow.backgroundForm, torneTec.SetupGen.Bootstrapper.UserInterface.Forms.Resources.Resources.Msg_ProductAlreadyInstalled, torneTec.SetupGen.Bootstrapper.UserInterface.Forms.Resources.Resources.Title_TornetecSetup, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                            Globals.Properties.AddProperty("_BsSkipFinishedDialog", "1");
                                        }
                                        else if (installedVersion.CompareTo(retMsiFileVersion) > 0)
                                        {
                                            System.Windows.Forms.MessageBox.Show(torneTec.SetupGen.Bootstrapper.UserInterface.BackgroundWindow.backgroundForm, torneTec.SetupGen.Bootstrapper.UserInterface.Forms.Resources.Resources.Msg_NewerProductVersionAlreadyInstalled, torneTec.SetupGen.Bootstrapper.UserInterface.Forms.Resources.Resources.Title_TornetecSetup, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                            Globals.Properties.AddProperty("_BsSkipFinishedDialog", "1");
                                        }
                                    }
                                }
                            }
                        }

                        // check, if the installed instances exceed the maximum value
                        else if (installedInstances.Count >= 15)
                        {
                            // At 15 or more installed instances nothing is installed. An
                            // interactive run only warns and keeps ret at 0, while silent and
                            // cascaded runs return -10.
                            if ((CmdLineOptions.ClOptions.NoGui == false) && (CmdLineOptions.ClOptions.Cascaded == false))
                            {
                                Log.Logger.Warn("Maximum supported number of instance installations ({0}) reached. Cannot install more instances of this product.", 15);
                                System.Windows.Forms.MessageBox.Show(torneTec.SetupGen.Bootstrapper.UserInterface.BackgroundWindow.backgroundForm, String.Format(Resources.Msg_MaxInstancesReached_2, 15.ToString()), Resources.Title_TornetecSetup, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }
                            else
                            {
                                Log.Logger.Error("Maximum supported number of instance installations ({0}) reached. Cannot install more instances of this product.", 15);
                                ret = -10;
                            }
                        }

                        // check, if the instance parameter is given and whether this instance is already installed.
                        else if (CmdLineOptions.ClOptions.Instance != 0)
                        {
                            // The --instance number is compared with the last digit of each
                            // installed instance's ARP registry key name; a match means that
                            // instance is taken.
                            Log.Logger.Trace("--instance option given. Check if the desired instance '{0}' is already installed.", CmdLineOptions.ClOptions.Instance);

                            bool instanceAlreadyInstalled = false;
                            foreach (ArpMainEntry arpMainEntry in installedInstances)
                            {
                                if (CmdLineOptions.ClOptions.Instance == torneTec.SetupGen.Helpers.InstanceGuids.GetLastDigit(arpMainEntry.ArpRegistryKeyName))
                                {
                                    instanceAlreadyInstalled = true;
                                    break;
                                }
                            }

                            if (instanceAlreadyInstalled)
                            {
                                ret = -10;
                                Log.Logger.Error("The instance '{0}' is already installed.", CmdLineOptions.ClOptions.Instance);
                                if ((CmdLineOptions.ClOptions.NoGui == false) && (CmdLineOptions.ClOptions.Cascaded == false))
                                {
                                    // The resource text is formatted with the limit 15, and the
                                    // requested instance number is appended after it.
                                    System.Windows.Forms.MessageBox.Show(torneTec.SetupGen.Bootstrapper.UserInterface.BackgroundWindow.backgroundForm, String.Format(Resources.Msg_InstanceAlreadyInstalled, 15.ToString()) + CmdLineOptions.ClOptions.Instance.ToString(), Resources.Title_TornetecSetup, MessageBoxButtons.OK, MessageBoxIcon.Error);
                                }
                            }
                            else
                            {
                                Log.Logger.Info("Instance '{0}' is not already installed.", CmdLineOptions.ClOptions.Instance);
                                DoInstall();
                            }
                        }
                        else // Install a new instance for the product
                        {
                            // Transformations are enabled, the limit is not reached and no
                            // instance was requested, so another instance is installed.
                            DoInstall();
                        }
                    }
                }
            }

            #endregion INSTALL

            #region REPAIR

            else if (CmdLineOptions.ClOptions.Repair.Length > 0)
            {
                // Get the installed setup configuration
                Log.Logger.Info("--repair command line parameter found. Doing repair for product \"{0}\".", CmdLineOptions.ClOptions.Repair);

                // The ARP entry is built from the product code given with --repair. Maintenance is
                // only allowed on an active instance; otherwise the install location, or
                // "Unknown", goes into the error and the run returns -10.
                ArpMainEntry arpMainEntry = new ArpMainEntry(CmdLineOptions.ClOptions.Repair);
                if (!arpMainEntry.IsActiveInstance)
                {
                    string installLocation = "Unknown";
                    string arpMainEntryInstallLocation = arpMainEntry.InstallLocation;
                    if (!String.IsNullOrEmpty(arpMainEntryInstallLocation))
                    {
                        installLocation = arpMainEntryInstallLocation;
                    }
                    string localMsgStr = String.Format(Resources.Msg_Maint_Set_Not_Active, installLocation, CmdLineOptions.ClOptions.Repair);
                    Log.Logger.Error(localMsgStr);
                    if ((CmdLineOptions.ClOptions.NoGui == false) && (CmdLineOptions.ClOptions.Cascaded == false))
                    {
                        System.Windows.Forms.MessageBox.Show(torneTec.SetupGen.Bootstrapper.UserInterface.BackgroundWindow.backgroundForm, localMsgStr, Resources.Title_TornetecSetup, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    ret = -10;
                    return ret;
                }

                // Exactly one of the four mode flags is left at "1". DoModifyRepairOrUninstall and
                // Main branch on these flags, not on the command-line options.
                Globals.Properties.DeleteProperty("_BsInstall");
                Globals.Properties.DeleteProperty("_BsModify");
                Globals.Properties.AddProperty("_BsRepair", "1");
                Globals.Properties.DeleteProperty("_BsUninstall");
                DoModifyRepairOrUninstall(CmdLineOptions.ClOptions.Repair);
            }

            #endregion REPAIR

            #region MODIFY

            else if (CmdLineOptions.ClOptions.Modify.Length > 0 || CmdLineOptions.ClOptions.Uninstall.Length > 0)
            {
                // With --nogui the mode comes straight from the option; when both --modify and
                // --uninstall are given, modify wins because it is checked first.
                if (CmdLineOptions.ClOptions.NoGui)
                {
                    if (CmdLineOptions.ClOptions.Modify.Length > 0)
                    {
                        // Get the installed setup configuration
                        Log.Logger.Info("--modify and --nogui command line parameter found. Doing modify for product \"{0}\".", CmdLineOptions.ClOptions.Modify);

                        ArpMainEntry arpMainEntry = new ArpMainEntry(CmdLineOptions.ClOptions.Modify);
                        if (!arpMainEntry.IsActiveInstance)
                        {
                            string installLocation = "Unknown";
                            string arpMainEntryInstallLocation = arpMainEntry.InstallLocation;
                            if (!String.IsNullOrEmpty(arpMainEntryInstallLocation))
                            {
                                installLocation = arpMainEntryInstallLocation;
                            }
                            string localMsgStr = String.Format(Resources.Msg_Maint_Set_Not_Active, installLocation, CmdLineOptions.ClOptions.Modify);
                            Log.Logger.Error(localMsgStr);
                            ret = -10;
                            return ret;
                        }

                        Globals.Properties.DeleteProperty("_BsInstall");
                        Globals.Properties.AddProperty("_BsModify", "1");
                        Globals.Properties.DeleteProperty("_BsRepair");
                        Globals.Properties.DeleteProperty("_BsUninstall");
                        DoModifyRepairOrUninstall(CmdLineOptions.ClOptions.Modify);
                    }
                    else if (CmdLineOptions.ClOptions.Uninstall.Length > 0)
                    {
                        // Get the installed setup configuration
                        Log.Logger.Info("--uninstall and --nogui command line parameter found. Doing uninstall for product \"{0}\".", CmdLineOptions.ClOptions.Uninstall);

                        ArpMainEntry arpMainEntry = new ArpMainEntry(CmdLineOptions.ClOptions.Uninstall);
                        if (!arpMainEntry.IsActiveInstance)
                        {
                            string installLocation = "Unknown";
                            string arpMainEntryInstallLocation = arpMainEntry.InstallLocation;
                            if (!String.IsNullOrEmpty(arpMainEntryInstallLocation))
                            {
                                installLocation = arpMainEntryInstallLocation;
                            }
                            string localMsgStr = String.Format(Resources.Msg_Maint_Set_Not_Active, installLocation, CmdLineOptions.ClOptions.Uninstall);
                            Log.Logger.Error(localMsgStr);
                            ret = -10;
                            return ret;
                        }

                        Globals.Properties.DeleteProperty("_BsInstall");
                        Globals.Properties.DeleteProperty("_BsModify");
                        Globals.Properties.DeleteProperty("_BsRepair");
                        Globals.Properties.AddProperty("_BsUninstall", "1");
                        DoModifyRepairOrUninstall(CmdLineOptions.ClOptions.Uninstall);
                    }
                }
                else // gui mode or interactive
                {
                    // Determine the product code.
                    string localInstanceCode = string.Empty;
                    // In an interactive run, the product code comes from --modify or else from
                    // --uninstall. No mode flag is set before DoModifyRepairOrUninstall, which
                    // branches on whichever flag is "1" once its settings load and pre-MSI actions
                    // have run.
                    if (CmdLineOptions.ClOptions.Modify.Length > 0)
                    {
                        localInstanceCode = CmdLineOptions.ClOptions.Modify;
                    }
                    else if (CmdLineOptions.ClOptions.Uninstall.Length > 0)
                    {
                        localInstanceCode = CmdLineOptions.ClOptions.Uninstall;
                    }

                    Log.Logger.Info("--modify or --uninstall and no --nogui command line parameter found. Ask the user what to do with product \"{0}\".", localInstanceCode);

                    ArpMainEntry arpMainEntry = new ArpMainEntry(localInstanceCode);
                    if (!arpMainEntry.IsActiveInstance)
                    {
                        string installLocation = "Unknown";
                        string arpMainEntryInstallLocation = arpMainEntry.InstallLocation;
                        if (!String.IsNullOrEmpty(arpMainEntryInstallLocation))
                        {
                            installLocation = arpMainEntryInstallLocation;
                        }
                        string localMsgStr = String.Format(Resources.Msg_Maint_Set_Not_Active, installLocation, localInstanceCode);
                        Log.Logger.Error(localMsgStr);
                        if ((CmdLineOptions.ClOptions.NoGui == false) && (CmdLineOptions.ClOptions.Cascaded == false))
                        {
                            System.Windows.Forms.MessageBox.Show(torneTec.SetupGen.Bootstrapper.UserInterface.BackgroundWindow.backgroundForm, localMsgStr, Resources.Title_TornetecSetup, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                        ret = -10;
                        return ret;
                    }

                    DoModifyRepairOrUninstall(localInstanceCode);
                }
            }

            #endregion MODIFY

            #region DEFAULT BEHAVIOR

            else
            {
                bool doInstall = false;

                Log.Logger.Trace("No command line parameter found. Check, if the product is already installed.");
                List<ArpMainEntry> installedInstances;
                try
                {
                    // Same check as on the --install path, but an exception here does not set ret
                    // itself; the null handling below sets -10.
                    installedInstances = CheckIfProductIsAlreadyInstalled();
                    // If we're going to install, we are not the last instance, we are going to create a new one.
                    Globals.Properties.AddProperty("NOTLASTINSTANCE", "0");
                }
                catch (Exception e)
                {
                    Log.Logger.Fatal("Error while checking for installed instances. Exception: \"{0}\".", e.Message);
                    Log.Logger.Fatal("Stack trace: {0}", Log.FullStackTrace(e));

                    installedInstances = null;
                }

                if (installedInstances == null)
                {
                    doInstall = false;
                    ret = -10;
                    Log.Logger.Error("Error checking for installed instances. Error message box already shown.");
                }
                else if (installedInstances.Count == 0)
                {
                    doInstall = true;
                    // Marks the run as an install, so later reads of ClOptions.Install treat it
                    // like an explicit --install.
                    CmdLineOptions.ClOptions.Install = true;
                    DoInstall();
                }
                else if (0 < installedInstances.Count)
                {
                    // check whether or not we are called from a .msi wrapper

                    if ("1" == Globals.Properties.GetProperty("_BsCascadedBootStrapper"))
                    {
                        doInstall = true;
                    }
                    else if ("GR" == Globals.Properties.GetProperty("_BsSetupKind")) // GR -> SilentUpdate or AU -> AutoUpdate
                    {
                        MsiVersion installedVersion = (installedInstances[0]).Version;
                        Log.Logger.Trace("installedVersion: {0}", installedVersion.ToString());

                        string codDisplayVersion = "0.0.0.0";
                        if (Globals.InfoStore.Info.TryGetValue("DisplayVersion", out codDisplayVersion) && !String.IsNullOrEmpty(codDisplayVersion))
                        {
                            MsiVersion curDisplayVersion = new MsiVersion(codDisplayVersion);
                            Log.Logger.Trace("curDisplayVersion: {0}", codDisplayVersion);

                            if (installedVersion.CompareTo(curDisplayVersion) < 0)
                            {
                                doInstall = true;
                            }
                        }
                    }

                    if (doInstall)
                    {
                        CmdLineOptions.ClOptions.Install = true;
                        DoInstall();
                    }
                    else
                    {
                        Log.Logger.Info("The product is already installed {0} times.", installedInstances.Count);

                        // check, if transformations are disabled (only '1' enables them)
                        if (!Globals.InfoStore.Info.ContainsKey("Transformations") || Globals.InfoStore.Info["Transformations"] != "1")
                        {
                            Log.Logger.Info("The product is already {0} times installed, but the installation of product transformations is not enabled.", installedInstances.Count);

                            // With transformations disabled, more than one installed instance is
                            // an error (-10). Exactly one is taken over by a maintenance run on
                            // its product code.
                            if (installedInstances.Count != 1)
                            {
                                ret = -10;
                                Log.Logger.Fatal("The installation of instances is disabled, but the product is installed more than once.");
                            }
                            else
                            {
                                string productCode = installedInstances[0].ArpRegistryKeyName;

                                Log.Logger.Trace("Found installed product \"{0}\". Clear the global settings from the MSI files and ask the user what to do.", productCode);
                                // Reset so that DoModifyRepairOrUninstall loads the saved settings
                                // of the installed product instead of reusing the state just read
                                // from the MSI files.
                                Globals.GlobalsInitialized = false;
                                CmdLineOptions.ClOptions.Modify = productCode;
                                DoModifyRepairOrUninstall(productCode);
                            }
                        }
                        else
                        {
                            // ask the user to install another instance
                            DialogResult retInstallInstance = UserInterface.MessageBoxes.Bootstrapper_InstallOrModify();
                            // Only a Yes answer installs another instance; No or Cancel ends the
                            // run with ret still 0 and without installing.
                            if ((retInstallInstance != DialogResult.Cancel) && (DialogResult.Yes == retInstallInstance))
                            {
                                Log.Logger.Info("User selected to install another instance: ask the user which instance to install.");
                                DoInstall();
                            }
                        }
                    }
                }
            }
            #endregion DEFAULT BEHAVIOR

            // Runs on every path that reaches the end of the method; the early returns above skip
            // it.
            DataStores.Helpers.RemovePathExtensionRegistryValue();

            Log.Logger.Info("Reached end of BootstrapperMain. Exiting with {0}.", ret.ToString());
            return ret;
        }

        /// <summary>
        /// Returns true only when a reboot is needed, no master setup takes over, neither
        /// --noreboot nor --ignorependingreboot is given, and the user pressed OK. A reboot is
        /// needed when any of four signals is set: the stored earlier-reboot flag, pending file
        /// renames, or the MSI or action reboot properties.
        /// </summary>
        static private bool AskAndMarkForReboot()
        {
            bool rebootNow = false;

            bool pendingFileRenameOperations = false;
            // The pending file rename value is only looked up when the stored earlier-reboot flag
            // is not set, so at most one of the two registry checks decides.
            bool tornetecRebootRequired = RebootRequired.CheckIsPreviousRebootRequired();
            if (!tornetecRebootRequired)
            {
                pendingFileRenameOperations = RebootRequired.FindPendingFileRenameOperationsKeyValue();
            }

            bool msiFileReboot = false;
            // Any non-empty value other than "0", compared without case, counts as a reboot
            // request, for example "1".
            string msiRebootRequiredString = Globals.Properties.GetProperty("_BsMsiRebootNeeded"); // set by a custom action of the MSI packages
            if (!string.IsNullOrEmpty(msiRebootRequiredString) && !msiRebootRequiredString.Equals("0", StringComparison.OrdinalIgnoreCase))
            {
                msiFileReboot = true;
            }

            bool actionReboot = false;
            string actionRebootRequiredString = Globals.Properties.GetProperty("_BsActionRebootNeeded"); // necessary for BSActions
            if (!string.IsNullOrEmpty(actionRebootRequiredString) && !actionRebootRequiredString.Equals("0", StringComparison.OrdinalIgnoreCase))
            {
                actionReboot = true;
            }

            if (tornetecRebootRequired == true)
            {
                Log.Logger.Warn("tornetecRebootRequired == true");
            }
            else
            {
                Log.Logger.Warn("tornetecRebootRequired == false");
            }
            if (pendingFileRenameOperations == true)
            {
                Log.Logger.Warn("pendingFileRenameOperations == true");
            }
            else
            {
                Log.Logger.Warn("pendingFileRenameOperations == false");
            }
            if (msiFileReboot == true)
            {
                Log.Logger.Warn("msiFileRebootRequired == true");
            }
            else
            {
                Log.Logger.Warn("msiFileRebootRequired == false");
            }
            if (actionReboot == true)
            {
                Log.Logger.Warn("bsActionReboootRequired == true");
            }
            else
            {
                Log.Logger.Warn("bsActionReboootRequired == false");
            }

            if (pendingFileRenameOperations == true || tornetecRebootRequired == true || msiFileReboot == true || actionReboot == true)
            {
                // With a master setup enabled, the bootstrapper only writes Reboot = "1" under the
                // master setup settings key and leaves the reboot to it; rebootNow stays false. A
                // missing key or a failed write is ignored.
                if ("1" == torneTec.SetupGen.Bootstrapper.DataStores.Globals.Properties.GetProperty("_BsMasterSetupEnabled"))
                {
                    try
                    {
                        // This line will fail for non-admins, hence the try/catch
                        RegistryKey keyMasterSetup = Registry.LocalMachine.OpenSubKey("Software\\torneTec\\MasterSetup\\Settings", true);
                        if (keyMasterSetup != null)
                        {
                            keyMasterSetup.SetValue("Reboot", "1");
                            keyMasterSetup.Close();
                        }
                    }
                    catch (Exception)
                    {
                        // Ignore
                    }
                }
                else
                {
                    // Without a MasterSetup the bootstrapper itself handles the reboot; the MasterSetup uses its own logic.
                    RebootRequired.SetIsPrevRebootRequired(); // should be set in case a power interrupt occurs

                    Log.Logger.Trace("The \"{0}\" or \"{1}\" property is set. Asking the user for reboot.", "_BsMsiRebootNeeded", "_BsActionRebootNeeded");
                    // Either option suppresses the prompt. Each option given writes its own
                    // warning to the log and the console, and rebootNow stays false.
                    if (CmdLineOptions.ClOptions.NoReboot || CmdLineOptions.ClOptions.IgnorePendingReboot)
                    {
                        if (CmdLineOptions.ClOptions.NoReboot)
                        {
                            Log.Logger.Info("Reboot cancelled by commandline option --noreboot.");
                            Log.Logger.Warn("------------------!!! Important message begin: !!!------------------");
                            Log.Logger.Warn("Your computer needs to be restarted. Reboot your system before continuing.");
                            Log.Logger.Warn("------------------!!! Important message end. !!!--------------------");
                            System.Console.WriteLine("WARN: Reboot cancelled by commandline option --noreboot.");
                            System.Console.WriteLine("------------------!!! Important message begin: !!!------------------");
                            System.Console.WriteLine("WARN: Your computer needs to be restarted. Reboot your system before continuing.");
                            System.Console.WriteLine("------------------!!! Important message end. !!!--------------------");
                        }
                        if (CmdLineOptions.ClOptions.IgnorePendingReboot)
                        {
                            Log.Logger.Info("Reboot cancelled by commandline option --ignorependingreboot.");
                            Log.Logger.Warn("------------------!!! Important message begin: !!!------------------");
                            Log.Logger.Warn("torneTec Setup will ignore required reboots before or after installing torneTec products.");
                            Log.Logger.Warn("------------------!!! Important message end. !!!--------------------");
                            System.Console.WriteLine("WARN: Reboot cancelled by commandline option --ignorependingreboot.");
                            System.Console.WriteLine("------------------!!! Important message begin: !!!------------------");
                            System.Console.WriteLine("WARN: torneTec Setup will ignore required reboots before or after installing torneTec products.");
                            System.Console.WriteLine("------------------!!! Important message end. !!!--------------------");
                        }
                    }
                    else if (CmdLineOptions.ClOptions.IgnorePendingReboot)
                    {
                        Log.Logger.Info("Reboot cancelled by commandline option --ignorependingreboot.");
                        Log.Logger.Warn("------------------!!! Important message begin: !!!------------------");
                        Log.Logger.Warn("torneTec Setup will ignore required reboots before or after installing torneTec products.");
                        Log.Logger.Warn("------------------!!! Important message end. !!!--------------------");
                        rebootNow = false;
                    }
                    else
                    {
                        // The reboot prompt. OK returns true so Main starts the reboot; any other
                        // answer only logs that a restart is still required.
                        DialogResult ret = UserInterface.MessageBoxes.Bootstrapper_AskForReboot();

                        // action required the reboot, and the user pressed ok -> return true
                        if (DialogResult.OK == ret)
                        {
                            Log.Logger.Trace("User allowed the reboot.");
                            rebootNow = true;
                        }
                        else
                        {
                            Log.Logger.Info("User cancelled the reboot.");
                            Log.Logger.Warn("---------------!!! Important message begin: !!!------------------");
                            Log.Logger.Warn("Your computer needs to be restarted. Reboot your system before continuing.");
                            Log.Logger.Warn("---------------!!! Important message end. !!!--------------------");
                        }
                    }
                }
            }
            else
            {
                Log.Logger.Info("No Reboot required");
            }
            return rebootNow;
        }

        /// <summary>
        /// Reads the MSI files and returns all installed instances of the main product.
        /// Note that this can return a list of several installed instances.
        /// </summary>
        internal static List<ArpMainEntry> CheckIfProductIsAlreadyInstalled()
        {
            Log.Logger.Info("Read the MSI files to get the MainProduct code and check if the product is already installed.");

            UserInterface.BackgroundWindow.SetProgressBarActivity(Resources.BackgroundWindow_Activity_Initializing);
            try
            {
                // Fills Globals from the MSI files in the search folder. Any failure sets
                // PreMsiErrorLevel_3 to -100 and is thrown again as an InvalidOperationException
                // for the caller to handle.
                ExtractMsiFileInfoToGlobals();
            }
            catch (Exception e)
            {
                Log.Logger.Fatal("The info from the MSI files could no be read. Exception: \"{0}\".", e.Message);
                Log.Logger.Fatal("Stack trace: {0}", Log.FullStackTrace(e));
                ErrorState.PreMsiErrorLevel_3 = -100;
                throw new InvalidOperationException("The info from the MSI files could no be read.", e);
            }

            // Get the product code of the internal MSI of the original installation of the product.
            string mainProductCode = Globals.Properties.GetProperty("MAINPRODUCTCODE");
            // MAINPRODUCTCODE is expected in Globals after the MSI files were read; without it the
            // installed instances cannot be looked up, so the method throws.
            if (string.IsNullOrEmpty(mainProductCode))
            {
                ErrorState.PreMsiErrorLevel_3 = -100;

                Log.Logger.Fatal(Resources.Msg_Error_ReadInstallationData1);
                Log.Logger.Fatal("MainProductCode property not found or invalid.");
                if ((CmdLineOptions.ClOptions.NoGui == false) && (CmdLineOptions.ClOptions.Cascaded == false))
                {
                    System.Windows.Forms.MessageBox.Show(torneTec.SetupGen.Bootstrapper.UserInterface.BackgroundWindow.backgroundForm, Resources.Msg_Error_ReadInstallationData1, Resources.Title_TornetecSetup, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                throw new InvalidOperationException("MainProductCode property not found or invalid.");
            }

            // Check, if the product is already installed
            InstanceStore.InstalledInstances = ArpMainEntry.GetAllInstalledInstances(mainProductCode);
            return InstanceStore.InstalledInstances;
        }

        /// <summary>
        /// Works like CheckIfProductIsAlreadyInstalled, but derives the main product code from the
        /// code it is given instead of reading MAINPRODUCTCODE from Globals. It still reads the MSI
        /// files first, and keeps the instance list in InstanceStore.
        /// </summary>
        internal static List<ArpMainEntry> CheckIfProductIsAlreadyInstalledEx(string paramMainProductCode)
        {
            Log.Logger.Info("Read the MSI files to get the MainProduct code and check if the product is already installed.");

            UserInterface.BackgroundWindow.SetProgressBarActivity(Resources.BackgroundWindow_Activity_Initializing);
            try
            {
                ExtractMsiFileInfoToGlobals();
            }
            catch (Exception e)
            {
                Log.Logger.Fatal("The info from the MSI files could no be read. Exception: \"{0}\".", e.Message);
                Log.Logger.Fatal("Stack trace: {0}", Log.FullStackTrace(e));
                ErrorState.PreMsiErrorLevel_3 = -100;
                throw new InvalidOperationException("The info from the MSI files could no be read.", e);
            }

            // Derive the main product code from the given product code.
            string mainProductCode = paramMainProductCode.Substring(0, paramMainProductCode.Length - 2);
            mainProductCode += "0}";
            if (string.IsNullOrEmpty(mainProductCode))
            {
                ErrorState.PreMsiErrorLevel_3 = -100;

                Log.Logger.Fatal(Resources.Msg_Error_ReadInstallationData1);
                Log.Logger.Fatal("MainProductCode property not found or invalid.");
                if ((CmdLineOptions.ClOptions.NoGui == false) && (CmdLineOptions.ClOptions.Cascaded == false))
                {
                    System.Windows.Forms.MessageBox.Show(torneTec.SetupGen.Bootstrapper.UserInterface.BackgroundWindow.backgroundForm, Resources.Msg_Error_ReadInstallationData1, Resources.Title_TornetecSetup, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                throw new InvalidOperationException("MainProductCode property not found or invalid.");
            }

            // Check, if the product is already installed
            InstanceStore.InstalledInstances = ArpMainEntry.GetAllInstalledInstances(mainProductCode);

            // The count logged here is what DoModifyRepairOrUninstall uses to decide
            // NOTLASTINSTANCE.
            Log.Logger.Trace("InstalledInsatnces: {0}", InstanceStore.InstalledInstances.Count);

            return InstanceStore.InstalledInstances;
        }

        /// <summary>
        /// Resolves the MSI search path and initializes Globals from the MSI files in it. A failure
        /// sets PreMsiErrorLevel_3 to -100, shows a message box when interactive, and is thrown
        /// again with its original stack trace.
        /// </summary>
        internal static void ExtractMsiFileInfoToGlobals()
        {
            try
            {
                // initialize global properties
                String msiSearchPath = ConstructMsiSearchPath();
                // ConstructMsiSearchPath has already written the path to the MsiSearchPath
                // property, so the files read here and later property lookups use the same folder.
                Globals.InitFromMsiFiles(msiSearchPath);
            }
            catch (Exception exception)
            {
                ErrorState.PreMsiErrorLevel_3 = -100;

                Log.Logger.Fatal("Reading information from the MSI files failed: exception \"{0}\"", exception.Message);
                Log.Logger.Fatal("Stack trace: {0}", Log.FullStackTrace(exception));
                if ((CmdLineOptions.ClOptions.NoGui == false) && (CmdLineOptions.ClOptions.Cascaded == false))
                {
                    System.Windows.Forms.MessageBox.Show(torneTec.SetupGen.Bootstrapper.UserInterface.BackgroundWindow.backgroundForm, Resources.Msg_MsiNotFound, Resources.Title_TornetecSetup, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }

                throw;
            }
        }

        /// <summary>
        /// Returns false, after showing a message box, when the process lacks administrator or
        /// system-operator rights or Windows Installer is older than 4.5; Main then exits with -2.
        /// </summary>
        static bool CheckPreconditions()
        {
            // Check, if admin permissions are available. Abort, if not.
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(identity);
            SecurityIdentifier adminSid = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
            SecurityIdentifier systemOperatorsSid = new SecurityIdentifier(WellKnownSidType.BuiltinSystemOperatorsSid, null);
            // With UAC, a non-elevated administrator's token has the Administrators group
            // disabled, so IsInRole returns false and the setup must be started elevated.
            if (principal.IsInRole(WindowsBuiltInRole.Administrator) == false && principal.IsInRole(WindowsBuiltInRole.SystemOperator) == false)
            {
                UserInterface.MessageBoxes.Bootstrapper_CheckPreconditions_NotAdminError();
                return false;
            }

            // Check, if Windows Installer 4.5 is installed. Otherwise abort.
            MsiVersion msiVersion = Msi.GetMsiVersion();
            // Examples: version 4.0 fails on the minor check, 4.5 passes, and any major version 5
            // or higher passes.
            if (msiVersion.MajorVersion < 4 || (msiVersion.MajorVersion == 4 && msiVersion.MinorVersion < 5))
            {
                Log.Logger.Error("Found MSI version \"{0}\". At least version 4.5 is required.", msiVersion.ToString());
                UserInterface.MessageBoxes.Bootstrapper_CheckPreconditions_NotMsi45Error();

                return false;
            }

            return true;
        }

        /// <summary>
        /// Sets the property MsiSearchPath with the relevant value, which is retrieved from
        /// 1. command line argument --msipath )
        /// 2. the default property global search path
        /// </summary>
        private static String ConstructMsiSearchPath()
        {
            Log.Logger.Trace("Determining the msi search path:");

            // Determine which is the used search path.
            String msiSearchPath = String.Empty;

            try
            {
                // The --msipath option takes precedence; it is used exactly as given, while the
                // property values below get a trailing separator added.
                if (!String.IsNullOrEmpty(CmdLineOptions.ClOptions.MsiSearchPath))
                {
                    msiSearchPath = CmdLineOptions.ClOptions.MsiSearchPath;
                    Log.Logger.Trace("Using MsiSearchPath from the command line: \"{0}\".", msiSearchPath);
                }
                else if (Globals.Properties.Contains("MsiSearchPath") || Globals.Properties.Contains("SearchPath"))
                {
                    // MsiSearchPath is preferred over SearchPath when both properties exist.
                    msiSearchPath = Globals.Properties.GetProperty(Globals.Properties.Contains("MsiSearchPath") ? "MsiSearchPath" : "SearchPath");
                    msiSearchPath = Filesystem.EndWithPathSeperator(msiSearchPath);
                    Log.Logger.Trace("Using search path from the global property \"{0}\": \"{1}\".", "MsiSearchPath", msiSearchPath);
                }
            }
            catch (Exception)
            {
                // do not set msiSearchPath
            }

            // The result, possibly empty, is always written back, so later reads of the
            // MsiSearchPath property see the same value as the one returned.
            Globals.Properties.AddProperty("MsiSearchPath", msiSearchPath);
            Globals.Properties.AddProperty("MsiSearchPath", msiSearchPath);
            Log.Logger.Trace("Final msi search path: \"{0}\".", msiSearchPath);
            return msiSearchPath;
        }

        /// <summary>
        /// Runs a maintenance operation on an installed product; the mode flags in Globals
        /// (_BsModify, _BsRepair or _BsUninstall) decide which. It loads the saved settings, runs
        /// pre-MSI actions, waits for other MSI operations, runs the MSI operation, and handles
        /// license files. After the post-MSI actions it either saves the settings again or, after
        /// an uninstall, removes the registry entries, license files and folders. DoInstall also
        /// calls it with the product code when its post-MSI actions fail.
        /// </summary>
        private static void DoModifyRepairOrUninstall(string mainProductCode)
        {
            Globals.Properties.AddDefaultProperty("_BsSkipSetupByUser", "0");

            UserInterface.BackgroundWindow.SetProgressBarActivity(Resources.BackgroundWindow_Activity_Initializing);

            Log.Logger.Info("Starting maintenance setup \"{0}\".", mainProductCode);

            // directory of the temporary copy of the bootstrapper used during uninstall
            string newTempBootstrapperDirFullName = string.Empty;

            // The global settings were saved by the bootstrapper of the previous installation.
            // Restore and recreate them.
            try
            {
                // Clearing the flag makes LoadGlobalSettings rebuild the stores from the settings
                // saved by the earlier installation of this product code.
                Globals.GlobalsInitialized = false;

                Globals.LoadGlobalSettings(mainProductCode);

                Log.Logger.Trace("MAINTENANCE: Overriding Proprties with the CommandLine Proprties:");

                // Overwrite existing values with command line properties
                Globals.Properties.AddProperties(CmdLineOptions.ClOptions.Properties); // overwrites existing values!

                // In a cascaded run, the search paths from the command line replace the saved
                // ones, because the packages are read from the location the parent passed in.
                if (CmdLineOptions.ClOptions.Cascaded)
                {
                    string tempmsisearchpath = CmdLineOptions.ClOptions.MsiSearchPath;
                    if (!string.IsNullOrEmpty(tempmsisearchpath))
                    {
                        Globals.Properties.AddProperty("MsiSearchPath", tempmsisearchpath);
                    }

                    string tempsearchpath = CmdLineOptions.ClOptions.SearchPath;
                    if (!string.IsNullOrEmpty(tempsearchpath))
                    {
                        Globals.Properties.AddProperty("SearchPath", tempsearchpath);
                    }
                }

                // Records the folder of the running executable; the SetupInfo.xml lookup below
                // uses it when no install is in progress.
                Globals.Properties.AddProperty("RunningBootstrapperPath", Application.StartupPath);

                // Initialize the MATLAB commands
                Globals.CreateMatlabStore();
            }
            catch (Exception e)
            {
                // The failure is thrown again after logging, so it leaves through BootstrapperMain
                // and reaches Main's catch, which ends the run with -9.
                ErrorState.PreMsiErrorLevel_3 = -100; // skip the MSI CAs

                Log.Logger.Fatal("Error reading the saved setup status for product \"{0}\": exception \"{1}\"", mainProductCode, e.Message);
                Log.Logger.Fatal("Stack trace: {0}", Log.FullStackTrace(e));

                if ((CmdLineOptions.ClOptions.NoGui == false) && (CmdLineOptions.ClOptions.Cascaded == false))
                {
                    System.Windows.Forms.MessageBox.Show(torneTec.SetupGen.Bootstrapper.UserInterface.BackgroundWindow.backgroundForm, torneTec.SetupGen.Bootstrapper.UserInterface.Forms.Resources.Resources.Msg_Error_Reading_SavedSetupStatus, torneTec.SetupGen.Bootstrapper.UserInterface.Forms.Resources.Resources.Title_TornetecSetup, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                throw;
            }

            string displayName = String.Empty;
            String cleanSetupInfoFullName = String.Empty;

            // When the install flag is set, as on the rollback call from DoInstall, SetupInfo.xml
            // is read from the --msipath folder. Otherwise it is read from the running
            // bootstrapper's folder, where DoInstall copied it.
            if ("1" == DataStores.Globals.Properties.GetProperty("_BsInstall"))
            {
                cleanSetupInfoFullName = Filesystem.EndWithPathSeperator(CmdLineOptions.ClOptions.MsiSearchPath) + "SetupInfo.xml";
            }
            else
            {
                cleanSetupInfoFullName = Filesystem.EndWithPathSeperator(Globals.Properties.GetProperty("RunningBootstrapperPath")) + "SetupInfo.xml";
            }

            // Get the name of the product version that is going to be modified, repaired or uninstalled.
            try
            {
                displayName = DataStores.Helpers.GetAttributeInfoFromXML(cleanSetupInfoFullName, "DisplayName");
            }
            catch (Exception e)
            {
                Log.Logger.Warn("Failed to get DisplayName from SetupInfo.xml. Exception: \"{0}\".", e.Message);
            }

            // SetupKind to differentiate the bootstrapper calls
            DataStores.Globals.Properties.AddProperty("_BsSetupKind", "Product");
            String setupKind = String.Empty;
            try
            {
                setupKind = DataStores.Helpers.GetAttributeInfoFromXML(cleanSetupInfoFullName, "SetupKind");
                if (!String.IsNullOrEmpty(setupKind))
                {
                    DataStores.Globals.Properties.AddProperty("_BsSetupKind", setupKind);
                }
            }
            catch (Exception e)
            {
                Log.Logger.Warn("Failed to get SetupKind from SetupInfo.xml. Exception: \"{0}\".", e.Message);
            }

            // The display name from SetupInfo.xml wins; the name from the MSI info store is the
            // fallback.
            if (!String.IsNullOrEmpty(displayName))
            {
                UserInterface.BackgroundWindow.SetLblDisplayname(displayName);
            }
            else if (Globals.InfoStore.Info.TryGetValue("DisplayName", out displayName) && displayName != null)
            {
                UserInterface.BackgroundWindow.SetLblDisplayname(displayName);
            }

            String subtitle = DataStores.Helpers.GetAttributeInfoFromXML(cleanSetupInfoFullName, "Subtitle");
            if (!String.IsNullOrEmpty(subtitle))
            {
                UserInterface.BackgroundWindow.SetLblSubtitle(subtitle);
            }
            else if (Globals.InfoStore.Info.TryGetValue("Subtitle", out subtitle) && displayName != null)
            {
                // No subtitle is available here, the display name is shown instead.
                UserInterface.BackgroundWindow.SetLblSubtitle(displayName);
            }

            // NOTLASTINSTANCE starts as "0" and becomes "1" when more than one instance shares the
            // main product code, so the packages can tell whether other instances remain.
            Globals.Properties.AddProperty("NOTLASTINSTANCE", "0");
            List<ArpMainEntry> installedInstances = CheckIfProductIsAlreadyInstalledEx(mainProductCode);
            if (installedInstances.Count > 1)
            {
                Globals.Properties.AddProperty("NOTLASTINSTANCE", "1");
            }

            if ("1" == DataStores.Globals.Properties.GetProperty("_BsUninstall"))
            {
                // For an uninstall, every feature's new selection state is set to uninstall before
                // the pre-MSI actions run.
                Globals.Features.changeNewSelectionStateToUninstall();
            }


            // The progress bar gets one tick per pre-MSI action, installer file and post-MSI
            // action, plus two. For example, 3 + 2 + 4 + 2 gives a maximum of 11, starting at
            // value 1.
            int ticks = Globals.Actions.PreMsiActions.Count + Globals.InstallerFiles.InstallerFiles.Count + Globals.Actions.PostMsiActions.Count + 2;
            UserInterface.BackgroundWindow.SetProgressBarMaximum(ticks);
            UserInterface.BackgroundWindow.SetProgressBarValue(1);
            UserInterface.BackgroundWindow.ShowProgressBar();
            UserInterface.BackgroundWindow.SetProgressBarActivity(Resources.BackgroundWindow_Activity_CollectingUserInput);

            // False means the user cancelled or a vital action failed; the setup counts as skipped
            // and nothing is changed on the system.
            bool doExecute = Globals.Actions.Execute(ActionExecutePoint.PreMsi);
            if (doExecute == false)
            {
                Log.Logger.Trace("The user has canceled the modify setup or an action flagged as vital failed.");
                Globals.Properties.AddDefaultProperty("_BsSkipSetupByUser", "1");
                return;
            }

            // temporarily save global settings
            if ("1" == DataStores.Globals.Properties.GetProperty("_BsUninstall"))
            {
                // The settings are moved aside before the uninstall, so that a failed uninstall
                // can restore them from the temp copy.
                Globals.MoveGlobalSettingsToTemp();
            }

            UserInterface.BackgroundWindow.SetProgressBarActivity(Resources.BackgroundWindow_Activity_WaitMSI);
            // If other MSI operations still run after the wait, an interactive user can retry the
            // wait as often as wanted or cancel. A silent or cascaded run returns at once. Both
            // ways leave the method without an MSI operation and without changing
            // _BsSkipSetupByUser.
            if (MsiInProgress.PollIsMsiInProgress(1, 60))
            {
                Log.Logger.Warn("An external MSI operation is still in progress. torneTec Setup has timed out.");

                if ((CmdLineOptions.ClOptions.NoGui == false) && (CmdLineOptions.ClOptions.Cascaded == false))
                {
                    bool msiOperationPending = true;
                    while (msiOperationPending)
                    {
                        DialogResult retryResult = System.Windows.Forms.MessageBox.Show(torneTec.SetupGen.Bootstrapper.UserInterface.BackgroundWindow.backgroundForm, Resources.Msg_Timeout_PendingMsiOperations, Resources.Title_TornetecSetup, MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning);
                        if (retryResult == DialogResult.Cancel)
                        {
                            Log.Logger.Info("User cancelled waiting for pending external MSI Operations dialog. torneTec Setup aborts now.");
                            return;
                        }
                        msiOperationPending = MsiInProgress.PollIsMsiInProgress(1, 60);
                    }
                }
                else
                {
                    Log.Logger.Error("An external MSI operation is still in progress. torneTec Setup can't continue.");
                    return;
                }
            }

            // Do Modify
            if ("1" == DataStores.Globals.Properties.GetProperty("_BsModify"))
            {
                UserInterface.BackgroundWindow.SetProgressBarActivity(Resources.BackgroundWindow_Activity_ModifyingInstalledComponents);

                try
                {
                    // Modify runs the feature install with an empty bootstrapper path. A failure
                    // sets -100 and is turned into a BootstrapperException, which reaches Main.
                    InstallSelectedFeatures("", "torneTec Setup Maintenance");
                }
                catch (Exception e)
                {
                    ErrorState.PreMsiErrorLevel_3 = -100; // skip the MSI CAs

                    Log.Logger.Error("Error modify the msi files, exception: \"{0}\".", e.Message);
                    Log.Logger.Fatal("Stack trace: {0}", Log.FullStackTrace(e));

                    throw new BootstrapperException("Error modify the msi files!");
                }
            }
            // Do Repair
            else if ("1" == DataStores.Globals.Properties.GetProperty("_BsRepair"))
            {
                UserInterface.BackgroundWindow.SetProgressBarActivity(Resources.BackgroundWindow_Activity_RepairingInstalledComponents);
                // A repair always reports itself as not leaving other instances, whatever the
                // instance count above gave.
                DataStores.Globals.Properties.AddProperty("NOTLASTINSTANCE", "0");

                string pathname = Globals.Properties.GetProperty("MsiSearchPath");
                if (!String.IsNullOrEmpty(pathname))
                {
                    // The connection for the MSI search path is restored before the repair reads
                    // packages from it.
                    torneTec.SetupGen.Bootstrapper.DataStores.Helpers.RestoreConnectionForPath(pathname);
                }

                try
                {
                    // A failed repair sets -100 and is turned into a BootstrapperException, which
                    // reaches Main's catch.
                    DataStores.InstallerFileStore.RepairInstalledFeatures(mainProductCode, "torneTec Setup Repair");
                }
                catch (Exception e)
                {
                    ErrorState.PreMsiErrorLevel_3 = -100; // skip the MSI CAs

                    Log.Logger.Error("Error repairing the installed product, exception: \"{0}\".", e.Message);
                    Log.Logger.Fatal("Stack trace: {0}", Log.FullStackTrace(e));

                    throw new BootstrapperException("Error repairing the installed product!");
                }
            }
            // Do Uninstall
            else if ("1" == DataStores.Globals.Properties.GetProperty("_BsUninstall"))
            {
                // make a copy of the bootstrapper in case it stays inside the installation set dir
                string bootstrapperPathName = System.Windows.Forms.Application.ExecutablePath;
                FileInfo BootstrapperFile = new FileInfo(bootstrapperPathName);
                if (BootstrapperFile.Exists)
                {
                    Log.Logger.Trace("Make temporary copy of BootStrapper from: \"{0}\"", bootstrapperPathName);
                    // CreateCopyOfBootstrapperInTemp throws again when copying fails, so a failed
                    // copy ends the maintenance run before the uninstall starts.
                    newTempBootstrapperDirFullName = CreateCopyOfBootstrapperInTemp();
                    if (!String.IsNullOrEmpty(newTempBootstrapperDirFullName))
                    {
                        Log.Logger.Trace("Made temporary copy of BootStrapper to: \"{0}\"", newTempBootstrapperDirFullName);
                    }
                }
                else
                {
                    Log.Logger.Warn("Cannot create copy of BootStrapper: \"{0}\"", BootstrapperFile.ToString());
                }

                UserInterface.BackgroundWindow.SetProgressBarActivity(Resources.BackgroundWindow_Activity_Uninstalling);

                // The directories are collected before the uninstall because they are needed
                // afterwards to remove the path extension files.
                IList<String> listUninstPathDirectories = DataStores.Helpers.GetPatchInstallerUninstallDirectories();

                try
                {
                    // On failure the saved settings are restored from the temp copy made before
                    // the uninstall, and the temp copy of the bootstrapper is deleted. Then the
                    // error is thrown as a BootstrapperException.
                    DataStores.InstallerFileStore.Uninstall(mainProductCode, "torneTec Setup Uninstall");
                }
                catch (Exception e)
                {
                    ErrorState.PreMsiErrorLevel_3 = -100; // skip the MSI CAs

                    Log.Logger.Fatal("Error uninstalling the msi files. Exception: \"{0}\".", e.Message);
                    Log.Logger.Fatal("Stack trace: {0}", Log.FullStackTrace(e));

                    Globals.RestoreGlobalSettingsFromTemp();

                    // should work, if we copied some files above
                    if (String.IsNullOrEmpty(newTempBootstrapperDirFullName) == false && newTempBootstrapperDirFullName.Contains("dSPACEtemp"))
                    {
                        Log.Logger.Warn("Uninstall failed! Delete temporary copy of BootStrapper: \"{0}\"", newTempBootstrapperDirFullName);
                        try
                        {
                            DirectoryInfo tempBootstrapperDir = new DirectoryInfo(newTempBootstrapperDirFullName);
                            Filesystem.DeleteDirectoryRecursive(tempBootstrapperDir);
                        }
                        catch (Exception)
                        {
                            Log.Logger.Warn("Failed to delete temporary copy of BootStrapper: \"{0}\"", newTempBootstrapperDirFullName);
                        }
                    }
                    throw new BootstrapperException("Error uninstalling the msi files.");
                }

                // remove path extension pending local files.
                DataStores.Helpers.RemovePathInstallerFiles(listUninstPathDirectories);
            }

            #region License files
            // The per-product data folder is CommonAppDataFolder, a fixed vendor folder and the
            // clean main product code. CommonAppDataFolder is joined without a separator, so its
            // value is expected to end with one.
            String cleanMainProductCode = DataStores.Globals.Properties.GetProperty("CLEANMAINPRODUCTCODE");

            String exactLicenseDat = DataStores.Globals.Properties.GetProperty("CommonAppDataFolder") + "torneTec"
              + @"\" + cleanMainProductCode;

            String setuptargetlicdirstring = DataStores.Globals.Properties.GetProperty("_BsTemp_LicenseDir");
            // License files are handled when a temporary license folder was recorded, the run is
            // not a repair, and the license file step was not skipped.
            if (!String.IsNullOrEmpty(setuptargetlicdirstring)
                && (DataStores.Globals.Properties.GetProperty("_BsRepair") != "1")
                && DataStores.Globals.Properties.GetProperty("LICENSEFILE_SKIPPED") != "1")
            {
                String setuptargetlicdirinfostring = Filesystem.EndWithPathSeperator(setuptargetlicdirstring);
                String licenceDatSource = setuptargetlicdirinfostring + "License.dsp";
                String licDatDest = String.Empty;
                String siteInsideLicFileDest = string.Empty;

                FileInfo licdatdatasoirceinfo;
                try
                {
                    // The FileInfo constructor does not require the file to exist; null here only
                    // means the path itself was rejected.
                    licdatdatasoirceinfo = new FileInfo(licenceDatSource);
                }
                catch (Exception e)
                {
                    Log.Logger.Trace("No LicenseFile!\n{0}", e.Message);
                    licdatdatasoirceinfo = null;
                }
                if (licdatdatasoirceinfo != null)
                {
                    licDatDest = exactLicenseDat;

                    siteInsideLicFileDest = Path.Combine(licDatDest, "License.dsp");
                    try
                    {
                        // Merges the License.dsp from the temporary folder into the one in the
                        // per-product data folder; a failure sets -100 but the run goes on.
                        DataStores.Helpers.UpdateLicenseFile(licdatdatasoirceinfo.FullName, siteInsideLicFileDest);
                        Log.Logger.Trace("LicenseFile merged from \"{0}\" to \"{1}\"", licdatdatasoirceinfo.FullName, siteInsideLicFileDest);
                    }
                    catch (Exception e)
                    {
                        ErrorState.PreMsiErrorLevel_3 = -100; // skip the MSI CAs

                        Log.Logger.Fatal("Failed to merge \"{0}\" to \"{1}\". Reason: \"{2}\"", licdatdatasoirceinfo.FullName, siteInsideLicFileDest, e.Message);
                        torneTec.SetupGen.Helpers.Logging.Log.FullStackTrace(e);
                    }
                }
                else
                {
                    ErrorState.PreMsiErrorLevel_3 = -100; // skip the MSI CAs

                    Log.Logger.Fatal("Failed to copy \"{0}\". File does not exist.");
                }

                // save the license dsp file to the local license storage
                if (System.IO.File.Exists(exactLicenseDat + "\\license.dsp"))
                {
                    try
                    {
                        RegistryManipulator.CreateLocalLicenseStorage();
                    }
                    catch (RegistryManipulatorException ex)
                    {
                        Log.Logger.Error(ex.Message);
                        torneTec.SetupGen.Helpers.Logging.Log.FullStackTrace(ex);
                    }
                }

                // ... and the license data if required
                String licserverdogrequired = Globals.Properties.GetProperty("_BsLicServDlg");
                // When the license server flag is "1", License.dat in the data folder is created
                // empty if missing or made writable if present, then filled by
                // UpdateLicenseDatFile. A false result sets PostMsiErrorLevel_7 to -1000000, which
                // dominates the exit code.
                if ("1" == licserverdogrequired)
                {
                    // create always; apply content later
                    String licdatasourceinfostring = setuptargetlicdirinfostring + "License.dat";
                    FileInfo licdatdatasoirceinfo2;
                    try
                    {
                        licdatdatasoirceinfo2 = new FileInfo(licdatasourceinfostring);
                    }
                    catch (Exception e)
                    {
                        Log.Logger.Trace("No LicenseServerFile!\n{0}", e.Message);
                        licdatdatasoirceinfo2 = null;
                    }

                    if (licdatdatasoirceinfo2 != null)
                    {
                        licDatDest = exactLicenseDat;
                        String licDatDestFileName = Filesystem.EndWithPathSeperator(licDatDest) + "License.dat";

                        try
                        {
                            FileInfo licdatdatdestinfo = new FileInfo(licDatDestFileName);
                            if (licdatdatdestinfo.Exists)
                            {
                                licdatdatdestinfo.IsReadOnly = false;
                                Log.Logger.Info("Licsnse.dat file exists: {0}", licdatdatdestinfo.ToString());
                            }
                            else
                            {
                                FileStream fs = licdatdatdestinfo.Create();
                                fs.Close();
                                Log.Logger.Info("Licsnse.dat file created: {0}", licdatdatdestinfo.ToString());
                            }

                            FileInfo targetDirTemp = new FileInfo(licDatDestFileName);
                            if (DataStores.Helpers.UpdateLicenseDatFile(targetDirTemp) == true)
                            {
                                Log.Logger.Info("Licsnse.dat file updated: {0}", targetDirTemp.ToString());
                            }
                            else
                            {
                                ErrorState.PostMsiErrorLevel_7 = -1000000; //  this block is executed post msi before the license actions
                                Log.Logger.Error("Licsnse.dat file update FAILED: {0}", targetDirTemp.ToString());
                            }
                        }
                        catch (Exception e)
                        {
                            ErrorState.PreMsiErrorLevel_3 = -100; // skip the MSI CAs

                            Log.Logger.Fatal("Failed to create \"{0}\" to \"{1}\". Exception: \"{2}\"", licdatdatasoirceinfo2.FullName, licDatDestFileName, e.Message);
                            torneTec.SetupGen.Helpers.Logging.Log.FullStackTrace(e);
                        }
                    }
                    else
                    {
                        ErrorState.PreMsiErrorLevel_3 = -100; // skip the MSI CAs

                        Log.Logger.Fatal("Failed to create \"license.dat\". File does not exist.");
                    }
                }
            }
            #endregion

            UserInterface.BackgroundWindow.SetProgressBarActivity(Resources.BackgroundWindow_Activity_PostMsiActions);
            // Post-MSI actions run after the MSI operation and the license step; false marks the
            // setup as skipped and ends the method before any settings are saved or removed.
            doExecute = Globals.Actions.Execute(ActionExecutePoint.PostMsi);
            if (doExecute == false)
            {
                Log.Logger.Trace("The user has canceled the maintenance setup or an action flagged as vital failed.");
                Globals.Properties.AddDefaultProperty("_BsSkipSetupByUser", "1");
                return;
            }

            // ReplaceVariables expands the bracketed tokens into the installed bootstrapper
            // folder, the same pattern DoInstall stores as InstalledBootstrapperPath.
            string programFiles = DataStores.VariablePattern.ReplaceVariables("[%CommonProgramFiles]\\torneTec\\Setup\\[MAINPRODUCTCODE]\\Bootstrapper\\");

            // After a modify or repair, the settings are saved, the local license storage is
            // refreshed, and the installation set is registered again. Registry errors are only
            // logged.
            if ("1" != DataStores.Globals.Properties.GetProperty("_BsUninstall"))
            {
                // after the post msi actions always save the current settings
                Globals.SaveGlobalSettings();

                if (System.IO.File.Exists(exactLicenseDat + "\\license.dsp"))
                {
                    try
                    {
                        RegistryManipulator.CreateLocalLicenseStorage();
                    }
                    catch (RegistryManipulatorException ex)
                    {
                        Log.Logger.Error(ex.Message);
                    }
                }

                try
                {
                    RegistryManipulator.CreateInstallationSetRegistryInfo();
                }
                catch (RegistryManipulatorException rex)
                {
                    Log.Logger.Error(rex.Message);
                    Log.FullStackTrace(rex);
                }
            }
            // final clear-up after uninstall: remove the installation set registry info,
            // otherwise the product still remains in Windows Add Remove Programs
            else if ("1" == DataStores.Globals.Properties.GetProperty("_BsUninstall"))
            {
                try
                {
                    // After an uninstall, the license map and the installation set registry info
                    // are removed; a failure sets PostMsiErrorLevel_7 to -1000000.
                    RegistryManipulator.RemoveLicenseMap();
                    RegistryManipulator.RemoveInstallationSetRegistryInfo();
                }
                catch (RegistryManipulatorException re)
                {
                    Log.Logger.Error("Error during cleaning up: {0}", re.Message);
                    ErrorState.PostMsiErrorLevel_7 = -1000000;
                }

                // clean up the license files
                if (setuptargetlicdirstring != null && ("" != setuptargetlicdirstring))
                {
                    // The temporary license folder value may hold bracketed variables, so it is
                    // expanded before the runtime License.dat inside it is located.
                    string licenseDirName = Filesystem.EndWithPathSeperator(torneTec.SetupGen.Bootstrapper.DataStores.VariablePattern.ReplaceVariables(setuptargetlicdirstring));
                    string licDatDest = exactLicenseDat;

                    string licDatDestFileName = Filesystem.EndWithPathSeperator(licDatDest) + "License.dsp";
                    try
                    {
                        // License.dsp is deleted from the per-product data folder; a failure sets
                        // -100 and is logged, and the cleanup goes on.
                        FileInfo licdatInstallSetLicFileInfo = new FileInfo(licDatDestFileName);
                        if (licdatInstallSetLicFileInfo.Exists)
                        {
                            licdatInstallSetLicFileInfo.Delete();
                            Log.Logger.Trace("LicenseFile \"{0}\" deleted.", licdatInstallSetLicFileInfo.FullName);
                        }                        
                    }
                    catch (Exception e)
                    {
                        ErrorState.PreMsiErrorLevel_3 = -100; // skip the MSI CAs
                        Log.Logger.Fatal("Failed to delete \"{0}\". Exception: \"{1}\"", licDatDestFileName, e.Message);
                        torneTec.SetupGen.Helpers.Logging.Log.FullStackTrace(e);
                    }

                    string licDatDest2 = licenseDirName + "License.dat";
                    if (licenseDirName != null && ("" != licenseDirName))
                    {
                        FileInfo licdatInstallSetRuntimeFileInfo;
                        try
                        {
                            licdatInstallSetRuntimeFileInfo = new FileInfo(licDatDest2);
                        }
                        catch (Exception e)
                        {
                            Log.Logger.Trace("No LicenseServerFile!\n{0}", e.Message);
                            licdatInstallSetRuntimeFileInfo = null;
                        }
                        if (licdatInstallSetRuntimeFileInfo != null)
                        {
                            if (licdatInstallSetRuntimeFileInfo.Exists)
                            {
                                licdatInstallSetRuntimeFileInfo.Delete();
                            }
                        }
                        else
                        {
                            Log.Logger.Warn("Failed to delete \"{0}\".", licDatDest2);
                        }
                    }
                }

                // clear-up the complete installation set
                String instSetDir = Globals.Properties.GetProperty("DSTARGETDIR");
                // The installation folder from DSTARGETDIR is removed without asking only with
                // --deletefolder, --uninstall and --nogui together. An interactive run asks first,
                // and in all other cases files are left and a warning is logged.
                if (Directory.Exists(instSetDir))
                {
                    if (CmdLineOptions.ClOptions.Deletefolder && CmdLineOptions.ClOptions.Uninstall.Length > 0 && CmdLineOptions.ClOptions.NoGui)
                    {
                        Log.Logger.Trace("CmdLine option --deletefolder was given: Deleting Installation dierectory.");
                        try
                        {
                            DirectoryInfo dirinst = new DirectoryInfo(instSetDir);
                            Filesystem.DeleteDirectoryRecursive(dirinst);
                        }
                        catch (Exception)
                        {
                            Log.Logger.Warn("There may be files left in \"{0}\". Remove this directory manually.", instSetDir);
                        }
                    }
                    else if ((CmdLineOptions.ClOptions.NoGui == false) && (CmdLineOptions.ClOptions.Cascaded == false))
                    {
                        Log.Logger.Trace("Asking user for deleting entire installation directory.");
                        DialogResult dlgDelInstDir = System.Windows.Forms.MessageBox.Show(torneTec.SetupGen.Bootstrapper.UserInterface.BackgroundWindow.backgroundForm, string.Format(torneTec.SetupGen.Bootstrapper.UserInterface.Forms.Resources.Resources.Msg_Ask_Delete_InstallDir, instSetDir), torneTec.SetupGen.Bootstrapper.UserInterface.Forms.Resources.Resources.Title_TornetecSetup, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                        if (dlgDelInstDir == DialogResult.Yes)
                        {
                            Log.Logger.Trace("User confirmed (yes) deleting entire installation directory");
                            // wait a second, sometimes the uninstallation is not finished yet
                            try
                            {
                                // Waiting a second gives the uninstall time to release its files
                                // before the recursive delete.
                                System.Threading.Thread.Sleep(1000);
                                DirectoryInfo dirinst = new DirectoryInfo(instSetDir);
                                Filesystem.DeleteDirectoryRecursive(dirinst);
                            }
                            catch (Exception)
                            {
                                Log.Logger.Warn("There may be files left in \"{0}\". Remove this directory manually.", instSetDir);
                            }
                        }
                        else
                        {
                            Log.Logger.Warn("There may be files left in \"{0}\". Remove this directory manually.", instSetDir);
                        }
                    }
                    else
                    {
                        Log.Logger.Warn("There may be files left in \"{0}\". Remove this directory manually.", instSetDir);
                    }
                }

                // clean up temporary registries, here we're sure, that everything went allright
                DataStores.Globals.DeleteTemporaryGlobalSettings();

                // clean up the tools directory of the product
                String toolspath = Globals.Properties.GetProperty("DSTOOLSDIR");
                if (!String.IsNullOrEmpty(toolspath))
                {
                    String normalizedPathName = torneTec.SetupGen.Bootstrapper.DataStores.VariablePattern.ReplaceVariables(toolspath);
                    // The tools folder is deleted only when its expanded path contains the main
                    // product code, which limits the delete to a product-specific folder.
                    if (Directory.Exists(normalizedPathName) && normalizedPathName.Contains(mainProductCode))
                    {
                        DirectoryInfo delInstLIb = new DirectoryInfo(normalizedPathName);
                        Log.Logger.Trace("Deleting directory <{0}>", normalizedPathName);
                        try
                        {
                            Filesystem.DeleteDirectory(delInstLIb);
                        }
                        catch (Exception e)
                        {
                            Log.Logger.Warn(string.Format("Deleting directory <{0}> failed! Reason: {1}", normalizedPathName, e.Message));
                        }
                    }
                }

                if (Directory.Exists(programFiles))
                {
                    // Clears the installed bootstrapper folder computed above.
                    DataStores.Helpers.ClearUpBSDir(programFiles);
                }

                #region Clean-Up Files and Directories related to setups in ProgramData

                if (Directory.Exists(exactLicenseDat))
                {
                    // Clears the per-product data folder that held the license files.
                    DataStores.Helpers.ClearUpInitialConfigDir(exactLicenseDat);
                }
                #endregion

                // clean up temporary copy of Bootstrapper
                if (String.IsNullOrEmpty(newTempBootstrapperDirFullName) == false && newTempBootstrapperDirFullName.Contains("dSPACEtemp"))
                {
                    Log.Logger.Trace("Delete temporary copy of BootStrapper: \"{0}\"", newTempBootstrapperDirFullName);
                    try
                    {
                        DirectoryInfo tempBootstrapperDir = new DirectoryInfo(newTempBootstrapperDirFullName);
                        Filesystem.DeleteDirectoryRecursive(tempBootstrapperDir);
                    }
                    catch (Exception)
                    {
                        Log.Logger.Warn("Failed to delete temporary copy of BootStrapper: \"{0}\"", newTempBootstrapperDirFullName);
                    }
                }
            }
            // recalculate ticks in case new actions were loaded by extension points
            ticks = Globals.Actions.PreMsiActions.Count + Globals.InstallerFiles.InstallerFiles.Count + Globals.Actions.PostMsiActions.Count + 2;
            UserInterface.BackgroundWindow.SetProgressBarMaximum(ticks);

            // save the settings again if modify, after uninstall the settings are "free" of the product
            if ("1" == DataStores.Globals.Properties.GetProperty("_BsModify"))
            {
                // A modify saves its settings a second time. After an uninstall nothing is saved,
                // so no settings remain for the product.
                Globals.SaveGlobalSettings();
            }

            // These two increments fill the two extra ticks counted in the maximum.
            UserInterface.BackgroundWindow.ProgressBarIncrement(1);
            UserInterface.BackgroundWindow.ProgressBarIncrement(1);

            UserInterface.BackgroundWindow.SetProgressBarActivity(Resources.BackgroundWindow_Activity_Finishing);
            Log.Logger.Trace("Finished maintenance setup.");
        } // * end DoModifyRepairOrUninstall

        /// <summary>
        /// Installs the product from the MSI files in the search folder. It fills Globals from the
        /// packages, applies command-line properties and the --load file, and runs pre-MSI actions.
        /// It then waits for other MSI operations, installs the selected features and saves
        /// settings, then handles the license files. Failing post-MSI actions mark the setup as
        /// skipped and call DoModifyRepairOrUninstall with the main product code. Otherwise it
        /// registers the installation set, creates the help shortcut, and copies SetupInfo.xml and
        /// programs.txt next to the installed bootstrapper for later maintenance runs.
        /// </summary>
        static private void DoInstall()
        {
            Globals.Properties.AddDefaultProperty("_BsSkipSetupByUser", "0");

            UserInterface.BackgroundWindow.SetProgressBarActivity(Resources.BackgroundWindow_Activity_Initializing);

            String displayName = String.Empty;

            Log.Logger.Trace("Starting install");
            try
            {
                // A failure sets -100 and is thrown as an InvalidOperationException.
                // BootstrapperMain does not catch it around its DoInstall calls, so it reaches
                // Main, which exits with -9.
                ExtractMsiFileInfoToGlobals();
            }
            catch (Exception e)
            {
                ErrorState.PreMsiErrorLevel_3 = -100; // skip the MSI CAs

                Log.Logger.Fatal("The info from the MSI files could no be read. Exception: \"{0}\".", e.Message);
                Log.Logger.Fatal("Stack trace: {0}", Log.FullStackTrace(e));
                throw new InvalidOperationException("The info from the MSI files could no be read.", e);
            }

            // Only the install flag is left set, so Main and the later steps treat this run as an
            // install.
            Globals.Properties.AddProperty("_BsInstall", "1");
            Globals.Properties.DeleteProperty("_BsModify");
            Globals.Properties.DeleteProperty("_BsRepair");
            Globals.Properties.DeleteProperty("_BsUninstall");
            Globals.Properties.AddProperty("_BsSavedTreeState", "0");

            // The installed bootstrapper folder is stored as a property; the end of this method
            // copies SetupInfo.xml and programs.txt into it.
            Globals.Properties.AddProperty("InstalledBootstrapperPath", DataStores.VariablePattern.ReplaceVariables("[%CommonProgramFiles]\\torneTec\\Setup\\[MAINPRODUCTCODE]\\Bootstrapper\\"));

            Globals.Properties.AddProperty("INSTANCE", DataStores.Helpers.GetDSActualInstanceName());

            Globals.CreateMatlabStore();

            Log.Logger.Trace("Writing command line supplied properties to the global property store:");
            // Command-line properties are added after the defaults above, so they override them.
            Globals.Properties.AddProperties(CmdLineOptions.ClOptions.Properties);
            Log.Logger.Trace("Finished writing command line supplied properties to the global property store:");

            Log.Logger.Trace("Processing the command line supplied features to be installed in the global feature store:");
            // Features
            IList<System.Guid> commandLineFeatures = new System.Collections.Generic.List<System.Guid>();
            // Feature names from the command line are turned into package GUIDs; names not found
            // in the feature store are logged and skipped.
            foreach (String featureName in CmdLineOptions.ClOptions.Features)
            {
                Feature feature = Globals.Features.GetFeature(featureName);
                if (feature != null)
                {
                    commandLineFeatures.Add(feature.PackageGuid);
                }
                else
                {
                    Log.Logger.Warn("Ignoring feature \"{0}\": not found in the global feature store:", featureName);
                }
            }

            if (CmdLineOptions.ClOptions.All == false)
            {
                if (commandLineFeatures.Count > 0)
                {
                    Log.Logger.Trace("Selecting features to be installed given on the command line.");

                    string stateSelection = String.Empty;

                    Log.Logger.Trace("Selecting features to be installed given on the command line: result: \"{0}\".", stateSelection);
                }
                else if (CmdLineOptions.ClOptions.LoadFileName.Length > 0)
                {
                    FileInfo loadedInfoResultFile = new FileInfo(CmdLineOptions.ClOptions.LoadFileName);
                    if (loadedInfoResultFile.Exists == false)
                    {
                        ErrorState.PreMsiErrorLevel_3 = -100;
                        Log.Logger.Error("Configuration file not found: \"{0}\"", CmdLineOptions.ClOptions.LoadFileName);
                        return;
                    }

                    if (Globals.Actions.LoadResultStringsFromIniFile(CmdLineOptions.ClOptions.LoadFileName) == false)
                    {
                        ErrorState.PreMsiErrorLevel_3 = -100;
                        Log.Logger.Error("Configuration file not valid: \"{0}\"", CmdLineOptions.ClOptions.LoadFileName);
                        return;
                    }
                }
                else
                {
                    Log.Logger.Trace("No specific features requested, preselecting all.");
                }
            }
            Log.Logger.Trace("Finished processing the command line supplied features to be installed in the global feature store:");

            // Calculate the progressbar maximum to the number of actions + *.msi + 2 (before and after)
            int ticks = Globals.Actions.PreMsiActions.Count + Globals.InstallerFiles.InstallerFiles.Count + Globals.Actions.PostMsiActions.Count + 2;
            UserInterface.BackgroundWindow.SetProgressBarMaximum(ticks);
            UserInterface.BackgroundWindow.SetProgressBarMaximum(ticks);
            UserInterface.BackgroundWindow.SetProgressBarValue(1);
            UserInterface.BackgroundWindow.ShowProgressBar();

            String setupinfoxmlfileFullName = String.Empty;
            // _BsInstall was set to "1" above, so SetupInfo.xml is read from the --msipath folder
            // here.
            if ("1" == DataStores.Globals.Properties.GetProperty("_BsInstall"))
            {
                setupinfoxmlfileFullName = Filesystem.EndWithPathSeperator(CmdLineOptions.ClOptions.MsiSearchPath) + "SetupInfo.xml";
            }
            else
            {
                setupinfoxmlfileFullName = Filesystem.EndWithPathSeperator(Globals.Properties.GetProperty("RunningBootstrapperPath")) + "SetupInfo.xml";
            }
            try
            {
                displayName = DataStores.Helpers.GetAttributeInfoFromXML(setupinfoxmlfileFullName, "DisplayName");
                // get MsiPlatform out of SetupInfo.xml
                String msiPlatform = DataStores.Helpers.GetAttributeInfoFromXML(setupinfoxmlfileFullName, "MsiPlatform");
                // Defaults the platform to "x86" when SetupInfo.xml gives none; the value is
                // stored in the MsiPlatform property.
                if (String.IsNullOrEmpty(msiPlatform))
                {
                    msiPlatform = "x86";
                }
                DataStores.Globals.Properties.AddProperty("MsiPlatform", msiPlatform);
            }
            catch (Exception e)
            {
                Log.Logger.Warn("Cannot get information from SetupInfo.xml. Exception: \"{0}\".", e.Message);
            }
            if (!String.IsNullOrEmpty(displayName))
            {
                UserInterface.BackgroundWindow.SetLblDisplayname(displayName);
            }
            else if (Globals.InfoStore.Info.TryGetValue("DisplayName", out displayName) && displayName != null)
            {
                UserInterface.BackgroundWindow.SetLblDisplayname(displayName);
            }

            UserInterface.BackgroundWindow.SetProgressBarActivity(Resources.BackgroundWindow_Activity_CollectingUserInput);

            // False means the user cancelled or a vital action failed; the setup counts as skipped
            // before anything is installed.
            bool doExecute = Globals.Actions.Execute(ActionExecutePoint.PreMsi);
            if (doExecute == false)
            {
                Log.Logger.Trace("The user has canceled the installation or an action flagged as vital failed.");
                Globals.Properties.AddDefaultProperty("_BsSkipSetupByUser", "1");
                return;
            }

            UserInterface.BackgroundWindow.SetProgressBarActivity(Resources.BackgroundWindow_Activity_InstallingSelectedComponents);

            String cleanMainProductCode = DataStores.Globals.Properties.GetProperty("CLEANMAINPRODUCTCODE");

            // create program data dir
            String programData = DataStores.Globals.Properties.GetProperty("CommonAppDataFolder") + "torneTec\\" + cleanMainProductCode;

            DirectoryInfo programdatadirinfo = new DirectoryInfo(programData);
            if (!programdatadirinfo.Exists)
            {
                Log.Logger.Trace("Creating Directory: {0}", programData);
                programdatadirinfo.Create();
            }
            else
            {
                Log.Logger.Trace("Directory: {0} already exists.", programData);
            }
            Filesystem.SetFolderPermissionsEveryoneModify(programdatadirinfo.FullName);

            UserInterface.BackgroundWindow.SetProgressBarActivity(Resources.BackgroundWindow_Activity_WaitMSI);

            // Same wait as in the maintenance path: an interactive user can retry or cancel, and a
            // silent run stops. Both ways return before the MSI install.
            if (MsiInProgress.PollIsMsiInProgress(1, 60))
            {
                Log.Logger.Warn("An external MSI operation is still in progress. torneTec Setup has timed out.");

                if ((CmdLineOptions.ClOptions.NoGui == false) && (CmdLineOptions.ClOptions.Cascaded == false))
                {
                    bool msiOperationPending = true;
                    while (msiOperationPending)
                    {
                        DialogResult retryResult = System.Windows.Forms.MessageBox.Show(torneTec.SetupGen.Bootstrapper.UserInterface.BackgroundWindow.backgroundForm, Resources.Msg_Timeout_PendingMsiOperations, Resources.Title_TornetecSetup, MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning);
                        if (retryResult == DialogResult.Cancel)
                        {
                            Log.Logger.Info("User cancelled waiting for pending external MSI Operations dialog. torneTec Setup aborts now.");
                            return;
                        }
                        msiOperationPending = MsiInProgress.PollIsMsiInProgress(1, 60);
                    }
                }
                else
                {
                    Log.Logger.Error("An external MSI operation is still in progress. torneTec Setup can't continue.");
                    return;
                }
            }

            UserInterface.BackgroundWindow.SetProgressBarActivity(Resources.BackgroundWindow_Activity_InstallingSelectedComponents);
            String setupTargetLicenseDir = string.Empty;
            String serverLicenseDir = string.Empty;

            String packageTargetDirectoryName = null;
            try
            {
                // Returns the package target folder. An exception, or an empty result, sets -100
                // and ends the install before the settings are saved.
                packageTargetDirectoryName = InstallSelectedFeatures(Globals.InstalledBootstrapperPathName, "torneTec Setup Install");
            }
            catch (Exception e)
            {
                ErrorState.PreMsiErrorLevel_3 = -100; // skip the MSI CAs
                Log.Logger.Fatal("Error installing the msi files. Exception: \"{0}\".", e.Message);
                Log.Logger.Fatal("Stack trace: {0}", Log.FullStackTrace(e));
            }

            if (String.IsNullOrEmpty(packageTargetDirectoryName))
            {
                ErrorState.PreMsiErrorLevel_3 = -100;
                Log.Logger.Error("Error installing the msi files. Can't continue.");
                return;
            }

            // The settings are saved right after the MSI install; the post-MSI path saves them
            // again.
            DataStores.Globals.SaveGlobalSettings(); // at the first location where the registry value is available

            setupTargetLicenseDir = torneTec.SetupGen.Bootstrapper.DataStores.Globals.Properties.GetProperty("_BsTemp_LicenseDir");
            // Same license handling as in maintenance, with the per-product data folder as
            // destination. Here the guard checks the temporary license folder for null only, and
            // repair is not a case.
            if (setupTargetLicenseDir != null && ("1" != DataStores.Globals.Properties.GetProperty("LICENSEFILE_SKIPPED")))
            {
                String setuptargetlicdirinfostring = Filesystem.EndWithPathSeperator(setupTargetLicenseDir);
                String licenceDatSource = setuptargetlicdirinfostring + "License.dsp";
                String licDatDest = String.Empty;
                String siteInsideLicFileDest = string.Empty;

                FileInfo licdatdatasoirceinfo;
                try
                {
                    licdatdatasoirceinfo = new FileInfo(licenceDatSource);
                }
                catch (Exception e)
                {
                    Log.Logger.Trace("No LicenseFile!\n{0}", e.Message);
                    licdatdatasoirceinfo = null;
                }
                if (licdatdatasoirceinfo != null)
                {
                    licDatDest = programData;
                    siteInsideLicFileDest = Path.Combine(licDatDest, "License.dsp");
                    try
                    {
                        DataStores.Helpers.UpdateLicenseFile(licdatdatasoirceinfo.FullName, siteInsideLicFileDest);
                        Log.Logger.Trace("LicenseFile merged from \"{0}\" to \"{1}\"", licdatdatasoirceinfo.FullName, siteInsideLicFileDest);
                    }
                    catch (Exception e)
                    {
                        ErrorState.PreMsiErrorLevel_3 = -100; // skip the MSI CAs
                        Log.Logger.Fatal("Failed to merge \"{0}\" to \"{1}\". Exception: \"{2}\"", licdatdatasoirceinfo.FullName, siteInsideLicFileDest, e.Message);
                        torneTec.SetupGen.Helpers.Logging.Log.FullStackTrace(e);
                    }
                }
                else
                {
                    ErrorState.PreMsiErrorLevel_3 = -100; // skip the MSI CAs
                    Log.Logger.Fatal("Failed to copy \"{0}\". File does not exist.");
                }

                // save the license dsp file to the local license storage
                if (System.IO.File.Exists(programData + "\\license.dsp"))
                {
                    try
                    {
                        RegistryManipulator.CreateLocalLicenseStorage();
                    }
                    catch (RegistryManipulatorException ex)
                    {
                        Log.Logger.Error(ex.Message);
                        torneTec.SetupGen.Helpers.Logging.Log.FullStackTrace(ex);
                    }
                }

                // ... and the license data if required
                String licserverdogrequired = torneTec.SetupGen.Bootstrapper.DataStores.Globals.Properties.GetProperty("_BsLicServDlg");
                if ("1" == licserverdogrequired)
                {
                    // create always; apply content later
                    String licdatasourceinfostring = setuptargetlicdirinfostring + "License.dat";
                    FileInfo licdatdatasoirceinfo2;
                    try
                    {
                        licdatdatasoirceinfo2 = new FileInfo(licdatasourceinfostring);
                    }
                    catch (Exception e)
                    {
                        Log.Logger.Trace("No LicenseServerFile!\n{0}", e.Message);
                        licdatdatasoirceinfo2 = null;
                    }

                    if (licdatdatasoirceinfo2 != null)
                    {
                        serverLicenseDir = programData;
                        String licDatDestFileName = Filesystem.EndWithPathSeperator(serverLicenseDir) + "License.dat";

                        try
                        {
                            FileInfo licdatdatdestinfo = new FileInfo(licDatDestFileName);
                            if (licdatdatdestinfo.Exists)
                            {
                                licdatdatdestinfo.IsReadOnly = false;
                                Log.Logger.Info("Licsnse.dat file exists: {0}", licdatdatdestinfo.ToString());
                            }
                            else
                            {
                                FileStream fs = licdatdatdestinfo.Create();
                                fs.Close();
                                Log.Logger.Info("Licsnse.dat file created: {0}", licdatdatdestinfo.ToString());
                            }

                            FileInfo targetDirTemp = new FileInfo(licDatDestFileName);
                            if (DataStores.Helpers.UpdateLicenseDatFile(targetDirTemp) == true)
                            {
                                Log.Logger.Info("Licsnse.dat file updated: {0}", targetDirTemp.ToString());
                            }
                            else
                            {
                                ErrorState.PostMsiErrorLevel_7 = -1000000; //  this block is executed post msi before the license actions
                                Log.Logger.Error("Licsnse.dat file update FAILED: {0}", targetDirTemp.ToString());
                            }
                        }
                        catch (Exception e)
                        {
                            ErrorState.PreMsiErrorLevel_3 = -100; // skip the MSI CAs
                            Log.Logger.Fatal("Failed to create \"{0}\" to \"{1}\". Exception: \"{2}\"", licdatdatasoirceinfo2.FullName, licDatDestFileName, e.Message);
                            torneTec.SetupGen.Helpers.Logging.Log.FullStackTrace(e);
                        }
                    }
                    else
                    {
                        ErrorState.PreMsiErrorLevel_3 = -100; // skip the MSI CAs
                        Log.Logger.Fatal("Failed to create \"license.dat\". File does not exist.");
                    }
                }
            }

            // perform post msi actions
            doExecute = Globals.Actions.Execute(ActionExecutePoint.PostMsi);
            if (doExecute == false)
            {
                Log.Logger.Trace("The user has canceled the installation or an action flagged as vital failed.");
                Globals.Properties.AddDefaultProperty("_BsSkipSetupByUser", "1");

                // roll back the installation set
                string productCode = DataStores.Globals.Properties.GetProperty("MAINPRODUCTCODE");
                if (productCode == null)
                {
                    ErrorState.PreMsiErrorLevel_3 = -100; // skip the MSI CAs
                    Log.Logger.Fatal("No {0} property found. Can't rollback/uninstall.", "MAINPRODUCTCODE");
                    throw new BootstrapperException(String.Format("No {0} property found. Can't rollback/uninstall.", "MAINPRODUCTCODE"));
                }
                DataStores.Globals.Properties.AddProperty("_BsRollback", "1");

                DoModifyRepairOrUninstall(productCode);
                return;
            }

            UserInterface.BackgroundWindow.SetProgressBarActivity(Resources.BackgroundWindow_Activity_Finishing);
            try
            {
                // Registry errors here are only logged; the settings are then saved again after
                // the post-MSI actions.
                RegistryManipulator.CreateInstallationSetRegistryInfo();
            }
            catch (RegistryManipulatorException ex)
            {
                Log.Logger.Error(ex.Message);
                torneTec.SetupGen.Helpers.Logging.Log.FullStackTrace(ex);
            }
            DataStores.Globals.SaveGlobalSettings();

            // HelpDesk shortcut
            String helpprogfolder;
            // DSDOKUTARGET is joined without a separator, so it is expected to end with one. The
            // shortcut is created only when the help executable exists there.
            String dsdokudir = torneTec.SetupGen.Bootstrapper.DataStores.Globals.Properties.GetProperty("DSDOKUTARGET");

            String helpinstalledFile = dsdokudir + "torneTecHelpDesk.exe";
            FileInfo helpexefileinfo = new FileInfo(helpinstalledFile);
            if (helpexefileinfo.Exists)
            {
                ShellLink lnkHelp = new ShellLink();
                lnkHelp.Target = helpinstalledFile;
                lnkHelp.Description = "torneTec HelpDesk " + torneTec.SetupGen.Bootstrapper.DataStores.Globals.Properties.GetProperty("RELEASEVERSION");
                lnkHelp.DisplayMode = ShellLink.LinkDisplayMode.edmNormal;
                helpprogfolder = torneTec.SetupGen.Bootstrapper.DataStores.Globals.Properties.GetProperty("HELPDESKPROGRAMFOLDER");
                helpprogfolder += Path.DirectorySeparatorChar + "torneTecHelpDesk.lnk";
                lnkHelp.Save(helpprogfolder);
            }

            // Always copy the SetupInfo.xml and programs.txt to the installation location,
            // as the maintenance setup requires this information later.
            String cleanSetupInfoFullName_from = String.Empty;
            String cleanProgramsFullName_from = String.Empty;
            String cleanSetupInfoFullName_to = String.Empty;
            String cleanProgramsFullName_to = String.Empty;

            // SetupInfo.xml and then programs.txt are copied from the MSI search folder to the
            // installed bootstrapper folder. Any older copy is made writable and deleted first.
            // Every failure in these steps is ignored, so a missing copy only shows up in a later
            // maintenance run.
            cleanSetupInfoFullName_to = Filesystem.EndWithPathSeperator(DataStores.Globals.Properties.GetProperty("InstalledBootstrapperPath")) + "SetupInfo.xml";
            cleanSetupInfoFullName_from = Filesystem.EndWithPathSeperator(DataStores.Globals.Properties.GetProperty("MsiSearchPath")) + "SetupInfo.xml";

            if (File.Exists(cleanSetupInfoFullName_from))
            {
                Log.Logger.Info("Prepare to copy \"{0}\" to \"{1}\"", cleanSetupInfoFullName_from, cleanSetupInfoFullName_to);

                FileInfo cleanSetupInfoFileInfo_to = new FileInfo(cleanSetupInfoFullName_to);
                if (cleanSetupInfoFileInfo_to.Exists)
                {
                    try
                    {
                        Log.Logger.Info("Remove previous \"{0}\"", cleanSetupInfoFullName_to);
                        cleanSetupInfoFileInfo_to.IsReadOnly = false;
                        cleanSetupInfoFileInfo_to.Delete();
                        cleanSetupInfoFileInfo_to.Refresh();
                    }
                    catch { }
                }

                try
                {
                    FileInfo cleanSetupInfoFileInfo_from = new FileInfo(cleanSetupInfoFullName_from);
                    Log.Logger.Info("Copy new \"{0}\" to \"{1}\"", cleanSetupInfoFullName_from, cleanSetupInfoFullName_to);
                    cleanSetupInfoFileInfo_from.CopyTo(cleanSetupInfoFullName_to, true);
                }
                catch { }
            }

            cleanProgramsFullName_to = Filesystem.EndWithPathSeperator(DataStores.Globals.Properties.GetProperty("InstalledBootstrapperPath")) + "programs.txt";
            cleanProgramsFullName_from = Filesystem.EndWithPathSeperator(DataStores.Globals.Properties.GetProperty("MsiSearchPath")) + "programs.txt";

            if (File.Exists(cleanProgramsFullName_from))
            {
                Log.Logger.Info("Prepare to copy \"{0}\" to \"{1}\"", cleanProgramsFullName_from, cleanProgramsFullName_to);

                FileInfo cleanProgramsFileInfo_to = new FileInfo(cleanProgramsFullName_to);
                if (cleanProgramsFileInfo_to.Exists)
                {
                    try
                    {
                        Log.Logger.Info("Remove previous \"{0}\"", cleanProgramsFullName_to);
                        cleanProgramsFileInfo_to.IsReadOnly = false;
                        cleanProgramsFileInfo_to.Delete();
                        cleanProgramsFileInfo_to.Refresh();
                    }
                    catch { }
                }

                try
                {
                    FileInfo cleanProgramsFileInfo_from = new FileInfo(cleanProgramsFullName_from);
                    Log.Logger.Info("Copy new \"{0}\" to \"{1}\"", cleanProgramsFullName_from, cleanProgramsFullName_to);
                    cleanProgramsFileInfo_from.CopyTo(cleanProgramsFullName_to, true);
                }
                catch { }
            }
            // to refresh the ui
            UserInterface.BackgroundWindow.ProgressBarIncrement(1);
            Log.Logger.Trace("Finished install");
        } // * end DoInstall

        /// <summary>
        /// Installs the selected features of the main product and returns the package target
        /// folder. It normalizes MAINPRODUCTCODE to the braced, upper-case GUID form and passes it
        /// to InstallerFileStore.Install with the non-bootstrapper properties and the selected
        /// package GUIDs.
        /// </summary>
        static string InstallSelectedFeatures(String bootstrapperPathName, String msiTransactionName)
        {
            Log.Logger.Trace("Install selected features");

            // check the product code
            String mainProductCode = DataStores.Globals.Properties.GetProperty("MAINPRODUCTCODE");
            Log.Logger.Trace("Original main product code: \"{0}\".", mainProductCode);
            Guid mainProductGuid = Guid.Empty;
            try
            {
                mainProductGuid = new Guid(mainProductCode);
                // Example: "12345678-1234-1234-1234-1234567890ab" becomes
                // "{12345678-1234-1234-1234-1234567890AB}". A value that is not a GUID sets -100
                // and clears the code, so the check below throws.
                mainProductCode = mainProductGuid.ToString("B").ToUpper();
                Log.Logger.Trace("Normalized main product code: \"{0}\".", mainProductCode);
            }
            catch (Exception e)
            {
                ErrorState.PreMsiErrorLevel_3 = -100; // skip the MSI CAs
                Log.Logger.Error("The main product code property is not a valid Guid. Exception: \"{0}\".", e.Message);
                Log.Logger.Error("Stack trace: {0}", Log.FullStackTrace(e));
                mainProductCode = String.Empty;
            }

            if (String.IsNullOrEmpty(mainProductCode))
            {
                ErrorState.PreMsiErrorLevel_3 = -100; // skip the MSI CAs
                Log.Logger.Fatal("Missing valid main product code in the global properties.");
                throw new InvalidOperationException("Missing main product code in the global properties.");
            }

            // This call does install the selected features from the global state store.
            string packageTargetDirectoryName = DataStores.InstallerFileStore.Install(mainProductCode, msiTransactionName, DataStores.Globals.Properties.NonBootstrapperProperties, DataStores.Globals.Features.SelectedPackageGuids, bootstrapperPathName);

            ICollection<Guid> rawpackages = DataStores.Globals.Features.SelectedPackageGuids;
            Log.Logger.Trace("Packages to be installed start");
            // The package names are logged after the install has returned; every selected GUID is
            // looked up in the package tree.
            foreach (Guid id in rawpackages)
            {
                Log.Logger.Trace(DataStores.Globals.Features.PackageTree.GetPackageByGuid(id).Name);
            }
            Log.Logger.Trace("Packages to be installed end");

            Log.Logger.Trace("Finished: Install selected features.");

            // return name of installation directory
            return packageTargetDirectoryName;
        }

        /// <summary>
        /// Copies the files of the running bootstrapper into a new unique temporary directory.
        /// </summary>
        /// <returns>The full name of the new temporary directory.</returns>
        private static String CreateCopyOfBootstrapperInTemp()
        {
            Log.Logger.Trace("Copy bootstrapper files into a new unique %temp% directory.");

            string newTempDirFullName = string.Empty;
            try
            {
                // The whole folder of the running executable is copied into a new temp folder; the
                // new folder name is returned.
                string sourceDir = new DirectoryInfo(Application.StartupPath).FullName;
                Log.Logger.Trace("Source directory: \"{0}\".", sourceDir);

                // make a copy in a new unique %temp% directory of the current bootstrapper
                newTempDirFullName = DataStores.Helpers.CopyDirToTemp(sourceDir);
            }
            catch (Exception ex)
            {
                Log.Logger.Fatal("Error copying the the bootstrapper to the %temp% directory. Exception: \"{0}\".", ex.Message);
                Log.Logger.Fatal("Stack trace: {0}", Log.FullStackTrace(ex));
                // The error is thrown again, so DoModifyRepairOrUninstall stops before the
                // uninstall starts.
                throw;
            }

            Log.Logger.Trace("Bootstrapper copied to \"{0}\".", newTempDirFullName);
            return newTempDirFullName;
        }

        /// <summary>
        /// Waits until the process with the given id has exited.
        /// </summary>
        private static void WaitForProcessEnding(int originalBootstrapperPid)
        {
            Log.Logger.Trace("Waiting for the original Bootstrapper to finish.");
            System.Diagnostics.Process originalBoostrapperProcess;
            try
            {
                // GetProcessById throws ArgumentException when no process with that id is running;
                // this counts as already finished, and there is no wait.
                originalBoostrapperProcess = System.Diagnostics.Process.GetProcessById(originalBootstrapperPid);
            }
            catch (ArgumentException)
            {
                Log.Logger.Trace("The original Bootstrapper process with pid {0} does not exist.", originalBootstrapperPid);
                originalBoostrapperProcess = null;
            }

            if (originalBoostrapperProcess != null)
            {
                int waitedSeconds = 0;
                // Polls once per second for up to 121 checks (0 through 120 inclusive), so the
                // wait is roughly two minutes. waitedSeconds only exceeds 120 when the process was
                // still running at every check.
                for (; waitedSeconds <= 120 && !originalBoostrapperProcess.HasExited; ++waitedSeconds)
                {
                    Thread.Sleep(1000); // [ms]
                }
                // Reached only when the loop ran to the end without the process exiting. An early
                // exit leaves waitedSeconds at 120 or less.
                if (120 < waitedSeconds)
                {
                    Log.Logger.Fatal("The the original Bootstrapper didn't finish in time. Exiting.");
                    // The wait ended without the process exiting, so the caller receives an
                    // InvalidOperationException.
                    throw new InvalidOperationException("The the original Bootstrapper didn't finish in time. Exiting.");
                }
            }
        }

        /// <summary>
        /// Writes unhandled exceptions from any thread to the Windows event log. It calls
        /// Application.Exit only when the first write fails.
        /// </summary>
        static private void CurrentDomain_UnhandledException(object sender, System.UnhandledExceptionEventArgs e)
        {
            // Log to Windows Eventlog
            try
            {
                // ExceptionObject is cast to Exception; an object of another type throws here and
                // is reported by the fallback entry instead.
                Exception ex = (Exception)e.ExceptionObject;
                EventLog evntLog = new EventLog();
                evntLog.Source = "torneTec Bootstrapper";
                // WriteEntry throws when the event source is not registered and cannot be created,
                // for example without administrator rights. The catch then tries a second entry
                // and exits the application.
                evntLog.WriteEntry("CurrentDomain UnhandledException: \n\n" + ex.Message + "\n\n" + ex.StackTrace);
            }
            catch (Exception ex2)
            {
                try
                {
                    EventLog evntLog2 = new EventLog();
                    evntLog2.Source = "torneTec Bootstrapper";
                    evntLog2.WriteEntry("Fatal exception happend inside CurrentDomain Unhandled Exception Handler: \n\n" + ex2.Message + "\n\n" + ex2.StackTrace);
                }
                finally
                {
                    Application.Exit();
                }
            }
        }

        /// <summary>
        /// Logs exceptions from the UI thread to the event log. Because Main set the unhandled
        /// exception mode to CatchException, the exceptions arrive here instead of ending the
        /// process. The handler always calls Application.Exit at the end.
        /// </summary>
        private static void UIThreadException(object sender, ThreadExceptionEventArgs t)
        {
            // Log to Windows Eventlog
            try
            {
                // Same source and fallback as in CurrentDomain_UnhandledException; if the fallback
                // write throws too, the finally still calls Application.Exit.
                Exception ex = t.Exception;
                EventLog evntLog = new EventLog();
                evntLog.Source = "torneTec Bootstrapper";
                evntLog.WriteEntry("UI Thread Exception: \n\n" + ex.Message + "\n\n" + ex.StackTrace);
            }
            catch (Exception ex2)
            {
                try
                {
                    EventLog evntLog2 = new EventLog();
                    evntLog2.Source = "torneTec Bootstrapper";
                    evntLog2.WriteEntry("Fatal exception happend inside UIThreadException handler: \n\n" + ex2.Message + "\n\n" + ex2.StackTrace);
                }
                finally
                {
                    Application.Exit();
                }
            }
            // Called after successful logging as well, so any exception on the UI thread closes
            // the application's forms.
            Application.Exit();
        }
    }
}
