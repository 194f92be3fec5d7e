using System;
using System.Collections.Specialized;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using Brareza.DotNetLib.UI.Web;
using Brareza.DotNetLib.Xml;

namespace Brareza.TaskManagement.UI.Controls.Grid
{
	/// <summary>
	/// A grid whose rows the page's grid script (BrarezaGrid) fetches from BrarezaGridCallbackHandler: the
	/// control keeps its data provider in the session under SessionGuid and writes the client object
	/// g_&lt;ClientID&gt; with the callback URL and the options. Options the user changes come back in a hidden field.
	/// </summary>
	public class BrarezaGridControl : WebControl, INamingContainer, IPostBackDataHandler
	{
		private readonly SimpleContextMenu m_contextMenu = new SimpleContextMenu();

		public event BrarezaGridControlPersonalizationSetDelgate OnPersonalizationSet;

		public BrarezaGridControl() : base(HtmlTextWriterTag.Div)
		{
		}

		public BrarezaGridControlOptions Options
		{
			get
			{
				BrarezaGridControlOptions options = (BrarezaGridControlOptions)ViewState["Options"];
				if (options == null)
				{
					options = new BrarezaGridControlOptions();
					ViewState["Options"] = options;
				}
				return options;
			}
			set { ViewState["Options"] = value; }
		}

		/// <summary>
		/// Where the callback handler loads the rows from; kept in the session for it.
		/// </summary>
		public IGridDataTableProvider DataProvider { get; set; }

		public Guid SessionGuid
		{
			get
			{
				if (ViewState["SessionGuid"] == null)
				{
					ViewState["SessionGuid"] = Guid.NewGuid();
				}
				return (Guid)ViewState["SessionGuid"];
			}
		}

		public SimpleContextMenu ContextMenu
		{
			get { return m_contextMenu; }
		}

		public BrarezaGridControlSelectionCriteria Selection
		{
			get { return (BrarezaGridControlSelectionCriteria)ViewState["Selection"]; }
			set { ViewState["Selection"] = value; }
		}

		/// <summary>
		/// The name of the grid's script object.
		/// </summary>
		public string ClientSideGridObject
		{
			get { return "g_" + ClientID; }
		}

		public string ClientSideOnRowClick { get; set; }

		public string ClientSideOnRowDoubleClick { get; set; }

		public string ClientSideOnContextMenuShow { get; set; }

		public string ClientSideRefreshFunction { get; set; }

		private string OptionsFieldName
		{
			get { return UniqueID + "$options"; }
		}

		public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
		{
			string xml = postCollection[OptionsFieldName];
			if (string.IsNullOrEmpty(xml))
			{
				return false;
			}
			BrarezaGridControlOptions options = new BrarezaGridControlOptions();
			using (StringReader sr = new StringReader(xml))
			using (XmlTextReader reader = new XmlTextReader(sr))
			{
				reader.DtdProcessing = DtdProcessing.Prohibit;
				reader.XmlResolver = null;
				XmlTextReaderHelper.MoveToExpectedNode(reader, "gridOptions");
				options.FromXml(reader);
			}
			Options = options;
			return true;
		}

		public void RaisePostDataChangedEvent()
		{
			BrarezaGridControlPersonalizationSetDelgate handler = OnPersonalizationSet;
			if (handler != null)
			{
				handler(Options);
			}
		}

		protected override void CreateChildControls()
		{
			m_contextMenu.ID = "m_menu";
			Controls.Add(m_contextMenu);
		}

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			Page.RegisterRequiresPostBack(this);
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			EnsureChildControls();
			HttpContext.Current.Session[string.Format("{0}.DataProvider", SessionGuid)] = DataProvider;
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			StringWriter sw = new StringWriter();
			using (XmlTextWriter xw = new XmlTextWriter(sw))
			{
				Options.ToXml(xw);
			}
			string optionsXml = sw.ToString();

			writer.AddAttribute(HtmlTextWriterAttribute.Type, "hidden");
			writer.AddAttribute(HtmlTextWriterAttribute.Name, OptionsFieldName);
			writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID + "_options");
			writer.AddAttribute(HtmlTextWriterAttribute.Value, optionsXml);
			writer.RenderBeginTag(HtmlTextWriterTag.Input);
			writer.RenderEndTag();

			RenderChildren(writer);

			string callbackUrl = string.Format("/Brareza/TaskManagement/BrarezaNSHttpHandler.aspx?HandlerGuid={0}&SessionGuid={1}",
				typeof(BrarezaGridCallbackHandler).GUID, SessionGuid);
			BrarezaGridControlSelectionCriteria selection = Selection;
			writer.WriteLine("<script type=\"text/javascript\">");
			writer.WriteLine("var {0} = new BrarezaGrid('{1}', '{2}', '{3}', {{ onRowClick: '{4}', onRowDoubleClick: '{5}', onContextMenuShow: '{6}', refresh: '{7}', selectColumn: '{8}', selectValue: '{9}' }});",
				ClientSideGridObject, ClientID, JavascriptHelper.EscapeScriptString(callbackUrl), m_contextMenu.ClientID,
				JavascriptHelper.EscapeScriptString(ClientSideOnRowClick), JavascriptHelper.EscapeScriptString(ClientSideOnRowDoubleClick),
				JavascriptHelper.EscapeScriptString(ClientSideOnContextMenuShow), JavascriptHelper.EscapeScriptString(ClientSideRefreshFunction),
				JavascriptHelper.EscapeScriptString(selection != null ? selection.DataColumn : null),
				JavascriptHelper.EscapeScriptString(selection != null ? selection.Value : null));
			writer.WriteLine("</script>");
		}
	}
}
