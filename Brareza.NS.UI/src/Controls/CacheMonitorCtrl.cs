/*
 * Tracks a set of caches across requests and reports those whose tokens no longer hold for the
 * page. A first load is recognised by the absence of a hidden form field; OnInit then initialises
 * every cache token, and on later loads it checks each token instead. SaveViewState registers that
 * hidden field, which is what makes the next request count as a repeat load.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Brareza.NS.UI.Controls
{
	/// <summary>
	/// Watches a set of caches and raises CacheTimedOut on postback when one of them is no longer valid.
	/// </summary>
	[ToolboxData("<{0}:CacheMonitorCtrl runat=server></{0}:CacheMonitorCtrl>")]
	[Obsolete("This class will be made internal to the platform.")]
	[DefaultProperty("Text")]
	public class CacheMonitorCtrl : WebControl
	{
		private string text;
		private ICacheImp[] m_cacheArray;

		public event EventHandler CacheTimedOut;

		/// <summary>
		/// Every member loops over this array, so it must not be null.
		/// </summary>
		public CacheMonitorCtrl(ICacheImp[] cacheArray)
		{
			m_cacheArray = cacheArray;
		}

		[Category("Appearance")]
		[Bindable(true)]
		[DefaultValue("")]
		public string Text
		{
			get { return text; }
			set { text = value; }
		}

		public ICacheImp[] GetTimedOutCaches
		{
			get
			{
				ArrayList timedOut = new ArrayList();
				foreach (ICacheImp cache in m_cacheArray)
				{
					if (!cache.IsCacheTokenValid(this.Page))
						timedOut.Add(cache);
				}
				return (ICacheImp[])timedOut.ToArray(typeof(ICacheImp));
			}
		}

		public void ThrowExceptionIfTimedOut()
		{
			foreach (ICacheImp cache in m_cacheArray)
			{
				if (!cache.IsCacheTokenValid(this.Page))
					cache.ThrowCacheTimeOutException();
			}
		}

		protected bool IsFirstTimeLoad
		{
			get
			{
				// The field name includes UniqueID, so several monitors on one page keep separate
				// markers.
				object marker = this.Page.Request.Form[this.UniqueID + "_CacheMonitorCtrl"];
				return marker == null;
			}
		}

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);

			if (IsFirstTimeLoad)
			{
				foreach (ICacheImp cache in m_cacheArray)
					cache.InitialiseCacheToken();
				return;
			}

			foreach (ICacheImp cache in m_cacheArray)
			{
				// The event fires once per invalid cache, so with two expired caches handlers run
				// twice.
				if (!cache.IsCacheTokenValid(this.Page) && CacheTimedOut != null)
					CacheTimedOut(this, EventArgs.Empty);
			}
		}

		protected override object SaveViewState()
		{
			this.Page.ClientScript.RegisterHiddenField(this.UniqueID + "_CacheMonitorCtrl", "true");
			return base.SaveViewState();
		}

		protected override void Render(HtmlTextWriter output)
		{
			output.Write(Text);
		}
	}
}
