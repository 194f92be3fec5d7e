/*
 * Answers XML requests chosen by the "function" request parameter: "getItemBaseUrl" returns a URL
 * for viewing an item, and "isValidItem" reports whether an item's class has a given base class.
 * Page_Load turns off caching, wraps the response stream in a UTF-8 XML writer, and dispatches on
 * a case-insensitive name match. Each handler writes one response element with result="success"
 * and the answer as text. GetItemBaseUrl sets the security context from the request before its
 * Read check and frees it in a finally block.
 */
using System;
using System.IO;
using System.Xml;

namespace Brareza.TaskManagement.Web
{
	[System.Runtime.InteropServices.Guid("34db8880-4119-4e46-87ed-78f461250a37")]
	public class PreviewItemPickerHelper : Brareza.TaskManagement.UI.BrarezaPageInstanceCachePage
	{
		/// <summary>
		/// Starts from the access-denied URL and replaces it only when the Read demand succeeds. It
		/// tries to load the item as a version and falls back to a plain item if that throws
		/// anything.
		/// </summary>
		protected void GetItemBaseUrl(XmlTextWriter wr)
		{
			Common.NSItemGuid itemGuid = new Common.NSItemGuid(Page.Request.Params["itemGuid"]);

			// If the demand fails, this URL is still sent with result="success", so callers must
			// look at the URL and not the attribute.
			string baseUrl = "/Brareza/NS/access_denied.aspx?ItemGuid=" + itemGuid.Guid.ToString();
			// This must come before the Demand call, and it is paired with FreeContextData in the
			// finally block, so the context is released even when the item lookup throws.
			NS.Security.SecurityContextManager.SetWebContextData( System.Web.HttpContext.Current.Request );
			try
			{
				if ( NS.Security.SecurityCache.Demand(
				         itemGuid.Guid, Brareza.NS.Security.SecurityPermissionConstant.Read ) )
				{
					NS.ItemManagement.IItemPresentation itemPres;
					// try to get it as a version
					try
					{
						itemPres = ( NS.ItemManagement.IItemPresentation )Brareza.TaskManagement.VersionItem.GetVersion( itemGuid );
					}
					catch
					{
						// otherwise get it as a regular item
						itemPres = ( NS.ItemManagement.IItemPresentation )NS.ItemManagement.Item.GetItem( itemGuid.Guid );
					}

					// DEF:22066 - Peek task folders open in wrong view in Task Management
					if (itemPres.GetType().IsSubclassOf(typeof(NS.ItemManagement.Folder)))
					{
						// IsSubclassOf excludes Folder itself, so only derived folder types land
						// here. This branch joins the ids with '&', while the other branch starts
						// the query with '?' and adds ItemGuid itself.
						baseUrl =
							itemPres.GetUrl( new System.Collections.Hashtable() )
							+ "&TabGuid=" + "95fb00ce-06d1-4830-9bed-98458cfcdf77"
							+ "&ConsoleGuid=" + "1b22db4e-a898-443f-9b99-855b1653d3f5"
							+ "&TreeGuid=" + "a57fb0e9-0676-4e00-929a-6bb37dc1f888"
							;
					}
					else
					{
						// The TaskViewReadOnly key goes in with a null value, and
						// TaskViewReadOnly=1 is also appended to the URL below.
						System.Collections.Hashtable ht = new System.Collections.Hashtable();
						ht["TaskViewReadOnly"] = null;
						baseUrl =
							itemPres.GetUrl( ht )
							+ "?" + "ItemGuid=" + ((NS.ItemManagement.IItem)itemPres).Guid
							+ "&TabGuid=" + "95fb00ce-06d1-4830-9bed-98458cfcdf77"
							+ "&ConsoleGuid=" + "1b22db4e-a898-443f-9b99-855b1653d3f5"
							+ "&TreeGuid=" + "a57fb0e9-0676-4e00-929a-6bb37dc1f888"
							+ "&TaskViewReadOnly=1"
							;
					}
				}
				// Reached both when access is denied and when the URL was built. An exception
				// before this point leaves no response element.
				wr.WriteStartElement("response");
				wr.WriteAttributeString("result", "success");
				wr.WriteString( baseUrl );
				wr.WriteEndElement();
			}
			finally
			{
				NS.Security.SecurityContextManager.FreeContextData();
			}
		}

		/// <summary>
		/// Both Guid constructors throw if the parameter is missing or malformed. The query returns
		/// the item's Guid only when a ClassBaseClass row links the item's class to the requested
		/// base class.
		/// </summary>
		protected void GetIsValidItem(XmlTextWriter wr)
		{
			System.Guid itemGuid = new System.Guid( Page.Request.Params["itemGuid"] );
			System.Guid baseClassGuid = new System.Guid( Page.Request.Params["baseClassGuid"] );

			System.Guid resultGuid = System.Guid.Empty;
			using (NS.ContextManagement.DatabaseContext dc = NS.ContextManagement.DatabaseContext.GetContext())
			{
				using (System.Data.SqlClient.SqlCommand cmd = (System.Data.SqlClient.SqlCommand) dc.CreateCommand())
				{
					cmd.CommandText =
						"select i.[Guid]" +
						"    from [dbo].[ItemClass] i" +
						"       join [dbo].[ClassBaseClass] cbc on cbc.[ClassGuid] = i.[ClassGuid]" +
						"    where cbc.[BaseClassGuid] = @baseClassGuid and" +
						"       i.[Guid] = @itemGuid";

					cmd.Parameters.Add("@baseClassGuid", System.Data.SqlDbType.UniqueIdentifier).Value = baseClassGuid;
					cmd.Parameters.Add("@itemGuid", System.Data.SqlDbType.UniqueIdentifier).Value = itemGuid;

					// ExecuteScalar returns null when no row matches, so resultGuid stays Empty
					// and the answer is "false".
					object itemClassGuid = cmd.ExecuteScalar();
					if ( null != itemClassGuid )
					{
						resultGuid = (System.Guid)itemClassGuid;
					}
				}
			}

			wr.WriteStartElement("response");
			wr.WriteAttributeString("result", "success");
			wr.WriteString( (System.Guid.Empty != resultGuid) ? "true" : "false" );
			wr.WriteEndElement();
		}

		protected void Page_Load(object sender, EventArgs e)
		{
			Response.ContentType = "text/xml";
			Response.Cache.SetNoServerCaching();
			Response.CacheControl = "no-cache";
			Response.AddHeader ("pragma", "no-cache");
			Response.Expires = -1;

			// Disposing the StreamWriter closes the response stream. That is why the explicit
			// Flush below has to run inside this block.
			using (StreamWriter tw = new StreamWriter( Response.OutputStream, System.Text.Encoding.UTF8))
			{
				XmlTextWriter wr = new XmlTextWriter (tw);

				string requestFunction = (string)Request.Params["function"];

				if ( 0 == String.Compare("getItemBaseUrl", requestFunction, true ) )
				{
					GetItemBaseUrl(wr);
				}
				else if ( 0 == String.Compare("isValidItem", requestFunction, true ) )
				{
					GetIsValidItem(wr);
				}
				else
				{
					// An unknown or missing function throws before anything is written or flushed.
					throw new Exception( "Unknown request " + requestFunction );
				}

				tw.Flush();
			}
		}

		/// <summary>
		/// InitializeComponent runs before base.OnInit so that any handlers it wires exist before
		/// the Init event is raised.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
		}
	}
}
