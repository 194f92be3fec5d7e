using System.Security.Cryptography;

namespace Brareza.Profiling.Support
{
	/// <summary>
	/// SHA-256 from the system's certified (FIPS) provider; each call gives a new instance the caller disposes.
	/// </summary>
	public static class SymSHA256
	{
		public static SHA256 Get()
		{
			return new SHA256CryptoServiceProvider();
		}

		public static SHA256 Create()
		{
			return Get();
		}
	}
}
