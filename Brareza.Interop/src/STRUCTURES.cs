/*
 * Declares constants, structs and enums used when calling native Windows APIs for security
 * accounts, privileges, processes, registry change notification, servers and shares. The structs
 * hold no logic. Their field order and MarshalAs widths define the native memory layout the
 * marshaller builds or reads, so reordering fields or changing a field type breaks that layout.
 * String fields marshal as UTF-16 pointers, either through LPWStr or through CharSet.Unicode.
 * Fields kept as IntPtr are left for callers to read by hand.
 */
using System;
using System.Runtime.InteropServices;

namespace Brareza.Interop
{
    public static class NativeConstants
    {
        /// <summary>
        /// Standard Windows path-length limit, in characters.
        /// </summary>
        public const int MAX_PATH = 260;
        /// <summary>
        /// Win32 error code 0x5B4, which is 1460 in decimal, for comparing against a returned error
        /// value.
        /// </summary>
        public const int ERROR_TIMEOUT = 0x5B4;
    }

	/// <summary>
	/// The two 16-bit counts come before the pointer, and sequential layout pads the pointer to its
	/// natural alignment. On 64-bit this gives 2 + 2 + 4 bytes of padding + 8 = 16 bytes. Buffer is
	/// marshalled as a pointer to a UTF-16 copy of the string.
	/// </summary>
	[Serializable]
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public struct LsaUnicodeString
	{
		[MarshalAs(UnmanagedType.U2)]
		public short Length;
		[MarshalAs(UnmanagedType.U2)]
		public short MaximumLength;
		[MarshalAs(UnmanagedType.LPWStr)]
		public string Buffer;
	}

	/// <summary>
	/// ByValArray embeds exactly six bytes inline, not a pointer, so bytes must hold six elements
	/// when the struct is marshalled to native memory.
	/// </summary>
	public struct SidIdentifierAuthority
    {
        [MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 6)]
        public byte[] bytes;
    }

	/// <summary>
	/// All four pointer fields are IntPtr, so a default instance marshals with null pointers and
	/// zero Length and Attributes.
	/// </summary>
	[Serializable()]
	public struct LsaObjectAttributes
	{
		[MarshalAs(UnmanagedType.U4)]
		public Int32 Length;
		public IntPtr RootDirectory;
		public IntPtr ObjectName;
		[MarshalAs(UnmanagedType.U4)]
		public Int32 Attributes;
		public IntPtr SecurityDescriptor;
		public IntPtr SecurityQualityOfService;
	}
	
	/// <summary>
	/// Domains is a raw pointer, and Entries is the count a caller has to use when stepping through
	/// what it points at.
	/// </summary>
	[Serializable()]
	public struct LsaReferencedDomainList
	{
		[MarshalAs(UnmanagedType.U4)]
		public Int32 Entries;
		public IntPtr Domains;
	}

	/// <summary>
	/// RelativeId is marshalled unsigned while DomainIndex is signed, so DomainIndex can carry a
	/// negative value.
	/// </summary>
	[Serializable()]
	public struct LsaTranslatedSid
	{
		public SidNameUse Use;
		[MarshalAs(UnmanagedType.U4)]
		public Int32 RelativeId;
		[MarshalAs(UnmanagedType.I4)]
		public Int32 DomainIndex;
	}

	[Serializable()]
	public struct LsaTrustInformation
	{
		public LsaUnicodeString Name;
		public IntPtr Sid;
	}

	/// <summary>
	/// Unlike LsaTranslatedSid, the SID comes as a pointer, not as a relative id.
	/// </summary>
	[Serializable()]
	public struct LsaTranslatedSid2
	{
	    public SidNameUse Use;
	    public IntPtr Sid;
	    [MarshalAs(UnmanagedType.I4)]
	    public int DomainIndex;
	    [MarshalAs(UnmanagedType.U4)]
	    public int Flags;
	};

	/// <summary>
	/// Members have no explicit values, so each equals its position: SeInteractiveLogonRight is 0
	/// and SeDenyRemoteInteractiveLogonRight is 9. Inserting a member renumbers everything after
	/// it.
	/// </summary>
	[Serializable()]
	public enum LsaPrivilege
	{
		SeInteractiveLogonRight,
		SeNetworkLogonRight,
		SeBatchLogonRight,
		SeServiceLogonRight,
		SeDenyInteractiveLogonRight,
		SeDenyNetworkLogonRight,
		SeDenyBatchLogonRight,
		SeDenyServiceLogonRight,
        SeRemoteInteractiveLogonRight,
        SeDenyRemoteInteractiveLogonRight
	}

	/// <summary>
	/// Values are positional here too: SeCreateTokenPrivilege is 0 and SeCreateGlobalPrivilege is
	/// 29.
	/// </summary>
	[Serializable()]
	public enum NTPrivilege
	{
		SeCreateTokenPrivilege,
		SeAssignPrimaryTokenPrivilege,
		SeLockMemoryPrivilege,
		SeIncreaseQuotaPrivilege,
		SeUnsolicitedInputPrivilege,
		SeMachineAccountPrivilege,
		SeTcbPrivilege,
		SeSecurityPrivilege,
		SeTakeOwnershipPrivilege,
		SeLoadDriverPrivilege,
		SeSystemProfilePrivilege,
		SeSystemtimePrivilege,
		SeProfileSingleProcessPrivilege,
		SeIncreaseBasePriorityPrivilege,
		SeCreatePagefilePrivilege,
		SeCreatePermanentPrivilege,
		SeBackupPrivilege,
		SeRestorePrivilege,
		SeShutdownPrivilege,
		SeDebugPrivilege,
		SeAuditPrivilege,
		SeSystemEnvironmentPrivilege,
		SeChangeNotifyPrivilege,
		SeRemoteShutdownPrivilege,
		SeUndockPrivilege,
		SeSyncAgentPrivilege,
		SeEnableDelegationPrivilege,
		SeManageVolumePrivilege,
		SeImpersonatePrivilege,
		SeCreateGlobalPrivilege,
	}

	[Serializable()]
	[Flags()]
	public enum PrivileteAttributes
	{
		EnabledByDefault = 1,
		Enabled = 2,
		Removed = 4,
		/// <summary>
		/// 0x80000000 does not fit in Int32, so unchecked reinterprets it as int.MinValue. Flags
		/// combine by OR; for example, EnabledByDefault | Enabled is 3.
		/// </summary>
		UsedForAccess = unchecked((Int32)0x80000000)
	}

	/// <summary>
	/// lowPart is marshalled unsigned but stored in an Int32, so a low part above int.MaxValue
	/// reads as negative in C#.
	/// </summary>
	[Serializable()]
	public struct Luid
	{
		[MarshalAs(UnmanagedType.U4)]
		public Int32 lowPart;
		[MarshalAs(UnmanagedType.I4)]
		public Int32 highPart;
	}

	[Serializable()]
	public struct LuidAndAttributes
	{
		public Luid luid;
		/// <summary>
		/// The enum is marshalled as a 32-bit unsigned value, which keeps UsedForAccess's top bit
		/// intact.
		/// </summary>
		[MarshalAs(UnmanagedType.U4)]
		public PrivileteAttributes attributes;
	}

    /// <summary>
    /// Every field is unsigned natively but signed in C#, so a set top bit in days or months reads
    /// as a negative number.
    /// </summary>
    public struct MonthlyDate
    {
        [MarshalAs(UnmanagedType.U4)]
        public Int32 days;
        [MarshalAs(UnmanagedType.U2)]
        public short months;
    }

    public struct MonthlyDow
    {
        [MarshalAs(UnmanagedType.U2)]
        public short whichWeek;
        [MarshalAs(UnmanagedType.U2)]
        public short daysOfTheWeek;
        [MarshalAs(UnmanagedType.U2)]
        public short months;
    }

    public struct SECURITY_ATTRIBUTES
    {
        public int nLength;
        public IntPtr lpSecurityDescriptor;
        /// <summary>
        /// By default a bool field marshals as a 4-byte value, not one byte.
        /// </summary>
        public bool bInheritHandle;
    }

    public struct PROCESS_INFORMATION
    {
        public IntPtr hProcess;
        public IntPtr hThread;
        public int dwProcessID;
        public int dwThreadID;
    }

    /// <summary>
    /// Flags combine by OR; for example, RegNotifyChangeName | RegNotifyChangeLastSet is 5.
    /// </summary>
    [Flags(), Serializable()]
    public enum RegistryChangeNotifyFilters
    {
        RegNotifyChangeName = 1,
        RegNotifyChangeAttributes = 2,
        RegNotifyChangeLastSet = 4,
        RegNotifyChangeSecurity = 8
    }

    /// <summary>
    /// Values are positional, from 0 for SecurityAnonymous to 3 for SecurityDelegation, so member
    /// order must not change.
    /// </summary>
    public enum SECURITY_IMPERSONATION_LEVEL
    {
        SecurityAnonymous,
        SecurityIdentification,
        SecurityImpersonation,
        SecurityDelegation
    }

    /// <summary>
    /// With no StructLayout attribute the struct's charset is Ansi, so the explicit LPWStr on each
    /// string field is what makes them UTF-16 pointers.
    /// </summary>
    public struct SERVER_INFO_101
    {
        public int sv101_platform_id;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string sv101_name;
        public int sv101_version_major;
        public int sv101_version_minor;
        public int sv101_type;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string sv101_comment;
    }

    public struct NET_DISPLAY_MACHINE
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string usri2_name;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string usri2_comment;
        public int usri2_flags;
        public int usri2_user_id;
        public int usri2_next_index;
    }

	/// <summary>
	/// CharSet.Unicode makes the plain string fields marshal as UTF-16 pointers without per-field
	/// attributes. SecurityDescriptor stays a raw pointer.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
	public struct ShareInfo502
	{
		public String NetName;
		[MarshalAs(UnmanagedType.U4)]
		public Int32 Type;
		public String Remark; 
		[MarshalAs(UnmanagedType.U4)]
		public Int32 Permissions; 
		[MarshalAs(UnmanagedType.U4)]
		public Int32 MaxUses; 
		[MarshalAs(UnmanagedType.U4)]
		public Int32 CurrentUses; 
		public string Path; 
		public string Passwd; 
		[MarshalAs(UnmanagedType.U4)]
		public Int32 Reserved; 
		public IntPtr SecurityDescriptor; 
	}
}
