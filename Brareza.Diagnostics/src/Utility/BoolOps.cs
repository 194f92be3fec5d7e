/*
 * Turns strings and objects into booleans with a caller-chosen fallback. Text that starts with a
 * digit is read as an integer, where nonzero means true. The words true/yes and false/no match
 * ignoring case, and null, empty or any other text gives the fallback.
 */
using System;

namespace Brareza.Diagnostics.Utility
{
	public static class BoolOps
	{
		public static bool Str2Bool( string s, bool d )
		{
			if ( string.IsNullOrEmpty( s ) )
				return d;
			if ( Char.IsDigit( s[ 0 ] ) )
				return IntOps.Str2Int( s, d ? 1 : 0 ) != 0;
			if ( string.Compare( s, bool.TrueString, StringComparison.CurrentCultureIgnoreCase ) == 0 || string.Compare( s, "yes", StringComparison.CurrentCultureIgnoreCase ) == 0 )
				return true;
			if ( string.Compare( s, bool.FalseString, StringComparison.CurrentCultureIgnoreCase ) == 0 || string.Compare( s, "no", StringComparison.CurrentCultureIgnoreCase ) == 0 )
				return false;
			return d;
		}

		public static bool Str2Bool( string s )
		{
			return Str2Bool( s, false );
		}

		public static bool ChooseBool( string a, bool b )
		{
			return Str2Bool( a, b );
		}

		public static bool Obj2Bool( object a, bool d )
		{
			if ( a == null )
				return d;
			if ( a is bool )
				return ( bool )a;
			if ( a is int )
				return ( int ) a != 0;
			// Types other than bool and int, a long for example, are handled through their text
			// form and the string rules above.
			return Str2Bool( StringOps.ToString( a ), d );
		}

		public static bool Obj2Bool( object o )
		{
			return Obj2Bool( o, false );
		}
	}
}
