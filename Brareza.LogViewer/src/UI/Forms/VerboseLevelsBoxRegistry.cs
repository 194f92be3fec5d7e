/*
 * Builds an in-memory tree of verbosity settings by first adding two built-in tables of folders
 * and settings, then overlaying whatever definitions are found under a Verbosities key in HKLM.
 * SettingsTree.Load is the entry point: it seeds the tree through Add and Ensure, then walks the
 * registry through Load, LoadValues and LoadKeys, which merge into the same folders by
 * case-insensitive name instead of duplicating them. Every registry path handed to a setting is
 * normalized by GetFullRegistryKey. Registry data read later overrides the built-in names and
 * descriptions it matches.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Brareza.LogViewer.Constructs;
using Brareza.LogViewer.UI.Controls;
using Microsoft.Win32;

#endregion

namespace Brareza.LogViewer.UI.Forms
{
    internal static class VerboseLevelsBoxRegistry
    {
        /// <summary>
        /// Each entry pairs a folder spec with an optional setting spec. The key is [folder path,
        /// folder name, folder description] and the value is [value name, display name,
        /// description, optional value registry root]. A null value only creates or labels the
        /// folder.
        /// </summary>
        private static readonly List<KeyValuePair<string[], string[]>> DefaultCoreLevels = new List<KeyValuePair<string[], string[]>>(20)
        {
            new KeyValuePair<string[], string[]>(A("Core", "SMP Core"), null),
            new KeyValuePair<string[], string[]>(A(@"Core\Common"), A("CoreVerboseLevel", "Core", "Generic trace messages all around SMP.")),
            new KeyValuePair<string[], string[]>(A(@"Core\Common"), A("SmaActivityVerboseLevel", "SMA", "SMA request activities.")),
            new KeyValuePair<string[], string[]>(A(@"Core\Common"), A("ADVerboseLevel", "Active Directory", "Messages coming from AD Import")),
            new KeyValuePair<string[], string[]>(A(@"Core\Common"), A("NetworkDiscoveryVerboseLevel", "Network Discovery", "NetworkDiscoveryVerboseLevel")),
            new KeyValuePair<string[], string[]>(A(@"Core\Resources"), A("DataLoaderActivityVerboseLevel", "Data Loader", "Data Class and Resource Associations population messages")),
            new KeyValuePair<string[], string[]>(A(@"Core\Resources"), A("DataConnectorActivityVerboseLevel", "Data Connector", "Data Connector activities")),
            new KeyValuePair<string[], string[]>(A(@"Core\Resources"), A("ResourceImportVerboseLevel", "Resource Import", "Messaging Resource resolve/save")),
            new KeyValuePair<string[], string[]>(A(@"Core\Resources"), A("PackageActivityVerboseLevel", "Packages", "Packages activities: summary processing, client messages etc.")),
            new KeyValuePair<string[], string[]>(A(@"Core\Messages"), A("LogEvtRouting", "NSE Routing", "NSE Routing, Messaging Resource resolve/save")),
            new KeyValuePair<string[], string[]>(A(@"Core\Messages"), A("NseVerboseLevel", "NSE Processing", "NSE Processing, Messaging Resource resolve/save")),
            new KeyValuePair<string[], string[]>(A(@"Core\Messages"), A("NSMessageVerboseLevel", "NS Message Queue", "Internal NS messages processing")),
            new KeyValuePair<string[], string[]>(A(@"Core\Messages"), A("DelayedActivitiesVerboseLevel", "Delayed Activities", "Internal NS 'delayed activities' verbosity.")),
            new KeyValuePair<string[], string[]>(A(@"Core\Updates"), A("MembershipUpdateVerboseLevel", "Membership", "Filters updates, in-memory membership cache updates.")),
            new KeyValuePair<string[], string[]>(A(@"Core\Updates"), A("DataSourceVerboseLevel", "Data Source", "Filters and reports data sources execution.")),
            new KeyValuePair<string[], string[]>(A(@"Core\Updates"), A("ResourceTargetVerboseLevel", "Resource Targets", "Filters and reports resource targets execution.")),
            new KeyValuePair<string[], string[]>(A(@"Core\Client"), A("ClientPolicyVerboseLevel", "Client Policy", "Logs related to Client Policy server side code.")),
            new KeyValuePair<string[], string[]>(A(@"Core\Client"), A("LicensingActivityVerboseLevel", "Licensing", "Logs related to licensing.")),
            new KeyValuePair<string[], string[]>(A(@"Core\Web"), A("WebActivityVerboseLevel", "Web", "Web related traces: controls, web calls.")),
            new KeyValuePair<string[], string[]>(A(@"Core\Persistent"), A("AgentActionTrace", "Agent Actions", "Agent action trace verbosity.", @"SOFTWARE\Brareza")),
            new KeyValuePair<string[], string[]>(A(@"Core\Persistent"), A("WebSocketTrace", "Web Sockets", "Web sockets trace verbosity.", @"SOFTWARE\Brareza")),
        };

        /// <summary>
        /// Same layout as the core table, but without a fourth element; Load gives all of these
        /// settings one fixed value registry root.
        /// </summary>
        private static readonly List<KeyValuePair<string[], string[]>> DefaultTmLevels = new List<KeyValuePair<string[], string[]>>(20)
        {
            new KeyValuePair<string[], string[]>(A("TM", "Task Management"), null),
            new KeyValuePair<string[], string[]>(A(@"TM\Common"), A("TaskExecution", "Task Execution", "TM verbosity for extended logging.")),
            new KeyValuePair<string[], string[]>(A(@"TM\Common"), A("TaskStatusReporting", "Task Status Reporting", "TM verbosity for extended logging.")),
            new KeyValuePair<string[], string[]>(A(@"TM\Common"), A("Statistics", "Statistics", "TM verbosity for extended logging.")),
            new KeyValuePair<string[], string[]>(A(@"TM\Client Engine"), A("ClientTaskServer", "Client Task Server", "TM verbosity for extended logging.")),
            new KeyValuePair<string[], string[]>(A(@"TM\Client Engine"), A("ClientRegistration", "Client Registration", "TM verbosity for extended logging.")),
            new KeyValuePair<string[], string[]>(A(@"TM\Client Engine"), A("BaseClientTaskReporting", "Base Client Task Reporting", "TM verbosity for extended logging.")),
            new KeyValuePair<string[], string[]>(A(@"TM\Client Engine"), A("RemoteClientTaskQueue", "Remote Client Task Queue", "TM verbosity for extended logging.")),
            new KeyValuePair<string[], string[]>(A(@"TM\Client Engine"), A("RemoteClientTaskManager", "Remote Client Task Manager", "TM verbosity for extended logging.")),
            new KeyValuePair<string[], string[]>(A(@"TM\Utility"), A("General", "General", "General TM verbosity.")),
            new KeyValuePair<string[], string[]>(A(@"TM\Utility"), A("GarbageCollect", "Garbage Collect", "NB! this one affects GC working mode.")),
            new KeyValuePair<string[], string[]>(A(@"TM\Utility"), A("ThreadPooling", "Threading", "TM verbosity for extended logging.")),
            new KeyValuePair<string[], string[]>(A(@"TM\Utility"), A("Caching", "Caching", "TM verbosity for extended logging.")),
            new KeyValuePair<string[], string[]>(A(@"TM\Utility"), A("SocketWatchThread", "Socket Watch", "TM verbosity for extended logging.")),
            new KeyValuePair<string[], string[]>(A(@"TM\Utility"), A("Tokens", "Tokens", "TM verbosity for extended logging.")),
        };

        /// <summary>
        /// Lets the tables above write short inline string arrays; the params array itself is
        /// returned.
        /// </summary>
        private static string[] A(params string[] values) { return values; }

        #region SettingDefinition, SettingFolder

        public class SettingDefinition
        {
            public VerboseLevelControl Control;
            public string Description;
            public string Key;
            public string Name;

            private string _definitionRegistryRoot;
            private string _valueRegistryRoot;

            /// <summary>
            /// Name becomes Key only; Name stays null until Add or a ".name" registry value sets
            /// it, so callers must tolerate a null Name.
            /// </summary>
            public SettingDefinition(string path, string name)
            {
                DefinitionRegistryRoot = path;
                Key = name;
            }

            /// <summary>
            /// Stored normalized, so "HKLM:Core/Common/" is held as "Core\Common".
            /// </summary>
            public string DefinitionRegistryRoot
            {
                get { return _definitionRegistryRoot; }
                set { _definitionRegistryRoot = GetFullRegistryKey(value); }
            }

            /// <summary>
            /// Also normalized; an empty or null assignment is stored as an empty string rather
            /// than null.
            /// </summary>
            public string ValueRegistryRoot
            {
                get { return _valueRegistryRoot; }
                set { _valueRegistryRoot = GetFullRegistryKey(value); }
            }
        }

        public class SettingFolder : SettingDefinition
        {
            /// <summary>
            /// Both dictionaries ignore case, so "core" from the registry and "Core" from the
            /// built-in tables reach the same entry. The code treats a null from the indexer as "no
            /// such entry".
            /// </summary>
            public readonly NullableDictionary<string, SettingFolder> Folders = new NullableDictionary<string, SettingFolder>(StringComparer.InvariantCultureIgnoreCase);
            public readonly NullableDictionary<string, SettingDefinition> Settings = new NullableDictionary<string, SettingDefinition>(StringComparer.InvariantCultureIgnoreCase);

            public SettingFolder(string path, string name)
                : base(path, name) { }

            /// <summary>
            /// Appends into one shared list while recursing, so a deep call flattens the settings
            /// of every descendant folder. Folders themselves are not added.
            /// </summary>
            private List<SettingDefinition> GetSettings(List<SettingDefinition> li, bool deep)
            {
                li.AddRange(Settings.Values);
                if (deep) foreach (var folder in Folders.Values) folder.GetSettings(li, true);
                return li;
            }

            public List<SettingDefinition> GetSettings(bool deep)
            {
                var li = GetSettings(new List<SettingDefinition>(Settings.Count), deep);
                // Sorted by display name, ignoring case; settings whose Name was never set have a
                // null Name and sort ahead of the named ones.
                li.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.OrdinalIgnoreCase));
                return li;
            }

            /// <summary>
            /// Only the top-level "Core" folder matches, because Ensure builds paths from the
            /// root's empty path, giving "Core" for it and "Core\Common" for its child.
            /// </summary>
            public bool IsCoreRoot() { return String.Compare("Core", DefinitionRegistryRoot, StringComparison.OrdinalIgnoreCase) == 0; }
        }

        public class SettingsTree : SettingFolder
        {
            /// <summary>
            /// The root has empty paths, so its first-level children get their bare names as paths;
            /// only Load creates an instance.
            /// </summary>
            private SettingsTree()
                : base(string.Empty, string.Empty) { }

            public static SettingsTree Load()
            {
                var tree = new SettingsTree();
                // A core entry's fourth value element, when present, becomes its value root;
                // otherwise, including for folder-only entries whose value is null, the control's
                // default root is passed.
                foreach (var kvp in DefaultCoreLevels) VerboseLevelsBoxRegistry.Add(tree, kvp.Key, kvp.Value != null && kvp.Value.Length > 3 ? kvp.Value[3] : VerboseLevelControl.DefaultRegistryRoot, kvp.Value);
                foreach (var kvp in DefaultTmLevels) VerboseLevelsBoxRegistry.Add(tree, kvp.Key, @"SOFTWARE\Brareza\TaskManagement\Logging", kvp.Value);

                // The registry overlay runs after the defaults so that it can rename or
                // re-describe them. A missing key yields null, which Load ignores. Any exception
                // is shown to the user, and the tree built so far is still returned.
                try { using (var reg = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Brareza\eXpress\Event Logging\Verbosities", RegistryKeyPermissionCheck.ReadSubTree)) VerboseLevelsBoxRegistry.Load(tree, reg); }
                catch (Exception ex) { DialogBase.ShowExternal(ex); }

                return tree;
            }
        }

        #endregion

        #region Methods

        public static string GetFullRegistryKey(string key)
        {
            if (string.IsNullOrEmpty(key)) return string.Empty;
            // Only the exact, case-sensitive "HKLM:" prefix is removed; the hive is implied.
            if (key.StartsWith("HKLM:")) key = key.Substring(5);
            // Example: "HKLM:SOFTWARE/X/" becomes "SOFTWARE/X/", then "SOFTWARE\X\", then
            // "SOFTWARE\X".
            return key.Replace('/', '\\').Trim('\\');
        }

        /// <summary>
        /// Sorting puts a plain name such as "X" before "X.name" or "X.root". An explicit ".root"
        /// value is therefore applied after the plain value and wins.
        /// </summary>
        private static ICollection<string> GetValues(RegistryKey root)
        {
            var li = root.GetValueNames().ToList();
            li.Sort();
            return li;
        }
        /// <summary>
        /// The key's default value, if it is a string, becomes the folder description. Values are
        /// applied before subkeys, so a folder's own settings exist before its children are
        /// visited.
        /// </summary>
        private static void Load(SettingFolder folder, RegistryKey root)
        {
            if (root == null) return;

            folder.Description = root.GetValue(null) as string ?? folder.Description;
            LoadValues(folder, root);
            LoadKeys(folder, root);
        }
        /// <summary>
        /// Subkeys merge into existing folders of the same name. The child path comes from the
        /// folder's own path, not from the registry location.
        /// </summary>
        private static void LoadKeys(SettingFolder folder, RegistryKey root)
        {
            foreach (var keyName in root.GetSubKeyNames())
            {
                var subFolder = folder.Folders[keyName];
                if (subFolder == null) folder.Folders[keyName] = subFolder = new SettingFolder(Path.Combine(folder.DefinitionRegistryRoot, keyName), keyName);

                // Opened read-only and disposed after the recursive load of that branch.
                using (var subKey = root.OpenSubKey(keyName, false)) if (subKey != null) Load(subFolder, subKey);
            }
        }
        private static void LoadValues(SettingFolder folder, RegistryKey root)
        {
            foreach (var value in GetValues(root))
            {
                // A value name is "object" or "object.property". For "Foo.desc", the setting is
                // "Foo" and the property is "desc"; any third part is ignored.
                var parts = value.Split('.');
                var valueObject = parts[0];
                // An empty object part, as in ".name", targets the folder itself rather than a
                // child setting.
                var setting = string.IsNullOrEmpty(valueObject) ? folder : folder.Settings[valueObject];
                if (setting == null) folder.Settings[valueObject] = setting = new SettingDefinition(folder.DefinitionRegistryRoot, valueObject);

                // With no property part, the value holds the setting's value registry root.
                // Non-string data leaves the previous root in place.
                if (parts.Length <= 1 || string.IsNullOrEmpty(parts[1])) setting.ValueRegistryRoot = root.GetValue(valueObject) as string ?? setting.ValueRegistryRoot;
                else switch (parts[1].ToLowerInvariant())
                    {
                        case "name":
                            setting.Name = root.GetValue(value) as string ?? setting.Name;
                            break;
                        case "desc":
                            setting.Description = root.GetValue(value) as string ?? setting.Description;
                            break;
                        case "root":
                            setting.ValueRegistryRoot = root.GetValue(value) as string ?? setting.ValueRegistryRoot;
                            break;
                    }
            }
        }

        /// <summary>
        /// Walks or creates one folder per path segment, splitting on either slash. For
        /// "TM\Utility", it makes or finds "TM" (path "TM") and then "Utility" (path "TM\Utility").
        /// </summary>
        private static SettingFolder Ensure(SettingFolder settings, string key)
        {
            var parts = key.Split('\\', '/');
            var current = settings;
            foreach (var part in parts)
            {
                var folder = current.Folders[part];
                if (folder == null) current.Folders[part] = folder = new SettingFolder(Path.Combine(current.DefinitionRegistryRoot, part), part);
                current = folder;
            }
            return current;
        }

        /// <summary>
        /// The precondition is that keys has at least one element and a non-null value has at least
        /// three. The folder name and description are set only when keys supplies them.
        /// </summary>
        private static void Add(SettingFolder settings, string[] keys, string registryRoot, string[] value)
        {
            var folder = Ensure(settings, keys[0]);
            if (keys.Length > 1)
            {
                folder.Name = keys[1];
                if (keys.Length > 2) folder.Description = keys[2];
            }
            if (value != null && value.Length > 0)
            {
                var key = value[0];
                var setting = folder.Settings[key];
                // The value root is set only when the setting is new, so a second entry with the
                // same key keeps the first root.
                if (setting == null) folder.Settings[key] = setting = new SettingDefinition(folder.DefinitionRegistryRoot, key) { ValueRegistryRoot = registryRoot };
                // The name and description are overwritten every time; the last entry for a key
                // wins until the registry overlay runs.
                setting.Name = value[1];
                setting.Description = value[2];
            }
        }

        #endregion
    }
}
