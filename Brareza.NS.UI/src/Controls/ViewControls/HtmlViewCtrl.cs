using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;

using Brareza.NS.Presentation;
using Brareza.NS.StandardItems.Query;
using Brareza.NS.UI.Controls.ViewControls;
using Brareza.NS.Utilities;

namespace Brareza.NS.UI.Controls.ViewControls
{
	/// <summary>
	///	The HtmlViewCtrl class extends the BaseViewCtrl to do all of the work of taking the
	///  DataSource and View object to build a HTML widget
	/// </summary>
	[ Obsolete( "6.0 reporting will be removed at some future point." ) ]
	public class HtmlViewCtrl : BaseViewCtrl, IViewControl
	{
		#region member variables
		private Report		m_DataSource;
		private HtmlView	m_View;
		private int			m_index;
		private	string		copyMarker;
		#endregion

		#region Properties
		public override IReport DataSource  
		{
			get
			{
				return m_DataSource;
			}
			set
			{
				m_DataSource = (Report) value;
			}
		}

		public override IView View 
		{
			get
			{
				return m_View;
			}
			set
			{
				m_View = (HtmlView) value;
			}
		}

		public override int index
		{
			get
			{
				return m_index;
			}
			set
			{
				m_index = value;
			}
		}
		#endregion

		protected override void OnPreRender( EventArgs e )
		{
			base.OnPreRender( e );

			FindButton.Enabled = false;
			FindAgainButton.Enabled = false;

			if ( CopyButton != null && copyMarker != null )
			{
				// HTMLCopy is defined in DataBind, so the button script only works after DataBind
				// has set the marker.
				CopyButton.ClientScript = string.Format( "javascript: HTMLCopy('{0}'); return false;", copyMarker );
			}
		}

		/// <summary>
		/// BaseViewControl instructs this control to add any buttons to the given toolbar that are used
		/// by the current view.  
		/// </summary>
		/// <param name="toolBar">The tool bar that will have buttons added to it.</param>
		public override void OnAddButtonsToToolBar( IToolBar toolBar )
		{
			base.OnAddButtonsToToolBar( toolBar );

			/*
			 * Since we have returned HTML retrieved from the database that will have content on the Unicode
			 * page that will have data that was authored in this language, we will always enable the copy
			 * button.
			 */
			CopyButton.Enabled = true;
		}

		public override void DataBind()
		{
			// The marker is the id of the div that wraps the rendered HTML. The copy script
			// selects that element by this id.
			copyMarker = "HTMLMarker";

			string script = "";
			if( copyMarker != null )
			{
				script += "<script language=\"javascript\">\n";
				script += "\tfunction HTMLCopy(copyMarker)\n";
				script += "\t{\n";
				script += "\t\tvar range = document.body.createTextRange();\n";
				script += "\t\trange.moveToElementText(document.all." + copyMarker + ");\n";
				script += "\t\trange.execCommand(\"Copy\");\n";
				// The localized message is embedded without escaping, so a quote in the resource
				// text would break the script.
				script += "\t\twindow.status = \"" + resourceManager.GetString( "ClipboardCopyCompleted" ) + "\";\n";
				script += "\t}\n";
				script += "</script>\n";

				// Registration is keyed by type, so several HtmlViewCtrl instances on one page
				// share a single script block.
				if (!this.Page.ClientScript.IsClientScriptBlockRegistered(typeof( HtmlViewCtrl ), "copyhtml"))
				{
					this.Page.ClientScript.RegisterClientScriptBlock(typeof( HtmlViewCtrl ), "copyhtml", script);
				}
			}

			base.DataBind();
		}

		/// <summary>
		/// Called whenever a widget is to be rendered - this function should write HTML to the output stream.
		/// </summary>
		/// <param name="writer">The HtmlWriter object to use to write out the HTML.</param>
		protected override void RenderContents(HtmlTextWriter writer)
		{
			// Do the parameter markups (from the Query Tree). A value is text, not markup: it is encoded
			// twice, as the decoding below takes one encoding off.
			String RawString = m_View.Document.Replace( "\\%", "{PERCENT_DELIMITER}" );
			foreach ( Brareza.NS.StandardItems.Query.Parameter p in m_DataSource.Queries.ActiveParameters )
			{
				if ( !p.Enabled )
					continue;
				string value = System.Web.HttpUtility.HtmlEncode( System.Web.HttpUtility.HtmlEncode( p.SubstituteValue( p.SubstituteName ) ) );
				if ( p.ValueType != SqlDbType.Variant )
					RawString = RawString.Replace( "'" + p.SubstituteName + "'", value );
				RawString = RawString.Replace( p.SubstituteName, value );
			}
			RawString = RawString.Replace( "{PERCENT_DELIMITER}", "\\%" );

			String localiseContent = this.LocaliseContent( RawString );

			// Jscript doesn't have a decodehtml and htmldecode is not working
			String unicodeString = System.Web.HttpUtility.HtmlDecode(localiseContent);

			if ( copyMarker != null )
			{
				unicodeString = string.Format( "<div id=\"{0}\">{1}</div>", copyMarker, unicodeString );
			}

			writer.Write(unicodeString);
		}

		protected string LocaliseContent(string rawString)
		{
			int position = 0;
			int position_end;

			string tag_start = "<localize>";
			string tag_end = "</localize>";

			// Each tag is replaced throughout the string in one go. The position then moves past
			// the start, so a later tag is still found.
			while( rawString.IndexOf(tag_start, position) != -1 )
			{
				position = rawString.IndexOf(tag_start, position);
				// An unclosed tag makes position_end -1, the length negative, and Substring throw.
				position_end = rawString.IndexOf(tag_end, position);

				string contentKey = rawString.Substring( position + tag_start.Length, position_end - (position + tag_start.Length) );
				
				// To allow resources to not have to have instantiated entries in the
				// Ardware/English resources the GetString method now returns the given
				// key, in brackets, if it can't locate that item.  Looks like we were
				// using try/catch for flow at this juncture.
				string replacementString = StringManager.GetString( BaseGuids, "htmlView.", contentKey );
				// Replace acts on every copy of the same tag. For example, two identical
				// "<localize>A</localize>" entries are both swapped on the first pass.
				rawString = rawString.Replace( tag_start + contentKey + tag_end, replacementString );

				position++;
			}

			return rawString;
		}

		/// <summary>
		/// Create a toolbar button appropriate for an HtmlView widget
		/// </summary>
		/// <returns>ToolBarButton</returns>
		protected override ToolBarButton CreateToolBarButton()
		{
			ToolBarButton button = ToolBarButton.NewHTMLViewButton( this.Page );
			button.ID = "Html";
			return button;
		}
	}
}
