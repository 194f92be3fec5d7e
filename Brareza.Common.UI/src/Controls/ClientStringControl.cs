/*
 * Carries a table of named strings from the server to client script and back. In OnPreRender each
 * instance merges its strings into one table shared through Page.Items, and the first instance to
 * pre-render hooks PreRenderComplete so that table is written once as XML into a hidden form
 * field. A script block, also emitted once per page, lets client code look strings up by name in
 * that field. On postback, OnLoad parses the posted field and adds the pairs this instance does
 * not already hold.
 */
using System;
using System.IO;
using System.Collections;
using System.ComponentModel;
using System.Text;
using System.Xml;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.WebControls;
using Brareza.SV.Resources;

namespace Brareza.Common.UI.Controls
{
    [
    ToolboxData("<{0}:ClientStringControl runat=server></{0}:ClientStringControl>"),
    DefaultProperty("Text")
    ]
    public class ClientStringControl : WebControl, INamingContainer
    {
        // ------------------------------------------------------------
        // member variables
        // ------------------------------------------------------------
        [field: NonSerialized]
        private ResourceManagerEx m_resMgr;

        /// <summary>
        /// Hashtable.Add throws on a duplicate key, so code that may repeat a key checks Contains
        /// first, as ParseHiddenField does.
        /// </summary>
        private Hashtable m_StringsTable;
        private string controlText;
        private const string ResourceHiddenFieldName = "ResourceCtrl_Resources"; // this must only contain letters and '_'

        public ClientStringControl()
        {
            m_StringsTable = new Hashtable(10);
        }

        [Bindable(true)]
        [Category("Appearance")]
        [DefaultValue("ClientStringControl")]
        public string Text
        {
            get
            {
                return controlText;
            }

            set
            {
                controlText = value;
            }
        }

		public void Add (string key, string sValue)
		{
			if (m_StringsTable != null)
				m_StringsTable.Add (key, sValue);
		}
		public void Remove (string key)
		{
			if (m_StringsTable != null)
				m_StringsTable.Remove (key);
		}

		public bool Contains (string key)
		{
			return ((m_StringsTable != null) && m_StringsTable.Contains (key));
		}

		/// <summary>
		/// An unknown key and a key stored with a null value both give the empty string.
		/// </summary>
		public string GetString (string key)
		{
			if (m_StringsTable != null)
			{
				object oVal = m_StringsTable [key];
				if (oVal != null)
					return ((string)oVal);
			}
			return (string.Empty);
		}

		public void Clear ()
		{
			if (m_StringsTable != null)
				m_StringsTable.Clear ();
		}
	
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad (e);

            // Form returns null when the field was not posted; an empty value is skipped too,
            // since LoadXml throws on it.
            if (Page.Request.Form[ResourceHiddenFieldName] != null)
            {
                string sXMLText = Page.Request.Form[ResourceHiddenFieldName];
                if ((sXMLText != null) && (sXMLText != string.Empty))
                    ParseHiddenField (sXMLText);
            }       
        }

		protected override void OnPreRender(EventArgs e)
		{
            RenderScriptBlock ();
            // Every instance merges its strings into one page-wide table, which is registered once
            // under the shared field name after all instances have pre-rendered.
            Hashtable pageStrings = (Hashtable)Page.Items["ResourceCtrl_PageStrings"];
            // Only the first instance finds no table, so only it subscribes RegisterPageStrings.
            // When two instances hold the same key, the value from the one that pre-rendered first
            // is kept.
            if (pageStrings == null)
            {
                pageStrings = new Hashtable(10);
                Page.Items["ResourceCtrl_PageStrings"] = pageStrings;
                Page.PreRenderComplete += new EventHandler(RegisterPageStrings);
            }
            foreach (DictionaryEntry entry in m_StringsTable)
            {
                if (!pageStrings.Contains(entry.Key))
                    pageStrings.Add(entry.Key, entry.Value);
            }

            base.OnPreRender (e);
		}

        private void RegisterPageStrings(object sender, EventArgs e)
        {
            // update the hidden field
            Hashtable ownStrings = m_StringsTable;
            // RenderStringsTable reads only m_StringsTable, so the page table is swapped in for
            // the call and this instance's own table restored after it.
            m_StringsTable = (Hashtable)Page.Items["ResourceCtrl_PageStrings"];
            string currData = RenderStringsTable ();
            m_StringsTable = ownStrings;
            Page.ClientScript.RegisterHiddenField (ResourceHiddenFieldName, currData);
        }

	    protected override void Render(HtmlTextWriter writer)
	    {
            // render our children inline
            RenderChildren(writer);
	    }

        protected  void RenderScriptBlock()
		{
			string key = "ResourceCtrl_ScriptBlock";
            // Keying by type and a fixed name makes all instances share one registration, so the
            // script is emitted once per page.
            if (!Page.ClientScript.IsClientScriptBlockRegistered (typeof(ClientStringControl), key))
			{
                Page.ClientScript.RegisterClientScriptBlock(typeof(ClientStringControl), key, GetScriptBlock());
			}
		}

		/// <summary>
		/// Writes a resources root with one data element per entry, holding the key in a name
		/// attribute and the text in a child value element, the shape that ParseHiddenField and the
		/// client query both read.
		/// </summary>
		protected string RenderStringsTable ()
		{
			// add data items
			StringBuilder sData = new StringBuilder (1024);
			System.IO.StringWriter strWriter = new System.IO.StringWriter(sData);
			XmlTextWriter XMLWrite = new XmlTextWriter(strWriter);
			XMLWrite.WriteStartElement ("resources");										// <resources>
			IDictionaryEnumerator enumerator = m_StringsTable.GetEnumerator ();
			while (enumerator.MoveNext ())
			{
				XMLWrite.WriteStartElement ("data");										// <data>
				XMLWrite.WriteAttributeString ("name", (string) enumerator.Entry.Key);
				XMLWrite.WriteElementString ("value", (string) enumerator.Entry.Value);		// <value>
				XMLWrite.WriteEndElement ();												// </data>
			}
			XMLWrite.WriteEndElement();														// </resources>

            return sData.ToString ();
        }

        /// <summary>
        /// The client GetString loads the hidden field into an MSXML document on first use and
        /// returns the text of the data element whose name matches the key, or an empty string; if
        /// the field is absent the load is retried on each call.
        /// </summary>
        protected string GetScriptBlock()
        {
            StringBuilder script = new StringBuilder(512);
			script.Append ("<script language=\"javascript\"> \r\n");
			script.Append ("<!--\r\n");
				// global vars
			script.Append ("\tvar gResourceCtrl_HiddenFieldName = \"" + ResourceHiddenFieldName + "\"; \r\n");  // global
			script.Append ("\tvar gResourceDocument = null; \r\n");
				// global functions
			script.Append ("   function GetString(key) \r\n");
			script.Append ("   {  ");
			script.Append ("\t\tif(gResourceDocument == null)\r\n");
			script.Append ("           LoadResourceDocument(); \r\n");
			script.Append ("        if(gResourceDocument != null) \r\n");
			script.Append ("        {  \r\n");
			script.Append ("          var query = \"//data[@name='\" + key + \"']\"; \r\n");
			script.Append ("          var node = gResourceDocument.selectSingleNode(query); \r\n");
			script.Append ("          if(node) \r\n");
			script.Append ("\t\t  { \r\n");
			script.Append ("            return node.text; \r\n");
			script.Append ("\t\t  }  \r\n");
  			script.Append ("        }  \r\n");
  			script.Append ("       return \"\"; \r\n");
  			script.Append ("   }  \r\n");
  
			script.Append ("    function LoadResourceDocument() \r\n");
			script.Append ("    {   \r\n");
			script.Append ("       var oData; \r\n");
			script.Append ("       oData = document.getElementById(gResourceCtrl_HiddenFieldName); \r\n");
			script.Append ("       if(oData) \r\n");
			script.Append ("       { \r\n");
			script.Append ("          gResourceDocument = new ActiveXObject(\"Msxml2.DOMDocument\"); \r\n");
			script.Append ("          gResourceDocument.loadXML(oData.value); \r\n");
			script.Append ("       } \r\n");
			script.Append ("    } \r\n");

  			script.Append ("\t// --> \r\n");
			script.Append ("</script>\r\n");

            return script.ToString ();
        }

		protected void ParseHiddenField (string xmlText)	
		{
            try
            {
                XmlDocument doc = new XmlDocument ();
                // With no resolver, DTDs or external entities named in the posted text are not
                // fetched.
                doc.XmlResolver = null;
                doc.LoadXml (xmlText);
                XmlElement root = doc.DocumentElement;
                XmlNodeList nodeList = root.SelectNodes ("//data");
                string key = String.Empty, value = String.Empty;
                XmlElement valueElement;

                // parse data elements
                foreach (XmlElement node in nodeList)
                {
                    key = node.GetAttribute ("name");
                    valueElement = (XmlElement)node.SelectSingleNode ("value");
                    if (valueElement != null)
                        value = valueElement.InnerText;

                    // Empty keys or values are dropped, and keys already present keep their value,
                    // so strings added before OnLoad win over posted ones.
                    if ((key != string.Empty) && (value != string.Empty) && !Contains (key))
                        Add (key, value);

                    // Resetting stops a data element without a value child from taking the
                    // previous element's text: a with value x, then b with none, adds a=x and
                    // skips b.
                    key = String.Empty;
                    value = String.Empty;
                }
            }
            catch (Exception e)
            {
				// Malformed posted XML or any other failure surfaces as InvalidOperationException
				// wrapping the original error.
				throw new InvalidOperationException ("Error parsing text from client", e);
            }
        }

        private ResourceManagerEx ResourceMgr
        {
            get
            {
                // Created on first access and reused; the field is not serialized, so after
                // deserialization it is rebuilt here.
                lock (this)
                {
                    if (m_resMgr == null)
                        m_resMgr = new ResourceManagerEx(MethodBase.GetCurrentMethod().ReflectedType);
                }
                return m_resMgr;
            }
        }
    }
}
