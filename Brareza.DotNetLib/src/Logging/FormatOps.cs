using System;
using System.Security.Principal;
using System.Security.Cryptography;
using System.ServiceProcess;
using System.Windows.Forms;

namespace Brareza.DotNetLib.Logging
{
	internal static class FormatOps
	{
		public static readonly string[] LargeNumberNames = new string[] { string.Empty, "K", "M", "G", "T", "P" };

		public static readonly string[] SizeNames = new string[] { "B", "KB", "MB", "GB", "TB", "PB" };

		/// <summary>
		/// Divides by 1000 until the value is below 1000 and adds the matching suffix. For example,
		/// 1536000 at level 0 gives "1.5 M". The sign is dropped. NaN and infinity give an empty
		/// string.
		/// </summary>
		public static string FormatLargeNumber( double nValue, int nLevel )
		{
			if ( Double.IsNaN( nValue ) || Double.IsInfinity( nValue ) )
			{
				return string.Empty;
			}

			while ( true )
			{
				nValue = Math.Abs( nValue );

				if ( nValue < 1000 )
				{
					// Level 0 has no suffix, so the format leaves out the trailing space.
					string format = (nLevel > 0) ? "{0:F1} {1}" : "{0:F1}";
					return string.Format( format, nValue, LargeNumberNames[ nLevel ] );
				}

				nValue /= 1000;
				++nLevel;
			}			
		}

		/// <summary>
		/// Divides by 1024 per level. For example, 1536 at level 0 gives "1.50 KB", and 500 gives
		/// "500 B". The sign is dropped. NaN and infinity give an empty string.
		/// </summary>
		public static string FormatMemorySize( double nValue, int nLevel = 0 )
		{
			if ( Double.IsNaN( nValue ) || Double.IsInfinity( nValue ) )
			{
				return string.Empty;
			}

			while ( true )
			{
				nValue = Math.Abs( nValue );

				if ( nValue < 1024 )
				{
					// Bytes at level 0 are printed as they are, without a fixed number of
					// decimals.
					string format = (nLevel > 0) ? "{0:F02} {1}" : "{0} {1}";
					return string.Format( format, nValue, SizeNames[ nLevel ] );
				}

				nValue /= 1024;
				++nLevel;
			}
		}
	}
}
