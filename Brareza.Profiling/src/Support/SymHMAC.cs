using System.Security.Cryptography;

namespace Brareza.Profiling.Support
{
	/// <summary>
	/// HMAC-SHA256 keyed with the given key; each call gives a new instance the caller disposes.
	/// </summary>
	public static class SymHMAC
	{
		public static HMAC Get(byte[] key)
		{
			return new HMACSHA256(key);
		}
	}
}
