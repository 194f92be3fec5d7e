/*
 * Holds one search or filter request: option flags, search text, a compiled Regex or parsed
 * filters, and a minimum severity. Value sets the query only while Text and Regex are both null,
 * so Reset or Restore has to clear the previous query before a new one takes effect. Backup and
 * Restore take and reapply snapshots of these settings. Version increases on Restore and on Reset
 * with newSearch, letting readers notice changes. IsApplicable tests one LogData entry against
 * whichever matcher was built.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace Brareza.LogViewer.Constructs
{
	[ DebuggerDisplay( "Severity: {Severity}, Options: {Options}" ) ]
	public class SearchReplaceParams
	{
		public ESearchReplaceOptions	Options;
		public string					Text;
		public int						Length;
		public Regex					Regex;
		public int						Severity;
		/// <summary>
		/// Volatile so other threads reading Version see the latest count without a lock.
		/// </summary>
		public volatile int				Version;
		public bool						IsTemporary;

		public bool IsCase
		{
			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			get { return ( Options & ESearchReplaceOptions.Case ) != 0; }
			set
			{
				if ( value )
					Options |= ESearchReplaceOptions.Case;
				else
					Options &= ~ESearchReplaceOptions.Case;
			}
		}

		public bool IsUp
		{
			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			get { return ( Options & ESearchReplaceOptions.Up ) != 0; }
			set
			{
				if ( value )
					Options |= ESearchReplaceOptions.Up;
				else
					Options &= ~ESearchReplaceOptions.Up;
			}
		}

		public bool IsRegex
		{
			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			get { return ( Options & ESearchReplaceOptions.Regex ) != 0; }
			set
			{
				if ( value )
					Options |= ESearchReplaceOptions.Regex;
				else
					Options &= ~ESearchReplaceOptions.Regex;
			}
		}

		public bool IsFilter
		{
			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			get { return ( Options & ESearchReplaceOptions.Filter ) != 0; }
			set
			{
				if ( value )
					Options |= ESearchReplaceOptions.Filter;
				else
					Options &= ~ESearchReplaceOptions.Filter;
			}
		}

		public bool IsEmpty
		{
			// Empty means default options, zero severity, no text and no filters; the Regex field
			// is not consulted.
			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			get { return Options == ESearchReplaceOptions.Default && Severity == 0 && Text == null && ( !( Filters.Count > 0 ) ); }
		}

		public StringComparison StringOptions
		{
			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			get { return ( IsCase ? StringComparison.CurrentCulture : StringComparison.CurrentCultureIgnoreCase ); }
		}

		public RegexOptions RegexOptions
		{
			// For example, IsUp with IsCase off gives Multiline, RightToLeft, IgnoreCase and
			// Compiled.
			[ MethodImpl( MethodImplOptions.AggressiveInlining ) ]
			get { return ( RegexOptions.Multiline | ( IsUp ? RegexOptions.RightToLeft : 0 ) | ( IsCase ? 0 : RegexOptions.IgnoreCase ) | RegexOptions.Compiled ); }
		}

		public readonly LogFilterPair Filters = new LogFilterPair( );

		public string Value
		{
			set
			{
				if ( Text == null && Regex == null )
				{
					Text	= value;
					// A null value gives a Length of 0.
					Length	= ( value ?? String.Empty ).Length;
					Regex	= null;
					Filters.Clear( );

					// Regex mode takes priority; a null value in regex mode falls through to
					// filter mode when IsFilter is also set.
					if ( IsRegex && value != null )
						Regex = new Regex( value, RegexOptions );
					else if ( IsFilter )
						Filters.SetFilter( LogFilter.String2FindFilters( value, IsCase ) );
				}
			}
		}

		/// <summary>
		/// Resets all options previously set to default options and resets temporary state
		/// </summary>
		public void Reset( bool newSearch, bool setTemporary = false )
		{
			if ( newSearch )
				Version++;

			// IsTemporary is only ever set here, never cleared; Restore is what clears it.
			Options		= ESearchReplaceOptions.Default;
			Text		= null;
			Regex		= null;

			Length = 0;
			Severity = 0;
			Filters.Clear( );

			if ( setTemporary )
				IsTemporary = true;
		}

		public SearchReplaceParams Backup( )
		{
			var re = new SearchReplaceParams
			{
				Options		= Options,
				Text		= Text,
				Regex		= Regex,
				Length		= Length,
				Severity	= Severity,
			};

			// The copy gets its own Filters instance filled from this one, while the Regex object
			// is shared; Version and IsTemporary are not copied.
			re.Filters.SetFilter( Filters );
			return re;
		}

		public void Restore( SearchReplaceParams re, bool clearTemporary = true )
		{
			Options		= re.Options;
			Text		= re.Text;
			Regex		= re.Regex;
			Length		= re.Length;
			Severity	= re.Severity;
			Filters.Clear( );
			Filters.SetFilter( re.Filters );

			if ( clearTemporary )
				IsTemporary = false;

			// Version always advances on Restore, whereas Reset advances it only when newSearch is
			// true.
			Version++;
		}

		public bool IsApplicable( LogData data )
		{
			if ( IsEmpty )
				return false;

			// Precedence is the compiled Regex, then the filters, then a plain substring test that
			// honours the case option.
			if ( IsRegex && Regex != null )
				return data.IsMatch( Regex );
			if ( Filters.Count > 0 )
				return Filters.IsApplicable( data );

			return ( Text != null && data.ContainsString( Text, IsCase, EComparisonMode.Around ) );
		}
	}
}
