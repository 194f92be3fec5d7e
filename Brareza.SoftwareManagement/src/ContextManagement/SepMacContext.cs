/*
 * Keeps a named per-operation context holding a package Guid and a raw macOS setting string, and
 * pulls a dotted version number out of that string on demand. SetContext fills the context fetched
 * under the shared operation name and returns null when none is available, so callers must check
 * for null. GetContext fetches the same named context with a true flag where SetContext passes
 * false.
 */
#region using are located here

using System;
using Brareza.NS.ContextManagement;
using System.Text.RegularExpressions;

#endregion

namespace Brareza.SoftwareManagement.ContextManagement
{
    public sealed class SepMacContext : CurrentOperationContext<SepMacContext>
    {
        #region Static members.

        private const string DefaultOperation = "SepMacContext";
        /// <summary>
        /// Needs digits followed by at least one dot-and-digits group, so "10.15.7" matches but a
        /// bare "10" does not.
        /// </summary>
        private static readonly Regex VersionRegex = new Regex(@"\d+(\.\d+)+", RegexOptions.Compiled);

        public static SepMacContext SetContext(Guid packageGuid, string macOsSettingValue)
        {
            SepMacContext context = GetContext(DefaultOperation, false);
            //return null if we are in a context free mode
            if (context == null) return null;

            // Null is stored as an empty string, so MacOsVersion can test for emptiness without a
            // null case.
            context.MacOsSettingValue = (string.IsNullOrEmpty(macOsSettingValue)) 
                ? String.Empty 
                : macOsSettingValue;

            context.PackageGuid = packageGuid;
            return context;
        }

        public static SepMacContext GetContext()
        {
            return GetContext(DefaultOperation, true);
        }

        #endregion

        #region Properties

        public string MacOsSettingValue { get; private set; }
        public string MacOsVersion
        {
            get
            {
                // Returns the first version-like run in the setting. For example, "macOS 12.6
                // (21G115)" yields "12.6" because "21G115" has no dot. A setting with no such run
                // gives "".
                if (string.IsNullOrEmpty(MacOsSettingValue)) return string.Empty;
                
                // Try to find given pattern in the whole setting string
                var match = VersionRegex.Match(MacOsSettingValue);

                // Return empty string if not found
                if (!match.Success) return string.Empty;

                return match.Value;
            }
        }
        public Guid PackageGuid { get; private set; }

        #endregion
    }
}
