/*
 * Exposes version checks based on a version read from the registry, and access to two external
 * assemblies that are loaded on request. The Is* properties compare NsVersion with the thresholds
 * in Versions. SetupDiagnosticsCredentials uses reflection on one of those assemblies to hand it
 * the credentials held by DBSupport.
 */
using System;
using System.IO;using System.Data;using System.Diagnostics.CodeAnalysis;
using Brareza.LogViewer.UI.Forms;
namespace Brareza.LogViewer.Utility
{
    internal static class SmpAPI
    {
        // Registry keys to look up software versions
        public static readonly RegistryVersion TaskServerVersion = new RegistryVersion(@"SOFTWARE\Brareza\eXpress\TaskServerSetup\Version");
        public static readonly RegistryVersion CoreVersion = new RegistryVersion(@"SOFTWARE\Brareza\eXpress\Notification Server\Version");
        // Lazy initialized SMP APIs
        public static readonly SmpAssembly Ns = new SmpAssembly("Brareza.NS", true);
        public static readonly SmpAssembly Diagnostics = new SmpAssembly("Brareza.Diagnostics", false);

        /// <summary>
        /// True when either assembly reports itself loaded.
        /// </summary>
        public static bool IsLoaded { get { return Ns.IsLoaded || Diagnostics.IsLoaded; } }
        /// <summary>
        /// Read through CoreVersion on every access; the Is* properties below all depend on it.
        /// </summary>
        public static Version NsVersion
        {[System.Runtime.TargetedPatchingOptOut("Performance critical")]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            get { return CoreVersion.Version; }
        }
        /// <summary>
        /// Only the major number counts: 7.x and 8.0 both give true.
        /// </summary>
        public static bool IsNs7
        {[System.Runtime.TargetedPatchingOptOut("Performance critical")]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            get { return NsVersion.Major >= 7; }
        }

        public static bool IsOrion
        {[System.Runtime.TargetedPatchingOptOut("Performance critical")]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            get { return NsVersion >= Versions.Orion; }
        }

        public static bool IsAlta
        {[System.Runtime.TargetedPatchingOptOut("Performance critical")]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            get { return NsVersion >= Versions.Alta; }
        }

        public static bool IsSnowbird
        {[System.Runtime.TargetedPatchingOptOut("Performance critical")]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            get { return NsVersion >= Versions.Snowbird; }
        }

        public static bool IsParkcity
        {[System.Runtime.TargetedPatchingOptOut("Performance critical")]
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            get { return NsVersion >= Versions.ParkCity; }
        }
        [SuppressMessage("Microsoft.Design", "CA1053:StaticHolderTypesShouldNotHaveConstructors", Justification = "Will reconsider after review")]
        public static class Versions
        {
            // 7.0
            public static readonly Version Legacy = new Version(7, 0, 0, 0);
            // 7.5
            public static readonly Version Orion = new Version(7, 5, 0, 0);
            // 7.5.3300
            public static readonly Version Alta = new Version(7, 5, 3300, 0);
            // 7.6
            public static readonly Version Snowbird = new Version(7, 6, 0, 0);
            // 7.7
            public static readonly Version ParkCity = new Version(7, 7, 0, 0);
        }

        /// <summary>
        /// Returns quietly when the assembly cannot be loaded or lacks the credentials type. Any
        /// reflection failure, including one thrown by Set itself, is reported through DialogBase
        /// and not rethrown.
        /// </summary>
        public static void SetupDiagnosticsCredentials()
        {
            var asm = Diagnostics.Load();
            if(asm == null)
                return;

            try
            {
                var type = asm.GetType("Brareza.Diagnostics.Support.DiagnosticsCredentials", false);
                if(type == null)
                    return;

                var c = DBSupport.Credentials;

                // A null target with Static and InvokeMethod calls a public static Set taking the
                // credential type as an int, the full name and the password. Passing an int means
                // the call does not depend on this assembly's credential enum type.
                type.InvokeMember("Set", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.InvokeMethod, null, null, new object [] { (int) c.Type, c.FullName, c.Password });
            }
            catch(Exception x)
            {
                DialogBase.ShowExternal(x);
            }
        }
    }
}
