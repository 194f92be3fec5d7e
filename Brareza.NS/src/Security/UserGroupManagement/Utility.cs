/*
 * Helpers that build LDAP filter text: one turns a SID string into the escaped byte form used to
 * match objectSid, and the other escapes the filter's special characters in any value.
 */
using System.Security.Principal;
using System.Text;



namespace Brareza.NS.Security.UserGroupManagement
{

	//---------------------------------------
	public class Utility
	{

		//--------------------------------------------
		static public string ConvertSIDtoADBinary( string strSid )
		{
			SecurityIdentifier SID = new SecurityIdentifier( strSid );

			// Each byte becomes a backslash and two lowercase hex digits; e.g. bytes 01 05 give
			// "\01\05", three characters per byte.
			int SIDLength = SID.BinaryLength;

			byte[] binarySIDForm = new byte[SIDLength];
			SID.GetBinaryForm( binarySIDForm, 0 );
			string BinarySIDString = string.Empty;
			for ( int i = 0; i < SIDLength; i++ )
			{
				BinarySIDString += string.Format( "\\{0}", binarySIDForm[i].ToString( "x2" ) );
			}

			return BinarySIDString;
		}

		//--------------------------------------------
		static internal string EscapeLdapFilterValue( string strValue )
		{
			// Null and empty values are returned unchanged.
			if ( string.IsNullOrEmpty( strValue ) )
				return strValue;

			StringBuilder escaped = new StringBuilder();
			foreach ( char ch in strValue )
			{
				switch ( ch )
				{
					// Each special character becomes a backslash and its two-digit hex code, so it
					// matches literally; e.g. "(x)" becomes "\28x\29".
					case '\\':	escaped.Append( "\\5c" ); break;
					case '*':	escaped.Append( "\\2a" ); break;
					case '(':	escaped.Append( "\\28" ); break;
					case ')':	escaped.Append( "\\29" ); break;
					case '\0':	escaped.Append( "\\00" ); break;
					default:	escaped.Append( ch ); break;
				}
			}

			return escaped.ToString();
		}

	}
}
