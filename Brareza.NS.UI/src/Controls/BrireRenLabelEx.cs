/*
 * A Label whose Text treats the stored text as a resource key and returns the localised string
 * looked up through a resource manager built on first use from ResourceType. In a designer, Text
 * returns the key unchanged and Render draws a plain Label showing the key with a prefix.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Resources;
using Brareza.NS.Utilities;

// customised Label control for use as a resource based Label
namespace Brareza.NS.UI.Controls
{
	[Obsolete("Please use .Net or Brareza.WebControls labels instead.")]
	[DefaultProperty("Text"), ToolboxData("<{0}:BrireRenLabelEx id='lbl' runat=server></{0}:BrireRenLabelEx>"), Designer(typeof(BrireRenLabelExDesigner))]
	public class BrireRenLabelEx : Label
	{
		/// <summary>
		/// Type given to the resource manager; if still null at the first lookup it is filled from
		/// the page.
		/// </summary>
		Type m_resourceType;
		/// <summary>
		/// Created on the first ResMgr read and kept for the control's lifetime; excluded from
		/// serialization.
		/// </summary>
		[NonSerialized]
		BrarezaResourceManager m_resMgr;

		public BrireRenLabelEx() : base(){}

		public BrireRenLabelEx(Type ResType) : base()
		{
			this.ResourceType = ResType;
		}

		public Type ResourceType
		{
			get{return m_resourceType;}
			set{m_resourceType = value;}
		}

		public override String Text
		{
			get
			{
				if(this.Site != null && this.Site.DesignMode == true)
					return base.Text;
				else
				{
					string res;
					// Without a page no resource type can be derived, so the lookup is skipped and
					// the key is shown with a prefix.
					if(this.Page != null)
					{
						try
						{
							// For example, a stored "Title" returns the resource named Title, or
							// "Localised String not found: Title" when the lookup gives null or
							// empty.
							res = this.ResMgr.GetString(base.Text);
							if(res == null || res.Length == 0)
								res = "Localised String not found: " + base.Text;
						}
						catch
						{
							// Any exception from building the manager or from the lookup is
							// absorbed into the returned text.
							res = "Localisation Error: " + base.Text;
						}
					}
					else
						res = "Localised No Page : "+base.Text;
					return res;		
				}
			}
			set
			{
				base.Text = value;
			}
		}

		override protected void Render(HtmlTextWriter output) 
		{ 
			if(this.Site != null && this.Site.DesignMode == true)
			{
				// A separate Label is used so the overridden Text getter is bypassed and the
				// designer shows the key with the same CSS class.
				Label tmpLbl = new Label();
				tmpLbl.CssClass = this.CssClass;
				tmpLbl.Text = "Localised : "+base.Text;
				tmpLbl.RenderControl(output);
			}
			else
				base.Render(output);	
		}

		private BrarezaResourceManager ResMgr
		{
			get
			{
				lock(this)
				{
					if(m_resMgr == null)
					{
						if(this.ResourceType == null)
							this.ResourceType = this.Page.GetType().BaseType;
						// Once the manager is built, later changes to ResourceType do not affect
						// it.
						m_resMgr = new BrarezaResourceManager(this.ResourceType);
					}
				}
				return m_resMgr;
			}
		}
	}
}
