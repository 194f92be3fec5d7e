using System;

namespace Brareza.AssetContractCommon.Utilities
{
    public class PickerUtilities
    {
        public static readonly string TREEPICKER_STYLE_SETTING_KEY = "COMBO_TREEPICKER_STYLE";
        public static readonly string TREEPICKER_LASTSELECTED_SETTING_KEY = "COMBO_TREEPICKER_LASTSELECTED";

        #region public methods ...

        #region Platform user settings methods to bypass UserSettings Profile Object Model
        /// <summary>
        /// Converts a key value pair to a string used to store data in PlatfromUserSetting.
        /// If the param is empty or null sets the key value pair first otherwise appends it with a comma
        /// </summary>
        /// <param name="key">Key for user setting detail</param>
        /// <param name="value">Value for user setting detail</param>
        /// <param name="userSettingsParam">String to populate with Details</param>
        public static void SetUserSettingsDetails(string key, string value, ref string userSettingsParam)
        {
            // Null or empty input starts a new list with no leading comma. Keys and values are not
            // escaped, so a ':' or ',' inside them breaks later parsing.
            if (string.IsNullOrEmpty(userSettingsParam))
            {
                userSettingsParam = string.Format("{0}:{1}", key, value);
            }
            else
            {
                userSettingsParam = userSettingsParam + string.Format(",{0}:{1}", key, value);
            }
        }

        /// <summary>
        /// Keys are followed by a colon and values are followed by a comma
        /// UserSettings.ITEM_PATH:Default.IT_FILE,SOURCE_ADAPTER:ItemPickerDBAdatper
        /// </summary>
        /// <param name="detailKey"></param>
        /// <param name="userSettingsParam">A string with the following format UserSettings.ITEM_PATH:Default.IT_FILE,SOURCE_ADAPTER:ItemPickerDBAdatper</param>
        /// <returns>Empty string if detail doesn't exist otherwise returns the value of the detail key</returns>
        public static string GetUserSettingsDetails(string detailKey, string userSettingsParam)
        {

            try
            {
                // Matching is by substring, not by whole key. "KEY" also matches inside "MYKEY:1"
                // or inside a value, and the first such match is used.
                if (!string.IsNullOrEmpty(userSettingsParam) && userSettingsParam.Contains(detailKey))
                {
                    // The +1 steps over the ':'. For "A:1,B:2" with key "B", start is 6 and the
                    // result is "2", which runs to the end because no comma follows.
                    int start = userSettingsParam.IndexOf(detailKey) + detailKey.Length + 1;
                    return userSettingsParam.Substring(
                    start,
                     userSettingsParam.IndexOf(',', start) == -1 ? userSettingsParam.Length - start : userSettingsParam.IndexOf(',', start) - start);
                }
            }
            catch (Exception)
            {
                // Any failure is logged and gives an empty string, the same result as a missing
                // key.
                Brareza.NS.Logging.EventLog.ReportError(string.Format("Could not find user settings detail (Internal) for detailKey {0}", detailKey));
            }
            return string.Empty;
        }



        #endregion

        #endregion public methods ...
    }
}
