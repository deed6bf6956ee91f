/*
 * Builds and owns the feature graph for one PackageTree and carries its selection state between
 * runs. The constructor checks or zero-fills the per-package install sizes, creates a feature for
 * each top-level package, and then walks the package child relations breadth first, so each
 * package GUID gets at most one Feature. Lookups accept a GUID, a Package, a package name or a
 * colon path, and all of them resolve through the same GUID dictionary. Selection state travels as
 * compacted lines of the form <guid><True|False>: TreeStateToString writes them, and
 * TreeStateFromString reads them back into a fresh store built from the same tree. The tree itself
 * travels as base64 through the static PackageTree string methods.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using torneTec.SetupGen.PackageDB;
using torneTec.SetupGen.Helpers;
using torneTec.SetupGen.Bootstrapper.DataStores.Exceptions;
using System.Xml.Serialization;
using torneTec.SetupGen.Bootstrapper.DataStores.Interfaces;
using torneTec.SetupGen.Bootstrapper.ErrorStates;
using torneTec.SetupGen.Helpers.Logging;
using torneTec.SetupGen.Helpers.MsiGuid;
using System.Reflection;

namespace torneTec.SetupGen.Bootstrapper.DataStores
{
    public class FeatureStore : IFeatureStore
    {
        #region Fields

        #region Fields for serialization

        /// <summary>
        /// Assigned by the constructor only after the size check succeeds. The name lookup in
        /// GetFeatureAndTwins(string) goes through it.
        /// </summary>
        private PackageTree m_PackageTree = null;
        /// <summary>
        /// root features of the PackageTree
        /// </summary>
        private List<Feature> m_TopLevelFeatures = new List<Feature>();

        /// <summary>
        /// Holds every Feature created, keyed by package GUID. It is the single source for lookups
        /// and for the Features view.
        /// </summary>
        private Dictionary<Guid, Feature> m_Features = new Dictionary<Guid, Feature>();
        /// <summary>
        /// Install size per package GUID. Each new Feature indexes this table, so a package without
        /// an entry makes feature creation throw.
        /// </summary>
        private Dictionary<Guid, long> m_MsiFeatureSizes = new Dictionary<Guid, long>();

        #endregion

        // for SelectMsi.Forms.View
        private long m_InstallSizeOfSelectedFeatures;

        #endregion

        #region Properties

        [XmlIgnore]
        public PackageTree PackageTree
        {
            get { return m_PackageTree; }
            set { m_PackageTree = value; }
        }

        [XmlIgnore]
        private Dictionary<Guid, Feature> FeaturesAsDictionary { get { return m_Features; } }

        [XmlIgnore]
        public ICollection<Feature> Features
        {
            // The dictionary's live value collection. Its enumeration order is the order
            // TreeStateToString writes and the bulk state methods visit.
            get { return m_Features.Values; }
        }

        [XmlIgnore]
        public long InstallSizeOfSelectedFeature
        {
            get { return m_InstallSizeOfSelectedFeatures; }
            // for SelectMsi.Forms.View
            private set { m_InstallSizeOfSelectedFeatures = value; }
        }
        /// <summary>
        /// root features of the PackageTree.
        /// </summary>
        [XmlIgnore]
        public ICollection<Feature> TopLevelFeatures
        {
            get { return m_TopLevelFeatures; }
        }
        /// <summary>
        /// The sizes of installed packages as \n
        /// <value> List<<see cref="T:System.Guid"/>,<see cref="T:System.Int64"/>> </value>.
        /// </summary>
        /// <remarks>
        /// The list is accessed twice. One time by the constructor <see cref="FeatureStore.FeatureStore(PackageTree, Dictionary<Guid, long>);"/>.
        /// The other one is a property that fills the collection <see cref="FeatureStore.TopLevelFeatures"/> with type <see cref="Feature"/>.
        /// </remarks>
        [XmlIgnore]
        private Dictionary<Guid, long> MsiFeatureSizes
        {
            get { return m_MsiFeatureSizes; }
            set { m_MsiFeatureSizes = value; }
        }
        #endregion

        /// <summary>
        /// If no installation sizes are supplied, they will be set to 0.
        /// </summary>
        /// <param name="packageTree">the feature tree.</param>
        /// <param name="msiFeatureSizes">the install sizes of the features.</param>
        public FeatureStore(PackageTree packageTree, Dictionary<Guid, long> msiFeatureSizes)
        {
            // This check sits before the try block, so a null tree surfaces as a plain
            // ArgumentNullException and is not wrapped.
            if (null == packageTree)
            {
                Log.Logger.Fatal("PackageTree must not be empty.");
                ErrorState.PreMsiErrorLevel_3 = 100;
                throw new ArgumentNullException("packageTree", "PackageTree must not be empty.");
            }

            try
            {
                Log.Logger.Trace("source PackageTree \"{0}\" has {1} packages", packageTree.Name, packageTree.Packages.Count);
                Log.Logger.Trace("number of feature sizes: {0}", null == msiFeatureSizes ? 0 : msiFeatureSizes.Count);

                // Supplied sizes are kept as the same dictionary object and also published to
                // Globals.FeatureSizes. Every package in the tree must have an entry; the
                // exception thrown for a missing entry is caught by the outer catch below and
                // wrapped again.
                if (null != msiFeatureSizes)
                {
                    MsiFeatureSizes = msiFeatureSizes;
                    Globals.FeatureSizes = msiFeatureSizes;

                    foreach (Package package in packageTree.Packages)
                    {
                        if (!MsiFeatureSizes.ContainsKey(package.GUID))
                        {
                            Log.Logger.Fatal("The package \"{0}\" has no corresponding msi feature.", package.Name);
                            ErrorState.PreMsiErrorLevel_3 = 100;
                            throw new FeatureStoreInitializationException(string.Format("The package \"{0}\" has no corresponding msi feature.", package.Name));
                        }
                        Log.Logger.Trace("Package \"{0}\", size \"{1}\"", package.Name, MsiFeatureSizes[package.GUID]);
                    }
                }
                else
                {
                    // Without sizes, the field's own empty table gets a 0 entry per package, and
                    // Globals.FeatureSizes is left untouched.
                    Log.Logger.Trace("No feature sizes supplied. Initializing to size 0.");
                    foreach (Package package in packageTree.Packages)
                    {
                        if (!MsiFeatureSizes.ContainsKey(package.GUID))
                        {
                            Log.Logger.Trace("Package \"{0}\", size \"{1}\"", package.Name, 0);
                            MsiFeatureSizes.Add(package.GUID, 0);
                        }
                    }
                }

                PackageTree = packageTree;

                Queue<Feature> featureQueue = new Queue<Feature>();
                foreach (Package package in packageTree.TopLevelPackages)
                {
                    Log.Logger.Trace("  new top level feature \"{0}\"", package.Name);
                    Feature feature = new Feature(package, MsiFeatureSizes[package.GUID]);
                    // LicenseOk is true only when the package carries no license information.
                    feature.LicenseOk = (package.LicenseInformation.Count == 0);

                    TopLevelFeatures.Add(feature);
                    // Add throws on a GUID that is already present, for example a repeated
                    // top-level package, and the outer catch wraps that exception.
                    FeaturesAsDictionary.Add(package.GUID, feature);

                    featureQueue.Enqueue(feature);
                }

                // Breath First Search (BFS)
                // suche alle childs zu neuen featuren
                while (0 < featureQueue.Count)
                {
                    // Trace: top-level A has a required child B and an optional child C. Dequeuing
                    // A creates B and C, so added is true and both are enqueued. If B's only child
                    // is C, which already exists, B returns false and enqueues nothing, and C is
                    // processed next. Children are enqueued only when their parent created
                    // something new, and each GUID is created once, so the loop ends. A known
                    // feature that is enqueued again is harmless, because AddChildrenAndRelations
                    // skips links that already exist.
                    Feature curFeature = featureQueue.Dequeue();
                    bool added = AddChildrenAndRelations(curFeature);
                    if (added)
                    {
                        foreach (Feature childFeature in curFeature.RequiredFeatures)
                        {
                            // Optimization: prohibit simple non-BFS searches. Currently done by comparing pointers.
                            if (featureQueue.Contains(childFeature) == false)
                            {
                                featureQueue.Enqueue(childFeature);
                            }
                        }

                        foreach (Feature childFeature in curFeature.OptionalFeatures)
                        {
                            if (featureQueue.Contains(childFeature) == false)
                            {
                                featureQueue.Enqueue(childFeature);
                            }
                        }
                    }
                }


                Log.Logger.Trace("Created {0} features.", Features.Count);
                Log.Logger.Trace("new BSFeatureStore: finished.");
            }
            catch (Exception ex)
            {
                // dieser fatale Fehler führt immer zum Abbruch des Setups => globaler Fehler.
                ErrorState.PostMsiErrorLevel_7 = -1000000; // setze Fehlerlevel superhoch, um auch von mdf- und msi-exit-codes nicht überschrieben zu werden
                Log.Logger.Error("Error initializing the FeatureStore, exception: \"{0}\".", ex.Message);
                // Every failure inside the try, including the missing-size exception that is
                // already of this type, reaches the caller as a new
                // FeatureStoreInitializationException with the cause kept as the inner exception.
                throw new FeatureStoreInitializationException("Error initializing the FeatureStore.", ex);
            }
        }

        /// <summary>
        /// Parameterless constructor. It leaves the collections empty and PackageTree null.
        /// </summary>
        private FeatureStore()
        {
        }



        public string TreeStateToString()
        {
            string treeInfoCompact; // because of bug in msi these informations can't be encoded

            try
            {
                // Builds one line per feature, such as <guid><True> followed by a newline, using
                // bool.ToString, so the text is always True or False. The result passes through
                // Helpers.Compact, which TreeStateFromString undoes with Helpers.Expand.
                StringBuilder treeInfoStringBuilder = new StringBuilder();

                foreach (Feature feature in Features)
                {
                    treeInfoStringBuilder.Append("<");
                    treeInfoStringBuilder.Append(feature.Package.GUID.ToString());
                    treeInfoStringBuilder.Append(">");

                    treeInfoStringBuilder.Append("<");
                    treeInfoStringBuilder.Append(feature.ToBeInstalled.ToString());
                    treeInfoStringBuilder.AppendLine(">");
                }
                treeInfoCompact = Helpers.Compact(treeInfoStringBuilder.ToString());
            }
            catch (Exception ex)
            {
                // The failure is recorded in the error level and logged, then rethrown to the
                // caller.
                ErrorState.PreMsiErrorLevel_3 = -100;
                Log.Logger.Error("Can't save the tree state to a string. Exception: {0}.", ex.Message);
                throw ex;
            }
            return treeInfoCompact;
        }

        // this method is used by both the UI (InstallationMasterWorker)
        // and the installer (BSForm)
        // each run they each instantiate a fresh FeatureStore, where the secondary run
        // must reconstruct the state from the first run
        public bool TreeStateFromString(string treeStateInfo)
        {
            // Returns true only if every line up to the end of the text or the first empty line
            // was applied. It stops at the first bad line, and the features handled before that
            // line keep their new states. All exceptions are turned into a false result.
            Log.Logger.Trace("Reconstructing feature tree state from string.");
            bool result = true;
            try
            {
                using (TextReader reader = new StringReader(Helpers.Expand(treeStateInfo)))
                {
                    // The loop ends at the end of the text or at the first empty line, so any
                    // lines after a blank line are ignored.
                    for (string treeStateInfoLine = reader.ReadLine(); !string.IsNullOrEmpty(treeStateInfoLine) && result != false; treeStateInfoLine = reader.ReadLine())
                    {
                        // The match is not anchored, so text around the pair is tolerated. The
                        // flag must be exactly True or False, so a lowercase true fails the match.
                        string pattern = @"<(?<GUID>[^>]+)><(?<ToBeInstalled>(True|False))>";
                        Match match = Regex.Match(treeStateInfoLine, pattern);

                        if (match.Success)
                        {
                            string featureGuid = match.Groups["GUID"].Captures[0].ToString();
                            string featureToBeInstalled = match.Groups["ToBeInstalled"].Captures[0].ToString();

                            Log.Logger.Trace("Processing feature: {0}", featureGuid);

                            // The captured text may be GUID text or a package name. Either one
                            // that does not resolve ends the run with false.
                            Feature feature = GetFeature(featureGuid);
                            if (null == feature)
                            {
                                ErrorState.PreMsiErrorLevel_3 = -100;
                                Log.Logger.Error("Can't get feature GUID: \"{0}\".", featureGuid);
                                result = false;
                                break;
                            }

                            try
                            {
                                // The regex already limits the value to True or False, so Parse
                                // succeeds on matched lines.
                                feature.ToBeInstalled = bool.Parse(featureToBeInstalled);

                                // the installer run must not install unlicensed features
                                if ("1" == Globals.Properties.GetProperty("_BsInstall") && !feature.LicenseOk)
                                {
                                    // Example: a saved True for a feature with LicenseOk false
                                    // ends as ToBeInstalled false, and therefore NewSelectionState
                                    // false as well.
                                    feature.ToBeInstalled = false;
                                }

                                // outside the installer run the state reflects the existing installation
                                if ("1" != Globals.Properties.GetProperty("_BsInstall"))
                                {
                                    // Example: a True line for a feature of size 500 sets
                                    // OldInstallationState to true and adds 500 to
                                    // Globals.AlreadyInstalledSize. The global is only ever added
                                    // to here, so reading the same string twice counts the size
                                    // twice.
                                    feature.OldInstallationState = feature.ToBeInstalled;
                                    if (feature.ToBeInstalled)
                                    {
                                        Globals.AlreadyInstalledSize += feature.Size;
                                    }
                                }

                                // In both runs, the target state follows the final ToBeInstalled
                                // value.
                                feature.NewSelectionState = feature.ToBeInstalled;
                                // Skips the error branch below, which is reached only when the
                                // regex did not match.
                                continue;
                            }
                            catch (Exception ex)
                            {
                                ErrorState.PreMsiErrorLevel_3 = -100;
                                Log.Logger.Error("Error parsing featureToBeInstalled state: \"{0}\". Exception \"{1}\".", featureToBeInstalled, ex.Message);
                                result = false;
                                break;
                            }
                        }
                        ErrorState.PreMsiErrorLevel_3 = -100;
                        Log.Logger.Error("Error parsing feature state line: \"{0}\".", treeStateInfoLine);
                        result = false;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures in Expand or the reader. It logs the full stack trace and
                // reports false instead of throwing.
                ErrorState.PreMsiErrorLevel_3 = -100;
                Log.Logger.Fatal("Can't reconstruct feature tree state. Exception: \"{0}\".", ex.Message);
                Log.Logger.Fatal("Stack trace: {0}", Log.FullStackTrace(ex));
                result = false;
            }
            Log.Logger.Trace("Finished reconstructing feature tree state from string.");
            return result;
        }

        public static string PackageTreeToString(PackageTree packageTree)
        {
            Log.Logger.Trace("Saving PackageTree to string.");
            string packageTreeInfoString;
            try
            {
                // The tree is binary-serialized and then base64-encoded with line breaks inserted
                // every 76 characters.
                byte[] serializedPackageTree = PackageTree.SerializePackageTree(packageTree);
                packageTreeInfoString = Convert.ToBase64String(serializedPackageTree, Base64FormattingOptions.InsertLineBreaks);
            }
            catch (Exception ex)
            {
                ErrorState.PreMsiErrorLevel_3 = -100;
                Log.Logger.Error("Can't save the action list: exception \"{0}\".", ex);
                // The full exception goes to the log only. The thrown InvalidOperationException
                // carries no inner exception.
                throw new InvalidOperationException("Can't save the action list");
            }
            Log.Logger.Trace("Finished saving PackageTree to string.");
            return packageTreeInfoString;
        }

        /// <summary>
        /// Reverses PackageTreeToString. Convert.FromBase64String skips whitespace, so the inserted
        /// line breaks are accepted. On any failure the out value is null and the result is false,
        /// and no error level is set.
        /// </summary>
        public static bool PackageTreeFromString(string packageTreeInfoString, out PackageTree packageTree)
        {
            Log.Logger.Trace("Loading PackageTree from string.");

            bool result = true;
            try
            {
                byte[] serializedPackageTree = Convert.FromBase64String(packageTreeInfoString);
                packageTree = PackageTree.DeSerializePackageTree(serializedPackageTree);

                Log.Logger.Trace("Finished loading PackageTree from string.");
            }
            catch (Exception ex)
            {
                Log.Logger.Fatal("Can't reconstruct PackageTree. Exception: \"{0}\".", ex.Message);
                packageTree = null;
                result = false;
            }
            return result;

        }





        public void resetToBeInstalled()
        {
            // Clears only the working selection. OldInstallationState and NewSelectionState keep
            // their values.
            foreach (Feature feature in Features)
            {
                feature.ToBeInstalled = false;
            }
        }

        public void syncNewSelectionStateWithOldState()
        {
            // Resets the target to the baseline, so no feature differs between the two states.
            foreach (Feature feature in Features)
            {
                feature.NewSelectionState = feature.OldInstallationState;
            }
        }

        public void changeNewSelectionStateToUninstall()
        {
            foreach (Feature feature in Features)
            {
                // Sets every target to false, so every feature whose OldInstallationState is true
                // now differs from its target.
                feature.NewSelectionState = false;
            }
        }

        public void setNewSelectionState()
        {
            foreach (Feature feature in Features)
            {
                // Copies the working selection into the target state for every feature.
                feature.NewSelectionState = feature.ToBeInstalled;
            }
        }

        #region Private helper methods



        // parent will be desided to get packages via parent.Package.RelatedChilds
        // -> don't create packages for the same package infos
        // -> create packages only if this childPackage is needed (It might be that
        //      there are no features related to this package (predefined(open)
        //      external dataset packages / components)
        private bool AddChildrenAndRelations(Feature curFeature)
        {
            // For each child relation of the feature's package, this reuses the existing feature
            // for the child GUID or creates and registers a new one. It then links the child as
            // required or optional unless that link already exists. It returns true only if at
            // least one new feature was created, which tells the constructor's loop to enqueue the
            // children.
            if (null == curFeature)
            {
                throw new ArgumentNullException("parent", "parent must not be null.");
            }

            Package currentPackage = curFeature.Package;

            bool created = false;                                                       // has a new feature been added to the current FeatureStore?

            foreach (PackageRelation packageChildRelation in currentPackage.RelatedChilds) // go through the package child features
            {
                // check for a feature corresponding to the childPackage
                // remove any double creation of features
                Package childPackage = packageChildRelation.DestinationPackage;
                Feature childFeature = null;
                bool foundChildFeature = FeaturesAsDictionary.TryGetValue(childPackage.GUID, out childFeature);
                if (!foundChildFeature)
                {
                    // A new child takes its size from MsiFeatureSizes. A child GUID with no entry
                    // makes the indexer throw KeyNotFoundException, which the constructor wraps.
                    childFeature = new Feature(childPackage, MsiFeatureSizes[childPackage.GUID]);
                    childFeature.LicenseOk = (childPackage.LicenseInformation.Count == 0);

                    FeaturesAsDictionary.Add(childPackage.GUID, childFeature);
                    created = true;
                }

                // A relation flagged both ways is logged and raises GuiMsiErrorLevel_6. It is
                // still linked as required only, because the required branch is tested first.
                if (packageChildRelation.IsOptional && packageChildRelation.IsRequired)
                {
                    ErrorState.GuiMsiErrorLevel_6 = -100000;
                    Log.Logger.Error("childRelation.IsOptional && childRelation.IsRequired: DestinationPackage: {0}", packageChildRelation.DestinationPackage);
                }

                // A relation with neither flag still creates and registers the feature but does
                // not link it, so the loop never enqueues it through this parent.
                if (packageChildRelation.IsRequired)
                {
                    // check to avoid double creation of required features
                    // Is there an intersection of curFeature.RequiredFeatures and childFeature?
                    bool contains = curFeature.RequiredFeatures.Contains(childFeature);
                    if (!contains)
                    {
                        curFeature.addRequiredFeature(childFeature);
                    }
                }
                else if (packageChildRelation.IsOptional) //optional kann doppelt mit mehreren anderen packages vorkommen
                {
                    // check to avoid double creation of optional features
                    // intersection of curFeature.OptionalFeatures and childFeature?
                    bool contains = curFeature.OptionalFeatures.Contains(childFeature);
                    if (!contains)
                    {
                        curFeature.addOptionalFeature(childFeature);
                    }
                }
            }
            return created;
        }

        #endregion

        public Feature GetFeature(Guid packageGuid)
        {
            Feature result;
            // TryGetValue leaves result null when the GUID is unknown, so callers must handle
            // null.
            FeaturesAsDictionary.TryGetValue(packageGuid, out result);
            return result;

        }

        public Feature GetFeature(Package package)
        {
            if (null == package)
            {
                throw new ArgumentNullException("package", "package must not be null.");
            }

            // Null packages are rejected before the GUID lookup.
            return GetFeature(package.GUID);
        }

        public Feature GetFeature(string featureId)
        {
            if (null == featureId || string.Empty == featureId)
            {
                // An empty string is rejected with ArgumentNullException, just like null.
                throw new ArgumentNullException("featureId", "featureId must not be null.");
            }

            ICollection<Feature> fs;
            fs = GetFeatureAndTwins(featureId);
            Feature feature = null;
            // GetFeatureAndTwins returns either null or a one-element list, so this takes that
            // single feature or stays null.
            if (null != fs)
                foreach (Feature f in fs)
                {
                    feature = f;
                    break;
                }
            return feature;
        }

        /// <summary>
        /// Get a feature from the FeatureStore by it's featurePath.
        /// </summary>
        /// <param name="featurePath">
        ///     The featurePath can be constructed either of a \n
        ///     (1) fully qualified path as defined in the PackageTree, or \n
        ///     (2) the short name from the PackageTree, or    \n
        ///     (3) a combination of it. \n
        ///         Like "a" might address a node "a" directly under the root node, \n
        ///         or a node "x" directly under the root node, which has a child node "a"
        /// </param>
        /// <returns>
        /// A Feature that matches with the featurePath.
        /// </returns>
        /// <exception cref="ArgumentNullException">the featurePath is null or empty.</exception>
        public Feature GetFeatureByPath(string featurePath)
        {
            if (null == featurePath || string.Empty == featurePath)
            {
                throw new ArgumentNullException("featurePath", "featurePath must not be null.");
            }

            string featureName;

            // turn the featurePath into a featureName
            int found = featurePath.LastIndexOf(":");
            // Only the text after the last colon is used. For example, "root:x:a" gives "a", a
            // path without a colon is used whole, and "x:" gives an empty name, which is logged,
            // raises the error level and returns null.
            if (-1 != found)
            {
                featureName = featurePath.Substring(found + 1, featurePath.Length - (found + 1));
                Log.Logger.Trace("Last substring featureName: \"{0}\".", featureName);
            }
            else
            {
                featureName = featurePath;
                Log.Logger.Trace("featureName: \"{0}\".", featureName);
            }

            if (0 == featureName.Length)
            {
                ErrorState.PreMsiErrorLevel_3 = -100;
                Log.Logger.Error("Illegal or empty feature name in GetFeatureByPath: \"{0}\".", featurePath);
                return null;
            }

            ICollection<Feature> fs;
            // The name may be GUID text or a package name, and both resolve through
            // GetFeatureAndTwins(string).
            fs = GetFeatureAndTwins(featureName);
            Feature feature = null;
            if (null != fs)
                foreach (Feature f in fs)
                {
                    feature = f;
                    break;
                }
            else
                Log.Logger.Error("GetFeatureAndTwins returns null");
            return feature;
        }


        public ICollection<Feature> GetFeatureAndTwins(Guid packageGuid)
        {
            Feature result = GetFeature(packageGuid);
            if (null != result)
            {
                // Always a new one-element list. An unknown GUID gives null, never an empty list.
                return new List<Feature>() { result };
            }
            return null;
        }

        public ICollection<Feature> GetFeatureAndTwins(Package package)
        {
            if (null == package)
            {
                throw new ArgumentNullException("package", "package must not be null.");
            }

            // Null packages are rejected before the GUID lookup.
            return GetFeatureAndTwins(package.GUID);
        }

        public ICollection<Feature> GetFeatureAndTwins(string featureId)
        {
            if (null == featureId || string.Empty == featureId)
            {
                Log.Logger.Fatal("featureId must not be null.");
                throw new ArgumentNullException("featureId", "featureId must not be null.");
            }
            ICollection<Feature> resultFeatures = null;

            Guid guid;
            // GUID text is tried first. Only text that does not parse as a GUID falls back to a
            // package name lookup in the PackageTree, and an unknown name leaves the result null.
            bool isGuid = MsiGuid.IsGuid(featureId, out guid);
            if (!isGuid)
            {
                Package package = PackageTree.GetPackageByName(featureId);
                if (null != package)
                {
                    guid = package.GUID;
                    isGuid = true;
                }
            }

            if (isGuid)
            {
                resultFeatures = GetFeatureAndTwins(guid);
            }
            return resultFeatures;

        }

        [XmlIgnore]
        public ICollection<Guid> SelectedPackageGuids
        {
            get
            {
                // Builds a new list on each read, containing the GUIDs of features marked
                // ToBeInstalled.
                List<Guid> selectedPackageGuids = new List<Guid>();
                foreach (Feature feature in Features)
                {
                    if (null != feature.Package && feature.ToBeInstalled)
                    {
                        Guid guid = feature.Package.GUID;
                        if (!selectedPackageGuids.Contains(guid))
                        {
                            selectedPackageGuids.Add(feature.Package.GUID);
                        }
                    }
                }
                return selectedPackageGuids;
            }
        }

        public static void SerializeFeatureStore(FeatureStore featureStore, string destinationFileName)
        {
            if (null == featureStore)
            {
                throw new ArgumentNullException("featureStore", "featureStore must not be null.");
            }
            if (null == destinationFileName)
            {
                throw new ArgumentNullException("destinationFileName", "destinationFileName must not be null.");
            }
            if (string.Empty == destinationFileName)
            {
                throw new ArgumentException("destinationFileName must not be an empty string.", "destinationFileName");
            }

            try
            {
                // Writes the file at the given path, creating or replacing it. The null encoding
                // argument makes XmlTextWriter write UTF-8.
                using (XmlTextWriter w = new XmlTextWriter(destinationFileName, null))
                {
                    w.Formatting = System.Xml.Formatting.Indented;

                    // no namespace declarations in the output
                    XmlSerializerNamespaces nameSpaces = new XmlSerializerNamespaces();
                    nameSpaces.Add("", "");

                    // XmlSerializer picks up the public read/write properties, which is what the
                    // empty setters on the 4Xml properties below provide.
                    XmlSerializer serializer = new XmlSerializer(typeof(FeatureStore));
                    serializer.Serialize(w, featureStore, nameSpaces);
                }
            }
            catch (Exception ex)
            {
                ErrorState.PreMsiErrorLevel_3 = -100;
                Log.Logger.Error("Can't initialize the SerializeFeatureStore, exception: \"{0}\"", ex.Message);
                // Failures are recorded in the error level and logged, then rethrown to the
                // caller.
                throw ex;
            }
        }

        [XmlElement("PackageTree")]
        public PackageTree PackageTree4Xml
        {
            get
            {
                return PackageTree;
            }
            // The setter is empty, so a value read back from XML is discarded.
            set { }
        }

        [XmlArray("TopLevelFeatures")]
        [XmlArrayItem("TopLevelFeature")]
        public List<Feature> TopLevelFeatures4Xml
        {
            get
            {
                // Returns the live list, so items added to it change TopLevelFeatures.
                return m_TopLevelFeatures;
            }
            set { }
        }

        [XmlArray("Features")]
        [XmlArrayItem("Feature")]
        public List<Feature> Features4Xml
        {
            get
            {
                // Copies the dictionary values into a new list on each read, so changes to the
                // returned list do not reach the store.
                List<Feature> Feature4XmlList = new List<Feature>();
                foreach (Feature f in Features)
                {
                    Feature4XmlList.Add(f);
                }
                return Feature4XmlList;
            }
            set { }
        }
    }
}
