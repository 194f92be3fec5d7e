using System;
using System.Web.UI;
using System.Web;

namespace Brareza.NS.UI.Controls
{
	/// <summary>
	/// Helper to keep track of Page Guid's.
	/// </summary>
	public class PageGuidHelper
	{
		private Page m_page;

		public PageGuidHelper( Page page )
		{
			m_page = page;
		}

		/// <summary>
		/// Helper Guid constant for ASP.Net Page Guid's
		/// </summary>
		public static readonly string BrarezaPageGuid = "BRAREZA_PAGE_GUID";

		/// <summary>
		/// Retrieve the Page guid for the associated page property
		/// </summary>
		public Guid PageGuid
		{
			get
			{
				// Throws if the page ID is null, empty or not GUID-shaped, so LoadGuid must run
				// before this is read.
				return new Guid( m_page.ID );
			}
		}

		/// <summary>
		/// Restores the page's generated ID from the hidden field posted back with the form.
		/// A new GUID is generated when the page is created and maintained throughout the postbacks of the page
		/// </summary>
		public void LoadGuid()
		{
			if( m_page.Request.Form[ BrarezaPageGuid ] != null )
			{
				// Parsing and reformatting means a posted value that is not a GUID throws here
				// instead of becoming the page ID.
				m_page.ID = new Guid( m_page.Request.Form[ BrarezaPageGuid ] ).ToString();
			}
			else
			{
				//We don't need to worry about checking if it's null, since the first block covers that
				if( m_page.ID == null || m_page.ID.Length == 0 )
				{
					// Only assigned when no ID exists yet, so an ID set in markup or earlier in
					// the request is kept.
					m_page.ID = Guid.NewGuid().ToString();
				}
			}
		}

		/// <summary>
		/// Stores the page's ID in a hidden field and registers the client-side function that reads it
		/// </summary>
		public void SaveGuid()
		{
			// The script block is registered before the hidden field; the check on the fixed key
			// keeps it to one copy per page even when BrarezaPageGuidFunction was also called.
			RenderClientSidePageGuidFunction( m_page );
			m_page.ClientScript.RegisterHiddenField( BrarezaPageGuid, m_page.ID );
		}

		/// <summary>
		/// This function will register a javascript function that for the page guid in the hidden field.
		/// This can be used on the client to avoid an extra round trip.
		/// </summary>
		public static string BrarezaPageGuidFunction( Page page )
		{
			RenderClientSidePageGuidFunction( page );

			// Returns a call expression for use in client script, not the GUID itself.
			return "GetBrarezaPageGuid()";
		}

		/// <summary>
		/// This function will register a javascript function that for the page guid in the hidden field.
		/// This can be used on the client to avoid an extra round trip.
		/// </summary>
		public static void RenderClientSidePageGuidFunction( Page page )
		{
			// When the hidden field is missing on the client, the script returns the empty GUID
			// rather than null.
			string script = string.Format( "<script language=\"javascript\">function {0} {{var strHiddenGuid = document.getElementById( \"{1}\" );if ( strHiddenGuid != null ) {{ return strHiddenGuid.value; }} else {{ return \"{2}\"; }} }}</script>", "GetBrarezaPageGuid()", PageGuidHelper.BrarezaPageGuid, Guid.Empty );
			if ( !page.ClientScript.IsClientScriptBlockRegistered( typeof( PageGuidHelper ), "PageGuidFunctionScriptBlock" ) )
			{
				page.ClientScript.RegisterClientScriptBlock( typeof( PageGuidHelper ), "PageGuidFunctionScriptBlock", script );
			}
		}
	}
}
