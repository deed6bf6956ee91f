/*
 * Finds the MSI packages of a setup and runs Windows Installer transactions that install, repair
 * or uninstall them. The scanning constructor sorts the packages by their MsiInstallSequence value
 * into the parallel InstallerFiles and InstallerFileInfos lists. The string constructor rebuilds
 * only the info list after a restart. The static Install, RepairInstalledFeatures and Uninstall
 * take their packages from Globals.InstallerFiles or from the main product's ARP entry. Each opens
 * one named transaction, sets the path extension registry value, configures each product in turn,
 * then commits or rolls back. Reboot result codes 1641 and 3010 count as success and set
 * _BsMsiRebootNeeded.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.Win32;
using torneTec.SetupGen.Bootstrapper.CommandLineOptions;
using torneTec.SetupGen.Bootstrapper.ErrorStates;
using torneTec.SetupGen.Bootstrapper.UserInterface;
using torneTec.SetupGen.Bootstrapper.UserInterface.Forms.Resources;
using torneTec.SetupGen.Helpers;
using torneTec.SetupGen.Helpers.Arp;
using torneTec.SetupGen.Helpers.Logging;
using torneTec.SetupGen.Helpers.MsiFileAccess;
using torneTec.SetupGen.Helpers.MsInstallerInterface;
using torneTec.SetupGen.Helpers.MsiGuid;
using torneTec.SetupGen.Helpers.Parser;

namespace torneTec.SetupGen.Bootstrapper.DataStores
{
    public class InstallerFileStore
    {
        /// <summary>
        /// Holds one InstallerFile per package, at index install sequence minus one. The scanning
        /// constructor fills it. The restart constructor leaves it empty, so code that runs after a
        /// restart can only use the info list.
        /// </summary>
        private IList<InstallerFile> m_InstallerFiles = new List<InstallerFile>();
        /// <summary>
        /// Parallel to m_InstallerFiles: slot i describes the package with install sequence i + 1.
        /// Install walks this list, so its order is the order in which packages are installed and
        /// in which their product codes are handed to the ARP entry.
        /// </summary>
        private IList<InstallerFileInfo> m_InstallerFileInfos = new List<InstallerFileInfo>();
        /// <summary>
        /// Package and action database data are taken from the sequence-1 package only. Both stay
        /// null when the store is rebuilt from a string.
        /// </summary>
        private byte[] m_PackageDbData;
        private byte[] m_ActionDbData;

        /// <summary>
        /// Sentinel results returned in place of a Windows Installer code when the wrapped call
        /// throws, so callers can tell an exception from a code the installer returned. Install,
        /// for example, skips its own message box when MsiInstall returns InstallProductException,
        /// because MsiInstall has already logged the exception.
        /// </summary>
        private const UInt32 BeginTransactionException = 0xA0000001;
        private const UInt32 EndTransactionException = 0xA0000002;
        private const UInt32 InstallProductException = 0xA0000003;
        private const UInt32 ReinstallProductException = 0xA0000004;
        private const UInt32 ConfigureProductException = 0xA0000005;

        #region InstallerFileInfo
        /// <summary>
        /// Describes one package in a form that can be written to and read back from a string: its
        /// path, its product code, its sequence and its installable features. FeatureGuids and
        /// FeatureIds are parallel lists. The scanning constructor adds to both together, so
        /// FeatureIds[i] is the feature whose ID yields FeatureGuids[i], and
        /// CollectFeaturesToInstall relies on that pairing when it maps a Guid back to an ID.
        /// </summary>
        public class InstallerFileInfo
        {
            private string pathName;
            /// <summary>
            /// MsiInstall may rewrite this path in place through
            /// Helpers.ReplaceMsiSearchPathInPathFileName. The new value then stays in the shared
            /// info list for later use.
            /// </summary>
            internal string PathName
            {
                get { return pathName;  }
                set { pathName = value; }
            }

            private string productCode;
            internal string ProductCode
            {
                get { return productCode; }
                set { productCode = value; }
            }

            private UInt32 installSequence;
            /// <summary>
            /// A 1-based sequence read from MsiInstallSequence. The scanning constructor stores the
            /// package at list index InstallSequence - 1.
            /// </summary>
            internal UInt32 InstallSequence
            {
                get { return installSequence; }
                set { installSequence = value; }
            }

            /// <summary>
            /// The Guids of the features.
            /// </summary>
            private IList<Guid> featureGuids;
            internal IList<Guid> FeatureGuids
            {
                get { return featureGuids; }
                set { featureGuids = value; }
            }

            /// <summary>
            /// The ids of the features.
            /// </summary>
            private IList<string> featureIds;
            internal IList<string> FeatureIds
            {
                get { return featureIds; }
                set { featureIds = value; }
            }


        }
        #endregion InstallerFileInfo

        #region properties
        /// <summary>
        /// Returns the field itself, so callers see the live list. While the scanning constructor
        /// runs, this list still holds null slots for packages not yet processed.
        /// </summary>
        internal IList<InstallerFile> InstallerFiles
        {
            get { return m_InstallerFiles; }
        }

        internal IList<InstallerFileInfo> InstallerFileInfos
        {
            get { return m_InstallerFileInfos; }
            private set { m_InstallerFileInfos = value; }
        }

        internal byte[] PackageDbData
        {
            get { return m_PackageDbData; }
            private set { m_PackageDbData = value; }
        }

        internal byte[] ActionDbData
        {
            get { return m_ActionDbData; }
            set { m_ActionDbData = value; }
        }
        #endregion properties

        /// <summary>
        /// Contructs a store of all msi files in the specified search directory.
        /// </summary>
        /// <param name="searchPath">Given search path (can be an URL).</param>
        /// <param name="wildcard">A wildcard like "*.msi".</param>
        internal InstallerFileStore(string searchPath, string wildcard)
        {
            // The failures below each set PreMsiErrorLevel_3 to -100 and leave the constructor as
            // MsiAccessException. A caller therefore sees one exception type for every scanning
            // error, with the cause as inner exception where there was one.
            if (String.IsNullOrEmpty(searchPath))
            {
                throw new ArgumentNullException("searchPath", "searchPath must not be empty.");
            }

            if (String.IsNullOrEmpty(wildcard))
            {
                throw new ArgumentNullException("wildcard", "wildcard must not be empty.");
            }

            // find target directory
            Log.Logger.Trace(@"Collecting MSI files from path ""{0}"", MSI wildcard: ""{1}""",
                                 searchPath, wildcard);
            String[] msiFilenames;
            Int32 count;
            try
            {
                // get all msi files in the specified path (including subdirectories)
                // create return arrays
                msiFilenames = Directory.GetFiles(searchPath, wildcard, SearchOption.AllDirectories);

                // Pre-fills both lists with one null per file found, so that each package can be
                // stored by its sequence number whatever the directory listing order. With three
                // files the lists get slots 0 to 2, and a package whose sequence is 2 lands in
                // slot 1.
                for (count = 0; count < msiFilenames.Length; count++)
                {
                    InstallerFiles.Add(null);
                    InstallerFileInfos.Add(null);
                }

                Log.Logger.Trace("Found the following MSI files:");
                foreach (String file in msiFilenames)
                {
                    Log.Logger.Trace("    {0}", file);
                }

            }
            catch (Exception e)
            {
                // Search errors from Directory.GetFiles, such as a missing directory or a denied
                // subdirectory, end the constructor before any package is opened.
                ErrorState.PreMsiErrorLevel_3 = -100;
                Log.Logger.Fatal(@"Error collecting MSI files in path ""{0}{1}"", exception: ""{2}"".",
                                     searchPath, wildcard, e.Message);
                Log.Logger.Fatal("Stack trace: {0}", Log.FullStackTrace(e));
                throw new MsiAccessException(
                    String.Format(@"Error collecting MSI files in path ""{0}{1}"".", searchPath, wildcard), e);
            }


            // create the files and file infos
            Int32 processedCount = 0;
            // For each file the loop opens it, reads and checks its sequence, stores it in its
            // slot, publishes its codes, builds its InstallerFileInfo and closes the database
            // again. Any failure throws out of the constructor, so the remaining files are not
            // processed.
            foreach (String msiFilename in msiFilenames)
            {
                processedCount++;
                Log.Logger.Trace("Processing MSI file \"{0}\".", msiFilename);

                // open msi
                InstallerFile installerFile = null;
                try
                {
                    // Opening the package gives access to its info table, its features and its
                    // product and upgrade codes. All of these are read below, before the database
                    // is closed at the end of the iteration.
                    installerFile = new InstallerFile(msiFilename);
                }
                catch (Exception e)
                {
                    ErrorState.PreMsiErrorLevel_3 = -100;
                    Log.Logger.Fatal(@"Error opening MSI file ""{0}"", exception: ""{1}"".", msiFilename, e.Message);
                    Log.Logger.Fatal("Stack trace: {0}", Log.FullStackTrace(e));

                    // When opening fails, every package opened so far is disposed, null slots are
                    // skipped, and InstallerFiles is emptied. No half-built set of open packages
                    // then stays reachable through the store.
                    foreach (InstallerFile installerfile in InstallerFiles)
                    {
                        if (installerfile != null)
                        {
                            installerfile.Dispose();
                        }
                    }
                    InstallerFiles.Clear();
                    throw new MsiAccessException(String.Format(@"Error opening MSI file ""{0}"".", msiFilename), e);
                }

                // process sequence number, must be unique
                String installSequenceString;
                Int32 installSequence;
                // The sequence comes from the package's own info table. A package without an
                // MsiInstallSequence entry is rejected, which stops the whole scan.
                if (installerFile.InfoStore.Info.TryGetValue("MsiInstallSequence", out installSequenceString))
                {
                    try
                    {
                        // Int32.Parse throws on non-numeric text, and the check below rejects 0
                        // and negative values. Both paths end in the same catch, which wraps the
                        // cause. For example "abc" and "0" are both reported as invalid install
                        // sequence values.
                        installSequence = Int32.Parse(installSequenceString);
                        if (0 >= installSequence)
                        {
                            throw new MsiAccessException("Invalid msi install sequence value in Table CT_BS_Info: must not be less than 1");
                        }
                    }
                    catch (Exception e)
                    {
                        ErrorState.PreMsiErrorLevel_3 = -100;
                        Log.Logger.Fatal(@"Invalid msi install sequence value ""{0}"" found in MSI file ""{1}"", exception: ""{2}"".",
                                             installSequenceString, msiFilename, e.Message);
                        Log.Logger.Fatal("Stack trace: {0}", Log.FullStackTrace(e));
                        throw new MsiAccessException(
                            String.Format(@"Invalid msi install sequence value ""{0}"" found in MSI file ""{1}"".", installSequenceString, msiFilename), e);
                    }

                    // The sequence must also fit the number of files found. With 3 files, a value
                    // of 4 is out of range; as the message says, a package of the set may be
                    // missing from the search path.
                    if (0 > installSequence || msiFilenames.Length < installSequence)
                    {
                        String message = String.Format(@"Msi install sequence value (""{1}"") out of range in MSI file ""{0}"". Maybe one or more recommended .msi files are missing!",
                                                       msiFilename, installSequenceString);
                        ErrorState.PreMsiErrorLevel_3 = -100;
                        Log.Logger.Error(message);
                        throw new MsiAccessException(message);
                    }
                }
                else
                {
                    ErrorState.PreMsiErrorLevel_3 = -100;
                    String message = String.Format(@"No msi install sequence found in MSI file ""{0}"".", msiFilename);
                    Log.Logger.Error(message);
                    throw new MsiAccessException();
                }

                // Each sequence value may be used only once. N files must take N distinct values
                // in 1..N, so a scan that finishes without an exception fills every slot, and both
                // lists end up ordered by sequence.
                if (null != InstallerFiles[installSequence - 1])
                {
                    String message =
                        String.Format(@"Duplicate sequence number ""{0}"" found in MSI file ""{1}"".", installSequence,
                                      msiFilename);
                    ErrorState.PreMsiErrorLevel_3 = -100;
                    Log.Logger.Error(message);
                    throw new MsiAccessException(message);
                }

                InstallerFiles[installSequence - 1] = installerFile;
                // The sequence-1 package acts as the main package. Its product and upgrade codes
                // become the ProductCode and UpgradeCode properties, and its package and action
                // database data are kept in this store.
                if (1 == installSequence)
                {
                    Globals.Properties.AddProperty("ProductCode", InstallerFiles[0].ProductCode);
                    Globals.Properties.AddProperty("UpgradeCode", InstallerFiles[0].UpgradeCode);
                    PackageDbData = InstallerFiles[0].GetPackageDbData();
                    ActionDbData = InstallerFiles[0].GetActionDbData();
                }

                // Per-package codes are published as ProductCode_Seq<n> and UpgradeCode_Seq<n>;
                // for sequence 2 that is ProductCode_Seq2. MsiSeqCount is rewritten on each pass
                // with the number of files processed so far, so after a full scan it equals the
                // file count.
                Globals.Properties.AddProperty("ProductCode_Seq" + installSequence, InstallerFiles[installSequence - 1].ProductCode);
                Globals.Properties.AddProperty("UpgradeCode_Seq" + installSequence, InstallerFiles[installSequence - 1].UpgradeCode);
                Globals.Properties.AddProperty("MsiSeqCount",  processedCount.ToString());

                // create file info
                InstallerFileInfo msiFileInfo = new InstallerFileInfo();
                // The info keeps the package's own product code, without any instance digit.
                // Install and MsiInstall derive instance codes from it when they need them.
                msiFileInfo.PathName = msiFilename;
                msiFileInfo.ProductCode = installerFile.ProductCode;
                msiFileInfo.InstallSequence = (UInt32) installSequence;
                msiFileInfo.FeatureGuids = new List<Guid>();
                msiFileInfo.FeatureIds = new List<String>();

                // find installable features
                Log.Logger.Trace("Collecting installable features from the msi-features.");
                // Only features whose ID MsiFeature.FeatureIdToGuid can turn into a Guid count as
                // installable. Other features are logged and left out of both lists, so Install
                // does not name them in an Addlocal or Remove list.
                foreach (MsiFeature feature in installerFile.MsiFeatures.Features)
                {
                    Guid guid;
                    if (MsiFeature.FeatureIdToGuid(feature.FeatureID, out guid))
                    {
                        Log.Logger.Trace("Found feature \"{0}\", ID \"{1}\".", guid, feature.FeatureID);
                        msiFileInfo.FeatureGuids.Add(guid);
                        msiFileInfo.FeatureIds.Add(feature.FeatureID);
                    }
                    else
                    {
                        Log.Logger.Trace("MsiFileStore: Ignoring feature \"{0}\" that does not have a valid Guid in its name.", feature.FeatureID);
                    }
                }
                Log.Logger.Trace("Finished collecting installable features from the msi-features.");

                InstallerFileInfos[installSequence - 1] = msiFileInfo;
                Log.Logger.Trace("Finished processing MSI file \"{0}\".", msiFilename);

                Log.Logger.Trace("Disposing the msi database interface.");
                // Only the database is closed here. The InstallerFile object stays in
                // InstallerFiles, and later installs work from the path stored in the info.
                installerFile.CloseMsiFile();
            }

            // The lists were pre-filled with one slot per file, so Count here is the number of
            // files found. This fires only when the search matched nothing.
            if (InstallerFiles.Count == 0)
            {
                ErrorState.PreMsiErrorLevel_3 = -100;
                Log.Logger.Fatal(@"No MSI file found in path ""{0}{1}"".", searchPath, wildcard);

                throw new MsiAccessException(String.Format(@"No MSI file found in path ""{0}{1}"".", searchPath, wildcard));
            }
        }

        /// <summary>
        /// Constructs the installer file infos from a previously produced string.
        /// This constructor is used after a restart. The msi files are not saved.
        /// </summary>
        /// <param name="msiFileInfoString">A string produced by <code>InstallerFileInfoListToString</code>.</param>
        internal InstallerFileStore(string msiFileInfoString)
        {
            // Used after a restart. Only InstallerFileInfos is rebuilt; InstallerFiles stays empty
            // and PackageDbData stays null. A string that does not parse leaves the info list
            // empty without throwing, while an exception raised during reading is rethrown.
            InstallerFileInfoListFromString(msiFileInfoString);
        }

        private InstallerFileStore()
        {}

        #region static methods
        /// <summary>
        /// Performs an installation of the given features of all installed msi files.
        /// Generates and writes the product's ARP entry.
        /// </summary>
        ///
        /// <exception cref="T:System.ArgumentNullException">If <code>mainProductCode</code> is
        /// <code>null</code> or empty.</exception>
        /// <exception cref="T:System.ArgumentNullException">If <code>transactionName</code> is
        /// <code>null</code> or empty.</exception>
        /// <exception cref="T:System.ArgumentNullException">If <code>bootstrapperPathName</code> is
        /// <code>null</code>.</exception>
        /// <exception cref="T:torneTec.SetupGen.Helpers.MsInstallerInterface.MsiInstallException">Any error in MSI API function usage.
        /// </exception>
        /// <exception cref="T:torneTec.SetupGen.Helpers.MsInstallerInterface.MsiAccessException">Some error occurred in an MSI API function.</exception>
        ///
        /// <returns>The path name of the written ARP entry, or an empty string if no entry was written.</returns>
        internal static String Install(String mainProductCode, String transactionName, IDictionary<String, String> installProperties,
            ICollection<Guid> installFeatureGuids, String bootstrapperPathName)
        {
            // remove product and upgrade code before using the properties to install
            IDictionary<String, String> propertiesToInstall = installProperties;
            // propertiesToInstall refers to the caller's dictionary, so ProductCode and
            // UpgradeCode are removed from it as well. They are kept off the MSI command line,
            // which receives MAINPRODUCTCODE instead.
            propertiesToInstall.Remove("ProductCode");
            propertiesToInstall.Remove("UpgradeCode");

            // mark the installation as failed until it has succeeded
            Globals.Properties.AddProperty("_BsMsiInstallFailed", "1");

            // check params
            if (String.IsNullOrEmpty(mainProductCode))
            {
                // The argument and state checks run after _BsMsiInstallFailed has been set, so a
                // rejected call still leaves the failure flag in place.
                ErrorState.PreMsiErrorLevel_3 = -100;
                throw new ArgumentNullException("mainProductCode", "mainProductCode must not be empty.");
            }
            // Install reads its packages from the global store rather than from an instance. An
            // empty global info list is therefore rejected before any transaction is opened.
            if (null == Globals.InstallerFiles.InstallerFileInfos || 0 == Globals.InstallerFiles.InstallerFileInfos.Count)
            {
                ErrorState.PreMsiErrorLevel_3 = -100;
                throw new ArgumentNullException("transactionName", "transactionName must not be empty.");
            }
            if (String.IsNullOrEmpty(transactionName))
            {
                ErrorState.PreMsiErrorLevel_3 = -100;
                throw new ArgumentNullException("transactionName", "transactionName must not be empty.");
            }
            if (null == bootstrapperPathName)
            {
                throw new ArgumentNullException("bootstrapperPathName", "bootstrapperPathName must not be null.");
            }
            // anyMsiInstalled records whether any package had features to configure.
            // installSuccess turns false on a failed package unless --norollback is set.
            // writeArpEntry turns false if ending the transaction fails. The ARP entry is written
            // only when all three hold and noArp is false.
            Boolean anyMsiInstalled = false;
            Boolean installSuccess = true;
            Boolean writeArpEntry = true;
            // An empty bootstrapper path means no ARP entry is written. For instance installs it
            // also selects MSIINSTANCEGUID with a derived product code instead of
            // MSINEWINSTANCE=1.
            Boolean noArp = bootstrapperPathName == null || 0 == bootstrapperPathName.Length;

            // process instance arguments
            char instanceChar = InstanceGuids.GetLastDigit(mainProductCode);

            // create usual properties string
            StringBuilder msiProperties = PropertiesToString(propertiesToInstall, mainProductCode);

            // seek global transaction id
            UInt32 globalTransactionId;
            // The transaction must start before any package is touched. If it cannot start,
            // nothing is installed and the error is shown unless NoGui or Cascaded is set.
            // MsiInstallException is then thrown outside the try below, so no end-transaction call
            // follows.
            UInt32 beginTransactionIdResult = MsiBeginTransaction(transactionName, out globalTransactionId);
            if (0 != beginTransactionIdResult)
            {
                ErrorState.PreMsiErrorLevel_3 = -100;
                Log.Logger.Fatal("Can't begin MSI installation sequence. The returned error was: {0} (0x{0:x8}).", beginTransactionIdResult);
                Log.Logger.Fatal("MSI Message: {0}.", Msi.MsiErrorMessage(beginTransactionIdResult));
                if (!CmdLineOptions.ClOptions.NoGui && !CmdLineOptions.ClOptions.Cascaded)
                {
                    MessageBox.Show(BackgroundWindow.backgroundForm,
                                    String.Format("Can't begin MSI installation sequence. The returned error was: {0} (0x{0:x8}). {1}",
                                                  beginTransactionIdResult, Msi.MsiErrorMessage(beginTransactionIdResult)),
                                    Resources.Title_TornetecSetup,
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                throw new MsiInstallException(
                    String.Format("Can't begin MSI installation sequence. The returned error was: {0} (0x{0:x8}).",
                                  beginTransactionIdResult));
            }

            // The path extension value is set only after the transaction has started. The finally
            // below removes it again whatever happens in the package loop.
            Helpers.SetPathExtensionRegistryValue();

            // install msi archives
            try
            {
                // Collects, across all packages, the feature IDs chosen for installation. The
                // final report uses it to list requested Guids that no package provides.
                ICollection<string> globalFeaturesToInstall = new Collection<String>();
                foreach (InstallerFileInfo msiInfo in Globals.InstallerFiles.InstallerFileInfos)
                {
                    Log.Logger.Info("Processing msi file \"{0}\".", msiInfo.PathName);
                    StringBuilder instanceMsiProperties = new StringBuilder();

                    // instanceChar is the last digit of mainProductCode as returned by
                    // InstanceGuids.GetLastDigit. Both 0 and '0' mean a default install, so
                    // instance properties are added only for other digits. With noArp, the
                    // package's product code gets the instance digit as its last character and is
                    // passed as MSIINSTANCEGUID; otherwise a new instance is requested.
                    if (instanceChar != 0 && '0' != instanceChar)
                    {
                        string newProductCode = null;
                        if (noArp)
                        {
                            newProductCode = InstanceGuids.ReplaceLastDigit(msiInfo.ProductCode, instanceChar);
                        }
                        CreateInstanceCommandLineProperties(instanceMsiProperties, instanceChar, !noArp, newProductCode);
                    }

                    // determine features to install/uninstall
                    ICollection<string> msiFeaturesToInstall = new Collection<String>();
                    ICollection<string> msiFeaturesToUninstall = new Collection<String>();
                    // Splits this package's features into an install list and an uninstall list,
                    // and extends globalFeaturesToInstall across calls. A package with nothing to
                    // configure is skipped without calling the installer.
                    bool hasFeaturesToConfigure = CollectFeaturesToInstall(msiInfo, installFeatureGuids, 
                        ref msiFeaturesToInstall, 
                        ref msiFeaturesToUninstall,
                        ref globalFeaturesToInstall);

                    if (hasFeaturesToConfigure)
                    {
                        Log.Logger.Info("Installing msi file \"{0}\".", msiInfo.PathName);

                        anyMsiInstalled = true;

                        // install msi
                        UInt32 installResult;

                        try
                        {
                            // The instance properties come first, followed by the shared property
                            // string from PropertiesToString. An exception here is logged and
                            // rethrown to the outer catch, which reports it and marks the install
                            // as failed.
                            installResult =
                                MsiInstall(msiInfo, instanceMsiProperties.ToString() + msiProperties.ToString(),
                                           msiFeaturesToInstall, msiFeaturesToUninstall);
                        }
                        catch (Exception e)
                        {
                            ErrorState.PreMsiErrorLevel_3 = -100;
                            Log.Logger.Error(@"Failed to call MsiInstall. Reason: {0}", e.Message);
                            throw;
                        }

                        // MsiInstall has already mapped the reboot codes to 0, so any non-zero
                        // value here is either a real failure or the InstallProductException
                        // sentinel. For the sentinel the cause is already in the log, and no
                        // second message box is shown.
                        if (0 == installResult)
                        {
                            Log.Logger.Info("MsiInstallProduct(): successful");
                        }
                        else
                        {
                            installSuccess = false;

                            if (InstallProductException != installResult)
                            {
                                ErrorState.PreMsiErrorLevel_3 = -100;
                                Log.Logger.Error(@"MsiInstallProduct() for MSI file ""{0}"" returned error code: {1} (0x{1:x8})", msiInfo.PathName, installResult);
                                Log.Logger.Error("MSI Message: {0}.", Msi.MsiErrorMessage(installResult));
                                Log.Logger.Error("See msi logs for more details.");

                                if (!CmdLineOptions.ClOptions.NoGui && !CmdLineOptions.ClOptions.Cascaded)
                                {
                                    MessageBox.Show(BackgroundWindow.backgroundForm,
                                                    String.Format("{0}. {1}",Resources.Msg_Error_MsiInstallProduct + msiInfo.PathName, Msi.MsiErrorMessage(installResult)), Resources.Title_TornetecSetup,
                                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                                }
                            }

                            // terminate after a failed instalaltion
                            if (!CmdLineOptions.ClOptions.NoRollback)
                            {
                                // Without --norollback, the first failure stops the loop with
                                // installSuccess false, which makes the finally roll the
                                // transaction back. With --norollback the failure is only logged,
                                // installSuccess is reset to true, and the remaining packages are
                                // still processed and then committed.
                                break;
                            }
                            else
                            {
                                Log.Logger.Info("The --norollback option is set. Ignoring the error and do not initiate a rollback.");
                                installSuccess = true;
                            }
                        }
                    }
                    else
                    {
                        Log.Logger.Info("Skipping msi file \"{0}\", because no feature needs to be installed or uninstalled.", msiInfo.PathName);
                    }

                    // increment progress bar
                    BackgroundWindow.ProgressBarIncrement(1);
                } // foreach (InstallerFileInfo msiInfo in Globals.InstallerFiles.InstallerFileInfos)

                // Runs when the loop finished or was left through break; an exception skips it.
                LogNotInstalledRequestedFeatures(installFeatureGuids, globalFeaturesToInstall);
            }
            catch (Exception e)
            {
                // Exceptions from the package loop do not leave Install. They are logged, shown
                // unless NoGui or Cascaded is set, and turned into installSuccess = false. The
                // transaction is then rolled back, or committed under --norollback, and no ARP
                // entry is written.
                ErrorState.PreMsiErrorLevel_3 = -100;
                Log.Logger.Error("Exception occurred during install: {0}", e.Message);
                Log.Logger.Error("Stack trace: {0}", Log.FullStackTrace(e));
                if (!CmdLineOptions.ClOptions.NoGui && !CmdLineOptions.ClOptions.Cascaded)
                {
                    MessageBox.Show(BackgroundWindow.backgroundForm,
                                    String.Format("Exception occurred during install: {0}", e.Message),
                                    Resources.Title_TornetecSetup,
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                installSuccess = false;
            }
            finally
            {

                // end transaction
                UInt32 endTransactionResult = MsiEndTransaction(installSuccess);
                // A failing end of the transaction, whether commit or rollback, blocks the ARP
                // entry and the success flag below. It does not change installSuccess.
                if (0 != endTransactionResult)
                {
                    writeArpEntry = false;
                }

                Helpers.RemovePathExtensionRegistryValue();
            }

            // create ARP main entry
            string arpEntrypathName = string.Empty;

            // The ARP entry is built from Globals.InfoStore.Info, which is first updated from
            // global properties; each optional property that is missing is left out. DSTARGETDIR
            // is the one the code reports when absent: the entry is still written, but without
            // InstallLocation, and PreMsiErrorLevel_3 is set.
            if (anyMsiInstalled && installSuccess && writeArpEntry && !noArp)
            {
                Log.Logger.Trace("Create ARP entry.");
                // adjust some product specific values
                String releaseVersion = Globals.Properties.GetProperty("RELEASEVERSION");
                if (null != releaseVersion)
                {
                    Log.Logger.Info(@"Setting the ARP ""{0}"" property to ""{1}"".", "ReleaseVersion", releaseVersion);
                    Globals.InfoStore.Info["ReleaseVersion"] = releaseVersion;
                }

                String cleanMainProductCode = Globals.Properties.GetProperty("CLEANMAINPRODUCTCODE");
                if (null != cleanMainProductCode)
                {
                    Log.Logger.Info(@"Setting the ARP ""{0}"" property to ""{1}"".", "CLEANMAINPRODUCTCODE",  cleanMainProductCode);
                    Globals.InfoStore.Info["CLEANMAINPRODUCTCODE"] = cleanMainProductCode;
                }

                String bootstraperPath = Globals.Properties.GetProperty("InstalledBootstrapperPath");
                if (!String.IsNullOrEmpty(bootstraperPath))
                {
                    // The InstalledBootstrapperPath property is treated as a directory. The result
                    // of Filesystem.EndWithPathSeperator followed by BootStrapper.exe becomes the
                    // DisplayIcon value.
                    bootstraperPath = Filesystem.EndWithPathSeperator(bootstraperPath) + "BootStrapper.exe";
                    Log.Logger.Info(@"Setting the ARP ""{0}"" property to ""{1}"".", "DisplayIcon", bootstraperPath);
                    Globals.InfoStore.Info["DisplayIcon"] = bootstraperPath;
                }


                String instance = Globals.Properties.GetProperty("INSTANCE");

                if (!String.IsNullOrEmpty(instance))
                {
                    Log.Logger.Info(@"Setting the ARP ""{0}"" property to ""{1}"".", "INSTANCE", instance);
                    Globals.InfoStore.Info["INSTANCE"] = instance;
                }

                String dsTargetDir = Globals.Properties.GetProperty("DSTARGETDIR");
                if (!String.IsNullOrEmpty(dsTargetDir))
                {
                    Log.Logger.Info(@"Setting the ARP ""{0}"" property to ""{1}"".", "InstallLocation", dsTargetDir);
                    Globals.InfoStore.Info["InstallLocation"] = dsTargetDir;
                }
                else
                {
                    ErrorState.PreMsiErrorLevel_3 = -100;
                    Log.Logger.Error(@"The global ""{0}"" property is not set. Can't set the ""{1}"" value in the ARP entry.",
                        "DSTARGETDIR", "InstallLocation");
                }

                // add installation data
                Log.Logger.Trace(@"Setting the ARP ""{0}"" property to ""{1}"".", "InstallProperties", msiProperties);
                // Stores the full property string used for every package, including
                // MAINPRODUCTCODE and the values after variable replacement.
                Globals.InfoStore.Info["InstallProperties"] = msiProperties.ToString();

                // adjust display name for instances
                if (0 != instanceChar && '0' != instanceChar)
                {
                    // For an instance install, the display name gets the text from
                    // Helpers.GetDisplayInstanceName appended after a space; an empty text leaves
                    // the name unchanged. MainProductCode is set to this install's main product
                    // code.
                    String displayName;
                    if (!Globals.InfoStore.Info.TryGetValue("DisplayName", out displayName))
                    {
                        Log.Logger.Info(@"No ""{0}"" value found. Can't adjust for instance installation.", "DisplayName");
                    }
                    else
                    {
                        String newDisplayName = Helpers.GetDisplayInstanceName(mainProductCode);
                        if (!String.IsNullOrEmpty(newDisplayName))
                        {
                            displayName += " " + newDisplayName;
                        }
                        Globals.InfoStore.Info["DisplayName"] = displayName;
                    }

                    // adjust MainProductCode
                    Globals.InfoStore.Info["MainProductCode"] = mainProductCode;
                }

                // write ARP entry
                IList<String> productCodes = new List<String>();
                // Product codes are collected in InstallerFileInfos order, that is by install
                // sequence, so the list passed to ArpMainEntry starts with the sequence-1
                // package's code. Uninstall treats the first code it reads back as the main
                // product. For an instance install each code gets the instance digit as its last
                // character.
                foreach (InstallerFileInfo installerFileInfo in Globals.InstallerFiles.InstallerFileInfos)
                {
                    if (!productCodes.Contains(installerFileInfo.ProductCode))
                    {
                        string productCode = installerFileInfo.ProductCode;
                        if (instanceChar != '0' && instanceChar != 0)
                        {
                            productCode = InstanceGuids.ReplaceLastDigit(productCode, instanceChar);
                        }
                        productCodes.Add(productCode);
                    }
                }

                ArpMainEntry arpMainEntry = new ArpMainEntry(mainProductCode, Globals.InfoStore.Info, productCodes);
                // Writing the entry returns its registry path name, which becomes the return
                // value. When no entry is written, the return value stays empty.
                arpEntrypathName = arpMainEntry.WriteArpEntryToRegistry(bootstrapperPathName);

                Log.Logger.Info("ARP entry created in {0}.", arpEntrypathName);
            }
            else
            {
                Log.Logger.Info("Nothing installed, install failed or no entry requested: skipping creation of ARP entry.");
            }


            // set error states
            if (installSuccess)
            {
                // The failure flag is replaced by _BsMsiInstallSuccessful only when the packages
                // succeeded and the transaction ended cleanly; in every other case
                // _BsMsiInstallFailed stays set. This does not depend on whether an ARP entry was
                // written.
                if (writeArpEntry)
                {
                    Globals.Properties.DeleteProperty("_BsMsiInstallFailed");
                    Globals.Properties.AddProperty("_BsMsiInstallSuccessful", "1");
                }
            }

            return arpEntrypathName;
        }


        /// <summary>
        /// Logs all features which are in installGuids, but not in allInstalledFeatures.
        /// These are features which have been requested, but are not installed, because they were not
        /// found in the msi archives.
        /// </summary>
        /// 
        /// <param name="installGuids">The requested feature guids. If <c>null</c>, no action is performed.</param>
        /// 
        /// <param name="allInstalledFeatures">All installed features.</param>
        private static void LogNotInstalledRequestedFeatures(ICollection<Guid> installGuids, ICollection<string> allInstalledFeatures)
        {
            // A null or empty request leaves nothing to check. Otherwise the installed feature IDs
            // are converted back to Guids, and each requested Guid that no package supplied is
            // logged. The header and the error level are emitted once, before the first such Guid.
            // For a request {A, B} where only A belongs to a package, B alone is logged.
            if (null != installGuids && 0 != installGuids.Count)
            {
                ICollection<Guid> installedFeatureGuids = new Collection<Guid>();
                foreach (string featureId in allInstalledFeatures)
                {
                    Guid msiFeatureGuid;
                    if ( MsiFeature.FeatureIdToGuid(featureId, out msiFeatureGuid))
                    {
                        installedFeatureGuids.Add(msiFeatureGuid);
                    }
                }

                bool printed = false;
                foreach (Guid installGuid in installGuids)
                {
                    if (!installedFeatureGuids.Contains(installGuid))
                    {
                        if (!printed)
                        {
                            ErrorState.PreMsiErrorLevel_3 = -100;
                            Log.Logger.Error("The following feature GUDs where not found in any msi file and therefore are not installed:");
                            printed = true;
                        }

                        Log.Logger.Error("  {0}", installGuid);
                    }
                }
            }
        }

        private static StringBuilder PropertiesToString(IDictionary<String, String> installProperties, String mainProductCode)
        {
            // The builder starts with a blank so its content can follow other properties directly.
            // MAINPRODUCTCODE is written unquoted, and each other entry becomes KEY="value"
            // followed by a blank. For main code X and INSTALLDIR=C:\App the result is
            // MAINPRODUCTCODE=X INSTALLDIR="C:\App" with a blank at each end.
            StringBuilder msiProperties = new StringBuilder( " ");  // ensure blank before first property

            // add the main product code (with instance digit)
            // MAINPRODUCTCODE="{C69FB9FD-05EB-4219-9B13-CC7006A1F7C1}"
            msiProperties.Append("MAINPRODUCTCODE");
            msiProperties.Append("=");
            msiProperties.Append(mainProductCode);
            msiProperties.Append(" ");

            try
            {
                // add all additional properties
                if (installProperties != null && 0 != installProperties.Count)
                {
                    foreach (KeyValuePair<String, String> property in installProperties)
                    {
                        // Variables in each value are expanded by VariablePattern.ReplaceVariables
                        // before the value is quoted. A failure anywhere in the loop sets
                        // GuiMsiErrorLevel_6 and is rethrown to the caller.
                        String propertyValue = VariablePattern.ReplaceVariables(property.Value);

                        // quote the property value using double quotes
                        // X="Y" Y will be unquoted and forwarded to Msi. Y is not allowed to contain a double quote character
                        msiProperties.Append(property.Key);
                        msiProperties.Append("=");
                        msiProperties.Append("\"");
                        msiProperties.Append(propertyValue);
                        msiProperties.Append("\"");
                        msiProperties.Append(" ");
                    }
                }

            }
            catch (Exception e)
            {
                Log.Logger.Error("Error while processing properties: {0}", e.Message);
                ErrorState.GuiMsiErrorLevel_6 = -100000;
                throw;
            }

            return msiProperties;
        }


        
        /// <summary>
        /// Return the first LocalPackage = local .msi found for the specifiedProductcode or if not specified, 
        /// for the product code stored in the property store. 
        /// </summary>
        /// <param name="specifiedProductCode">The product code to look up, or <c>null</c> or empty for the stored product code.</param>
        /// <returns>The path of the local package, or an empty string if it was not found.</returns>
        internal string GetLocalMsiPackageForMaintenance(string specifiedProductCode)
        {
            // Falls back to the stored ProductCode when no code is given; with neither, it warns
            // and returns an empty string. The code is converted to its instance form before
            // Windows Installer is asked for LocalPackage. The path is returned only if that file
            // exists, so a cached package that is gone also yields an empty string. The
            // MsiGetProductInfo result is only logged.
            string localMsiPackagePath = String.Empty;
            String localPackagePath = String.Empty;
            string productCode = String.Empty;


            if (string.IsNullOrEmpty(specifiedProductCode))
            {
                productCode = Globals.Properties.GetProperty("ProductCode");
            }
            else
            {
                productCode = specifiedProductCode;
            }

            if (!string.IsNullOrEmpty(productCode))
            {

                string transformedMsiProductCode = Helpers.GetInstanceTransformedProductCode(productCode);

                uint returnValue = MsInstallerComInterop.MsiGetProductInfo(transformedMsiProductCode, 
                    "LocalPackage", out localPackagePath);
                Log.Logger.Info("MsiGetProductInfo returns: {0}", returnValue.ToString());
                Log.Logger.Info(@"LocalPackage of transformedMsiProductCode: {0} is <{1}>", transformedMsiProductCode, localPackagePath);
                if (System.IO.File.Exists(localPackagePath))
                {
                    localMsiPackagePath = localPackagePath;                    
                }
                else
                {
                    Log.Logger.Warn("LocalPackage not found for transformedMsiProductCode: {0}", transformedMsiProductCode);
                }
            }
            else
            { 
                Log.Logger.Warn("ProductCode not found in Property store!");
            }
            return localMsiPackagePath;
        }


        /// <summary>
        /// Appends instance properties to msiProperties. The TRANSFORMS check looks at the
        /// builder's current content; Install passes a fresh builder, so from there the transform
        /// named by Helpers.GetDSActualInstanceName is added on every call. newInstall selects
        /// MSINEWINSTANCE=1. Otherwise productCode is written as MSIINSTANCEGUID, and that is the
        /// only case where productCode is used.
        /// </summary>
        private static void CreateInstanceCommandLineProperties(StringBuilder msiProperties, Char instanceChar, bool newInstall, string productCode)
        {
            // make sure the transform query string is set (a transformed instance needs it)
            if (!msiProperties.ToString().Contains(" TRANSFORMS="))
            {
                string dsActualInstanceName = Helpers.GetDSActualInstanceName();

                // TRANSFORMS=":S2" (or "S2;S2.Extended", ":" representing the relevant msi database name)
                msiProperties.Append(" TRANSFORMS=\":");
                msiProperties.Append(dsActualInstanceName + "\"");
            }

            // The blank is added in both branches, so the instance property does not run into the
            // transform value written above.
            msiProperties.Append(" ");

            // create new instance or adjust product code?
            if (newInstall)
            {
                // new instance: MSINEWINSTANCE=1
                msiProperties.Append("MSINEWINSTANCE=1 ");
            }
            else
            {
                // repair/maintenance: MSIINSTANCEGUID={C69FB9FD-05EB-4219-9B13-CC7006A1F7C1}
                msiProperties.Append(String.Format("MSIINSTANCEGUID={0} ", productCode));
            }
        }

        /// <summary>
        /// Collects all features from an msi which are listed in the given installGuids list.
        /// </summary>
        ///
        /// <returns>Returns <c>true</c> if any feature is to be installed or uninstalled.</returns>
        private static bool CollectFeaturesToInstall(
            InstallerFileInfo msiInfo, 
            ICollection<Guid> installGuids, 
            ref ICollection<string> msiFeaturesToInstall, 
            ref ICollection<string> msiFeaturesToUninstall,
            ref ICollection<string> globalFeaturesToInstall)
        {
            // install all features if nothing was specified
            if (null == installGuids)
            {
                // With no request list (null), every installable feature of the package goes to
                // the install list. True is returned even when the package has no such feature;
                // MsiInstall then finds nothing to do and returns 0 without calling the installer.
                foreach (string featureId in msiInfo.FeatureIds)
                {
                    msiFeaturesToInstall.Add(featureId);
                    globalFeaturesToInstall.Add(featureId);
                }

                return true;
            }

            // filter features of current msi installer
            foreach (Guid featureGuid in msiInfo.FeatureGuids)
            {
                // IndexOf maps the Guid to its partner in FeatureIds. If a Guid occurs twice, both
                // iterations get the index of its first occurrence.
                int index = msiInfo.FeatureGuids.IndexOf(featureGuid);

                // With a request list, each feature is either installed or removed, because a
                // feature that is not requested goes on the uninstall list. For request {G1} and a
                // package with features G1 and G2, G1's ID is installed and G2's ID is removed. An
                // empty, non-null request removes every feature.
                if (installGuids.Contains(featureGuid))
                {
                    msiFeaturesToInstall.Add(msiInfo.FeatureIds[index]);
                    globalFeaturesToInstall.Add(msiInfo.FeatureIds[index]);
                }
                else
                {
                    msiFeaturesToUninstall.Add(msiInfo.FeatureIds[index]);
                }
            }

            // Returns false only when a request list was given and the package has no installable
            // features at all; Install then skips the package.
            if (0 != msiFeaturesToInstall.Count || 0 != msiFeaturesToUninstall.Count)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Encapsulates the Msi API call to begin a transaction.
        /// </summary>
        ///
        /// <param name="transactionName">Name of the transaction.</param>
        ///
        /// <param name="transactionId">[out] The id of the transaction.</param>
        ///
        /// <returns>The result of the API call.</returns>
        private static UInt32 MsiBeginTransaction(String transactionName, out UInt32 transactionId)
        {
            // An exception from the interop call is logged and turned into
            // BeginTransactionException with transactionId 0. Callers therefore only need to test
            // the result for non-zero. The handle returned through the last out parameter is
            // discarded.
            Log.Logger.Trace("Begin transaction.");
            UInt32 result;
            try
            {
                Log.Logger.Trace("MsiBeginTransaction(): TransactionName={0}",
                               transactionName);
                IntPtr dummy;
                result =  MsInstallerComInterop.MsiBeginTransaction(transactionName, MsInstallerComInterop.MsiTransactionAttributes.msidbTransactionCreateIfNeeded,
                                      out transactionId,
                                      out dummy);
            }
            catch (Exception e)
            {
                ErrorState.PreMsiErrorLevel_3 = -100;
                Log.Logger.Fatal("Exception occurred while calling MsiBeginTransaction(): \"{0}\".", e.Message);
                Log.Logger.Fatal("Stack trace: {0}", Log.FullStackTrace(e));
                transactionId = 0;
                return BeginTransactionException;
            }

            Log.Logger.Trace("Begin transaction result: {0} (0x{0:x8})", result);
            return result;
        }

        /// <summary>
        /// Calls the MSI-API to perform an installation. Wrapper for the MSI-API method
        /// MsiInstallProduct().
        /// </summary>
        /// 
        /// <param name="msiFile">The msi information associated with the msi archive to be installed.</param>
        /// 
        /// <param name="properties">MSI properties in the format &lt;key&gt;=&lt;value&gt;.</param>
        /// 
        /// <param name="msiFeaturesToInstall">The features to install.</param>
        /// 
        /// <param name="msiFeaturesToUninstall">The features to uninstall.</param>
        /// 
        /// <returns>The result of MsiInstallProduct().</returns>
        private static UInt32 MsiInstall(InstallerFileInfo msiFile, String properties,
            ICollection<String> msiFeaturesToInstall, ICollection<String> msiFeaturesToUninstall)
        {
            // extract relative search path
            String archivePath = "";
            // MEDIAPACKAGEPATH is MsiSearchPath without its drive or UNC server part.
            // C:\setup\disk1 starts with a drive letter and becomes \setup\disk1.
            // \\srv\share\disk1 loses its two leading backslashes and then everything before the
            // next backslash, giving \share\disk1. A path of neither form yields an empty string.
            String basePath = Globals.Properties.GetProperty("MsiSearchPath");
            if (basePath.IndexOf(":") == 1 || basePath.IndexOf(@"\\") == 0)
            {
                archivePath = basePath.Substring(2);
            }
            if (archivePath.IndexOf(@"\") > 0)
            {
                archivePath = archivePath.Substring(archivePath.IndexOf(@"\"));
            }

            // set path for new .msi package if media is lost
            if ("1" == Globals.Properties.GetProperty("_BsModify"))
            {
                // In modify mode, the source list of the installed main product (its
                // instance-transformed ProductCode) gets MsiSearchPath as LastUsedSource. Failures
                // only warn, because the installer can still prompt for the source media.
                string productCode = Helpers.GetInstanceTransformedProductCode(Globals.Properties.GetProperty("ProductCode"));
                uint iResult = 0;

                // set new .msi package
                try
                {
                    Log.Logger.Trace("Setting MsiSourceListSetInfo for MSIProductCode: {0}.", productCode);
                    iResult = Msi.MsiSourceListSetInfo(productCode, null, 
                            4, 
                            1u, 
                            "LastUsedSource", 
                            Globals.Properties.GetProperty("MsiSearchPath"));
                }
                catch (Exception ex)
                {
                    Log.Logger.Warn("Failed to set MsiSourceListSetInfo. Return value is: {0}. Reason: {1}. MSI will ask for source Media.", iResult, ex.Message);
                }

                if (iResult != 0)
                {
                    Log.Logger.Warn("Failed to set MsiSourceListSetInfo. Return value is: {0}. MSI will ask for source Media.", iResult);
                }
            }

            // convert features to string
            StringBuilder featuresToInstall = new StringBuilder();
            StringBuilder featuresToUninstall = new StringBuilder();

            // Feature IDs are joined with commas and wrapped. An install list A,B becomes
            // Addlocal="A,B", an uninstall list C becomes  Remove="C", and an empty list
            // contributes nothing.
            foreach (string featureName in msiFeaturesToInstall)
            {
                featuresToInstall.Append(featureName);
                featuresToInstall.Append(",");
            }

            if (0 != featuresToInstall.Length)
            {
                featuresToInstall.Remove(featuresToInstall.Length - 1, 1);
                featuresToInstall.Insert(0, " Addlocal=\"");
                featuresToInstall.Append("\"");
            }

            foreach (string featureName in msiFeaturesToUninstall)
            {
                featuresToUninstall.Append(featureName);
                featuresToUninstall.Append(",");
            }

            if (0 != featuresToUninstall.Length)
            {
                featuresToUninstall.Remove(featuresToUninstall.Length - 1, 1);
                featuresToUninstall.Insert(0, " Remove=\"");
                featuresToUninstall.Append("\"");
            }

            StringBuilder commandLine = new StringBuilder();
            if (0 != featuresToInstall.Length)
            {
                commandLine.Append(featuresToInstall);
                commandLine.Append(" ");
            }
            // When _BsInstall is "1" the Remove list is dropped, so such a run only adds features
            // and does not remove features already present.
            if ("1" != Globals.Properties.GetProperty("_BsInstall") && 0 != featuresToUninstall.Length)
            {
                commandLine.Append(featuresToUninstall);
                commandLine.Append(" ");
            }

            // If neither list contributed, nothing is installed and 0 is returned below. Otherwise
            // the prefixes are each inserted at position 0, so their final order is the reverse of
            // the code: MEDIAPACKAGEPATH, then ALLUSERS=1 DSBOOTSTRAP=1, then DISABLEROLLBACK=1
            // under --norollback, then the properties, then Addlocal and Remove.
            if (0 != commandLine.Length)
            {
                if (0 != properties.Length)
                {
                    commandLine.Insert(0, properties + " ");
                }
                if (CmdLineOptions.ClOptions.NoRollback)
                {
                    commandLine.Insert(0, "DISABLEROLLBACK=1 ");
                }

                commandLine.Insert(0, "ALLUSERS=1 DSBOOTSTRAP=1 ");
                // set the media package path
                commandLine.Insert(0, "MEDIAPACKAGEPATH=\"" + archivePath + "\" ");
                try
                {
                    // The package's source-list Media key in HKLM is found through the compressed
                    // form of its instance-transformed product code, and its MediaPackage value is
                    // set to the same relative path. If the product is not registered yet, the key
                    // is absent and nothing is written. Exceptions are only traced.
                    string guid = MsiGuid.GetCompressedGUID(Helpers.GetInstanceTransformedProductCode(msiFile.ProductCode));
                    Log.Logger.Trace(@"Transform GUID: ""{0}"" to compressed GUID ""{1}""", Helpers.GetInstanceTransformedProductCode(msiFile.ProductCode), guid);

                    RegistryKey key =
                        Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Classes\Installer\Products\" + guid + @"\SourceList\Media", true);
                    if (null != key)
                    {
                        key.SetValue("MediaPackage", archivePath, RegistryValueKind.String);
                        key.Close();
                    }
                }
                catch (Exception e)
                {
                    Log.Logger.Trace(e.Message);
                    Log.Logger.Trace(e.StackTrace);
                    //ignore exceptions here. they are just cosmetics
                }

                Log.Logger.Trace(@"Install msi file: ""{0}""", msiFile.PathName);
                Log.Logger.Trace(@"command line           : ""{0}""", commandLine);
                Log.Logger.Trace(@"command line ToString(): ""{0}""", commandLine.ToString());

                string commandLineString = commandLine.ToString();
                // Trimming removes the leading and trailing blanks left by the concatenation
                // before the string is passed to MsiInstallProduct.
                commandLineString = commandLineString.Trim();

                // Replace the original path with the new media path if MsiSearchPath has been changed
                msiFile.PathName = Helpers.ReplaceMsiSearchPathInPathFileName(msiFile.PathName);

                UInt32 result;

                try
                {
                    // Without a GUI, or when cascaded, Windows Installer shows only progress;
                    // otherwise it shows its basic UI. Cancel is hidden in both cases. Uninstall
                    // and repair differ here, since they hide all installer UI when cascaded.
                    IntPtr dummy = IntPtr.Zero;

                    // internal UI
                    if (CmdLineOptions.ClOptions.NoGui || CmdLineOptions.ClOptions.Cascaded)
                    {
                        MsInstallerComInterop.MsiSetInternalUI(MsInstallerComInterop.INSTALLUILEVEL.INSTALLUILEVEL_PROGRESSONLY |
                                                     MsInstallerComInterop.INSTALLUILEVEL.INSTALLUILEVEL_HIDECANCEL,
                                                     ref dummy);
                    }
                    else
                    {
                        MsInstallerComInterop.MsiSetInternalUI(MsInstallerComInterop.INSTALLUILEVEL.INSTALLUILEVEL_BASIC | MsInstallerComInterop.INSTALLUILEVEL.INSTALLUILEVEL_HIDECANCEL,
                                                     ref dummy);
                    }

                    // The ActionRequired flag is set for the duration of MsiInstallProduct and
                    // reset on both the normal and the exception path. A non-zero result from
                    // setting it is only traced.
                    if (0 != Helpers.SetIsActionRequired(true))
                    {
                        Log.Logger.Trace("Warning in ActionRequired");
                    }

                    result = MsInstallerComInterop.MsiInstallProduct(msiFile.PathName, commandLineString);

                    Helpers.SetIsActionRequired(false);
                }
                catch (Exception e)
                {
                    // The flag is reset first so it does not stay set after a failed call. The
                    // exception then becomes InstallProductException, and ExecuteErrorLevel_4 is
                    // set.
                    Helpers.SetIsActionRequired(false);
                    ErrorState.ExecuteErrorLevel_4 = -1000;
                    Log.Logger.Error(@"Exception occurred while calling MsiInstallProduct() for MSI file ""{0}"": {1}", msiFile.PathName, e.Message);
                    Log.Logger.Error("See msi logs for more details.");
                    Log.Logger.Error("Stack trace: {0}", Log.FullStackTrace(e));
                    result = InstallProductException;
                }

                Log.Logger.Trace(@"MsiInstallProduct() result: ""{0}"" (0x{0:x8})", result);
                Log.Logger.Trace("MSI Message: {0}.", Msi.MsiErrorMessage(result));

                // Reboot-initiated (1641) and reboot-required (3010) mean the package was
                // installed. They are recorded in _BsMsiRebootNeeded and reported to Install as 0.
                if (1641 == result || 3010 == result)
                {
                    Log.Logger.Trace("MsiInstallProduct returned ERROR_SUCCESS_REBOOT_INITIATED or ERROR_SUCCESS_REBOOT_REQUIRED. Setting the RebootNeeded property.");
                    Globals.Properties.AddProperty("_BsMsiRebootNeeded", "1");
                    Log.Logger.Trace("Later reboot reqired");
                    result = 0;
                }

                return result;
            }

            Log.Logger.Trace(@"Skipping msi file: ""{0}"". Nothing to install or uninstall.", msiFile.PathName);
            return 0;
        }

        /// <summary>
        /// Ends the installation transaction.
        /// </summary>
        ///
        /// <param name="installSuccessfull"><c>true</c> of the installation was successfull, else <c>false</c>.</param>
        ///
        /// <returns>The result of the msi API call.</returns>
        private static UInt32 MsiEndTransaction(Boolean installSuccessfull)
        {
            // Commits when the install succeeded. On failure it rolls back, unless --norollback is
            // set, in which case it commits what was done. Exceptions become
            // EndTransactionException. Any non-zero result is logged, shown unless NoGui or
            // Cascaded is set, and returned to the caller.
            UInt32 result;

            // finish installation
            if (installSuccessfull)
            {
                Log.Logger.Trace("Doing MsiEndTransaction(commit)");
                try
                {
                    result = MsInstallerComInterop.MsiEndTransaction(MsInstallerComInterop.MsiTransactionState.MsiInstalled);
                }
                catch (Exception e)
                {
                    ErrorState.ExecuteErrorLevel_4 = -1000;
                    Log.Logger.Error("Exception occurred during MsiEndTransaction(commit): {0}", e.Message);
                    Log.Logger.Error("Stack trace: {0}", Log.FullStackTrace(e));

                    if (!CmdLineOptions.ClOptions.NoGui && !CmdLineOptions.ClOptions.Cascaded)
                    {
                        MessageBox.Show(BackgroundWindow.backgroundForm,
                                        String.Format("Exception occurred during MsiEndTransaction(commit): {0}", e.Message),
                                        Resources.Title_TornetecSetup,
                                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    result = EndTransactionException;
                }

                // On the commit path a reboot code counts as success: _BsMsiRebootNeeded is set
                // and 0 is returned, so Install still writes the ARP entry.
                if (0 == result)
                {
                    Log.Logger.Trace("MsiEndTransaction: commit successful");
                }
                else if (1641 == result || 3010 == result)
                {
                    Log.Logger.Trace("MsiEndTransaction returned ERROR_SUCCESS_REBOOT_INITIATED or ERROR_SUCCESS_REBOOT_REQUIRED. Setting the RebootNeeded property.");
                    Globals.Properties.AddProperty("_BsMsiRebootNeeded", "1");
                    Log.Logger.Trace("Later reboot reqired");
                    result = 0;
                }
                else if (0 != result)
                {
                    ErrorState.ExecuteErrorLevel_4 = -1000;
                    Log.Logger.Error("Error on MsiEndTransaction(): commit: {0} (0x{0:x8})", result);
                    Log.Logger.Error("MSI Message: {0}.", Msi.MsiErrorMessage(result));

                    if (!CmdLineOptions.ClOptions.NoGui && !CmdLineOptions.ClOptions.Cascaded)
                    {
                        MessageBox.Show(BackgroundWindow.backgroundForm,
                                        String.Format("Error on MsiEndTransaction(): commit: {0} (0x{0:x8}) {1}", result , Msi.MsiErrorMessage(result)),
                                        Resources.Title_TornetecSetup,
                                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }

            // terminate installation (on error or term request)
            else
            {
                try
                {
                    // Even after a failure, --norollback turns this into a commit that keeps the
                    // packages installed before the failure.
                    if (CmdLineOptions.ClOptions.NoRollback)
                    {
                        Log.Logger.Trace("MsiEndTransaction: rollback needed, but \"no-rollback\" is requested: committing");
                        result = MsInstallerComInterop.MsiEndTransaction(MsInstallerComInterop.MsiTransactionState.MsiInstalled);
                    }
                    else
                    {
                        Log.Logger.Trace("MsiEndTransaction: initiating a rollback");
                        result = MsInstallerComInterop.MsiEndTransaction(MsInstallerComInterop.MsiTransactionState.MsiRolledBack);
                    }
                }
                catch (Exception e)
                {
                    ErrorState.ExecuteErrorLevel_4 = -1000;
                    Log.Logger.Error("Ignoring exception on install end transaction: {0}", e.Message);
                    Log.Logger.Error("Stack trace: {0}", Log.FullStackTrace(e));
                    result = EndTransactionException;
                }

                if (0 == result)
                {
                    Log.Logger.Trace("MsiEndTransaction: successful");
                }
                else
                {
                    ErrorState.ExecuteErrorLevel_4 = -1000;
                    Log.Logger.Error("Error on MsiEndTransaction(): {0} (0x{0:x8})", result);
                    Log.Logger.Error("MSI Message: {0}.", Msi.MsiErrorMessage(result));
                    if (!CmdLineOptions.ClOptions.NoGui && !CmdLineOptions.ClOptions.Cascaded)
                    {
                        MessageBox.Show(BackgroundWindow.backgroundForm,
                                        String.Format("Error on MsiEndTransaction(): {0} (0x{0:x8}) {1}", result , Msi.MsiErrorMessage(result)),
                                        Resources.Title_TornetecSetup,
                                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }

                    // A reboot code reaches this check after the error output above. It then sets
                    // _BsMsiRebootNeeded and is returned as 0.
                    if (1641 == result || 3010 == result)
                    {
                        Log.Logger.Trace("MsiEndTransaction returned ERROR_SUCCESS_REBOOT_INITIATED or ERROR_SUCCESS_REBOOT_REQUIRED. Setting the RebootNeeded property.");
                        Globals.Properties.AddProperty("_BsMsiRebootNeeded", "1");
                        Log.Logger.Trace("Later reboot reqired");
                        result = 0;
                    }
                }

                Log.Logger.Trace("Install end transaction: end");

            }

            return result;
        }
        #endregion static methods


        #region uninstall
        /// <summary>
        /// Performs an uninstallation of the main product and all its product code products
        /// as found in the main product's ARP entry.
        /// </summary>
        /// 
        /// <exception cref="T:torneTec.SetupGen.Helpers.MsInstallerInterface.MsiInstallException">Any error in MSI API function usage.
        /// </exception>
        /// 
        /// <param name="mainProductCode">The main product code to be uninstalled.</param>
        /// 
        /// <param name="transactionName">Name of the transaction.</param>
        ///
        /// <returns>The first product code of the ARP entry.</returns>
        internal static string Uninstall(string mainProductCode, string transactionName)
        {
            // Uninstall takes its product list from the ARP entry of mainProductCode, not from
            // InstallerFileInfos, so it needs no scan of the packages. A failure to read the entry
            // is logged and rethrown.
            Log.Logger.Trace("Uninstall: read arp entry {0}.", mainProductCode);

            ArpMainEntry arpEntry = null;
            try
            {
                arpEntry = new ArpMainEntry(mainProductCode);
            }
            catch (Exception e)
            {
                ErrorState.PreMsiErrorLevel_3 = -100;
                Log.Logger.Fatal(@"Can't read arp entry for product ""{0}"", Exception: ""{1}"".",
                                     mainProductCode, e.Message);
                Log.Logger.Fatal(Log.FullStackTrace(e));
                throw e;
            }

            // get main product and instance guids
            List<string> productCodes = arpEntry.InstalledMsiProductCodes;
            Log.Logger.Info("Found {0} product codes to uninstall.", productCodes.Count);
            foreach (String str in productCodes)
            {
                Log.Logger.Info(@"  product code: ""{0}""", str);
            }


            // The first listed code is treated as the main product, matching the order of the list
            // Install passes to ArpMainEntry, and it is returned to the caller. An empty list
            // makes this index throw before any transaction begins.
            String firstProductCode = productCodes[0];

            // The list is reversed after this, so products are removed in descending sequence
            // order and the main product comes last.
            Log.Logger.Trace("First MSI product code from Bootstrapper itself is: {0}.", firstProductCode);

            // reverse the individual uninstall order
            productCodes.Reverse();

            
            // set the path extension registry value for the uninstallation
            Helpers.SetPathExtensionRegistryValue();

            // seek global transaction id
            UInt32 globalTransactionId;
            UInt32 transactionResult;
            IntPtr endTransactionParam;
            try
            {
                Log.Logger.Trace("Uninstall begin MsiBeginTransaction. TransactionName={0}", transactionName); 
                // The interop call is made directly here. An exception becomes
                // MsiInstallException, and so does a non-zero result below; both happen before any
                // product is touched.
                transactionResult = MsInstallerComInterop.MsiBeginTransaction(transactionName, MsInstallerComInterop.MsiTransactionAttributes.msidbTransactionCreateIfNeeded,
                                      out globalTransactionId,
                                      out endTransactionParam);
                Log.Logger.Trace("Uninstall begin transaction result: {0} (0x{0:x8})", transactionResult);
            }
            catch (Exception e)
            {
                ErrorState.PreMsiErrorLevel_3 = -100;
                Log.Logger.Fatal(@"Exception occurred during MsiBeginTransaction() ""{0}""", e.Message);
                Log.Logger.Error("Stack trace: {0}", Log.FullStackTrace(e));
                throw new MsiInstallException("Can't begin MSI installation sequence.", e);
            }

            if (0 != transactionResult)
            {
                ErrorState.PreMsiErrorLevel_3 = -100;
                Log.Logger.Fatal("MsiBeginTransaction() returned the following error: {0} (0x{0:x8})",
                                     transactionResult);
                Log.Logger.Fatal("MSI Message: {0}.", Msi.MsiErrorMessage(transactionResult));
                throw new MsiInstallException(
                    String.Format("Can't begin MSI uninstallation sequence. The returned error was: {0} (0x{0:x8})",
                                  transactionResult));
            }

            // uninstall msi archives
            foreach (String productCode in productCodes)
            {
                Log.Logger.Trace("Processing: {0}", productCode);

                try
                {
                    // Codes are compared case-insensitively with the main product's code. Other
                    // products are removed with the target directory properties, plus
                    // SDGCC345_ROOT when it expands to a non-empty value. The main product also
                    // gets NOTLASTINSTANCE and has the ActionRequired flag set around its call.
                    if (! productCode.Equals(firstProductCode, StringComparison.OrdinalIgnoreCase))
                    {
                        Log.Logger.Trace("Uninstall: MsiConfigureProduct(INSTALLSTATE_ABSENT): {0}", productCode);

                        // DSTARGETDIR is passed under three names, DSTARGETDIR, ROOT and
                        // TARGETDIR, so all three receive the same directory value.
                        String msiPropertyList = @"ALLUSERS=1 DSBOOTSTRAP=1"
                            + @" DSTARGETDIR=""" + Globals.Properties.GetProperty("DSTARGETDIR") + @""""
                            + @" DSDOKUTARGET=""" + Globals.Properties.GetProperty("DSDOKUTARGET") + @""""
                            + @" ROOT=""" + Globals.Properties.GetProperty("DSTARGETDIR") + @""""
                            + @" TARGETDIR=""" + Globals.Properties.GetProperty("DSTARGETDIR") + @"""";

                        string checkSDGCC345_ROOT = VariablePattern.ReplaceVariables(Globals.Properties.GetProperty("SDGCC345_ROOT"));
                        Log.Logger.Trace("SDGCC345_ROOT := {0}", checkSDGCC345_ROOT);

                        if (!String.IsNullOrEmpty(checkSDGCC345_ROOT))
                        {
                            msiPropertyList += @" SDGCC345_ROOT=""" + checkSDGCC345_ROOT + @"""";
                        }

                        Log.Logger.Trace(@"Uninstall: MsiConfigureProductEx({0} msiProductCode: {1})", msiPropertyList, productCode);

                        // configure item
                        IntPtr dummy = IntPtr.Zero;
                        // internal UI
                        if (CmdLineOptions.ClOptions.Cascaded)
                        {
                            // Cascaded runs hide all installer UI, NoGui shows progress only, and
                            // otherwise the basic UI is used. The same choice is made for the main
                            // product and in RepairInstalledFeatures.
                            MsInstallerComInterop.MsiSetInternalUI(MsInstallerComInterop.INSTALLUILEVEL.INSTALLUILEVEL_NONE |
                                                         MsInstallerComInterop.INSTALLUILEVEL.INSTALLUILEVEL_HIDECANCEL,
                                                         ref dummy);
                        }
                        else if (CmdLineOptions.ClOptions.NoGui)
                        {
                            MsInstallerComInterop.MsiSetInternalUI(MsInstallerComInterop.INSTALLUILEVEL.INSTALLUILEVEL_PROGRESSONLY |
                                                         MsInstallerComInterop.INSTALLUILEVEL.INSTALLUILEVEL_HIDECANCEL,
                                                         ref dummy);
                        }
                        else
                        {
                            MsInstallerComInterop.MsiSetInternalUI(MsInstallerComInterop.INSTALLUILEVEL.INSTALLUILEVEL_BASIC | MsInstallerComInterop.INSTALLUILEVEL.INSTALLUILEVEL_HIDECANCEL,
                                                         ref dummy);
                        }

                        // INSTALLSTATE_ABSENT removes the product as a whole, inside the open
                        // transaction.
                        transactionResult = MsInstallerComInterop.MsiConfigureProductEx(productCode, MsInstallerComInterop.InstallLevel.INSTALLLEVEL_DEFAULT,
                                                                                        MsInstallerComInterop.MsiInstallState.INSTALLSTATE_ABSENT,
                                                                                        msiPropertyList);

                        Log.Logger.Trace("Uninstall: MsiConfigureProductEx done");
                    }
                    else
                    {
                        // main product is processed last

                        String msiPropertyList = @"ALLUSERS=1 DSBOOTSTRAP=1"
                            + @" DSTARGETDIR=""" + Globals.Properties.GetProperty("DSTARGETDIR") + @""""
                            + @" DSDOKUTARGET=""" + Globals.Properties.GetProperty("DSDOKUTARGET") + @""""
                            + @" ROOT=""" + Globals.Properties.GetProperty("DSTARGETDIR") + @""""
                            + @" TARGETDIR=""" + Globals.Properties.GetProperty("DSTARGETDIR") + @"""";
                        // NOTLASTINSTANCE is passed quoted as stored; when the property is unset,
                        // the quotes are empty.
                        msiPropertyList += @" NOTLASTINSTANCE=""" + Globals.Properties.GetProperty("NOTLASTINSTANCE") + @"""";

                        string checkSDGCC345_ROOT = VariablePattern.ReplaceVariables(Globals.Properties.GetProperty("SDGCC345_ROOT"));
                        Log.Logger.Trace("SDGCC345_ROOT := {0}", checkSDGCC345_ROOT);

                        if (!String.IsNullOrEmpty(checkSDGCC345_ROOT))
                        {
                            msiPropertyList += @" SDGCC345_ROOT=""" + checkSDGCC345_ROOT + @"""";
                        }

                        // also unregisters the ARP entry of the main product
                        Log.Logger.Trace(@"Uninstall firstproductcode: MsiConfigureProductEx({0} msiProductCode: {1})", msiPropertyList, productCode);

                        // configure item
                        IntPtr dummy = IntPtr.Zero;
                        // internal UI
                        if (CmdLineOptions.ClOptions.Cascaded)
                        {
                            MsInstallerComInterop.MsiSetInternalUI(MsInstallerComInterop.INSTALLUILEVEL.INSTALLUILEVEL_NONE |
                                                         MsInstallerComInterop.INSTALLUILEVEL.INSTALLUILEVEL_HIDECANCEL,
                                                         ref dummy);
                        }
                        else if (CmdLineOptions.ClOptions.NoGui)
                        {
                            MsInstallerComInterop.MsiSetInternalUI(MsInstallerComInterop.INSTALLUILEVEL.INSTALLUILEVEL_PROGRESSONLY |
                                                         MsInstallerComInterop.INSTALLUILEVEL.INSTALLUILEVEL_HIDECANCEL,
                                                         ref dummy);
                        }
                        else
                        {
                            MsInstallerComInterop.MsiSetInternalUI(MsInstallerComInterop.INSTALLUILEVEL.INSTALLUILEVEL_BASIC | MsInstallerComInterop.INSTALLUILEVEL.INSTALLUILEVEL_HIDECANCEL,
                                                         ref dummy);
                        }

                        if (0 != Helpers.SetIsActionRequired(true))
                        {
                            Log.Logger.Trace("Warning in ActionRequired");
                        }

                        transactionResult = MsInstallerComInterop.MsiConfigureProductEx(productCode, MsInstallerComInterop.InstallLevel.INSTALLLEVEL_DEFAULT,
                                                                                        MsInstallerComInterop.MsiInstallState.INSTALLSTATE_ABSENT,
                                                                                        msiPropertyList);
                        Log.Logger.Trace("Uninstall firstproductcode: MsiConfigureProductEx({0}) done", msiPropertyList);

                        Helpers.SetIsActionRequired(false);
                    }
                }
                catch (Exception e)
                {
                    // An exception in any product's call becomes the ConfigureProductException
                    // sentinel, so it takes the same rollback path as an error code.
                    Helpers.SetIsActionRequired(false);
                    ErrorState.PreMsiErrorLevel_3 = -100;
                    Log.Logger.Error(
                        @"Exception occurred during MsiConfigureProductEx ({0}): ""{1}"".", productCode, e.Message);
                    Log.Logger.Error("Stack trace: {0}", Log.FullStackTrace(e));
                    transactionResult = ConfigureProductException;
                }

                Log.Logger.Trace("Uninstall MsiConfigureProduct result: {0} (0x{0:x8})", transactionResult);

                // Reboot codes count as success for that product and only set _BsMsiRebootNeeded.
                if (1641 == transactionResult || 3010 == transactionResult)
                {
                    Log.Logger.Trace("MsiConfigureProduct returned ERROR_SUCCESS_REBOOT_INITIATED or ERROR_SUCCESS_REBOOT_REQUIRED. Setting the RebootNeeded property.");
                    Globals.Properties.AddProperty("_BsMsiRebootNeeded", "1");
                    Log.Logger.Trace("Later reboot reqired");
                    transactionResult = 0;
                }

                // The first failing product ends the whole uninstall. The transaction is rolled
                // back, an exception during the rollback is only logged, and MsiInstallException
                // is thrown with the code in hexadecimal. The --norollback option is not consulted
                // here.
                if (0 != transactionResult)
                {
                    ErrorState.PreMsiErrorLevel_3 = -100;
                    Log.Logger.Fatal(
                        @"Error uninstalling product ""{0}"". Returned error code: {1} (0x{1:x8}). Initiate rollback.",
                        productCode, transactionResult);
                    Log.Logger.Fatal("MSI Message: {0}.", Msi.MsiErrorMessage(transactionResult));
                    if (!CmdLineOptions.ClOptions.NoGui && !CmdLineOptions.ClOptions.Cascaded)
                    {
                        MessageBox.Show(BackgroundWindow.backgroundForm,
                                        String.Format("Error uninstalling product \"{0}\". Returned error code: {1} (0x{1:x8}). {2}. Initiate rollback.", productCode, transactionResult, Msi.MsiErrorMessage(transactionResult)),
                                        Resources.Title_TornetecSetup,
                                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }

                    // rollback
                    try
                    {
                        MsInstallerComInterop.MsiEndTransaction(MsInstallerComInterop.MsiTransactionState.MsiRolledBack);
                    }
                    catch (Exception e)
                    {
                        ErrorState.PreMsiErrorLevel_3 = -100;
                        Log.Logger.Error("Got exception during rollback: \"{0}\".", e.Message);
                        Log.Logger.Error("Stack trace: {0}", Log.FullStackTrace(e));
                    }

                    throw new MsiInstallException(
                        @"Can't uninstall MSI product """ + productCode + @""". The returned error was: 0x" +
                        transactionResult.ToString("x8"));
                }

                // increment progress bar
                BackgroundWindow.ProgressBarIncrement(1);
            } //  foreach (String productCode in productCodes)

            Log.Logger.Trace("Uninstall end transaction: commit");

            // commit all configurations
            try
            {
                // All removals are committed together. An exception here is rethrown as
                // MsiInstallException, but an error code is only logged and shown. After an error
                // code, the path extension value and the ARP entry are still removed and
                // firstProductCode is returned.
                transactionResult = MsInstallerComInterop.MsiEndTransaction(MsInstallerComInterop.MsiTransactionState.MsiInstalled);
            }
            catch (Exception e)
            {
                ErrorState.PreMsiErrorLevel_3 = -100;
                Log.Logger.Error("Exception occured while uninstall end transaction: commit: {0}", e.Message);
                Log.Logger.Error("Stack trace: {0}", Log.FullStackTrace(e));

                if (!CmdLineOptions.ClOptions.NoGui && !CmdLineOptions.ClOptions.Cascaded)
                {
                    MessageBox.Show(BackgroundWindow.backgroundForm,
                                    String.Format("Exception occurred during MsiEndTransaction(commit): {0}", e.Message),
                                    Resources.Title_TornetecSetup,
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                throw new MsiInstallException("Error on ending the MSI uninstallation sequence.", e);
            }

            if (0 == transactionResult)
            {
                Log.Logger.Trace("MsiEndTransaction: commit successful");
            }
            else if (1641 == transactionResult || 3010 == transactionResult)
            {
                Log.Logger.Trace("MsiEndTransaction returned ERROR_SUCCESS_REBOOT_INITIATED or ERROR_SUCCESS_REBOOT_REQUIRED. Setting the RebootNeeded property.");
                Globals.Properties.AddProperty("_BsMsiRebootNeeded", "1");
                Log.Logger.Trace("Later reboot reqired");
                transactionResult = 0;
            }
            else if (0 != transactionResult)
            {
                ErrorState.ExecuteErrorLevel_4 = -1000;
                Log.Logger.Error("Error on MsiEndTransaction(): commit: {0} (0x{0:x8})", transactionResult);
                Log.Logger.Error("MSI Message: {0}.", Msi.MsiErrorMessage(transactionResult));

                if (!CmdLineOptions.ClOptions.NoGui && !CmdLineOptions.ClOptions.Cascaded)
                {
                    MessageBox.Show(BackgroundWindow.backgroundForm,
                                    String.Format("Error on MsiEndTransaction(): commit: {0} (0x{0:x8}) {1}", transactionResult , Msi.MsiErrorMessage(transactionResult)),
                                    Resources.Title_TornetecSetup,
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }

            // Unset Path Extension key
            Helpers.RemovePathExtensionRegistryValue();

            // remove the main product's ARP entry
            Log.Logger.Trace("Uninstall: removing arp entry.");
            // The ARP entry read at the start is removed last, after the commit. A failing product
            // throws earlier and so leaves the entry in place.
            arpEntry.RemoveArpEntryFromRegistry();

            return firstProductCode;
        }
        #endregion uninstall


        #region repair
        /// <summary>
        /// Repairs the installed products given in the main product's ARP entry.
        /// </summary>
        /// 
        /// <exception cref="T:System.ArgumentNullException">If <code>mainProductCode</code> or <code>transactionName</code>
        /// are <code>null</code> or empty.</exception>
        /// 
        /// <param name="mainProductCode">The main product code.</param>
        /// <param name="transactionName">Name of the transaction.</param>
        internal static void RepairInstalledFeatures(String mainProductCode, String transactionName)
        {
            // Repairs every product listed in the main product's ARP entry, in listed order,
            // inside one transaction. The argument checks throw before the try. Everything after
            // them, including a failure to begin the transaction, is caught by the outer catch,
            // reported, and ends as a failed repair instead of an exception to the caller.
            Log.Logger.Trace(@"Repairing installed products for product ""{0}"". Using transaction name ""{1}"".", mainProductCode, transactionName);

            if (String.IsNullOrEmpty(mainProductCode))
            {
                ErrorState.PreMsiErrorLevel_3 = -100;
                throw new ArgumentNullException("mainProductCode", "mainProductCode must not be empty.");
            }
            if (String.IsNullOrEmpty(transactionName))
            {
                ErrorState.PreMsiErrorLevel_3 = -100;
                throw new ArgumentNullException("transactionName", "transactionName must not be empty.");
            }

            UInt32 result;
            // endTransaction is cleared only when the transaction could not begin. The finally
            // then neither ends a transaction nor removes the path extension value, which was not
            // set at that point.
            bool endTransaction = true,
                 installSucceded = true;
            try
            {
                // read arp entry to get product codes
                ArpMainEntry arpMainEntry = null;
                try
                {
                    arpMainEntry = new ArpMainEntry(mainProductCode);
                }
                catch (Exception e)
                {
                    ErrorState.PreMsiErrorLevel_3 = -100;
                    Log.Logger.Fatal(@"Can't read arp entry for product ""{0}"", Exception: ""{1}"".",
                                         mainProductCode, e.Message);
                    Log.Logger.Fatal(Log.FullStackTrace(e));
                    throw e;
                }

                // get main product and instance guids
                List<string> productCodes = arpMainEntry.InstalledMsiProductCodes;
                Log.Logger.Trace("Found {0} product codes to repair.", productCodes.Count);
                foreach (string str in productCodes)
                {
                    Log.Logger.Trace(@"  product code: ""{0}""", str);
                }

                // seek global transaction id
                UInt32 globalTransactionId;
                result = MsiBeginTransaction(transactionName, out globalTransactionId);
                if (0 != result)
                {
                    ErrorState.PreMsiErrorLevel_3 = -100;
                    endTransaction = false;

                    if (!CmdLineOptions.ClOptions.NoGui && !CmdLineOptions.ClOptions.Cascaded)
                    {
                        MessageBox.Show(BackgroundWindow.backgroundForm,
                                        String.Format("Can't begin MSI installation sequence. The returned error was: {0} (0x{0:x8}). {1}",
                                                      result, Msi.MsiErrorMessage(result)),
                                        Resources.Title_TornetecSetup,
                                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }

                    throw new MsiInstallException(
                        String.Format("Can't begin MSI installation sequence. The returned error was: {0} (0x{0:x8}).",
                                      result));
                }

                Helpers.SetPathExtensionRegistryValue();

                // repair msi archives
                foreach (string productCode in productCodes)
                {
                    // Each product gets the non-bootstrapper properties, REINSTALL=ALL with
                    // REINSTALLMODE=emusv, the same target directory properties as Uninstall, and
                    // MEDIAPACKAGEPATH. The builder is rebuilt for every product, so properties do
                    // not pile up from one product to the next.
                    StringBuilder msiProperties = PropertiesToString(
                        Globals.Properties.NonBootstrapperProperties, mainProductCode);

                    String repairProperties = "REINSTALLMODE=emusv";
                    msiProperties.Append(" REINSTALL=ALL " + repairProperties + " ALLUSERS=1 DSBOOTSTRAP=1");
                    msiProperties.Append(" DSTARGETDIR=\"" + Globals.Properties.GetProperty("DSTARGETDIR") + "\"");
                    msiProperties.Append(" DSDOKUTARGET=\"" + Globals.Properties.GetProperty("DSDOKUTARGET") + "\"");
                    msiProperties.Append(" ROOT=\"" + Globals.Properties.GetProperty("DSTARGETDIR") + "\"");
                    msiProperties.Append(" TARGETDIR=\"" + Globals.Properties.GetProperty("DSTARGETDIR") + "\"");

                    // The same reduction of MsiSearchPath as in MsiInstall: C:\setup\disk1 gives
                    // \setup\disk1.
                    String archivePath = "";
                    String basePath = Globals.Properties.GetProperty("MsiSearchPath");
                    if (basePath.IndexOf(":") == 1 || basePath.IndexOf(@"\\") == 0)
                    {
                        archivePath = basePath.Substring(2);
                    }
                    if (archivePath.IndexOf(@"\") > 0)
                    {
                        archivePath = archivePath.Substring(archivePath.IndexOf(@"\"));
                    }

                    // set the media package path
                    msiProperties.Append(" MEDIAPACKAGEPATH=\"" + archivePath + "\"");

                    // set the media package path in registry directly
                    try
                    {
                        // Here the product code is used as listed in the ARP entry, without
                        // instance transformation. Any exception in this block, including one
                        // caused by an absent Media key, is traced and the repair continues.
                        string guid = MsiGuid.GetCompressedGUID(productCode);
                        Log.Logger.Trace(@"Transform GUID: ""{0}"" to compressed GUID ""{1}""", productCode, guid);

                        RegistryKey key =
                            Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Classes\Installer\Products\" + guid + @"\SourceList\Media", true);
                        key.SetValue("MediaPackage", archivePath, RegistryValueKind.String);
                        key.Close();
                    }
                    catch (Exception e)
                    {

                        Log.Logger.Trace(e.Message);
                        Log.Logger.Trace(e.StackTrace);
                        //ignore exceptions here. they are just cosmetics
                    }

                    string checkSDGCC345_ROOT = VariablePattern.ReplaceVariables(Globals.Properties.GetProperty("SDGCC345_ROOT"));
                    Log.Logger.Trace("SDGCC345_ROOT := {0}", checkSDGCC345_ROOT);

                    if (!String.IsNullOrEmpty(checkSDGCC345_ROOT))
                    {
                        msiProperties.Append(" SDGCC345_ROOT=\"" + checkSDGCC345_ROOT + "\"");
                    }

                    uint iResult = 0;

                    // set new .msi package
                    try
                    {
                        Log.Logger.Trace("Setting MsiSourceListSetInfo for MSIProductCode: {0}.", productCode);

                        // This product's source list gets MsiSearchPath as LastUsedSource. A
                        // failure only warns, and the installer may then prompt for the media.
                        iResult = Msi.MsiSourceListSetInfo(productCode, null,
                            4,
                            1u,
                            "LastUsedSource", 
                            Globals.Properties.GetProperty("MsiSearchPath"));
                    }
                    catch (Exception ex)
                    {
                        Log.Logger.Warn("Failed to set MsiSourceListSetInfo. Return value is: {0}. Reason: {1}. MSI will ask for source Media.", iResult, ex.Message);
                    }

                    if (iResult != 0)
                    {
                        Log.Logger.Warn("Failed to set MsiSourceListSetInfo. Return value is: {0}. MSI will ask for source Media.", iResult);
                    }


                    // configure item
                    IntPtr dummy = IntPtr.Zero;
                    // internal UI
                    if (CmdLineOptions.ClOptions.Cascaded)
                    {
                        MsInstallerComInterop.MsiSetInternalUI(MsInstallerComInterop.INSTALLUILEVEL.INSTALLUILEVEL_NONE |
                                                     MsInstallerComInterop.INSTALLUILEVEL.INSTALLUILEVEL_HIDECANCEL,
                                                     ref dummy);
                    }
                    else if (CmdLineOptions.ClOptions.NoGui)
                    {
                        MsInstallerComInterop.MsiSetInternalUI(MsInstallerComInterop.INSTALLUILEVEL.INSTALLUILEVEL_PROGRESSONLY |
                                                     MsInstallerComInterop.INSTALLUILEVEL.INSTALLUILEVEL_HIDECANCEL,
                                                     ref dummy);
                    }
                    else
                    {
                        MsInstallerComInterop.MsiSetInternalUI(MsInstallerComInterop.INSTALLUILEVEL.INSTALLUILEVEL_BASIC | MsInstallerComInterop.INSTALLUILEVEL.INSTALLUILEVEL_HIDECANCEL,
                                                     ref dummy);
                    }

                    Log.Logger.Trace("Start Repair: MsiConfigureProductEx, ProductCode is: \"{0}\"", productCode);
                    Log.Logger.Trace("Start Repair commandLine is: \"{0}\"", msiProperties.ToString());

                    try
                    {
                        if (0 != Helpers.SetIsActionRequired(true))
                        {
                            Log.Logger.Trace("Warning in ActionRequired");
                        }
                        // INSTALLSTATE_DEFAULT together with REINSTALL=ALL asks Windows Installer
                        // to reinstall the product's installed features. The ActionRequired flag
                        // is set around the call and reset on both paths.
                        result = MsInstallerComInterop.MsiConfigureProductEx(productCode, MsInstallerComInterop.InstallLevel.INSTALLLEVEL_DEFAULT, MsInstallerComInterop.MsiInstallState.INSTALLSTATE_DEFAULT,
                                                            msiProperties.ToString());

                        Helpers.SetIsActionRequired(false);
                    }
                    catch (Exception e)
                    {
                        Helpers.SetIsActionRequired(false);
                        ErrorState.PreMsiErrorLevel_3 = -100;
                        Log.Logger.Error(
                            @"Exception occurred while calling MsiReinstallProduct() for product ""{0}"". Exception: ""{1}"". Return Code is: {2} (0x{2:x8})",
                            productCode, e.Message, result);
                        Log.Logger.Error("Stack trace: {0}", Log.FullStackTrace(e));
                        // An exception becomes the ReinstallProductException sentinel. The check
                        // below then skips the message box, because the exception has already been
                        // logged.
                        result = ReinstallProductException;
                    }

                    Log.Logger.Trace(@"MsiReinstallProduct() result: ""{0}"" (0x{0:x8})", result);

                    if (1641 == result || 3010 == result)
                    {
                        Log.Logger.Trace("MsiReinstallProduct returned ERROR_SUCCESS_REBOOT_INITIATED or ERROR_SUCCESS_REBOOT_REQUIRED. Setting the RebootNeeded property.");
                        Globals.Properties.AddProperty("_BsMsiRebootNeeded", "1");
                        Log.Logger.Trace("Later reboot reqired");
                        result = 0;
                    }

                    // A failure marks the repair as failed. Without --norollback the loop stops
                    // and the finally rolls back. With it, the remaining products are still
                    // repaired, and MsiEndTransaction commits because of the same option.
                    if (0 == result)
                    {
                        Log.Logger.Trace("MsiReinstallProduct(): successful");
                    }
                    else
                    {
                        installSucceded = false;
                        if (ReinstallProductException != result)
                        {
                            ErrorState.PreMsiErrorLevel_3 = -100;
                            Log.Logger.Error(
                                @"Failed to repair installation for product ""{0}"". Returned error code: {1} (0x{1:x8}).",
                                productCode, result);
                            Log.Logger.Error("MSI Message: {0}.", Msi.MsiErrorMessage(result));
                            if (!CmdLineOptions.ClOptions.NoGui && !CmdLineOptions.ClOptions.Cascaded)
                            {
                                MessageBox.Show(BackgroundWindow.backgroundForm,
                                                String.Format("Failed to repair installation for product \"{0}\". Returned error code: {1} (0x{1:x8}). {2}", productCode, result, Msi.MsiErrorMessage(result)),
                                                Resources.Title_TornetecSetup,
                                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                        }

                        if (!CmdLineOptions.ClOptions.NoRollback)
                        {
                            break;
                        }
                    }

                    // increment progress bar
                    BackgroundWindow.ProgressBarIncrement(1);
                } //  foreach (String productCode in productCodes)
            }
            catch (Exception e)
            {
                ErrorState.PreMsiErrorLevel_3 = -100;
                Log.Logger.Error("Exception occurred during repair: {0}", e.Message);
                Log.Logger.Error("Stack trace: {0}", Log.FullStackTrace(e));

                if (!CmdLineOptions.ClOptions.NoGui && !CmdLineOptions.ClOptions.Cascaded)
                {
                    MessageBox.Show(BackgroundWindow.backgroundForm,
                                    String.Format("Exception occurred during repair: {0}", e.Message),
                                    Resources.Title_TornetecSetup,
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                installSucceded = false;
            }
            finally
            {
                // end transaction
                if (endTransaction)
                {
                    // MsiEndTransaction reports its own errors, and RepairInstalledFeatures
                    // returns nothing to its caller.
                    result = MsiEndTransaction(installSucceded);
                    Helpers.RemovePathExtensionRegistryValue();
                }
            }
        }
        #endregion repair


        #region misc. methods
        /// <summary>
        /// Writes one line per info in list order: &lt;sequence&gt;&lt;path&gt;&lt;product
        /// code&gt;&lt;feature ids&gt;&lt;feature guids&gt;, for example
        /// &lt;1&gt;&lt;C:\pkg\a.msi&gt;&lt;{code}&gt;&lt;F1,F2&gt;&lt;g1,g2&gt;. IDs and Guids are
        /// comma-separated and passed through Parser.EscapeSaveString, and an empty list leaves an
        /// empty pair of brackets. The text is passed through Helpers.Compact, and
        /// InstallerFileInfoListFromString applies Helpers.Expand before parsing it.
        /// </summary>
        internal String InstallerFileInfoListToString()
        {
            StringBuilder sb = new StringBuilder();

            try
            {
                // msiInfos line format: 
                // "<install sequence number><path name><product code><feature ids><feature guids>"
                foreach (InstallerFileInfo msiInfo in InstallerFileInfos)
                {
                    sb.Append("<");
                    sb.Append(msiInfo.InstallSequence);
                    sb.Append(">");

                    sb.Append("<");
                    sb.Append(msiInfo.PathName);
                    sb.Append(">");

                    sb.Append("<");
                    sb.Append(msiInfo.ProductCode);
                    sb.Append(">");

                    sb.Append("<");
                    if (0 != msiInfo.FeatureIds.Count)
                    {
                        foreach (string featureId in msiInfo.FeatureIds)
                        {
                            // escape delimiters
                            sb.Append(Parser.EscapeSaveString(featureId));
                            sb.Append(",");
                        }
                        // Drops the comma after the last item. The count check above ensures there
                        // is one to drop.
                        sb.Remove(sb.Length - 1, 1);
                    }
                    sb.Append(">");

                    sb.Append("<");
                    if (0 != msiInfo.FeatureGuids.Count)
                    {
                        foreach (Guid featureGuid in msiInfo.FeatureGuids)
                        {
                            sb.Append(Parser.EscapeSaveString(featureGuid.ToString()));
                            sb.Append(",");
                        }
                        sb.Remove(sb.Length - 1, 1);
                    }
                    sb.AppendLine(">");
                }
            }
            catch (Exception e)
            {
                // Any failure surfaces as InvalidOperationException with the cause as inner
                // exception, after PreMsiErrorLevel_3 has been set.
                ErrorState.PreMsiErrorLevel_3 = -100;
                Log.Logger.Error("Can't save the msiFileInfo list to a string: exception \"{0}\".", e);
                throw new InvalidOperationException("Can't save the msiFileInfo list to a string.", e);
            }

            return Helpers.Compact(sb.ToString());
        }

        internal void InstallerFileInfoListFromString(String installerFileInfoString)
        {
            Log.Logger.Trace("Loading installer file info list from string.");

            // Appends the parsed infos to InstallerFileInfos. Reading stops at the first empty
            // line or at the first error. A parse error clears the list at the end; an exception
            // clears it and is rethrown.
            InstallerFileInfo info = new InstallerFileInfo();
            bool result = true;
            try
            {
                using (TextReader tr = new StringReader(Helpers.Expand(installerFileInfoString)))
                {
                    // load data
                    String line = tr.ReadLine();
                    while (! String.IsNullOrEmpty(line) && result != false)
                    {
                        info = new InstallerFileInfo();

                        // msiInfos line format: 
                        // "<install sequence number><path name><product code><feature ids><feature guids>"
                        Match match = System.Text.RegularExpressions.Regex.Match(
                            line,
                            "<(?<InstallSequence>[^>]+)><(?<PathName>[^>]+)><(?<ProductCode>[^>]+)><(?<FeatureIds>[^>]*)><(?<FeatureGuids>[^>]*)>");

                        // The first three fields need at least one character, while the two
                        // feature fields may be empty, and no field can contain '>'. A line such
                        // as <1><a.msi><{code}><><> therefore gives an info without features.
                        if (!match.Success)
                        {
                            ErrorState.PreMsiErrorLevel_3 = -100;
                            Log.Logger.Error(@"Error parsing feature info line: ""{0}"".", line);
                            result = false;
                            break;
                        }

                        // get parts of line
                        String installSequence = match.Groups["InstallSequence"].Captures[0].ToString();
                        String pathName = match.Groups["PathName"].Captures[0].ToString();
                        String productCode = match.Groups["ProductCode"].Captures[0].ToString();
                        String featureIds = match.Groups["FeatureIds"].Captures[0].ToString();
                        String featureGuids = match.Groups["FeatureGuids"].Captures[0].ToString();

                        // set info
                        info.InstallSequence = Convert.ToUInt32(installSequence);
                        // A non-numeric sequence makes Convert.ToUInt32 above throw. That takes
                        // the exception path, which clears the list.
                        info.PathName = pathName;
                        info.ProductCode = productCode;
                        info.FeatureIds = new List<String>();
                        info.FeatureGuids = new List<Guid>();

                        String str = featureIds;
                        // The ID list is cut at each comma and each piece is unescaped. An empty
                        // piece, as in F1,,F2 or after a trailing comma, is an error. The Guid
                        // list below is split the same way, and each of its pieces must also parse
                        // as a Guid.
                        while (0 != str.Length && result != false)
                        {
                            String str2;

                            int index = str.IndexOf(",", StringComparison.OrdinalIgnoreCase);
                            if (-1 != index)
                            {
                                str2 = Parser.UnescapeSaveString(str.Substring(0, index));
                                str = str.Remove(0, index + 1);
                            }
                            else
                            {
                                str2 = Parser.UnescapeSaveString(str);
                                str = String.Empty;
                            }

                            if (0 == str2.Length)
                            {
                                ErrorState.PreMsiErrorLevel_3 = -100;
                                Log.Logger.Error(@"Illegal or empty featureId in featureId list: ""{0}"".", featureIds);
                                result = false;
                                break;
                            }

                            info.FeatureIds.Add(str2);
                        }

                        str = featureGuids;
                        while (0 != str.Length && result != false)
                        {
                            String str2;

                            int index = str.IndexOf(",", StringComparison.OrdinalIgnoreCase);
                            if (-1 != index)
                            {
                                str2 = Parser.UnescapeSaveString(str.Substring(0, index));
                                str = str.Remove(0, index + 1);
                            }
                            else
                            {
                                str2 = Parser.UnescapeSaveString(str);
                                str = String.Empty;
                            }

                            if (0 == str2.Length)
                            {
                                ErrorState.PreMsiErrorLevel_3 = -100;
                                Log.Logger.Error(@"Illegal or empty featureGuid in featureGuid list: ""{0}"".", featureGuids);
                                result = false;
                                break;
                            }

                            Guid guid;
                            try
                            {
                                guid = new Guid(str2);
                            }
                            catch (Exception e)
                            {
                                ErrorState.PreMsiErrorLevel_3 = -100;
                                Log.Logger.Error(@"Error creating featureGuid from string: ""{0}"". Exception ""{1}"".", str2, e.Message);
                                result = false;
                                break;
                            }

                            info.FeatureGuids.Add(guid);
                        }

                        Log.Logger.Trace(@"Adding to InstallerFileInfos: {0} {1}", info.InstallSequence, info.PathName);
                        
                        // The info is added even when one of its feature lists failed to parse.
                        // The check after the loop then clears the whole list, so a bad line
                        // leaves no partial result.
                        InstallerFileInfos.Add(info);
                        line = tr.ReadLine();
                    }
                }
            }
            catch (Exception e)
            {
                Log.Logger.Fatal("Can't reconstruct feature info list. Exception: \"{0}\".", e.Message);
                InstallerFileInfos.Clear();
                throw;
            }

            Log.Logger.Trace("Finished loading msi file info list from string. Success: {0}", result);

            if (!result)
            {
                InstallerFileInfos.Clear();
            }
        }

        /// <summary>
        /// Enables Windows Installer logging. The reduced mode is used unless BsVerboseMsiLog is
        /// exactly "1", in which case verbose and debug output are added. The log goes to a unique
        /// file name built from the prefix MSI and the extension .log in the _BsLogTMPDir
        /// directory, flushed after each line. Any failure only warns.
        /// </summary>
        internal static void SetMSILogMode()
        {
            try
            {
                MsInstallerComInterop.MsiEnableLogMode reducedMsiLogMode = MsInstallerComInterop.MsiEnableLogMode.msiLogFatalExit | MsInstallerComInterop.MsiEnableLogMode.msiLogError | MsInstallerComInterop.MsiEnableLogMode.msiLogWarning
                | MsInstallerComInterop.MsiEnableLogMode.msiLogUser | MsInstallerComInterop.MsiEnableLogMode.msiLogInfo | MsInstallerComInterop.MsiEnableLogMode.msiLogResolveSource
                | MsInstallerComInterop.MsiEnableLogMode.msiLogOutOfMemory | MsInstallerComInterop.MsiEnableLogMode.msiLogActionStart | MsInstallerComInterop.MsiEnableLogMode.msiLogActionData
                | MsInstallerComInterop.MsiEnableLogMode.msiLogProgress | MsInstallerComInterop.MsiEnableLogMode.msiLogCommonData;
                MsInstallerComInterop.MsiEnableLogMode verboseMsiLogMode = reducedMsiLogMode | MsInstallerComInterop.MsiEnableLogMode.msiLogVerbose |
                MsInstallerComInterop.MsiEnableLogMode.msiLogDebug;

                MsInstallerComInterop.MsiEnableLogMode msiLogMode;

                // Enable verbose MSI logs
                string bsVerboseMsiLog = Globals.Properties.GetProperty("BsVerboseMsiLog");

                if (string.IsNullOrEmpty(bsVerboseMsiLog) || "1" != bsVerboseMsiLog)
                {
                    Log.Logger.Trace("LogMode: set reduced msi log mode.");
                    msiLogMode = reducedMsiLogMode;
                }
                else
                {
                    Log.Logger.Trace("Install: set verbose msi log mode.");
                    msiLogMode = verboseMsiLogMode;
                }

                // Logfile goes where Bootstrappers logfile goes.
                String logtmp = Globals.Properties.GetProperty("_BsLogTMPDir");
                FileInfo msiLogFile = Filesystem.CreateUniqueFileName(logtmp, "MSI", ".log");
                String logFile = msiLogFile.FullName;

                MsInstallerComInterop.LogAttributes logAttributes = MsInstallerComInterop.LogAttributes.msiLogFlushEachLine;

                // MsiEnableLog applies to later installer calls in this process. A non-zero result
                // is only logged as a warning.
                UInt32 result = MsInstallerComInterop.MsiEnableLog(msiLogMode, logFile, logAttributes);

                if (0 == result)
                {
                    Log.Logger.Info(String.Format(@"Setting the msi logfile to ""{0}"".", logFile));
                }
                else
                {
                    Log.Logger.Warn(
                        String.Format("Setting the msi loglevel failed. The returned error was: {0} (0x{0:x8}).", result));
                }

            }
            catch (Exception e)
            {
                Log.Logger.Warn(String.Format("Setting the msi loglevel failed. Exception: \"{0}\"", e.Message));
                Log.Logger.Warn("Stack trace: {0}", Log.FullStackTrace(e));
            }
        }
        #endregion misc. methods
    }
}
