/*
 * Renders a container through one of two abstract paths chosen per request from the browser
 * capabilities: RenderSmartClient for browsers IsSmartClient accepts, RenderDumbClient otherwise.
 * Subclasses get the tab strip through the constructor and read it via TabStrip.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using Brareza.WebControls;

namespace Brareza.NS.UI.Controls
{
	/// <summary>
	/// 	Container control that provides rendering based on IsSmartClient() method
	/// </summary>
	[ ControlBuilder( typeof( TemplateControlBuilder ) ) ]
	[ Obsolete( "This class will be made internal to the platform." )]
	public abstract class BaseContainer : Control, INamingContainer
	{
		TabStripCtrl tabStripCtrl;

		abstract protected void RenderDumbClient(System.Web.UI.HtmlTextWriter writer);

		abstract protected void RenderSmartClient(System.Web.UI.HtmlTextWriter writer);

		/// <summary>
		/// Being internal, this constructor lets only types in the same assembly derive from the
		/// class.
		/// </summary>
		internal BaseContainer( TabStripCtrl tabStripCtrl) 
		{
			this.tabStripCtrl = tabStripCtrl;
		}

		protected override void Render(HtmlTextWriter writer)
		{
			if ( IsSmartClient( Context.Request.Browser ) )
			{
				RenderSmartClient(writer);
			}
			else
			{
				RenderDumbClient(writer);
			}
		}

		protected TabStripCtrl TabStrip
		{
			get { return tabStripCtrl; }
		}

		/// <summary>
		/// Matching ignores case; IE 5.5 or 6 and Netscape 5 return true, IE 4 and any other
		/// browser name return false.
		/// </summary>
		public static bool IsSmartClient( System.Web.HttpBrowserCapabilities browser)
		{
			if ( browser.Browser.ToUpper() == "IE" )
			{
				return ( browser.MajorVersion == 5 && browser.MinorVersion >= 0 ) || browser.MajorVersion > 5; 
			}
			return ( browser.Browser.ToUpper() == "NETSCAPE" && browser.MajorVersion >= 5 ); 
		}
	}
}
