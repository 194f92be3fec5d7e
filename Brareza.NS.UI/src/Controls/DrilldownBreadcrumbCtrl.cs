/*
 * Keeps a drill-down breadcrumb trail in view state as a NameValueCollection, with URLs as keys
 * and hints as values, and renders every entry except the last as a postback link. The registered
 * SetDrilldownLevel script writes a hint and URL into two hidden fields and posts back;
 * LoadPostData then appends that level or cuts the trail back to it. Clicking a rendered crumb
 * posts the crumb's index as the event argument, which cuts the trail back to that entry and
 * raises ClickBreadcrumb. OnLoad creates the empty collection when none exists, and Render and
 * SetDrilldownBreadcrumb read it without a null check.
 */
using System;
using System.Collections.Specialized;
using System.Web;
using System.Web.Caching;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.ComponentModel;

namespace Brareza.NS.UI.Controls
{
        [
        Obsolete("This class will be removed or made internal to the platform.")
        ]
        public class BreadcrumbEventArgs : System.EventArgs
        {
            /// <summary>
            /// Hint and URL of the breadcrumb entry that was clicked, passed to ClickBreadcrumb
            /// handlers.
            /// </summary>
            private string m_strHint;
            private string m_strUrl;
		
            public BreadcrumbEventArgs(string hint, string url)
            {
                m_strHint = hint;
                m_strUrl = url;
            }

            public string Hint
            {
                get {return m_strHint;}
            }
            public string Url
            {
                get {return m_strUrl;}
            }
        }
	

        [
	    DefaultProperty("Text"), 
	    ToolboxData("<{0}:DrilldownBreadcrumbCtrl id='ctlDrilldownBreadcrumb' runat='server'></{0}:DrilldownBreadcrumbCtrl>"),
	    Obsolete("This class will be removed or made internal to the platform.")
	    ]
        public class DrilldownBreadcrumbCtrl : WebControl, IPostBackDataHandler
        {
            private const string constSetBreadcrumbPostback = "SetBreadcrumb";

            /// <summary>
            /// {0} is the control's UniqueID, which locates the hidden fields, and {1} is a
            /// postback call; literal braces are doubled for string.Format.
            /// </summary>
            private const string constIncludeScriptFormat = @"
<script language='javascript' id ='{0}_ScriptBlock'>
function SetDrilldownLevel(hint, url)
{{
	document.all('{0}_DrilldownHint').value = hint;
	document.all('{0}_DrilldownUrl').value = url;

	{1};
}}

</script>
";
		
		public DrilldownBreadcrumbCtrl()
		{
			this.EnableViewState = true;
		}

		/// <summary>
		/// A new URL is appended at the end. For a known URL, entries are removed from the end
		/// backwards until that URL is reached; for example, keys A,B,C,D with url B leave A,B. The
		/// loop stops at index 1, so the first entry is never removed.
		/// </summary>
		private void SetDrilldownBreadcrumb(string hint, string url)
		{
			if (!IsTrackingViewState)
				TrackViewState();
			
			NameValueCollection drilldowns = (NameValueCollection) ViewState["DrillDowns"];
			if (drilldowns[url] == null)
			{
				// Add a new one
				drilldowns.Add(url, hint);
				return;
			}
			else
			{
				// we start from the end of the list and check always for the object to remove
				for(int i = drilldowns.Count - 1; i > 0; i--)
				{
					string curKey = drilldowns.Keys[i];
					if (curKey.Equals(url)) break;
					drilldowns.Remove(curKey);
				}
			}
			ViewState["DrillDowns"] = drilldowns;
		}

		protected override void OnInit(EventArgs e)
		{
			base.OnInit (e);
			if (Page != null) 
				Page.RegisterRequiresPostBack(this);
		}
	
		protected override void OnLoad (EventArgs e)
		{
			base.OnLoad (e);
			NameValueCollection drilldowns = (NameValueCollection) ViewState["DrillDowns"];
			// Created only when the collection is absent; an existing trail from view state is
			// kept.
			if (drilldowns == null)
				ViewState["DrillDowns"] = new NameValueCollection();
		}

		protected override void OnPreRender(System.EventArgs e)
		{
			base.OnPreRender (e);
			// The postback reference built with "SetBreadcrumb" is inserted into
			// SetDrilldownLevel; LoadPostData recognizes that path by the hidden fields, not by
			// this argument.
			string includeScript = string.Format(constIncludeScriptFormat, UniqueID, Page.ClientScript.GetPostBackEventReference(this, constSetBreadcrumbPostback));	
			Page.ClientScript.RegisterClientScriptBlock(typeof(DrilldownBreadcrumbCtrl), UniqueID + "_Script", includeScript);
		}
	
		protected override void Render(HtmlTextWriter output)
		{
			if (Site != null && Site.DesignMode)
			{
				// In the designer a fixed sample trail is written instead of reading view state.
				output.Write("<div class='BreadCrumb'><a class='bc'>First Bread crumb</a> &gt; <a class='bc'>Another one</a> &gt; 3rd Bread Crumb</div>");
				return;
			}

			NameValueCollection drilldowns = (NameValueCollection) ViewState["DrillDowns"];

		    output.AddAttribute("class", "BreadCrumb");
			output.RenderBeginTag("div");

			int i = 0;
			// Every entry except the last becomes a link whose postback argument is its index, and
			// the last is written as plain text. With three entries, indexes 0 and 1 are links and
			// 2 is text; with none, the div stays empty.
			for(i = 0; i < (drilldowns.Count -1); i++)
			{
				output.AddAttribute("class", "bc");
				output.AddAttribute("href", Page.ClientScript.GetPostBackClientHyperlink(this, i.ToString()));
				output.RenderBeginTag("a");
				output.Write(HttpUtility.HtmlEncode(drilldowns[i]));
				output.RenderEndTag();
				output.Write(" &gt; ");
			}
			if (i < drilldowns.Count)
			{
				output.Write(HttpUtility.HtmlEncode(drilldowns[i]));
			}
			output.RenderEndTag();
		}
		
		protected override void CreateChildControls()
		{
			base.CreateChildControls();

			// The field names match the ids used by SetDrilldownLevel and are read back in
			// LoadPostData.
			Page.ClientScript.RegisterHiddenField(UniqueID + "_DrilldownHint", "");

			Page.ClientScript.RegisterHiddenField(UniqueID + "_DrilldownUrl", "");
		}
	
		#region ClickBreadcrumd event and related plumbing
		/// <summary>
		/// Key object for the control's Events list; the handler is looked up by this key in
		/// OnClickBreadcrumb.
		/// </summary>
		private static readonly object ClickBreadcrumbEvent = new object();
		public delegate void BreadcrumbEventHandler(object sender, BreadcrumbEventArgs e);
	
		public event BreadcrumbEventHandler ClickBreadcrumb
		{
			add{ Events.AddHandler(ClickBreadcrumbEvent, value);}
			remove{ Events.RemoveHandler(ClickBreadcrumbEvent, value);}
		}
	
		protected virtual void OnClickBreadcrumb(BreadcrumbEventArgs e)
		{
			BreadcrumbEventHandler clickBreadcrumbHandler =  (BreadcrumbEventHandler) Events[ClickBreadcrumbEvent];
			if (clickBreadcrumbHandler != null) clickBreadcrumbHandler(this, e);
		}
		#endregion
		
		#region Interface System.Web.UI.IPostBackDataHandler
	
		bool IPostBackDataHandler.LoadPostData(string postDataKey, NameValueCollection postCollection)
		{
			string curHint = postCollection[UniqueID + "_DrilldownHint"];
			string curUrl = postCollection[UniqueID + "_DrilldownUrl"];
			// The hidden-field path is checked first and needs both the hint and the URL to be
			// non-empty.
			if (curUrl.Length > 0 && curHint.Length > 0)
			{
				SetDrilldownBreadcrumb(curHint, curUrl);
				return true;
			}

			// A crumb click is handled only when this control is the posted event target.
			if (postDataKey.Equals(UniqueID) && UniqueID.Equals(postCollection["__EVENTTARGET"]))
			{
				NameValueCollection drilldowns = (NameValueCollection) ViewState["DrillDowns"];

				string index = postCollection["__EVENTARGUMENT"];
				int convertedIndex = 0;
				try
				{
					// A non-numeric argument returns false and leaves the trail unchanged.
					convertedIndex = Convert.ToInt32(index);
				}catch
				{
					return false;
				}

				// The arguments are the value (hint) and the key (URL) at the clicked index; the
				// trail is cut back to that entry before handlers run.
				SetDrilldownBreadcrumb(drilldowns[convertedIndex], drilldowns.Keys[convertedIndex]);
				OnClickBreadcrumb(new BreadcrumbEventArgs(drilldowns[convertedIndex], drilldowns.Keys[convertedIndex]));
				return true;
				
			}
			return false;
		}
	
		void  IPostBackDataHandler.RaisePostDataChangedEvent()
		{
			// no server-side events to raise
		}
		#endregion
	}
}
