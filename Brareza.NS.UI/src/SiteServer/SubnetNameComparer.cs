using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;

namespace Brareza.NS.UI.SiteServer
{
	/// <summary>
	/// Compares two IP subnet names, similar in format to 192.168.100.0/24, that contain IP Addresses
	/// and bit counts.
	/// </summary>
	internal class SubnetNameComparer : IComparer<string>
	{
		public int Compare( string x, string y )
		{
			IPAddress xAddress, yAddress;
			int xMaskBits, yMaskBits;

			bool isXValid = ParseAddress( x, out xAddress, out xMaskBits );
			bool isYValid = ParseAddress( y, out yAddress, out yMaskBits );

			// One or in the other comparer aren't valid subnets,
			// compure based on the whole string.
			if ( !isXValid || !isYValid )
			{
				// Only one was not valid? Make it sort second.
				if ( isXValid != isYValid )
				{
					// A valid subnet sorts ahead of an invalid one. Two invalid names fall back to
					// plain string order.
					return isXValid ? -1 : 1;
				}
				else
				{
					return Comparer.Default.Compare( x, y );
				}

			}

			byte[] xBytes = xAddress.GetAddressBytes();
			byte[] yBytes = yAddress.GetAddressBytes();

			// Bit for bit compare the first byte in each subnet, then
			// the second, then the third and fourth.
			if ( xBytes.Length != yBytes.Length )
			{
				// We should never, ever get IPv6, but we'll
				// handle it anyway.
				return yBytes.Length - xBytes.Length;
			}
			for ( int i = 0; i < xBytes.Length; i++ )
			{
				int difference = xBytes[i] - yBytes[i];
				if ( difference != 0 ) return difference;
			}

			// If we got all the way down here, they're equivalent.
			// Order by the # of bits in the subnet.
			return xMaskBits - yMaskBits;
		}


		private bool ParseAddress( string value, out IPAddress address, out int maskBits )
		{
			string[] parts = value.Split( new char[] { '/' }, 2 );

			bool isAddressValid = IPAddress.TryParse( parts[0], out address );
			maskBits = 0;
			// Any integer is accepted as the mask, including negative values or values above 32.
			bool isMaskBitsValid = parts.Length > 1 && int.TryParse( parts[1], out maskBits );

			return isAddressValid && isMaskBitsValid;
		}
	}
}
