using System;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using Brareza.DotNetLib.Threading;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

namespace Brareza.DotNetLib
{
    /// <summary>
    /// P/Invoke declarations for logon, token, LSA, process, pipe and handle calls. With
    /// SetLastError = true, Marshal.GetLastWin32Error is valid right after the call.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// The password is passed as an IntPtr, so the caller can supply unmanaged memory, for
        /// example from a SecureString, instead of a managed string.
        /// </summary>
        [DllImport( "advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode )]
        internal static extern bool LogonUser(
            string lpszUsername,
            string lpszDomain,
            IntPtr pPassword,
            LogonType logonType,
            LogonProvider logonProvider,
            out SafeTokenHandle phToken );

        /// <summary>
        /// The overload that takes a SafeTokenHandle keeps the token alive for the length of the
        /// call. The IntPtr overload below is for raw handles that the caller owns.
        /// </summary>
        [DllImport
            (
                "advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall
            )]
        internal static extern bool CreateProcessAsUser
            (
                SafeTokenHandle hToken,
                string lpApplicationName,
                string lpCommandLine,
                ref SecurityAttributes lpProcessAttributes,
                ref SecurityAttributes lpThreadAttributes,
                bool bInheritHandle,
                CreationFlags dwCreationFlags,
                IntPtr lpEnvrionment,
                string lpCurrentDirectory,
                ref StartupInfo lpStartupInfo,
                out ProcessInformation lpProcessInformation );

        /// <summary>
        /// With this overload the caller is responsible for keeping hToken open until the call
        /// returns.
        /// </summary>
        [DllImport
            (
                "advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall
            )]
        internal static extern bool CreateProcessAsUser
            (
                IntPtr hToken,
                string lpApplicationName,
                string lpCommandLine,
                ref SecurityAttributes lpProcessAttributes,
                ref SecurityAttributes lpThreadAttributes,
                bool bInheritHandle,
                CreationFlags dwCreationFlags,
                IntPtr lpEnvrionment,
                string lpCurrentDirectory,
                ref StartupInfo lpStartupInfo,
                out ProcessInformation lpProcessInformation );

        /// <summary>
        /// The duplicated token comes back as a SafeTokenHandle, so it is closed when that handle
        /// is disposed.
        /// </summary>
        [DllImport( "advapi32.dll", SetLastError = true )]
        internal static extern bool DuplicateTokenEx(
            SafeHandle existingToken,
            uint dwDesiredAccess,
            ref SecurityAttributes lpTokenAttributes,
            SecurityImpersonationLevel impersonationLevel,
            TokenType tokenType,
            out SafeTokenHandle phNewToken );

        /// <summary>
        /// The information is a single 32-bit number, so these overloads only suit classes whose
        /// data is a single UInt32, such as TokenSessionId. Pass 4 as the length. The API takes a
        /// pointer to the data, so the first overload passes it by reference.
        /// </summary>
        [DllImport( "advapi32.dll", SetLastError = true )]
        internal static extern bool SetTokenInformation(
            SafeTokenHandle tokenHandle,
            TokenInformationClass tokenInformationClass,
            ref UInt32 tokenInformation,
            UInt32 tokenInformationLength );

        [DllImport( "advapi32.dll", SetLastError = true )]
        internal static extern bool SetTokenInformation(
            IntPtr tokenHandle,
            TokenInformationClass tokenInformationClass,
            UInt32 tokenInformation,
            UInt32 tokenInformationLength );

        /// <summary>
        /// The LSA functions return an NTSTATUS, not a BOOL. Convert it with LsaNtStatusToWinError
        /// before treating it as a Win32 error.
        /// </summary>
        [DllImport( "advapi32.dll", SetLastError = true )]
        internal static extern uint LsaAddAccountRights(
            SafeLsaPolicyHandle policyHandle,
            SafeHGlobalHandle accountSid,
            LsaUnicodeString[] userRights,
            uint countOfRights );

        /// <summary>
        /// Passing IntPtr.Zero as systemName opens the policy on the local machine.
        /// </summary>
        [DllImport( "advapi32.dll", SetLastError = true )]
        internal static extern uint LsaOpenPolicy(
            IntPtr systemName,
            LsaObjectAttributes objectAttributes,
            uint desiredAccess,
            out SafeLsaPolicyHandle policyHandle );

        [DllImport( "advapi32.dll", SetLastError = true )]
        internal static extern bool LsaClose( IntPtr handle );

        /// <summary>
        /// Maps an NTSTATUS returned by the Lsa* calls to a Win32 error code.
        /// </summary>
        [DllImport( "advapi32.dll" )]
        internal static extern int LsaNtStatusToWinError( uint status );

        /// <summary>
        /// This is usually called twice. The first call, with zero buffers, fails and sets sidSize
        /// and domainNameSize to the sizes needed. The second call uses buffers of those sizes.
        /// </summary>
        [DllImport( "advapi32.dll", SetLastError = true )]
        public static extern bool LookupAccountName(
            string serverName,
            string accountName,
            IntPtr sid,
            ref int sidSize,
            IntPtr domainName,
            ref int domainNameSize,
            ref SidNameUse sidUse );
        
        /// <summary>
        /// Returns the session of the physical console. 0xFFFFFFFF means no session is attached.
        /// </summary>
        [DllImport( "kernel32.dll", SetLastError = true )]
        internal static extern uint WTSGetActiveConsoleSessionId();

        [DllImport( "kernel32.dll", SetLastError = true )]
        internal static extern IntPtr GetStdHandle( StdHandleType nStdHandle );

        /// <summary>
        /// The SafeFileHandle only supplies the raw value. The process then uses the handle, so it
        /// must not be disposed while it is still set as a std handle.
        /// </summary>
        [DllImport( "kernel32.dll", SetLastError = true )]
        internal static extern bool SetStdHandle( StdHandleType nStdHandle, SafeFileHandle hHandle );

        /// <summary>
        /// SecurityAttributes is passed by value here, unlike in CreateProcessAsUser. Its
        /// InheritHandle field decides whether the pipe ends can be inherited.
        /// </summary>
        [DllImport( "kernel32.dll", SetLastError = true )]
        internal static extern bool CreatePipe(
            out SafeFileHandle hReadPipe,
            out SafeFileHandle hWritePipe,
            SecurityAttributes lpPipeAttributes,
            Int32 nSize );

        [DllImport( "kernel32.dll", SetLastError = true )]
        internal static extern bool TerminateProcess(
            ProcessAsUserSafeHandle processIdOrHandle,
            Int32 exitCode );

        [DllImport( "kernel32.dll", SetLastError = true )]
        internal static extern bool GetExitCodeProcess(
            ProcessAsUserSafeHandle hProcess,
            out Int32 lpExitCode );

        /// <summary>
        /// Returns a pseudo-handle that stands for the current process. It does not need to be
        /// closed.
        /// </summary>
        [DllImport( "kernel32.dll" )]
        internal static extern IntPtr GetCurrentProcess();

        /// <summary>
        /// The two overloads differ only in the SafeHandle type that wraps the duplicate, so the
        /// caller chooses how it will be waited on or read.
        /// </summary>
        [DllImport( "kernel32.dll", SetLastError = true )]
        internal static extern bool DuplicateHandle(
            HandleRef hSourceProcessHandle,
            SafeHandle hSourceHandle,
            HandleRef hTargetProcessHandle,
            out SafeWaitHandle lpTargetHandle,
            Int32 dwDesiredAccess,
            bool bInheritHandle,
            DuplicateOptions dwOptions );

        [DllImport( "kernel32.dll", SetLastError = true )]
        internal static extern bool DuplicateHandle(
            HandleRef hSourceProcessHandle,
            SafeHandle hSourceHandle,
            HandleRef hTargetProcessHandle,
            out SafeFileHandle lpTargetHandle,
            Int32 dwDesiredAccess,
            bool bInheritHandle,
            DuplicateOptions dwOptions );

        [DllImport( "kernel32.dll", SetLastError = true )]
        internal static extern bool CloseHandle( IntPtr handle );

        /// <summary>
        /// This is typically used to clear Inherit on the parent's end of a pipe, so that the child
        /// does not keep that end open.
        /// </summary>
        [DllImport( "kernel32.dll", SetLastError = true )]
        internal static extern bool SetHandleInformation(
            IntPtr hObject,
            HandleFlags dwMask,
            HandleFlags dwFlags );

        [DllImport( "kernel32.dll", SetLastError = true )]
        public static extern IntPtr GetModuleHandle( string lpModuleName );

        [DllImport( "kernel32.dll", SetLastError = true )]
        public static extern IntPtr OpenProcess( uint dwDesiredAccess, bool bInheritHandle, int dwProcessId );

        [DllImport( "kernel32.dll", SetLastError = true )]
        public static extern IntPtr GetProcAddress( IntPtr hModule, string procName );

        [DllImport( "kernel32.dll", SetLastError = true )]
        public static extern bool WriteProcessMemory
            (
                IntPtr hProcess,
                IntPtr lpBaseAddress,
                byte[] lpBuffer,
                UInt32 nSize,
                out IntPtr lpNumberOfBytesWritten );

        [DllImport( "kernel32.dll", SetLastError = true )]
        public static extern bool VirtualProtect
            (
                IntPtr lpAddress,
                IntPtr dwSize,
                UInt32 flNewProtect,
                out UInt32 lpflOldProtect );

        /// <summary>
        /// Returns the previous mode, so the caller can restore it later.
        /// </summary>
        [DllImport( "kernel32.dll", SetLastError = true )]
        public static extern UInt32 SetErrorMode( UInt32 uMode );

        /// <summary>
        /// Calling GetLastError through P/Invoke can return a value overwritten by the runtime. For
        /// declarations with SetLastError = true, Marshal.GetLastWin32Error is the reliable source.
        /// </summary>
        [DllImport( "kernel32.dll" )]
        public static extern int GetLastError();

        [DllImport( "kernel32.dll" )]
        public static extern int GetCurrentThreadId();

        /// <summary>
        /// Finds the addresses of a few kernel functions. Their names are taken from the KernelFn
        /// member names.
        /// </summary>
        internal static class KernelHelper
        {
            /// <summary>
            /// Member names must exactly match the exported function names, because ToString() is
            /// passed to GetProcAddress.
            /// </summary>
            internal enum KernelFn
            {
                UnhandledExceptionFilter,
                TerminateProcess
            }

            private const string NameKernel32 = "kernel32.dll";
            private const string NameKernelBase = "kernelbase.dll";

            [System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining )]
            [System.Runtime.TargetedPatchingOptOut( "Performance critical" )]
            private static System.Version GetCurrentOsVersion()
            {
                // Reads the "major.minor" version string from the registry. System.Version throws
                // if the value does not parse.
                string currentVersion = RegistryHelper.ReadValue<string>(
                    "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion",
                    "CurrentVersion",
                    null );

                if ( string.IsNullOrEmpty( currentVersion ) )
                {
                    throw new System.Exception(
                        "Unable to get OS version from registry key \"SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\"." );
                }

                return new System.Version( currentVersion );
            }
            
            [System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining )]
            [System.Runtime.TargetedPatchingOptOut( "Performance critical" )]
            private static System.IntPtr GetFnAddress(string funcName, out string nameModule )
            {
                if ( string.IsNullOrEmpty( funcName ) )
                {
                    throw new System.ArgumentException( "The parameter is not specified", "funcName" );
                }

                System.Version osVersion = GetCurrentOsVersion();

                // kernelbase.dll is chosen only when the major version is at least 6 and the minor
                // version is at least 3. Otherwise kernel32.dll is used.
                nameModule = ( osVersion.Major >= 6 && osVersion.Minor >= 3) ? NameKernelBase : NameKernel32;

                var hKernel32 = NativeMethods.GetModuleHandle( nameModule );
                if ( hKernel32 == System.IntPtr.Zero )
                {
                    throw new System.Exception(
                        "Failed to get the module handle '" + nameModule + "', because of error " +
                        NativeMethods.GetLastError() );
                }

                // The finally block runs on both the success path and the throwing path.
                try
                {
                    var ret = NativeMethods.GetProcAddress( hKernel32, funcName );
                    if ( ret == System.IntPtr.Zero )
                    {
                        throw new System.ApplicationException(
                            "Failed to get the fuction '" + funcName +
                            "' address of module '" + nameModule + "', because of error " +
                            NativeMethods.GetLastError() + "." );
                    }

                    return ret;
                }

                finally
                {
                    NativeMethods.CloseHandle( hKernel32 );
                }
            }

            [System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining )]
            [System.Runtime.TargetedPatchingOptOut( "Performance critical" )]
            private static System.IntPtr GetFnAddress(KernelFn fn, out string nameModule )
            {
                string funcName = fn.ToString();
                return GetFnAddress( funcName, out nameModule );
            }

            /// <summary>
            /// Returns the function address of "TerminateProcess"
            /// </summary>
            internal static System.IntPtr GetFnAddressTerminateProcess( out string nameModule )
            {
                return GetFnAddress( KernelFn.TerminateProcess, out nameModule );
            }

            internal static System.IntPtr GetFnAddressUnhandledExceptionFilter( out string nameModule )
            {
                return GetFnAddress( KernelFn.UnhandledExceptionFilter, out nameModule );
            }
        }

        // Enums
        [Flags]
        internal enum DuplicateOptions
        {
            /// <summary>
            /// Passes the DUPLICATE_* option bits straight to DuplicateHandle.
            /// </summary>
            DuplicateCloseSource = 0x1,
            DuplicateSameAccess = 0x2,
        }

        /// <summary>
        /// Process creation bits for CreateProcessAsUser. They are flags and can be combined with
        /// |.
        /// </summary>
        [Flags]
        internal enum CreationFlags
        {
            CreateSuspended = 0x00000004
            , CreateNewConsole = 0x00000010
            , CreateNewProcessGroup = 0x00000200
            , CreateUnicodeEnvironment = 0x00000400
            , CreateSeparateWowVdm = 0x00000800
            , CreateDefaultErrorMode = 0x04000000
            , CreateNoWindow = 0x08000000
        }

        [Flags]
        internal enum HandleFlags
        {
            None = 0,
            Inherit = 1,
            ProtectFromClose = 2
        }

        internal enum LogonProvider
        {
            Logon32ProviderDefault = 0
            , Logon32ProviderWinnt35 = 1
            , Logon32ProviderWinnt40 = 2
            , Logon32ProviderWinnt50 = 3
        }

        internal enum LogonType
        {
            Logon32LogonInteractive = 2
            , Logon32LogonNetwork = 3
            , Logon32LogonBatch = 4
            , Logon32LogonService = 5
            , Logon32LogonUnlock = 7
            , Logon32LogonNetworkCleartext = 8
            , Logon32LogonNewCredentials = 9
        }

        /// <summary>
        /// Sequential layout matches the native LSA_OBJECT_ATTRIBUTES. LsaOpenPolicy expects a
        /// zeroed instance.
        /// </summary>
        [StructLayout( LayoutKind.Sequential )]
        internal struct LsaObjectAttributes
        {
            internal uint Length;
            internal IntPtr RootDirectory;
            internal LsaUnicodeString ObjectName;
            internal uint Attributes;
            internal IntPtr SecurityDescriptor;
            internal IntPtr SecurityQualityOfService;
        }

        /// <summary>
        /// Length and MaxLength are in bytes, not characters. Length does not count a terminating
        /// null.
        /// </summary>
        [StructLayout( LayoutKind.Sequential )]
        internal struct LsaUnicodeString
        {
            internal ushort Length;
            internal ushort MaxLength;
            internal IntPtr Buffer;
        }

        /// <summary>
        /// The caller receives hProcess and hThread and must close both.
        /// </summary>
        [StructLayout( LayoutKind.Sequential )]
        internal struct ProcessInformation
        {
            public IntPtr hProcess;
            public IntPtr hThread;
            public Int32 dwProcessId;
            public Int32 dwThreadId;
        }

        /// <summary>
        /// Length must be set to Marshal.SizeOf of this struct before use.
        /// </summary>
        [StructLayout( LayoutKind.Sequential )]
        internal struct SecurityAttributes
        {
            public Int32 Length;
            public IntPtr SecurityDescriptor;
            public bool InheritHandle;
        }

        internal enum SecurityImpersonationLevel
        {
            SecurityAnonymous = 0
            , SecurityIdentification = 1
            , SecurityImpersonation = 2
            , SecurityDelegation = 3
        }

        /// <summary>
        /// short matches the 16-bit wShowWindow field in StartupInfo.
        /// </summary>
        internal enum ShowWindowStyle : short
        {
            Hide = 0
            , Normal = 1
            , Maximize = 3
            , Minimize = 6
        }

        internal enum SidNameUse
        {
            SidTypeUser = 1
            , SidTypeGroup
            , SidTypeDomain
            , SidTypeAlias
            , SidTypeWellKnownGroup
            , SidTypeDeletedAccount
            , SidTypeInvalid
            , SidTypeUnknown
            , SidTypeComputer
        }

        /// <summary>
        /// cb must be set to Marshal.SizeOf(typeof(StartupInfo)). wShowWindow and the std handles
        /// are used only when the matching dwFlags bits are set.
        /// </summary>
        [StructLayout( LayoutKind.Sequential )]
        internal struct StartupInfo
        {
            public UInt32 cb;
            public IntPtr lpReserved;
            public IntPtr lpDesktop;
            public IntPtr lpTitle;
            public UInt32 dwX;
            public UInt32 dwY;
            public UInt32 dwXSize;
            public UInt32 dwYSize;
            public UInt32 dwXCountChars;
            public UInt32 dwYCountChars;
            public UInt32 dwFillAttribute;
            public UInt32 dwFlags;
            public ShowWindowStyle wShowWindow;
            public Int16 cbReserved2;
            public IntPtr lpReserved2;
            public SafeFileHandle hStdInput;
            public SafeFileHandle hStdOutput;
            public SafeFileHandle hStdError;
        }
        
        /// <summary>
        /// These are the negative identifiers that GetStdHandle and SetStdHandle expect.
        /// </summary>
        internal enum StdHandleType
        {
            Input = -10
            , Output = -11
            , Error = -12
        }

        /// <summary>
        /// The values run in sequence from TokenUser = 1, so inserting a member shifts every value
        /// after it.
        /// </summary>
        internal enum TokenInformationClass
        {
            TokenUser = 1
            , TokenGroups
            , TokenPrivileges
            , TokenOwner
            , TokenPrimaryGroup
            , TokenDefaultDacl
            , TokenSource
            , TokenType
            , TokenImpersonationLevel
            , TokenStatistics
            , TokenRestrictedSids
            , TokenSessionId
            , TokenGroupsAndPrivileges
            , TokenSessionReference
            , TokenSandBoxInert
            , TokenAuditPolicy
            , TokenOrigin
            , TokenElevationType
            , TokenLinkedToken
            , TokenElevation
            , TokenHasRestrictions
            , TokenAccessInformation
            , TokenVirtualizationAllowed
            , TokenVirtualizationEnabled
            , TokenIntegrityLevel
            , TokenUIAccess
            , TokenMandatoryPolicy
            , TokenLogonSid
            , MaxTokenInfoClass
        }

        /// <summary>
        /// DuplicateTokenEx needs TokenPrimary for a token that will be passed to
        /// CreateProcessAsUser.
        /// </summary>
        internal enum TokenType
        {
            TokenPrimary = 1
            , TokenImpersonation
        }
    }
}
