using System;
using System.Xml;

namespace Alvovio.Installation.Helpers
{
    /// <summary>
    /// Installer-side settings of the server.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// Sets the value of a core setting that the server's CoreSettings.config already holds.
        /// </summary>
        public static void SetCoreSettingString(string settingName, string value)
        {
            SetCoreSetting(settingName, value, false);
        }

        /// <summary>
        /// Sets the value of a core setting, adding its entry to CoreSettings.config when there is none.
        /// </summary>
        public static void SetCoreSettingStringEx(string settingName, string value)
        {
            SetCoreSetting(settingName, value, true);
        }

        private static void SetCoreSetting(string settingName, string value, bool add)
        {
            Type settingsType = Utils.BrarezaNS.GetType("Brareza.NS.Configuration.Core+SettingsCollection", true);
            string file = (string)settingsType.GetField("FileLocation").GetValue(null);

            var doc = new XmlDocument();
            doc.Load(file);
            XmlElement setting = null;
            XmlNodeList nodes = doc.SelectNodes("//customSetting");
            foreach (XmlElement node in nodes)
            {
                if (string.Equals(node.GetAttribute("key"), settingName, StringComparison.OrdinalIgnoreCase))
                    setting = node;
            }
            if (setting == null)
            {
                if (!add)
                    throw new ArgumentException("The core setting '" + settingName + "' does not exist in " + file + ".", "settingName");
                setting = doc.CreateElement("customSetting");
                setting.SetAttribute("key", settingName);
                (nodes.Count > 0 ? nodes[0].ParentNode : doc.DocumentElement).AppendChild(setting);
            }
            setting.SetAttribute("value", value);
            doc.Save(file);

            // The server's classes in this process read the file again.
            object settings = Utils.BrarezaNS.GetType("Brareza.NS.Configuration.Core", true).GetField("Settings").GetValue(null);
            settingsType.GetMethod("Reload").Invoke(settings, null);
        }
    }
}
