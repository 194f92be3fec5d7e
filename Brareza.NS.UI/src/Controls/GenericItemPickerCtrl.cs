using System;
using System.ComponentModel;
using System.Reflection;
using System.Resources;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using System.Data;
using System.Xml;
using System.Text;
using System.IO;
using System.Collections;
using System.Runtime.InteropServices;
using System.Web.UI.Design.WebControls;
using System.Globalization;

using Brareza.Common;
using Brareza.NS.ContextManagement;
using Brareza.NS.Logging;
using Brareza.NS.Security;
using Brareza.NS.Exceptions;
using Brareza.NS.Tree;
using Brareza.NS.Utilities;

namespace Brareza.NS.UI.Controls
{
	[Guid("6bba461f-cd5f-47f9-b9a1-341a94a13839")]
	[Obsolete("This class will be removed or made internal to the platform.")] 
	public class GenericItemPickerCtrl : WebControl, INamingContainer, IPostBackEventHandler, IPostBackDataHandler
	{
		/* Local Variables */
		private string m_dialogurl;
		private bool m_singleselect;
		private bool m_selectall;
		private bool m_isreadonly;
		private GuidCollection m_selected;
		private GuidCollection m_requiredPermissions;
		private GuidCollection m_rootFolders;
		private bool m_excludeResources;
		private TreeSelectionMode m_selectionMode;
		private LinkButton m_linkText;
		private LinkButton m_linkButton;
		private System.Web.UI.HtmlControls.HtmlInputHidden m_hiddenReturnValue;

		/* Local Events */
		/// <summary>
		/// Occurs when the user has "applied" the contents of the dialog and has actually changed
		/// the control state. Will not fire if the dialog is applied, but nothing has actually changed
		/// in the control's value.
		/// </summary>
		public event EventHandler Change;

		/* Local Constants */
		private string m_emptydisplay = "[unlocalized]";
		private string m_imagedisplay = "icn20Edit.gif";
		private string m_imagepath = "/Brareza/Images/";
		private string m_includepath = "/Brareza/NS/includes/";
		private int m_dialogwidth = 400;
		private int m_dialogheight = 500;
		private string m_urlrequestquery = String.Empty;
		private bool m_showimage = true; // should we show the selected value dialog box or not?
		private bool m_registerPostBack = true;
		private int m_maxinlist = 3; // maximum number of items to show in the control when not selected if multiselect
		private HideOnEmpty m_hideOnEmpty = HideOnEmpty.Always;
		private string m_classguid = String.Empty;
		private string m_storedprocname = "spConstructFolderTree";
		private string m_sqlquery = String.Empty;
		private bool m_baseclassonly = true;
		private string m_startfolderguid = "{D0E33520-C160-11D2-8612-00104B74A9DF}"; // Root folder for the current session
		private bool m_controlvisible = true;

		/* Local Resources */
		/// <summary>
		/// Gets resource manager
		/// </summary>
		[NonSerialized]
		private BrarezaResourceManager m_resMgr;
		private BrarezaResourceManager ResMgr
		{
			get
			{
				lock (this)
				{
					if ( m_resMgr == null )
						m_resMgr = new BrarezaResourceManager( MethodInfo.GetCurrentMethod().ReflectedType );
				}
				return m_resMgr;
			}
		}
	
		/* Constructors */
		public GenericItemPickerCtrl()
			: base()
		{
			// init member variables
			m_selected = new GuidCollection();
			m_requiredPermissions = new GuidCollection();
			m_rootFolders = new GuidCollection();
			m_rootFolders.Add( new Guid( "{297171FD-395F-41d8-A482-EA4271BC9572}" ) );
			m_rootFolders.Add( new Guid( "{FEC994AE-1787-44c2-B5EC-E94D210838C9}" ) );
			m_rootFolders.Add( new Guid( "{4D4D03C6-CB51-4502-886F-13F756198B1B}" ) );
			m_rootFolders.Add( new Guid( "{5D9E00C1-146F-478b-A94D-CCBBE89E0347}" ) );
			m_rootFolders.Add( new Guid( "{A2C54492-2B32-4d72-AD14-5FC40F518AF9}" ) );
			m_rootFolders.Add( new Guid("{A1153B04-224D-4fc0-9529-10E5875690CF}") );

			m_linkText = new LinkButton();
			m_linkButton = new LinkButton();
			m_dialogurl = "/Brareza/NS/Admin/Dialogs/GenericItemPickerDlg.aspx"; // by default no implied request query
			m_emptydisplay = ResMgr.GetString( "EmptyDisplay" );
			m_hiddenReturnValue = new System.Web.UI.HtmlControls.HtmlInputHidden();
		}

		protected override void OnLoad(System.EventArgs e)
		{
			// this will keep the browser from caching the web page.
			NoCache();

			// ensure that the dialog gets loaded properly
			EnsureChildControls();

			// call the base onload event.
			base.OnLoad(e);
		}

		protected override void OnPreRender(EventArgs e)
		{
			// construct an XML definition of the items selected by the user.
			StringWriter swSelectItems = new StringWriter();
			XmlTextWriter xml = new XmlTextWriter(swSelectItems);
			xml.WriteStartElement("Items");
			xml.WriteAttributeString("singleSelect", (this.m_singleselect ? "true" : "false"));
			if (this.m_selected.Count > 0)
			{
				// selected items.
				foreach (Guid currGuid in this.m_selected)
				{
					xml.WriteStartElement("Item");
					xml.WriteAttributeString("guid", currGuid.ToString("B"));
					xml.WriteEndElement();
				}
			}
			else
			{
				// this tag indicated that when the control has no items, all items should be selected
				// by the user.
				if (this.m_selectall == true)
					xml.WriteAttributeString("all", "true");
			}
			xml.WriteEndElement();

			// Quotes are swapped to apostrophes so the XML can be embedded in the double-quoted
			// arguments of the generated load script; this reads the buffer before Close, which
			// still works because StringWriter keeps its contents.
			string currXml = swSelectItems.ToString().Replace("\"", "'");

			xml.Close();

			// construct the URL request string.
			if (this.m_sqlquery != String.Empty)
			{
				this.m_urlrequestquery = String.Format("sqlquery={0}&singleselected={1}", System.Web.HttpUtility.UrlEncode(this.m_sqlquery), this.m_singleselect.ToString());
			}
			else
			{

				string classguid = this.m_classguid;
				string startfolderguid = this.m_startfolderguid;

				this.m_urlrequestquery = String.Format(
					"classguid={0}&singleselected={1}&baseclassonly={2}&startfolderguid={3}&storedproc={4}&excluderesources={5}&selectionMode={6}&hiddenonempty={7}",
					classguid,
					this.m_singleselect.ToString(),
					this.m_baseclassonly.ToString(),
					startfolderguid,
					this.StoredProcName,
					this.m_excludeResources.ToString(),
					this.m_selectionMode.ToString(),
					this.HideOnEmptyFlag.ToString());

				if (this.m_rootFolders.Count > 0)
				{
					StringBuilder folders = new StringBuilder();
					int activeItems = 0;
					// Only root folders the current user can read are sent. The first readable one
					// opens the parameter and the rest are comma-joined, so with three folders of
					// which the second is unreadable the result is "&rootfolders=A,C". If none is
					// readable, no rootfolders parameter is added at all.
					foreach (Guid currFolder in this.m_rootFolders)
					{
						if (SecurityCache.Demand(currFolder, SecurityPermissionConstant.Read))
						{
							if (activeItems > 0)
							{
								// dont prefix first guid
								folders.Append(String.Format(",{0}", currFolder.ToString()));
							}
							else
							{
								folders.Append(String.Format("&rootfolders={0}", currFolder.ToString()));
							}
							activeItems++;
						}
					}
					this.m_urlrequestquery += folders.ToString();
				}

				if (this.m_requiredPermissions.Count > 0)
				{
					string permissions = "";
					string permissionsQuery = "";

					// Permission GUIDs are joined with an encoded space and wrapped in single
					// quotes, e.g. two permissions give "&permissions='P1%20P2'".
					foreach (Guid perm in this.m_requiredPermissions)
					{
						if (permissions.Length == 0)
							permissions += (perm.ToString());
						else
							permissions += (String.Format("%20{0}", perm.ToString()));
					}

					permissionsQuery = String.Format("&permissions='{0}'", permissions);
					this.m_urlrequestquery += permissionsQuery;
				}
			}
			// attempt to get a call to the __doPostBack(); script generated.
			string postBackRef = ( this.RegisterPostBack ? this.Page.ClientScript.GetPostBackClientHyperlink(this, "selecteditem") : "");

			// add the script generated by Page.ClientScript.GetPostBackClientHyperlink() to the JS
			// function for the dialog ok button.
			string url = this.m_dialogurl + "?" + m_urlrequestquery;

			/* Load script args

				prefix				the add-on for the window id. will be a concat. with this.ClientID
				sourceUrl			the URL on to point the dialog to
				sourceXmlString		string to send to the XML input source of the dialog
				dialogwidth			width of the dialog to create
				dialogheight		height of the dialog

				callback			JS to run when the dialog is applied. This will (essentially) attempt a postback on the
									control
				returnField			client id of the hidden field that receives the dialog's result
			*/
			string js = String.Format(ResMgr.GetString("LoadScript_nonlocalized"),
				this.ClientID,
				url,
				currXml,
				this.m_dialogwidth,
				this.m_dialogheight,
				postBackRef,
				this.m_hiddenReturnValue.ClientID );

			// The key includes UniqueID so that several pickers on one page each register their
			// own load script.
			this.Page.ClientScript.RegisterClientScriptBlock(typeof(GenericItemPickerCtrl), this.UniqueID + "_LoadScript", js);

			// Registration makes the page call LoadPostData on every postback even though the
			// control renders no field under its own name; the hidden field's value is read from
			// there instead.
			this.Page.RegisterRequiresPostBack(this);

			base.OnPreRender(e);
		}
	
		protected override void Render(HtmlTextWriter output)
		{
			try
			{
				// At design time only a stub link with the control ID is written, so the page can
				// be laid out without a database or a request.
				if ((this.Page.Site != null) /* and */ && (this.Page.Site.DesignMode == true))
				{
					// just render out a stub tag
					output.Write(string.Format("<a href=\"\">[{0}]</a>", this.ID));
				}
				else
				{
					if (this.ControlVisible)
					{
						// The label is recomputed here rather than in CreateChildControls because
						// the selection may change during postback handling, after the child
						// controls were created.
						m_linkText.Text = SelectedItemString();
					}
					base.Render(output);
				}
			}
			catch ( Exception e )
			{
				// Any failure, including a database failure while looking up names, surfaces as a
				// render exception.
				throw new BrireRenException( "Failed to render the control.", e );
			}
		}
		#region ViewState

		// Methods associated with Control State
		protected override void LoadViewState(System.Object savedState)
		{
			if (savedState != null)
			{
				object[] values = (object[])savedState;
				if (values[0] != null)
				{
					
					base.LoadViewState(values[0]);
				}
				if (values[1] != null)
				{
					
					m_emptydisplay = (string)values[1];
				}
				if (values[2] != null)
				{
					
					m_imagedisplay = (string)values[2];
				}
				if (values[3] != null)
				{
					
					m_imagepath = (string)values[3];
				}
				if (values[4] != null)
				{
					
					m_includepath = (string)values[4];
				}
				if (values[5] != null)
				{
					
					m_dialogurl = (string)values[5];
				}
				if (values[6] != null)
				{
					
					m_dialogwidth = (int)values[6];
				}
				if (values[7] != null)
				{
					
					m_dialogheight = (int)values[7];
				}
				if (values[8] != null)
				{
					
					m_singleselect = (bool)values[8];
				}
				if (values[9] != null)
				{
					
					m_selectall = (bool)values[9];
				}
				if (values[10] != null)
				{
					
					m_showimage = (bool)values[10];
				}
				if (values[11] != null)
				{
					
					m_maxinlist = (int)values[11];
				}
				if (values[12] != null)
				{
					
					m_isreadonly = (bool)values[12];
				}
				if (values[13] != null)
				{
					
					m_selected = (GuidCollection)values[13];
				}
				if (values[14] != null)
				{
					
					m_requiredPermissions = (GuidCollection)values[14];
				}
				if (values[15] != null)
				{
					
					m_classguid = (string)values[15];
				}
				if (values[16] != null)
				{
					
					m_baseclassonly = (bool)values[16];
				}
				if (values[17] != null)
				{
					
					m_startfolderguid = (string)values[17];
				}
				if (values[18] != null)
				{
					
					m_controlvisible = (bool)values[18];
				}
                if ( values[19] != null )
                {
                    
                    m_sqlquery = ( string ) values[ 19 ];
                }
                if ( values[ 20 ] != null )
                {
                    m_urlrequestquery = ( string ) values[ 20 ];
                }
            }
	
		}
	
		/// <summary>
		/// Slot 0 holds the base state and slots 1 to 20 hold the fields in the order LoadViewState
		/// reads them. Root folders, selection mode, stored procedure name, hide-on-empty flag and
		/// RegisterPostBack are not saved, so they must be set again on every request.
		/// </summary>
		protected override System.Object SaveViewState()
		{
			Object baseState = base.SaveViewState();
			// Note, the order of this sequence must match LoadViewState. Beware!
			object[] ret =
			new object[]{
				baseState,
				m_emptydisplay,
				m_imagedisplay,
				m_imagepath,
				m_includepath,
				m_dialogurl,
				m_dialogwidth,
				m_dialogheight,
				m_singleselect,
				m_selectall,
				m_showimage,
				m_maxinlist,
				m_isreadonly,
				m_selected,
				m_requiredPermissions,
				m_classguid,
				m_baseclassonly,
				m_startfolderguid,
				m_controlvisible,
                m_sqlquery,
                this.m_urlrequestquery
			};
			return ret;
		}
		#endregion


		#region UI Control

		protected override void CreateChildControls()
		{
			// Clearing first means a second call rebuilds the children instead of adding a
			// duplicate table.
			Controls.Clear();
			base.CreateChildControls(); // never hurts :)

			Table tabIcon = new Table();
			TableRow rowIcon = new TableRow();
			TableCell cellIcon = new TableCell();


			/* Setup default for the table */
			tabIcon.CellPadding = 0;
			tabIcon.CellSpacing = 0;
			rowIcon.VerticalAlign = VerticalAlign.Middle;

			if (this.ControlVisible)
			{
				// Set up the link text to the "display" text by default
				m_linkText.ID = "EditLink";
				m_linkText.Text = m_emptydisplay + "&nbsp;";
				m_linkText.Enabled = base.Enabled;

				Image img;				// allocate the image outside the loop

				string launchscript = String.Empty;
				// A disabled control gets no onclick and keeps the default href, so clicking it
				// cannot open the dialog.
				if (m_linkText.Enabled)
				{
                    // The function name is built from ClientID and must match the function defined
                    // by the LoadScript_nonlocalized resource, which is formatted with the same
                    // ClientID in OnPreRender.
                    launchscript = string.Format("javascript:{0}_ModalSend_OpenModal(); return false;", ClientID);
					m_linkText.Attributes.Add("onclick", launchscript);

					if (m_linkText.Attributes["href"] != null)
					{
						m_linkText.Attributes.Remove("href");
					}

					m_linkText.Attributes.Add("href", "#");
				}
				cellIcon.Controls.Add(m_linkText);
				rowIcon.Cells.Add(cellIcon);

				cellIcon = new TableCell();

				img = new Image();
				img.ID = "EditImage";
				img.BorderWidth = 0;
				img.AlternateText = "";
				img.ImageUrl = m_imagepath + m_imagedisplay;
				m_linkButton.Controls.Add(img);

				// allow selection of the dialog from the image.
				m_linkButton.ID = "EditButton";
				m_linkButton.Enabled = base.Enabled;

				if (m_linkButton.Enabled)
				{
					m_linkButton.Attributes.Add("onclick", launchscript);

					if (m_linkButton.Attributes["href"] != null)
					{
						m_linkButton.Attributes.Remove("href");
					}

					m_linkButton.Attributes.Add("href", "#");
				}

				// The image button is built but hidden rather than skipped, so the control tree
				// keeps the same shape whatever this flag is set to.
				if (m_showimage == false)
				{
					m_linkButton.Visible = false;
				}
				cellIcon.Controls.Add(m_linkButton);
				rowIcon.Cells.Add(cellIcon);

				// When ControlVisible is false, this is the first cell; the hidden return field is
				// still rendered so the dialog result can post back either way.
				cellIcon = new TableCell();
			}

			m_hiddenReturnValue.ID = "ReturnValue";
			cellIcon.Controls.Add(m_hiddenReturnValue);

			rowIcon.Cells.Add(cellIcon);

			tabIcon.Rows.Add(rowIcon);

			Controls.Add(tabIcon);

			this.ChildControlsCreated = true;
		}
		#endregion
        #region Properties

		/// <summary>
		/// The text shown when no item(s) are selected.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public string NoItemString
		{
			get { return m_emptydisplay; }
			set { m_emptydisplay = value; }
		}

		/// <summary>
		/// Flags it readonly; when readonly true, the modal dialog does not fire;
		/// instead, the control simply is read only
		/// </summary>
		public bool IsReadOnly
		{
			get { return this.m_isreadonly; }
			set
			{
				this.m_isreadonly = value;
				// Read-only and Enabled are two views of one field: Enabled is computed from
				// IsReadOnly, and setting either one updates the other.
				base.Enabled = !this.m_isreadonly;
			}
		}

		/// <summary>
		/// Control the HTML enable/disable state in the DOM as well as the ModalSend service.
		/// 
		/// This overrides the default .Enabled property for us.
		/// </summary>
		public override bool Enabled
		{
			get
			{
				return !this.IsReadOnly;
			}

			set
			{
				this.IsReadOnly = !value;
			}
		}

		/// <summary>
		/// Default: TRUE
		/// Controls whether or not the display/image that pops up the iframe is displayed (visible) or not
		/// </summary>
		public bool EditButtonVisible
		{
			set { m_showimage = value; }
			get { return m_showimage; }
		}

		/// <summary>
		/// Default: "/Brareza/NS/Admin/Dialogs/GenericItemPickerDlg.aspx"
		/// 
		/// The URL of the dialog page used to pick the items.
		/// </summary>
		public string DialogUrl
		{
			get { return this.m_dialogurl; }
			set { this.m_dialogurl = value; }
		}

		/// <summary>
		/// Default: 400
		/// 
		/// The width (in pixels) of the dialog.
		/// </summary>
		public int DialogWidth
		{
			get { return this.m_dialogwidth; }
			set { this.m_dialogwidth = value; }
		}

		/// <summary>
		/// Default: 500
		/// 
		/// The height (in pixels) of the dialog
		/// </summary>
		public int DialogHeight
		{
			get { return this.m_dialogheight; }
			set { this.m_dialogheight = value; }
		}

		/// <summary>
		/// Default: "icn20Edit.gif"
		/// 
		/// The image name to show for the image (however, if EditButtonVisible is set to false, the image will not be shown at all)
		/// </summary>
		public string ImageDisplay
		{
			get { return this.m_imagedisplay; }
			set { this.m_imagedisplay = value; }
		}

		/// <summary>
		/// Default: "/Brareza/Images/"
		/// </summary>
		public string ImagePath
		{
			get { return this.m_imagepath; }
			set { this.m_imagepath = value; }
		}

		public string IncludePath
		{
			get { return m_includepath; }
			set { m_includepath = value; }
		}

		/// <summary>
		/// Default: "" (Unspecified)
		/// 
		/// The only class to show on the dialog box dealing with items. Empty GUID (unspecified) will display all items (or collections)
		/// </summary>
		public string ClassGuid
		{
			get { return this.m_classguid; }
			set { this.m_classguid = value; }
		}

		/// <summary>
		/// The selection mode to use for the tree.
		/// </summary>
		public TreeSelectionMode SelectionMode
		{
			get { return this.m_selectionMode; }
			set { this.m_selectionMode = value; }
		}

		/// <summary>
		/// When single select is checked, the dialog will only allow one item to be selected at a time.
		/// </summary>
		public bool SingleSelect
		{
			get { return this.m_singleselect; }
			set { this.m_singleselect = value; }
		}

		/// <summary>
		/// When true, the control will select the namespace binder if no data is proved to the dialog.
		/// 
		/// default: false
		/// </summary>
		public bool SelectAllIfEmpty
		{
			get { return this.m_selectall; }
			set { this.m_selectall = value; }
		}

		public bool RegisterPostBack
		{
			get { return this.m_registerPostBack; }
			set { this.m_registerPostBack = value; }
		}

		/// <summary>
		/// Get or set the item(s) that should be embedded in the control by checking
		/// the permisions for selection.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public GuidCollection RequiredPermissions
		{
			get { return this.m_requiredPermissions; }
			set { this.m_requiredPermissions = value; }
		}

		/// <summary>
		/// Control when a class is supplied only the base class, or user objects that extend from the base class, are also
		/// shown.
		/// </summary>
		public bool BaseClassOnly
		{
			get { return this.m_baseclassonly; }
			set { this.m_baseclassonly = value; }
		}

		public string StartFolderGuid
		{
			get { return this.m_startfolderguid; }
			set { this.m_startfolderguid = value; }
		}

		/// <summary>
		/// Control when the control will be visible or not visible
		/// </summary>
		public bool ControlVisible
		{
			get { return this.m_controlvisible; }
			set { this.m_controlvisible = value; }
		}

        /// <summary>
        /// The stored procedure the dialog uses to build the folder tree.
        /// </summary>
        public string StoredProcName
        {
            get { return this.m_storedprocname; }
            set { this.m_storedprocname = value; }
        }

		/// <summary>
		/// The query that the picker will use to find items by.
		/// </summary>
		public string SqlQuery
		{
			 set { this.m_sqlquery = value; }
		}

		/// <summary>
		/// The IDs of the folders that should be used as the roots of the tree.
		/// </summary>
		public GuidCollection RootFolders
		{
			get { return this.m_rootFolders; }
			set { this.m_rootFolders = value; }
		}

		/// <summary>
		/// Exclude resources.
		/// </summary>
		public bool ExcludeResources
		{
			get { return this.m_excludeResources; }
			set { this.m_excludeResources = value; }
		}

		/// <summary>
		/// Gets or sets an XML string that represents the item(s) that the user has selected.
		/// Element structure is <c>&lt;Items singleSelect="(true|false)"&gt;&lt;Item guid="guid" /&gt;&lt;/Items&gt;</c>.
		/// By setting this property the view state will be changed to the supplied string.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public string ReturnValue
		{
			get
			{
				// get the value from the view state.
				object val = ViewState[UniqueID + "ReturnValue"];
				if (val != null)
				{
					return (string)val;
				}
				else
				{
					return String.Empty;
				}
			}
			set
			{
				ViewState[UniqueID + "ReturnValue"] = value;
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public GuidCollection SelectedItems
		{
			get { return m_selected; }
			set
			{
				this.m_selected = value;
				// Clearing the hidden field stops a stale dialog result from being re-posted
				// against the new selection.
				this.m_hiddenReturnValue.Value = "";
			}
		}

        /// <summary>
        /// Gets or sets a value indicating how the picker handles trees without children or items.  Possible value: HideOnEmpty.None, HideOnEmpty.EmptyFolders,
        /// HideOnEmpty.EmptyTree, HideOnEmpty.Both.
        /// </summary>
        public HideOnEmpty HideOnEmptyFlag
        {
            get { return this.m_hideOnEmpty; }
            set { this.m_hideOnEmpty = value; }
        }

        #endregion

        #region Control Render Helpers

        private string SelectedItemString()
		{
			StringBuilder strout = new StringBuilder();
			if (m_selected == null || m_selected.Count == 0)
			{
				strout.Append(m_emptydisplay);
				return strout.ToString();
			}
			else
			{
				ArrayList names = new ArrayList();
				int indexInSelected = 0;

				// We will attempt to get the names from the database.
				// Keep trying to get names until we've got the names for all items
				// or reached the maximum (m_maxInList).
				while (names.Count < m_maxinlist && names.Count < m_selected.Count)
				{
					string strComma = String.Empty;
					StringBuilder strIn = new StringBuilder();
					strIn.Append("(");

					// build a query to get the names
					if (indexInSelected >= m_selected.Count)
					{
						// Must have found a bogus GUID in the last query!
						// Get out of her! This should never happen ;)
						break;
					}
					for (int i = 0; i < m_maxinlist && indexInSelected < m_selected.Count; indexInSelected++, i++)
					{
						strIn.Append(strComma);
						strIn.AppendFormat("'{0}'", m_selected[indexInSelected].ToString("B"));
						strComma = ", ";
					}
					strIn.Append(")");

					StringBuilder strQuery = new StringBuilder();
					// The IN list is built from Guid values formatted by ToString("B"), so it
					// holds only GUID text, and the culture name picks the localization.
					strQuery.AppendFormat("SELECT dbo.fnLocalizeStringByGuid( 'item.name', i.[Guid], '{1}' ) as 'Name' FROM [vInstalledItem] i WHERE i.[Guid] IN {0}", strIn.ToString(), CultureInfo.CurrentUICulture.Name);

					using (DatabaseContext dc = DatabaseContext.GetContext())
					{
						try
						{
							SqlDataAdapter da = (SqlDataAdapter) dc.CreateDataAdapter(strQuery.ToString());
							DataTable dt = new DataTable();
							da.Fill(dt);
							foreach (DataRow dr in dt.Rows)
							{
								names.Add(dr["Name"].ToString());
								if (names.Count >= m_maxinlist) break; // break out, if we have the max
							}
						}
						catch (Exception ex)
						{
							throw new BrireRenException("Failed to get the names of the selected collections.", ex);
						}
					}
				}

				int currIdx = 0;
				string comma = string.Empty;
				foreach (string name in names)
				{
					if (currIdx < m_maxinlist)
					{
						strout.Append(comma);
						strout.Append(System.Web.HttpUtility.HtmlEncode(name));
						comma = ", ";
						currIdx++;
					}
				}

				// The ellipsis depends on the number of selected items, not on how many names were
				// found: with 5 selected and a limit of 3, " ..." is shown even if only 2 names
				// resolved.
				if (m_selected.Count > m_maxinlist)
					strout.Append(" ...&nbsp;");
				else
					strout.Append("&nbsp;");

				return strout.ToString();
			}
		}

		private void PickerApplied(object sender, EventArgs e)
		{
			try
			{
				bool change = false;

				// An empty return value means the dialog was never applied, so the selection stays
				// as it was.
				if (this.ReturnValue != "")
				{
					XmlDocument items = new XmlDocument();
					items.LoadXml(this.ReturnValue);

					GuidCollection newItems = new GuidCollection();
					XmlNodeList nlItems = items.SelectNodes("//Item");
					foreach (XmlNode currNode in nlItems)
					{
						if (currNode.Attributes["guid"] != null)
						{
							// A malformed guid attribute throws here and is rethrown below,
							// wrapped, as an apply failure.
							Guid itemGuid = new Guid(currNode.Attributes["guid"].Value);
							newItems.Add(itemGuid);
						}
					}

					// Change fires only when the new set differs from the old one, as judged by
					// GuidCollection.Equals.
					if (this.m_selected.Equals(newItems) == false)
					{
						change = true;
					} 
					m_selected = newItems;
					// Since we have new items to look back at for selection (this renders the text label over the button for display)
					// we need to override the selected items here.
					this.SelectedItems = this.m_selected;
					if (change)
						OnChange(sender, null);
				}
			}
			catch (Exception ex)
			{
				throw new BrireRenException("Failed to apply the changes made from applying the dialog.", ex);
			}
		}

		protected void OnChange(object sender, EventArgs e)
		{
			if (Change != null)
				Change.Invoke(sender, e);
		}
		#endregion

		private void NoCache()
		{
			Page.Response.Expires = 0;
			Page.Response.ExpiresAbsolute = System.DateTime.Now;
			Page.Response.AddHeader("Pragma", "no-cache");
			Page.Response.AddHeader("Cache-control", "private");
			Page.Response.CacheControl = "no-cache";
		}

        #region IPostbackEventHandler Members

        public void RaisePostBackEvent(string eventArgument)
        {

        }
        #endregion

        #region IPostBackDataHandler Members

        public void RaisePostDataChangedEvent()
        {
            // This runs only when LoadPostData returned true, that is, when the hidden field was
            // present in the post.
            PickerApplied( this, null );
        }

        public bool LoadPostData(string postDataKey, System.Collections.Specialized.NameValueCollection postCollection)
        {
            string formFieldID = m_hiddenReturnValue.UniqueID;
            string formFieldValue = postCollection[formFieldID];
            // A missing field (for example when the control was not rendered) leaves ReturnValue
            // unchanged, and no change event is raised.
            if(formFieldValue != null)
            {
                this.ReturnValue = formFieldValue;
                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion
    }
}
