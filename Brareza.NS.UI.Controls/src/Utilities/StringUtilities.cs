using System;
using System.Web;
using System.Web.UI;
using System.IO;
using Microsoft.Win32;


namespace Brareza.NS.UI.Controls.Utilities
{
	public class StringUtilities
	{
		public static string GetFullyQualifiedURL(string strRelativeURL, Page ReferencePage)
		{
			//High Level Steps	
			//convert input url argument  
		//	and if success - return converted url immediatelly
			//if input was relative than necessary to get absolute url

			bool malformedUri = false;
			
			System.Uri uriTest = null;
			try
			{  uriTest = new System.Uri(strRelativeURL); }
			catch(System.UriFormatException)
			{ malformedUri = true; }

			if (!malformedUri)
			{
				// An input that already parses as an absolute URI is returned at once,
				// URL-decoded.
				return HttpUtility.UrlDecode(uriTest.AbsoluteUri);
			}

			//get base path from referencePage
			//'~Pages/PageName.aspx' should be converted into absolute 
			//http://.../<virtual directory>/DeskMgmnt/Pages/PageName.aspx
	    
			//get relative absolute URI from referenced page
			string urlString = ReferencePage.Request.Url.AbsolutePath;

			// Replaces the last segment of the current page's path with the relative URL, so
			// "Pages/B.aspx" from "/app/A.aspx" gives "/app/Pages/B.aspx"; a folder path ending in
			// a slash keeps that folder.
			urlString = urlString.Substring(0, urlString.LastIndexOf('/') + 1) + strRelativeURL;
		
			//insert host
			//returns just scheme and host name of referenced URL
			//<scheme>://<:host>:[:<port>]
			//example http://xyz:80
			string hostUrlString        = ReferencePage.Request.Url.GetLeftPart(UriPartial.Authority);
			hostUrlString += urlString;

			malformedUri = false;
			try
			{  uriTest = new System.Uri(hostUrlString); }
			catch(System.UriFormatException)
			{ malformedUri = true; }

			if (!malformedUri)
			{
				return HttpUtility.UrlDecode(uriTest.AbsoluteUri); 
			}

			// If the rebuilt address still fails to parse, it is returned as built and not
			// decoded.
			return hostUrlString;			
		}

		/// <summary>
		/// Tries to get a string value from the Request. It uses request.Form, request.QueryString, and finally request.Params
		/// </summary>
		/// <param name="Request"></param>
		/// <param name="strName"></param>
		/// <returns>
		/// null if the parameter was not found, otherwise a string value.
		/// </returns>
		public static string GetStringFromRequest(HttpRequest Request, string strName)
		{
			string strReturn = Request.Form[strName];
			// Empty values count as missing, so an empty form field lets the query string value
			// win.
			if(strReturn != null && strReturn != string.Empty)
			{
				return strReturn;
			}
			strReturn = Request.QueryString[strName];
			if(strReturn != null && strReturn != string.Empty)
			{
				return strReturn;
			}
			// Params also covers cookies and server variables after form and query string.
			strReturn = Request.Params[strName];
			if(strReturn != null && strReturn != string.Empty)
			{
				return strReturn;
			}
			return null;
		}
		/// <summary>
		/// Gets the directory name of the Notification Server bin directory. The directory is looked up in the Registry
		/// and is appended with the string InstallPath and then "\bin\"
		/// </summary>
		/// <returns>The path name that InstallPath in the registry is set to, appended with "bin\"</returns>
		public static string GetNSBinDirectory()
		{
			// Open up the NS key
			RegistryKey regNSKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Brareza\\eXpress\\Notification Server", false);
			// Throws NullReferenceException when the registry key is absent.
			string strInstallPath = (string)regNSKey.GetValue("InstallPath");
			strInstallPath = AppendTrailingSlash(strInstallPath, false);
			return strInstallPath + "bin\\";
		}

		/// <summary>
		/// Adds a trailing slash (backslash) unless a trailing slash already exists.
		/// </summary>
		/// <param name="strPath">Path to parse</param>
		/// <param name="bAltSeperator">If set to true, will add the trailing alternate directory character ('/')</param>
		/// <returns>Original string with trailing slash appended</returns>
		public static string AppendTrailingSlash(string strPath, bool bAltSeperator)
		{
			// chSep is the separator to end with and chNon the other one.
			char chSep = (bAltSeperator ? Path.AltDirectorySeparatorChar : Path.DirectorySeparatorChar);
			char chNon = (bAltSeperator ? Path.DirectorySeparatorChar : Path.AltDirectorySeparatorChar);
			if(strPath.EndsWith(chSep.ToString()))
			{
				return strPath;
			}
			else if(strPath.EndsWith(chNon.ToString()))
			{
				// Replaces every opposite separator in the path, not just the trailing one, e.g.
				// "a/b/" becomes "a\b\" when ending with a backslash.
				return strPath.Replace(chNon, chSep);
			}
			else
			{
				return strPath + chSep;
			}
		}

		/// <summary>
		/// Adds a trailing slash (backslash) unless a trailing slash already exists.
		/// </summary>
		/// <param name="strPath">Path to parse</param>
		/// <returns>Original string with trailing slash appended</returns>
		public static string AppendTrailingSlash(string strPath)
		{
			// A path containing a backslash is treated as a file path; any other, including one
			// with no separator, gets a forward slash.
			if(strPath.IndexOf(Path.DirectorySeparatorChar) != -1)
			{
				return AppendTrailingSlash(strPath, false);
			}
			else
			{
				return AppendTrailingSlash(strPath, true);
			}
		}
	}
}
