using System;

namespace torneTec.SetupGen.Helpers.MsInstallerInterface
{
    /// <summary>
    /// The Windows Installer functions (msi.dll) the setup calls, with the constants of msi.h.
    /// </summary>
    public static class MsInstallerComInterop
    {
        /// <summary>
        /// Attributes of MsiBeginTransaction.
        /// </summary>
        public enum MsiTransactionAttributes : uint
        {
            /// <summary>Begins a new transaction, or joins the open one of the same name.</summary>
            msidbTransactionCreateIfNeeded = 0
        }

        /// <summary>
        /// How MsiEndTransaction ends the transaction.
        /// </summary>
        public enum MsiTransactionState : uint
        {
            /// <summary>Rolls back all installations of the transaction.</summary>
            MsiRolledBack = 0,
            /// <summary>Commits all installations of the transaction.</summary>
            MsiInstalled = 1
        }

        /// <summary>
        /// The user interface level of the installations.
        /// </summary>
        [Flags]
        public enum INSTALLUILEVEL
        {
            INSTALLUILEVEL_NONE = 2,
            INSTALLUILEVEL_BASIC = 3,
            INSTALLUILEVEL_HIDECANCEL = 0x20,
            INSTALLUILEVEL_PROGRESSONLY = 0x40
        }

        /// <summary>
        /// The install level of MsiConfigureProductEx.
        /// </summary>
        public enum InstallLevel
        {
            INSTALLLEVEL_DEFAULT = 0
        }

        /// <summary>
        /// The install state of MsiConfigureProductEx.
        /// </summary>
        public enum MsiInstallState
        {
            INSTALLSTATE_ABSENT = 2,
            INSTALLSTATE_DEFAULT = 5
        }

        /// <summary>
        /// The messages written to the installer log.
        /// </summary>
        [Flags]
        public enum MsiEnableLogMode : uint
        {
            msiLogFatalExit = 0x1,
            msiLogError = 0x2,
            msiLogWarning = 0x4,
            msiLogUser = 0x8,
            msiLogInfo = 0x10,
            msiLogResolveSource = 0x40,
            msiLogOutOfMemory = 0x80,
            msiLogActionStart = 0x100,
            msiLogActionData = 0x200,
            msiLogProgress = 0x400,
            msiLogCommonData = 0x800,
            msiLogVerbose = 0x1000,
            msiLogDebug = 0x2000
        }

        /// <summary>
        /// How the installer log is written.
        /// </summary>
        [Flags]
        public enum LogAttributes : uint
        {
            msiLogFlushEachLine = 0x2
        }

        /// <summary>
        /// Begins (or joins) the named transaction that the following installations run in.
        /// </summary>
        public static uint MsiBeginTransaction(string szName, MsiTransactionAttributes dwTransactionAttributes, out uint phTransactionHandle, out IntPtr phChangeOfOwnerEvent)
        {
            return WindowsInstaller.InstallerService.MsiBeginTransaction(szName, (int)dwTransactionAttributes, out phTransactionHandle, out phChangeOfOwnerEvent);
        }

        /// <summary>
        /// Commits or rolls back the open transaction.
        /// </summary>
        public static uint MsiEndTransaction(MsiTransactionState dwTransactionState)
        {
            return WindowsInstaller.InstallerService.MsiEndTransaction((int)dwTransactionState);
        }

        /// <summary>
        /// Sets the user interface level of later installations; returns the previous level.
        /// </summary>
        public static INSTALLUILEVEL MsiSetInternalUI(INSTALLUILEVEL dwUILevel, ref IntPtr phWnd)
        {
            return (INSTALLUILEVEL)WindowsInstaller.InstallerService.MsiSetInternalUI((int)dwUILevel, ref phWnd);
        }

        /// <summary>
        /// Installs the package, or changes its installed product, with the given property settings.
        /// </summary>
        public static uint MsiInstallProduct(string szPackagePath, string szCommandLine)
        {
            return WindowsInstaller.InstallerService.MsiInstallProduct(szPackagePath, szCommandLine);
        }

        /// <summary>
        /// Uninstalls or reconfigures (e.g. repairs) an installed product.
        /// </summary>
        public static uint MsiConfigureProductEx(string szProduct, InstallLevel iInstallLevel, MsiInstallState eInstallState, string szCommandLine)
        {
            return WindowsInstaller.InstallerService.MsiConfigureProductEx(szProduct, (int)iInstallLevel, (int)eInstallState, szCommandLine);
        }

        /// <summary>
        /// Writes the log of later installations to the file.
        /// </summary>
        public static uint MsiEnableLog(MsiEnableLogMode dwLogMode, string szLogFile, LogAttributes dwLogAttributes)
        {
            return WindowsInstaller.InstallerService.MsiEnableLog((int)dwLogMode, szLogFile, (int)dwLogAttributes);
        }

        /// <summary>
        /// Gets a property of an installed product (e.g. <c>LocalPackage</c>, <c>VersionString</c>).
        /// </summary>
        public static uint MsiGetProductInfo(string szProduct, string szProperty, out string lpValueBuf)
        {
            return WindowsInstaller.InstallerService.MsiGetProductInfo(szProduct, szProperty, out lpValueBuf);
        }
    }
}
