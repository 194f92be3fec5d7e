using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Globalization;
using System.Data.SqlClient;
using System.Collections;
using System.Text;
using System.Xml;
using System.IO;
using Brareza.AssetContractCommon.Controls.DataAccessLayer;
using Brareza.Database.DataAccessLayer;
using Brareza.NS.UI.Controls;
using Brareza.NS.Tree;
using Brareza.Common;
using Brareza.NS.Exceptions;
using NSUI = Brareza.NS.UI.Controls;


namespace Brareza.AssetContractCommon.Controls
{
	/// <summary>
	/// Summary description for GenericItemPickerCtrlEx.
	/// </summary>
	[System.Runtime.InteropServices.GuidAttribute("EFADF3A7-E553-4905-822A-0A310C56D67C")]
	public class GenericItemPickerCtrlEx : WebControl, INamingContainer, IPostBackEventHandler, IPostBackDataHandler, Brareza.AssetContractCommon.Interfaces.IPicker
	{
		/// <summary>
		/// The dialog URL already has no query string, so OnPreRender joins the built query with
		/// "?"; a URL that contains "?" gets "&amp;" instead.
		/// </summary>
		private string			m_dialogurl = "/Brareza/NS/Admin/Dialogs/GenericItemPickerDlg.aspx";
		private string			m_emptydisplay = "[unlocalized]";
		private string			m_imagedisplay = "edit16.png";
		private string			m_imagepath = "/Brareza/AssetContractCommon/Images/ResourceTypes/";
		private string			m_includepath = "/Brareza/NS/includes/";
		private int				m_dialogwidth = 400;
		private int				m_dialogheight = 500;
		private string 			m_urlrequestquery = string.Empty;

		private bool			m_singleselect;
		private bool			m_showimage = true;
		private int				m_maxinlist = 3;
		private bool			m_selectall;
		private bool			m_isreadonly;
		private GuidCollection	m_selected;
		private GuidCollection	m_requiredPermissions;

		/// <summary>
		/// HideOnEmpty.Always is the default passed to the dialog as the hiddenonempty query value.
		/// </summary>
		private Brareza.NS.Tree.HideOnEmpty m_hideOnEmpty = HideOnEmpty.Always;  //by default we hid y default
		private string			m_classguid = string.Empty;
		private string			m_storedprocname = "spConstructFolderTree";
		private string			m_sqlquery = string.Empty;
		private bool			m_baseclassonly = true;
		/// <summary>
		/// Used as the startfolderguid query value unless a SQL query is set, in which case no
		/// folder values are sent.
		/// </summary>
		private string			m_startfolderguid = "{D0E33520-C160-11D2-8612-00104B74A9DF}";
		private bool			m_controlvisible = true;

		//support for returned items
		private GuidCollection	m_rootFolders;
		private bool			m_excludeResources = false;
		private TreeSelectionMode m_selectionMode;

		private			LinkButton		m_linkText		=	new LinkButton();
		private			LinkButton 		m_linkButton	=	new LinkButton();
		private			HtmlInputHidden m_hiddenReturnValue = new HtmlInputHidden();

		[NonSerialized] private Brareza.SV.Resources.ResourceManagerEx m_resMgr = null;

		/// <summary>
		/// Every picker starts with these six root folders, so they are always sent to the dialog
		/// unless RootFolders is replaced or cleared.
		/// </summary>
		public GenericItemPickerCtrlEx()
		{
			m_selected	=	new GuidCollection();
			m_requiredPermissions	=	new GuidCollection();
			m_rootFolders = new GuidCollection();
			
			//get the root folders that we don't want
			m_rootFolders.Add( new Guid("{297171FD-395F-41d8-A482-EA4271BC9572}")); //CDF
			m_rootFolders.Add( new Guid("{FEC994AE-1787-44c2-B5EC-E94D210838C9}")); //SDF
			m_rootFolders.Add( new Guid("{4D4D03C6-CB51-4502-886F-13F756198B1B}")); //SFF
			m_rootFolders.Add( new Guid("{5D9E00C1-146F-478b-A94D-CCBBE89E0347}")); //CFF
			m_rootFolders.Add( new Guid("{A2C54492-2B32-4d72-AD14-5FC40F518AF9}")); //Package Folder
			m_rootFolders.Add( new Guid("{A1153B04-224D-4fc0-9529-10E5875690CF}")); //IPL Devices

			// Reading the resource here means NoItemString already holds the localized text before
			// any viewstate or property setter can override it.
			m_emptydisplay = ResMgr.GetString("EmptyDisplay");
		}


		/// <summary>
		/// React to the Load event
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			// The picker list must reflect the latest selection, so the page response is marked as
			// not cacheable on every load.
			NoCache();

			// Child controls must exist before load so the hidden return field has its UniqueID
			// when LoadPostData reads the posted value.
			EnsureChildControls();
			base.OnLoad(e);

		}

		/// <summary>
		/// React to the PreRender event
		/// </summary>
		protected override void OnPreRender(EventArgs e)
		{
			// Builds an XML snapshot of the current selection for the dialog, for example <Items
			// singleSelect='false'><Item guid='{...}'/></Items>.
			StringWriter sw = new StringWriter();
			XmlTextWriter writer = new XmlTextWriter(sw);
			
			// create the selected items xml
			writer.WriteStartElement("Items");
			writer.WriteAttributeString("singleSelect", m_singleselect ? "true" : "false");
			// An explicit selection wins over select-all; the "all" attribute is written only when
			// nothing is selected.
			if (m_selected.Count > 0)
			{
				foreach (Guid guid in m_selected)
				{
					writer.WriteStartElement("Item");
					writer.WriteAttributeString("guid", guid.ToString("B"));
					writer.WriteEndElement();
				}
			}
			else if (m_selectall)
			{
				writer.WriteAttributeString("all", "true");
			}
			writer.WriteEndElement();

			string itemsXML = sw.ToString();
			// Double quotes become single quotes so the XML can be embedded in the script string
			// without breaking its quoting.
			itemsXML = itemsXML.Replace("\"", "'");
			writer.Close();

			//Create the querystring
			//clear out the query string so when ReloadScript is being called, it does not appended it over and over again

			if(m_sqlquery != string.Empty)
			{
				// The query string is rebuilt from scratch on each render rather than appended, so
				// repeated postbacks do not grow it.
				m_urlrequestquery = string.Format("sqlquery={0}&singleselected={1}",System.Web.HttpUtility.UrlEncode(m_sqlquery), m_singleselect.ToString());
			}
			else
			{
				string strClassGuid = m_classguid;
				string strStartFolderGuid = m_startfolderguid;

				//base method will construct the querystring  *** add the hideonempty flag
				m_urlrequestquery = string.Format("classguid={0}&singleselected={1}&baseclassonly={2}&startfolderguid={3}&storedproc={4}&excluderesources={5}&selectionMode={6}&hiddenonempty={7}", strClassGuid, m_singleselect.ToString(), m_baseclassonly.ToString(), strStartFolderGuid, StoredProcName, m_excludeResources.ToString(), this.m_selectionMode.ToString(), this.HideOnEmptyFlag.ToString());

				//if we have any rootfolders set, append that in as well
				if(m_rootFolders.Count > 0)
				{
					System.Text.StringBuilder sb = new System.Text.StringBuilder();
					int iCount = 0;
					// Produces one parameter with comma-separated values, for example
					// "&rootfolders=a,b,c".
					foreach( Guid guidRoot in m_rootFolders)
					{
						if(iCount > 0) //already have one in the list, add a comma before appending this one in
						{
							sb.Append(string.Format(",{0}", guidRoot.ToString()));
						}
						else	//nope, nothing in the list yet, so add ampersand as well
						{
							sb.Append(string.Format("&rootfolders={0}", guidRoot.ToString()));
						}
						iCount++;
					}

					//NOTE: want the sb.tostring() data only AFTER the looping is complete
					m_urlrequestquery += sb.ToString();
				}
				
				//append the required permissions
				if(m_requiredPermissions.Count > 0)
				{
					string strValue ="";
					string strConcat = "";
					// Permission GUIDs are joined with an encoded space and wrapped in single
					// quotes, for example "&permissions='a%20b'".
					foreach (Guid guid in m_requiredPermissions)
					{
						if(strValue.Length == 0)
						{
							strValue += guid.ToString();
						}
						else
						{
							strValue += string.Format("%20{0}", guid.ToString());
						}
					}
               
					strConcat = string.Format("&permissions='{0}'", strValue);
					m_urlrequestquery += strConcat;
				}
			}

			//	Register a javascript function to launch the dialog
			string postBackReference = Page.GetPostBackClientHyperlink(this, "selecteditem");
			string questionMark = "?";
			if(m_dialogurl.IndexOf("?") >= 0)
				questionMark = "&";

			string strDialogUrl = m_dialogurl + questionMark + m_urlrequestquery;

			// The resource string is a format template; its placeholders are filled in this order:
			// client ID, URL, items XML, width, height, postback reference, hidden field ID.
			string sScript = string.Format(ResMgr.GetString("LoadScript_nonlocalized"), this.ClientID, strDialogUrl, itemsXML, m_dialogwidth, m_dialogheight, postBackReference, this.m_hiddenReturnValue.ClientID);

			// The key includes UniqueID so several pickers on one page each register their own
			// script.
			Page.RegisterClientScriptBlock( this.UniqueID + "_LoadScript", sScript);
			// Without this registration LoadPostData would not be called, and a dialog result
			// would never reach the server.
			Page.RegisterRequiresPostBack(this);


			base.OnPreRender(e);
		}

		/// <summary>
		/// Actually render the HTML into the HtmlTextWriter
		/// </summary>
		protected override void Render(HtmlTextWriter output)
		{
			try{

				//Check DesignMode.  Aparently OnLoad and OnPreRender are'nt called in DesignMode in GenericControl
				if(Page.Site != null && Page.Site.DesignMode)
				{
					output.Write(string.Format("<a href=\"\">[{0}]</a>", this.ID));
				}
				else 
				{
					if(ControlVisible)
					{
						// The display text is built at render time so it reflects any selection
						// applied during postback.
						m_linkText.Text	= SelectedItemString();					
					}
					base.Render(output);
				}
			}
			catch(Exception ex)
			{
				throw new BrireRenException("Failed to render the control.", ex);
			}
		}


		/// <summary>
		/// Restore all the properties from viewstate
		/// </summary>
		protected override void LoadViewState(object savedState)
		{
			// Slot order must match the array from SaveViewState exactly; null slots keep the
			// field defaults.
			if(savedState != null)
			{
				object[] state = (object[])savedState;
				if(state[0] != null)       base.LoadViewState(state[0]);
				if(state[1] != null)
					m_emptydisplay = (string) state[1];
				if(state[2] != null)
					m_imagedisplay = (string) state[2];
				if(state[3] != null)
					m_imagepath = (string) state[3];
				if(state[4] != null)
					m_includepath = (string) state[4];
				if(state[5] != null)
					m_dialogurl = (string) state[5];
				if(state[6] != null)
					m_dialogwidth = (int) state[6];
				if(state[7] != null)
					m_dialogheight = (int) state[7];
				if(state[8] != null)
					m_singleselect = (bool) state[8];
				if(state[9] != null)
					m_selectall = (bool) state[9];
				if(state[10] != null)
					m_showimage = (bool) state[10];
				if(state[11] != null)
					m_maxinlist = (int) state[11];
				if(state[12] != null)
					m_isreadonly = (bool) state[12];
				if(state[13] != null)
					m_selected = (GuidCollection) state[13];
				if(state[14] != null)
					m_requiredPermissions = (GuidCollection) state[14];
				if(state[15] != null)
					m_classguid = (string) state[15];
				if(state[16] != null)
					m_baseclassonly = (bool) state[16];
				if(state[17] != null)
					m_startfolderguid = (string) state[17];
				if(state[18] != null)
					m_controlvisible = (bool) state[18];
				if(state[19] != null)
					m_sqlquery = (string) state[19];
				if(state[20] != null)
					m_urlrequestquery = (string) state[20];
			}
		}

		/// <summary>
		/// Save all the properties into viewstate
		/// </summary>
		protected override object SaveViewState()
		{
			object baseState = base.SaveViewState();
			string emptyDisplay = m_emptydisplay;
			string imageDisplay = m_imagedisplay;
			string imagePath  = m_imagepath;
			string includePath = m_includepath;
			string dialogURL = m_dialogurl;
			int dialogWidth = m_dialogwidth;
			int dialogHeight = m_dialogheight;
			bool singleSelect = m_singleselect;
			bool selectAll = m_selectall;
			bool showImage = m_showimage;
			int maxInList = m_maxinlist;
			bool isReadOnly = m_isreadonly;
			GuidCollection selected = m_selected;
			GuidCollection requiredPermissions = m_requiredPermissions;
			string classGuid = m_classguid; 
			bool baseClassOnly = m_baseclassonly; 
			string startFolderGuid = m_startfolderguid;
			bool controlVisible = m_controlvisible;
			string sqlQuery = m_sqlquery;
			string queryString = m_urlrequestquery;

			// Any new field must be added at the same index in LoadViewState, or values will be
			// restored into the wrong fields.
			return new object[] { baseState, emptyDisplay, imageDisplay, imagePath, includePath
									, dialogURL, dialogWidth, dialogHeight, singleSelect
									, selectAll, showImage, maxInList, isReadOnly, selected
									, requiredPermissions, classGuid, baseClassOnly, startFolderGuid, controlVisible, sqlQuery, queryString};
		}

		/// <summary>
		/// CreateChildControls
		/// </summary>
		protected override void CreateChildControls()
		{
			// Clearing first prevents duplicate children if this method runs more than once.
			this.Controls.Clear();
		
			base.CreateChildControls();

			Table contTab		= new Table();
			TableRow contRow	= new TableRow();
			TableCell contCell	= new TableCell();

			contTab.CellPadding = 0;
			contTab.CellSpacing = 0;
			contRow.VerticalAlign = VerticalAlign.Middle;

			if(ControlVisible)
			{
				//Cell1
				m_linkText.ID=	"EditLink";
				m_linkText.Text = m_emptydisplay + "&nbsp;";
				m_linkText.Enabled = base.Enabled;
				// Only enabled links get the client handler; href "#" keeps the click from
				// navigating away.
				if(m_linkText.Enabled)
				{
					this.m_linkText.Attributes.Add("onclick", "javascript:" + this.ClientID + "_ModalSend_OpenModal();");
					if (m_linkText.Attributes["href"] != null)
						m_linkText.Attributes.Remove("href");
					m_linkText.Attributes.Add("href", "#");
				}
				contCell.Controls.Add(m_linkText);
				contRow.Cells.Add(contCell);

				//Cell2
				contCell = new TableCell();
				Image m_editImage = new Image();

				m_editImage.ID= "EditImage";
				m_editImage.BorderWidth = 0;
				m_editImage.AlternateText	= "";
				m_editImage.ImageUrl = this.m_imagepath + m_imagedisplay;

				m_linkButton.Controls.Add(m_editImage);
				m_linkButton.ID = "EditButton";
				m_linkButton.Enabled = base.Enabled;
				if(m_linkButton.Enabled)
				{
					m_linkButton.Attributes.Add("onclick", "javascript:" + this.ClientID + "_ModalSend_OpenModal();");
					if (m_linkButton.Attributes["href"] != null)
						m_linkButton.Attributes.Remove("href");
					m_linkButton.Attributes.Add("href", "#");
				}
				if(!m_showimage)
				{
					m_linkButton.Visible = false;
				}
				contCell.Controls.Add(m_linkButton);
				contRow.Cells.Add(contCell);
				contCell = new TableCell();
			}

			//Cell 3
			m_hiddenReturnValue.ID = "ReturnValue";
			contCell.Controls.Add(m_hiddenReturnValue);
			contRow.Cells.Add(contCell);

			contTab.Rows.Add(contRow);
			this.Controls.Add(contTab);
		
			this.ChildControlsCreated = true;
		}

		/// <summary>
		/// Property - The string to display if there are no items in SelectedItems
		/// </summary>
		[System.ComponentModel.DesignerSerializationVisibility( System.ComponentModel.DesignerSerializationVisibility.Visible)]
		[System.ComponentModel.Browsable(false)]
		public string NoItemString
		{
			get{ return m_emptydisplay; }
			set{ m_emptydisplay = value;}
		}

		/// <summary>
		/// Property - The selceted items
		/// </summary>
		[System.ComponentModel.DesignerSerializationVisibility( System.ComponentModel.DesignerSerializationVisibility.Visible)]
		[System.ComponentModel.Browsable(false)]
		public GuidCollection SelectedItems
		{
			get{ return m_selected;}
			set
			{
				m_selected = value;
				// Clearing the hidden field stops an old dialog result from overriding a selection
				// set in code.
				m_hiddenReturnValue.Value = "";
			}
		}

		/// <summary>
		/// Property - Whether or not the control is read only.
		/// </summary>
		public bool IsReadOnly
		{
			get{ return m_isreadonly;}
			set
			{
				m_isreadonly = value;
				// Read-only and Enabled are kept as opposites; Enabled is driven by this field.
				base.Enabled = !m_isreadonly;
			}
		}

		/// <summary>
		/// override base enabled property for control
		/// </summary>
		public override bool Enabled
		{
			get{ return !(this.IsReadOnly);}
			set{ this.IsReadOnly = !value;}
		}

		//Added because of Bug 25085 - Asset Management Solution - Display Enterprise Admin Config item in the picker dialog.
		public bool EditButtonVisible
		{
			get{ return m_showimage;}
			set{ m_showimage = value;}
		}
		/// <summary>
		/// Property - Url for the dialog to launch when the image is clicked
		/// </summary>
		public string DialogUrl
		{
			get{ return m_dialogurl;}
			set{ m_dialogurl = value;}
		}

		/// <summary>
		/// Property - width of the dialog to launch when the image is clicked
		/// </summary>
		public int DialogWidth
		{
			get{ return m_dialogwidth;}
			set{ m_dialogwidth = value;}
		}

		/// <summary>
		/// Property - height of the dialog to launch when the image is clicked
		/// </summary>
		public int DialogHeight
		{
			get{ return m_dialogheight;}
			set{ m_dialogheight = value;}
		}

		/// <summary>
		/// Property - The image to display on the clickable image 
		/// </summary>
		public string ImageDisplay
		{
			get{ return m_imagedisplay;}
			set{ m_imagedisplay = value;}
		}
		
		/// <summary>
		/// Property - Path to the images
		/// </summary>
		public string	ImagePath
		{
			get{ return m_imagepath;}
			set{ m_imagepath = value;}
		}

		/// <summary>
		/// Property - include path
		/// </summary>
		public string IncludePath
		{
			get{ return m_includepath;}
			set{ m_includepath = value;}
		}

		/// <summary>
		///  Property - Class guid for the dialog
		/// </summary>
		public string ClassGuid
		{
			get{ return m_classguid;}
			set{ m_classguid = value;}
		}

		/// <summary>
		///  Property - selection mode for the tree control (single, multiple, all ...)
		/// </summary>
		public TreeSelectionMode SelectionMode
		{
			get{ return m_selectionMode;}
			set{ m_selectionMode = value;}
		}

		/// <summary>
		/// Property - Single selection dialog (checkbox or radio dialog)
		/// </summary>
		public bool SingleSelect
		{
			get{ return m_singleselect;}
			set{ m_singleselect = value;}
		}

		/// <summary>
		/// Property - Whether to select all if SelectedItems is empty.
		/// </summary>
		public bool SelectAllIfEmpty
		{
			get{ return m_selectall;}
			set{ m_selectall = value;}
		}

		/// <summary>
		/// Property - if user does not have permissions, which command does he need? (resource: view, etc)
		/// </summary>
		[System.ComponentModel.DesignerSerializationVisibility( System.ComponentModel.DesignerSerializationVisibility.Visible)]
		[System.ComponentModel.Browsable(false)]
		public GuidCollection RequiredPermissions
		{
			get {return m_requiredPermissions;}
			set{ m_requiredPermissions = value; }
		}

		/// <summary>
		/// Property - Show Base Class Only
		/// </summary>
		public bool BaseClassOnly
		{
			get{ return m_baseclassonly;}
			set{ m_baseclassonly = value;}
		}

		/// <summary>
		/// Property - Start Folder Guid for the Filter dialog
		/// </summary>
		public string StartFolderGuid
		{
			get{ return m_startfolderguid;}
			set{ m_startfolderguid = value;}
		}

		/// <summary>
		/// Property - Control Visible - hides the link
		/// </summary>
		public bool ControlVisible
		{
			get{ return m_controlvisible;}
			set{ m_controlvisible = value;}
		}

		/// <summary>
		/// Property - Stored procedure by which the tree is constructed.
		/// </summary>
		public string StoredProcName
		{
			get{ return m_storedprocname;}
			set{ m_storedprocname = value;}
		}

		/// <summary>
		/// Property - SQL query the stored procedure uses to obtain the tree 
		/// </summary>
		public string SqlQuery
		{
			set{ m_sqlquery = value;}
		}

		/// <summary>
		/// Gets and sets the root folders -- Added to support plugable picker folder management
		/// </summary>
		public GuidCollection RootFolders
		{
			get { return m_rootFolders; }
			set { m_rootFolders = value; }
		}

		/// <summary>
		/// Gets and sets exclude resources -- Added to support plugable picker folder management
		/// </summary>
		public bool ExcludeResources
		{
			get { return m_excludeResources; }
			set { m_excludeResources = value; }
		}

		/// <summary>
		/// Gets and sets the item returned by the picker dialog.
		/// </summary>
		[System.ComponentModel.DesignerSerializationVisibility( System.ComponentModel.DesignerSerializationVisibility.Visible)]
		[System.ComponentModel.Browsable(false)]
		public string ReturnValue
		{
			// The key includes UniqueID so each picker stores its own value.
			get	{ object val = ViewState[this.UniqueID + "ReturnValue"]; if (val != null){ return (string) val; }else{	return String.Empty;}	}
			set	{ ViewState[this.UniqueID + "ReturnValue"] = value; }
		}

		/// <summary>
		/// Gets and sets the hide on empty boolean flag
		/// </summary>	
		public HideOnEmpty HideOnEmptyFlag
		{
			get { return m_hideOnEmpty; }
			set { m_hideOnEmpty = value; }
		}


		/// <summary>
		///  Private method - generates display names for all the selected items
		/// </summary>
		private string SelectedItemString()
		{
			StringBuilder sb = new StringBuilder();
			if(m_selected == null || m_selected.Count == 0)
			{
				sb.Append(m_emptydisplay);
			}
			else
			{
				ArrayList nameList = new ArrayList();
				int selIndex = 0;
				// Names are fetched in batches of at most m_maxinlist GUIDs until m_maxinlist
				// names are collected or the selection runs out. With 10 selected and a maximum of
				// 3, one batch of 3 is enough.
				while(nameList.Count < m_maxinlist && nameList.Count < m_selected.Count)
				{
					//Build the query parameters
					List<Guid> guidList = new List<Guid>();
					if(selIndex >= m_selected.Count)
						break;

					for (int q=0; q<m_maxinlist && selIndex < m_selected.Count; q++, selIndex++)
					{
						guidList.Add(m_selected[selIndex]);
					}
					try
					{
						// Names use the current UI culture, and the service may return fewer rows
						// than GUIDs requested.
						TypedRecordset<ItemNameRow> res = ControlsDAL.Instance.spCMDB_GetLocalisedItemNames(guidList, System.Globalization.CultureInfo.CurrentUICulture.Name);
											
						foreach( ItemNameRow item in res)
						{
							nameList.Add(item.Name);
							if(nameList.Count >= m_maxinlist )
								break;
						}
					
					}
					catch(Exception ex)
					{
						throw new BrireRenException("Failed to get the names of the selected collections.", ex);
					}
				}
				
				int i = 0;
				string sep = string.Empty;
				foreach(string name in nameList)
				{
					if(i < m_maxinlist)
					{
						sb.Append(sep);
						sb.Append(System.Web.HttpUtility.HtmlEncode(name));
						sep = ", ";
						i++;
					}
				}
				// The ellipsis is decided by the selection count, not by the number of names
				// actually shown.
				if(m_selected.Count > m_maxinlist)
				{
					sb.Append(" ...&nbsp;");
				}
				else
				{
					sb.Append("&nbsp;");
				}
			}
			return sb.ToString();
		}


		/// <summary>
		/// Replaces the whole selection with the GUIDs in the dialog's XML; an empty return value
		/// leaves the selection unchanged.
		/// </summary>
		private void PickerApplied(object sender, EventArgs e)
		{
			try
			{
				if(ReturnValue != "")
				{
					XmlDocument xml = new XmlDocument();
					// No XML resolver is set, so external entities in the posted XML are not
					// resolved.
					xml.XmlResolver = null;
					xml.LoadXml(ReturnValue);

					GuidCollection selectedGuids = new GuidCollection();
					XmlNodeList nList = xml.SelectNodes("//Item");
					Guid guid;

					foreach(XmlNode node in nList)
					{
						if(node.Attributes["guid"] != null)
						{
							// A GUID that cannot be parsed throws, and the error is wrapped below.
							guid = new Guid(node.Attributes["guid"].Value);
							selectedGuids.Add(guid);
						}
					}

					//First set the selected 
					m_selected = selectedGuids;
					//now set the returnvalue
					SelectedItems = m_selected;

					this.OnChange(sender, null);
				}
			}
			catch(Exception ex)
			{
				throw new BrireRenException("Failed to apply the changes made from applying the dialog.", ex);
			}
		}

		protected void OnChange (object sender, EventArgs e)
		{
			if (Change != null)
				Change (sender, e);
		}

		public event EventHandler Change;


		/// <summary>
		/// Set up the client script to clear the browser's cache
		/// </summary>
		private void NoCache()
		{
			Page.Response.Expires=0;
			Page.Response.ExpiresAbsolute=DateTime.Now; 
			Page.Response.AddHeader("Pragma", "no-cache");
			Page.Response.AddHeader("Cache-control", "private");
			Page.Response.CacheControl = "no-cache";
		}

		/// <summary>
		/// IPostBackEventHandler.RaisePostBackEvent implementation
		/// </summary>
		public void RaisePostBackEvent(string eventArgument)
		{		
		}

		/// <summary>
		/// IPostBackDataHandler.RaisePostDataChangedEvent implementation
		/// </summary>
		public void RaisePostDataChangedEvent()
		{
			// Runs only when LoadPostData returned true, which is when the hidden field was
			// posted.
			PickerApplied(this, (EventArgs) null);
		}

		/// <summary>
		/// IPostBackDataHandler.LoadPostData
		/// </summary>
		public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
		{
			string key = m_hiddenReturnValue.UniqueID;
			string val = postCollection[key];
			if (val != null)
			{
				this.ReturnValue = val;
				return true;
			}
			else
				return false;
		}

		#region Resource Manager

		private Brareza.SV.Resources.ResourceManagerEx ResMgr
		{
			get
			{
				// The lock makes sure only one resource manager is created per instance.
				lock (this)
				{
					if (m_resMgr == null)
					{
						m_resMgr = new Brareza.SV.Resources.ResourceManagerEx(System.Reflection.MethodInfo.GetCurrentMethod().ReflectedType);
					}
				}
				return m_resMgr;
			}
		}
		#endregion

	}
}
