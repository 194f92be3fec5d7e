using System;
using System.Collections;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.IO;
using System.Xml;
using System.Text;
using System.Resources;
using System.Reflection;
using Brareza.NS.Utilities;

namespace Brareza.NS.UI.Controls
{
	/// <summary>
	/// this class is used to handle resource strings for the client side display of 
	/// strings. it takes a list of key/value strings in edit time and renders them into
	/// javascsript variables in a hidden fields. the user can then retrieve them using the 
	/// GetString function.
	/// </summary>
	[ObsoleteAttribute("This class will be removed or made internal to the platform.", false)]
	[DefaultProperty("Text"), 
		ToolboxData("<{0}:ClientStringControl runat=server></{0}:ClientStringControl>")]
	public class ClientStringControl : WebControl, INamingContainer
	{

		/// <summary>
		/// The same field name is used by every instance, so two of these controls on one page
		/// share one hidden field and one posted value.
		/// </summary>
		const string ResourceHiddenFieldName = "ResourceCtrl_Resources";

		// table of internal strings
		private Hashtable m_StringsTable;
		[DefaultValue("ClientStringControl"), Category("Appearance"), Bindable(true)]
		public string Text
		{
			get {	return controlText; }
			set { controlText = value;	}
		}
		private string controlText;

		[NonSerialized()]
		private BrarezaResourceManager m_resMgr = null;

		/// <summary>
		/// default constructor
		/// </summary>
		public ClientStringControl() :base()
		{
			// The table starts empty; strings come from Add calls or from the posted hidden field
			// in OnLoad.
			this.m_StringsTable = new Hashtable(10);
		}

		/// <summary>
		/// Add a new string to the resource, to display to the client
		/// </summary>
		/// <param name="key"></param>
		/// <param name="sValue"></param>
		public void Add(string key, string sValue)
		{
			if(null != this.m_StringsTable)
			{
				// Hashtable.Add throws on a duplicate key, so callers that may repeat a key should
				// check Contains first.
				this.m_StringsTable.Add(key,sValue);
			}
		}

		/// <summary>
		/// Remove a string from the resource, to display to the client
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		public void Remove(string key)
		{
			if(null != this.m_StringsTable)
			{
				this.m_StringsTable.Remove(key);
			}
		}

		/// <summary>
		/// does the control have an entry for this key
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		public bool Contains(string key)
		{
			bool bRet = false;

			if(null != this.m_StringsTable)
			{
				bRet = this.m_StringsTable.Contains(key);
			}
			return bRet;
		}

		/// <summary>
		/// get a string based on its key
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		public string GetString(string key)
		{
			if(null != this.m_StringsTable)
			{
				// get the string in Value
				object value = m_StringsTable[key];
				if(null != value)
				{
					return (string)value;
				}
			}
			// A missing key gives an empty string, not null, so callers cannot tell a missing key
			// from an empty value.
			return string.Empty;
		}

		/// <summary>
		/// Clear out all strings from the local table, so we can begin again
		/// </summary>
		/// <returns></returns>
		public void Clear()
		{
			if(null != this.m_StringsTable)
			{
				m_StringsTable.Clear();
			}
		}

		/// <summary>
		/// when the control is loaded into the page then check to see if the data has been 
		/// returned from the requesting client
		/// </summary>
		/// <param name="e"></param>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// check if the hidden field was posted back by the client
			if(null != this.Page.Request.Form[ResourceHiddenFieldName])
			{
				// Only a non-empty value is parsed; an empty field would fail to load as XML.
				string value = this.Page.Request.Form[ResourceHiddenFieldName];
				if((null != value) && (string.Empty != value))
				{
					this.ParseHiddenField(value);
				}
			}
		}

		/// <summary>
		/// on pre-render create a complete XML block of the string table and insert
		/// a hidden field, and a script block into the page to handle the
		/// retrieval of these strings
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPreRender(EventArgs e)
		{
			// create a string of the xml string table
			string sXML = this.RenderStringsTable();
			// render the script block out to the output
			this.RenderScriptBlock();			
			// insert in a hidden field
			this.Page.RegisterHiddenField(ResourceHiddenFieldName,sXML);


			base.OnPreRender(e);
		}

		/// <summary>
		/// since we have now rendered the resources into the page as a hidden
		/// field just render the children in this case
		/// </summary>
		/// <param name="writer"></param>
		protected override void Render(HtmlTextWriter writer)
		{
			// Only the children are written; the strings reach the page through the hidden field
			// and script block registered in OnPreRender.
			this.RenderChildren(writer);
		}

		/// <summary>
		/// outputs the script block to the client that is used to get the
		/// strings from the client side
		/// </summary>
		protected void RenderScriptBlock()
		{
			string val = "ResourceCtrl_ScriptBlock";
			// The block is registered once per page by type and key, so several controls emit one
			// copy of the script.
			if(!this.Page.ClientScript.IsClientScriptBlockRegistered(typeof(ClientStringControl), val))
			{
				this.Page.ClientScript.RegisterClientScriptBlock(typeof(ClientStringControl), val,this.GetScriptBlock());
			}
		}

		/// <summary>
		/// returns the xml string of the internal strings
		/// </summary>
		/// <returns></returns>
		protected string RenderStringsTable()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder(1024);
			TextWriter tw = new  StringWriter(sb);			
			// XmlTextWriter escapes keys and values, so any text survives the round trip to the
			// client and back.
			XmlTextWriter xmlwriter = new XmlTextWriter(tw);

			xmlwriter.WriteStartElement("resources");

			IDictionaryEnumerator enumerator = this.m_StringsTable.GetEnumerator();
			while(enumerator.MoveNext())
			{
				xmlwriter.WriteStartElement("data");
				xmlwriter.WriteAttributeString("name",(string)enumerator.Entry.Key);
				xmlwriter.WriteElementString("value",(string)enumerator.Entry.Value);
				xmlwriter.WriteEndElement();
			}

			xmlwriter.WriteEndElement();
			return sb.ToString();
		}

		/// <summary>
		/// returns a string that has the javascript functions to retrieve the strings
		/// from the code block
		/// </summary>
		/// <returns></returns>
		protected string GetScriptBlock()
		{

			// now append the code-block to the document

			System.Text.StringBuilder sb = new System.Text.StringBuilder(512);
			sb.Append("<script language=\"javascript\"> \r\n");
			sb.Append("<!--\r\n");
			sb.Append("\tvar gResourceCtrl_HiddenFieldName = \"" + ResourceHiddenFieldName + "\"; \r\n");
			sb.Append("\tvar gResourceDocument = null; \r\n");
			sb.Append("   function GetString(key) \r\n");
			sb.Append("   {  ");
			sb.Append("\t\tif(gResourceDocument == null)\r\n");
			sb.Append("           LoadResourceDocument(); \r\n");
			sb.Append("        if(gResourceDocument != null) \r\n");
			sb.Append("        {  \r\n");
			// The key goes into the XPath query unescaped, so keys are expected to hold no single
			// quote.
			sb.Append("          var query = \"//data[@name='\" + key + \"']\"; \r\n");
			sb.Append("          var node = gResourceDocument.selectSingleNode(query); \r\n");
			sb.Append("          if(node) \r\n");
			sb.Append("\t\t  { \r\n");
			sb.Append("            return node.text; \r\n");
			sb.Append("\t\t  }  \r\n");
			sb.Append("        }  \r\n");
			sb.Append("       return \"\"; \r\n");
			sb.Append("   }  \r\n");

			sb.Append("    function LoadResourceDocument() \r\n");
			sb.Append("    {   \r\n");
			sb.Append("       var oData; \r\n");
			sb.Append("       oData = document.getElementById(gResourceCtrl_HiddenFieldName); \r\n");
			sb.Append("       if(oData) \r\n");
			sb.Append("       { \r\n");
			// The client loads the field into an MSXML document through ActiveX, so lookups only
			// work where that object can be created.
			sb.Append("          gResourceDocument = new ActiveXObject(\"Msxml2.DOMDocument\"); \r\n");
			sb.Append("          gResourceDocument.loadXML(oData.value); \r\n");
			sb.Append("       } \r\n");
			sb.Append("    } \r\n");
			sb.Append("\t// --> \r\n");
			sb.Append("</script>\r\n");
			return sb.ToString();
		}

		/// <summary>
		/// takes the xml fragment in the hidden field,
		/// and adds in the new strings in the hidden field to the current table
		/// </summary>
		/// <param name="xmlText"></param>
		protected void ParseHiddenField(string xmlText)
		{

			// load the xml into our internal string table
			try
			{
				XmlDocument xmlDoc = new XmlDocument();
				// A null resolver stops the posted XML from loading external entities or DTDs.
				xmlDoc.XmlResolver = null;
				xmlDoc.LoadXml(xmlText);

				// the root of the node is;
				XmlElement xmlRoot = xmlDoc.DocumentElement;
				
				// parse all the data string into the resources table
				XmlNodeList resourceNodes = xmlRoot.SelectNodes("//data");
				// parse the all of the data values
				foreach(XmlElement dataElement in resourceNodes)
				{
					// get the attributes of the data element,
					string sValue = String.Empty;
					string sKey = String.Empty;

					sKey = dataElement.GetAttribute("name");

					XmlElement xmlValue = (XmlElement)dataElement.SelectSingleNode("value");
					if(null != xmlValue)
					{
						//get the text of the value
						sValue = xmlValue.InnerText;
					}

					// Entries with an empty key or value are dropped, and keys already in the
					// table keep their server-side value.
					if((string.Empty != sKey) &&
						(string.Empty != sValue) &&
						(false == this.Contains(sKey)))
					{
						// add into the control table 
						this.Add(sKey,sValue);
					}
					// reset between elements
					sKey=string.Empty;
					sValue = string.Empty;
				}
			}
			catch(Exception ex)
			{
				// Any parse failure, including malformed XML from the client, surfaces as one
				// exception type with the cause kept as the inner exception.
				throw new InvalidOperationException("Error parsing text from client",ex);
			}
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
				// Locking on the instance makes creation happen once even if two threads read the
				// property together.
				lock(this)
				{
					if (m_resMgr == null)
					{
						m_resMgr = new BrarezaResourceManager(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType);
					}
				}
				return m_resMgr;
			}
		}
	}
}
