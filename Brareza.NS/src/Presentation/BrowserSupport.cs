using System;
using System.Web;

namespace Brareza.NS.Presentation
{
	/// <summary>
	/// How far a requesting browser supports the console's script-driven pages.
	/// </summary>
	public static class BrowserSupport
	{
		private const string StyleSheet = "/Brareza/brareza7.css";

		public static BrowserSupportLevel GetLevel( HttpBrowserCapabilities browser )
		{
			if ( browser == null )
				return BrowserSupportLevel.None;
			if ( browser.EcmaScriptVersion.Major >= 1 && browser.W3CDomVersion.Major >= 1 )
				return BrowserSupportLevel.Full;
			return BrowserSupportLevel.Downlevel;
		}

		/// <summary>
		/// The console's style sheet, or null for a browser with no support.
		/// </summary>
		public static string GetStyleSheet( HttpRequest request )
		{
			return GetLevel( request.Browser ) == BrowserSupportLevel.None ? null : StyleSheet;
		}
	}
}
