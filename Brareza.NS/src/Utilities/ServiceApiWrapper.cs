/*
 * Declares the Windows Service Control Manager functions in Advapi32.dll, along with the
 * constants, enums and structs they take. A caller first opens a manager handle with
 * OpenSCManager. From that handle it opens or creates a service handle, and uses it to configure,
 * start, control, query or delete the service. Every handle is then released with
 * CloseServiceHandle. Because each import sets SetLastError, the failure cause can be read with
 * Marshal.GetLastWin32Error right after the call.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Text;

namespace Brareza.NS.Utilities
{
    [SuppressMessage("Microsoft.Design", "CA1060:MovePInvokesToNativeMethodsClass", Justification="Fixing this would be a breaking change.")]
	public static class ServiceApiWrapper
	{
		public const Int32 SERVICE_ERROR_IGNORE = 0; 
		/// <summary>
		/// Passed to ChangeServiceConfig as the type, start or error-control value, this keeps that
		/// setting unchanged.
		/// </summary>
		public const int ServiceNoChange = -1;
		public const int SERVICE_AUTO_START = 2;
		public const int SERVICE_WIN32_OWN_PROCESS = 16;
		public const int SERVICE_INTERACTIVE_PROCESS = 256;
		public const int SERVICE_CONTROL_STOP = 1;

		public const int ERROR_SERVICE_DOES_NOT_EXIST = -2147023836;
		public const int ERROR_SERVICE_MARKED_FOR_DELETE = -2147023824;
		/// <summary>
		/// The query functions report this when bufSize is too small and write the needed byte
		/// count to infoSize, so callers can allocate that size and call again.
		/// </summary>
		public const int ERROR_INSUFFICIENT_BUFFER = 0x7A;

		public const int SERVICE_CONTROL_STOPPING = 3;

		/// <summary>
		/// Info levels for the infoLevel argument of ChangeServiceConfig2 and QueryServiceConfig2,
		/// and they decide which struct the info pointer must address.
		/// </summary>
		public const int SERVICE_CONFIG_DELAYED_AUTO_START_INFO = 0x00000003;
		public const int SERVICE_CONFIG_DESCRIPTION = 0X00000001;
		public const int SERVICE_CONFIG_FAILURE_ACTIONS = 0X00000002;
		public const int SERVICE_CONFIG_FAILURE_ACTIONS_FLAG = 0X00000004;
		public const int SERVICE_CONFIG_PREFERRED_NODE = 0X00000009;
		public const int SERVICE_CONFIG_PRESHUTDOWN_INFO = 0X00000007;
		public const int SERVICE_CONFIG_REQUIRED_PRIVILEGES_INFO = 0x00000006;
		public const int SERVICE_CONFIG_SERVICE_SID_INFO = 0X00000005;
		public const int SERVICE_CONFIG_TRIGGER_INFO = 0x00000008;

        /// <summary>
        /// Info level for QueryServiceStatusEx that fills a SERVICE_STATUS_PROCESS.
        /// </summary>
        public const int SC_STATUS_PROCESS_INFO = 0; 

		/// <summary>
		/// AllAccess ORs the standard rights with all six specific bits: 0xF0000 | 0x3F = 0xF003F.
		/// </summary>
		public enum ServiceControlAccessRights
		{
			StandardRightsRequired = 0xF0000,
			Connect = 0x0001,
			CreateService = 0x0002,
			EnumerateService = 0x0004,
			Lock = 0x0008,
			QueryLockStatus = 0x0010,
			ModifyBootConfig = 0x0020,
			AllAccess = StandardRightsRequired | Connect | CreateService | EnumerateService | Lock | QueryLockStatus | ModifyBootConfig
		}

		/// <summary>
		/// Flags combine by OR: OwnProcess | InteractiveProcess = 0x110 = 272, the same as
		/// SERVICE_WIN32_OWN_PROCESS + SERVICE_INTERACTIVE_PROCESS.
		/// </summary>
		[Flags]
		public enum ServiceControlType
		{
			OwnProcess = 0x00000010,
			ShareProcess = 0x00000020,
			KernelDriver = 0x00000001,
			FileSystemDriver = 0x00000002,
			InteractiveProcess = 0x00000100,
		}

		/// <summary>
		/// Codes for the control argument of ControlService, cast to Int32.
		/// </summary>
		public enum ServiceControl
		{
			SERVICE_CONTROL_CONTINUE = 0x00000003,
			SERVICE_CONTROL_INTERROGATE = 0x00000004,
			SERVICE_CONTROL_PAUSE = 0x00000002,
			SERVICE_CONTROL_STOP = 0x00000001
		}

		/// <summary>
		/// Values compared with SERVICE_STATUS_PROCESS.dwCurrentState.
		/// </summary>
		public enum ServiceState
		{
			SERVICE_RUNNING = 0x00000004,
			SERVICE_STOPPED = 0x00000001,
		}

		/// <summary>
		/// Holds only a pointer to an unmanaged string, which the caller allocates and frees. The
		/// struct itself must be copied to unmanaged memory before its address is passed to
		/// ChangeServiceConfig2 with SERVICE_CONFIG_DESCRIPTION.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		public struct SERVICE_DESCRIPTION
		{
			public IntPtr lpDescription;

			public SERVICE_DESCRIPTION(IntPtr desc)
			{
				lpDescription = desc;
			}
		}

		/// <summary>
		/// Nine Int32 fields make 36 bytes, the minimum bufSize for QueryServiceStatusEx; the
		/// filled buffer is read back with Marshal.PtrToStructure.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		public struct SERVICE_STATUS_PROCESS
		{
			public Int32 dwServiceType;
			public Int32 dwCurrentState;
			public Int32 dwControlsAccepted;
			public Int32 dwWin32ExitCode;
			public Int32 dwServiceSpecificExitCode;
			public Int32 dwCheckPoint;
			public Int32 dwWaitHint;
			public Int32 dwProcessId;
			public Int32 dwServiceFlags;
		}

		/// <summary>
		/// Seven Int32 fields make 28 bytes; the fields are private, so this serves only as the
		/// buffer ControlService writes into.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		public struct SERVICE_STATUS 
		{
			Int32 dwServiceType;
			Int32 dwCurrentState;
			Int32 dwControlsAccepted;
			Int32 dwWin32ExitCode;
			Int32 dwServiceSpecificExitCode;
			Int32 dwCheckPoint;
			Int32 dwWaitHint;
		}

		/// <summary>
		/// A null machine name targets the local computer; returns IntPtr.Zero on failure.
		/// </summary>
		[DllImport("Advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern IntPtr OpenSCManager(String lpMachineName, String lpDatabaseName, ServiceControlAccessRights dwDesiredAccess);

		[DllImport("Advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern IntPtr OpenService(IntPtr hSCManager, String lpServiceName, ServiceControlAccessRights dwDesiredAccess);

		/// <summary>
		/// The returned lock must be released with UnlockServiceDatabase.
		/// </summary>
		[DllImport("Advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern IntPtr LockServiceDatabase(IntPtr hSCManager);

		[DllImport("Advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern bool UnlockServiceDatabase(IntPtr ScLock);

		/// <summary>
		/// Null strings leave the matching settings unchanged.
		/// </summary>
		[DllImport("Advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern bool ChangeServiceConfig(
			IntPtr hService,
			Int32 dwServiceType,
			Int32 dwStartType,
			Int32 dwErrorControl,
			String lpBinaryPathName,
			String lpLoadOrderGroup,
			IntPtr lpdwTagId,
			String lpDependencies,
			String lpServiceStartName,
			String lpPassword,
			String lpDisplayName);

		[DllImport("Advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern int CloseServiceHandle(IntPtr hSCObject);

		[DllImport("Advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern IntPtr CreateService(
				IntPtr hSCManager,
				String lpServiceName,
				String lpDisplayName,
				ServiceControlAccessRights dwDesiredAccess,
				Int32 dwServiceType,
				Int32 dwStartType,
				Int32 dwErrorControl, 
				String lpBinaryPathName,
				String lpLoadOrderGroup,
				IntPtr lpdwTagId,
				String lpDependencies,
				String lpServiceStartName,
				String lpPassword);

		/// <summary>
		/// The service is only marked for deletion and disappears once every open handle to it is
		/// closed.
		/// </summary>
		[DllImport("Advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern Int32 DeleteService(IntPtr hService);

		/// <summary>
		/// dwNumServiceArgs must equal the array length, or 0 with a null array.
		/// </summary>
		[DllImport("Advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern bool StartService(IntPtr hService, Int32 dwNumServiceArgs, String[] lpServiceArgVectors);

		/// <summary>
		/// displayNameLength is in characters: on input the builder capacity, on output the length
		/// written or needed.
		/// </summary>
		[DllImport("Advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern bool GetServiceDisplayName(
			IntPtr hSCM,
			String serviceName,
			[Out] System.Text.StringBuilder displayName, 
			ref Int32 displayNameLength);

		[DllImport("Advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern bool ChangeServiceConfig2(
			IntPtr hService,
			Int32 infoLevel,
			IntPtr info);

		/// <summary>
		/// Called once with a zero buffer to learn infoSize, then again with a buffer of that size.
		/// </summary>
		[DllImport("Advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern bool QueryServiceConfig2(
			IntPtr hService,
			Int32 infoLevel,
			IntPtr info,
			Int32 bufSize,
			out Int32 infoSize);

		[DllImport("Advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern bool ControlService(
			IntPtr hService,
			Int32 control,
			out SERVICE_STATUS serviceStatus);

		[DllImport("Advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern bool QueryServiceStatusEx(
			IntPtr hService,
			Int32 infoLevel,
			IntPtr info,
			Int32 bufSize,
			out Int32 infoSize);
	}
}
