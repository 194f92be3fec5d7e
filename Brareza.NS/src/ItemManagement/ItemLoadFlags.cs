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

		NoCache = 0x40,
		ConsiderIncomplete = 0x80,
		Shallow = 0x100,
		Trash = 0x200,
		SuppressAutoDownload = 0x800,
		NoGetWritePermissions = 0x1000,
		Native = 0x4000,
		DataOnly = 0x8000,
		DelayLoad = 0x10000,
		Erase = 0x20000,
		LoadInstallState = 0x40000,
		LoadSecurity = 0x80000,
		LoadWithReadOnlyConnection = 0x100000,
		MustAlreadyExist = 0x200000,
		Overwrite = 0x400000,
		PreserveChanges = 0x800000,
		RecurseOnce = 0x1000000,
		Redirected = 0x2000000,
		SkipRelationships = 0x4000000,
		UpgradeLoad = 0x8000000,
		WaitIfPending = 0x10000000,
		WithReferences = 0x20000000,
		Filters = 0x40000000
	}
}
