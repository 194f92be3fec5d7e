/*
 * Base page for summary pages that adds two things to the page's form: a helper panel with print
 * links, and a hidden field whose XML value is read back on postback. OnInit inserts the panel at
 * the top of the first HtmlForm and hooks Page_Load. CreateChildControls fills the panel when
 * HelperPanelIsVisible is set and appends the hidden field. On postback, Page_Load parses the
 * field's XML into the collection that PostBackData exposes.
 */
using System;
using System.Data;
using System.Collections.Specialized;
using System.Text;
using System.Runtime.InteropServices;
using Brareza.NS;
using Brareza.NS.ItemManagement;
using Brareza.NS.UI;
using Brareza.Common;
using Brareza.Resource;
using Brareza.TaskManagement;
using Brareza.NS.ContextManagement;
using System.Resources;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Brareza.NS.Utilities;
using Brareza.NS.Configuration;
using Brareza.NS.Logging ;

using System.Xml;
using Brareza.Common.UI;

namespace Brareza.AssetContractCommon.Summary
{
	/// <summary>
	/// Summary description for SummaryPageBase.
	/// </summary>
	[Guid("d8424d20-b8a3-404d-bf83-d6a64f482bd6")]
	public class SummaryPageBase : CMDBItemPage, ISummaryPagePostBackDataHandler
	{
	#region Class Level Declarations

		/// <summary>
		/// Its ID is assigned in CreateChildControls, so PageHiddenControlId has a value only after
		/// child controls exist.
		/// </summary>
		protected HtmlInputHidden hiddenCtrl_resType = new HtmlInputHidden();
		private SummaryPageBaseStrings ResourceMgr
		{
			get
			{
				if (m_resourceMgr == null)
				{
					m_resourceMgr = new SummaryPageBaseStrings();
				}
				return m_resourceMgr;
			}
		}
		/// <summary>
		/// Static, so one string manager is created lazily and shared by every instance of the
		/// page.
		/// </summary>
		private static SummaryPageBaseStrings m_resourceMgr;
		/// <summary>
		/// Resource manager for this class
		/// </summary>
		protected class SummaryPageBaseStrings : BrarezaResourceManager
		{
			/// <summary>
			/// publish constructor with resource assembly types
			/// </summary>
			public SummaryPageBaseStrings() : base(typeof(SummaryPageBase))
			{
			}
		}
 
		private Panel m_helperPanel; 
		private bool m_helperPanelIsPrintable;
		private bool m_helperPanelIsVisible;
	#endregion
 
		/// <summary>
		/// Null until a postback carries a non-empty hidden value; the default
		/// "&lt;information/&gt;" yields an empty but non-null collection.
		/// </summary>
		private NameValueCollection m_DataCollection; 
	
		public SummaryPageBase()
		{  
		}

		public Panel HelperPanel
		{
			get
			{
				return m_helperPanel;
			}
		} 
		public bool HelperPanelIsPrintable
		{
			get
			{
				return m_helperPanelIsPrintable;
			}
			set
			{
				m_helperPanelIsPrintable = value;
			}
		}

		public bool HelperPanelIsVisible
		{
			get
			{
				return m_helperPanelIsVisible;
			}
			set
			{
				m_helperPanelIsVisible = value;
			}
		}

		protected string ScriptNamePrefix
		{
			get
			{
				return "ACSummaryPage";
			}
		} 

		protected override void OnInit(EventArgs e)
		{
			//Generate the helper panel if this pageparts. 
			foreach( Control ctrl in this.Controls )
			{
				// Only the first top-level HtmlForm gets the panel; with no form, HelperPanel
				// stays null and CreateChildControls relies on it when HelperPanelIsVisible is
				// set.
				if ( ctrl is HtmlForm )
				{
					m_helperPanel = new Panel() ; 
					m_helperPanel.ID = string.Format("{0}_panelHelper", ScriptNamePrefix);
					( ctrl as HtmlForm ).Controls.AddAt(0, m_helperPanel);
					break;
				}
			} 
			
			Page.Load += new System.EventHandler(Page_Load);
			base.OnInit( e );
		}

		/// <summary>
		/// Creates the helper panel child controls
		/// </summary>
		protected override void CreateChildControls()
		{
			base.CreateChildControls();
			if ( this.HelperPanelIsVisible )
			{
				Image imgPrint = null; 
				HyperLink lnkPrint = null;   
				// A separator goes in first when the panel already holds controls, so the print
				// links follow that content.
				if( this.HelperPanel.Controls.Count > 0 )
				{
					this.HelperPanel.Controls.Add( new LiteralControl("&nbsp;| ") );
				}
				string s = string.Format("<img src='/Brareza/Images/s.gif' height=1 width='{0}'></img><br />","600px");
				this.HelperPanel.Controls.Add( new LiteralControl(s) );

				imgPrint = new Image();
				imgPrint.ID = string.Format( "{0}_imgPrint", this.ScriptNamePrefix );
				// The localized lnkPrintText string serves as the image's alternate text and,
				// below, as the link text.
				imgPrint.AlternateText = this.ResourceMgr.GetString( "lnkPrintText" );
				imgPrint.BorderWidth = Unit.Pixel( 0 );
				imgPrint.ImageAlign = ImageAlign.AbsMiddle;
				imgPrint.ImageUrl = "/Brareza/Images/icnPrinter.gif";
		        imgPrint.Attributes.Add( "onclick", "window.print()" );
				imgPrint.Style.Add( "cursor", "hand" );
				imgPrint.Style.Add( "margin" , Unit.Pixel( 0 ).ToString() );
				 
				this.HelperPanel.Controls.Add( imgPrint );
				this.HelperPanel.Controls.Add( new LiteralControl("&nbsp;") );
		        // Print text

				lnkPrint = new HyperLink(); 
				lnkPrint.ID = string.Format( "{0}_lnkPrint" , this.ScriptNamePrefix );
				lnkPrint.NavigateUrl = "javascript:void(0)";
				// HyperLink.Text is rendered as raw HTML, so the localized text is encoded first.
				lnkPrint.Text = HttpUtility.HtmlEncode( imgPrint.AlternateText );
				// The link copies the image's onclick, so clicking either one calls
				// window.print().
				lnkPrint.Attributes.Add( "onclick", imgPrint.Attributes["onclick"] );
				this.HelperPanel.Controls.Add( lnkPrint );
				this.HelperPanel.Controls.Add( new LiteralControl("<br>"));
				this.HelperPanel.Controls.Add( new LiteralControl("<hr noshade size=\"0\" width=\"100%\">" ) );
			}
			foreach( Control ctrl in this.Controls )
			{
				if (ctrl is HtmlForm)
				{
					hiddenCtrl_resType.ID = "hiddenSummaryItemDataCtrl";
					// This starting value parses as an information root with no control elements.
					hiddenCtrl_resType.Value = "<information/>";
					(ctrl as HtmlForm).Controls.Add( hiddenCtrl_resType );
				}
			}

		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			LoadPostBackData();
		} 

		private void LoadPostBackData()
		{
			if (!Page.IsPostBack)
				return ;

			try
			{
				string result = hiddenCtrl_resType.Value;
				if( result != string.Empty )
				{
					if( m_DataCollection == null )
					{
						m_DataCollection = new NameValueCollection() ; 
					}
					XmlDocument doc = new XmlDocument();
					// With no resolver, the parser fetches no external DTDs or entities that the
					// posted value refers to.
					doc.XmlResolver = null;
					doc.LoadXml(result); 
					// Expected shape is an information root holding control elements with key and
					// value attributes; for example <information><control key='a'
					// value='1'/></information> gives a=1.
					XmlNodeList datas = doc.SelectNodes("information/control");
					string key; 
					string val;
					foreach( XmlNode node in datas )
					{
						// A missing key or value attribute throws here; the catch logs it, and
						// entries already read stay in the collection. A repeated key is appended,
						// so its values come back comma-joined.
						key = node.Attributes["key"].Value; 
						val = node.Attributes["value"].Value;
						m_DataCollection.Add( key, val );
					}
				}
			}
			catch( Exception exp )
			{
				// Parse failures are logged rather than rethrown, so the page still loads.
				EventLog.ReportException( "Exception occurred when get data from hidden control" ,exp);
			}
			
		} 

		#region ISummaryPagePostBackDataHandler Members

		public NameValueCollection PostBackData
		{
			get
			{
				return m_DataCollection;
			}
		}

		#endregion

		#region ISummaryPagePostBackDataHandler Members

		public string PageHiddenControlId
		{
			get
			{
				// Returns the server-side ID, not the rendered client ID.
				return hiddenCtrl_resType.ID;
			}
		}
		#endregion
	}
}
