/*
 * Declares Win32 P/Invoke signatures for logon, token, thread, window-station and desktop calls,
 * along with the constants and access-right enums used as their arguments. It holds no state and
 * no logic. Handles from these functions come back as raw IntPtr values, so the caller must
 * release each one with the matching close function. Functions declared with SetLastError let
 * callers read the failure code through Marshal.GetLastWin32Error.
 */
using System;
using System.Runtime.InteropServices;

namespace Brareza.Diagnostics.Support
{
	internal static class ImpersonationInterop 
	{
		/// <summary>
		/// Logon type for a network clear-text logon (8) and the default logon provider (0), as
		/// passed to LogonUser.
		/// </summary>
		public const int	Logon32LogonNetworkCleartext = 8;
		public const int	Logon32ProviderDefault = 0;

		/// <summary>
		/// Returns nonzero on success; CharSet.Unicode binds the wide-character entry point.
		/// </summary>
		[DllImport("Advapi32.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int LogonUser( 
			string username,
			string domain,
			string password,
			int logonType,
			int logonProvider,
			out IntPtr token );

		/// <summary>
		/// Ends impersonation on the calling thread, returning it to the process identity; nonzero
		/// means success.
		/// </summary>
		[DllImport("Advapi32.dll")]
		public static extern int RevertToSelf();

		/// <summary>
		/// Copies a token at the given impersonation level into duplicateTokenHandle, which must
		/// later be closed with CloseHandle.
		/// </summary>
		[DllImport("Advapi32.dll", SetLastError=true, CharSet=CharSet.Auto)]
		public static extern bool DuplicateToken(
			IntPtr existingTokenHandle,
			int securityImpersonationLevel,
			ref IntPtr duplicateTokenHandle);

		/// <summary>
		/// Releases kernel handles such as tokens from LogonUser; nonzero means success.
		/// </summary>
		[DllImport("Kernel32.dll", SetLastError=true, CharSet=CharSet.Auto)]
		public static extern int CloseHandle(
			IntPtr token );

		/// <summary>
		/// Desktop and window-station handles are released with these functions, not with
		/// CloseHandle.
		/// </summary>
		[DllImport("User32.dll",SetLastError=true, CharSet=CharSet.Auto)]
		public static extern bool	CloseDesktop(IntPtr token);

		[DllImport("User32.dll",SetLastError=true, CharSet=CharSet.Auto)]
		public static extern bool	CloseWindowStation(IntPtr token);

		/// <summary>
		/// Switches the process's window station; GetProcessWindowStation returns the current one
		/// so it can be restored afterwards.
		/// </summary>
		[DllImport("User32.dll",SetLastError=true, CharSet=CharSet.Auto)]
		public static extern bool	SetProcessWindowStation(IntPtr token);

		[DllImport("User32.dll",SetLastError=true, CharSet=CharSet.Auto)]
		public static extern IntPtr	GetProcessWindowStation();

		/// <summary>
		/// Returns IntPtr.Zero on failure; desiredAccess takes desktop values from AccessRights,
		/// OR-ed together.
		/// </summary>
		[DllImport("User32.dll",SetLastError=true, CharSet=CharSet.Auto)]
		public static extern IntPtr OpenDesktop(
			string		desktop,
			uint		flags,
			bool		inherit,
			uint		desiredAccess);

		[DllImport("User32.dll",SetLastError=true, CharSet=CharSet.Auto)]
		public static extern IntPtr OpenWindowStation(
			string		windowStation,
			bool		inherit,
			uint		desiredAccess);

		#region Additional rights support

		/// <summary>
		/// Sequential layout matches the native SECURITY_ATTRIBUTES structure. Length must hold the
		/// marshalled size of the structure.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public class SecurityAttributes 
		{
			public uint	Length;
			public IntPtr SecurityDescriptor;
			/// <summary>
			/// A bool field marshals as a 4-byte Win32 BOOL by default, matching the native layout.
			/// </summary>
			public bool InheritHandle;
		}

		/// <summary>
		/// Creates a primary or impersonation token, as chosen by tokenType, with the requested
		/// access rights.
		/// </summary>
		[DllImport("Advapi32.dll", SetLastError=true, CharSet=CharSet.Auto)]
		public static extern bool DuplicateTokenEx(
			IntPtr						existingToken,
			uint						desiredAccess,
			[MarshalAs(UnmanagedType.LPStruct)] 
		SecurityAttributes		tokenAttributes,
			int							impersonationLevel,
			int							tokenType,
			out IntPtr					newToken);

		/// <summary>
		/// openAsSelf true checks access against the process identity rather than the thread's
		/// impersonated identity.
		/// </summary>
		[DllImport("Advapi32.dll", SetLastError=true, CharSet=CharSet.Auto)]
		public static extern bool OpenThreadToken(
			IntPtr				threadHandle,
			uint				desiredAccess,
			bool				openAsSelf,
			out IntPtr			tokenHandle);

		[DllImport("Kernel32.dll", SetLastError=true, CharSet=CharSet.Auto)]
		public static extern IntPtr OpenThread(
			uint				desiredAccess,
			bool				inheritHandle,
			uint				threadID);

		/// <summary>
		/// Returns a pseudo-handle for the calling thread, which does not need to be closed.
		/// </summary>
		[DllImport("Kernel32.dll", SetLastError=true, CharSet=CharSet.Auto)]
		public static extern IntPtr GetCurrentThread();

		#endregion // Additional rights support

		#region Access rights

		/// <summary>
		/// Rights from several Win32 object families share one enum, so many members have the same
		/// value. For example, TokenAssignPrimary, ThreadTerminate, DesktopReadObjects and
		/// WindowStationEnumDesktops all equal 1, so use the member that fits the object being
		/// opened.
		/// </summary>
		public enum AccessRights : uint 
		{
			//
			// Token access rights
			//
			TokenAssignPrimary	= 0x00000001,
			TokenDuplicate		= 0x00000002,
			TokenImpersonate	= 0x00000004,
			TokenQuery			= 0x00000008,
			TokenQuerySource	= 0x00000010,
			TokenAdjustPrivileges = 0x00000020,
			TokenAdjustGroups	= 0x00000040,
			TokenAdjustDefault	= 0x00000080,
			TokenAdjustSessionID = 0x00000100,
			/// <summary>
			/// Standard (0x000F0000) OR-ed with all nine token bits (0x1FF).
			/// </summary>
			AllToken			= 0x000F01FF,

			//
			// Thread access rights
			//
			ThreadTerminate			= 0x00000001,
			ThreadSuspendResume		= 0x00000002,
			ThreadGetContext		= 0x00000008,
			ThreadSetContext		= 0x00000010,
			ThreadSetInformation	= 0x00000020,
			ThreadQueryInformation	= 0x00000040,
			ThreadSetThreadToken	= 0x00000080,
			ThreadImpersonate		= 0x00000100,
			ThreadDirectImpersonation = 0x00000200,
			/// <summary>
			/// Combines Standard, Synchronize (0x00100000) and the low bits 0x3FF.
			/// </summary>
			AllThread				= 0x001F03FF,
			//
			// Standard access rights
			//
			Standard			= 0x000F0000,
			/// <summary>
			/// Read, Write and Execute all equal ReadControl (0x00020000), so they grant the same
			/// right.
			/// </summary>
			Read				= 0x00020000,
			Write				= 0x00020000,
			Execute				= 0x00020000,
			Delete              = 0x00010000,
			ReadControl         = 0x00020000,
			WriteDac            = 0x00040000,
			WriteOwner          = 0x00080000,
			Synchronize         = 0x00100000,
			/// <summary>
			/// Covers the low 16 object-specific bits.
			/// </summary>
			AllSpecific			= 0x0000FFFF,

			//
			// Desktop access rights
			//
			DesktopReadObjects		= 0x00000001,
			DesktopCreateWindow		= 0x00000002,
			DesktopCreateMenu		= 0x00000004,
			DesktopHookControl		= 0x00000008,
			DesktopJournalRecord	= 0x00000010,
			DesktopJournalPlayback	= 0x00000020,
			DesktopEnumerate		= 0x00000040,
			DesktopWriteObjects		= 0x00000080,
			DesktopSwitchDesktop	= 0x00000100,
			/// <summary>
			/// Standard (0x000F0000) OR-ed with the nine desktop bits (0x1FF).
			/// </summary>
			AllDesktop				= 0x000F01FF,

			//
			// Window station access rights
			//
			WindowStationEnumDesktops	= 0x00000001,
			WindowStationReadAttributes	= 0x00000002,
			WindowStationAccessClipboard= 0x00000004,
			WindowStationCreatedDesktop	= 0x00000008,
			WindowStationWriteAttributes = 0x00000010,
			WindowStationAccessGlobalAtoms = 0x00000020,
			WindowStationExitWindows	= 0x00000040,
			WindowStationEnumerate		= 0x00000100,
			WindowStationReadScreen		= 0x00000200,
			/// <summary>
			/// 0x37F is 0x7F + 0x100 + 0x200, the nine window-station bits above; unlike
			/// AllDesktop, it includes no standard rights.
			/// </summary>
			AllWindowStation			= 0x0000037F,

		}

		/// <summary>
		/// Generic rights in the top four bits. Because the base type is int, 0x80000000 and
		/// 0x40000000 need unchecked casts and are negative.
		/// </summary>
		public enum AceMask : int 
		{
			GenericRead		= unchecked( (int) 0x80000000 ),
			GenericWrite	= unchecked( (int) 0x40000000 ),
			GenericExecute	= 0x20000000,
			GenericAll		= 0x10000000
		}

		#endregion // Access rights
	}
}
