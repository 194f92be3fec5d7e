using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Text;
using System.Web;
using System.Xml;
using System.IO;
using System.Drawing.Design;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Resources;

using Brareza.Common;
using Brareza.NS;
using Brareza.NS.UI;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Logging;
using Brareza.NS.Security;
using Brareza.NS.UI.Security;
using Brareza.NS.UI.Controls;
using Brareza.NS.Utilities;

namespace Brareza.NS.UI.Controls
{
	/// <summary>
	/// Link that opens a dialog for choosing one or more reports.
	/// </summary>
	[ Guid("4485bc02-74f7-4999-99d9-509a4651cbe9") ]
	public class ReportPicker : System.Web.UI.WebControls.WebControl, INamingContainer
	{

		#region Constructors

		public ReportPicker()
		{
			
			// Resources
			m_rm = new BrarezaResourceManager( System.Reflection.MethodBase.GetCurrentMethod().ReflectedType );
			m_selected = new GuidCollection();
			m_requiredPermissions = new GuidCollection();

			// Components
			m_sender = new ClientModalSend();
			m_linkText = new HyperLink();
			m_linkButton = new HyperLink();
			
			// Initial values
			m_emptydisplay	= m_rm.GetString( "EmptyDisplay" );
			m_countdisplay = m_rm.GetString("CountDisplay");
			// By default the dialog is asked for reports with Read permission.
			m_requiredPermissions.Add(new Guid(SecurityPermissionConstant.ReadGuid));
		}

		#endregion

		#region Event Handlers

		/// <summary>
		///		Raises the Load event. Have to hook it ourselves since we are not
		///		deriving from the _BrireRenTab class.
		/// </summary>
		/// <param name="e">An EventArgs that contains event data.</param>
		protected override void OnLoad( EventArgs e )
		{
			// Child controls are created during load so the modal sender exists before its Apply
			// postback event is raised and before PreRender.
			NoCache();
			this.EnsureChildControls();
			base.OnLoad (e);
		}

		/// <summary>
		///		Used for processing tasks that must occur after all other controls have been loaded. For instance, if a control
		///		must have persistant data from another controls OnLoad event, it should place the operational code in here.
		/// </summary>
		/// <param name="e">An EventArgs that contains event data.</param>
		protected override void OnPreRender( EventArgs e )
		{
			try
			{
				// We have the settings and the current state, so we can decide now if
				// we want to actually enable this control
				m_linkText.Enabled = base.Enabled;
				m_linkButton.Enabled = base.Enabled;

				if ( base.Enabled ) 
				{
					// Connect up the event handler
					m_sender.AddOpenToOnClick( m_linkText );
					m_sender.AddOpenToOnClick( m_linkButton );
				}

				// Example dialog argument: <Reports singleSelect="true"><Report
				// guid="{...}"/></Reports>. The all="true" attribute is written only when nothing
				// is selected and SelectAllIfEmpty is set.
				StringWriter outString = new StringWriter();
				XmlTextWriter output = new XmlTextWriter( outString );
				output.WriteStartElement( "Reports" );
				output.WriteAttributeString( "singleSelect", ( m_singleselect ? "true" : "false" ) );
				if(m_selected.Count > 0)
				{
					// Get each of these guids and add them to the array
					foreach(Guid guid in m_selected)
					{
						output.WriteStartElement( "Report" );
						output.WriteAttributeString( "guid", guid.ToString( "B" ) );
						output.WriteEndElement();
					}
				}
				else if(m_selectall)
				{
					output.WriteAttributeString( "all", "true" );
				}
				output.WriteEndElement();

				m_sender.DialogArgument = outString.ToString();

				output.Close();

				base.OnPreRender( e );
			}
			catch ( Exception ex )
			{
				throw new BrireRenException( "Failed in the pre-render of the control.", ex );
			}
		}

		/// <summary>
		///		This is the method that actually outputs the control - this part has everything to do with the mechanics
		///		and nothing to do with the actual design.
		/// </summary>
		/// <param name="output">A System.Web.UI.HtmlTextWriter containing rendering information.</param>
		protected override void Render( HtmlTextWriter output )
		{
			try
			{
				// If we are in the designer, do just enough to show something
				if ( this.Page.Site != null && this.Page.Site.DesignMode )
				{
					output.Write( String.Format( "<a href=\"\">[{0}]</a>", ID ) );
				}
				else
				{
					// The link text is computed at render time, after DialogApplied may have
					// replaced the selection.
					m_linkText.Text = SelectedReportString();
					base.Render( output );
				}
			}
			catch ( Exception ex )
			{
				throw new BrireRenException( "Failed to render the control.", ex );
			}
		}


		private string SelectedReportString()
		{
			StringBuilder text = new StringBuilder();
			ArrayList	reportNames = new ArrayList();

			if(m_selected != null && m_selected.Count > 0)
			{
				int i = 0;

				// Loop throught the selected results and get the names
				for(i = 0; reportNames.Count < m_maxinlist && i < m_selected.Count; i++)
				{
					try
					{
						Guid guid = m_selected[i];

						if(guid.CompareTo(Guid.Empty) != 0 &&
							Item.ItemExists(guid))
						{
							// Get the item and add its name..
							IItem report = Brareza.NS.ItemManagement.Item.GetItem( guid );
							reportNames.Add(report.Name);
						}
					}
					catch ( Exception ex )
					{
						throw new BrireRenException( "Failed to get the names of the selected reports.", ex );
					}
				}

				int j = 0;
				string delimiter = string.Empty;
				foreach(string name in reportNames)
				{
					if(j >= m_maxinlist)
						break;

					text.Append( delimiter );
					text.Append( name );
					delimiter = ", ";
					j++;
				}

				// The ellipsis depends on the number of guids, not names. Example: 4 selected
				// gives 3 names followed by " ...".
				if(m_selected.Count > m_maxinlist)
					text.Append( " ...&nbsp;" );
				else
					text.Append( "&nbsp;" );
			}

			// When no selected guid resolves to an item, the EmptyDisplay resource is returned
			// rather than the EmptyDisplay property.
			if(reportNames.Count == 0)
				return m_rm.GetString( "EmptyDisplay" );

			return text.ToString();
		}

		#endregion

		#region Persistence

		/// <summary>
		///		Called by the page framework when the page is being initialized.
		/// </summary>
		/// <param name="savedState"></param>
		protected override void LoadViewState( object savedState )
		{
			// Slot positions must match the array built in SaveViewState. A new field has to be
			// added at the same index in both places.
			if ( savedState != null )
			{
				object[] state = (object[]) savedState;

				if ( state[ 0 ] != null )
					base.LoadViewState( state[ 0 ] );
				if ( state[ 1 ] != null )
					m_emptydisplay = (string) state[ 1 ];
				if ( state[ 2 ] != null )
					m_imagedisplay = (string) state[ 2 ];
				if ( state[ 3 ] != null )
					m_imagepath = (string) state[ 3 ];
				if ( state[ 4 ] != null )
					m_includepath = (string) state[ 4 ];
				if ( state[ 5 ] != null )
					m_singleselect = (bool) state[ 5 ];
				if ( state[ 6 ] != null )
					m_selected = (GuidCollection) state[ 6 ];
				if ( state[ 7 ] != null )
					m_countdisplay = (string) state[7];
				if ( state[ 8 ] != null )
					m_dialogurl = (string) state[ 8 ];
				if ( state[ 9 ] != null )
					m_selectall = (bool)state[ 9 ];
				if ( state[ 10 ] != null )
					m_dialogsize = (string)state[ 10 ];
				if ( state[ 11 ] != null )
					m_requiredPermissions = (GuidCollection)state[ 11 ];
			}
		}

		/// <summary>
		///		Called by the page framework right before the page is rendered.
		/// </summary>
		/// <returns></returns>
		protected override object SaveViewState()
		{
			object baseState = base.SaveViewState();
			string emptydisplay = m_emptydisplay;
			string imagedisplay = m_imagedisplay;
			string imagepath = m_imagepath;
			string includepath = m_includepath;
			bool singleselect = m_singleselect;
			GuidCollection selected = m_selected;
			string countdisplay = m_countdisplay;
			string dialogurl = m_dialogurl;
			bool selectall = m_selectall;
			string dialogsize = m_dialogsize;
			GuidCollection requiredPermissions = m_requiredPermissions;

			// Set return values
			object state = new object[] {
					baseState,
					emptydisplay,
					imagedisplay,
					imagepath,
					includepath,
					singleselect,
					selected,
					countdisplay,
					dialogurl,
					selectall,
					dialogsize,
					requiredPermissions };
			return state;
		}
		#endregion


		#region UI
		/// <summary>
		///		Creates the controls that constitute our composite control, and initializes their properties.
		/// </summary>
		protected override void CreateChildControls()
		{
			// Clear out the existing items and start fresh
			Controls.Clear();

			// Create the UI
			base.CreateChildControls();

			// Create the UI components
			Table mainTable = new Table();
			TableRow row = new TableRow();
			TableCell cell = new TableCell();
			
			// Main Table
			mainTable.CellPadding	= 0;
			mainTable.CellSpacing	= 0;
			row.VerticalAlign		= VerticalAlign.Top;

			// Link
			m_linkText.ID = "LinkText";
			m_linkText.Text	= m_emptydisplay;
			cell.Controls.Add( m_linkText );
			row.Cells.Add( cell );

			// Image
			cell = new TableCell();
			System.Web.UI.WebControls.Image img = new System.Web.UI.WebControls.Image();
			img.ID = "LinkImage";
			img.BorderWidth = 0;
			img.AlternateText = "";
			img.ImageUrl = m_imagepath + m_imagedisplay;

			// Link button
			m_linkButton.ID = "LinkButton";
			m_linkButton.Controls.Add( img );

			// Hide the link button when there is no image
			if ( m_imagedisplay == "" )
				m_linkButton.Visible = false;

			cell.Controls.Add( m_linkButton );
			row.Cells.Add( cell );

			// Modal sender
			cell = new TableCell();
			m_sender.ID = "ModalSend";
			m_sender.DialogUrl = m_dialogurl;
			m_sender.DialogSize = m_dialogsize;
			m_sender.UseServerSideEvents = true;
			m_sender.Apply += new EventHandler( DialogApplied );
			// Permission guids are joined with "%20". Example: two guids give Permissions='a%20b'
			// in the dialog query string.
			if(m_requiredPermissions.Count > 0)
			{
				string permissions = "";

				foreach(Guid permission in m_requiredPermissions)
				{
					if(permissions.Length == 0)
					{
						permissions += permission.ToString();
					}
					else
					{
						permissions += String.Format("%20{0}", permission.ToString());
					}
				}

				m_sender.QueryString =  String.Format("Permissions='{0}'", permissions);
			}
			cell.Controls.Add( m_sender );
			row.Cells.Add( cell );


			// Populate the table
			mainTable.Rows.Add( row );

			// Populate our interior
			Controls.Add( mainTable );

			
			ChildControlsCreated = true;
		}

		#endregion
		
		#region Properties
		
		/// <summary>
		///		Specifies the display value when no report is currently selected.
		/// </summary>
		public string EmptyDisplay
		{
			get { return( m_emptydisplay ); }
			set { m_emptydisplay = value; }
		}

		/// <summary>
		///		Specifies the display format for the number of selected reports.
		/// </summary>
		public string CountDisplay
		{
			get { return(m_countdisplay); }
			set { m_countdisplay = value; }
		}

		/// <summary>
		///		Specifies the image displayed next to the picker text field.
		/// </summary>
		public string ImageDisplay
		{
			get { return( m_imagedisplay ); }
			set { m_imagedisplay = value; }
		}

		/// <summary>
		///		Root path where image are stored on this computer.
		/// </summary>
		public string ImagePath
		{
			get { return( m_imagepath ); }
			set { m_imagepath = value; }
		}

		/// <summary>
		///		Path to the site include directory.
		/// </summary>
		public string IncludePath
		{
			get { return( m_includepath ); }
			set { m_includepath = value; }
		}

		/// <summary>
		///		Only allow the selection of one item.
		/// </summary>
		public bool SingleSelect
		{
			get { return( m_singleselect ); }
			set { m_singleselect = value; }
		}

		/// <summary>
		///		Specifies whether to select all reports if empty or nothing.
		/// </summary>
		public bool SelectAllIfEmpty
		{
			get {return( m_selectall ); }
			set {m_selectall = value; }
		}

		/// <summary>
		///		Gets or sets the guids of the selected reports.
		/// </summary>
		public GuidCollection Selected
		{
			get { return( m_selected ); }
			set { m_selected = value; }
		}

		public GuidCollection RequiredPermissions
		{
			get { return( m_requiredPermissions ); }
			set { m_requiredPermissions = value; }
		}
		#endregion


		#region Events

		/// <summary>
		/// Event handler delegate.
		/// </summary>
		public event EventHandler Change;



		/// <summary>
		/// Raises the <code>Change</code> event.
		/// </summary>
		/// <remarks>
		/// Called when the selection made in the dialog differs from the previous selection.
		/// </remarks>
		/// <param name="sender">
		/// The source of the event.
		/// </param>
		/// <param name="e">
		/// The event data.
		/// </param>
		protected void OnChange( object sender, EventArgs e )
		{
			if ( Change != null )
				Change( sender, e );
		}

		/// <summary>
		///		Reads the reports chosen in the dialog and raises the change event if needed.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void DialogApplied( object sender, EventArgs e )
		{
			try
			{
				bool changed = false;
				string returnValue = string.Empty;
				returnValue = m_sender.DialogReturnValue;

				// An empty return value keeps the current selection and raises no event.
				if ( returnValue != string.Empty ) 
				{
					// Get the reports from the XML document and store them for later update
					XmlDocument doc = new XmlDocument();
					// With no resolver, external references in the returned XML are not fetched.
					doc.XmlResolver = null;
					doc.LoadXml( returnValue );
					GuidCollection tempselected = new GuidCollection();
					XmlNodeList guidlist = doc.SelectNodes( "//Report" );
					foreach( XmlNode guidnode in guidlist )
					{
						if ( guidnode.Attributes["guid"] != null )
						{
							// A malformed guid throws and is rethrown as BrireRenException. Report
							// elements without a guid attribute are skipped.
							Guid guid = new Guid(guidnode.Attributes["guid"].Value);
							tempselected.Add(guid);
						}
					}

					// Compare these against the old values - if they are different then trigger the change event
					if ( !m_selected.Equals( tempselected ) )
					{
						changed = true;
					}

					// Set the new values
					m_selected = tempselected;

					// Process the change event if needed
					if ( changed )
						OnChange( this, e );
				}
			}
			catch ( Exception ex )
			{
				throw new BrireRenException( "Failed to apply the changes made from applying the dialog.", ex );
			}
		}
		
		#endregion


		#region Private methods

		private void NoCache()
		{
			// Setting Expires to 0 attempts to prevent caching of pages with
			// security-specific data.
			this.Page.Response.Expires = 0;
			this.Page.Response.ExpiresAbsolute = DateTime.Now;
			this.Page.Response.AddHeader( "Pragma", "no-cache" );
			this.Page.Response.AddHeader( "Cache-control", "private" );
			this.Page.Response.CacheControl = "no-cache";
		}

	
		#endregion

		
		#region Data

		private bool m_selectall;
		private GuidCollection m_selected;
		private GuidCollection m_requiredPermissions;
		private ClientModalSend m_sender;
		/// <summary>
		/// This caps the number of report names shown in the link text.
		/// </summary>
		private readonly static int m_maxinlist = 3;
		private BrarezaResourceManager m_rm;
		private System.Web.UI.WebControls.HyperLink m_linkText;
		private System.Web.UI.WebControls.HyperLink m_linkButton;
		private string m_emptydisplay = "[unlocalized]";
		
		private string m_countdisplay = "{0} [unlocalized]";
		private string m_imagedisplay = "icn20Browse.gif";
		private string m_imagepath = "/Brareza/Images/";
		private string m_includepath= "/Brareza/NS/includes/";
		private string m_dialogurl = "/Brareza/NS/Admin/Configuration/dlgReportPicker.aspx";
		private string m_dialogsize = "medium";
		private bool m_singleselect = true;

		#endregion
	}
}
