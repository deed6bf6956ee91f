using System.Collections.Generic;
using System.Text;
using torneTec.SetupGen.Bootstrapper.MATLABIntegrationHelper;
using torneTec.SetupGen.Helpers.Logging;
using torneTec.SetupGen.Bootstrapper.DataStores;
using System;


namespace torneTec.SetupGen.Bootstrapper.UserInterface.MatlabIntegration
{
    /// <summary>
    /// Stores for a given installation set all integrted versions of MATLAB®. 
    /// </summary>
    public class MatlabIntegrationsData : SortableSearchableList<MatlabIntegrationData>
    {
        #region Attributes

        /// <summary>
        /// Gives access to the MATLABIntegrationHelper for 32-bit or 64-bit.
        /// </summary>
        private MatlabIntegrationInfoShim matlabIntegrationInfo;

        /// <summary>
        /// Identifies the current installation set.
        /// </summary>
        private string currentInstallationSet = string.Empty;

        /// <summary>
        /// Holds a list of supported MATLAB® releases. 
        /// </summary>
        private List<MATLABVersion> supportedMatlabVersions = new List<MATLABVersion>();

        /// <summary>
        /// Indicates whether we are currently running on a 64-bit platform.
        /// </summary>
        private bool native64Bit;
        
        /// <summary>
        /// A string denoting the lowest MATLAB version with which it is still possible for the *32 products to work.
        /// </summary>
        private string leastSupportedMatlabVersion32;

        /// <summary>
        /// A string denoting the lowest MATLAB version with which it is still possible for the *64 products to work.
        /// </summary>
        private string leastSupportedMatlabVersion64;

        #endregion

        #region Initializers

        /// <summary>
        /// Inits a new MatlabIntegrationsData object.
        /// </summary>
        public MatlabIntegrationsData()
        {
            
        }

        /// <summary>
        /// Sets the reference to the MatlabIntegrationInfo for a given platform.
        /// </summary>
        /// <param name="matlabIntegrationInfo">The reference to the relevant MatlabIntegrationInfo.</param>    
        /// <param name="currentInstallationSet">Provides the current installation set.</param>
        /// <param name="supportedMatlabVersions">List of MATLAB® versions that shall be displayed to the user.</param>
        /// <param name="leastSupportedMatlabVersion32">Least supported MATLAB® version for this SetupDesk version (32-bit).</param>
        /// <param name="leastSupportedMatlabVersion64">Least supported MATLAB® version for this SetupDesk version (64-bit).</param>
        /// <param name="ml64Bit">Denotes whether the platform is currently 64-bit.</param>
        /// <param name="initiallyAllIntegrationsChecked">Indicated whether initially all integrations shall be checked.</param>
        internal void InitializeMatlabIntegrationInfoShim(MatlabIntegrationInfoShim matlabIntegrationInfo,
                                                          string currentInstallationSet, 
                                                          IEnumerable<MATLABVersion> supportedMatlabVersions,
                                                          string leastSupportedMatlabVersion32,
                                                          string leastSupportedMatlabVersion64,
                                                          bool ml64Bit,
                                                          bool initiallyAllIntegrationsChecked)
        {
            // The list is rebuilt from scratch on every call, so calling this again does not leave
            // stale or duplicate rows.
            Clear();

            // Save the reference to the matlabIntegrationHelper.
            this.matlabIntegrationInfo = matlabIntegrationInfo;
            this.currentInstallationSet = currentInstallationSet;
            this.leastSupportedMatlabVersion32 = leastSupportedMatlabVersion32;
            this.leastSupportedMatlabVersion64 = leastSupportedMatlabVersion64;
            this.native64Bit = ml64Bit;

            var installServiceProvider = new InstallServiceProviderShim();

            // Add the supported MATLAB releases.
            this.supportedMatlabVersions.Clear();
            // The supported versions must be in place before SetIntegrationsForAllMatlabs, which
            // checks against this list.
            this.supportedMatlabVersions.AddRange(supportedMatlabVersions);

            // Per default we check all entries if no other instruction is given 
            // and integrate all supported releases into the current installation set.
            if (initiallyAllIntegrationsChecked)
            {
                // Automatic integration runs before the list is built so the new integration
                // states show up as checked rows.
                this.SetIntegrationsForAllMatlabs(ml64Bit);
            }
            else
            {
                // We have a separate list in the property store...
                var installedMatlabs = Globals.Properties.GetProperty("_BsMatlabSets");
                if (!string.IsNullOrEmpty(installedMatlabs))
                {
                    var matlabRoots = installedMatlabs.Split(';');
                    // The stored value is split on ';', and the roots are only restored when the
                    // split gives more than two parts, so a value holding one root without
                    // separators, or two roots joined by one ';', is not applied.
                    if (matlabRoots.Length > 2)
                    {
                        foreach (var matlabRoot in matlabRoots)
                        {
                            // Empty parts come from leading, trailing or doubled separators and
                            // are skipped.
                            if (!string.IsNullOrEmpty(matlabRoot))
                            {                                
                                // The install service is created for every stored root before it
                                // is marked as integrated, but its result is not used.
                                installServiceProvider.CreateInstallService(matlabRoot);
                                // Marks the stored root as integrated for the current set before
                                // the installation list is built, so the IsIntegrated lookup below
                                // sees it as checked.
                                matlabIntegrationInfo.SetIntegrated(currentInstallationSet, matlabRoot);
                            }
                        }
                    }
                }
            }

            
            var list = matlabIntegrationInfo.GetMatlabInstallations(Globals.MATLABStore.PlatformFilterMatlab);
            foreach (var matlabRoot in list)
            {
                InstallServiceShim installService = installServiceProvider.CreateInstallService(matlabRoot);


                var matlabInstallationValid = installService.VerifyMatlabInstallation();

                if (matlabInstallationValid)
                {
                    Log.Logger.Info("MATLAB installation at: \"{0}\"", matlabRoot);

                    var isIntegrated = matlabIntegrationInfo.IsIntegrated(currentInstallationSet, matlabRoot);
                    // NOTE: allow for missing platform information ...
                    var is64BitMatlab = matlabInstallationValid ? installService.IsNative64Bit : false;
                    // systemMatch is computed but not used further here.
                    var systemMatch = is64BitMatlab.Equals(ml64Bit);
                    var releaseInfo = matlabInstallationValid ?
                         !is64BitMatlab ? installService.MatlabRelease + " (32-bit)" : installService.MatlabRelease + " (64-bit)"
                         : installService.MatlabRootFullPath; // Give a name ...!

                    // Only the least-version floor gates the visible list: a valid installation at
                    // or above the floor for its bitness is shown even when it is not in
                    // supportedMatlabVersions. The exact-match list only decides what
                    // SetIntegrationsForAllMatlabs integrates automatically.
                    if (matlabInstallationValid && IsMatlabVersionInofficiallySupported(new MATLABVersion(installService.MatlabVersionShort, installService.IsNative64Bit)))
                    {
                        var integrationData = new MatlabIntegrationData(isIntegrated, releaseInfo, is64BitMatlab,
                                                                        matlabInstallationValid ? installService.MatlabVersionShort : "?.?",
                                                                        matlabRoot,matlabInstallationValid ? installService.IsLocalInstallation : false,
                                                                        this.matlabIntegrationInfo,
                                                                        this.currentInstallationSet);
                        Add(integrationData);
                    }
                }
                else
                {
                    Log.Logger.Warn("Ignoring invalid / broken MATLAB installation at: \"{0}\"", matlabRoot);
                }
            }
        }

        /// <summary>
        /// Sets all integrations for all MATLAB® installations.
        /// </summary>
        /// <param name="ml64Bit">Denotes whether all MATLAB® intallations shall be integrated for 64-bit.</param>
        private void SetIntegrationsForAllMatlabs(bool ml64Bit)
        {
            var installServiceProvider = new InstallServiceProviderShim();
            var list = matlabIntegrationInfo.GetMatlabInstallations(Globals.MATLABStore.PlatformFilterMatlab);

            foreach (var matlabRoot in list)
            {
                // Installations that are already integrated are left alone and are neither
                // re-verified nor logged.
                if (matlabIntegrationInfo.IsIntegrated(currentInstallationSet, matlabRoot).Equals(false))
                {
                    InstallServiceShim installService = installServiceProvider.CreateInstallService(matlabRoot);

                    if (installService.VerifyMatlabInstallation())
                    {
                        // Only an exact version and bitness match in supportedMatlabVersions
                        // integrates automatically; versions that are merely above the floor are
                        // not integrated.
                        if (IsSupportedMatlabVersion(new MATLABVersion(installService.MatlabVersionShort, installService.IsNative64Bit)))
                        {
                            matlabIntegrationInfo.SetIntegrated(currentInstallationSet, matlabRoot);
                            Log.Logger.Info("SetIntegrated: MATLAB installation: \"{0}\"", matlabRoot);
                        }
                        else
                        {
                            Log.Logger.Info("Ignoring unsupported MATLAB installation: \"{0}\"", matlabRoot);
                        }
                    }
                    else
                    {
                        Log.Logger.Warn("Ignoring invalid / broken MATLAB installation at: \"{0}\"", matlabRoot);
                    }
                }
            }
        }
        #endregion

        #region Internal Methods
        /// <summary>
        /// Adds a new MATLAB® installation at the given location.
        /// </summary>
        /// <param name="matlabRoot">The root of the installation to add.</param>
        /// <param name="isNative64Bit">Indicates whether we are currently running on a 64-bit platform.</param>
        public void AddNewMatlabInstallation(string matlabRoot, bool isNative64Bit)
        {
            var installServiceProvider = new InstallServiceProviderShim();
            InstallServiceShim installService = installServiceProvider.CreateInstallService(matlabRoot);

            if (installService.VerifyMatlabInstallation())
            {
                // The bitness label and the 64-bit flag come from the caller's isNative64Bit
                // argument and not from installService.IsNative64Bit, so a wrong argument
                // mislabels the row.
                var releaseInfo = isNative64Bit ? installService.MatlabRelease + " (64-bit)"
                    : installService.MatlabRelease + " (32-bit)";

                // A manually added installation is created checked and skips both version checks,
                // so it is added even when it is older than the least supported version.
                var integrationData = new MatlabIntegrationData(true, 
                                                                releaseInfo,
                                                                isNative64Bit, 
                                                                installService.MatlabVersionShort, 
                                                                matlabRoot,
                                                                installService.IsLocalInstallation,
                                                                matlabIntegrationInfo,
                                                                currentInstallationSet);
                Add(integrationData);

                // The installation is registered with the helper before it is marked integrated,
                // so the helper already knows the root when the integration flag is set.
                matlabIntegrationInfo.AddMatlabInstallation(matlabRoot);
                matlabIntegrationInfo.SetIntegrated(currentInstallationSet, matlabRoot);
                Log.Logger.Trace("Added and integrated MATLAB installation at: \"{0}\"",
                                 matlabRoot);
            }
            else
            {
                Log.Logger.Warn("Ignoring invalid / broken MATLAB installation at: \"{0}\"", matlabRoot);
            }
        }

        /// <summary>
        /// Verifies that the integrated MATLAB installations are consistent.
        /// </summary>
        /// <param name="all">Indicates, whether all entries <b>regardless of the selection state</b> shall be checked, or if only the selected ones shall be checked (value is <c>false</c>).</param>
        /// <returns>
        /// Indicates whether the integrated MATLAB are consistent.
        /// <c>true</c> means, MATLAB® integrations are consistent.
        /// <c>false</c> otherwise.(If at least one mlintegration could not be found)
        /// </returns>
        public bool VerifyMatlabInstallations(bool all)
        {
            var installServiceProvider = new InstallServiceProviderShim();
            bool ret = true;
            foreach (var matlabIntegrationData in this)
            {
                // With all set to false, rows that are not selected are skipped, so an empty list
                // or one with no selection returns true.
                if (all || matlabIntegrationData.Select)
                {
                    InstallServiceShim installService = installServiceProvider.CreateInstallService(matlabIntegrationData.MatlabRoot);

                    if (installService.VerifyMatlabInstallation().Equals(false))
                    {
                        ret = false;
                        // Stops at the first installation that fails verification; the remaining
                        // rows are not checked.
                        break;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Removes the MATLAB® installation at the given row.
        /// </summary>
        /// <param name="row">The index of the element that shall be removed.</param>
        public void RemoveMatlabInstallation(int row)
        {
            // The root is read before RemoveAt, because the row index no longer points to this
            // entry after it is removed.
            var matlabInstallation = this[row].MatlabRoot;
            RemoveAt(row);
            // Removes the installation from the helper as a whole, not only its integration for
            // the current set.
            matlabIntegrationInfo.RemoveMatlabInstallation(matlabInstallation);
        }

        /// <summary>
        /// For debugging purposes.
        /// </summary>
        /// <returns>A tring that describes the current object.</returns>
        public override string ToString()
        {
            var ret = new StringBuilder("");
            var helperProviderServices = new InstallServiceProviderShim();
            foreach (var matlabIntegrationData in this)
            {
                // The resource format string must take exactly five placeholders, in the order
                // Select, MlRelease, MlVersion, MatlabRoot, IsLocal.
                ret.AppendFormat(UserInterfaceResource.ConvertMatlabIntegrationsDataToString + Environment.NewLine,
                                 matlabIntegrationData.Select,
                                 matlabIntegrationData.MlRelease,
                                 matlabIntegrationData.MlVersion,
                                 matlabIntegrationData.MatlabRoot,
                                 matlabIntegrationData.IsLocal);
            }
            ret.Append(Environment.NewLine);
            ret.AppendFormat(UserInterfaceResource.ConvertVerifyMatlabInstallationsToString + Environment.NewLine,
                             VerifyMatlabInstallations(true));
            ret.Append(Environment.NewLine);
            ret.Append("Content from MatlabIntegrationInfo.InstallationSets.get:" + Environment.NewLine);
            foreach (string installationsSet in matlabIntegrationInfo.InstallationSets)
            {
                ret.Append(installationsSet + Environment.NewLine);
            }
            ret.Append(Environment.NewLine);
            ret.Append("Content from MatlabIntegrationInfo.MatlabInstallations and MatlabIntegrationInfo.IsIntegrated.get:" + Environment.NewLine);
            // Lists what the helper reports for the current set next to the rows above, so any
            // difference between the two shows in the output.
            IList<string> matlabInstallations = matlabIntegrationInfo.GetMatlabInstallations(Globals.MATLABStore.PlatformFilterMatlab);
            foreach (string matlabInstall in matlabInstallations)
            {
                bool isMatlabInstallationIntegrated = matlabIntegrationInfo.IsIntegrated(currentInstallationSet, matlabInstall);
                ret.Append(String.Format("{0}      {1}{2}", matlabInstall, isMatlabInstallationIntegrated, Environment.NewLine));

            }
            return ret.ToString();
        }

        /// <summary>
        /// Checks if a given version of MATLAB® is supported by this version of SetupDesk.
        /// </summary>
        /// <param name="matlabVersion">The version of MATLAB® as found in the matlabVersion.txt.</param>
        /// <returns><c>True</c> if the MATLAB® version is supported, false if not.</returns>
        public bool IsSupportedMatlabVersion(MATLABVersion matlabVersion)
        {
            var installServiceProvider = new InstallServiceProviderShim();

            MatlabQueryShim matlabQuery = installServiceProvider.CreateMatlabQuery();
            bool retVal = false;
            foreach (MATLABVersion matlabVersionCmp in supportedMatlabVersions)
            {
                // Both the version, compared by the MATLAB query, and the bitness must match the
                // same entry; a 32-bit build of a version that is listed only as 64-bit is
                // rejected.
                if (matlabQuery.AreVersionsEqual(matlabVersionCmp.Version, matlabVersion.Version) && matlabVersionCmp.Is64Bit == matlabVersion.Is64Bit)
                {
                    retVal = true;
                    break;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Checks if a given version of MATLAB® is INofficially supported by this version of SetupDesk.
        /// </summary>
        /// <param name="matlabVersion">The version of MATLAB® as found in the matlabVersion.txt.</param>
        /// <returns><c>True</c> if the MATLAB® version is not older than the least supported version, false if it is.</returns>
        public bool IsMatlabVersionInofficiallySupported(MATLABVersion matlabVersion)
        {
            var installServiceProvider = new InstallServiceProviderShim();
            bool olderThanLeastSupported;

            MatlabQueryShim matlabQuery = installServiceProvider.CreateMatlabQuery();
            if (matlabVersion.Is64Bit)
            {
                // The floor is picked by the bitness of the installation itself, not by the
                // platform flag stored in native64Bit.
                olderThanLeastSupported = matlabQuery.IsSourceVersionGreaterDestinationVersion(leastSupportedMatlabVersion64, matlabVersion.Version);
            }
            else
            {
                olderThanLeastSupported = matlabQuery.IsSourceVersionGreaterDestinationVersion(leastSupportedMatlabVersion32, matlabVersion.Version);
            }
            // IsSourceVersionGreaterDestinationVersion is true when the floor is above the given
            // version, so negating it accepts versions equal to the floor as well as newer ones.
            return !olderThanLeastSupported;
        }
        #endregion
    }
}
