/*
 * Determines which Windows server components are installed and installs missing ones with dism.
 * ServerComponentManager asks the ServerComponentDataProvider facade, which picks one provider per
 * app domain from the OS version. The newer provider runs an asynchronous Server Manager WMI
 * enumeration and polls it, while the older one queries Win32_ServerFeature. Both return
 * dictionaries keyed by numeric component id, which GetNotInstalledComponents compares against the
 * caller's required ids. A process exit or app domain unload signals an event that cuts the
 * polling short.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace AIM_InstallReadinessCheck.ServerComponents
{    
    /// <summary>
    /// One component as reported by a provider. Only ServerComponentDataProviderSince2012 fills
    /// DisplayName, Description and RebootRequired.
    /// </summary>
    public class ServerComponentData
    {
        public int Id { get; internal set; }
        internal ServerComponentFeatureType FeatureType { get; set; }
        public string UniqueName { get; internal set; }
        internal string DisplayName { get; set; }
        internal string Description { get; set; }
        public bool Installed { get; internal set; }
        public bool RebootRequired { get; internal set; }

        /// <summary>
        /// Diagnostic text that leaves out the display name and description.
        /// </summary>
        public override string ToString()
        {
            return "id=" + Id + ", feature type=" + FeatureType + ", name=" + UniqueName + ", installed=" + Installed;
        }
    }

    /// <summary>
    /// The self-referencing type parameter gives each provider class its own static shutdown flag
    /// and event, because static fields exist once per closed generic type.
    /// </summary>
    internal abstract class ServerComponentDataProvider<T> : IServerComponentDataProvider where T : ServerComponentDataProvider<T>
    {
        // Shutting down handling
        protected internal static readonly ManualResetEvent ShutdownEvent;
        private static volatile bool _shuttingDown;

        /// <summary>
        /// Runs once per closed type, so each provider class registers its own ProcessExit and
        /// DomainUnload handlers.
        /// </summary>
        static ServerComponentDataProvider()
        {
            if (ShutdownEvent == null) ShutdownEvent = new ManualResetEvent(false);
            AppDomain.CurrentDomain.ProcessExit += OnShutdown;
            AppDomain.CurrentDomain.DomainUnload += OnShutdown;
        }

        /// <summary>
        /// Exceptions are swallowed so that process exit or unload is never interrupted by this
        /// handler.
        /// </summary>
        private static void OnShutdown(object sender, EventArgs eventArgs)
        {
            try
            {
                IsShuttingDown = true;
            }
            catch { /* just ignore */ }
        }

        protected internal static bool IsShuttingDown
        {
            get { return _shuttingDown; }
            // Only a change from false to true signals ShutdownEvent, which wakes any wait in
            // GetComponentsData; setting false changes only the flag.
            set
            {
                if (_shuttingDown == value) return;
                _shuttingDown = value;
                if (!value) return; // reset set
                ShutdownEvent.Set();  // was changed from 'false' -> 'true' so we're going 2 shutdown here
            }
        }

        /// <summary>
        /// Appended to timeout messages so that a failure caused by shutdown can be told apart from
        /// a real timeout.
        /// </summary>
        internal static string ShutdownSuffix => IsShuttingDown ? " (shutdown)." : ".";

        /// <summary>
        /// Gets the installed components.
        /// </summary>
        /// <returns>Returns pairs of primary key and string values.</returns>
        /// <exception cref="InvalidOperationException">Thrown if some part of the underlying selection mechanics cause a failure.</exception>
        public abstract IReadOnlyDictionary<int, ServerComponentData> GetInstalledComponents();
    }

    /// <summary>
    /// Facade that resolves the provider once, in the type initializer, so the OS version is read a
    /// single time per app domain.
    /// </summary>
    public sealed class ServerComponentDataProvider
    {
        // Class initialization
        private static readonly IServerComponentDataProvider DataProvider = ResolveDataProvider();

        internal static IServerComponentDataProvider GetDataProvider()
        {
            return DataProvider;
        }

        private static IServerComponentDataProvider ResolveDataProvider()
        {
            var version = InstallReadinessCheckUtils.GetCurrentOsVersion();
            // Versions below 6.2 get ServerComponentDataProviderUpto2012: 6.1 gives Upto2012,
            // while 6.2 and 10.0 give Since2012. InstallComponents uses the same boundary for
            // /ALL.
            return version.Major < 7 && (version.Major != 6 || version.Minor < 2) ? new ServerComponentDataProviderUpto2012() : new ServerComponentDataProviderSince2012();
        }

        public static Version GetCurrentOsVersion()
        {
            return InstallReadinessCheckUtils.GetCurrentOsVersion();
        }

    }

    internal class ServerComponentDataProviderSince2012 : ServerComponentDataProvider<ServerComponentDataProviderSince2012>
    {
        private enum ServerManagerRequestState : byte
        {
            InProgress = 0,
            Completed = 1,
            Failed = 2
        }

        private enum ServerManagerInstalledState : byte
        {
            NotInstalled = 0,
            Installed = 1,
            RebootRequired = 3
        }

        /// <summary>
        /// Packs a fresh GUID into the two 64-bit halves of the WMI request-guid object. The loop
        /// reads bytes 7 down to 0 into LowHalf and bytes 15 down to 8 into HighHalf, shifting
        /// before every byte except the first, so bytes 0 and 8 end up lowest.
        /// </summary>
        private static ManagementClass NewRequestGuid(ManagementScope scope)
        {
            var guid = Guid.NewGuid();
            var ba = guid.ToByteArray();
            ulong result1 = 0, result2 = 0;
            for (var i = (ba.Length >> 1) - 1; i >= 0; i--)
            {
                if (i < 7)
                {
                    result1 <<= 8;
                    result2 <<= 8;
                }
                result1 |= ba[i];
                result2 |= ba[i + ba.Length / 2];
            }
            var result = new ManagementClass(scope, new ManagementPath("MSFT_ServerManagerRequestGuid"), null);
            result.Properties["HighHalf"].Value = result2;
            result.Properties["LowHalf"].Value = result1;
            return result;
        }

        /// <summary>
        /// Starts an asynchronous Server Manager enumeration and returns its components filtered by
        /// condition. If the first answer is not Completed, it polls GetEnumerationRequestState
        /// with the same input, and so the same request guid, waiting about one second between
        /// polls for up to 180 cycles. A shutdown ends the wait at once. A Failed state gets no
        /// special handling, so polling continues until the cycles run out.
        /// </summary>
        private static IReadOnlyDictionary<int, ServerComponentData> GetComponentsData(Func<ServerComponentData, bool> condition)
        {
            var connOpts = new ConnectionOptions();
            var configClassScope = new ManagementScope(string.Format("\\\\{0}\\root\\Microsoft\\Windows\\ServerManager", Environment.MachineName), connOpts);
            var configClass = new ManagementClass(configClassScope, new ManagementPath("MSFT_ServerManagerDeploymentTasks"), null);
            var requestGuid = NewRequestGuid(configClassScope);
            var input = configClass.GetMethodParameters("GetServerComponentsAsync");
            input["RequestGuid"] = requestGuid;
            var output = configClass.InvokeMethod("GetServerComponentsAsync", input, null);
            if (output == null) throw new InvalidOperationException("Could not determine the installed Windows Features.");
            var requestState = (ServerManagerRequestState)((ManagementBaseObject)output.Properties["EnumerationState"].Value).Properties["RequestState"].Value;
            if (requestState != ServerManagerRequestState.Completed)
            {
                var sleepCycles = 180; // explicit timeout 'bout 3 minutes to complete
                while (!IsShuttingDown && sleepCycles-- > 0)
                {
                    output = configClass.InvokeMethod("GetEnumerationRequestState", input, null);
                    if (output == null) throw new InvalidOperationException("Could not determine the installed Windows Features.");
                    requestState = (ServerManagerRequestState)((ManagementBaseObject)output.Properties["EnumerationState"].Value).Properties["RequestState"].Value;
                    if (requestState == ServerManagerRequestState.Completed) return ExtractComponentsData(output, condition);
                    if (ShutdownEvent.WaitOne(1000 /* 1 second */)) break; // we're shutting down now
                }
                // Reached on timeout or shutdown; the message carries the last state seen.
                throw new InvalidOperationException("Could not determine the installed Windows Features: state=" + requestState + ShutdownSuffix);
            }
            // just forward
            return ExtractComponentsData(output, condition);
        }

        /// <summary>
        /// Installed is true for both the Installed and RebootRequired states. A duplicate
        /// NumericId makes Dictionary.Add throw.
        /// </summary>
        private static IReadOnlyDictionary<int, ServerComponentData> ExtractComponentsData(ManagementBaseObject rawData, Func<ServerComponentData, bool> condition)
        {
            var serverComponents = (ManagementBaseObject[])rawData.Properties["ServerComponents"].Value;
            var result = new Dictionary<int, ServerComponentData>(serverComponents.Length);
            foreach (var serverComponent in serverComponents)
            {
                var sCD = new ServerComponentData()
                {
                    Id = (int)serverComponent.Properties["NumericId"].Value,
                    UniqueName = (string)serverComponent.Properties["UniqueName"].Value,
                    DisplayName = (string)serverComponent.Properties["Displayname"].Value,
                    Description = (string)serverComponent.Properties["Description"].Value,
                    FeatureType = (ServerComponentFeatureType)serverComponent.Properties["FeatureType"].Value,
                    Installed = (ServerManagerInstalledState) serverComponent.Properties["Installed"].Value != ServerManagerInstalledState.NotInstalled,
                    RebootRequired = (ServerManagerInstalledState) serverComponent.Properties["Installed"].Value == ServerManagerInstalledState.RebootRequired
                };
                if (condition(sCD)) result.Add(sCD.Id, sCD);
            }
            return result;
        }

        public override IReadOnlyDictionary<int, ServerComponentData> GetInstalledComponents()
        {
            return GetComponentsData(sc => sc.Installed);
        }
    }

    /// <summary>
    /// Every feature this query returns is recorded as installed and typed as Feature; no reboot
    /// state is read here.
    /// </summary>
    internal class ServerComponentDataProviderUpto2012 : ServerComponentDataProvider<ServerComponentDataProviderUpto2012>
    {
        public override IReadOnlyDictionary<int, ServerComponentData> GetInstalledComponents()
        {
            var m = new ManagementScope();
            var q = new ObjectQuery("SELECT * FROM  Win32_ServerFeature");
            var s = new ManagementObjectSearcher(m, q);
            var manObj = s.Get();
            var installedComponents = new Dictionary<int, ServerComponentData>(manObj.Count);
            foreach (var obj in manObj)
            {
                var sCD = new ServerComponentData
                {
                    Id = int.Parse(obj["ID"].ToString()),
                    UniqueName = obj["Name"].ToString(),
                    FeatureType = ServerComponentFeatureType.Feature,
                    Installed = true
                };
                // Duplicate IDs make Add throw.
                installedComponents.Add(sCD.Id, sCD);
            }
            return installedComponents;
        }
    }



    public class ServerComponentInstallResult
    {
        public bool Success { get; internal set; }
        public int ExitCode { get; internal set; }
    }

    public sealed class ServerComponentManager
    {
        public static IReadOnlyDictionary<int, ServerComponentData> GetInstalledComponents()
        {
            return ServerComponentDataProvider.GetDataProvider().GetInstalledComponents();
        }

        /// <summary>
        /// Returns the required entries whose ids are not installed. rebootRequired becomes true if
        /// any required component that is present still awaits a reboot. Example: required {1,2}
        /// with installed {1 pending reboot} gives {2} and true.
        /// </summary>
        public static Dictionary<int, string> GetNotInstalledComponents(SortedDictionary<int, string> requiredComponents, out bool rebootRequired)
        {
            rebootRequired = false; // reset rebootRequired first
            var installed = GetInstalledComponents();
            var notInstalled = new Dictionary<int, string>();
            foreach (var comp in requiredComponents)
            {
                if (installed.ContainsKey(comp.Key))
                {
                    if (installed[comp.Key].RebootRequired) rebootRequired = true;
                    continue;
                }
                notInstalled.Add(comp.Key, comp.Value);
            }
            return notInstalled;
        }


        /// <summary>
        /// Same comparison, without the reboot state.
        /// </summary>
        public static Dictionary<int, string> GetNotInstalledComponents(SortedDictionary<int, string> requiredComponents)
        {
            var installed = GetInstalledComponents();
            return requiredComponents.Where(c => !installed.ContainsKey(c.Key)).ToDictionary(c => c.Key, c => c.Value);
        }

        /// <summary>
        /// Installs required components specified by names.
        /// </summary>
        /// <param name="componentNames">The names of required components</param>
        /// <returns></returns>
        public static ServerComponentInstallResult InstallComponents(ICollection<string> componentNames)
        {
            // An empty or null list counts as success without starting dism.
            if (componentNames == null || componentNames.Count <= 0)
                return new ServerComponentInstallResult() { Success = true, ExitCode = 0 };
            var p = new Process();
            var psi = p.StartInfo;
            psi.FileName = "dism.exe";
            var arguments = new StringBuilder("/online /Enable-Feature");
            foreach (var name in componentNames)
            {
                if (string.IsNullOrEmpty(name)) continue;
                // Names containing whitespace, quotes or slashes are skipped without notice. If
                // every name is skipped, dism still runs with no feature name.
                if (name.Any(ch => char.IsWhiteSpace(ch) || ch == '"' || ch == '/')) continue;
                arguments.Append($" /FeatureName:{name}");
            }
            arguments.Append(" /quiet /norestart");

            var osVersion = InstallReadinessCheckUtils.GetCurrentOsVersion();
            // From version 6.2 up, /ALL also enables the parent features that the named ones
            // depend on.
            if (osVersion.Major >= 7 || (osVersion.Major == 6 && osVersion.Minor > 1))
            {
                arguments.Append(" /ALL");
            }
            psi.Arguments = arguments.ToString();
            psi.UseShellExecute = false;
            psi.CreateNoWindow = true;
            // Output is redirected and read to the end before WaitForExit, so the pipe cannot fill
            // while waiting.
            psi.RedirectStandardOutput = true;
            p.Start();
            // Only standard output is redirected, and its text is discarded.
            p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            var exitCode = p.ExitCode;

            // Any nonzero exit code counts as failure, and the code itself is returned to the
            // caller.
            return new ServerComponentInstallResult() { Success = exitCode == 0, ExitCode = exitCode };
        }
    }
}
