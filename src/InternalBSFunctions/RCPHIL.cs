using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

using torneTec.SetupGen.Helpers.Logging;

namespace torneTec.SetupGen.Bootstrapper.InternalBSFunctions
{
    /// <summary>
    /// Configures an RCP and HIL installation set: its configuration work folder, its machine
    /// environment, its Master Setup registration and the cleanups after its removal.
    /// </summary>
    public class RCPHIL
    {
        /// <summary>
        /// The Master Setup key under HKLM: ActiveVersion names the active release, the release
        /// key's ActiveSet its active set, and the set key holds torneTecPath and ProgramFolder.
        /// </summary>
        private const string MasterSetupKey = @"Software\torneTec\torneTec Master Setup";

        /// <summary>
        /// The machine environment value that names the root of the installation set.
        /// </summary>
        private const string RootVariable = "TORNETEC_ROOT";

        /// <summary>
        /// The folders of the installation set that go into the machine PATH.
        /// </summary>
        private static readonly string[] WellKnownPaths = { "Exe", "Bin" };

        /// <summary>
        /// The target folder of the installation set (DSTARGETDIR), ending with a separator.
        /// </summary>
        private string TargetDir
        {
            get { return ProductConfiguration.TargetDir; }
        }

        /// <summary>
        /// The name of the set: the last folder name of the target folder.
        /// </summary>
        private string SetName
        {
            get
            {
                string trimmed = TargetDir.TrimEnd('\\', '/');
                return trimmed.Substring(trimmed.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
            }
        }

        /// <summary>
        /// Creates the configuration work folder "Config" of the installation set.
        /// </summary>
        public void CreateConfigWorkDir()
        {
            Directory.CreateDirectory(TargetDir + "Config");
            Log.Logger.Trace("Created the configuration work folder \"{0}Config\".", TargetDir);
        }

        /// <summary>
        /// Sets the machine environment: TORNETEC_ROOT to the target folder, and the set's
        /// well-known folders at the end of PATH.
        /// </summary>
        public void SetEnvironment()
        {
            ProductConfiguration.SetMachineEnvironment(RootVariable, TargetDir);

            List<string> path = PathEntries();
            foreach (string folder in WellKnownPaths)
            {
                string entry = TargetDir + folder;
                if (!path.Exists(p => p.Equals(entry, StringComparison.OrdinalIgnoreCase)))
                {
                    path.Add(entry);
                }
            }
            ProductConfiguration.SetMachineEnvironment("Path", string.Join(";", path.ToArray()));
        }

        /// <summary>
        /// Removes the set's folders from the machine PATH, and TORNETEC_ROOT if it names this set.
        /// </summary>
        public void RemoveWellKnownPaths()
        {
            List<string> path = PathEntries();
            path.RemoveAll(p => p.StartsWith(TargetDir, StringComparison.OrdinalIgnoreCase));
            ProductConfiguration.SetMachineEnvironment("Path", string.Join(";", path.ToArray()));

            string root = ProductConfiguration.GetMachineEnvironment(RootVariable);
            if (root != null && root.Equals(TargetDir, StringComparison.OrdinalIgnoreCase))
            {
                ProductConfiguration.SetMachineEnvironment(RootVariable, null);
            }
        }

        /// <summary>
        /// Registers the set with the Master Setup as the active set of the release.
        /// </summary>
        /// <param name="programFolder">The Start menu folder of the set.</param>
        /// <param name="release">The release, e.g. "RLS2023-A".</param>
        public void MasterSetupReg(string programFolder, string release)
        {
            ProductConfiguration.WriteRegistryValues(Registry.LocalMachine, MasterSetupKey + "\\" + release + "\\" + SetName,
                                                     "torneTecPath", TargetDir,
                                                     "ProgramFolder", programFolder);
            ProductConfiguration.WriteRegistryValues(Registry.LocalMachine, MasterSetupKey + "\\" + release, "ActiveSet", SetName);
            ProductConfiguration.WriteRegistryValues(Registry.LocalMachine, MasterSetupKey, "ActiveVersion", release);
        }

        /// <summary>
        /// Removes the set's Master Setup registration of the release; an emptied release key
        /// goes too, and the active marks that named them.
        /// </summary>
        public void RemoveMasterSetupReg(string release)
        {
            string releaseKey = MasterSetupKey + "\\" + release;
            ProductConfiguration.DeleteRegistryKey(Registry.LocalMachine, releaseKey + "\\" + SetName);

            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(releaseKey, true))
            {
                if (key == null)
                {
                    return;
                }
                if (SetName.Equals(key.GetValue("ActiveSet") as string, StringComparison.OrdinalIgnoreCase))
                {
                    key.DeleteValue("ActiveSet");
                }
                if (key.SubKeyCount > 0)
                {
                    return;
                }
            }

            ProductConfiguration.DeleteRegistryKey(Registry.LocalMachine, releaseKey);
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(MasterSetupKey, true))
            {
                if (key != null && release.Equals(key.GetValue("ActiveVersion") as string, StringComparison.OrdinalIgnoreCase))
                {
                    key.DeleteValue("ActiveVersion");
                }
            }
        }

        /// <summary>
        /// Takes the active mark from this set in every release where it is the active set.
        /// </summary>
        public void DeactivateTornetecSet()
        {
            using (RegistryKey masterSetup = Registry.LocalMachine.OpenSubKey(MasterSetupKey))
            {
                if (masterSetup == null)
                {
                    return;
                }
                foreach (string release in masterSetup.GetSubKeyNames())
                {
                    using (RegistryKey key = masterSetup.OpenSubKey(release, true))
                    {
                        if (SetName.Equals(key.GetValue("ActiveSet") as string, StringComparison.OrdinalIgnoreCase))
                        {
                            key.DeleteValue("ActiveSet");
                            Log.Logger.Trace("Set \"{0}\" of release \"{1}\" is no longer active.", SetName, release);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deletes what the Automotive Simulation Models leave in the target folder.
        /// </summary>
        public void CleanUpASM()
        {
            ProductConfiguration.DeleteFolder(TargetDir + "ASM");
        }

        /// <summary>
        /// Deletes what MotionDesk leaves in the target folder.
        /// </summary>
        public void CleanUpMotionDesk()
        {
            ProductConfiguration.DeleteFolder(TargetDir + "MotionDesk");
        }

        /// <summary>
        /// Deletes the ConfigurationDesk configuration folder of the set.
        /// </summary>
        public void CleanUpCFGCFG()
        {
            ProductConfiguration.DeleteFolder(TargetDir + "ConfigurationDesk\\Configuration");
            ProductConfiguration.DeleteFolderIfEmpty(TargetDir + "ConfigurationDesk");
        }

        /// <summary>
        /// Deletes the ConfigurationDesk implementation folder of the set.
        /// </summary>
        public void CleanUpCFGImpl()
        {
            ProductConfiguration.DeleteFolder(TargetDir + "ConfigurationDesk\\Implementation");
            ProductConfiguration.DeleteFolderIfEmpty(TargetDir + "ConfigurationDesk");
        }

        /// <summary>
        /// Deletes what the RTI Bypass blockset leaves in the target folder.
        /// </summary>
        public void CleanUpBypass()
        {
            ProductConfiguration.DeleteFolder(TargetDir + "Bypass");
        }

        /// <summary>
        /// Deletes the configuration work folder, and the target folder once that is empty.
        /// </summary>
        public void CleanUpUninstall()
        {
            ProductConfiguration.DeleteFolder(TargetDir + "Config");
            ProductConfiguration.DeleteFolderIfEmpty(TargetDir);
        }

        /// <summary>
        /// Deletes the Start menu folder that the set registered for the release.
        /// </summary>
        public void CleanUpShortcuts(string release)
        {
            string programFolder = ProgramFolder(release);
            if (programFolder != null)
            {
                ProductConfiguration.DeleteFolder(programFolder);
            }
        }

        /// <summary>
        /// Deletes the MotionDesk folder of the version from the set's Start menu folder of the
        /// release.
        /// </summary>
        public void DeleteMotionDeskMenuFolder(string release, string version)
        {
            string programFolder = ProgramFolder(release);
            if (programFolder != null)
            {
                ProductConfiguration.DeleteFolder(ProductConfiguration.Folder(programFolder) + "MotionDesk " + version);
            }
        }

        /// <summary>
        /// The Start menu folder registered by MasterSetupReg for this set and the release, made
        /// full under ProgramMenuFolder; null if none is registered.
        /// </summary>
        private string ProgramFolder(string release)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(MasterSetupKey + "\\" + release + "\\" + SetName))
            {
                string programFolder = key == null ? null : key.GetValue("ProgramFolder") as string;
                if (string.IsNullOrEmpty(programFolder))
                {
                    return null;
                }
                if (Path.IsPathRooted(programFolder) || programFolder.Contains(":"))
                {
                    return programFolder;
                }
                return ProductConfiguration.Folder(ProductConfiguration.Property("ProgramMenuFolder")) + programFolder;
            }
        }

        /// <summary>
        /// The entries of the machine PATH.
        /// </summary>
        private static List<string> PathEntries()
        {
            string path = ProductConfiguration.GetMachineEnvironment("Path") ?? string.Empty;
            return new List<string>(path.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
        }
    }
}
