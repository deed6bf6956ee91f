/*
 * Wraps an MSI setup file, building on MsiFile, and derives the product and upgrade codes that
 * setup uses. The constructor first requires ProductCode and MAINPRODUCTCODE in the file's
 * MsiPropertyStore. It then builds the action, info and custom property stores from the base
 * class's installer connector, and only after that derives the two codes. Every failure in this
 * path sets PreMsiErrorLevel_3 to -100 and throws MsiAccessException. Dispose releases the base
 * file and clears the stores.
 */
using System;
using torneTec.SetupGen.Helpers.MsInstallerInterface;
using torneTec.SetupGen.Helpers.MsiFileAccess;
using torneTec.SetupGen.Helpers.Logging;
using torneTec.SetupGen.Helpers;

namespace torneTec.SetupGen.Bootstrapper.DataStores
{
    /// <summary>
    /// The real setup file containing all features, described with IDT tables passed to the MSInstaller Database API encapsulated by the MSIConnector classes and inherited from the SGFrameworks MSIFile class.
    /// </summary>
    class InstallerFile : MsiFile, IDisposable
    {
        /// <summary>
        /// the collection of actions.
        /// </summary>
        ActionStore m_Actions;

        /// <summary>
        /// the custom property store
        /// </summary>
        CustomPropertyStore m_CustomPropertyStore;

        /// <summary>
        /// the info store
        /// </summary>
        InfoStore m_InfoStore;

        /// <summary>
        /// Holds the result of GetProductCode, which is the MSI code with its last digit replaced.
        /// </summary>
        string m_ProductCode;

        string m_UpgradeCode;

        /// <summary>
        /// Set only by Dispose and checked by CheckDisposed.
        /// </summary>
        bool disposed;


        /// <summary>
        /// the collection of actions.
        /// </summary>
        public ActionStore Actions
        {
            get
            {
                return m_Actions;
            }
            private set
            {
                m_Actions = value;
            }
        }

        /// <summary>
        /// the custom property store
        /// </summary>
        public CustomPropertyStore CustomPropertyStore
        {
            get
            {
                return m_CustomPropertyStore;
            }
            private set
            {
                m_CustomPropertyStore = value;
            }
        }

        /// <summary>
        /// the info store
        /// </summary>
        public InfoStore InfoStore
        {
            get
            {
                return m_InfoStore;
            }
            private set
            {
                m_InfoStore = value;
            }
        }

        public string ProductCode
        {
            get
            {
                return m_ProductCode;
            }
            // Only code in the same assembly can replace the derived product code.
            internal set
            {
                m_ProductCode = value;
            }
        }

        public string UpgradeCode
        {
            get
            {
                return m_UpgradeCode;
            }
            // Unlike ProductCode, any caller can overwrite the derived upgrade code after
            // construction.
            set
            {
                m_UpgradeCode = value;
            }
        }

        /// <summary>
        /// Requires the MSI ProductCode to end in '0', then rebuilds it with the last digit of
        /// MAINPRODUCTCODE. For example, if GetLastDigit yields '3' for MAINPRODUCTCODE,
        /// ReplaceLastDigit receives the MSI code and '3'.
        /// </summary>
        private string GetProductCode()
        {
            Log.Logger.Trace("GetProductCode");
            // A missing key throws an exception naming the file's full path, or "unknown" when
            // FileInfo is null.
            if (MsiPropertyStore.Properties.ContainsKey("ProductCode"))
            {
                string prodCode = MsiPropertyStore.Properties["ProductCode"];
                char lastDigit = InstanceGuids.GetLastDigit(prodCode);
                // An invalid code shows a message box only when not cascaded, then calls
                // Application.Exit and throws, so no code is returned.
                if (('0' != lastDigit))
                {
                    // The error level is set before anything else, so it is recorded even if
                    // showing the message box fails.
                    ErrorStates.ErrorState.PreMsiErrorLevel_3 = -100;
                    Log.Logger.Fatal("Invalid PRODUCTCODE im MSI file: {0}. Must end with '0'", prodCode);
                    if (!CommandLineOptions.CmdLineOptions.ClOptions.Cascaded)
                    {
                        System.Windows.Forms.MessageBox.Show(UserInterface.BackgroundWindow.backgroundForm, string.Format("Invalid PRODUCTCODE im MSI file: {0}. Must end with '0'", prodCode), UserInterface.Forms.Resources.Resources.Title_TornetecSetup, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    }
                    // Application.Exit does not stop this method, so it throws afterwards.
                    System.Windows.Forms.Application.Exit();
                    throw new MsiAccessException(string.Format("Invalid PRODUCTCODE im MSI file: {0}. Must end with '0'", prodCode));
                }

                // Resets the digit so that, when MAINPRODUCTCODE is null or empty,
                // ReplaceLastDigit receives '0'.
                lastDigit = '0';
                // Reads MAINPRODUCTCODE from Globals.Properties, not from this file's
                // MsiPropertyStore, which the constructor checks.
                string mainProductCode = Globals.Properties.GetProperty("MAINPRODUCTCODE");
                if (mainProductCode != null && "" != mainProductCode)
                {
                    lastDigit = InstanceGuids.GetLastDigit(mainProductCode);
                }

                prodCode = InstanceGuids.ReplaceLastDigit(prodCode, lastDigit);
                return prodCode;
            }
            else
            {
                throw new MsiAccessException(string.Format("There is no property \"{0}\" in the MSI file: \"{1}\".", "ProductCode", null != base.FileInfo ? base.FileInfo.FullName : "unknown"));
            }
        }

        /// <summary>
        /// Follows the same steps as GetProductCode, using the UpgradeCode property. It also takes
        /// its last digit from MAINPRODUCTCODE, so both codes end with the same digit.
        /// </summary>
        private string GetUpgradeCode()
        {
            Log.Logger.Trace("GetUpgradeCode");
            if (MsiPropertyStore.Properties.ContainsKey("UpgradeCode"))
            {
                string upgradeCode = MsiPropertyStore.Properties["UpgradeCode"];
                char lastDigit = InstanceGuids.GetLastDigit(upgradeCode);
                if (('0' != lastDigit))
                {
                    ErrorStates.ErrorState.PreMsiErrorLevel_3 = -100;
                    Log.Logger.Fatal("Invalid UPGRADECODE im MSI file: {0}. Must end with '0'", upgradeCode);
                    if (!CommandLineOptions.CmdLineOptions.ClOptions.Cascaded)
                    {
                        System.Windows.Forms.MessageBox.Show(UserInterface.BackgroundWindow.backgroundForm, string.Format("Invalid UPGRADECODE im MSI file: {0}. Must end with '0'", upgradeCode), UserInterface.Forms.Resources.Resources.Title_TornetecSetup, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    }
                    // Application.Exit returns, so the following throw is what ends this method.
                    System.Windows.Forms.Application.Exit();
                    throw new MsiAccessException(string.Format("Invalid UPGRADECODE im MSI file: {0}. Must end with '0'", upgradeCode));
                }

                // Resets the digit so that, without a MAINPRODUCTCODE, ReplaceLastDigit receives
                // '0'.
                lastDigit = '0';
                string mainProductCode = Globals.Properties.GetProperty("MAINPRODUCTCODE");
                if (mainProductCode != null && "" != mainProductCode)
                {
                    lastDigit = InstanceGuids.GetLastDigit(mainProductCode);
                }

                upgradeCode = InstanceGuids.ReplaceLastDigit(upgradeCode, lastDigit);
                return upgradeCode;
            }
            else
            {
                // This is reached only when the MSI has no UpgradeCode property. Unlike
                // ProductCode, the constructor does not check for it beforehand.
                throw new MsiAccessException(string.Format("There is no property \"{0}\" in the MSI file: \"{1}\".", "UpgradeCode", null != base.FileInfo ? base.FileInfo.FullName : "unknown"));
            }
        }

        /// <summary>
        /// Constructor. Reads all needed data at once
        /// from the given MSI file.
        /// </summary>
        /// <param name="fileName">the MSI file</param>
        public InstallerFile(string fileName)
            : base(fileName)
        {
            //
            // the constructor of MsiFile sets the MsiPropertyStore.
            // set properties
            //
            if (!MsiPropertyStore.Properties.ContainsKey("ProductCode")) 
            {
                // Both mandatory properties are checked before any store is built, so a missing
                // one fails before the connector is used.
                ErrorStates.ErrorState.PreMsiErrorLevel_3 = -100;
                Log.Logger.Fatal(@"The mandatory property ""{0}"" is missing.", "ProductCode");
                throw new MsiAccessException(string.Format(@"The mandatory property ""{0}"" is missing.", "ProductCode"));
            }
            // Only the presence of the key in this file is checked, not its value.
            if (!MsiPropertyStore.Properties.ContainsKey("MAINPRODUCTCODE"))
            {
                ErrorStates.ErrorState.PreMsiErrorLevel_3 = -100;
                Log.Logger.Fatal(@"The mandatory property ""{0}"" is missing.", "MAINPRODUCTCODE");
                throw new MsiAccessException(string.Format(@"The mandatory property ""{0}"" is missing.", "MAINPRODUCTCODE"));
            }

            //
            // fill other stores
            //
            try
            {
                // All three stores read through the same base connector, in this order. If an
                // earlier constructor throws, the later stores are not built.
                this.Actions = new ActionStore(base.MsInstallerConnector);
                this.InfoStore = new InfoStore(base.MsInstallerConnector);
                this.CustomPropertyStore = new CustomPropertyStore(base.MsInstallerConnector);
            }
            catch (Exception exc)
            {
                // Clears all three stores so that a failed construction leaves no partly built
                // store visible. The original exception is kept as the inner exception.
                this.Actions = null;
                this.InfoStore = null;
                this.CustomPropertyStore = null;
                ErrorStates.ErrorState.PreMsiErrorLevel_3 = -100;
                Log.Logger.Error(@"Can't get the needed information from MSI file: ""{0}"", exception: ""{1}"".", fileName, exc.Message);
                throw new MsiAccessException(string.Format("Can't get the needed information from MSI file: \"{0}\".", fileName), exc);
            }

            //
            // create other member
            //
            ProductCode = GetProductCode();
            // Runs after the stores are built, so an invalid code throws even though the stores
            // were filled successfully.
            UpgradeCode = GetUpgradeCode();
        }

        private InstallerFile()
        {
        }

        /// <summary>
        /// Checks the base object's state first, then this object's flag. The
        /// ObjectDisposedException names the runtime type.
        /// </summary>
        protected void CheckDisposed()
        {
            base.CheckDisposed();
            if (this.disposed)
            {
                throw new ObjectDisposedException(base.GetType().FullName);
            }
        }

        /// <summary>
        /// disposes all.
        /// </summary>
        public new void Dispose()
        {
            // A repeated call returns at once without touching the base file again.
            if (this.disposed)
            {
                return;
            }
            try
            {
                // If the base dispose throws, the error is logged and rethrown, but the finally
                // block still runs.
                base.Dispose();
            }
            catch (Exception exception)
            {
                Log.Logger.Error(@"Error disposing MsiFile, exception: ""{0}"".", exception.Message);
                throw exception;
            }
            finally
            {
                // Clearing the stores and setting the flag in finally marks the object as disposed
                // even after a failed base dispose. A later call therefore returns early instead
                // of retrying.
                this.Actions = null;
                this.InfoStore = null;
                this.CustomPropertyStore = null;
                this.disposed = true;
            }
        }
    }
}
