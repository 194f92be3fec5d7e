/*
 * Keeps the page's persisted members across requests by storing them both in session state and in
 * an XML document that travels to the browser and back in a hidden input. OnInit reads that
 * document (posted hidden field first, then session, then a new one), records the
 * URL-to-friendly-name mapping in it, and loads the page from a Persister over a SessionStore and
 * an XmlStore, keyed by the lowercased page URL. OnLoad and OnPreRender save the page again and
 * write the updated XML to both the hidden field and session. Render emits a browser-specific
 * client script. LoadPage, SavePage and ErasePage resolve a friendly name to its URL key through a
 * collection kept in session.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.Design;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml;
using Brareza.NS.UI.Controls.Utilities.Persister;


namespace Brareza.NS.UI.Controls.Utilities.Persister
{	
	[ToolboxData("<{0}:PersistenceControl runat=server></{0}:PersistenceControl>")]
	[Designer(typeof(Brareza.NS.UI.Controls.Utilities.Persister.PersistanceControlDesigner))]
	[ToolboxBitmap(typeof(Brareza.NS.UI.Controls.Utilities.Persister.PersistenceControl))]
	public class PersistenceControl : WebControl, INamingContainer
	{
		/// <summary>
		/// Session key under which the client XML document is kept between requests.
		/// </summary>
		private const string XML_STORE_NAME = "{7F247C9D-6A80-409c-8147-2F4DCED28A17}";
		/// <summary>
		/// Session key for the collection that maps page URLs to friendly names.
		/// </summary>
		private const string FRIENDLY_NAMES_COLLECTION = "{F15B8B73-F734-468a-BD58-67A22CE0F09B}";
		/// <summary>
		/// Fallback size applied when Width or Height is set to Unit.Empty.
		/// </summary>
		private readonly static Unit m_cxDefault = (Unit)256;
		private readonly static Unit m_cyDefault = (Unit)56;
		/// <summary>
		/// Carries the whole serialized XML document; GetXmlDocument reads its posted value back by
		/// UniqueID.
		/// </summary>
		HtmlInputText m_txtHidden = new HtmlInputText(Constants.HiddenTextboxType);
		Literal m_litScript = new Literal();
		string m_strScriptFilePath = String.Empty;
		string m_strPageName = String.Empty;
		XmlDocument m_xmlClient = null;
		/// <summary>
		/// Built in OnInit; CreatePersister returns this instance whenever it is already set.
		/// </summary>
		Persister m_persister = null;
		string m_strURL = String.Empty;
		string m_strFriendlyName = String.Empty;
		bool m_bMappingSet = false;

		/// <summary>
		/// Static, so it is shared by every request in the application and maps each Page to its
		/// one PersistenceControl.
		/// </summary>
		private static Hashtable m_htInstances = new Hashtable();

		public Guid InstanceGuid = Guid.Empty;

		public PersistenceControl()
		{
			// EnsureSingleInstance does nothing while Page is still null.
			EnsureSingleInstance();

			Width = m_cxDefault;
			Height = m_cyDefault;
			m_txtHidden.ID = "txtHidden";
			m_litScript.ID = "script";
			Controls.Add(m_txtHidden);
			Controls.Add(m_litScript);
			// The control is hidden by style; Render also clears its size.
			Attributes.Add("style","POSITION: absolute; DISPLAY: none");
		}
		
		
		#region	Overriden Methods

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			// The lowercased URL is the key for loading, saving and the friendly-name mapping.
			m_strURL = this.Page.Request.Url.AbsoluteUri.ToLower();
			// The document must exist before ManageFriendlyNameAndMapping writes its FriendlyNames
			// node and before XmlStore wraps it.
			m_xmlClient = GetXmlDocument();
			ManageFriendlyNameAndMapping(m_strURL);
			// The session store here always uses Guid.Empty, so a later InstanceGuid only matters
			// if CreatePersister has to build the persister itself.
			m_persister = new Persister(new SessionStore(this.Page.Session, Guid.Empty), new XmlStore(m_xmlClient));
			// Returns false when nothing is stored under this URL, and the page keeps its current
			// values.
			m_persister.LoadObject(m_strURL, Page);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			SavePage();
		}

		// Saved again once the postback events have run, as a handler may change a persisted member.
		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			// Saved again after the postback handlers have run so later changes reach the stores.
			SavePage();
		}

		private void SavePage()
		{
			m_persister.SaveObject(m_strURL, Page);
			// The posted hidden field is read first on the next postback, so this copy is what
			// GetXmlDocument will return then.
			m_txtHidden.Value = m_xmlClient.OuterXml;
			this.Page.Session.Add(XML_STORE_NAME, m_xmlClient);
		}
		
		protected override void Render(HtmlTextWriter output)
		{
			// Set on the base properties because the overriding setters would turn Unit.Empty back
			// into the defaults.
			base.Width = Unit.Empty;
			base.Height = Unit.Empty;
			// IE receives the hidden input's ClientID while Netscape 6+ receives its UniqueID.
			if (this.Page.Request.Browser.Browser.Equals("IE") && this.Page.Request.Browser.MajorVersion >= 4)
			{
				m_litScript.Text = "<script src=\"" + ScriptFilePath + "Persister_ie.js\"></script><script id=\"" 
									+ m_litScript.ClientID + "\" language=\"javascript\" >_CreatePersister(\"" 
									+ m_txtHidden.ClientID + "\");</script>";
			}
			else if (this.Page.Request.Browser.Browser.Equals("Netscape") && this.Page.Request.Browser.MajorVersion >= 6)
			{
				m_litScript.Text = "<script src=\"" + ScriptFilePath + "Persister_ns6.js\"></script><script id=\"" 
									+ m_litScript.ClientID + "\" language=\"javascript\" >_CreatePersister(\"" 
									+ m_txtHidden.UniqueID + "\");</script>";
			}
			else 
			{
				// Any other browser makes rendering throw.
				throw new Exception("Persistence control is currently supported only on Internet Explorer 4.0 and above, and Netscape Navigator 6.0 and above.");
			}
			base.Render(output);
		}

		public override void Dispose()
		{
			base.Dispose();
			// Membership is checked by value, but removal is keyed by this control's Page.
			if (m_htInstances.ContainsValue(this))
			{
				m_htInstances.Remove(this.Page);
			}
		}

		#endregion

		#region	Properties

		public string FriendlyName
		{
			get
			{
				return m_strFriendlyName;
			}
			set
			{
				// Before OnInit has set up the mapping, only the local value changes and
				// ManageFriendlyNameAndMapping picks it up; afterwards the session map and the
				// FriendlyNames XML are rewritten at once.
				if (m_bMappingSet) 
				{
					NameObjectCollection collFriendlyNames = GetFriendlyNamesCollection();
					collFriendlyNames[m_strURL] = value;
					SaveFriendlyNamesCollectionToClientXml(collFriendlyNames, m_xmlClient);
				}
				m_strFriendlyName = value;
			}
		}
			
		[Description("Path to the script file. Eg: \"include/\", \"/MyVirtualDir/include\"")]
		public string ScriptFilePath
		{
			get
			{
				return m_strScriptFilePath;
			}
			set
			{
				m_strScriptFilePath = value;
				// Normalized so that Render can append the script file name directly.
				m_strScriptFilePath = StringUtilities.AppendTrailingSlash(m_strScriptFilePath);
			}
		}
		
		[Description("Width of the control")]
		public new Unit Width
		{
			get
			{
				return base.Width;
			}
			set
			{
				// Unit.Empty falls back to the default width of 256.
				if (value == Unit.Empty)
				{
					base.Width = m_cxDefault;
					return;
				}
				base.Width = value;
			}
		}
		
		[Description("Height of the control")]
		public new Unit Height
		{
			get
			{
				return base.Height;
			}
			set
			{
				if(value == Unit.Empty)
				{
					base.Height = m_cyDefault;
					return;
				}
				base.Height = value;
			}
		}
		#endregion

		#region	Public Methods
		public bool LoadPage(string FriendlyName, Page PageToLoad)
		{
			Persister persister = CreatePersister(PageToLoad, InstanceGuid);
			NameObjectCollection collFriendlyNames = GetFriendlyNamesCollection();
			// The collection maps URL to friendly name, so the lookup goes from the name back to
			// its URL key.
			string strURL = collFriendlyNames.FindKey(FriendlyName);
			//First try to load the object with friendlyname as the URL
			if (strURL != null && persister.LoadObject(strURL, PageToLoad))
			{
				return true;
			}
			//try to load with FriendlyName as the key. 
			return persister.LoadObject(FriendlyName, PageToLoad);
		}
		
		public void SavePage(string FriendlyName, Page PageToSave)
		{
			Persister persister = CreatePersister(PageToSave, InstanceGuid);
			NameObjectCollection collFriendlyNames = GetFriendlyNamesCollection();
			string strURL = collFriendlyNames.FindKey(FriendlyName);
			if (strURL != null)
			{
				persister.SaveObject(strURL, PageToSave);
				return;
			}
			try
			{
				// The page's Request may be unavailable; the exception is swallowed and the URL
				// treated as missing.
				strURL = PageToSave.Request.Url.AbsoluteUri.ToString();
			}
			catch 
			{
				strURL = null;
			}
			// With neither a URL nor a friendly name there is no key to save under.
			if (strURL == null && FriendlyName == null)
			{
				throw new NullReferenceException("The friendly name for the page cannot be null, when it's URL cannot be obtained.");
			}
			if (strURL != null)
			{
				persister.SaveObject(strURL, PageToSave);
				return;
			}
			persister.SaveObject(FriendlyName, PageToSave);
		}
		
		public void ErasePage(string FriendlyName)
		{
			Persister persister = CreatePersister(Page, InstanceGuid);
			NameObjectCollection collFriendlyNames = GetFriendlyNamesCollection();
			string strURL = collFriendlyNames.FindKey(FriendlyName);

			if (strURL != null)
			{
				// Erases from the persister's stores first, then from a separately read XML
				// document so the session copy and the hidden field drop it too.
				if (persister.Contains(strURL))
				{
					persister.EraseObject(strURL);
					XmlDocument xmlClient = GetXmlDocument();
					XmlStore xmlStore = new XmlStore(xmlClient);		
					Persister xmlPersister = new Persister(xmlStore);
					xmlPersister.EraseObject(strURL);
					this.Page.Session.Add(XML_STORE_NAME, xmlClient);
					m_txtHidden.Value = xmlClient.OuterXml;
					return;
				}
			}
			else if (persister.Contains(FriendlyName))
			{
				persister.EraseObject(FriendlyName);
				XmlDocument xmlClient = GetXmlDocument();
				XmlStore xmlStore = new XmlStore(xmlClient);		
				new Persister(xmlStore).EraseObject(FriendlyName);
				this.Page.Session.Add(XML_STORE_NAME, xmlClient);
				m_txtHidden.Value = xmlClient.OuterXml;
			}
		}
		#endregion
		
		#region	Helper Methods
		private XmlDocument GetXmlDocument()
		{
			XmlDocument xmlDoc = null;
			// Priority: non-empty posted hidden field, then the session copy, then an empty
			// document.
			if (Page.IsPostBack)
			{
				string xmlStr = Page.Request[m_txtHidden.UniqueID];
				if (xmlStr != null && xmlStr != string.Empty)
				{
					xmlDoc = new XmlDocument();
					// External resources referenced by the posted text are not resolved while
					// parsing.
					xmlDoc.XmlResolver = null;
					xmlDoc.LoadXml(xmlStr);
				}
			}
			if (xmlDoc == null)
			{
				xmlDoc = (XmlDocument) this.Page.Session[XML_STORE_NAME];
			}
			if (xmlDoc == null)
			{
				xmlDoc = new XmlDocument();
			}
			return xmlDoc;
		}
		
		private Persister CreatePersister(Page PageInContext, Guid InstanceGuid)
		{
			bool bInitialized = false;
			// Only builds a persister when OnInit has not already done so.
			if (m_persister == null)
			{
				m_xmlClient = GetXmlDocument();
				try
				{
					m_persister = new Persister(new SessionStore(PageInContext.Session, InstanceGuid), new XmlStore(m_xmlClient));
					bInitialized = true;
				}
				catch {}
				//If SessionStore cannot be created try to create it using Session variable of the current page.
				//This happens when we try to persist inproc,
				//in this case SessionStore.Flush() will not flush it's content to other pages.
				if (!bInitialized)
				{
					try
					{
						// Retries with this control's own page session when the given page's
						// session could not be used.
						m_persister = new Persister(new SessionStore(this.Page.Session, InstanceGuid), new XmlStore(m_xmlClient));
						bInitialized = true;
					}
					catch{}
					finally
					{
						if (!bInitialized)
						{
							//if all efforts fail create the persister with XmlStore.
							m_persister = new Persister(new XmlStore(m_xmlClient));
							bInitialized = true;
						}
					}
				}
			}
			return m_persister;
		}

		/// <summary>
		/// Throws when a different control is already registered for the same Page; the same
		/// control may call it repeatedly.
		/// </summary>
		internal void EnsureSingleInstance()
		{
			if (Page != null)
			{
				if (m_htInstances.ContainsKey(Page))
				{
					object o = m_htInstances[Page];
					if (!o.Equals(this))
					{
						throw new Exception("Only one Persistence Control can be placed on one page");
					}
				}
				else
				{
					m_htInstances.Add(Page, this);
				}
			}
		}

		private NameObjectCollection GetFriendlyNamesCollection()
		{
			// Created lazily, once per session.
			NameObjectCollection collNames = (NameObjectCollection)Page.Session[FRIENDLY_NAMES_COLLECTION];
			if (collNames == null)
			{
				collNames = new NameObjectCollection();
				this.Page.Session[FRIENDLY_NAMES_COLLECTION] = collNames;
			}
			return collNames;
		}
		
		private void ManageFriendlyNameAndMapping(string strURL)
		{
			NameObjectCollection collNames = GetFriendlyNamesCollection();
			if (m_strFriendlyName != string.Empty)
			{
				collNames[strURL] = FriendlyName;
			}
			else
			{
				m_strFriendlyName = strURL;
				collNames[strURL] = FriendlyName;
			}
			SaveFriendlyNamesCollectionToClientXml(collNames, m_xmlClient);
			// From here on the FriendlyName setter writes through to the session map and the XML.
			m_bMappingSet = true;
		}
	
		private void SaveFriendlyNamesCollectionToClientXml(NameObjectCollection collNames, XmlDocument xmlClient)
		{
			// The root element is created if missing; the FriendlyNames node is cleared and
			// refilled so it holds exactly the current collection.
			XmlNode xmlNode = xmlClient.SelectSingleNode("//PersistedObjects");
			if (xmlNode == null)
			{
				xmlNode = xmlClient.CreateElement("PersistedObjects");
				xmlClient.AppendChild(xmlNode);
			}
			XmlNode xmlNodeFriendlyNames = xmlClient.SelectSingleNode("//FriendlyNames");
			if (xmlNodeFriendlyNames == null)
			{
				xmlNodeFriendlyNames = xmlClient.CreateElement("FriendlyNames");
				// Placed under the document element, which is the PersistedObjects node when it
				// was created just above.
				xmlClient.DocumentElement.AppendChild(xmlNodeFriendlyNames);
			}
			else
			{
				xmlNodeFriendlyNames.RemoveAll();
			}
			xmlNodeFriendlyNames.AppendChild(collNames.SaveToXml(xmlClient));
		}
		#endregion
	}
}
