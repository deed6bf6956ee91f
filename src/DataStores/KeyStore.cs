using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using torneTec.Common._torneTecManagedWrapper;
using torneTec.SetupGen.Helpers.Logging;

namespace torneTec.SetupGen.Bootstrapper.DataStores
{
    /// <summary>
    /// Representing the torneTec keys.
    /// </summary>
    public class KeyStore
    {

        /// <summary>
        /// the count of all keys in the keystore.
        /// </summary>
        private uint m_Count;

        /// <summary>
        /// the count of all keys that matched with any feature.
        /// </summary>
        private static uint m_MatchingKeysCount;

        /// <summary>
        /// The (managed) wrapper object to the (native) DLL containing the key check algorithm.
        /// </summary>
        private KeyFileWrapper m_Wrapper;

        /// <summary>
        /// If set to true, any check against the keystore will be successful.
        /// </summary>
        private bool m_AllowAll;

        /// <summary>
        /// If set to true, any check against the keystore will fail.
        /// </summary>
        private bool m_AllowNone;

        /// <summary>
        /// the count of all keys in the keystore.
        /// </summary>
        public uint Count
        {
            get
            {
                return m_Count;
            }
            private set
            {
                m_Count = value;
            }
        }

        /// <summary>
        /// the count of all keys that matched with any feature.
        /// </summary>
        public static uint MatchingKeysCount
        {
            get
            {
                return m_MatchingKeysCount;
            }
            private set
            {
                m_MatchingKeysCount = value;
            }
        }

        /// <summary>
        /// The (managed) wrapper object to the (native) DLL containing the key check algorithm.
        /// </summary>
        private KeyFileWrapper Wrapper
        {
            get
            {
                return m_Wrapper;
            }
            set
            {
                m_Wrapper = value;
            }
        }

        /// <summary>
        /// If set to true, any check against the keystore will be successful.
        /// </summary>
        private bool AllowAll
        {
            get
            {
                return m_AllowAll;
            }
            set
            {
                m_AllowAll = value;
            }
        }

        /// <summary>
        /// If set to true, any check against the keystore will fail.
        /// </summary>
        private bool AllowNone
        {
            get
            {
                return m_AllowNone;
            }
            set
            {
                m_AllowNone = value;
            }
        }

        /// <summary>
        /// Creates a new KeyStore, which can only answer the questions "AllowAll" with yes or "AllowNone" with no.
        /// </summary>
        /// <param name="allowAll">true if {@link #AllowAll} is wanted but not "AllowNone".</param>
        public KeyStore(bool allowAll)
        {
            if (allowAll)
            {
                Log.Logger.Trace("Creating an \"AllowAll\" key store.");
                Wrapper = null;
                Count = 0;
                AllowAll = true;
                AllowNone = false;
            }
            else
            {
                Log.Logger.Trace("Creating an \"AllowNone\" key store.");
                Wrapper = null;
                Count = 0;
                AllowAll = false;
                AllowNone = true;
            }
        }

        /// <summary>
        /// Creates a new KeyStore from the key file in the given directory.
        /// </summary>
        public KeyStore(string path)
        {
            // An empty or null path is rejected here; a whitespace-only path passes this check and
            // is trimmed to empty just below.
            if (string.IsNullOrEmpty(path))
            {
                Log.Logger.Error("path must not be null.");
                throw new ArgumentNullException("path", "path must not be null.");
            }
            path = path.Trim();

            DirectoryInfo directoryInfo;
            DirectoryInfo rootDirectory;
            try
            {
                directoryInfo = new DirectoryInfo(path);

                rootDirectory = directoryInfo.Root;

                // Restore the connects to the network shares
                if (!string.IsNullOrEmpty(path))
                {
                    // Reconnects mapped network shares before the existence checks, and Refresh
                    // drops the cached state so Exists reflects the restored connection.
                    Helpers.RestoreConnectionForPath(path);
                    rootDirectory.Refresh();
                }

                if (rootDirectory.Exists)
                {
                    Log.Logger.Trace(@"Root directory found: ""{0}"".", rootDirectory.ToString());

                    // If the root or the directory is missing, path is left unchanged and the
                    // File.Exists check below fails on the directory path itself, giving
                    // FileNotFoundException rather than an initialization exception.
                    if (directoryInfo.Exists)
                    {
                        // The key file name is fixed; the given path is treated as a directory.
                        // For example, "D:\Lic" becomes "D:\Lic\Keys.dsp".
                        path = Path.Combine(path, "Keys.dsp");
                    }
                    else
                    {
                        Log.Logger.Error(@"Path not acessible ""{0}"".", path);
                    }
                }
                else
                {
                    Log.Logger.Error(@"Root directory not acessible ""{0}"".", rootDirectory.ToString());
                }
            }
            catch (Exception exc)
            {
                Log.Logger.Error(@"Can't get info of path ""{0}"".", path);
                Log.Logger.Error(@"Message: {0}", exc.Message);
                Log.Logger.Error("Stack trace: {0}", Log.FullStackTrace(exc));
                throw new Exceptions.KeyStoreInitializationException($@"Can't get info of path ""{path}"".", exc);
            }

            Log.Logger.Trace("Opening key file {0}.", path);
            if (!File.Exists(path))
            {
                Log.Logger.Warn("File does not exist: <{0}>", path);
                throw new FileNotFoundException($@"File does not exist: <{path}>");
            }

            int res = 0;
            try
            {
                Wrapper = new KeyFileWrapper();

                // The key list is cleared before loading so that no keys from an earlier load are
                // counted in this store.
                Wrapper.MWClearKeyList();
                res = Wrapper.MWLoadKeyFile(path);
            }
            catch (Exception exc)
            {
                // On any failure the wrapper is dropped and Count reset before throwing, so a
                // half-loaded store is never kept.
                Wrapper = null;
                Count = 0;
                Log.Logger.Error(@"Error loading key file ""{0}"", error: ""{1}"".", path, exc.Message);
                Log.Logger.Error("Stack trace: {0}", Log.FullStackTrace(exc));
                throw new Exceptions.KeyStoreInitializationException($@"Error loading key file {path}.", exc);
            }

            // A nonzero result from the native loader means failure; its value is only logged and
            // passed on in the exception text.
            if (0 != res)
            {
                Wrapper = null;
                Count = 0;
                Log.Logger.Error(@"Error loading key file ""{0}"", result: ""{1}"".", path, res);
                throw new Exceptions.KeyStoreInitializationException($@"Error loading key file {path}, result: ""{res}"".");
            }

            int keyCount = Wrapper.MWGetKeyCount();

            Log.Logger.Trace(@"Key file contains {0} keys.", keyCount);

            // A file with no valid keys is treated as an error, so a path-based store always has
            // Count of at least 1.
            if (0 >= keyCount)
            {
                Wrapper = null;
                Count = 0;
                Log.Logger.Error("The key file {0} contains no or no valid keys.", path);
                throw new Exceptions.KeyStoreInitializationException($@"The key file {path} contains no or no valid keys.");
            }

            // The cast is safe because keyCount is known to be positive here.
            Count = (uint)keyCount;
        }

        /// <summary>
        /// Checks the given key string against the key store.
        /// </summary>
        /// <param name="key">the key string in the form {name},{version}.</param>
        /// <returns>true if the given key is contained in the keystore, false otherwise</returns>
        public bool CheckKey(string key)
        {
            // Empty keys throw even for AllowAll and AllowNone stores, so callers must filter them
            // first.
            if (null == key || 0 == key.Length)
            {
                throw new ArgumentNullException("key", "key must not be empty.");
            }

            // AllowNone is tested before AllowAll; the constructors never set both, and Wrapper is
            // null in these stores, so neither flag may be cleared while Wrapper is null.
            if (AllowNone)
            {
                return false;
            }

            if (AllowAll)
            {
                return true;
            }

            // Only the first comma splits the key, so "ABC,1,2" gives name "ABC" and version
            // "1,2".
            int index = key.IndexOf(',');
            if (-1 == index)
            {
                Log.Logger.Error(@"Invalid key string ""{0}"". No comma found.", key);
                return false;
            }

            // the key is in the form {name},{version}
            string name = key.Substring(0, index);
            string version = key.Substring(index + 1, key.Length - (index + 1));

            Log.Logger.Info(@"Checking key name: ""{0}"", version: ""{1}""", name, version);

            bool res;
            try
            {
                res = Wrapper.MWCheckKey(name, version);
            }
            catch (Exception exc)
            {
                // Records the error level before rethrowing so the process exit state reflects the
                // failed key check.
                ErrorStates.ErrorState.PreMsiErrorLevel_3 = -100;
                Log.Logger.Fatal(@"Error verifying key ""{0}"" Exception: {1}", key, exc.Message);
                Log.Logger.Fatal("Stack trace: {0}", Log.FullStackTrace(exc));
                throw;
            }

            Log.Logger.Trace(@"Result: {0}", res);
            return res;
        }

        /// <summary>
        /// Checks all the licence keys of the features against the deployed key file
        /// </summary>
        /// <param name="features">the features containing the keys</param>
        /// <returns>An empty string.</returns>
        public string MatchFeaturesAndKeys(ICollection<Feature> features, bool installMode)
        {
            Log.Logger.Trace("Matching license keys and features.");

            StringBuilder sb = new StringBuilder();

            // The static counter is reset on every call, so it holds only the result of the latest
            // match, shared across all KeyStore instances.
            MatchingKeysCount = 0;

            foreach (Feature feature in features)
            {
                // check only features which have license information
                if (0 == feature.Package.LicenseInformation.Count) continue;

                if (AllowAll)
                {
                    Log.Logger.Trace(@"  License for feature ""{0}"" (all).", feature.PackageGuid);
                    feature.LicenseOk = true;
                    continue;
                }

                if (AllowNone)
                {
                    if (installMode)
                    {
                        feature.LicenseOk = false;
                    }
                    else
                    {
                        // When not installing, a feature stays licensed only if it was already
                        // installed.
                        feature.LicenseOk = feature.OldInstallationState;
                    }
                    continue;
                }

                bool oneMatch = false;

                foreach (string key in feature.Package.LicenseInformation)
                {
                    // Any key that fails to parse or check returns false here instead of stopping
                    // the loop, so the next key of the feature is still tried.
                    if (CheckKey(key))
                    {
                        oneMatch = true;
                        // keys starting with FNL are not counted
                        if (key.StartsWith("FNL,"))
                        {
                            break;
                        }
                        MatchingKeysCount++;
                        break; //if we matched one key, that is enough
                    }
                }

                if (!oneMatch)
                {
                    //license fails
                    if (installMode)
                    {
                        feature.LicenseOk = false;
                    }
                    //deinstallmode
                    if (!installMode)
                    {
                        if (feature.ToBeInstalled)
                        {
                            Log.Logger.Trace(@"  License key for feature ""{0}"": ""{1}"" not found, but already installed.", feature.PackageGuid.ToString(), feature.Package.UIName);
                        }
                        // Without a matching key, an existing installation keeps its licence state
                        // in this mode, so removing a key does not revoke an installed feature.
                        feature.LicenseOk = feature.OldInstallationState;
                    }
                    continue;
                }
                Log.Logger.Info(@"  License key for feature ""{0}"": ""{1}"" OK.", feature.PackageGuid.ToString(), feature.Package.UIName);
                feature.LicenseOk = true;
            }

            // The builder is never filled, so the log line and the return value are always empty.
            Log.Logger.Info("Finished matching license keys and features: {0}", sb.ToString());

            return sb.ToString();
        }

        /// <summary>
        /// Returns true if any feature to be installed has a key whose name and version match the
        /// given license.dsp line, ignoring case.
        /// </summary>
        public static bool MatchLicenseAndFeature(string licenseDspString)
        {
            bool match = false;

            foreach (Feature feature in Globals.Features.Features)
            {
                if (match)
                {
                    break;
                }

                // The line is parsed again for every feature; a line without ':' ends the search
                // with no match.
                int separatorIndex = licenseDspString.IndexOf(':');
                if (-1 == separatorIndex)
                {
                    Log.Logger.Warn("Invalid license.dsp string <{0}>. Will be ignored.", licenseDspString);
                    break;
                }
                // get product name, trim whitespaces
                string productName = licenseDspString.Substring(0, separatorIndex);
                char[] tabspace = new char[] {' ', '\t'};
                productName = productName.TrimEnd(tabspace);
                // get version, the last element in the comma separated list
                string[] tmp = licenseDspString.Split(',');
                // The version is the last comma-separated field with its first three characters
                // removed; for example "Prod : a, b, V. 2.1" gives "2.1". A field shorter than
                // three characters throws.
                string userFriendlyVersion = tmp[tmp.Length - 1];
                userFriendlyVersion = userFriendlyVersion.Trim();
                userFriendlyVersion = userFriendlyVersion.Substring(3, userFriendlyVersion.Length - 3);

                // check only features that will be installed
                if (!feature.ToBeInstalled) continue;


                foreach (string key in feature.Package.LicenseInformation)
                {
                    int firstIndex = key.IndexOf(',');
                    if (-1 == firstIndex)
                    {
                        Log.Logger.Warn("Invalid key string <{0}>. Will be ignored.", key);
                        // A key without a comma ends the scan of this feature's keys, so later
                        // keys of the same feature are not checked.
                        break;
                    }
                    // the key is in the form {name},{version}
                    string name = key.Substring(0, firstIndex);
                    string version = key.Substring(firstIndex + 1, key.Length - (firstIndex + 1));

                    if (productName.Equals(name, StringComparison.OrdinalIgnoreCase) && userFriendlyVersion.Equals(version, StringComparison.OrdinalIgnoreCase))
                    {
                        match = true;
                        Log.Logger.Info("Found selected feature licensed with: {0}", key);
                        break;
                    }
                }
            }

            return match;
        }

        /// <summary>
        /// Like MatchLicenseAndFeature, but only for features not to be installed that were
        /// installed before and are now deselected.
        /// </summary>
        public static bool MatchLicenseAndFeatureDeselected(string licenseDspString)
        {
            bool match = false;

            foreach (Feature feature in Globals.Features.Features)
            {
                if (match)
                {
                    break;
                }

                int separatorIndex = licenseDspString.IndexOf(':');
                if (-1 == separatorIndex)
                {
                    Log.Logger.Warn("Invalid license.dsp string <{0}>. Will be ignored.", licenseDspString);
                    break;
                }
                // get product name, trim whitespaces
                string productName = licenseDspString.Substring(0, separatorIndex);
                char[] tabspace = new char[] { ' ', '\t' };
                productName = productName.TrimEnd(tabspace);
                // get version, the last element in the comma separated list
                string[] tmp = licenseDspString.Split(',');
                string userFriendlyVersion = tmp[tmp.Length - 1];
                userFriendlyVersion = userFriendlyVersion.Trim();
                // Same version parsing as above, with the same three-character requirement.
                userFriendlyVersion = userFriendlyVersion.Substring(3, userFriendlyVersion.Length - 3);

                // check only features that will not be installed
                if (feature.ToBeInstalled) continue;


                foreach (string key in feature.Package.LicenseInformation)
                {
                    int firstIndex = key.IndexOf(',');
                    if (-1 == firstIndex)
                    {
                        Log.Logger.Warn("Invalid key string <{0}>. Will be ignored.", key);
                        break;
                    }
                    // the key is in the form {name},{version}
                    string name = key.Substring(0, firstIndex);
                    string version = key.Substring(firstIndex + 1, key.Length - (firstIndex + 1));

                    if (productName.Equals(name, StringComparison.OrdinalIgnoreCase) && userFriendlyVersion.Equals(version, StringComparison.OrdinalIgnoreCase) && feature.OldInstallationState && !feature.NewSelectionState)
                    {
                        match = true;
                        Log.Logger.Info("Found deselected feature licensed with: {0}", key);
                        break;
                    }
                }
            }

            return match;
        }
    }
}
