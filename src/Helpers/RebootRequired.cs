using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using torneTec.SetupGen.Helpers.Logging;

namespace torneTec.SetupGen.Helpers
{
    /// <summary>
    /// Pending restarts of Windows: the setup's own mark, and the file operations Windows keeps
    /// for the next start.
    /// </summary>
    public static class RebootRequired
    {
        /// <summary>
        /// The setup's own mark: a volatile registry key, which Windows drops when it restarts.
        /// </summary>
        private const string RebootMarkParentKey = @"SOFTWARE\torneTec\Setup";
        private const string RebootMarkSubKey = "RebootRequired";

        private const string SessionManagerKey = @"SYSTEM\CurrentControlSet\Control\Session Manager";
        private static readonly string[] PendingFileRenameValueNames = { "PendingFileRenameOperations", "PendingFileRenameOperations2" };

        /// <summary>
        /// The Win32 SECURITY_ATTRIBUTES structure, passed by reference to the registry functions.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class SECURITY_ATTRIBUTES
        {
            /// <summary>The size of the structure in bytes.</summary>
            public int nLength = Marshal.SizeOf(typeof(SECURITY_ATTRIBUTES));
            /// <summary>The security descriptor, or null for the default one.</summary>
            public IntPtr lpSecurityDescriptor = IntPtr.Zero;
            /// <summary>Whether child processes inherit the handle.</summary>
            public int bInheritHandle = 0;
        }

        /// <summary>
        /// True if a setup has asked for a restart that has not happened yet.
        /// </summary>
        public static bool CheckIsPreviousRebootRequired()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(RebootMarkParentKey + @"\" + RebootMarkSubKey))
            {
                bool required = key != null;
                Log.Logger.Trace("Reboot required by a previous setup: {0}.", required);
                return required;
            }
        }

        /// <summary>
        /// Marks that Windows must be restarted; the mark lasts until the restart.
        /// </summary>
        public static void SetIsPrevRebootRequired()
        {
            Log.Logger.Trace("Marking that a reboot is required.");
            // The parent keys are made first as lasting keys: under a volatile key Windows allows
            // volatile keys only.
            using (RegistryKey parent = Registry.LocalMachine.CreateSubKey(RebootMarkParentKey))
            using (parent.CreateSubKey(RebootMarkSubKey, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryOptions.Volatile))
            {
            }
        }

        /// <summary>
        /// True if Windows holds file operations (renames, deletions) for its next start, so that
        /// it must restart before the setup runs.
        /// </summary>
        public static bool CheckPendingFileRenameOperationsKeyValue()
        {
            IList<string> operations = ReadPendingFileRenameOperations();
            Log.Logger.Trace("Pending file rename operations: {0}.", operations.Count / 2);
            return operations.Count > 0;
        }

        /// <summary>
        /// True if Windows holds file operations for its next start; each one is written to the
        /// log.
        /// </summary>
        public static bool FindPendingFileRenameOperationsKeyValue()
        {
            IList<string> operations = ReadPendingFileRenameOperations();
            for (int i = 0; i + 1 < operations.Count; i += 2)
            {
                if (operations[i + 1].Length == 0)
                {
                    Log.Logger.Warn("Pending file operation: delete \"{0}\".", operations[i]);
                }
                else
                {
                    Log.Logger.Warn("Pending file operation: rename \"{0}\" to \"{1}\".", operations[i], operations[i + 1]);
                }
            }
            return operations.Count > 0;
        }

        /// <summary>
        /// The entries of the pending file rename values: pairs of source and target, an empty
        /// target meaning deletion. No entries if the values are missing or empty.
        /// </summary>
        private static IList<string> ReadPendingFileRenameOperations()
        {
            List<string> operations = new List<string>();
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(SessionManagerKey))
            {
                if (key == null)
                {
                    return operations;
                }
                foreach (string valueName in PendingFileRenameValueNames)
                {
                    string[] entries = key.GetValue(valueName) as string[];
                    if (entries == null)
                    {
                        continue;
                    }
                    // A REG_MULTI_SZ value may end with empty strings; only whole pairs with a
                    // source count.
                    for (int i = 0; i < entries.Length; i += 2)
                    {
                        if (!String.IsNullOrEmpty(entries[i]))
                        {
                            operations.Add(entries[i]);
                            operations.Add(i + 1 < entries.Length ? entries[i + 1] : String.Empty);
                        }
                    }
                }
            }
            return operations;
        }
    }
}
