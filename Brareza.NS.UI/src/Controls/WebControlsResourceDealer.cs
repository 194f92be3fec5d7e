using System;
using System.Reflection;


namespace Brareza.NS.UI.Controls
{
	/// <summary>
	/// Used to render script and stylesheets for the Brareza.WebControls namespace.
	/// </summary>
	[ObsoleteAttribute("This class will either be removed or made internal to the platform.", false)]
	public class WebControlsResourceDealer : Brareza.WebControls.ResourceDealer
	{
	    /// <summary>
	    /// Gets the executing assembly version without dots.
	    /// </summary>
	    internal static string AssemblyVersion
		{
			get
			{
				// The dots are dropped so the version fits in a query string, for example
				// 6.0.1234.0 becomes 6012340.
				return Assembly.GetExecutingAssembly().GetName().Version.ToString().Replace(".", "");
			}
		}

		/// <summary>
		/// Gets the BrarezaWebControl resource link for the NS.dll if
		/// Brareza.WebControls does not handle this type of resource.
		/// </summary>
		/// <param name="resource">Name of the resource.</param>
		/// <param name="directory">The directory.</param>
		/// <returns></returns>
		internal static string GetResourceLink(string resource, string directory) 
		{
			// The directory argument is ignored; every resource maps to the same includes folder.
			return "/Brareza/NS/includes/" + resource;
		}

		/// <summary>
		/// Gets the web controls resource link.
		/// </summary>
		/// <param name="resource">The resource.</param>
		/// <param name="directory">The directory.</param>
		/// <returns></returns>
		internal static string GetWebControlsResourceLink(string resource, string directory)
		{
			// The version in the URL changes with each assembly build, so browser caches fetch new
			// script after an upgrade.
			return "awc.axd?r=" + resource + "&d=" + directory + "&v=" + AssemblyVersion;
		}
	}
}
