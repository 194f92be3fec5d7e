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

		SuppressCloning = NoCache,

		NoModelSubItems = Shallow,

		Modify = Writeable,

		Writable = Writeable,

		WriteAccess = Writeable,

		BypassSecurityManager = IgnoreSecurity,

		SecurityBypass = IgnoreSecurity,

		SkipSecurityCheck = IgnoreSecurity,

		SkipPermissionCheck = IgnoreSecurity,

		NonSecured = IgnoreSecurity,

		Uncached = NoCache,

		WriteRequired = Writeable,

		WriteLock = Writeable,

		ForceLoad = NoCache,

		BypassCache = NoCache,

		Skeleton = Shallow,

		Fast = Shallow,

		Deep = Default,

		DefaultDB = Default,
		AllBaseLevelCompatible = Default,
		Base = Default,
		MissingElementException = Default,
		AutoReload = NoCache,
		SkipCacheAfter = NoCache,
		WriteableIfPossible = Writeable,
		Trash = Default,
		PeekNoDatabase = OnlyIfCached,
		Shared = Default,
		AutoDownload = Default,
		Native = 0x4000,
		WriteLockIgnoreSecurity = Writeable | IgnoreSecurity,
		CacheIfLoad = Default,
		Cached = Default,
		BuildRelationalData = Default,

		ByPassSecurity = IgnoreSecurity,
		NoAuthorization = IgnoreSecurity,
		Normal = Default,
		SkipCache = NoCache,
		Editable = Writeable,
		Minimal = Shallow,
		UseItemCache = Cached,
		DataOnly = 0x8000,
		DelayLoad = 0x10000,
		Erase = 0x20000,
		LoadInstallState = 0x40000,
		LoadSecurity = 0x80000,
		WithSecurity = LoadSecurity,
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
		Filters = 0x40000000,
		OverrideSecurity = IgnoreSecurity,
		SkipHistory = Default,
		MinLoadFlags = Default,
		IgnoreFlags = IgnoreAttributes | IgnoreSecurity,
		Branch = Default,
		Version = Default,
		Edit = Writeable,
		SkipResourceSecurityCheck = IgnoreSecurity,
		Immutable = ReadOnly,
		Header = Shallow,

		LoadDepth = Deep
	}
}
