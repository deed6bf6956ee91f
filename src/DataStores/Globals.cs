/*
 * Holds the bootstrapper's process-wide state in static fields: the installer-file list, the
 * action, feature, info and custom property stores, feature sizes, and the global property store.
 * That state is filled in one of two ways. InitFromMsiFiles builds it from the MSI files in a
 * search path. LoadGlobalSettings restores it from the Bootstrapper.data file that
 * SaveGlobalSettings wrote earlier. Either path sets GlobalsInitialized, so a second call is
 * skipped. SaveToString and LoadFromString convert the state to and from INI-style text with one
 * section per store. MoveGlobalSettingsToTemp, RestoreGlobalSettingsFromTemp and
 * DeleteTemporaryGlobalSettings share movedSettingsFileName to park that file in the temp folder
 * and later put it back or delete it.
 */
namespace torneTec.SetupGen.Bootstrapper.DataStores
{
    using torneTec.SetupGen.Bootstrapper.CommandLineOptions;
    using torneTec.SetupGen.Bootstrapper.DataStores.Interfaces;
    using torneTec.SetupGen.Bootstrapper.ErrorStates;
    using torneTec.SetupGen.Bootstrapper.Exceptions;
    using torneTec.SetupGen.Helpers;
    using torneTec.SetupGen.Helpers.IniFile;
    using torneTec.SetupGen.Helpers.Logging;
    using torneTec.SetupGen.Helpers.MsInstallerInterface;
    using torneTec.SetupGen.Helpers.MsiFileAccess;
    using torneTec.SetupGen.Helpers.MsiGuid;
    using torneTec.SetupGen.PackageDB;
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml;

    /// <summary>
    /// Global access to all infos and data sources.
    /// </summary>
    internal static class Globals
    {
        #region Private Types and Classes

        #endregion Private Types and Classes

        #region Private members 

        /// <summary>
        /// Becomes true only at the end of a successful InitFromMsiFiles or LoadGlobalSettings, and
        /// both return early while it is true. ClearGlobals and ClearInstanceInfos set it back to
        /// false so a later load can run again.
        /// </summary>
        private static bool m_GlobalsInitialized = false;

        private static InstallerFileStore m_InstallerFiles = null;

        private static IFeatureStore m_Features;

        /// <summary>
        /// Feature sizes keyed by feature GUID. SaveToString writes every entry to the FeatureSize
        /// section. LoadFromString only adds GUIDs that are not already present, so entries from an
        /// earlier load in the same process are kept.
        /// </summary>
        private static Dictionary<Guid, long> m_FeatureSizes = new Dictionary<Guid, long>();
        private static long alreadyInstalledSize = 0;

        private static ActionStore m_Actions;

        private static InfoStore m_InfoStore;

        private static CustomPropertyStore m_CustomPropertyStore;
        private static long m_CurrentInstallSize;
        
        /// <summary>
        /// Stays null until CreateMatlabStore runs. ClearGlobals and ClearInstanceInfos do not
        /// reset it.
        /// </summary>
        private static MatlabStore matlabStore = null;

        /// <summary>
        /// Full path of the temp copy made by MoveGlobalSettingsToTemp. Non-null means a moved file
        /// is waiting to be restored or deleted. RestoreGlobalSettingsFromTemp and
        /// DeleteTemporaryGlobalSettings refuse to act while it is null and clear it only after
        /// they succeed.
        /// </summary>
        private static string movedSettingsFileName = null;
        #endregion Private members

        /// <summary>
        /// Runs ClearGlobals before any member is first used, so Properties already holds a fresh
        /// store with the default properties. That means the registry, environment and command-line
        /// reads in AddDefaultProperties happen at this point.
        /// </summary>
        static Globals()
        {
            ClearGlobals();
        }

        #region Internal properties

        internal static bool GlobalsInitialized
        {
            get { return Globals.m_GlobalsInitialized; }
            set { Globals.m_GlobalsInitialized = value; }
        }

        /// <summary>
        /// Access to the list of the MSI files
        /// </summary>
        public static InstallerFileStore InstallerFiles
        {
            get { return Globals.m_InstallerFiles; }
            private set { Globals.m_InstallerFiles = value; }
        }

        /// <summary>
        /// Access to the data stores of the MSI files
        /// </summary>
        internal static IFeatureStore Features
        {
            get { return Globals.m_Features; }
            private set { Globals.m_Features = value; }
        }

        /// <summary>
        /// The setter swaps in a whole new dictionary; LoadFromString and SaveToString then work on
        /// whichever instance is current.
        /// </summary>
        internal static Dictionary<Guid, long> FeatureSizes
        {
            get { return m_FeatureSizes; }
            set { m_FeatureSizes = value; }
        }

        internal static long AlreadyInstalledSize
        {
            get { return alreadyInstalledSize; }
            set { alreadyInstalledSize = value; }
        }

        /// <summary>
        /// Has no backing field here: it reads and writes PropertyStore.GlobalProperties. Replacing
        /// it in ClearGlobals therefore replaces the store for every other user of that static
        /// property.
        /// </summary>
        internal static PropertyStore Properties
        {
            get { return PropertyStore.GlobalProperties; }
            private set { PropertyStore.GlobalProperties = value; }
        }

        internal static ActionStore Actions
        {
            get { return Globals.m_Actions; }
            private set { Globals.m_Actions = value; }
        }

        internal static InfoStore InfoStore
        {
            get { return Globals.m_InfoStore; }
            private set { Globals.m_InfoStore = value; }
        }

        internal static CustomPropertyStore CustomPropertyStore
        {
            get { return Globals.m_CustomPropertyStore; }
            private set { Globals.m_CustomPropertyStore = value; }
        }

        /// <summary>
        /// Returns an empty string until MAINPRODUCTCODE is in the property store. Otherwise it
        /// returns the path with [%CommonProgramFiles] and [MAINPRODUCTCODE] expanded by
        /// VariablePattern.ReplaceVariables, ending in Bootstrapper\Bootstrapper.exe under that
        /// product code's folder.
        /// </summary>
        internal static string InstalledBootstrapperPathName
        {
            get
            {
                string pathName;
                if (Properties.Contains("MAINPRODUCTCODE"))
                {
                    pathName = VariablePattern.ReplaceVariables("[%CommonProgramFiles]\\torneTec\\Setup\\[MAINPRODUCTCODE]\\Bootstrapper\\Bootstrapper.exe");
                }
                else
                {
                    pathName = string.Empty;
                }
                return pathName;
            }
        }

        public static long CurrentInstallSize
        {
            get { return m_CurrentInstallSize; }
            internal set { m_CurrentInstallSize = value; }
        }

        internal static MatlabStore MATLABStore
        {
            get { return matlabStore; }
            set { matlabStore = value; }
        }

        #endregion Internal properties

        #region Internal methods

        /// <summary>
        /// Initialize the global stores from the MSI files.
        /// This method can be called only once.
        /// </summary>
        internal static void InitFromMsiFiles(string msiSearchPath)
        {
            // Only the first successful call (from here or from LoadGlobalSettings) does any work.
            // Later calls log a trace and return without touching the stores.
            if (Globals.GlobalsInitialized)
            {
                Log.Logger.Trace("The Globals are already initialized. Skipping this call to InitFromMsiFiles.");
                return;
            }

            Log.Logger.Trace("Initializing the Globals from Msi files.");

            try
            {
                // Collects every *.msi file in the search path. The action, info and custom
                // property steps below read only the first entry of this list, so the search must
                // find at least one file.
                Globals.InstallerFiles = new InstallerFileStore(msiSearchPath, "*.msi");

                Log.Logger.Trace("CreateGlobalActionStoreFromMsiFiles.");
                // The order matters. The property and custom property stores are filled before
                // ReadReleaseVersion and ReadDefaultTargetDir, which read MsiSearchPath and
                // DSTARGETDIR from Properties. CreateGlobalPropertyStoreFromMsiFiles also throws
                // when no file supplies a valid MAINPRODUCTCODE, which stops the steps that follow
                // it.
                CreateGlobalActionStoreFromMsiFiles();

                Log.Logger.Trace("CreateGlobalFeatureStoreFromMsiFiles.");
                CreateGlobalFeatureStoreFromMsiFiles();

                Log.Logger.Trace("CreateGlobalPropertyStoreFromMsiFiles.");
                CreateGlobalPropertyStoreFromMsiFiles();

                Log.Logger.Trace("CreateGlobalCustomPropertyStoreFromMsiFiles.");
                CreateGlobalCustomPropertyStoreFromMsiFiles();

                Log.Logger.Trace("CreateGlobalInfoStoreFromMsiFiles.");
                CreateGlobalInfoStoreFromMsiFiles();

                Log.Logger.Trace("ReadReleaseVersion.");
                ReadReleaseVersion(); 
                
                Log.Logger.Trace("ReadDefaultTargetDir.");
                ReadDefaultTargetDir();

                // The custom property info is merged into the global properties only when it
                // exists, after all MSI-derived properties and the SetupInfo.xml values have been
                // added.
                if (Globals.CustomPropertyStore.Info != null)
                {
                    Globals.Properties.AddProperties(Globals.CustomPropertyStore.Info);
                }
            }
            catch (Exception exc)
            {
                // Any failure from the steps above is logged with its full stack trace, recorded
                // in the pre-MSI error level and rethrown unchanged. GlobalsInitialized stays
                // false, so the stores may be partly filled but a later call will try again.
                ErrorState.PreMsiErrorLevel_3 = -100;
                Log.Logger.Fatal("Can't read the MSI files in search path \"{0}\". Exception: \"{1}\".",
                    msiSearchPath, exc.Message);
                Log.Logger.Fatal("Stack trace: {0}", Log.FullStackTrace(exc));
                throw; // to upper level
            }

            Globals.GlobalsInitialized = true;
        } // InitFromMsiFiles



        /// <summary>
        /// Save the globals to a file that remains on the user machine.
        /// The filename is %CommonProgramFiles%\torneTec\Setup\[MAINPRODUCTCODE]\Bootstrapper\Bootstrapper.data
        /// </summary>
        internal static void SaveGlobalSettings()
        {
            try
            {
                // SaveToString throws an InvalidOperationException on failure; the catch below
                // logs it and wraps it again.
                string globalData = Globals.SaveToString();
                // An empty serialization writes nothing, so no file is created and any existing
                // Bootstrapper.data is left as it was.
                if (!string.IsNullOrEmpty(globalData))
                {
                    // The target path depends on MAINPRODUCTCODE already being in the property
                    // store; its directory is not created here.
                    string fileName = VariablePattern.ReplaceVariables("[%CommonProgramFiles]\\torneTec\\Setup\\[MAINPRODUCTCODE]\\Bootstrapper\\Bootstrapper.data");
                    // FileMode.Create truncates an existing file, so the previous saved state is
                    // fully replaced rather than appended to.
                    using (FileStream fileStream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
                    {
                        using (StreamWriter streamWriter = new StreamWriter(fileStream))
                        {
                            streamWriter.Write(globalData);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // The log message and the wrapping exception show the unexpanded path template,
                // because the expanded fileName only exists inside the try block.
                ErrorState.PostMsiErrorLevel_7 = -1000000;
                Log.Logger.Fatal("Can't write global settings file \"{0}\": Exception: \"{1}\".",
                    "[%CommonProgramFiles]\\torneTec\\Setup\\[MAINPRODUCTCODE]\\Bootstrapper\\Bootstrapper.data", exc.Message);
                Log.Logger.Fatal("The modify functionality of the bootstrapper will fail!");
                Log.Logger.Fatal("Stack trace: {0}", Log.FullStackTrace(exc));                
                throw new InvalidOperationException(string.Format(
                        "Error saving the bootstrapper state to file \"{0}\".", "[%CommonProgramFiles]\\torneTec\\Setup\\[MAINPRODUCTCODE]\\Bootstrapper\\Bootstrapper.data"), exc);
            }
        } // SaveGlobalSettings


        /// <summary>
        /// Load the globals from a file that remains on the user machine.
        /// The filename is %CommonProgramFiles%\torneTec\Setup\[MAINPRODUCTCODE]\Bootstrapper\Bootstrapper.data
        /// </summary>
        internal static void LoadGlobalSettings(string mainProductCode)
        {
            // Same guard as InitFromMsiFiles: once either loader has succeeded, this returns
            // without reading the file.
            if (Globals.GlobalsInitialized)
            {
                Log.Logger.Trace("The Globals are already initialized. Skipping this call to LoadGlobalSettings.");
                return;
            }

            Log.Logger.Trace("Loading the Globals from the user computer.");

            try
            {
                // MAINPRODUCTCODE must be in the store before the path is built, because
                // ReplaceVariables fills [MAINPRODUCTCODE] in the file name from it.
                Globals.Properties.AddProperty("MAINPRODUCTCODE", mainProductCode);

                // get normalized main product code (without {})
                string cleanMainProductCode = Globals.Properties.GetProperty("MAINPRODUCTCODE");
                char[] curlyBrackets = { '{', '}' };
                // Trim removes braces only at the ends. For example,
                // "{1a2b3c4d-5e6f-4a7b-8c9d-0e1f2a3b4c5d}" becomes
                // "1a2b3c4d-5e6f-4a7b-8c9d-0e1f2a3b4c5d" and is stored upper-cased as
                // CLEANMAINPRODUCTCODE.
                cleanMainProductCode = cleanMainProductCode.Trim(curlyBrackets);
                Globals.Properties.AddProperty("CLEANMAINPRODUCTCODE", cleanMainProductCode.ToUpper());

                string sourceFile = VariablePattern.ReplaceVariables("[%CommonProgramFiles]\\torneTec\\Setup\\[MAINPRODUCTCODE]\\Bootstrapper\\Bootstrapper.data");

                string globalData;

                // Open the file to read from. The using statement also closes the StreamReader.
                Log.Logger.Info("Reading saved data from file: {0}", sourceFile);
                // A missing or unreadable file throws here and lands in the catch below, which
                // reports it as a read error.
                using (StreamReader streamReader = File.OpenText(sourceFile))
                {
                    globalData = streamReader.ReadToEnd();
                    streamReader.Close();
                }

                // get the installed media data
                if (!Globals.LoadFromString(globalData))
                {
                    ErrorState.PreMsiErrorLevel_3 = -100;
                    Log.Logger.Fatal("Error restoring saved bootstrapper state from file \"{0}\".", sourceFile);
                    throw new InvalidOperationException(string.Format(
                        "Error restoring saved bootstrapper state from file \"{0}\".", sourceFile));
                }
            }
            catch (Exception exc)
            {
                ErrorState.PreMsiErrorLevel_3 = -100;
                Log.Logger.Fatal("Error reading saved bootstrapper state from file \"{0}\": exception \"{1}\"",
                    "[%CommonProgramFiles]\\torneTec\\Setup\\[MAINPRODUCTCODE]\\Bootstrapper\\Bootstrapper.data", exc.Message);
                Log.Logger.Fatal("Stack trace: {0}", Log.FullStackTrace(exc));
                throw new InvalidOperationException(string.Format(
                        "Error reading saved bootstrapper state from file \"{0}\".", "[%CommonProgramFiles]\\torneTec\\Setup\\[MAINPRODUCTCODE]\\Bootstrapper\\Bootstrapper.data"), exc);
            }

            // Reached only when the file was read and every store decoded successfully.
            Globals.GlobalsInitialized = true;
        } // LoadGlobalSettings

        /// <summary>
        /// Move the global settings file to a temp file.
        /// </summary>
        internal static void MoveGlobalSettingsToTemp()
        {
            Log.Logger.Trace("Move the globals settings file to the temp folder.");
            // The unexpanded template is kept as the initial value so the warning below still has
            // a name to show if ReplaceVariables throws.
            string settingsfile = "[%CommonProgramFiles]\\torneTec\\Setup\\[MAINPRODUCTCODE]\\Bootstrapper\\Bootstrapper.data";
            string tempFileName = null;
            try
            {
                settingsfile = VariablePattern.ReplaceVariables("[%CommonProgramFiles]\\torneTec\\Setup\\[MAINPRODUCTCODE]\\Bootstrapper\\Bootstrapper.data");
                // Asks Filesystem.CreateUniqueFileName for a fresh name in the user's temp folder
                // with prefix "Bootstrapper" and extension ".data", and uses that full path as the
                // move target.
                tempFileName = Filesystem.CreateUniqueFileName(Path.GetTempPath(), "Bootstrapper", ".data").FullName;
                FileInfo fileInfo = new FileInfo(settingsfile);
                // When there is no settings file, an error level is recorded and
                // movedSettingsFileName is left unchanged, so a later restore or delete still
                // refers to any earlier moved file.
                if (fileInfo.Exists)
                {
                    Log.Logger.Trace("Moving the globals settings file \"{0}\" to the temp directory \"{1}\".",
                        settingsfile, tempFileName);
                    fileInfo.MoveTo(tempFileName);
                    // The temp path is recorded only after MoveTo succeeds, so a failed move never
                    // leaves a path for restore or delete to act on.
                    movedSettingsFileName = tempFileName;
                }
                else
                {
                    ErrorState.PreMsiErrorLevel_3 = -100;
                    Log.Logger.Error("Globals settings file \"{0}\" does not exist.", settingsfile);
                }
            }
            catch (Exception exc)
            {
                // Exceptions are logged as warnings and swallowed. The caller gets no signal, and
                // the error level is not set on this path.
                Log.Logger.Warn("Can't move the globals settings file \"{0}\" to the temp directory \"{1}\", exception: \"{2}\".",
                    settingsfile, tempFileName, exc.Message);
            }
        } // MoveGlobalSettingsToTemp

        /// <summary>
        /// Restore the global settings file from the temp directory.
        /// </summary>
        internal static void RestoreGlobalSettingsFromTemp()
        {
            Log.Logger.Trace("Restore the globals settings file from the temp directory.");
            // With no recorded temp file, nothing is restored; an error level is set and the
            // method returns.
            if (movedSettingsFileName == null)
            {
                ErrorState.PreMsiErrorLevel_3 = -100;
                Log.Logger.Error("Can't restore the globals settings file, because it was not moved to the temp folder.");
                return;
            }
            string settingsfile = "[%CommonProgramFiles]\\torneTec\\Setup\\[MAINPRODUCTCODE]\\Bootstrapper\\Bootstrapper.data";
            string tempFileName = movedSettingsFileName;
            try
            {
                FileInfo sourceFile = new FileInfo(tempFileName);
                if (sourceFile.Exists)
                {
                    settingsfile = VariablePattern.ReplaceVariables("[%CommonProgramFiles]\\torneTec\\Setup\\[MAINPRODUCTCODE]\\Bootstrapper\\Bootstrapper.data");
                    FileInfo destFile = new FileInfo(settingsfile);
                    // Never overwrites an existing settings file. If one was written after the
                    // move, the temp copy stays where it is and movedSettingsFileName still points
                    // at it, so DeleteTemporaryGlobalSettings can remove it later.
                    if (!destFile.Exists)
                    {
                        Log.Logger.Trace("Moving the temporary globals settings file \"{0}\" to the original directory \"{1}\".",
                            tempFileName, settingsfile);
                        sourceFile.MoveTo(settingsfile);
                        // Clearing the path after moving the file back means a later
                        // DeleteTemporaryGlobalSettings call logs an error instead of deleting the
                        // restored file.
                        movedSettingsFileName = null;  // not yet deleted, but moved back, cleared because no temp file anymore
                    }
                    else
                    {
                        ErrorState.PreMsiErrorLevel_3 = -100;
                        Log.Logger.Error("Will not overwrite existing globals settings file \"{0}\".",
                            settingsfile);
                    }
                }
                else
                {
                    ErrorState.PreMsiErrorLevel_3 = -100;
                    Log.Logger.Error("Can't restore the globals settings file \"{0}\", because the temporary globals settings file \"{1}\" does not exist.",
                        settingsfile, sourceFile);
                }
            }
            catch (Exception exc)
            {
                // As in MoveGlobalSettingsToTemp, a failed move is only logged as a warning.
                // movedSettingsFileName keeps its value, so the restore can be tried again.
                Log.Logger.Warn("Can't restore the globals settings file \"{0}\" from the temporary globals settings file \"{1}\", exception: \"{2}\".",
                    settingsfile, tempFileName, exc.Message);
            }
        } // RestoreGlobalSettingsFromTemp

        /// <summary>
        /// Delete a temporary globals settings file.
        /// </summary>
        internal static void DeleteTemporaryGlobalSettings()
        {
            Log.Logger.Trace("Deleting the temporary globals settings file.");
            // Deleting needs a path recorded by MoveGlobalSettingsToTemp; without one, an error
            // level is set and nothing is deleted.
            if (movedSettingsFileName == null)
            {
                ErrorState.PreMsiErrorLevel_3 = -100;
                Log.Logger.Error("Can't delete the temporary globals settings file, because it was not moved to the temp folder.");
                return;
            }
            string tempFileName = movedSettingsFileName;
            try
            {
                FileInfo tempFile = new FileInfo(tempFileName);
                if (tempFile.Exists)
                {
                    // The recorded path is cleared only after a successful delete. If the file is
                    // already gone, the path is kept and an error is logged.
                    tempFile.Delete();
                    movedSettingsFileName = null;
                }
                else
                {
                    ErrorState.PreMsiErrorLevel_3 = -100;
                    Log.Logger.Error("Can't delete the temporary globals settings file \"{0}\", because it does not exist.",
                        tempFileName);
                }
            }
            catch (Exception exc)
            {
                // Delete failures are swallowed after a warning, and the temp path stays recorded.
                Log.Logger.Warn("Can't delete the temporary globals settings file \"{0}\", exception: \"{1}\".",
                    tempFileName, exc.Message);
            }
        } // DeleteTemporaryGlobalSettings

        /// <summary>
        /// This method convert the global state to a string.
        /// </summary>
        /// <returns>The exported data as a string.</returns>
        internal static string SaveToString()
        {
            Log.Logger.Trace("Saving the global data in a string");
            string result = String.Empty;            
            try
            {
                // Each store turns its data into multi-line text. Each line becomes a repeated
                // setting with a short key inside that store's section; for example, two MSI
                // entries become two "m" settings under [MsiFileStore]. LoadFromString reverses
                // this by joining AllSettings(key) back into text.
                IniFileHandler iniHandler = new IniFileHandler();

                #region insert MSI store

                iniHandler.Sections.AddSection("MsiFileStore");
                // InstallerFiles, Actions, Features, Properties and InfoStore must all be set.
                // After ClearGlobals some are null, and dereferencing them throws, which the catch
                // below wraps.
                string msiStoreAsString = Globals.InstallerFiles.InstallerFileInfoListToString();
                using (System.IO.TextReader reader = new System.IO.StringReader(msiStoreAsString))
                {
                    string line = reader.ReadLine();
                    // Reading stops at the end of the text or at the first empty line, so only the
                    // lines before any blank line are stored for that store. The same rule applies
                    // to every section below.
                    while (!String.IsNullOrEmpty(line))
                    {
                        iniHandler.Sections.AddSetting("m", line);
                        line = reader.ReadLine();
                    }
                } // using

                #endregion // insert MSI store

                #region Action store

                iniHandler.Sections.AddSection("ActionStore");

                // Pre-MSI and post-MSI actions share the ActionStore section and are told apart
                // only by their keys, "pre" and "post".
                string actionProps = ActionStore.ActionListToString(Globals.Actions.PreMsiActions);
                using (System.IO.TextReader reader = new System.IO.StringReader(actionProps))
                {
                    string line = reader.ReadLine();
                    while (!String.IsNullOrEmpty(line))
                    {
                        iniHandler.Sections.AddSetting("pre", line);
                        line = reader.ReadLine();
                    }
                } // using reader

                actionProps = ActionStore.ActionListToString(Globals.Actions.PostMsiActions);
                using (System.IO.TextReader reader = new System.IO.StringReader(actionProps))
                {
                    string line = reader.ReadLine();
                    while (!String.IsNullOrEmpty(line))
                    {
                        iniHandler.Sections.AddSetting("post", line);
                        line = reader.ReadLine();
                    }
                } // using reader

                #endregion // Action store

                #region Feature store

                // Each entry is written as GUID text mapped to a size, for example
                // d2f1c0a4-1b2c-4d5e-8f90-a1b2c3d4e5f6=2048. On load only the keys are used; the
                // sizes are queried again from the cached MSI files.
                iniHandler.Sections.AddSection("FeatureSize");
                foreach (KeyValuePair<Guid, long> item in Globals.FeatureSizes)
                {
                    if (!String.IsNullOrEmpty(item.Key.ToString()))
                    {
                        iniHandler.Sections.AddSetting(item.Key.ToString(), item.Value.ToString());
                    }
                }

                iniHandler.Sections.AddSection("FeatureStore");

                // The package tree ("p") and the tree state ("t") share the FeatureStore section,
                // and LoadFromString reads them back separately by key.
                string packageTreeAsString = FeatureStore.PackageTreeToString(Globals.Features.PackageTree);
                using (System.IO.TextReader reader = new System.IO.StringReader(packageTreeAsString))
                {
                    string line = reader.ReadLine();
                    while (!String.IsNullOrEmpty(line))
                    {
                        iniHandler.Sections.AddSetting("p", line);
                        line = reader.ReadLine();
                    }
                } // using reader

                string treeStateAsSctring = Globals.Features.TreeStateToString();
                using (System.IO.TextReader reader = new System.IO.StringReader(treeStateAsSctring))
                {
                    string line = reader.ReadLine();
                    while (!String.IsNullOrEmpty(line))
                    {
                        iniHandler.Sections.AddSetting("t", line);
                        line = reader.ReadLine();
                    }
                } // using reader

                #endregion // Feature store

                #region Property store

                iniHandler.Sections.AddSection("Properties");

                // Only the NonBootstrapperProperties view of the store is written, not the whole
                // store.
                string propsAsString = PropertyStore.PropertiesToString(Globals.Properties.NonBootstrapperProperties);
                using (System.IO.TextReader reader = new System.IO.StringReader(propsAsString))
                {
                    string line = reader.ReadLine();
                    while (!String.IsNullOrEmpty(line))
                    {
                        iniHandler.Sections.AddSetting("p", line);
                        line = reader.ReadLine();
                    }
                } // using

                #endregion // Property store

                #region Info store

                iniHandler.Sections.AddSection("Info");

                string infoAsString = torneTec.SetupGen.Bootstrapper.DataStores.InfoStore.InfoListToString(Globals.InfoStore.Info);
                using (System.IO.TextReader reader = new System.IO.StringReader(infoAsString))
                {
                    string line = reader.ReadLine();
                    while (!String.IsNullOrEmpty(line))
                    {
                        iniHandler.Sections.AddSetting("i", line);
                        line = reader.ReadLine();
                    }
                } // using

                #endregion // Info store

                result = iniHandler.ToString();

            }
            catch (Exception ex)
            {
                // Any failure while collecting the sections sets the error level and is rethrown
                // as an InvalidOperationException with the original as inner exception.
                ErrorState.PreMsiErrorLevel_3 = -100;
                Log.Logger.Error("Cant convert the globals into a string. Exception: \"{0}\".",
                    ex.Message);
                throw new InvalidOperationException("Cant convert the globals into a string.", ex);
            }
            Log.Logger.Trace("Finished saving the global data in a string");
            return result;
        } // SaveToString

        /// <summary>
        /// This method restores the global state from a string.
        /// </summary>
        /// <param name="globalData">The exported data as a string.</param>
        /// <returns>true when successful.</returns>
        internal static bool LoadFromString(string globalData)
        {
            Log.Logger.Trace("Loading the global data from a string.");

            bool decodingSucceeded;

            try
            {
                IniFileHandler iniHandler = new IniFileHandler();
                System.Text.StringBuilder builder = new System.Text.StringBuilder();
                // The INI parse result is overwritten two steps later by the property decode
                // result, so from then on only the property decode and the stages after it decide
                // whether loading continues.
                decodingSucceeded = iniHandler.FromString(globalData);

                #region Property store read
                // get the product properties from the string
                Section section = iniHandler.GetSection("Properties");
                // Properties are restored first because GetLocalCachedMsiFilesForMaintenance, used
                // in the feature stage, reads MsiSeqCount and the ProductCode_SeqN properties from
                // the global store. If GetSection returns null for a missing section, this loop
                // throws and the catch below turns that into false.
                foreach (string line in section.AllSettings("p"))
                {
                    builder.AppendLine(line);
                }
                IDictionary<string, string> properties;
                decodingSucceeded = PropertyStore.PropertiesFromString(builder.ToString(), out properties);
                if (decodingSucceeded && properties != null)
                {
                    // add the product properties read back from the string
                    Globals.Properties.AddProperties(properties);
                    Globals.Properties.AddProperties(properties);
                }
                #endregion Property store read

                #region MsiFile store read

                // Each later stage runs only while every earlier stage has succeeded, so the first
                // failure skips all the remaining sections.
                if (decodingSucceeded)
                {
                    Section msiFileSection = iniHandler.GetSection("MsiFileStore");

                    builder = new System.Text.StringBuilder();
                    foreach (string line in msiFileSection.AllSettings("m"))
                    {
                        builder.AppendLine(line);
                    }

                    // Rebuilds the installer file list from the saved lines instead of searching
                    // for MSI files on disk.
                    Globals.InstallerFiles = new InstallerFileStore(builder.ToString());

                    if (Globals.InstallerFiles == null)
                    {
                        ErrorState.PreMsiErrorLevel_3 = -100;
                        Log.Logger.Error("Error collecting InstallerFiles!");
                        return false;
                    }
                }

                #endregion MsiFile store read

                #region Action store read

                if (decodingSucceeded)
                {
                    Section actionSection = iniHandler.GetSection("ActionStore");

                    builder = new System.Text.StringBuilder();
                    foreach (string line in actionSection.AllSettings("pre"))
                    {
                        builder.AppendLine(line);
                    }

                    SortedList<uint, Action> actionList;
                    // The pre-MSI list goes into a new ActionStore. The post-MSI list is decoded
                    // and attached only if the pre list succeeded. If the post list fails, Actions
                    // keeps only the pre list and loading stops there.
                    decodingSucceeded = ActionStore.ActionListFromString(builder.ToString(), out actionList);
                    if (decodingSucceeded)
                    {
                        Globals.Actions = new ActionStore();
                        Globals.Actions.PreMsiActions = actionList;

                        builder = new System.Text.StringBuilder();
                        foreach (string line in actionSection.AllSettings("post"))
                        {
                            builder.AppendLine(line);
                        }

                        decodingSucceeded = ActionStore.ActionListFromString(builder.ToString(), out actionList);
                        if (decodingSucceeded)
                        {
                            Globals.Actions.PostMsiActions = actionList;
                        }
                    }
                }

                #endregion // Action store read

                #region Feature store

                if (decodingSucceeded)
                {
                    Section featureSection = iniHandler.GetSection("FeatureStore");

                    builder = new System.Text.StringBuilder();
                    foreach (string line in featureSection.AllSettings("p"))
                    {
                        builder.AppendLine(line);
                    }

                    PackageTree packageTree;
                    decodingSucceeded = FeatureStore.PackageTreeFromString(builder.ToString(), out packageTree);
                    if (decodingSucceeded)
                    {
                        // Maps each product code from the ProductCode_SeqN properties to its
                        // locally cached MSI path. It throws when MsiSeqCount is missing or not a
                        // number, which ends loading through the catch below.
                        Dictionary<string, string> localCachedMsiFiles = GetLocalCachedMsiFilesForMaintenance();

                        IList<string> featureGuids = new List<string>();

                        Log.Logger.Trace("Loading FeatureSize section.");
                        Section featureSizeSection = iniHandler.GetSection("FeatureSize");
                        // Only the keys of the FeatureSize section are used: each distinct key
                        // that parses as a GUID is collected, and the saved size values are
                        // ignored.
                        if (featureSizeSection != null)
                        {
                            Log.Logger.Trace("Loading featureSizes from string.");
                            foreach (KeyValuePair<string, IList<string>> item in featureSizeSection.Settings)
                            {
                                // take only first value and ignore all others
                                // because can only be one Feature installed per Guid
                                Guid msiFeatureId;
                                if (!String.IsNullOrEmpty(item.Key) && MsiGuid.IsGuid(item.Key, out msiFeatureId))
                                {
                                    if (!featureGuids.Contains(item.Key))
                                    {
                                        featureGuids.Add(item.Key);
                                    }
                                    else
                                    {
                                        string message = String.Format("The feature GUID {0} has already been added before.", item.Key);
                                        Log.Logger.Debug(message);
                                    }
                                }
                            }
                        }
                        else
                        {
                            Log.Logger.Trace("Failed loading featureSizes from string.");
                        }

                        // search for MsiSizes for Guids from Guids found over FeatureSize section
                        Dictionary<string, long> featureSizes = new Dictionary<string, long>();
                        // Queries every cached MSI for the collected GUIDs. The first size found
                        // is kept unless it is zero, in which case a later file's value replaces
                        // it. For example, file A 0 and file B 4096 gives 4096, while A 2048 and B
                        // 4096 stays 2048.
                        foreach (KeyValuePair<string, string> item in localCachedMsiFiles)
                        {
                            // query MsiSizes
                            Dictionary<string, long> msiSizes = MsiFeatureStore.GetFeatureSizesBySql(item.Value, featureGuids);

                            // assign values to dictionary
                            foreach (KeyValuePair<string, long> featureSize in msiSizes)
                            {
                                if (!featureSizes.ContainsKey(featureSize.Key))
                                    featureSizes.Add(featureSize.Key, featureSize.Value);
                                else
                                {
                                    if (featureSizes[featureSize.Key] == 0)
                                        featureSizes[featureSize.Key] = featureSize.Value;
                                }
                            }
                        }


                        // Copies the sizes into the global FeatureSizes. Keys that do not parse as
                        // a GUID are dropped, and GUIDs already present keep their earlier value.
                        foreach (KeyValuePair<string, long> item in featureSizes)
                        {
                            // take only first value and ignore all others
                            // because can only be one Feature installed per Guid
                            Guid msiFeatureGuid;
                            if (MsiGuid.IsGuid(item.Key, out msiFeatureGuid))
                            {
                                if (!FeatureSizes.ContainsKey(msiFeatureGuid))
                                {
                                    FeatureSizes.Add(msiFeatureGuid, item.Value);
                                }
                                else
                                {
                                    string message = String.Format("The feature size of the feature {0} has already been inserted.", msiFeatureGuid.ToString());
                                    Log.Logger.Debug(message);
                                }
                            }
                        }

                        // The FeatureStore is built from the decoded tree and the global
                        // FeatureSizes, and the tree state can only be applied once that store
                        // exists.
                        Globals.Features = new FeatureStore(packageTree, FeatureSizes);

                        builder = new System.Text.StringBuilder();
                        foreach (string line in featureSection.AllSettings("t"))
                        {
                            builder.AppendLine(line);
                        }

                        // The result of applying the saved tree state decides whether the Info
                        // section is read.
                        decodingSucceeded = Globals.Features.TreeStateFromString(builder.ToString());
                    }
                }

                #endregion // Feature store

                #region Info store read

                if (decodingSucceeded)
                {
                    Section infoSection = iniHandler.GetSection("Info");

                    builder = new System.Text.StringBuilder();
                    foreach (string line in infoSection.AllSettings("i"))
                    {
                        builder.AppendLine(line);
                    }

                    IDictionary<string, string> info;
                    // A new InfoStore replaces the old one only when the info lines decode.
                    decodingSucceeded = torneTec.SetupGen.Bootstrapper.DataStores.InfoStore.InfoListFromString(builder.ToString(), out info);
                    if (decodingSucceeded)
                    {
                        Globals.InfoStore = new InfoStore();
                        Globals.InfoStore.Info = info;
                    }

                    // store the action db from main package
                    string localMsiPath = InstallerFiles.GetLocalMsiPackageForMaintenance(String.Empty);
                    if ((!String.IsNullOrEmpty(localMsiPath)) && File.Exists(localMsiPath))
                    {
                        MsiFile mainInstallerFile = new MsiFile(localMsiPath);
                        InstallerFiles.ActionDbData = mainInstallerFile.GetActionDbData();
                    }
                }

                #endregion // Info store read

            }
            catch (Exception exc)
            {
                // Any exception, including those from missing sections or the MsiSeqCount lookup,
                // makes the load return false instead of throwing. Stores replaced before the
                // failure stay replaced.
                ErrorState.PreMsiErrorLevel_3 = -100;
                Log.Logger.Error("Could not decode the global data. Exception: \"{0}\".",
                    exc.Message);
                decodingSucceeded = false;
            }

            // Covers both a false stage result and a caught exception, so the error level is set
            // and a generic error is logged in either case.
            if (!decodingSucceeded)
            {
                ErrorState.PreMsiErrorLevel_3 = -100;
                Log.Logger.Error("Could not decode the global data.");
                decodingSucceeded = false;
            }

            Log.Logger.Trace("Finished loading the global data from a string.");

            return decodingSucceeded;
        } // LoadFromString

        /// <summary>
        /// Reads MsiSeqCount and the properties ProductCode_Seq1 through ProductCode_SeqN, removes
        /// duplicate product codes, and maps each one that has a local cached package to its path.
        /// For example, with MsiSeqCount "3" and Seq1=X, Seq2=Y, Seq3=X, the codes X and Y are
        /// looked up once each.
        /// </summary>
        private static Dictionary<string, string> GetLocalCachedMsiFilesForMaintenance()
        {
            Log.Logger.Trace("Getting local cached msi files.");
            Dictionary<string, string> msiFilesPathList = new Dictionary<string, string>();

            IList<string> productCodesList = new List<string>();
            string sequenceCountString = Globals.Properties.GetProperty("MsiSeqCount");
            // The ArgumentNullException carries the name "sequenceCount"; in LoadFromString it is
            // caught and turned into a false result.
            if (sequenceCountString == null)
            {
                Log.Logger.Error("Could not get sequence count - value is null.");
                throw new ArgumentNullException("sequenceCount");
            }

            // int.Parse throws a FormatException on text that is not a number. A count of zero or
            // less skips the loop and yields an empty dictionary, so no feature sizes are queried.
            int sequenceCount = int.Parse(sequenceCountString);
            Log.Logger.Trace("Sequence counter is: {0}", sequenceCount);
            for (int i = 1; i <= sequenceCount; i++)
            {
                string sequenceName = String.Format("{0}{1}", "ProductCode_Seq", i);
                string currentMainProductCode = Globals.Properties.GetProperty(sequenceName);
                Log.Logger.Trace("Sequence property is: {0}", sequenceName);
                // Missing sequence properties, for example a gap at Seq2, are skipped without a
                // message.
                if (currentMainProductCode != null)
                {
                    // we can have the same msi file multiple times due to release numbers
                    if (!productCodesList.Contains(currentMainProductCode))
                    {
                        productCodesList.Add(currentMainProductCode);
                    }
                    else
                    {
                        string message = String.Format("Trying to add product code {0} more than one time.", 
                            currentMainProductCode);
                        Log.Logger.Trace(message);
                    }
                }
            }

            foreach (string msiProductCode in productCodesList)
            {
                string localCachedMsiFilePath = Globals.InstallerFiles.GetLocalMsiPackageForMaintenance(msiProductCode);

                // Product codes without a local cached package are left out of the result, so
                // their feature sizes are not queried.
                if (!string.IsNullOrEmpty(localCachedMsiFilePath))
                {
                    Log.Logger.Trace("Local package for msiProdutCode {0} is: {1}", msiProductCode, localCachedMsiFilePath);
                    if (!msiFilesPathList.ContainsKey(msiProductCode))
                        msiFilesPathList.Add(msiProductCode, localCachedMsiFilePath);
                    else
                    {
                        string message = String.Format("Trying to associate local file {0} more than one time with product code {1}.",
                            localCachedMsiFilePath, msiProductCode);
                        Log.Logger.Debug(message);
                    }
                }
            }
            return msiFilesPathList;
        }


        /// <summary>
        /// Resets the installer files, features, actions and info store to null and creates a fresh
        /// property store with its default properties. The custom property store, FeatureSizes, the
        /// size counters, matlabStore and movedSettingsFileName are left untouched.
        /// </summary>
        internal static void ClearGlobals()
        {
            InstallerFiles = null;

            Features = null;

            Properties = new PropertyStore();
            // The defaults must be added after the new store is created, because
            // AddDefaultProperties writes through Globals.Properties.
            AddDefaultProperties();

            Actions = null;

            InfoStore = null;

            Globals.GlobalsInitialized = false;
        }

        /// <summary>
        /// Like ClearGlobals, but it keeps the current property store, so the default and loaded
        /// properties survive while InitFromMsiFiles or LoadGlobalSettings can run again.
        /// </summary>
        internal static void ClearInstanceInfos()
        {
            InstallerFiles = null;

            Features = null;

            Actions = null;

            InfoStore = null;

            Globals.GlobalsInitialized = false;
        }
        #endregion // Internal methods

        #region Private methods

        #region Properties

        #region Actions

        private static void CreateGlobalActionStoreFromMsiFiles()
        {
            // Uses the action store of the first installer file only; actions from the other files
            // are not merged.
            Actions = Globals.InstallerFiles.InstallerFiles[0].Actions;
        } // CreateGlobalActionStoreFromMsiFiles

        #endregion // Actions

        #region Features

        /// <summary>
        /// Collects feature sizes from every installer file, keyed by the GUID taken from each
        /// feature ID. The first file that lists a GUID supplies its size, and features whose ID
        /// yields no GUID are skipped. The package tree comes from InstallerFiles.PackageDbData,
        /// and any failure is rethrown as an MsiAccessException.
        /// </summary>
        private static void CreateGlobalFeatureStoreFromMsiFiles()
        {
            try
            {
                Log.Logger.Trace("Creating global FeatureStore");

                Dictionary<Guid, long> customFeatureSizes = new Dictionary<Guid, long>();

                foreach (InstallerFile tmpMsiFile in Globals.InstallerFiles.InstallerFiles)
                {
                    Log.Logger.Trace("Collecting feature sizes from msi file \"{0}\".", tmpMsiFile.FileInfo.FullName);
                    foreach (MsiFeature curFeature in tmpMsiFile.MsiFeatures.Features)
                    {
                        Guid msiFeatureGuid;
                        if (MsiFeature.FeatureIdToGuid(curFeature.FeatureID, out msiFeatureGuid))
                        {
                            if (!customFeatureSizes.ContainsKey(msiFeatureGuid))
                            {
                                customFeatureSizes.Add(msiFeatureGuid, curFeature.Size);
                                Log.Logger.Trace("Feature \"{0}\", size {1} bytes.", 
                                    curFeature.FeatureID, curFeature.Size);
                            }
                            else
                            {
                                Log.Logger.Trace("Feature \"{0}\": size already collected.",
                                    curFeature.FeatureID);
                            }
                        }
                        else
                        {
                            Log.Logger.Trace("Feature \"{0}\" without embedded Guid will be ignored. Size: {1} bytes.",
                                curFeature.FeatureID, curFeature.Size);
                        }
                    }
                }

                Globals.Features = new FeatureStore(PackageTree.DeSerializePackageTree(Globals.InstallerFiles.PackageDbData), customFeatureSizes);
            }
            catch (Exception exc)
            {
                ErrorState.PreMsiErrorLevel_3 = -100;
                Log.Logger.Error("Could not create the global feature store. Exception: \"{0}\".",
                    exc.Message);
                Log.Logger.Fatal("Stack trace: {0}", Log.FullStackTrace(exc));
                throw new MsiAccessException(String.Format(
                    "Could not create the global feature store."), exc);
            }

        } // CreateGlobalFeatureStoreFromMsiFiles

        #endregion // Features

        #region MsiProperties

        /// <summary>
        /// Fill the global property store from the MSI files
        /// </summary>
        private static void CreateGlobalPropertyStoreFromMsiFiles()
        {
            Log.Logger.Trace("Filling the global property store:");

            string mainProductCode;
            // Every file is scanned. MAINPRODUCTCODE is taken from the first file that has it,
            // while the Transformations settings and special properties are applied from every
            // file in list order.
            foreach (InstallerFile msiFile in Globals.InstallerFiles.InstallerFiles)
            {
                Log.Logger.Trace("Reading properties from msi file \"{0}\".", msiFile.FileInfo.Name);

                // add the main product code if it is not already present in the global store
                if (!msiFile.MsiPropertyStore.Properties.TryGetValue("MAINPRODUCTCODE", out mainProductCode))
                {
                    Log.Logger.Warn("MSI file \"{0}\" contains no main product code.",
                        msiFile.FileInfo.FullName);
                }
                else if (!Globals.Properties.Contains("MAINPRODUCTCODE"))
                {
                    Log.Logger.Trace("Original main product code: \"{0}\".", mainProductCode);
                    Guid mainProdGuid;
                    try
                    {
                        // new Guid accepts the usual text forms, and "B" plus ToUpper normalizes
                        // them. For example, "1a2b3c4d-5e6f-4a7b-8c9d-0e1f2a3b4c5d" becomes
                        // "{1A2B3C4D-5E6F-4A7B-8C9D-0E1F2A3B4C5D}". Invalid text throws, is
                        // logged, and leads to the InvalidOperationException below.
                        mainProdGuid = new Guid(mainProductCode);
                        mainProductCode = mainProdGuid.ToString("B").ToUpper();
                        Log.Logger.Trace("Normalized main product code: \"{0}\".", mainProductCode);
                    }
                    catch (Exception exc)
                    {
                        ErrorState.PreMsiErrorLevel_3 = -100;
                        Log.Logger.Error("The main product code property is not a valid Guid. Exception: \"{0}\".",
                            exc.Message);
                        Log.Logger.Error("Stack trace: {0}", Log.FullStackTrace(exc));
                        mainProductCode = String.Empty;
                    }

                    // An invalid product code in any file stops the whole initialization instead
                    // of falling back to another file's value.
                    if (String.IsNullOrEmpty(mainProductCode))
                    {
                        Log.Logger.Fatal("Invalid main product code in MSI file \"{0}\".", msiFile.FileInfo.FullName);
                        throw new InvalidOperationException(string.Format(
                            "Invalid main product code in MSI file \"{0}\".", msiFile.FileInfo.FullName));
                    }

                    // store it as an product property
                    Globals.Properties.AddProperty("MAINPRODUCTCODE", mainProductCode);
                    Globals.Properties.AddProperty("MAINPRODUCTCODE", mainProductCode);

                    // get normalized main product code & store it as an product property
                    string cleanMainProductCode = Globals.Properties.GetProperty("MAINPRODUCTCODE");
                    char[] curlyBrackets = { '{', '}' };
                    // Stores the braced code without its braces, for example
                    // "1A2B3C4D-5E6F-4A7B-8C9D-0E1F2A3B4C5D", as CLEANMAINPRODUCTCODE.
                    cleanMainProductCode = cleanMainProductCode.Trim(curlyBrackets);
                    Globals.Properties.AddProperty("CLEANMAINPRODUCTCODE", cleanMainProductCode.ToUpper());
                }
                string transformationsFlag;
                if (msiFile.MsiPropertyStore.Properties.TryGetValue("Transformations", out transformationsFlag) 
                    && !String.IsNullOrEmpty(transformationsFlag))
                {
                    // Only "1" or "true" in any letter case turns transformations on; any other
                    // non-empty value leaves the Transformations property unset.
                    if ("1" == transformationsFlag ||
                       "true" == transformationsFlag.ToLower())
                    {
                        Log.Logger.Trace("Transformations are enabled.");
                        // store it as a product property
                        Globals.Properties.AddProperty("Transformations", "1");
                        Globals.Properties.AddProperty("Transformations", "1");
                        string transformationNamePrefix;
                        // add the transformation name prefix if it is not already present in the global store
                        if (msiFile.MsiPropertyStore.Properties.TryGetValue("TransformationsNamePrefix", out transformationNamePrefix))
                        {
                            if (!String.IsNullOrEmpty(transformationNamePrefix))
                            {
                                Log.Logger.Trace("Transformation name prefix found: \"{0}\".", transformationNamePrefix);
                                Globals.Properties.AddProperty("TransformationsNamePrefix", transformationNamePrefix);
                                Globals.Properties.AddProperty("TransformationsNamePrefix", transformationNamePrefix);
                            }
                            else
                            {
                                transformationNamePrefix = null;
                            }
                        }

                        if (transformationNamePrefix == null)
                        {
                            Globals.Properties.AddProperty("TransformationsNamePrefix", "_Set ");
                            Globals.Properties.AddProperty("TransformationsNamePrefix", "_Set ");
                        }
                    }
                }

                // initialize special properties (e.g. registered PropertyTransformer)
                foreach (KeyValuePair<string, string> item in msiFile.MsiPropertyStore.SpecialProperties)
                {
                    Globals.Properties.AddProperty(item.Key, item.Value);
                    Globals.Properties.AddProperty(item.Key, item.Value);
                }
            }

            // be sure that there is a main product code
            if (!Globals.Properties.Contains("MAINPRODUCTCODE"))
            {
                ErrorState.PreMsiErrorLevel_3 = -100;
                Log.Logger.Fatal("None of the MSI files contains a valid main product code.");
                throw new InvalidOperationException("None of the MSI files contains a valid main product code.");
            }
        } // CreateGlobalPropertyStoreFromMsiFiles

        /// <summary>
        /// Takes the info store of the first installer file only.
        /// </summary>
        private static void CreateGlobalInfoStoreFromMsiFiles()
        {
            // assert: all msi files have the same info 
            Globals.InfoStore = Globals.InstallerFiles.InstallerFiles[0].InfoStore;
        } // CreateGlobalInfoStoreFromMsiFiles

        /// <summary>
        /// Takes the custom property store of the first installer file only; InitFromMsiFiles later
        /// merges its Info into the global properties.
        /// </summary>
        private static void CreateGlobalCustomPropertyStoreFromMsiFiles()
        {
            // assert: all msi files have the same custom properties
            Globals.CustomPropertyStore = Globals.InstallerFiles.InstallerFiles[0].CustomPropertyStore;
        } // CreateGlobalCustomPropertyStoreFromMsiFiles

        /// <summary>
        /// Replaces any existing store with a new, empty one.
        /// </summary>
        internal static void CreateMatlabStore()
        {
            matlabStore = new MatlabStore();
        } // CreateMatlabStore

        internal static void ReadDefaultTargetDir()
        {
            // Runs only when DSTARGETDIR already exists in the store; otherwise nothing is read
            // and no property changes.
            if (Globals.Properties.Contains("DSTARGETDIR"))
            {
                string searcPath = Globals.Properties.GetProperty("MsiSearchPath");
                string defaultTargetDir = Globals.Properties.GetProperty("DSTARGETDIR");

                // Plain string concatenation, so MsiSearchPath must end with a separator, as in
                // "C:\Media\" + "SetupInfo.xml". If the property is missing, the result is just
                // "SetupInfo.xml", which is resolved against the current directory.
                searcPath += "SetupInfo.xml";
                FileInfo fileInfo = new FileInfo(searcPath);
                if (!fileInfo.Exists)
                {
                    string Message = String.Format("File {0} does not exist.", searcPath);
                    ErrorState.PreMsiErrorLevel_3 = -100;
                    throw new BootstrapperException(Message);
                }

                XmlDocument document = new XmlDocument();
                // A null XmlResolver stops the document from fetching external DTDs or entities
                // while loading.
                document.XmlResolver = null;
                try
                {
                    document.Load(fileInfo.FullName);
                }
                catch (XmlException ex)
                {
                    ErrorState.PreMsiErrorLevel_3 = -100;
                    throw new BootstrapperException("Error loading SetupInfo.xml - xml is not valid: " + ex.Message);
                }

                XmlNode setupInfo = document.DocumentElement;

                XmlAttribute defaultTargetDirNode = setupInfo.Attributes["DefaultTargetDir"];
                // A DefaultTargetDir attribute on the root element replaces the current property
                // value; without it, the existing DSTARGETDIR is expanded and stored again.
                if (defaultTargetDirNode != null)
                {
                    defaultTargetDir = defaultTargetDirNode.InnerText;
                }

                // Bracketed variables in the value are expanded by
                // VariablePattern.ReplaceVariables before it is stored back as DSTARGETDIR.
                string defaultTargetDirVariableDirTranslated = VariablePattern.ReplaceVariables(defaultTargetDir);
                Globals.Properties.AddProperty("DSTARGETDIR", defaultTargetDirVariableDirTranslated);
                Log.Logger.Info("ShowGetInstallPathDialog: property \"{0}\" exists. Value: \"{1}\" translated: \"{2}\"",
                    "DSTARGETDIR", defaultTargetDir, defaultTargetDirVariableDirTranslated);
            }
        }

        private static void ReadReleaseVersion()
        {
            #region Add default release version for Uihandler
            // Otherwise no RELEASEVERSION when running first time and exiting
            Globals.Properties.AddProperty("RELEASEVERSION", "7.0");
            #endregion

            // Reads the same SetupInfo.xml as ReadDefaultTargetDir, under the same rule that
            // MsiSearchPath must end with a separator. A missing file throws after the default
            // RELEASEVERSION has already been stored.
            string searcPath = Globals.Properties.GetProperty("MsiSearchPath");
            searcPath += "SetupInfo.xml";
            FileInfo fileInfo = new FileInfo(searcPath);
            if(!fileInfo.Exists)
            {
                string Message = String.Format("File {0} does not exist.", searcPath);
                ErrorState.PreMsiErrorLevel_3 = -100;
                throw new BootstrapperException(Message);
            }

            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            try
            {
                document.Load(fileInfo.FullName);
            }
            catch (XmlException ex)
            {
                ErrorState.PreMsiErrorLevel_3 = -100;
                throw new BootstrapperException("Error loading SetupInfo.xml - xml is not valid: " + ex.Message);
            }
            XmlNode setupInfo = document.DocumentElement;

            XmlAttribute releaseVersion = setupInfo.Attributes["ReleaseVersion"];
            if (releaseVersion != null)
            {
                Globals.Properties.AddProperty("RELEASEVERSION", releaseVersion.InnerText);
            }

            string helpdeskTarget = Environment.GetEnvironmentVariable("CommonProgramFiles");
            string helpdeskVersion = "7.0";
            // An empty ReleaseVersion attribute still sets RELEASEVERSION to empty above, but the
            // HelpDesk paths fall back to "7.0". With version "7.0" the target ends in
            // "\torneTec\HelpDesk 7.0".
            if (releaseVersion != null && releaseVersion.InnerText != String.Empty)
            {
                helpdeskVersion = releaseVersion.InnerText;
            }
            // Makes sure exactly one separator sits between the common program files folder and
            // the appended subfolder.
            if (!helpdeskTarget.EndsWith(Path.DirectorySeparatorChar.ToString()))
                helpdeskTarget += Path.DirectorySeparatorChar;
            helpdeskTarget += "torneTec\\HelpDesk " + helpdeskVersion;
            Globals.Properties.AddProperty("DSDOKUTARGET", helpdeskTarget);

            // Builds the program folder from the all-users programs folder, a HelpDesk subfolder
            // and the versioned name. For example, version "8.1" gives
            // "<programs>\HelpDesk\HelpDesk 8.1".
            string helpdeskProgramFolder = torneTec.SetupGen.Helpers.ShortcutHelpers.GetAllUsersProgramFolder();
            helpdeskProgramFolder += Path.DirectorySeparatorChar + "HelpDesk" + Path.DirectorySeparatorChar;
            helpdeskProgramFolder += "HelpDesk " + helpdeskVersion;

            // add the installed helpdesk program folder name, for uninstall if not present
            Globals.Properties.AddProperty("HELPDESKPROGRAMFOLDER", helpdeskProgramFolder);
        } // ReadReleaseVersion

        #region Default properties

        /// <summary>
        /// These properties are only used if the values of these properties are not overridden by the
        /// product MSI files.
        /// These properties are not added to the serializable properties of the product ("installed media"),
        /// and therefore they are removed from memory when finishing the product run and are re-created 
        /// the next run.
        /// </summary>
        private static void AddDefaultProperties()
        {
            // get the default language
            string defaultLangId = "00";
            RegistryKey rk;
            try
            {
                // InstallLanguage holds a four-digit hex language ID. Substring(2, 2) keeps its
                // last two digits, so "0407" gives "07". A missing value falls back to "0000" and
                // gives "00", and any failure, such as a short string or a value that is not a
                // string, also gives "00".
                rk = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Nls\Language");
                if (rk != null)
                {
                    defaultLangId = (string)rk.GetValue("InstallLanguage", "0000");
                    defaultLangId = defaultLangId.Substring(2, 2); // primary language
                }
            }
            catch (Exception)
            {
                defaultLangId = "00";
            } // end try 

            Globals.Properties.AddDefaultProperty("OSInstallLanguageId", defaultLangId);
            

            // OS version
            MsiVersion osVersion = Helpers.GetOsVersionInfo();
            Globals.Properties.AddDefaultProperty("OSVersionMajor", osVersion.MajorVersion.ToString());
            Globals.Properties.AddDefaultProperty("OSVersionMinor", osVersion.MinorVersion.ToString());
            Globals.Properties.AddDefaultProperty("OSVersionBuild", osVersion.BuildNumber.ToString());
            Globals.Properties.AddDefaultProperty("OSVersionRevision", osVersion.RevisionNumber.ToString());

            // OS Name
            Globals.Properties.AddDefaultProperty("OSName", OsInfo.GetOSString());

            // OS Bit size 
            int bitSize = OsInfo.GetOsBitSize();
            // When the bit size is reported as 0, OSBitSize is left undefined instead of being set
            // to "0".
            if (bitSize != 0)
            {
                Globals.Properties.AddDefaultProperty("OSBitSize", bitSize.ToString());
            }

            // running bootstrapper information
            Globals.Properties.AddDefaultProperty("RunningBootstrapperPath", System.Windows.Forms.Application.StartupPath);
            if (!string.IsNullOrEmpty(CmdLineOptions.ClOptions.SearchPath))
            {
                DirectoryInfo searchdir = null;
                try
                {
                    // DirectoryInfo turns a relative search path into an absolute one based on the
                    // current directory, for example ".\media" becomes "<current dir>\media". If
                    // the path is invalid, the constructor throws and the raw command-line text is
                    // stored instead.
                    searchdir = new DirectoryInfo(CmdLineOptions.ClOptions.SearchPath);
                }
                catch { }
                if (searchdir != null)
                {
                    if (!searchdir.FullName.Equals(CmdLineOptions.ClOptions.SearchPath))
                    {
                        Log.Logger.Trace("Resolve \"{0}\" to \"{1}\"",
                            CmdLineOptions.ClOptions.SearchPath, searchdir.FullName);
                    }
                    Globals.Properties.AddDefaultProperty("SearchPath", searchdir.FullName);
                }
                else
                {
                    Globals.Properties.AddDefaultProperty("SearchPath", CmdLineOptions.ClOptions.SearchPath);
                }

            }
            else
            {
                // Without a command-line search path, SearchPath defaults to the folder of the
                // running executable.
                Globals.Properties.AddDefaultProperty("SearchPath", System.Windows.Forms.Application.StartupPath);
            }
            Globals.Properties.AddDefaultProperty("_BsLogTMPDir", Helpers.LoggingDirFullName);

            // add some well known system folders 
            // programs folder
            string wellKnownFolder = Filesystem.EndWithPathSeperator(Environment.GetEnvironmentVariable("ProgramFiles"));
            Globals.Properties.AddDefaultProperty("ProgramFilesFolder", wellKnownFolder);

            // get the 64bit OS program folder 
            wellKnownFolder = Filesystem.EndWithPathSeperator(Environment.GetEnvironmentVariable("ProgramW6432"));
            // ProgramFiles64Folder is added only when the result is non-empty; the other folders
            // are added without this check.
            if (!String.IsNullOrEmpty(wellKnownFolder))
                Globals.Properties.AddDefaultProperty("ProgramFiles64Folder", wellKnownFolder);

            // desktop folder
            wellKnownFolder = Filesystem.EndWithPathSeperator(torneTec.SetupGen.Helpers.ShortcutHelpers.GetAllUsersDesktopFolder());
            Globals.Properties.AddDefaultProperty("DesktopFolder", wellKnownFolder);

            // programs group folder
            wellKnownFolder = Filesystem.EndWithPathSeperator(torneTec.SetupGen.Helpers.ShortcutHelpers.GetAllUsersProgramFolder());
            Globals.Properties.AddDefaultProperty("ProgramMenuFolder", wellKnownFolder);

            // common files folder
            wellKnownFolder = Filesystem.EndWithPathSeperator(Environment.GetEnvironmentVariable("CommonProgramFiles"));
            Globals.Properties.AddDefaultProperty("CommonFilesFolder", wellKnownFolder);

            // 64bit common files folder
            wellKnownFolder = Filesystem.EndWithPathSeperator(Environment.GetEnvironmentVariable("CommonProgramW6432"));
            Globals.Properties.AddDefaultProperty("CommonFiles64Folder", wellKnownFolder);

            // appdata common folder
            wellKnownFolder = Filesystem.EndWithPathSeperator(Environment.GetEnvironmentVariable("ProgramData"));
            Globals.Properties.AddDefaultProperty("CommonAppDataFolder", wellKnownFolder);

            // system folder
            wellKnownFolder = Filesystem.EndWithPathSeperator(Path.Combine(Environment.GetEnvironmentVariable("windir"), "System32"));
            Globals.Properties.AddDefaultProperty("SystemFolder", wellKnownFolder);

            // temp folder
            wellKnownFolder = Filesystem.EndWithPathSeperator(Path.GetTempPath());
            Globals.Properties.AddDefaultProperty("TempFolder", wellKnownFolder);

            // default GCC 3.4.5 path
            Globals.Properties.AddDefaultProperty("SDGCC345_ROOT", "[%CommonProgramFiles]\\torneTec\\GCC3.4.5");

            // These flags start at "0" so conditions that read them always find a value.
            Globals.Properties.AddDefaultProperty("_BsOfflineSimulatorIsInstalled", "0");
            Globals.Properties.AddDefaultProperty("_BsSDIsInstalled", "0");
            
            Globals.Properties.AddDefaultProperty("_BsDSOffsimInstalled", "0");
            
            Globals.Properties.AddDefaultProperty("_BsGCC345Installed", "0");


            // Check for Mastersetup mode (some values are stored in registry)
            Globals.Properties.AddDefaultProperty("_BsMasterSetupEnabled", "0");

            // Master setup mode is checked only for an install run without a load file. The
            // registry key must hold more than one value; only then are LICENSEFILE,
            // LICENSE_SERVER_NAME, a positive LICENSE_SERVER_PORT and EULAACCEPTED taken from it.
            if (CmdLineOptions.ClOptions.Install && string.IsNullOrEmpty(CmdLineOptions.ClOptions.LoadFileName))
            {
                RegistryKey MasterSetupRegKey = Registry.LocalMachine.OpenSubKey(@"Software\torneTec\MasterSetup\Settings");
                #region Masterinstaller Mode
                if (MasterSetupRegKey != null && MasterSetupRegKey.ValueCount > 1)
                {
                    Globals.Properties.AddDefaultProperty("_BsMasterSetupEnabled", "1");
                    Log.Logger.Trace("Master Setup mode detected.");

                    object regObject = null;
                    string regObjValue = string.Empty;

                    regObject = MasterSetupRegKey.GetValue("KeyDiskPath");
                    if (regObject != null)
                    {
                        regObjValue = Convert.ToString(regObject);
                        Globals.Properties.AddDefaultProperty("LICENSEFILE", regObjValue);
                    }

                    regObjValue = string.Empty;
                    regObject = MasterSetupRegKey.GetValue("LicServerName");
                    if (regObject != null)
                    {
                        regObjValue = Convert.ToString(regObject);
                        Globals.Properties.AddDefaultProperty("LICENSE_SERVER_NAME", regObjValue);
                    }

                    regObject = MasterSetupRegKey.GetValue("LicServerPort");
                    if (regObject != null)
                    {
                        int port = Convert.ToInt32(regObject);
                        // A port of zero or less leaves LICENSE_SERVER_PORT unset.
                        if (port > 0)
                            Globals.Properties.AddDefaultProperty("LICENSE_SERVER_PORT", port.ToString());
                    }

                    regObjValue = string.Empty;
                    regObject = MasterSetupRegKey.GetValue("EULAaccepted");
                    if (regObject != null)
                    {
                        regObjValue = Convert.ToString(regObject);
                        Globals.Properties.AddDefaultProperty("EULAACCEPTED", regObjValue);
                    }

                    MasterSetupRegKey.Close();
                    // Returns after closing the key. This is the last step of the method, so
                    // nothing is skipped.
                    return;
                }
                #endregion
            }
            // Clean Registry if no MasterSetup mode
            else if (!CmdLineOptions.ClOptions.Cascaded)
            {
                // The master setup key is removed only when the run is neither an install without
                // a load file nor cascaded. An install without a load file never removes it, even
                // when master setup mode was not detected.
                Helpers.RemoveMasterSetupKey();
            }
        } // AddDefaultProperties

        #endregion // Default properties

        #endregion // MsiProperties

        #endregion // Properties

        #endregion // Private methods
    } // Globals
} // torneTec.SetupGen.Bootstrapper.DataStores
