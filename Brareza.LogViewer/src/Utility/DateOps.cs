/*
 * Parses, converts and formats DateTime values, returning fallbacks instead of throwing on bad
 * text. It also truncates times and builds day-boundary strings for SQL.
 */
using System;
using System.Globalization;
using Brareza.Diagnostics.Utility;

namespace Brareza.LogViewer.Utility
{
	public static class DateOps
	{
		/// <summary>
		/// Parses with the current culture, and empty or unparsable text gives d. The one-argument
		/// overload falls back to local now, so Obj2Date gives MinValue for null but the current
		/// time for unparsable text.
		/// </summary>
		public static DateTime Str2Date( string s, DateTime d )
		{
			try
			{
				if ( StringOps.IsNotEmpty( s ) )
					return DateTime.Parse( s );
			}
			catch
			{
			}
			return d;
		}

		public static DateTime Obj2Date( object v )
		{
			if ( v != null )
			{
				if ( v is DateTime )
					return ( DateTime ) v;
				return Str2Date( StringOps.ToString( v ) );
			}
			return DateTime.MinValue;
		}

		public static DateTime Str2Date( string s )
		{
			return Str2Date( s, DateTime.Now );
		}

		public static DateTime Utc2Local( DateTime dt )
		{
			return dt.ToLocalTime();
		}

		public static DateTime Utc2Local( string s )
		{
			return Utc2Local( Str2Date( s ) );
		}

		public static DateTime Local2Utc( DateTime dt )
		{
			return dt.ToUniversalTime();
		}

		public static DateTime Local2Utc( string s )
		{
			return Local2Utc( Str2Date( s ) );
		}

		/// <summary>
		/// With bUtc the sortable "u" pattern, yyyy-MM-dd HH:mm:ssZ, is used and bUnZ strips the Z;
		/// the value itself is not converted to UTC first.
		/// </summary>
		public static string Date2Str( DateTime dt, bool bUtc, bool bUnZ )
		{
			if ( bUtc )
			{
				string d = dt.ToString( "u" );
				return bUnZ ? d.TrimEnd( 'Z' ) : d;
			}
			return dt.ToString();
		}

		public static string Date2Str( DateTime dt, bool bUtc )
		{
			return Date2Str( dt, bUtc, false );
		}

		public static string Date2Str( DateTime dt )
		{
			return Date2Str( dt, false );
		}

		public static string Date2Str( string s, bool bUtc, bool bUnZ )
		{
			return Date2Str( Str2Date( s ), bUtc, bUnZ );
		}

		public static string Date2Str( string s, bool bUtc )
		{
			return Date2Str( s, bUtc, false );
		}

		public static string Date2Str( string s )
		{
			return Date2Str( s, false );
		}

		/// <summary>
		/// Rounds down to a whole multiple of resolution ticks and keeps the Kind. With
		/// TicksPerSecond, 12:30:45.678 becomes 12:30:45.
		/// </summary>
		public static DateTime Truncate( this DateTime date, long resolution )
		{
			return new DateTime( date.Ticks - ( date.Ticks % resolution ), date.Kind );
		}

		public static DateTime TruncateMilliseconds( this DateTime date )
		{
			return Truncate( date, TimeSpan.TicksPerSecond );
		}
		public static DateTime TruncateSeconds( this DateTime date )
		{
			return Truncate( date, TimeSpan.TicksPerMinute );
		}

		public static string ToSql( this DateTime date )
		{
			// No fraction and no offset. The invariant culture keeps ':' as the time
			// separator.
			return date.ToString( "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture );
		}

		/// <summary>
		/// The day-boundary helpers build new values without a Kind, so the results are
		/// Unspecified.
		/// </summary>
		public static DateTime FirstSecondOf( this DateTime date )
		{
			return new DateTime( date.Year, date.Month, date.Day, 0, 0, 0 );
		}

		public static string ToSqlFirstSecondOf( this DateTime date )
		{
			return FirstSecondOf( date ).ToSql();
		}

		public static DateTime LastSecondOf( this DateTime date )
		{
			return new DateTime( date.Year, date.Month, date.Day, 23, 59, 59 );
		}

		public static string ToSqlLastSecondOf( this DateTime date )
		{
			return LastSecondOf( date ).ToSql();
		}
	}
}
