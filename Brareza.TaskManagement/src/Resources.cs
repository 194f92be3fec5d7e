/*
 * Static access to this assembly's localized strings through one resource manager created for the
 * Resources type. Lookups can escape the result for a given target. The JavaScript variant escapes
 * the plain string for use inside script.
 */
using System;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using Brareza.Common;
using Brareza.NS.Utilities;
using Brareza.DotNetLib.UI.Web;

namespace Brareza.TaskManagement
{
	[ Guid( "da247390-cff0-4dbb-bff5-b0576259eb0f" ) ]
	public sealed class Resources
	{
		static readonly BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager( typeof( Resources ) );

		/// <summary>
		/// These attributes mark the thin wrappers for inlining and for opting out of targeted
		/// patching.
		/// </summary>
		[ MethodImpl( MethodImplOptions.AggressiveInlining ), TargetedPatchingOptOut( "Performance critical" ) ]
		public static string GetString( string name )
		{
			return _rm.GetString( name );
		}

		[ MethodImpl( MethodImplOptions.AggressiveInlining ), TargetedPatchingOptOut( "Performance critical" ) ]
		public static string GetString( string name, EscapeFor escapeFor )
		{
			return _rm.GetString( name, escapeFor );
		}

		[ MethodImpl( MethodImplOptions.AggressiveInlining ), TargetedPatchingOptOut( "Performance critical" ) ]
		public static string GetJavascriptString( string name )
		{
			// Looks up the string without escaping first, then escapes it once for script, so it
			// is not escaped twice.
			return JavascriptHelper.EscapeScriptString( GetString( name ) );
		}

	}
}
