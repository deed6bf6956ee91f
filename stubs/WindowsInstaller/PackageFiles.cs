// Stands in for the Windows Installer service: the files of a package's components, laid down from an uncompressed source image.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace WindowsInstaller
{
    /// <summary>
    /// The Directory, Component, FeatureComponents and File tables of a package, and the copying and
    /// removing of the files of its components as Windows Installer does from an uncompressed source
    /// image.
    /// </summary>
    /// <remarks>
    /// A directory's target path is the value of the property of its name (formatted, as a
    /// SetDirectory action leaves it), else its parent's target path and its target name; the root
    /// (TARGETDIR) needs its property or ROOTDRIVE. Its source path is its parent's source path and its source
    /// name, the root's being the package's folder. DefaultDir is "target[:source]", each
    /// "short|long" or "." for the parent's folder. Folders the service creates are registered under
    /// <c>Installer\Folders</c>; when the files of a component are removed, its folder and the
    /// registered folders above it are removed while they are empty.
    /// </remarks>
    internal class PackageFiles
    {
        private const string FoldersKeyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\Folders";

        /// <summary>Directory: Directory_Parent and DefaultDir.</summary>
        private readonly Dictionary<string, string[]> m_Directories = new Dictionary<string, string[]>(StringComparer.Ordinal);
        /// <summary>Component: Directory_.</summary>
        private readonly Dictionary<string, string> m_ComponentDirectories = new Dictionary<string, string>(StringComparer.Ordinal);
        /// <summary>Feature_ and Component_ of each FeatureComponents row.</summary>
        private readonly List<string[]> m_FeatureComponents = new List<string[]>();
        /// <summary>Component_ and FileName of each File row.</summary>
        private readonly List<string[]> m_Files = new List<string[]>();

        /// <summary>
        /// Reads the tables; a package without a File table has no files.
        /// </summary>
        internal static PackageFiles Read(Database database)
        {
            PackageFiles files = new PackageFiles();
            if (database.get_TablePersistent("File") != MsiEvaluateCondition.msiEvaluateConditionTrue)
            {
                return files;
            }
            foreach (Record record in InstallerService.Rows(database, "SELECT `Directory`, `Directory_Parent`, `DefaultDir` FROM `Directory`", null))
            {
                files.m_Directories[record.get_StringData(1)] = new string[] { record.get_StringData(2), record.get_StringData(3) };
            }
            foreach (Record record in InstallerService.Rows(database, "SELECT `Component`, `Directory_` FROM `Component`", null))
            {
                files.m_ComponentDirectories[record.get_StringData(1)] = record.get_StringData(2);
            }
            foreach (Record record in InstallerService.Rows(database, "SELECT `Feature_`, `Component_` FROM `FeatureComponents`", null))
            {
                files.m_FeatureComponents.Add(new string[] { record.get_StringData(1), record.get_StringData(2) });
            }
            foreach (Record record in InstallerService.Rows(database, "SELECT `Component_`, `FileName` FROM `File`", null))
            {
                files.m_Files.Add(new string[] { record.get_StringData(1), record.get_StringData(2) });
            }
            return files;
        }

        /// <summary>
        /// Lays down the files of the components that <paramref name="newFeatures"/> need and
        /// <paramref name="oldFeatures"/> did not (or that <paramref name="reinstallFeatures"/> name
        /// again), and removes those of the components no new feature needs. Each change is added to
        /// <paramref name="rollback"/> to undo it; <paramref name="commit"/> gets the deletion of the
        /// backups of replaced and removed files. Each file laid down or removed is logged when
        /// <paramref name="verbose"/>.
        /// </summary>
        /// <returns>false when a path cannot be resolved or a file not be copied or removed (logged)</returns>
        internal bool Apply(ICollection<string> oldFeatures, ICollection<string> newFeatures, ICollection<string> reinstallFeatures,
            IDictionary<string, string> properties, string sourceFolder, List<Action> rollback, List<Action> commit, List<string> log, bool verbose)
        {
            HashSet<string> had = Components(oldFeatures);
            HashSet<string> need = Components(newFeatures);
            HashSet<string> again = Components(reinstallFeatures);
            Dictionary<string, string> targets = new Dictionary<string, string>(StringComparer.Ordinal);
            List<string> emptied = new List<string>();
            try
            {
                foreach (string[] file in m_Files)
                {
                    string component = file[0];
                    bool lay = need.Contains(component) && (!had.Contains(component) || again.Contains(component));
                    bool remove = had.Contains(component) && !need.Contains(component);
                    if (!lay && !remove)
                    {
                        continue;
                    }
                    string directory = m_ComponentDirectories[component];
                    string folder = Target(directory, properties, targets);
                    string name = LongName(file[1]);
                    if (lay)
                    {
                        string source = Path.Combine(Source(directory, sourceFolder), name);
                        CreateFolders(folder, rollback);
                        Replace(Path.Combine(folder, name), source, rollback, commit);
                        if (verbose)
                        {
                            log.Add(string.Format("Installed file \"{0}\" from \"{1}\".", Path.Combine(folder, name), source));
                        }
                    }
                    else
                    {
                        Replace(Path.Combine(folder, name), null, rollback, commit);
                        if (verbose)
                        {
                            log.Add(string.Format("Removed file \"{0}\".", Path.Combine(folder, name)));
                        }
                        emptied.Add(folder);
                    }
                }
                foreach (string folder in emptied)
                {
                    RemoveFolders(folder, rollback);
                }
                return true;
            }
            catch (Exception ex)
            {
                if (ex is IOException || ex is UnauthorizedAccessException || ex is InvalidDataException || ex is KeyNotFoundException)
                {
                    log.Add(string.Format("Error: {0}", ex.Message));
                    return false;
                }
                throw;
            }
        }

        private HashSet<string> Components(ICollection<string> features)
        {
            HashSet<string> components = new HashSet<string>(StringComparer.Ordinal);
            foreach (string[] featureComponent in m_FeatureComponents)
            {
                if (features.Contains(featureComponent[0]))
                {
                    components.Add(featureComponent[1]);
                }
            }
            return components;
        }

        private string Target(string directory, IDictionary<string, string> properties, Dictionary<string, string> targets)
        {
            string path;
            if (targets.TryGetValue(directory, out path))
            {
                return path;
            }
            string[] row = DirectoryRow(directory);
            string value;
            if (properties.TryGetValue(directory, out value) && value.Length > 0)
            {
                // [NAME] stands for the value of the property NAME
                path = HostPath(Regex.Replace(value, @"\[([^\[\]]+)\]", delegate(Match match)
                {
                    string referenced;
                    return properties.TryGetValue(match.Groups[1].Value, out referenced) ? referenced : string.Empty;
                }));
            }
            else if (!IsRoot(directory, row))
            {
                path = Path.Combine(Target(row[0], properties, targets), DirectoryName(row[1], false));
            }
            else if (properties.TryGetValue("ROOTDRIVE", out value) && value.Length > 0)
            {
                path = HostPath(value);
            }
            else
            {
                throw new InvalidDataException(string.Format("The target path of the root directory \"{0}\" is not set.", directory));
            }
            targets[directory] = path;
            return path;
        }

        private string Source(string directory, string sourceFolder)
        {
            string[] row = DirectoryRow(directory);
            return IsRoot(directory, row) ? sourceFolder : Path.Combine(Source(row[0], sourceFolder), DirectoryName(row[1], true));
        }

        private string[] DirectoryRow(string directory)
        {
            string[] row;
            if (!m_Directories.TryGetValue(directory, out row))
            {
                throw new InvalidDataException(string.Format("The directory \"{0}\" is not in the Directory table.", directory));
            }
            return row;
        }

        private static bool IsRoot(string directory, string[] row)
        {
            return string.IsNullOrEmpty(row[0]) || row[0] == directory;
        }

        /// <summary>
        /// The target or source name of a DefaultDir value; empty for ".".
        /// </summary>
        private static string DirectoryName(string defaultDir, bool source)
        {
            string[] names = defaultDir.Split(':');
            string name = LongName(source && names.Length > 1 ? names[1] : names[0]);
            return name == "." ? string.Empty : name;
        }

        private static string LongName(string name)
        {
            int bar = name.IndexOf('|');
            return bar < 0 ? name : name.Substring(bar + 1);
        }

        /// <summary>
        /// The path with the separators of this host (Windows paths may reach the service).
        /// </summary>
        internal static string HostPath(string path)
        {
            return path.Replace('\\', Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Moves an existing file at <paramref name="target"/> to a backup and copies
        /// <paramref name="source"/> there (null: the file is removed).
        /// </summary>
        private static void Replace(string target, string source, List<Action> rollback, List<Action> commit)
        {
            string backup = null;
            if (File.Exists(target))
            {
                string backupFolder = Path.Combine(InstallerService.WindowsFolder(), "Config.Msi");
                Directory.CreateDirectory(backupFolder);
                backup = Path.Combine(backupFolder, Guid.NewGuid().ToString("N") + ".rbf");
                File.Move(target, backup);
                commit.Add(delegate { File.Delete(backup); });
            }
            rollback.Add(delegate
            {
                if (File.Exists(target))
                {
                    File.Delete(target);
                }
                if (backup != null)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Move(backup, target);
                }
            });
            if (source != null)
            {
                File.Copy(source, target);
            }
        }

        /// <summary>
        /// Creates the folder and its missing parents, and registers them.
        /// </summary>
        private static void CreateFolders(string folder, List<Action> rollback)
        {
            List<string> missing = new List<string>();
            for (string path = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar); !string.IsNullOrEmpty(path) && !Directory.Exists(path); path = Path.GetDirectoryName(path))
            {
                missing.Insert(0, path);
            }
            foreach (string path in missing)
            {
                string created = path;
                Directory.CreateDirectory(created);
                SetFolderRegistered(created, true);
                rollback.Add(delegate
                {
                    if (Directory.Exists(created) && Directory.GetFileSystemEntries(created).Length == 0)
                    {
                        Directory.Delete(created);
                    }
                    SetFolderRegistered(created, false);
                });
            }
        }

        /// <summary>
        /// Removes the folder and the folders above it while they are registered and empty.
        /// </summary>
        private static void RemoveFolders(string folder, List<Action> rollback)
        {
            for (string path = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar); !string.IsNullOrEmpty(path) && IsFolderRegistered(path); path = Path.GetDirectoryName(path))
            {
                if (Directory.Exists(path))
                {
                    if (Directory.GetFileSystemEntries(path).Length > 0)
                    {
                        return;
                    }
                    Directory.Delete(path);
                }
                string removed = path;
                SetFolderRegistered(removed, false);
                rollback.Add(delegate
                {
                    Directory.CreateDirectory(removed);
                    SetFolderRegistered(removed, true);
                });
            }
        }

        private static bool IsFolderRegistered(string path)
        {
            using (RegistryKey folders = Registry.LocalMachine.OpenSubKey(FoldersKeyPath))
            {
                return folders != null && folders.GetValue(path + Path.DirectorySeparatorChar) != null;
            }
        }

        private static void SetFolderRegistered(string path, bool registered)
        {
            using (RegistryKey folders = Registry.LocalMachine.CreateSubKey(FoldersKeyPath))
            {
                if (registered)
                {
                    folders.SetValue(path + Path.DirectorySeparatorChar, string.Empty);
                }
                else
                {
                    folders.DeleteValue(path + Path.DirectorySeparatorChar, false);
                }
            }
        }
    }
}
