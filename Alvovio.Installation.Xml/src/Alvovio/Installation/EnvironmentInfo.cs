/*
 * Works out the user's culture and the machine's processor width for the installer, and caches
 * both in static fields. Culture is built lazily on first read, either from a code given to
 * SetUserCulture or from the user's Windows language ID, and building it also switches the calling
 * thread's culture and UI culture. The culture flags and codes all read through Culture, so
 * whichever of them runs first fixes the culture unless SetUserCulture replaces it later.
 * Processor width comes from a WMI query and stays cached once it is known to be 32 or 64 bits.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Globalization;
using System.Management;
using System.Threading;
using Alvovio.Installation.Xml;

namespace Alvovio.Installation
{
    public class EnvironmentInfo
    {
        /// <summary>
        /// Unknown also means "not yet queried", so GetProcessorArchitecture runs its query again
        /// on each call until it gets a 32 or 64 answer.
        /// </summary>
        private static ProcessorArchitecture _proc_arch = ProcessorArchitecture.Unknown;
        /// <summary>
        /// Stays empty until SetUserCulture is called, and while it is empty Culture falls back to
        /// _currentLCID.
        /// </summary>
        private static string _userSpecifiedCultureCode = string.Empty;
        /// <summary>
        /// Read once when the type is first used, so a later change of the user's language setting
        /// is not seen by this process. Off Windows, where kernel32 is absent, the current culture
        /// stands for the user's language.
        /// </summary>
        private static int _currentLCID = Environment.OSVersion.Platform == PlatformID.Win32NT ? GetUserDefaultLangID() : CultureInfo.CurrentCulture.LCID;
        /// <summary>
        /// Null until Culture or SetUserCulture fills it in, and once it is set neither the user
        /// code nor _currentLCID is consulted again.
        /// </summary>
        private static CultureInfo _currentCultureInfo = null;
        
        [DllImport("kernel32.dll")]
        private static extern ushort GetUserDefaultLangID();
        
        private EnvironmentInfo() { }


        public static CultureInfo Culture
        {
            get
            {
                if (_currentCultureInfo == null)
                {
                    if (!string.IsNullOrEmpty(_userSpecifiedCultureCode))
                        _currentCultureInfo = new CultureInfo(_userSpecifiedCultureCode);
                    else
                        _currentCultureInfo = new CultureInfo(_currentLCID);

                    // Only the thread that first reads Culture has its cultures switched here;
                    // other threads keep their own.
                    Thread.CurrentThread.CurrentCulture = _currentCultureInfo;
                    Thread.CurrentThread.CurrentUICulture = _currentCultureInfo;
                }
                return _currentCultureInfo;
            }
        }
        public static string CurrentNeutralCultureCode
        {
            get
            {
                // A specific culture yields its parent, so de-DE gives de, while a neutral culture
                // such as de is returned as it is.
                return Culture.IsNeutralCulture ? Culture.Name : Culture.Parent.Name;
            }
        }


        public static bool IsUserCultureSpecialCharLanguage
        {
            get
            {
                if (Culture.TwoLetterISOLanguageName == "ja" || Culture.TwoLetterISOLanguageName == "zh")
                    return true;
                else
                    return false;
            }
        }

        public static bool IsUserCultureUSEnglish
        {
            get
            {
                if (Culture.Name == "en-US")
                    return true;
                else
                    return false;
            }
        }

        public static bool IsUserCultureEnglish
        {
            get
            {
                if (Culture.TwoLetterISOLanguageName == "en")
                    return true;
                else
                    return false;
            }
        }

        public static bool IsSupportedCulture
        {
            get
            {
                // Looks for a subfolder beside the executing assembly with the neutral culture's
                // name, compared without case, so for de-DE a folder named de or DE makes this
                // true.
                var directory = new DirectoryInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
                var subDirectories = directory.GetDirectories();
                foreach (DirectoryInfo subdir in subDirectories)
                {
                    if (CurrentNeutralCultureCode.ToLower() == subdir.Name.ToLower())
                        return true;
                }
                return false;
            }
        }

        public static void SetUserCulture(string cultureCode)
        {
            // Keeps only the text before the first carriage return, so "de-DE\r\n" becomes
            // "de-DE". A null code throws here, and an unknown one throws from CultureInfo.
            _userSpecifiedCultureCode = cultureCode.Split(new char[] { '\r' })[0];
            // A neutral code such as "de" is not applied; en-US is used instead, although
            // _userSpecifiedCultureCode still holds "de".
            if (new CultureInfo(_userSpecifiedCultureCode).IsNeutralCulture == false)
            {
                _currentCultureInfo = new CultureInfo(_userSpecifiedCultureCode);
                Thread.CurrentThread.CurrentCulture = Culture;
                Thread.CurrentThread.CurrentUICulture = Culture;
            }
            else
            {
                // Set the default culture US-English
                _currentCultureInfo = new CultureInfo("en-US");
                Thread.CurrentThread.CurrentCulture = Culture;
                Thread.CurrentThread.CurrentUICulture = Culture;
            }
        }


        /// <summary>
        /// Both x64 and IA64 match on any 64-bit data width, and any other ProcessorType never
        /// matches.
        /// </summary>
        public static bool IsPlatformArchitecture(ProcessorType type)
        {
            var platformArch = GetProcessorArchitecture();
            switch (type)
            {
                case ProcessorType.x86:
                    return (platformArch == ProcessorArchitecture.Proc32Bit);
                case ProcessorType.x64:
                case ProcessorType.IA64:
                    return (platformArch == ProcessorArchitecture.Proc64Bit);
                default:
                    return false;
            }
        }

        public static ProcessorArchitecture GetProcessorArchitecture()
        {
            if (_proc_arch == ProcessorArchitecture.Unknown)
            {
                string _width = "0";

                var searcher = new ManagementObjectSearcher("SELECT * FROM CIM_Processor");
                // Each processor row overwrites _width, so the last one reported decides. With no
                // rows the width stays "0" and maps to Unknown.
                foreach (ManagementObject wmi in searcher.Get())
                {
                    _width = wmi["DataWidth"].ToString();
                }
                switch (_width)
                {
                    case "32":
                        _proc_arch = ProcessorArchitecture.Proc32Bit;
                        break;
                    case "64":
                        _proc_arch = ProcessorArchitecture.Proc64Bit;
                        break;
                    default:
                        _proc_arch = ProcessorArchitecture.Unknown;
                        break;
                }
            }
            return _proc_arch;
        }

        public static string GetCurrentCultureCode()
        {
            string tagCulture = Culture.TwoLetterISOLanguageName;

            //Chinese language needs to be in this format - zh-chs
            if ("zh" == tagCulture.ToLower())
            {
                // ThreeLetterWindowsLanguageName is CHS for Simplified Chinese, which gives zh-CHS
                // here; every other language returns only its two-letter code, such as en.
                tagCulture = string.Format("{0}-{1}", tagCulture, Culture.ThreeLetterWindowsLanguageName);
            }

            return tagCulture;
        }
    }
}
