/*
 * Copies every query-string pair into session state and answers with a one-element XML result.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;


namespace Brareza.TaskManagement.Web
{
	public class SessionItem : System.Web.UI.Page
	{
		protected HtmlForm form1;

		protected void Page_Load( object sender, EventArgs e )
		{
			Response.ContentType = "text/xml";

			try
			{
				foreach( String key in Request.QueryString.AllKeys )
				{
					// A value of "null" in any letter case clears that session key instead of
					// storing the text.
					if( Request.QueryString[ key ].ToLower() != "null" )
					{
						Session[ key ] = Request.QueryString[ key ];
					}
					else
					{
						Session[ key ] = null;
					}
				}
				Response.Write( "<response result=\"success\"/>" );
			}
			catch
			{
				Response.Write( "<response result=\"failure\"/>" );
			}
			// Ends the response right after the XML reply.
			Response.End();
		}
	}
}
