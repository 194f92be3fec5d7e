using System;
using System.Text.RegularExpressions;
using System.IO;
using System.Xml;
using System.Web.UI;

namespace Brareza.WebControls
{
	/// <summary>
	/// Helper methods for filtering unsafe input and escaping XML text.
	/// </summary>
	public class WebControlUtilities
	{
		/// <summary>
		/// Filter any potentially unsafe input to prevent it from getting interpreted as HTML or SQL or some other language
		/// that might execute code on the browser or in various server systems unites the potentially unsafe characters with
		/// entities that will not be interpreted as code by any system.
		/// </summary>
		/// <param name="input">The original input string</param>
		/// <returns>The filtered string, preferable in the same format as the original string</returns>
		public static string FilterUnsafeInput( string input )
		{
			// Null is passed through. Otherwise a space is inserted after "<" before a letter,
			// "[", "!" or "/", between "&" and "#", and between "]]" and ">". So "<b>" becomes "<
			// b>", "&#60;" becomes "& #60;" and "]]>" becomes "]] >".
			if( input == null )
				return null;
			// This is a C# string so \ has to be escaped to \\
			// The regular expression checks for "<" followed by any letter a-z, A-Z, !, /
			return Regex.Replace( input, "(<)([[a-zA-Z!/])|(&)(#)|(]])(>)", "$1$3$5 $2$4$6" );
		}

		/// <summary>
		/// Filter unsafe input based according the the format specified.
		/// </summary>
		/// <param name="input">The original input string</param>
		/// <param name="format">The format that the input is in, controls what filtering will be done</param>
		/// <returns>The filtered string.</returns>
		public static string FilterUnsafeInput( string input, InputFormat format )
		{
			switch( format )
			{
				// Sql uses the same markup filter as Text. Quotes and other SQL characters pass
				// unchanged.
				case InputFormat.Text:
				case InputFormat.Sql:
					return FilterUnsafeInput( input );

				// These formats are returned exactly as given.
				case InputFormat.Unfiltered:
				case InputFormat.Password:
				case InputFormat.Xml:
					return input;

				case InputFormat.Numeric:
					return FilterUnsafeNumericInput( input );

				case InputFormat.Html:
					return FilterUnsafeHtmlInput( input );

				default:
					// Reached by values cast to InputFormat that are not among the listed members.
					throw new ArgumentOutOfRangeException("format", "format is set to unknown value " + format);
			}		

		}

		/// <summary>
		/// Filter any potentially unsafe numeric input to strip out non-numeric characters that might allow unwanted code to 
		/// execute on various servers.
		/// </summary>
		/// <param name="input">The input stream, like "-123-012e487:5"</param>
		/// <returns>The filtered string, like "-123-012e487?5"</returns>
		public static string FilterUnsafeNumericInput( string input )
		{
			if( input == null )
				return null;
			double junk;
			// TryParse uses the current culture. A parsable input is returned untouched, otherwise
			// each run of other characters collapses to one "?", so "12;;drop" becomes "12?".
			bool success = Double.TryParse( input, out junk );
			// If it is a double then allow it as is (even if "excessive" digits)
			if( success )
				return input;
			// It is not a double, replace runs of non-numeric characters with "?"
			return Regex.Replace( input, "[^-+0-9.,eE ]+", "?" );
		}

		/// <summary>
		/// Filter unsafe input for HTML, that is assume that the input will be sent back as HTML and strip out potential 
		/// JavaScript or other active content/links.
		/// </summary>
		/// <param name="input">The input HTML</param>
		/// <returns>The filtered HTML</returns>
		public static string FilterUnsafeHtmlInput( string input )
		{
			if( input == null )
				return null;

			// Opening and closing script, object, applet and embed tags get a space after "<", so
			// "<script>" becomes "< script>". A src or href value ending in "script:" gets a space
			// before it, so "href=\"javascript:" becomes "href=\"java script:".
			string filtered = input;
			
			// Remove script/object/etc tags
			filtered = Regex.Replace( filtered, "<(/?(script|object|applet|embed))", "< $1", RegexOptions.IgnoreCase );
			// Deal with src/href = "script:...."
			filtered = Regex.Replace( filtered, "([:\\s](href|src)\\s*=\\s*['\"]?[a-z]*)(script:)", "$1 $3", RegexOptions.IgnoreCase );
			// Deal with tags with "on..." script modifiers
			string prev;
			do
			{
				prev = filtered;
				// Each pass splits one "on" handler per tag, because the greedy match takes the
				// last one. '<img onerror=x onload=y>' needs two passes to become '<img on error=x
				// on load=y>'. The loop ends once a pass changes nothing, since "on " no longer
				// matches.
				filtered = Regex.Replace( filtered, "(<[a-z][^>]*[:\\s]on)([a-z]+\\s*=)", "$1 $2", RegexOptions.IgnoreCase );
			}
			while( prev != filtered );

			return filtered;
		}

		/// <summary>
		/// Method get unique control personalization key from control
		/// Brareza will use it to store preferences per user and sock mode
		/// </summary>
		/// <param name="ctrl"></param>
		/// <returns>key string</returns>
		public static string GetControlPersonalizationUniqueId( Control ctrl )
		{
			// A null control or a null UniqueID yields an empty string.
			if( ctrl != null && ctrl.UniqueID != null)
			{
				// For a container that does not override ToString, the suffix is its type name.
				// The same ID in different containers therefore gets different keys.
				if( ctrl.UniqueID != "__Page" && ctrl.NamingContainer != null )
				{
					// this is control in naming container so we need to
					// to append naming container control id
					// it will preserve per user control personalization
					// i.e. left control will have different html than
					// right control
					return ctrl.UniqueID + "_" + ctrl.NamingContainer.ToString();
				}
				else if( ctrl.UniqueID == "__Page" )
				{
					return ctrl.ToString();
				}
				else
				{
					// Every control that reaches this branch shares this one literal key.
					return "no id found";
				}
			}
			else
			{
				return String.Empty;
			}
		}

		/// <summary>
		/// This function takes a unicode (UTF-16) string and converts it into an escaped
		/// XML string.
		/// </summary>
		/// <param name="xml">The unicode string to convert.</param>
		/// <param name="escapeQuotes">
		/// Set to false to prevent double quotes from being escaped.  This ensures that the
		/// string can be used as XML/HTML Element text while not screwing up perfectly legal XML
		/// Attribute values that happen to have double-quotes in them.
		/// </param>
		/// <returns>The escaped string.</returns>
		public static string EscapeXmlText( string xml, bool escapeQuotes )
		{
			StringWriter sr = new StringWriter();
			XmlTextWriter wr = new XmlTextWriter(sr);

			// The XmlTextWriter can't write just a text fragment so write it to
			// a dummy element and strip out the result
			wr.WriteStartElement("a");
			// WriteString escapes "&", "<" and ">" but leaves double quotes alone in element text,
			// hence the escapeQuotes option.
			wr.WriteString(xml);
			wr.WriteEndElement();
			string tmp = sr.ToString();

			// The string returned will be of the form "<a>blah</a>" or "<a />"
			string ret;
			// Either "<a />" (5 chars) or "<a></a>" (7 chars) means no text was written, so both
			// give "". Otherwise the 3-char start tag and 4-char end tag are cut off:
			// "<a>x&amp;y</a>" has 14 chars, and Substring(3, 7) gives "x&amp;y".
			if( tmp.Length < 7 )
				ret = "";
			else
			{
				ret = tmp.Substring( 3, tmp.Length-7 );

				// Option to escape double quotes
				// Turn the quotes into &quot;
				if( escapeQuotes )
					ret = ret.Replace("\"", "&quot;");
			}
			
			return ret;
		}

		
	}
}
