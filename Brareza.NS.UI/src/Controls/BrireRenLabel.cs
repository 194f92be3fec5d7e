/*
 * Makes a Label whose stored text acts as a resource key. At run time the Text getter looks the
 * key up in a cached resource manager and returns the localized string, or the key behind a marker
 * prefix when the lookup fails. In design mode the raw key is shown instead, and the designer
 * renders the control into a string to give the design surface its HTML.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Resources;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Brareza.NS.Utilities;

namespace Brareza.NS.UI.Controls
{
	/// <summary>
	/// Summary description for BrireRenLabelDesigner.
	/// </summary>
	public class BrireRenLabelDesigner : System.Web.UI.Design.ControlDesigner
	{
		public override string GetDesignTimeHtml() 
		{
			BrireRenLabel ctrl = (BrireRenLabel)this.Component;
			System.IO.StringWriter sw = new System.IO.StringWriter();
			System.Web.UI.HtmlTextWriter tw =
				new System.Web.UI.HtmlTextWriter(sw);
			ctrl.RenderControl(tw);          // return the HTML  
			return sw.ToString();
		}
	}
	/// <summary>
	/// overriden label to handle the localization of the text
	/// </summary>
	[
	ObsoleteAttribute("Please use .Net or Brareza.WebControls labels instead.", false),
	Designer(typeof(BrireRenLabelDesigner)),
	DefaultProperty("Text"),
	ToolboxData("<{0}:BrireRenLabel id='lbl' runat=server></{0}:BrireRenLabel>")
	]
		public class BrireRenLabel : System.Web.UI.WebControls.Label, INamingContainer
	{
		[NonSerialized()]
		private BrarezaResourceManager m_resMgr = null;
		public BrireRenLabel()
		{
		}

		public override string Text 
		{
			get 
			{
				// Under a designer host the key itself is returned, without touching the resource
				// manager.
				if (this.Site != null && this.Site.DesignMode) 
				{
					return base.Text;
				} 

				string s;
				if (Page != null)
				{
					// A missing or empty result and any exception both return the key with a
					// different prefix, so a bad key shows text instead of failing. For example,
					// key "Title" with no entry yields "Localised String not found: Title".
					try {
						s = this.ResMgr.GetString(base.Text);
						if (s == null || s.Length == 0)
						{
							s = "Localised String not found: " + base.Text; 
						}
					} catch {
						s = "Localisation Error: " + base.Text; 
					}
				}
				else
				{
					s = "Localised No Page : " + base.Text; 
				}

				return s;
			}
			set { base.Text = value; }
		}

		protected override void Render(HtmlTextWriter output) 
		{
			if (this.Site != null && this.Site.DesignMode) 
			{
				Label l = new Label();
				l.CssClass = this.CssClass;
				l.Text = "Localised : " + base.Text; 
				l.RenderControl(output);
				return;
			}
			base.Render(output);
		}


		/// <summary>
		/// Gets an BrarezaResourceManager for localizing this class.
		/// This should not be used outside of this class.
		/// This property is thread-safe.
		/// </summary>
		private BrarezaResourceManager ResMgr
		{
			get
			{
				// Created once per control and then reused. From Text it is only reached when Page
				// is set, so it is built from the base type of the page's runtime type.
				lock (this)
				{
					if (m_resMgr == null)
					{
						if(Page != null )
						{
							m_resMgr = new BrarezaResourceManager(Page.GetType().BaseType);						
						}
						else
						{
							m_resMgr = (BrarezaResourceManager)BrarezaResourceManager.GetResourceManager();						
						}
					}
				}
				return m_resMgr;
			}
		}
	}
}
