/*
 * Loads the name-to-value string table for one class GUID and culture from a stored procedure,
 * with Loader filling the Hashtable row by row. Rows with a null column or an already-seen name
 * are skipped, and localised values get the optional mangling prefix and suffix. When a profiler
 * is active, the class, culture and entry count are attached to it.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using System.Globalization;
using System.Resources;

using Brareza.NS.DataAccessLayer;
using Brareza.Profiling.CodeProfiling;

namespace Brareza.NS.Utilities
{
	public class StaticStringsResourceReader : StringResourceReaderBase
	{
		private const string LogCategory = "StaticStringsResourceReader";
		
		public StaticStringsResourceReader( CultureInfo culture, Type type ) : base( culture, type ) { }

		//	returns hashtable strings[name] = value
		protected override Hashtable GetStrings()
		{
			using( CodeProfiler profiler = CodeProfiler.StartProfilingSubCategory( LogCategory, "GetStrings" ) )
			{
				var strings = DatabaseAbilities.ExecuteContainer( "exec spStaticStringGet @TypeGuid,@Culture",
				                                                  new Hashtable(), Loader,
				                                                  "@TypeGuid", ClassGuid,
				                                                  "@Culture", Culture.Name );
				if( profiler != null )
				{
					CodeProfiler.Attach( profiler, "class", ClassGuid );
					CodeProfiler.Attach( profiler, "culture", Culture );
					CodeProfiler.AttachCount( profiler, "count", strings );
				}
				return strings;
			}
		}

		//	called for each entry, so strings = (name, value)
		private void Loader( SqlDataReader reader, Hashtable stringTable )
		{
			// Either null column drops the row, since GetString would throw on DBNull.
			if( reader.IsDBNull( 0 ) || reader.IsDBNull( 1 ) ) return;

			var name = reader.GetString( 0 );

			// The first row for a name wins, which also keeps Hashtable.Add from throwing on a
			// duplicate key.
			if( stringTable.Contains( name ) ) return;

			var value = reader.GetString( 1 );
			// Names ending in the non-localised suffix, in any case, keep their raw value; a
			// prefix "[" and suffix "]" would turn "Save" into "[Save]".
			if( !name.EndsWith( NON_LOCALISED_SUFFIX, StringComparison.InvariantCultureIgnoreCase ) )
			{
				if( StringManglingPrefix != null )
					value = StringManglingPrefix + value;
				if( StringManglingSuffix != null )
					value = value + StringManglingSuffix;
			}

			stringTable.Add( name, value );
		}
	}
}
