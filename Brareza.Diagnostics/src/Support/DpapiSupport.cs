using System.Security.Cryptography;

namespace Brareza.Diagnostics.Support
{
	/// <summary>
	/// Protects data with the Windows data protection API for the machine or the current user.
	/// </summary>
	public static class DpapiSupport
	{
		public static byte[] Encrypt(DpapiStore store, byte[] data)
		{
			return ProtectedData.Protect(data, null, GetScope(store));
		}

		public static byte[] Decrypt(DpapiStore store, byte[] data)
		{
			return ProtectedData.Unprotect(data, null, GetScope(store));
		}

		private static DataProtectionScope GetScope(DpapiStore store)
		{
			return store == DpapiStore.MachineStore ? DataProtectionScope.LocalMachine : DataProtectionScope.CurrentUser;
		}
	}
}
