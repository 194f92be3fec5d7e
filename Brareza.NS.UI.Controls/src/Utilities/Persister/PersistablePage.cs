using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Xml;


namespace Brareza.NS.UI.Controls.Utilities.Persister
{
	/// <summary>
	/// Page whose state is kept in session and in client side XML between requests.
	/// </summary>
	public class PersistablePage : Page
	{
		#region Private data members

		private const string XML_STORE_NAME_FORMAT = "{{7F247C9D-6A80-409c-8147-2F4DCED28A17}}{0}";
		private const string HIDDEN_TEXT_NAME = "HIDDEN__xmlPersistablePage__HIDDEN";
		private const string FRIENDLY_NAMES_COLLECTION_FORMAT = "{{FD250B1D-A7B5-4f5d-B54B-F005E9BC8752}}{0}";

		/// <summary>
		/// Xml control that carries the state document to the client
		/// </summary>
		private System.Web.UI.WebControls.Xml m_xmlServer;

		private string m_strBehaviourPath = "include/";
		
		/// <summary>
		///	Friendly name of this object
		/// </summary>
		private string m_strFriendlyName = null;

		/// <summary>
		/// Contains a mapping between friendly names and fully qualified URLs within the application
		/// </summary>
		private NameObjectCollection m_FriendlyNamesCollection = null;

		#endregion

		#region Public data members
		[CommandLineArgument(typeof(Brareza.NS.UI.Controls.Utilities.Converters.GuidConverter), Required = false)]
		public Guid InstanceGuid = Guid.Empty;
		#endregion

		#region Events

		public delegate void PersistenceEventHandler();
		
		public event PersistenceEventHandler PageLoad;
		public event PersistenceEventHandler PageSave;

		#endregion
		
		#region Constuctors and destructors

		/// <summary>
		/// Sets up all private and public data members to their defaults
		/// </summary>
		public PersistablePage()
		{
			// Set up the events
			InitEventHandlersAndMembers();
		}

		public PersistablePage(string FriendlyName)
		{
			// Set the friendly name of the page
			m_strFriendlyName = FriendlyName;

			// Set up the events
			InitEventHandlersAndMembers();
		}

		#endregion

		#region Protected members

		/// <summary>
		/// The URL of this page
		/// </summary>
		protected string PageURL
		{
			get
			{
				try
				{
					// Resulting URL should be decoded, since some browsers (Firefox) send it URL encoded
					return System.Web.HttpUtility.UrlDecode(Page.Request.Url.AbsoluteUri);
				}
				catch (HttpException)
				{
					return null;
				}
			}
		}

		/// <summary>
		/// The name that this page should be referred by regardless of its URL.
		/// This could be the URL for a generic page
		/// </summary>
		protected string FriendlyName
		{
			get
			{
				// If no friendly name has been set, use default
				if (m_strFriendlyName == null)
					return PageURL;
				else
					return m_strFriendlyName;
			}
			set
			{
				MapUrlAndFriendlyName(FriendlyNamesCollection, PageURL, value);
				m_strFriendlyName = value;

				// Save the mapping to session for future use
				Session[String.Format(FRIENDLY_NAMES_COLLECTION_FORMAT, InstanceGuid.ToString("B").ToUpper())] = FriendlyNamesCollection;

				// Save the mapping info to XML
				SaveFriendlyNamesCollectionToClientXml();
			}
		}

		public string BehaviourPath
		{
			get
			{
				return m_strBehaviourPath;
			}
			set
			{
				m_strBehaviourPath = value;
				m_strBehaviourPath = StringUtilities.AppendTrailingSlash(m_strBehaviourPath);
			}
		}

		/// <summary>
		/// Contains a mapping between friendly names and fully qualified URLs
		/// </summary>
		private NameObjectCollection FriendlyNamesCollection
		{
			get	
			{
				// If we don't have a member instance of this mapping, we need to load it from the mapping in the Session
				if (m_FriendlyNamesCollection == null)
				{
					m_FriendlyNamesCollection = (NameObjectCollection) Session[String.Format(FRIENDLY_NAMES_COLLECTION_FORMAT, InstanceGuid.ToString("B").ToUpper())];
					
					if (m_FriendlyNamesCollection == null)
					{
						m_FriendlyNamesCollection = new NameObjectCollection();
					}
				}
				
				return m_FriendlyNamesCollection; 
			}
			set	
			{
				m_FriendlyNamesCollection = value; 
			}
		}

		#endregion
		
		#region Protected methods

		/// <summary>
		/// Loads up a Persistable page
		/// </summary>
		/// <param name="FriendlyName">The friendly name of the page as specified through the FriendlyName property</param>
		/// <param name="Page">The page object to load the stored state into</param>
		/// <returns>True if a state could be located</returns>
		public bool LoadPage(string FriendlyName, PersistablePage Page)
		{
			// This is the XML document that will hold all state information for use in the client
			XmlDocument xmlStateDocument = null;

			// Is this the first hit on the page?
			if ((m_xmlServer == null) || (m_xmlServer.Document == null))
			{
				// Load up the XML based persistance
				xmlStateDocument = LoadXmlStore();
			}
			else
			{
				// Use the exising document to store the state in
				xmlStateDocument = m_xmlServer.Document;
			}

			// Create the XML backing store
			XmlStore xmlStore = new XmlStore(xmlStateDocument);

			// Create the session backing store
			SessionStore sessionStore = new SessionStore(Session, InstanceGuid);

			// Create the persister class
			Persister persistor = new Persister(new IBackingStore[] { sessionStore, xmlStore });

			// First try loading up on our friendly name
			if (!persistor.LoadObject(FriendlyName, Page))
			{
				// No state found using friendly name try URL
				string strFullyQualifiedURL = (string) FriendlyNamesCollection[FriendlyName];

				// If was not a "mapped" friendly name, use the page URL by default.
				if (strFullyQualifiedURL == null)
					strFullyQualifiedURL = Page.PageURL;

				// No state found using friendly name and URL
				if (!persistor.LoadObject(strFullyQualifiedURL, Page))
				{
					// No state found using friendly name and URL, try the fully qualified URL
					// This is done so that pages might get persisted by their "normal URL"

					// Convert to a fully qualified URL
					strFullyQualifiedURL = StringUtilities.GetFullyQualifiedURL(FriendlyName, this);

					// No state found using friendly name and URL, try the fully qualified URL
					if (!persistor.LoadObject(strFullyQualifiedURL, Page))
					{
						return false;
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Saves the state of a Persistable page
		/// </summary>
		/// <param name="FriendlyName">The friendly name of the page as specified through the FriendlyName property</param>
		/// <param name="Page">The page object to save</param>
		public void SavePage(string FriendlyName, PersistablePage Page)
		{
			// This is the XML document that will hold all state information for use in the client
			XmlDocument xmlStateDocument = null;

			// Is this the first hit on the page?
			if ((m_xmlServer == null) || (m_xmlServer.Document == null))
			{
				// Load up the XML based persistance
				xmlStateDocument = LoadXmlStore();
			}
			else
			{
				// Use the exising document to store the state in
				xmlStateDocument = m_xmlServer.Document;
			}

			// Create the XML backing store
			XmlStore xmlStore = new XmlStore(xmlStateDocument);

			// Create the session backing store
			SessionStore sessionStore = new SessionStore(Session, InstanceGuid);

			// Create the persister class
			Persister persistor = new Persister(new IBackingStore[] { sessionStore, xmlStore });

			string strFullyQualifiedURL = null;
			strFullyQualifiedURL = (string) FriendlyNamesCollection[FriendlyName];

			// If was not a "mapped" friendly name, use the page URL by default.
			if (strFullyQualifiedURL == null)
				strFullyQualifiedURL = Page.PageURL;

			if (strFullyQualifiedURL == null)
				persistor.SaveObject(FriendlyName, Page);
			else
				persistor.SaveObject(strFullyQualifiedURL, Page);

			if (strFullyQualifiedURL != null)
				MapUrlAndFriendlyName(FriendlyNamesCollection, strFullyQualifiedURL, FriendlyName);
		}

		/// <summary>
		/// Erases the state of an object
		/// </summary>
		/// <param name="FriendlyName">The friendly name/URL of the page to erase</param>
		public void ErasePage(string FriendlyName)
		{
			// This is the XML document that will hold all state information for use in the client
			XmlDocument xmlStateDocument = null;

			// Is this the first hit on the page?
			if ((m_xmlServer == null) || (m_xmlServer.Document == null))
			{
				// Load up the XML based persistance
				xmlStateDocument = LoadXmlStore();
			}
			else
			{
				// Use the exising document to store the state in
				xmlStateDocument = m_xmlServer.Document;
			}

			// Create the XML backing store
			XmlStore xmlStore = new XmlStore(xmlStateDocument);

			// Create the session backing store
			SessionStore sessionStore = new SessionStore(Session, InstanceGuid);

			// Create the persister class
			Persister persistor = new Persister(new IBackingStore[] { sessionStore, xmlStore });

			// Is there an object stored with the user friendly name?
			if (persistor.Contains(FriendlyName))
			{
				persistor.EraseObject(FriendlyName);
				return;
			}
			else
			{
				// No object stored assuming the friendly name is a fully qualified page
				// Convert it to a fully qualified page
				string strFullyQualifiedPage = null;

				strFullyQualifiedPage = (string) FriendlyNamesCollection[FriendlyName];

				if (strFullyQualifiedPage == null)
					return;

				// If an object is stored under the fully qualified page, erase it
				if (persistor.Contains(strFullyQualifiedPage))
				{
					persistor.EraseObject(strFullyQualifiedPage);
					return;
				}
			}

			// We have one situation left, that is the page object might be only stored in XML store but requested
			// by fully qualified URL, so we need to preseve the XML store

			// Get a temporary hold on the XML store
			XmlDocument xmlDocument = (XmlDocument) Session[String.Format(XML_STORE_NAME_FORMAT, InstanceGuid.ToString("B").ToUpper())];
			xmlStore = new XmlStore(xmlDocument);

			// Only use the XML store
			persistor = new Persister(new IBackingStore[] { xmlStore });

			persistor.EraseObject(FriendlyName);

			// Restore the XML document
			Session[String.Format(XML_STORE_NAME_FORMAT, InstanceGuid.ToString("B").ToUpper())] = xmlDocument;
		}

		#endregion

		#region Events
		private void Page_Load(object Sender, EventArgs Args)
		{
			string strImportXML = "<?xml:namespace prefix=\"pns\" ?>\r\n" + 
				"\t\t\t\t<?import namespace=\"pns\" implementation=\"" + BehaviourPath + @"Persister.htc"" ?><pns:Persister id=""persister"" content=xmlContent target=HIDDEN__xmlPersistablePage__HIDDEN></pns:Persister>";
			Control objParseResult = ParseControl(strImportXML);
			Controls.Add(objParseResult);

			// Add the xml document
			objParseResult = ParseControl("<xml id=\"xmlContent\"><asp:Xml id=\"xmlServer\" runat=\"server\"></asp:Xml></xml>");
			Controls.Add(objParseResult);

			m_xmlServer = (System.Web.UI.WebControls.Xml) objParseResult.FindControl("xmlServer");

			// Load any persisted xml/session
			m_xmlServer.Document = LoadXmlStore();

			// Setup the hidden form field at load time, so the value in it gets persisted for the next time
			RegisterHiddenField(HIDDEN_TEXT_NAME, "");

			// Start the loading process, we do this every time a page is loaded no matter if its a actual fresh load or a post back
			if (LoadPage(FriendlyName, this))
			{
				// State was sucessfully loaded, do a custom load
				if (PageLoad != null)
					PageLoad();
			}
			
			// Store the current state of things
			if (PageSave != null)
				PageSave();

			SavePage(FriendlyName, this);
			
			// Save the document to the store
			Session[String.Format(XML_STORE_NAME_FORMAT, InstanceGuid.ToString("B").ToUpper())] = m_xmlServer.Document;

			// Also save the mapping between Friendly Names and Fully Qualified URLs of all PersistablePages if one exists
			SaveFriendlyNamesCollectionToClientXml();

			// Save the mapping to session for future use
			Session[String.Format(FRIENDLY_NAMES_COLLECTION_FORMAT, InstanceGuid.ToString("B").ToUpper())] = FriendlyNamesCollection;
		}

		protected override void OnInit(EventArgs e)
		{
			base.OnInit (e);
			// Add stuff we got on the command line
			CommandLineParser cmdParser = new CommandLineParser(Request.QueryString);
			cmdParser.LoadObjectFromCommandLine(this);
		}

		#endregion

		#region Private members

		private void InitEventHandlersAndMembers()
		{
			Load += new EventHandler(Page_Load);
		}

		/// <summary>
		/// Loads up or generates and returns the XML that will contain the state information sent to the client
		/// </summary>
		/// <returns></returns>
		private XmlDocument LoadXmlStore()
		{
			XmlDocument xmlDocument = new XmlDocument();
			xmlDocument.XmlResolver = null;

			if (!IsPostBack)
			{
				// We are rendering this page for the first time
				//	 Try loading the state from the session
				XmlDocument xmlSessionDocument = (XmlDocument) Session[String.Format(XML_STORE_NAME_FORMAT, InstanceGuid.ToString("B").ToUpper())];

				if (xmlSessionDocument != null)
				{
					xmlDocument = xmlSessionDocument;
				}
			}
			else
			{
				// Load the state document from a hidden variable the one that was sent back in the request from the browser
				string strRequestDocument = StringUtilities.GetStringFromRequest(Request, HIDDEN_TEXT_NAME);

				if (strRequestDocument != null)
				{
					// Load it
					xmlDocument.LoadXml(strRequestDocument);
				}
				else
				{
					// For some reason state document was not found in the request, try reading from our session
					XmlDocument xmlSessionDocument = (XmlDocument) Session[String.Format(XML_STORE_NAME_FORMAT, InstanceGuid.ToString("B").ToUpper())];

					if (xmlSessionDocument != null)
					{
						xmlDocument = xmlSessionDocument;
					}
				}
			}

			return xmlDocument;
		}

		/// <summary>
		/// Saves the mapping between friendly names and fully qualified URLs to the client
		/// </summary>
		private void SaveFriendlyNamesCollectionToClientXml()
		{
			XmlDocument document = m_xmlServer.Document;
			XmlNode node = document.SelectSingleNode("//FriendlyNames");

			if (node == null)
			{
				node = document.CreateElement("FriendlyNames");
				document.DocumentElement.AppendChild(node);
			}
			else
			{
				node.RemoveAll();
			}

			node.AppendChild(FriendlyNamesCollection.SaveToXml(document));
		}

		/// <summary>
		/// Adds the given mapping of Friendly name and Url into the given collection
		/// </summary>
		/// <param name="collNames">Collection to add mapping to</param>
		/// <param name="Url">URL that the page is accessed by originally</param>
		/// <param name="friendlyName">New friendly name of that URL</param>
		private void MapUrlAndFriendlyName(NameObjectCollection collNames, string Url, string friendlyName)
		{
			collNames[friendlyName] = Url;
		}
		#endregion
	}
}
