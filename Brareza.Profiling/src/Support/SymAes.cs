using System.Security.Cryptography;

namespace Brareza.Profiling.Support
{
	/// <summary>
	/// AES from the system's certified (FIPS) provider; each call gives a new instance the caller disposes.
	/// </summary>
	public static class SymAes
	{
		public static Aes Get()
		{
			return new AesCryptoServiceProvider();
		}
	}
}
