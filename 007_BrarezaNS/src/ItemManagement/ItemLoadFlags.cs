using System;

namespace Brareza.NS.ItemManagement
{
	/// <summary>
	/// Flags that mirror the load-option bits of EDelayedCoreActivity, shifted down into the low
	/// bits.
	/// </summary>
	[Flags]
	public enum ItemLoadFlags
	{
		/// <summary>
		/// Standard
		/// </summary>
		Default = 0,

		/// <summary>
		/// writable parameters if load is successfull
		/// </summary>
		Writeable = 0x01,

		/// <summary>
		/// will load item and ignore any class attributes (parameters in) so that target item won't be hidden or readonly or deletable
		/// </summary>
		IgnoreAttributes = 0x02,

		/// <summary>
		/// The call is authorized as per ignore security option
		/// </summary>
		IgnoreSecurity = 0x04,

		/// <summary>
		/// overrides both attributes and security of loaded target item, grouped
		/// </summary>
		WriteableIgnoreAll = (IgnoreAttributes | IgnoreSecurity | Writeable),

		/// <summary>
		/// Skips security failure on read access
		/// </summary>
		SkipSecurityFailures = 0x08,

		/// <summary>
		/// Ignore culture
		/// </summary>
		IgnoreCulture = 0x10,

		/// <summary>
		/// Item will return null if it is not available in cache
		/// </summary>
		OnlyIfCached = 0x20,

		None = Default,

		NoCache = 0x40,

		ConsiderIncomplete = 0x80,

		Shallow = 0x100,

		Save = 0x200,

		ReadOnly = 0x400,

		SuppressAutoDownload = 0x800,

		NoGetWritePermissions = 0x1000,

		All = 0x2000,

		Writable = Writeable,

		WriteAccess = Writeable,

		BypassSecurityManager = IgnoreSecurity,

		SecurityBypass = IgnoreSecurity,

		SkipSecurityCheck = IgnoreSecurity,

		SkipPermissionCheck = IgnoreSecurity,

		NonSecured = IgnoreSecurity,

		Uncached = NoCache
	}
}
