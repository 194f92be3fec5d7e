using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Security;
using System.Threading;

using Brareza.DotNetLib.Logging;
using Microsoft.Win32;

namespace Alvovio.NSAgent
{
	/// <summary>
	/// Access to the Agent Storage API.
	/// </summary>
	/// <remarks>
	/// See TX. 22089 - Access Secure Data in the Brareza Agent for .NET 6.7, 7.0, 7.1.
	/// </remarks>
	internal class AgentStorage
	{
		/// <summary>
		/// GUID: 925796CE-BC4F-4386-B4EE-3B50A948C961
		/// 
		/// interface Version 3.0
		/// </summary>
		private const uint SECURE_STORAGE_INTERFACE_VER3 = 0xE52ED603;

		/// <summary>
		/// Dll with agent storage entry point
		/// </summary>
		private const string m_sAgentExtensionDll = @"BrireRenAgentExt.dll";

		//==================================================================================
		// API function pointers
		//==================================================================================
		private readonly fnFreeMemory m_pfnFreeMemory;
		private readonly fnReadItem m_pfnReadItem;
		private readonly fnWriteItem m_pfnWriteItem;
		private readonly fnDeleteItem m_pfnDeleteItem;
		private readonly fnCopyItem m_pfnCopyItem;
		private readonly fnEnumItems m_pfnEnumItems;
		private readonly fnGetEncryptionKey m_pfnGetEncryptionKey;
		private readonly fnDecryptData m_pfnDecryptData;
		private readonly fnEncryptData m_pfnEncryptData;
		private readonly fnInitializeExpirableContext m_pfnInitializeExpirableContext;
		private readonly fnInitializePersistentContext m_pfnInitializePersistentContext;
		private readonly fnReleaseContext m_pfnReleaseContext;
		private readonly fnDeleteStorage m_pfnDeleteStorage;
		private readonly fnGetInformation m_pfnGetInformation;
		private readonly fnSetInformation m_pfnSetInformation;

		/// <summary>
		/// Storage context handle
		/// </summary>
		private IntPtr _storageContext;

		/// <summary>
		/// Default storage instance
		/// </summary>
		private static AgentStorage _storage;

		/// <summary>
		/// Handle of the loaded storage dll
		/// </summary>
		private readonly IntPtr m_pStorageDll = IntPtr.Zero;

		///
		/// <summary>
		/// AgentStorage instantiated by lazy pattern.
		/// </summary>
		/// <returns>Returns a singleton AgentStorage object.</returns>
		///
		internal static AgentStorage DefaultStorage
		{
			get
			{
				// Unlocked fast path; it relies on _storage being assigned only after full
				// construction, as done below.
				if (_storage != null) return _storage;

				lock (typeof(AgentStorage))
				{
					// Checked again under the lock because another thread may have created the
					// instance between the first check and acquiring the lock.
					if (_storage != null) return _storage;

					var tmp = new AgentStorage(null, 0xC5B99983);
					// The barrier keeps the constructor's field writes from being reordered after
					// the publish of _storage, so a reader taking the unlocked fast path above
					// never sees a partly built instance.
					Thread.MemoryBarrier();
					_storage = tmp;

					return _storage;
				}
			}
		}

		/// <summary>
		/// Middle exchange structure
		/// </summary>
		internal struct DATA_BLOB
		{
			/// <value/>
			public uint cbData;
			/// <value/>
			public IntPtr pbData;
		};

		/// <summary>
		/// Interface version 3.0 description
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		internal struct AgentStorageInterface_V3
		{
			/// <value/>
			public UInt32 dwVersion;
			/// <value/>
			public IntPtr pfnFreeMemory;
			/// <value/>
			public IntPtr pfnReadItem;
			/// <value/>
			public IntPtr pfnWriteItem;
			/// <value/>
			public IntPtr pfnDeleteItem;
			/// <value/>
			public IntPtr pfnCopyItem;
			/// <value/>
			public IntPtr pfnEnumItems;
			/// <value/>
			public IntPtr pfnInitializeExpirableContext;
			/// <value/>
			public IntPtr pfnReleaseContext;
			/// <value/>
			public IntPtr pfnGetEncryptionKey;
			/// <value/>
			public IntPtr pfnEncryptData;
			/// <value/>
			public IntPtr pfnDecryptData;
			/// <value/>
			public IntPtr pfnDeleteStorage;
			/// <value/>
			public IntPtr pfnExtractItemsFromXML;			// no longer supported
			/// <value/>
			public IntPtr pfnHashData;						// no longer supported
			/// <value/>
			public IntPtr pfnHashFile;						// no longer supported
			/// <value/>
			public IntPtr pfnSignData;
			/// <value/>
			public IntPtr pfnSignFile;						// no longer supported
			/// <value/>
			public IntPtr pfnVerifyDataSignature;
			/// <value/>
			public IntPtr pfnVerifyFileSignature;			// no longer supported
			/// <value/>
			public IntPtr pfnGetInformation;
			/// <value/>
			public IntPtr pfnInitializePersistentContext;
			/// <value/>
			public IntPtr pfnPrimitivesPBKDF2DeriveKey;		// no longer supported
			/// <value/>
			public IntPtr pfnSetInformation;
			/// <value/>
			public IntPtr pfnInitializeStorage;				// no longer supported
			/// <value/>
			public IntPtr pfnEncodePublicKey;				// no longer supported
			/// <value/>
			public IntPtr pfnEncryptBlob;
			/// <value/>
			public IntPtr pfnDecryptBlob;
			/// <value/>
			public IntPtr pfnHashAndSignData;
			// --------------------
			// 3.2 specific version
			// --------------------
			/// <value/>
			public IntPtr pfnUnused1;
			/// <value/>
			public IntPtr pfnUnused2;
			/// <value/>
			public IntPtr pfnUnused3;
		};

		/// <summary>
		/// Agent storage initialization information
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		private struct AGENT_STORAGE_INIT_INFO
		{
			/// <value/>
			public UInt32 dwSize;
			// Size of this structure (pass sizeof(AGENT_STORAGE_INIT_INFO))
			/// <value/>
			public UInt32 dwFlags;
			// Combination of AGENT_STORAGE_INIT_FLAG_* flags; only AGENT_STORAGE_INIT_FLAG_IGNORE_INVALID_KEY
			//  and AGENT_STORAGE_INIT_FLAG_RECOVERY_MODE are supported for this call
			// Used on Win9x only
			/// <value/>
			public IntPtr pwszSecureAccountSID; // Account SID. Required on Win9x, ignored on WinNT
			/// <value/>
			public IntPtr pwszCommonGroupSID;	// Security group SID. Optional on Win9x, ignored on WinNT
			/// <value/>
			public IntPtr pwszAltEnginePath;	// Optional alternative path for the engine dll; 
			// pass NULL if engine dll is installed in a standard path
			/// <value/>
			public IntPtr pwszAltStoragePath;	// Optional: alternative path for the storage location
			/// <value/>
			public IntPtr pwszCorruptionTimer;	// Optional: used to store the time of any read issue that leads to 
			// the generation of a new encryption key
		}

		//==================================================================================
		// Delegates - API functions
		//==================================================================================
		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		private delegate UInt32 fnFreeMemory(
			ref DATA_BLOB stData
			);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		private delegate UInt32 fnReadItem(
			IntPtr hCtx,
			[MarshalAs(UnmanagedType.LPWStr)] string pwszItemPath,
			ref DATA_BLOB stData,
			UInt32 dwFlags
			);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		private delegate UInt32 fnWriteItem(
			IntPtr hCtx,
			[MarshalAs(UnmanagedType.LPWStr)] string pwszItemPath,
			ref DATA_BLOB stData,
			UInt32 dwFlags
			);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		private delegate UInt32 fnDeleteItem(
			IntPtr hCtx,
			[MarshalAs(UnmanagedType.LPWStr)] string pwszItemPath,
			UInt32 dwFlags
			);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		private delegate UInt32 fnCopyItem(
			IntPtr hCtx,
			[MarshalAs(UnmanagedType.LPWStr)] string pwszItemPathTo,
			[MarshalAs(UnmanagedType.LPWStr)] string pwszItemPathFrom,
			UInt32 dwFlags
			);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		private delegate UInt32 fnEnumItems(
			IntPtr hCtx,
			[MarshalAs(UnmanagedType.LPWStr)] string pwszItemPath,
			ref DATA_BLOB stItems,
			UInt32 dwFlags
			);


		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		private delegate UInt32 fnInitializeWrapper(
			ref AgentStorageInterface_V3 storageInterface
			);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		private delegate UInt32 fnInitializeExpirableContext(
			[MarshalAs(UnmanagedType.LPWStr)] string pwszStorageID,
			ref AGENT_STORAGE_INIT_INFO pInfo
			);


		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		private delegate UInt32 fnInitializePersistentContext(
			ref IntPtr hCtx,
			[MarshalAs(UnmanagedType.LPWStr)] string pwszStorageID,
			ref AGENT_STORAGE_INIT_INFO pInfo
			);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		private delegate UInt32	fnReleaseContext(IntPtr hCtx);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		private delegate UInt32 fnDeleteStorage(IntPtr hCtx);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		private delegate UInt32 fnGetEncryptionKey(
			IntPtr hCtx,
			ref DATA_BLOB vPublicKey,
			UInt32 dwFlags
			);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		private delegate UInt32 fnDecryptData(
			IntPtr hCtx,
			IntPtr pbyEncryptedData,
			UInt32 dwEncryptedDataSize,
			ref DATA_BLOB stDecryptedData,
			UInt32 dwFlags
			);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		private delegate UInt32 fnEncryptData(
			IntPtr hCtx,
			IntPtr pbyData,
			UInt32 dwEncryptedDataSize,
			ref DATA_BLOB stEncryptedData,
			UInt32 dwFlags,
			IntPtr pbyKey,							// doesn't not seem useful, done so just to conform to API
			UInt32 dwKeyLength
			);

		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		private delegate UInt32 fnGetInformation(
			IntPtr hCtx,
			UInt32 dwClass,
			ref DATA_BLOB stInfo,
			UInt32 dwFlags
			);


		[UnmanagedFunctionPointer(CallingConvention.StdCall)]
		private delegate UInt32 fnSetInformation(
			IntPtr hCtx,
			UInt32 dwClass,
			IntPtr pbyData,
			UInt32 dwSize,
			UInt32 dwFlags
			);

		//==================================================================================
		// Agent Storage constructor
		//==================================================================================

		/// <summary>
		/// Constructor, it does
		///  - Loads SSAPI library
		///  - Stores API function addresses
		///  - Initializes the crypto interface
		/// </summary>
		/// <param name="sCryptoDll">Full path to the crypto DLL</param>
		/// <param name="dwReserved">Reserved flags for interface initialization</param>
		public AgentStorage(string sCryptoDll, UInt32 dwReserved)
		{
			try
			{
				// With no explicit path the DLL is located from the agent's install directory in
				// the registry.
				if (String.IsNullOrEmpty(sCryptoDll))
				{
					RegistryKey regKey = Registry.LocalMachine.OpenSubKey(@"Software\\Brareza\\Brareza Agent");
					if (regKey != null)
					{
						sCryptoDll = (string)regKey.GetValue("InstallDir");

						// Ensures exactly one separator between the install directory and the DLL
						// file name.
						if (!sCryptoDll.EndsWith(@"\"))
							sCryptoDll += @"\";

						sCryptoDll += m_sAgentExtensionDll;
					}
				}

				if (String.IsNullOrEmpty(sCryptoDll))
					throw new ArgumentException("Invalid crypto dll path");

				m_pStorageDll = NativeMethods.LoadLibrary(sCryptoDll);
				if (IntPtr.Zero == m_pStorageDll)	//Can throw an exception if sCryptoDll is an invalid name
					throw new ArgumentException("Invalid crypto dll");

				// The initialization entry point is looked up by ordinal 100 rather than by name.
				IntPtr initWrapperAddr = NativeMethods.GetProcAddress(m_pStorageDll, 100);
				if (IntPtr.Zero == initWrapperAddr)
					throw new ArgumentException("Invalid crypto dll");

				fnInitializeWrapper InitializeWrapper = (fnInitializeWrapper)Marshal.GetDelegateForFunctionPointer(initWrapperAddr, typeof(fnInitializeWrapper));

				AgentStorageInterface_V3 stInit = new AgentStorageInterface_V3();
				// The version tells the native side which interface layout to fill in; the struct
				// must match that layout field for field.
				stInit.dwVersion = SECURE_STORAGE_INTERFACE_VER3;
				// On success the native call fills stInit with the function pointers captured
				// below.
				uint dwInitStatus = InitializeWrapper(ref stInit);
				if (dwInitStatus != 0)
					throw new System.Runtime.InteropServices.COMException("Failed to initialize crypto API. Error " + dwInitStatus, (int)dwInitStatus);

				//Capture API function pointers
				m_pfnFreeMemory = (fnFreeMemory)Marshal.GetDelegateForFunctionPointer(stInit.pfnFreeMemory, typeof(fnFreeMemory));
				m_pfnReadItem = (fnReadItem)Marshal.GetDelegateForFunctionPointer(stInit.pfnReadItem, typeof(fnReadItem));
				m_pfnWriteItem = (fnWriteItem)Marshal.GetDelegateForFunctionPointer(stInit.pfnWriteItem, typeof(fnWriteItem));
				m_pfnInitializeExpirableContext = (fnInitializeExpirableContext)Marshal.GetDelegateForFunctionPointer(stInit.pfnInitializeExpirableContext, typeof(fnInitializeExpirableContext));
				m_pfnInitializePersistentContext = (fnInitializePersistentContext)Marshal.GetDelegateForFunctionPointer(stInit.pfnInitializePersistentContext, typeof(fnInitializePersistentContext));
				m_pfnReleaseContext = (fnReleaseContext)Marshal.GetDelegateForFunctionPointer(stInit.pfnReleaseContext, typeof(fnReleaseContext));
				m_pfnDeleteStorage = (fnDeleteStorage)Marshal.GetDelegateForFunctionPointer(stInit.pfnDeleteStorage, typeof(fnDeleteStorage));
				m_pfnDeleteItem = (fnDeleteItem)Marshal.GetDelegateForFunctionPointer(stInit.pfnDeleteItem, typeof(fnDeleteItem));
				m_pfnCopyItem = (fnCopyItem)Marshal.GetDelegateForFunctionPointer(stInit.pfnCopyItem, typeof(fnCopyItem));
				m_pfnEnumItems = (fnEnumItems)Marshal.GetDelegateForFunctionPointer(stInit.pfnEnumItems, typeof(fnEnumItems));
				m_pfnGetEncryptionKey = (fnGetEncryptionKey)Marshal.GetDelegateForFunctionPointer(stInit.pfnGetEncryptionKey, typeof(fnGetEncryptionKey));
				m_pfnDecryptData = (fnDecryptData)Marshal.GetDelegateForFunctionPointer(stInit.pfnDecryptData, typeof(fnDecryptData));
				m_pfnEncryptData = (fnEncryptData)Marshal.GetDelegateForFunctionPointer(stInit.pfnEncryptData, typeof(fnEncryptData));
				m_pfnGetInformation = (fnGetInformation)Marshal.GetDelegateForFunctionPointer(stInit.pfnGetInformation, typeof(fnGetInformation));
				m_pfnSetInformation = (fnSetInformation)Marshal.GetDelegateForFunctionPointer(stInit.pfnSetInformation, typeof(fnSetInformation));

				// Called only after every delegate is assigned, since it prints them.
				ReportInitialized();
			}
			catch (Exception e)
			{
				// Logged here and then rethrown unchanged so callers still see the original
				// failure.
				ReportException(e, "Failed to initialize agent storage.");
				throw;
			}
		}

		/// <summary>
		/// Default destructor to free all acquired resources
		/// </summary>
		~AgentStorage()
		{
			// The library is freed only if it was loaded, and after the context is released so the
			// release function is still mapped.
			if (m_pStorageDll != IntPtr.Zero)
			{
				try
				{
					ReleaseContext();
				}
				finally
				{
					// In finally so the library is unloaded even if releasing the context throws.
					NativeMethods.FreeLibrary(m_pStorageDll);
				}
			}
		}

		//==================================================================================
		// PUBLIC INTERFACE
		//==================================================================================
		/// <summary>
		/// Method initialize storage context.
		/// </summary>
		/// <param name="pwszStorageId">Item path to storage location</param>
		/// <param name="pwszSecureAccountSid">Secure account SID string format</param>
		/// <param name="pwszCommonGroupSid">Realm
		///  	 If account SID ARE NOT passed (pavingGram.PwszSecureAccountSid == NULL),
		/// 	 the user's account SID is always used;
		/// 	 If BOTH account SID AND realm are passed (pavingGram.PwszSecureAccountSid != NULL &&
		/// 	 pavingGram.pwszCommonGroupSID != NULL):
		///  		- the key can only be accessed by the user when he has an account SID same to one
		///  		  specified and passes the registry group, defined by realm;
		/// 		- the key can also be accessed by the owner of the account backup password, if one was
		///  		  generated;
		/// 	 If account SID are passed, but the realm is not (pavingGram.PwszSecureAccountSid != NULL &&
		///  	 pavingGram.pwszCommonGroupSID == NULL), the key is stored in agent's LocalSystem storage,
		///  	 and can only be accessed by the NS infrastructure;
		/// </param>
		public void Initialize(string pwszStorageId, string pwszSecureAccountSid, string pwszCommonGroupSid)
		{
			// These checks only detect a failed constructor; they do not check that a context has
			// been initialized.
			if (m_pfnInitializeExpirableContext == null || m_pfnFreeMemory == null)
			{
				throw new ArgumentException("AgentStorage not initialized");
			}

			AGENT_STORAGE_INIT_INFO pavingGram = new AGENT_STORAGE_INIT_INFO();

			// Any context held from an earlier call is released first, so reinitializing never
			// leaves the previous native context open.
			ReleaseContext();

			try
			{
				// The native side uses dwSize to tell which layout of the structure it was given,
				// so it must match the marshalled size.
				pavingGram.dwSize = (uint)Marshal.SizeOf(typeof(AGENT_STORAGE_INIT_INFO));
				pavingGram.dwFlags = 0;
				// A null SID string yields IntPtr.Zero, which the native side takes as "not
				// passed", per the access rules in the summary.
				pavingGram.pwszSecureAccountSID = Marshal.StringToHGlobalUni(pwszSecureAccountSid);
				pavingGram.pwszCommonGroupSID = Marshal.StringToHGlobalUni(pwszCommonGroupSid);
				uint dwRetCode = m_pfnInitializeExpirableContext(pwszStorageId, ref pavingGram);
				if (0 != dwRetCode)
				{
					throw new System.Runtime.InteropServices.COMException("Storage initialization failed", (int)dwRetCode);
				}
			}
			finally
			{
				// The unmanaged SID copies are freed whether or not initialization succeeded.
				if (IntPtr.Zero != pavingGram.pwszSecureAccountSID)
					Marshal.FreeHGlobal(pavingGram.pwszSecureAccountSID);

				if (IntPtr.Zero != pavingGram.pwszCommonGroupSID)
					Marshal.FreeHGlobal(pavingGram.pwszCommonGroupSID);
			}
		}

		/// <summary>
		/// Method initialize storage context.
		/// 
		/// The context variable is stored in the object. Every 
		/// call accessing agent storage would reuse the same context.
		/// 
		///  - Target applications must call Initialize prior to any other API calls.
		///  - It's advisable to Release context as soon as it's not required.
		/// </summary>
		/// <param name="pwszStorageId">Item path to storage location</param>
		/// <param name="pwszSecureAccountSid">Secure account SID string format</param>
		/// <param name="pwszCommonGroupSid">Realm
		/// 		If account SID ARE NOT passed (pavingGram.PwszSecureAccountSid == NULL),
		/// 		the user's account SID is always used;
		/// 		If BOTH account SID AND realm are passed (pavingGram.PwszSecureAccountSid != NULL &&
		/// 		pavingGram.pwszCommonGroupSID != NULL):
		///  			- the key can only be accessed by the user when he has an account SID same to one
		///  			  specified and passes the registry group, defined by realm;
		/// 			- the key can also be accessed by the owner of the account backup password, if one was
		///  			  generated;
		/// 		If account SID are passed, but the realm is not (pavingGram.PwszSecureAccountSid != NULL &&
		///  		pavingGram.pwszCommonGroupSID == NULL), the key is stored in agent's LocalSystem storage,
		///  		and can only be accessed by the NS infrastructure;
		/// </param>
		public void InitializeContext(string pwszStorageId, string pwszSecureAccountSid, string pwszCommonGroupSid)
		{
			if (m_pfnInitializePersistentContext == null || m_pfnFreeMemory == null)
			{
				throw new ArgumentException("AgentStorage not initialized");
			}

			AGENT_STORAGE_INIT_INFO pavingGram = new AGENT_STORAGE_INIT_INFO();

			// Any context held from an earlier call is released first, because the native call
			// below overwrites _storageContext in place.
			ReleaseContext();

			try
			{
				pavingGram.dwSize = (uint)Marshal.SizeOf(typeof(AGENT_STORAGE_INIT_INFO));
				pavingGram.dwFlags = 0;
				pavingGram.pwszSecureAccountSID = Marshal.StringToHGlobalUni(pwszSecureAccountSid);
				pavingGram.pwszCommonGroupSID = Marshal.StringToHGlobalUni(pwszCommonGroupSid);
				// The native side writes the new context handle straight into _storageContext
				// through the ref parameter.
				uint dwRetCode = m_pfnInitializePersistentContext(ref _storageContext, pwszStorageId, ref pavingGram);
				if (0 != dwRetCode)
				{
					throw new System.Runtime.InteropServices.COMException("Storage initialization failed", (int)dwRetCode);
				}
			}
			finally
			{
				if (IntPtr.Zero != pavingGram.pwszSecureAccountSID)
					Marshal.FreeHGlobal(pavingGram.pwszSecureAccountSID);

				if (IntPtr.Zero != pavingGram.pwszCommonGroupSID)
					Marshal.FreeHGlobal(pavingGram.pwszCommonGroupSID);
			}
		}


		/// <summary>
		/// Function to release storage context.
		/// 
		/// This function release the existing context.
		/// </summary>
		public void ReleaseContext()
		{
			//NOTE:
			// Do not call SellarixLog while holding a lock. See SellarixLog.cs line #395 for details.
			if (m_pfnReleaseContext == null || _storageContext == IntPtr.Zero)
			{
				// Early exit without locking when there is nothing to release; repeated with the
				// lock held below.
				return;
			}

			uint dwRetCode;
			// Acquire lock withot calling SellarixLog
			lock (this)
			{
				// Rechecked under the lock because another thread may have released the context
				// after the first check.
				if (m_pfnReleaseContext == null || _storageContext == IntPtr.Zero)
				{
					return;
				}

				try
				{
					// The lock is taken without any logging call inside it, as the note above
					// requires.
					dwRetCode = m_pfnReleaseContext(_storageContext);
					if (0 != dwRetCode)
					{
						throw new System.Runtime.InteropServices.COMException("Release storage failure. Error " + dwRetCode, (int)dwRetCode);
					}
				}
				finally
				{
					// Cleared even when the native release fails, so the same handle is never
					// released twice.
					_storageContext = IntPtr.Zero;
				}
			} // lock
		}

		/// <summary>
		/// Function to delete agent storage.
		/// 
		/// This function deletes all storage data and releases context.
		/// DeleteStroage of default context doesn't release default context
		///in engine. There is currently no way to free this instance in this
		///lifetime.
		/// To use the storage further you can initialize it again.
		/// </summary>
		public void DeleteStorage()
		{
			//NOTE:
			// Do not call SellarixLog while holding a lock. See SellarixLog.cs line #395 for details.
			if (m_pfnDeleteStorage == null)
			{
				throw new ArgumentException("AgentStorage not initialized");
			}

			// Nothing to delete when no persistent context is held.
			if (_storageContext == IntPtr.Zero)
			{
				return;
			}

			uint dwRetCode;
			lock (this)
			{
				// Rechecked under the lock because another thread may have released or deleted the
				// context in between.
				if (_storageContext == IntPtr.Zero)
				{
					return;
				}

				try
				{
					// On success or failure the context is released afterwards so the handle is
					// not reused.
					dwRetCode = m_pfnDeleteStorage(_storageContext);
					if (0 != dwRetCode)
					{
						throw new System.Runtime.InteropServices.COMException(
							"Storage deletion failure. Error " + dwRetCode, (int)dwRetCode);
					}
				}
				finally
				{
					// since we releasing the default context in this object during this instance's life time
					//we should release the context variable after deletion of storage to prevent 
					//double release or acess to unused memory.
					ReleaseContext();
				}
			} // lock
		}

		/// <summary>
		/// Function to get item encryption key.
		/// </summary>
		/// <param name="flags">Flags</param>
		/// <returns>byte array of the encryption key</returns>
		public byte[] GetEncryptionKey(UInt32 flags)
		{
			// The key is read through whatever context is current, which may be IntPtr.Zero if
			// none was initialized.
			if (m_pfnGetEncryptionKey == null || m_pfnFreeMemory == null)
			{
				throw new ArgumentException("AgentStorage not initialized");
			}

			DATA_BLOB pavingGram = new DATA_BLOB();
			pavingGram.cbData = 0;
			pavingGram.pbData = IntPtr.Zero;

			uint dwRetCode = m_pfnGetEncryptionKey(_storageContext, ref pavingGram, flags);
			if (0 != dwRetCode)
			{
				throw new System.Runtime.InteropServices.COMException("Key reading failure. Error " + dwRetCode, (int)dwRetCode);
			}

			// The native buffer is copied into managed memory and then handed back to the library,
			// which owns it.
			byte[] vWrappedKey = new byte[pavingGram.cbData];
			Marshal.Copy(pavingGram.pbData, vWrappedKey, 0, (int)pavingGram.cbData);
			// Native memory must be released through the library's own free function, not the
			// managed allocator.
			m_pfnFreeMemory(ref pavingGram);

			return vWrappedKey;
		}

		/// <summary>
		/// Function to read item from current storage
		/// </summary>
		/// <param name="pwszItemPath">Item path. Could be an item name or path to it</param>
		/// <param name="flags">Flags. Not used at the moment</param>
		/// <returns>byte array with an item</returns>
		public byte[] ReadItem(string pwszItemPath, UInt32 flags)
		{
			if (m_pfnReadItem == null || m_pfnFreeMemory == null)
			{
				throw new ArgumentException("AgentStorage not initialized");
			}

			DATA_BLOB pavingGram = new DATA_BLOB();
			pavingGram.cbData = 0;
			pavingGram.pbData = IntPtr.Zero;

			uint dwRetCode = m_pfnReadItem(_storageContext, pwszItemPath, ref pavingGram, flags);
			if (0 != dwRetCode)
			{
				throw new System.Runtime.InteropServices.COMException("Read storage failure. Error " + dwRetCode, (int)dwRetCode);
			}

			// An empty item returns null rather than an empty array.
			if (pavingGram.cbData == 0 || pavingGram.pbData == IntPtr.Zero)
			{
				return null;
			}

			byte[] vContents = new byte[pavingGram.cbData];
			Marshal.Copy(pavingGram.pbData, vContents, 0, (int)pavingGram.cbData);
			m_pfnFreeMemory(ref pavingGram);

			return vContents;
		}

		/// <summary>
		/// Function to read number from Agent storage.
		/// </summary>
		/// <param name="pwszItemPath">Item path to read data from</param>
		/// <param name="flags">Flags</param>
		/// <returns>Returns read uint64 value</returns>
		public UInt64 ReadItemNum(string pwszItemPath, UInt32 flags)
		{
			// Expects an item of at least 8 bytes, as written by WriteItemNum; shorter or empty
			// items cause an exception.
			byte[] rawData = ReadItem(pwszItemPath, flags);
			// Stored numbers are always 8 bytes in machine byte order, as written by WriteItemNum.
			UInt64 data = BitConverter.ToUInt64(rawData, 0);	//little endian
			// The raw bytes are wiped after conversion so the value does not linger in the managed
			// array.
			Array.Clear(rawData, 0, rawData.Length);
			return data;
		}

		/// <summary>
		/// Function to read string from Agent storage.
		/// </summary>
		/// <param name="pwszItemPath">Item path to read data from</param>
		/// <param name="flags">Flags</param>
		/// <returns>Returns secure string value.</returns>
		public SecureString ReadItemStr(string pwszItemPath, UInt32 flags)
		{
			byte[] rawData = ReadItem(pwszItemPath, flags) ?? new byte[0];
			SecureString ss = new SecureString();

			// The item is read as UTF-16 text; an odd trailing byte is not a full char.
			char[] chars = System.Text.Encoding.Unicode.GetChars(rawData);
			try
			{
				foreach (char ch in chars)
					ss.AppendChar(ch);
			}
			finally
			{
				// Both temporary copies are wiped once the characters are inside the SecureString.
				Array.Clear(rawData, 0, rawData.Length);
				Array.Clear(chars, 0, chars.Length);
			}

			return ss;
		}

		/// <summary>
		/// Function to read Int16 from Agent storage.
		/// </summary>
		/// <param name="pwszItemPath">Item path to read data from</param>
		/// <param name="flags">Flags</param>
		/// <returns>Returns Int16 value.</returns>
		public Int16 ReadItemShort(string pwszItemPath, UInt32 flags)
		{
			// Truncates the stored 64-bit value to its low 16 bits; for example 0x10005 reads as
			// 5.
			return (Int16)ReadItemNum(pwszItemPath, flags);
		}

		/// <summary>
		/// Function to read int(Int32) from Agent storage.
		/// </summary>
		/// <param name="pwszItemPath">Item path to read data from</param>
		/// <param name="flags">Flags</param>
		/// <returns>Returns Int32 value.</returns>
		public int ReadItemInt(string pwszItemPath, UInt32 flags)
		{
			// Truncates the stored 64-bit value to its low 32 bits.
			return (int)ReadItemNum(pwszItemPath, flags);
		}

		/// <summary>
		/// Function to read bool from Agent storage.
		/// </summary>
		/// <param name="pwszItemPath">Item path to read data from</param>
		/// <param name="flags">Flags</param>
		/// <returns>Returns bool value.</returns>
		public bool ReadItemBool(string pwszItemPath, UInt32 flags)
		{
			// Any nonzero stored value reads as true.
			return ReadItemNum(pwszItemPath, flags) != 0;
		}

		/// <summary>
		/// Function to read double from Agent storage.
		/// </summary>
		/// <param name="pwszItemPath">Item path to read data from</param>
		/// <param name="flags">Flags</param>
		/// <returns></returns>
		public double ReadItemDouble(string pwszItemPath, UInt32 flags)
		{
			// The 8 stored bytes are the double's bits, as written by WriteItemNum.
			return BitConverter.Int64BitsToDouble((Int64)ReadItemNum(pwszItemPath, flags));
		}

		/// <summary>
		/// Function for writing item to agent storage.
		/// </summary>
		/// <param name="pwszItemPath">Item path</param>
		/// <param name="data">Array with data</param>
		/// <param name="flags">Flags</param>
		public void WriteItem(string pwszItemPath, byte[] data, UInt32 flags)
		{
			if (m_pfnWriteItem == null || m_pfnFreeMemory == null)
			{
				throw new ArgumentException("AgentStorage not initialized");
			}

			DATA_BLOB pavingGram = new DATA_BLOB();
			pavingGram.cbData = (uint)data.Length;
			pavingGram.pbData = IntPtr.Zero;
			// A zero-length item is passed with a null data pointer and no allocation.
			if (pavingGram.cbData > 0)
			{
				// The data is copied to unmanaged memory so the native call gets a stable pointer.
				pavingGram.pbData = Marshal.AllocHGlobal((int)pavingGram.cbData);
				Marshal.Copy(data, 0, pavingGram.pbData, (int)pavingGram.cbData);
			}

			try
			{
				uint dwRetCode = m_pfnWriteItem(_storageContext, pwszItemPath, ref pavingGram, flags);
				if (0 != dwRetCode)
				{
					throw new System.Runtime.InteropServices.COMException("Write storage failure. Error " + dwRetCode, (int)dwRetCode);
				}
			}
			finally
			{
				if (pavingGram.pbData != IntPtr.Zero)
				{
					// The unmanaged copy is zeroed before being freed so written contents do not
					// remain in released memory.
					NativeMethods.RtlFillMemory(pavingGram.pbData, pavingGram.cbData, 0);
					Marshal.FreeHGlobal(pavingGram.pbData);
				}
			}
		}

		/// <summary>
		/// Function to write number to the storage.
		/// </summary>
		/// <param name="pwszItemPath">Item path to write data to.</param>
		/// <param name="data">Data</param>
		/// <param name="flags">Flags</param>
		public void WriteItemNum(string pwszItemPath, UInt64 data, UInt32 flags)
		{
			// Every number is stored as 8 bytes, which is what ReadItemNum expects back.
			byte[] rawData = BitConverter.GetBytes(data);
			try
			{
				WriteItem(pwszItemPath, rawData, flags);
			}
			finally
			{
				Array.Clear(rawData, 0, rawData.Length);
			}
		}

		/// <summary>
		/// Function to write bool to the storage.
		/// </summary>
		/// <param name="pwszItemPath">Item path to write data to.</param>
		/// <param name="data">Data</param>
		/// <param name="flags">Flags</param>
		public void WriteItemNum(string pwszItemPath, bool data, UInt32 flags)
		{
			// Booleans are stored as 1 or 0.
			WriteItemNum(pwszItemPath, (UInt64)(data ? 1 : 0), flags);
		}

		/// <summary>
		/// Function to write int to the storage.
		/// </summary>
		/// <param name="pwszItemPath">Item path to write data to.</param>
		/// <param name="data">Data</param>
		/// <param name="flags">Flags</param>
		public void WriteItemNum(string pwszItemPath, int data, UInt32 flags)
		{
			// Negative values are sign-extended; -1 is stored as 0xFFFFFFFFFFFFFFFF and reads back
			// as -1 through ReadItemInt.
			WriteItemNum(pwszItemPath, (UInt64)data, flags);
		}

		/// <summary>
		/// Function to write Int16 to the storage.
		/// </summary>
		/// <param name="pwszItemPath">Item path to write data to.</param>
		/// <param name="data">Data</param>
		/// <param name="flags">Flags</param>
		public void WriteItemNum(string pwszItemPath, Int16 data, UInt32 flags)
		{
			WriteItemNum(pwszItemPath, (UInt64)data, flags);
		}

		/// <summary>
		/// Function to write double to the storage.
		/// </summary>
		/// <param name="pwszItemPath">Item path to write data to.</param>
		/// <param name="data">Data</param>
		/// <param name="flags">Flags</param>
		public void WriteItemNum(string pwszItemPath, double data, UInt32 flags)
		{
			// The double's bits are stored, so fraction and sign read back through ReadItemDouble.
			WriteItemNum(pwszItemPath, (UInt64)BitConverter.DoubleToInt64Bits(data), flags);
		}

		/// <summary>
		/// Function to delete item from agent storage
		/// </summary>
		/// <param name="pwszItemPath">Item path</param>
		/// <param name="flags">Flags</param>
		public void DeleteItem(string pwszItemPath, UInt32 flags)
		{
			if (m_pfnDeleteItem == null)
			{
				throw new ArgumentException("AgentStorage not initialized");
			}

			uint dwRetCode = m_pfnDeleteItem(_storageContext, pwszItemPath, flags);
			if (0 != dwRetCode)
			{
				// Unlike the other methods this throws a plain Exception without the native error
				// code as HResult.
				throw new Exception("DeleteItem failed. Error " + dwRetCode);
			}
		}

		/// <summary>
		/// Copies an item and all of its accompanying metadata and flags to another item
		/// location. The targeted item is overwritten.
		/// </summary>
		/// <param name="pwszItemPathTo">Target item path</param>
		/// <param name="pwszItemPathFrom">Source item path</param>
		/// <param name="flags">Flags</param>
		public void CopyItem(string pwszItemPathTo, string pwszItemPathFrom, UInt32 flags)
		{
			if (m_pfnCopyItem == null)
			{
				throw new ArgumentException("AgentStorage not initialized");
			}

			uint dwRetCode = m_pfnCopyItem(_storageContext, pwszItemPathTo, pwszItemPathFrom, flags);
			if (0 != dwRetCode)
			{
				throw new System.Runtime.InteropServices.COMException("CopyItem failed. Error " + dwRetCode, (int)dwRetCode);
			}
		}

		/// <summary>
		/// Enumerates items in the storage context directory. The returned list of items should
		/// not include hidden items, recovery keys or metadata.
		/// </summary>
		/// <param name="pwszItemPath">Item path</param>
		/// <param name="flags">Flags</param>
		/// <returns>Returns a list of string sepc as items</returns>
		public List<string> EnumItems(string pwszItemPath, UInt32 flags)
		{
			if (m_pfnEnumItems == null)
			{
				throw new ArgumentException("AgentStorage not initialized");
			}

			DATA_BLOB pavingGram = new DATA_BLOB();
			pavingGram.cbData = 0;
			pavingGram.pbData = IntPtr.Zero;

			uint dwRetCode = m_pfnEnumItems(_storageContext, pwszItemPath, ref pavingGram, flags);
			if (0 != dwRetCode)
			{
				throw new System.Runtime.InteropServices.COMException("Enumeration failure. Error " + dwRetCode, (int)dwRetCode);
			}

			if (pavingGram.cbData == 0 || pavingGram.pbData == IntPtr.Zero)
			{
				return null;
			}

			byte[] outputBlob = new byte[pavingGram.cbData];
			Marshal.Copy(pavingGram.pbData, outputBlob, 0, (int)pavingGram.cbData);
			m_pfnFreeMemory(ref pavingGram);

			// Redundant with the cbData check above but keeps the parsing below from running on an
			// empty buffer.
			if (outputBlob.Length == 0)
				return null;

			// Items come back as a sequence of null-terminated UTF-16 strings, so a pair of zero
			// bytes marks a possible terminator.
			byte[] needle = new byte[] { 0, 0 };
			IList<int> occurences = FindOccurences(outputBlob, needle);
			List<string> ret = new List<string>(occurences.Count);

			char[] tmp = System.Text.Encoding.Unicode.GetChars(outputBlob);
			int bsz = 0; //index of the starting point to copy characters from
			try
			{
				foreach (int i in occurences)
				{
					// Each occurrence index marks a null terminator, so the segment from bsz up to
					// it is one item name without the terminator.
					char[] buf = new char[i - bsz]; //size of the buffer to be filled
					Array.Copy(tmp, bsz, buf, 0, i - bsz); //fill the buffer
					// The next name starts one char after the terminator just consumed.
					bsz = i + 1; //update the starting point for copying characters

					try
					{
						ret.Add(new string(buf));
					}
					finally
					{
						Array.Clear(buf, 0, buf.Length);
					}
				}
			}
			finally
			{
				Array.Clear(tmp, 0, tmp.Length);
				Array.Clear(outputBlob, 0, outputBlob.Length);
			}

			return ret;
		}

		private static readonly IList<int> EmptyOccurences = new int[0];

		private static IList<int> FindOccurences(IList<byte> haystack, IList<byte> needle)
		{
			IList<int> ret = null;
			for (int i = 0; i < haystack.Count; i++)
			{
				if (needle[0] == haystack[i])
				{
					bool matches = true;
					int j = 0, k = i;
					for (; j < needle.Count; ++j, ++k)
					{
						if (!(k < haystack.Count && needle[j] == haystack[k]))
						{
							matches = false;
							break;
						}
					}

					if (matches)
					{
						if (ret == null)
						{
							ret = new List<int>(4);
						}

						// Converts the byte offset of a match into a char index of the terminating
						// null. A match at byte i covers bytes i and i+1, so (i - 1 + 2) / 2
						// rounds to the char holding those bytes; for "A\0B\0" as UTF-16 (41 00 00
						// 00 42 00 00 00) the first match is at byte 1, giving char index 1.
						ret.Add((i - 1 + needle.Count) / 2);
						// Skips past the matched bytes so overlapping zero pairs are not reported
						// twice; the loop's own increment then moves one further.
						i = k;
					}
				}
			}

			// A shared empty list is returned when nothing matched so callers can iterate without
			// a null check.
			return ret ?? EmptyOccurences;
		}

		/// <summary>
		/// Function to decrypt previously encrypted by EncryptData data
		/// </summary>
		/// <param name="encryptedData">Encrypted by DecryptData data</param>
		/// <param name="flags">Flags</param>
		/// <returns>Byte array with decrypted data</returns>
		public byte[] DecryptData(byte[] encryptedData, UInt32 flags)
		{
			// Empty input is rejected before any native call.
			if (encryptedData == null || encryptedData.Length == 0)
			{
				throw new ArgumentException("Invalid parameter encryptedData");
			}
			if (m_pfnDecryptData == null || m_pfnFreeMemory == null)
			{
				throw new ArgumentException("AgentStorage not initialized");
			}

			DATA_BLOB pavingGram = new DATA_BLOB();
			pavingGram.cbData = 0;
			pavingGram.pbData = IntPtr.Zero;

			// The array is pinned so the garbage collector cannot move it while the native code
			// reads it.
			GCHandle handle = GCHandle.Alloc(encryptedData, GCHandleType.Pinned);
			try
			{
				UInt32 dwRetCode = m_pfnDecryptData(
					_storageContext,
					handle.AddrOfPinnedObject(),
					(uint)encryptedData.Length, ref pavingGram,
					flags);
				if (0 != dwRetCode)
				{
					throw new System.Runtime.InteropServices.COMException("DecryptData failure. Error " + dwRetCode, (int)dwRetCode);
				}
			}
			finally
			{
				// Unpinned right after the call; the result lives in native memory owned by the
				// library.
				handle.Free();
			}

			// An empty result returns null rather than an empty array.
			if (pavingGram.cbData == 0 || pavingGram.pbData == IntPtr.Zero)
			{
				return null;
			}

			byte[] vDecryptedData = new byte[pavingGram.cbData];
			Marshal.Copy(pavingGram.pbData, vDecryptedData, 0, (int)pavingGram.cbData);
			m_pfnFreeMemory(ref pavingGram);

			return vDecryptedData;
		}

		/// <summary>
		/// Function to encrypt data with storage encryption key
		/// </summary>
		/// <param name="pbyData">Data</param>
		/// <param name="flags">Flags</param>
		/// <param name="pbyKey">Encryprion key. Not used in current implementation but 
		/// reserved for future use</param>
		/// <returns>Byte array with encrypted data</returns>
		public byte[] EncryptData(byte[] pbyData, UInt32 flags, byte[] pbyKey)
		{
			// Unlike DecryptData, an empty array is accepted here; only null is rejected.
			if (pbyData == null)
			{
				throw new ArgumentException("Invalid parameter pbyData");
			}
			if (m_pfnEncryptData == null || m_pfnFreeMemory == null)
			{
				throw new ArgumentException("AgentStorage not initialized");
			}

			DATA_BLOB pavingGram = new DATA_BLOB();
			pavingGram.cbData = 0;
			pavingGram.pbData = IntPtr.Zero;

			GCHandle handle = GCHandle.Alloc(pbyData, GCHandleType.Pinned);
			// A default handle reports IsAllocated as false, so the cleanup below frees it only
			// when a key was pinned.
			GCHandle keyHandle = new GCHandle();
			IntPtr pbKey = IntPtr.Zero;
			uint dwKeyLength = 0;
			// A key is passed only when non-empty; otherwise a null pointer with length zero goes
			// to the native call.
			if (pbyKey != null && pbyKey.Length > 0)
			{
				keyHandle = GCHandle.Alloc(pbyKey, GCHandleType.Pinned);
				pbKey = keyHandle.AddrOfPinnedObject();
				dwKeyLength = (uint)pbyKey.Length;
			}
			try
			{
				UInt32 dwRetCode = m_pfnEncryptData(
					_storageContext,
					handle.AddrOfPinnedObject(),
					(uint)pbyData.Length,
					ref pavingGram,
					flags,
					pbKey,
					dwKeyLength);
				if (0 != dwRetCode)
				{
					throw new System.Runtime.InteropServices.COMException("Encrypt data failure. Error " + dwRetCode, (int)dwRetCode);
				}
			}
			finally
			{
				handle.Free();
				if (keyHandle.IsAllocated)
				{
					keyHandle.Free();
				}
			}

			if (pavingGram.cbData == 0 || pavingGram.pbData == IntPtr.Zero)
			{
				return null;
			}

			byte[] vEncryptedData = new byte[pavingGram.cbData];
			Marshal.Copy(pavingGram.pbData, vEncryptedData, 0, (int)pavingGram.cbData);
			m_pfnFreeMemory(ref pavingGram);

			return vEncryptedData;
		}

		/// <summary>
		/// Function to set storage information
		/// </summary>
		/// <param name="dwClass">Class type. Should be one of AGENT_STORAGE_INFORMATION_CLASS_*</param>
		/// <param name="pbyData">Data</param>
		/// <param name="flags">Flags</param>
		public void SetInformation(UInt32 dwClass, byte[] pbyData, UInt32 flags)
		{
			if (pbyData == null)
			{
				throw new ArgumentException("Invalid parameter pbyData");
			}
			if (m_pfnSetInformation == null)
			{
				throw new ArgumentException("AgentStorage not initialized");
			}

			// The data stays pinned only for the duration of the native call.
			GCHandle handle = GCHandle.Alloc(pbyData, GCHandleType.Pinned);
			try
			{
				UInt32 dwRetCode = m_pfnSetInformation(
					_storageContext,
					dwClass,
					handle.AddrOfPinnedObject(),
					(uint)pbyData.Length,
					flags
					);
				if (0 != dwRetCode)
				{
					throw new System.Runtime.InteropServices.COMException("SetInformation failure. Error " + dwRetCode, (int)dwRetCode);
				}
			}
			finally
			{
				handle.Free();
			}
		}

		/// <summary>
		/// Convert secure string to plain string
		/// </summary>
		/// <param name="secureString">Secure string</param>
		/// <returns>Clear text string</returns>
		public static string ConvertToUnsecureString(SecureString secureString)
		{
			if (secureString == null)
				throw new ArgumentNullException("secureString");

			IntPtr unmanagedString = IntPtr.Zero;
			try
			{
				unmanagedString = Marshal.SecureStringToGlobalAllocUnicode(secureString);
				// Produces an ordinary managed string that cannot be wiped afterward.
				return Marshal.PtrToStringUni(unmanagedString);
			}
			finally
			{
				// The unmanaged copy is zeroed before freeing; with IntPtr.Zero, as after a failed
				// conversion, nothing is freed.
				Marshal.ZeroFreeGlobalAllocUnicode(unmanagedString);
			}
		}

		/// <summary>
		/// Sets RP in clear
		/// </summary>
		/// <param name="pby">Recovery password</param>
		public void SetRecoveryPassword(byte[] pby)
		{
			// The password bytes are passed as given, with flags 0.
			SetInformation((uint)SSAClasses.RecoveryClearPassword, pby, 0);
		}

		/// <summary>
		/// Some reporting functionality
		/// </summary>
		/// <param name="ex">Exception to report</param>
		/// <param name="message">Additional information</param>
		protected virtual void ReportException(Exception ex, string message)
		{
			SellarixLog.ReportException(ex, message);
		}

		/// <summary>
		/// Another reporting functionality
		/// </summary>
		protected virtual void ReportInitialized()
		{
			SellarixLog.ReportInformationalWithSource("AgentStorage", "Agent storage initialized.");

			// The detailed dump is written only when profiling is enabled, since it includes the
			// current user and a stack trace.
			if ((LogHelper.General > 0) && SellarixLog.IsProfile)
			{
				using (WindowsIdentity wi = WindowsIdentity.GetCurrent())
				{
					SellarixLog.ReportProfile("Agent storage initialization details:" +
						"\n current user = " + (wi != null ? wi.Name : "<unknown>") +
						"\n m_pfnFreeMemory = " + m_pfnFreeMemory +
						"\n m_pfnReadItem = " + m_pfnReadItem +
						"\n m_pfnWriteItem = " + m_pfnWriteItem +
						"\n m_pfnInitializeExpirableContext = " + m_pfnInitializeExpirableContext +
						"\n m_pfnInitializePersistentContext = " + m_pfnInitializePersistentContext +
						"\n m_pfnReleaseContext = " + m_pfnReleaseContext +
						"\n m_pfnDeleteStorage = " + m_pfnDeleteStorage +
						"\n m_pfnDeleteItem = " + m_pfnDeleteItem +
						"\n m_pfnCopyItem = " + m_pfnCopyItem +
						"\n m_pfnEnumItems = " + m_pfnEnumItems +
						"\n m_pfnGetEncryptionKey = " + m_pfnGetEncryptionKey +
						"\n m_pfnDecryptData = " + m_pfnDecryptData +
						"\n m_pfnEncryptData = " + m_pfnEncryptData +
						"\n m_pfnGetInformation = " + m_pfnGetInformation +
						"\n m_pfnSetInformation = " + m_pfnSetInformation +
						"\n *** Call Stack ***" +
						"\n" + Environment.StackTrace);
				}
			}
		}

	} // AgentStorage class
}
