/*
 * Stores a six-byte hardware address, built from raw bytes or from twelve hex digits, and prints
 * it as upper-case hex pairs joined by dashes.
 */
using System;

namespace Brareza.DotNetLib.Sockets
{
	public class MACAddress
	{
		public byte[] AddressBytes
		{
			get
			{
				return m_address;
			}
			set
			{
				if( 6 != value.Length )
					throw new Exception( "A MAC address must be 6 bytes" );

				// The input is copied into the existing array, so later changes to the caller's
				// array leave this address alone; the getter, though, returns the internal array,
				// so writes through it change this address.
				System.Array.Copy( value, m_address, m_address.Length );
			}
		}

		private byte[] m_address = new byte[6];

		public MACAddress()
		{
		}

		public MACAddress( byte[] addressBytes )
		{
			if( 6 != addressBytes.Length )
				throw new Exception( "A MAC address must be 6 bytes." );

			System.Array.Copy( addressBytes, m_address, m_address.Length ); 
		}

		public MACAddress( string address )
		{
			// Remove the - and space separators.
			address = address.Replace( "-", "" );
			address = address.Replace( " ", "");

			// Example: "00-1A 2B-3C-4D-5E" becomes "001A2B3C4D5E", 12 characters, and passes; a
			// colon-separated form keeps its colons and fails here.
			if( 12 != address.Length )
				throw new Exception( "MAC Addresses must be a sequence of 6 hex pairs (12 hex chars total) separated by a - or a space" );

			for( int i=0; i < 6; i++ )
			{
				// Pair i covers characters 2i and 2i+1, so "1A" at i=1 gives byte 0x1A; a non-hex
				// pair makes the conversion throw.
				string hexValue = address.Substring( i*2, 2 );

				// Convert this string into a byte
				byte b = System.Convert.ToByte( hexValue, 16 );
				m_address[i] = b;
			}
		}

		public override string ToString()
		{
			return string.Format( "{0:X2}-{1:X2}-{2:X2}-{3:X2}-{4:X2}-{5:X2}",
				m_address[0], m_address[1], m_address[2], 
				m_address[3], m_address[4], m_address[5] );
		}
	}
}
