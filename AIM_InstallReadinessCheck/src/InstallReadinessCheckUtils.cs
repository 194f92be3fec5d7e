namespace AIM_InstallReadinessCheck
{
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Win32;
using Alvovio.Installation.Logging;
using System;
using System.IO;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows.Forms;

    /// <summary>
    /// Utilities for doing Install Readiness Checks.
    /// </summary>
    public static class InstallReadinessCheckUtils
    {
        // Registry key which identifies the NS installations.
        public const string NSRegKeyName = @"Software\Brareza\eXpress\Notification Server";

        // Value to get out of the NSREgistry key.
        public const string NSRegKeyVersionValue = "Version";

        // Registry key which identifies the IIS installations.
        public const string IISRegKeyName = @"Software\Microsoft\InetStp";

        // Registry key with IIS Major version value.
        public const string IISRegKeyMajorVersionValue = "MajorVersion";

        // Registry key with IIS Minor version value.
        public const string IISRegKeyMinorVersionValue = "MinorVersion";

        // Registry key with IIS component value.
        public const string IISComponentRegKeyName = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Setup\Oc Manager\Subcomponents";

        // Registry key with IIS component value in Win2008.
        public const string IISComponentRegKeyNameWin08 = @"SOFTWARE\Microsoft\InetStp\Components";

        // Registry key with IIS component WWW value
        public const string IISComponentRegKeyWWWValue = "iis_www";

        // Registry key with IIS component WWW value in Win2008.
        public const string IISComponentRegKeyWWWValueWin08 = "W3SVC";

        // Registry key with IIS component ASP key for Win2008.
        public const string IISASPKey = "ASP";

        // Registry key with IIS component ASP key location under Wow64 for Win2008 x64.
        public const string IISComponentRegWOWKeyNameWin08 = @"Software\Wow6432Node\Microsoft\InetStp\Components";

        // Registry key which identifies the .Net runtime installation.
        public const string NetfxRegKeyName = @"SOFTWARE\Microsoft\.NETFramework";

        // Registry key value which identifies the .Net Framework installation directory.
        public const string NetfxRegKeyValue = "InstallRoot";

        /// <summary>
        /// Import the Native MessageBox dll so that we can control the LinkOut feature.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int MessageBox(HandleRef hWnd, string text, string caption, int type);

        /// <summary>
        /// Import the Native GetActiveWindow dll so that we can ensure the MessageBox to always display in front of the parent form.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr GetActiveWindow();

        /// <summary>
        /// Gets or sets a value indicating whether the service installer should be run in silent mode.
        /// </summary>
        public static bool IsSilentMode { get; set; }

        /// <summary>
        /// Returns true only when the key exists, the value has exactly the requested kind and
        /// converts to T; in every other case data is default(T) and nothing is thrown except the
        /// cast failure noted below.
        /// </summary>
        public static bool GetRegistryValue<T>(RegistryHive hive, string key, string value, RegistryValueKind kind, out T data)
        {
            var ret = false;
            data = default(T);

            try
            {
                // The local registry, in the default registry view of the running process.
                using (var baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default))
                {
                    // A missing key returns false rather than throwing.
                    using (var subKey = baseKey.OpenSubKey(key, RegistryKeyPermissionCheck.ReadSubTree))
                    {
                        if (subKey == null)
                        {
                            return false;
                        }

                        try
                        {
                            // GetValueKind on a missing value throws IOException, which is caught
                            // below and yields false.
                            if (subKey.GetValueKind(value) == kind)
                            {
                                var val = subKey.GetValue(value, null);
                                if (val != null)
                                {
                                    // Allow this to throw an invalid cast exception if the conversion fails.
                                    data = (T)Convert.ChangeType(val, typeof(T), CultureInfo.InvariantCulture);
                                    // ret is set only after data has been assigned, so a failed
                                    // conversion never reports success.
                                    ret = true;
                                }
                            }
                        }
                        catch (IOException)
                        {
                            // GetValueKind, GetValue failure.
                        }
                    }
                }
            }
            catch (Exception)
            {
                // OpenBaseKey failure
            }

            // Any exception caught by the outer handler, including the InvalidCastException
            // mentioned above, also leads to false.
            return ret;
        }

        /// <summary>
        /// Match the current Windows OS version number to Windows Server 2012 R2 number.
        /// </summary>
        private static bool IsMatch(string input)
        {
            // Case-sensitive match requiring the text "Windows", then "Server 2012 R2" with single
            // spaces, anywhere in the product name; for example "Windows Server 2012 R2
            // Datacenter" matches.
            Regex reg = new Regex(@"(([ ]?)(([A-Z]|[a-z])*)?)(Windows)(([ ]?)(([A-Z]*[a-z]*)?)?)[ ]Server[ ](2012)[ ]R2(([ ]?)(([A-Z]|[a-z])*)?)(([ ]?)(([A-Z]|[a-z])*)?)(([ ]?)(([A-Z]|[a-z])*)?)");
            return reg.IsMatch(input);
        }

        /// <summary>
        /// Return whether or not Windows Server 2012 R2 is installed.
        /// </summary>
        /// <returns> Returns if Windows Srv 2k12 is installed.</returns>
        public static bool IsSrv2k12Installed()
        {
            string propertyValue;
            // Short-circuit: IsMatch is called only when a string value was read, so it never
            // receives null.
            return GetRegistryValue(RegistryHive.LocalMachine, @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\", "ProductName", RegistryValueKind.String, out propertyValue) && IsMatch(propertyValue);
        }

        /// <summary>
        /// Return whether or not Windows 2012 or a later version is installed.
        /// </summary>
        /// <returns>True if the OS version is 6.2 or later. False otherwise or on failure.</returns>
        public static bool IsWin2k12OrLaterInstalled()
        {
            try
            {
                // GetCurrentOsVersion throws when the value is missing or unparsable; the catch
                // turns that into false.
                var version = GetCurrentOsVersion();

                // http://msdn.microsoft.com/en-us/library/windows/desktop/ms724833.aspx
                return version.Major >= 7 || (version.Major == 6 && version.Minor >= 2);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the current OS version from the registry.
        /// </summary>
        /// <returns>The current OS version.</returns>
        /// <exception cref="Exception">Thrown when the OS version cannot be read.</exception>
        public static Version GetCurrentOsVersion()
        {
            string sOS;
            // The return value is ignored; a failed read leaves sOS null, which the check below
            // reports.
            GetRegistryValue(RegistryHive.LocalMachine, @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\", "CurrentVersion", RegistryValueKind.String, out sOS);

            // we were not able to determine the current OS version
            if (string.IsNullOrEmpty(sOS))
            {
                throw new Exception("Unable to get OS version from registry key \"SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\".");
            }

            // Throws if the text is not in dotted numeric form, for example "6.3" parses to 6.3.
            return new Version(sOS);
        }

        /// <summary>
        /// Return whether or not Notification Server is installed in 7.x.
        /// </summary>
        /// <param name="minVersion">The minimum Notification Server version to check. Null for any 7.x.</param>
        /// <returns> Returns if Notification Server is installed.</returns>
        public static bool Ns7xInstalled(string minVersion = null)
        {
            bool isInstalled = false;

            try
            {
                string versionValue;
                if (GetRegistryValue(RegistryHive.LocalMachine, NSRegKeyName, NSRegKeyVersionValue, RegistryValueKind.String, out versionValue))
                {
                    // Without a minimum version this is a prefix test, so "70.1" would also pass,
                    // as would any version string starting with 7.
                    if (minVersion == null)
                    {
                        if (versionValue.StartsWith("7"))
                        {
                            isInstalled = true;
                        }
                    }
                    else
                    {
                        // Version comparison is numeric per part: "7.10" is at least "7.9". A
                        // malformed string throws, which the outer catch turns into false.
                        if (new Version(versionValue) >= new Version(minVersion))
                        {
                            isInstalled = true;
                        }
                    }
                }
            }
            catch
            {
                // if an exception is thrown we just return false
            }

            return isInstalled;
        }

        /// <summary>
        /// Run a specific process with parameters.
        /// </summary>
        /// <param name="fileName">process name.</param>
        /// <param name="arguments">process arguments.</param>
        /// <returns> Returns an int for success or failure of process.</returns>
        public static int RunProcess(string fileName, string arguments)
        {
            Process p = new Process
            {
                StartInfo =
                {
                    FileName = fileName, 
                    Arguments = arguments,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    CreateNoWindow = true,
                    UseShellExecute = false
                }
            };

            // Blocks until the child exits, with no timeout; a hung tool hangs the caller.
            p.Start();
            p.WaitForExit();

            return p.ExitCode;
        }

        /// <summary>
        /// Install aspnet on win 2012R2.
        /// </summary>
        /// <param name="fileName">process name.</param>
        /// <param name="arguments">process arguments.</param>
        /// <returns> Returns an int for success or failure of process.</returns>
        public static int ASPNET451_Install(string fileName, string arguments)
        {
            // Set aspnet_regiis working directory correctly
            string sFrameworkRoot = GetFrameworkRoot();

            // Validate aspnet_regiis execution
            if (string.IsNullOrEmpty(sFrameworkRoot) || string.IsNullOrEmpty(fileName))
            {
                // A return value of 0 here means the tool was not run, which callers cannot tell
                // apart from a run with exit code 0.
                return 0;
            }

            // ASPNET451_Install
            if (!File.Exists(sFrameworkRoot + fileName))
            {
                // The path is built by plain concatenation, so InstallRoot must end with a
                // separator, for example "C:\Windows\Microsoft.NET\Framework\" plus
                // "v4.0.30319\aspnet_regiis.exe".
                return 0;
            }

            // ASPNET451_Install
            return RunProcess(sFrameworkRoot + fileName, arguments);
        }

        /// <summary>
        /// Get Framework Root.
        /// </summary>
        /// <returns>FrameworkRoot Path.</returns>
        public static string GetFrameworkRoot()
        {
            string netfxRootPath;

            // The result is null when the value cannot be read; callers must check for it.
            GetRegistryValue(RegistryHive.LocalMachine, NetfxRegKeyName, NetfxRegKeyValue, RegistryValueKind.String, out netfxRootPath);

            return netfxRootPath;
        }

        /// <summary>
        /// Returns the version of IE installed on this machine.
        /// </summary>
        /// <returns>Version Object describing the version of IE installed on this machine.</returns>
        public static Version GetIEVersion()
        {
            string versionValue;
            // svcVersion is tried first; the plain Version value is the fallback only when
            // svcVersion is missing or empty.
            bool ieVersionVerified = GetRegistryValue(RegistryHive.LocalMachine, @"SOFTWARE\Microsoft\Internet Explorer", "svcVersion", RegistryValueKind.String, out versionValue) && !string.IsNullOrEmpty(versionValue);
            if (!ieVersionVerified)
            {
                GetRegistryValue(RegistryHive.LocalMachine, @"SOFTWARE\Microsoft\Internet Explorer", NSRegKeyVersionValue, RegistryValueKind.String, out versionValue);
            }

            if (!string.IsNullOrEmpty(versionValue))
            {
                return new Version(versionValue);
            }

            throw new Exception("Exception thrown by GetIEVersion(): Cannot read reg value svcVersion in key 'SOFTWARE\\Microsoft\\Internet Explorer'. IE may not be installed or installation has problems.");
        }

        /// <summary>
        /// Return whether or not IIS is installed.
        /// </summary>
        /// <returns> Returns if IIS is installed.</returns>
        public static bool VerifyIISInstalled(out Version v)
        {
            // Non-short-circuit & ensures both values are read even if the first fails; a failed
            // read leaves that part 0.
            var result = true;

            // IIS Registry keys.
            int iisMajor;
            int iisMinor;
            result = result & GetRegistryValue(RegistryHive.LocalMachine, IISRegKeyName, IISRegKeyMajorVersionValue, RegistryValueKind.DWord, out iisMajor);
            result = result & GetRegistryValue(RegistryHive.LocalMachine, IISRegKeyName, IISRegKeyMinorVersionValue, RegistryValueKind.DWord, out iisMinor);

            // Built even on failure, so v is 0.0 or partly filled whenever the method returns
            // false.
            v = new Version(iisMajor, iisMinor);
            return result;
        }

        /// <summary>
        /// Return whether or not the IIS WWW component is installed.
        /// </summary>
        /// <returns> Returns if the IIS WWW component is installed.</returns>
        public static bool VerifyIISWWWComponentInstalled()
        {
            bool wwwComponent;
            // The older Oc Manager key is checked first; the second location is read only if this
            // one is missing or zero.
            GetRegistryValue(RegistryHive.LocalMachine, IISComponentRegKeyName, IISComponentRegKeyWWWValue, RegistryValueKind.DWord, out wwwComponent);

            // Not installed on windows 2008. Check under IISComponentRegKeyNameWin08
            if (!wwwComponent)
            {
                GetRegistryValue(RegistryHive.LocalMachine, IISComponentRegKeyNameWin08, IISComponentRegKeyWWWValueWin08, RegistryValueKind.DWord, out wwwComponent);
            }

            return wwwComponent;
        }

        /// <summary>
        /// Return whether or not an IIS role service is installed.
        /// </summary>
        /// <returns> Returns if the role service is installed.</returns>
        public static bool VerifyRollServicesInstalled(string roll)
        {
            bool isInstalled;
            // A missing value or a value of zero gives false.
            GetRegistryValue(RegistryHive.LocalMachine, IISComponentRegKeyNameWin08, roll, RegistryValueKind.DWord, out isInstalled);
            return isInstalled;
        }

        /// <summary>
        /// Verifies if the asp registration is correct.
        /// </summary>
        /// <returns>Is asp registration correct?Yes:True , No:False.</returns>
        public static bool VerifyASPIISRegistration()
        {
            var aspIIS = false;

            try
            {
                // determine if asp should be enabled
                string aspEnabled;
                // Reading a DWord into a string only succeeds when the value exists, so this
                // reports whether the ASP value is present at all, not whether it is nonzero.
                aspIIS = GetRegistryValue(RegistryHive.LocalMachine, IISComponentRegKeyNameWin08, IISASPKey, RegistryValueKind.DWord, out aspEnabled);
            }
            catch
            {
                // noop
            }

            return aspIIS;
        }

        /// <summary>
        /// Verifies if the asp registration is correct.
        /// </summary>
        /// <returns>Is asp registration correct?Yes:True , No:False.</returns>
        public static bool VerifyASPIISRegistrationWow()
        {
            var aspIIS = false;

            try
            {
                // determine if asp should be enabled
                string aspEnabled;
                // Same presence test as VerifyASPIISRegistration, but against the Wow6432Node copy
                // of the components key.
                aspIIS = GetRegistryValue(RegistryHive.LocalMachine, IISComponentRegWOWKeyNameWin08, IISASPKey, RegistryValueKind.DWord, out aspEnabled);
            }
            catch
            {
                // noop
            }

            return aspIIS;
        }

        /// <summary>
        /// Maps to the Win32 defined MessageBox Enum for Dialogs.
        /// </summary>
        private static DialogResult Win32ToDialogResult(int value)
        { 
            // Maps the native MessageBox return codes to DialogResult; 0 (failure) and any unknown
            // code map to No, so a failed dialog counts as declining.
            switch (value)
            {
                case 1 : return DialogResult.OK;
                case 2 : return DialogResult.Cancel;
                case 3 : return DialogResult.Abort;
                case 4 : return DialogResult.Retry;
                case 5 : return DialogResult.Ignore;
                case 6 : return DialogResult.Yes;
                case 7 : return DialogResult.No;
                default : return DialogResult.No;
            }
        }

        /// <summary>
        /// Display Message Box.
        /// </summary>
        /// <param name="text">Message supplied by the rule. </param>
        /// <param name="caption">Title of the message box. </param>
        /// <param name="buttons"> can be OK ,Yes ,No , Abort,Cancel, etc. </param>
        /// <param name="icon"> error , warning info etc</param>
        /// <returns>return from native MessageBox confirmation</returns>
        public static DialogResult ShowIRCMessageBox(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            // If we're running in silent mode
            if (IsSilentMode)
            {
                // In silent mode every prompt is answered Yes, whatever buttons were requested.
                return DialogResult.Yes;
            }

            // With no active form, a zero handle makes the box ownerless.
            IntPtr parent = Form.ActiveForm == null ? new IntPtr() : Form.ActiveForm.Handle;

            // Pop up the using the native message box. It returns 0 if it fails.
            int ret = MessageBox(new HandleRef(Form.ActiveForm, parent), text, caption, (int)buttons | (int)icon);

            // If the MessageBox failed because there was no parent window, then got the active window from the User32.dll and 
            // call it again.
            if (ret == 0 /* Failure*/ && Marshal.GetLastWin32Error() == 183 /* ERROR_ALREADY_EXISTS */)
            {
                // Retries once, owned by the window that is active right now, after the first call
                // failed with error 183.
                LogActivity.ReportVerbose("Retrying IRC message box notification...");
                parent = GetActiveWindow();

                // Delay to make sure that the parent window still exists since the setup UI is being closed.
                Thread.Sleep(2000);

                // The null wrapper means nothing keeps the handle's owner alive; the handle is
                // only a raw window value here.
                ret = MessageBox(new HandleRef(null, parent), text, caption, (int)buttons | (int)icon);
            }

            // The raw native code is logged before mapping, so a failure shows as 0 in the log.
            LogActivity.ReportVerbose(string.Format("IRC confirmation {0}", ret));
            return Win32ToDialogResult(ret);
        }
    }
}
