using System;
using Microsoft.Win32;

namespace Alvovio.Installation.Logging
{
    /// <summary>
    /// Reads values under HKEY_LOCAL_MACHINE; a root lists the registry views to look in, in
    /// order, and the first view holding the value wins.
    /// </summary>
    internal static class RegistrySupport
    {
        public static readonly RegistryView[] DefaultRoot = { RegistryView.Default };
        public static readonly RegistryView[] AnyViewRoot = { RegistryView.Registry64, RegistryView.Registry32 };

        public static object GetValue(string path, string name, object defaultValue, RegistryView[] root)
        {
            foreach (RegistryView view in root)
            {
                using (RegistryKey hive = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
                using (RegistryKey key = hive.OpenSubKey(path))
                {
                    object value = key == null ? null : key.GetValue(name);
                    if (value != null)
                        return value;
                }
            }
            return defaultValue;
        }

        public static int GetValueInt(string path, string name, int defaultValue, RegistryView[] root)
        {
            return Convert.ToInt32(GetValue(path, name, defaultValue, root));
        }

        public static bool GetValueIntBool(string path, string name, bool defaultValue, RegistryView[] root)
        {
            return GetValueInt(path, name, defaultValue ? 1 : 0, root) != 0;
        }
    }
}
