/*
 * A web control that shows the names of the selected collections as a link, with an optional
 * edit-image link beside it, and opens a modal picker dialog when either one is clicked.
 * CreateChildControls builds a one-row table holding the two links and a ClientModalSend.
 * OnPreRender packs the current selection into an XML dialog argument, and Render turns the
 * selection into the link text. When the dialog is applied, PickerApplied reads the returned XML,
 * merges its additions and removals into m_selected, and raises Change if the set actually
 * changed. The settings and the selection survive postbacks through a fixed-position view-state
 * array.
 */
using System;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.Xml;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

using Brareza.Common;
using Brareza.NS.Logging;
using Brareza.NS;
using Brareza.NS.Security;
using Brareza.NS.Utilities;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using System.Collections;

namespace Brareza.NS.UI.Controls
{
	[Guid("bd1c5a6b-cfb3-4cb9-b065-e3a1336b0459")]
	public class CollectionPickerCtrl : WebControl, INamingContainer
	{
		#region Private member variables
		/// <summary>
		/// Sent to the dialog as the singleSelect attribute of the Collections element.
		/// </summary>
		bool	m_singleselect;
		/// <summary>
		/// Used only when nothing is selected: the dialog argument then carries all="true" instead
		/// of any Collection elements.
		/// </summary>
		bool	m_selectall;
		/// <summary>
		/// Kept in step with base.Enabled through IsReadOnly, and Enabled on this class returns its
		/// inverse.
		/// </summary>
		bool	m_isreadonly;
		/// <summary>
		/// Guids of the chosen collections. Order matters for display, because only the first
		/// m_maxinlist items that exist are named.
		/// </summary>
		GuidCollection	m_selected		= new GuidCollection();
		/// <summary>
		/// Each guid becomes part of the dialog query string. The constructor adds the read
		/// permission, so the list starts with one entry.
		/// </summary>
		GuidCollection	m_requiredPermissions	= new GuidCollection();

		/// <summary>
		/// Child control that opens the dialog, carries the XML argument to it and the return value
		/// back, and raises Apply on postback.
		/// </summary>
		ClientModalSend		m_sender;

		BrarezaResourceManager		m_rm;
		#endregion

		#region private member controls
		LinkButton		m_linkText;
		LinkButton		m_linkButton;
		#endregion

		#region Events

		public event EventHandler Change;

		#endregion

		#region Internal Defaults
		/// <summary>
		/// Replaced in the constructor by the localized EmptyDisplay string. It is shown when no
		/// selected guid yields a name.
		/// </summary>
		private string		m_emptydisplay	= "[unlocalized]";
		private string		m_imagedisplay 	= "icn20Edit.gif";
		private string		m_imagepath= "/Brareza/Images/";
		private string		m_includepath = "/Brareza/NS/includes/";
		private string		m_dialogurl = "/Brareza/NS/Admin/Configuration/dlgCollectionPicker.aspx";
		/// <summary>
		/// Width and height are sent together as "WIDTHxHEIGHT", so 400 and 500 give "400x500".
		/// </summary>
		private int			m_dialogwidth = 400;
		private int			m_dialogheight = 500;
		private bool 		m_showimage = true;
		/// <summary>
		/// Largest number of names shown in the link text. When more guids are selected than this,
		/// an ellipsis is added.
		/// </summary>
		private int 		m_maxinlist = 3;
		#endregion

		public CollectionPickerCtrl()
		{
			// Resource lookups are keyed on this control's type, so EmptyDisplay must exist in
			// that type's resources.
			m_rm		= new BrarezaResourceManager(System.Reflection.MethodInfo.GetCurrentMethod().ReflectedType);
			m_sender	= new ClientModalSend();
			m_linkText	= new LinkButton();
			m_linkButton= new LinkButton();

			m_emptydisplay	= m_rm.GetString("EmptyDisplay");

			m_requiredPermissions.Add( new Guid(SecurityPermissionConstant.ReadGuid) );
		}
		protected override void OnLoad(EventArgs e)
		{
			NoCache();
			// Builds the children now so the ClientModalSend is in the tree before postback events
			// are raised. The dialog URL, size, image and permissions are copied into the children
			// here, so later property changes don't reach them.
			EnsureChildControls();
			base.OnLoad (e);
		}

		protected override void OnPreRender(EventArgs e)
		{
			// The links follow base.Enabled, which the IsReadOnly setter assigns.
			m_linkText.Enabled = base.Enabled;
			m_linkButton.Enabled = base.Enabled;

			// Link events are set only if the control isn't in a read-only state
			if (base.Enabled)
			{
				m_sender.AddOpenToOnClick(m_linkText);
				m_sender.AddOpenToOnClick(m_linkButton);
			}
			
			// Produces, for example, <Collections singleSelect="false"><Collection
			// guid="{...}"/></Collections>. Guids use the braced "B" format.
			StringWriter sw = new StringWriter();
			XmlTextWriter xw = new XmlTextWriter(sw);
			xw.WriteStartElement("Collections");
			xw.WriteAttributeString("singleSelect", m_singleselect ? "true" : "false" );
			if ( m_selected.Count > 0 )
			{
				foreach ( Guid g in m_selected )
				{
					xw.WriteStartElement("Collection");
					xw.WriteAttributeString("guid", g.ToString("B"));
					xw.WriteEndElement();
				}
			}
			else if ( m_selectall )
			{
                // An attribute can still be written here because no Collection child exists when
                // the selection is empty.
                xw.WriteAttributeString("all", "true");
            }
			xw.WriteEndElement();
			// The argument is rebuilt on every request, so it reflects m_selected after this
			// request's Apply handling.
			m_sender.DialogArgument = sw.ToString();
			xw.Close();
			base.OnPreRender (e);
		}

		protected override void Render(HtmlTextWriter output)
		{
			try
			{
                // In design mode only a placeholder link showing the control ID is written.
                if (this.Page.Site != null && this.Page.Site.DesignMode)
                {
                    output.Write(string.Format("<a href=\"\">[{0}]</a>", this.ID));
                }
                else
                {
                    // The text is computed at render time so it includes selection changes made
                    // during this request. Building it may load items, and any failure is wrapped
                    // below.
                    m_linkText.Text = this.SelectedCollectionString();
                    base.Render(output);
                }
			}
			catch (Exception e)
			{
				throw new BrireRenException("Failed to render the control.", e);
			}
		}

		protected override void LoadViewState(object savedState)
		{
			if ( savedState != null )
			{
				// Positions must match the array built in SaveViewState. Index 14 is saved as null
				// and is not read.
				object[]	state = (object[]) savedState;
				// A null slot leaves the field at its current value, so a null selection saved
				// earlier keeps the constructor's empty collection.
				if ( state[0] != null)
					base.LoadViewState( state[0]);
				if ( state[1] != null)
					m_emptydisplay = (string) state[1];
				if ( state[2] != null)
					m_imagedisplay = (string) state[2];
				if ( state[3] != null)
					m_imagepath = (string) state[3];
				if ( state[4] != null)
					m_includepath = (string) state[4];
				if ( state[5] != null)
					m_dialogurl = (string) state[5];
				if ( state[6] != null)
					m_dialogwidth = (int) state[6];
				if ( state[7] != null)
					m_dialogheight = (int) state[7];
				if ( state[8] != null)
					m_singleselect = (bool) state[8];
				if ( state[9] != null )
					m_selectall = (bool) state[9];
				if ( state[10] != null)
					m_showimage = (bool) state[10];
				if ( state[11] != null)
					m_maxinlist = (int) state[11];
				if ( state[12] != null )
					m_isreadonly = (bool) state[12];
				if ( state[13] != null )
					m_selected = (GuidCollection) state[13];
				if (state[15] != null)
					m_requiredPermissions = (GuidCollection) state[15];
			}
		}

		protected override object SaveViewState()
		{
			// Every setting is saved, not only changed ones, so values set in markup or code come
			// back together on postback.
			object basestate = base.SaveViewState ();
			string editformat		= m_emptydisplay;
			string editimage			= m_imagedisplay;
			string imagepath		= m_imagepath;
			string includepath		= m_includepath;
			string dialogurl		= m_dialogurl;
			int	 dialogwidth		= m_dialogwidth;
			int	 dialogheight		= m_dialogheight;
			bool singleselect		= m_singleselect;
			bool selectall		= m_selectall;
			bool showimage		= m_showimage;
			int	 maxinlist			= m_maxinlist;
			bool isreadonly			= m_isreadonly;
			GuidCollection selected = m_selected;
			GuidCollection permissions = m_requiredPermissions;
			// The null at index 14 keeps the permissions at index 15, where LoadViewState reads
			// them.
			object[] state		=
				new Object[]{ basestate,
								editformat,
								editimage,
								imagepath,
								includepath,
								dialogurl,
								dialogwidth,
								dialogheight,
								singleselect,
								selectall,
								showimage,
								maxinlist,
								isreadonly,
								selected,
								null,
								permissions
							};
			return state;
		}

		protected override void CreateChildControls()
		{
			// Clearing first lets a repeated call rebuild the table instead of adding a second
			// one.
			Controls.Clear();
			base.CreateChildControls();

			Table		table		= new Table();
			TableRow	row			= new TableRow();
			TableCell	cell		= new TableCell();
			table.CellPadding = 0;
			table.CellSpacing = 0;
			row.VerticalAlign = VerticalAlign.Middle;

			m_linkText.ID = "EditLink";
			// This initial text is replaced in Render by SelectedCollectionString.
			m_linkText.Text = m_emptydisplay + "&nbsp;";
			cell.Controls.Add(m_linkText);
			row.Cells.Add(cell);

			cell = new TableCell();
			Image image	= new Image();
			image.ID = "EditImage";
			image.BorderWidth = 0;
			image.AlternateText = "";
			// ImagePath must end with a separator because the file name is appended directly:
			// "/Brareza/Images/" + "icn20Edit.gif".
			image.ImageUrl = m_imagepath + m_imagedisplay;

			m_linkButton.ID = "EditButton";
			m_linkButton.Controls.Add(image);
			// Set visibility of the Edit button
			if ( m_showimage == false )
				m_linkButton.Visible = false;
			cell.Controls.Add(m_linkButton);
			row.Cells.Add(cell);

			cell = new TableCell();
			m_sender.ID = "ModalSend";
			m_sender.DialogUrl = m_dialogurl;
			m_sender.DialogSize = string.Format("{0}x{1}", m_dialogwidth, m_dialogheight);
			// With server-side events, Apply arrives as a postback that PickerApplied handles.
			m_sender.UseServerSideEvents = true;
			m_sender.Apply += new EventHandler(PickerApplied);

			// Guids are joined with a literal "%20", so two entries A and B give
			// Permissions='A%20B'.
			if ( m_requiredPermissions.Count > 0 )
			{
				string permissions = "";
				foreach (Guid guid in m_requiredPermissions)
				{
					if ( permissions.Length == 0 )
					{
						permissions += guid.ToString();
					}
					else
					{
						permissions += String.Format("%20{0}", guid.ToString());
					}
				}

				m_sender.QueryString = String.Format("Permissions='{0}'", permissions);
			}

			cell.Controls.Add( m_sender );
			row.Cells.Add(cell);

			table.Rows.Add(row);
			Controls.Add(table);
			ChildControlsCreated = true;
		}
		#region Public interface

		public string NoCollectionsString
		{
			set { m_emptydisplay = value;}
			get { return m_emptydisplay;}
		}

		/// <summary>
		/// The getter returns the field itself, so edits through the returned reference change what
		/// is rendered and saved.
		/// </summary>
		public GuidCollection SelectedCollections
		{
			set { m_selected = value;}
			get { return m_selected;}
		}

		/// <summary>
		/// Read-only and Enabled are two views of one flag. Setting either one updates both
		/// m_isreadonly and base.Enabled.
		/// </summary>
		public bool IsReadOnly
		{
			set
			{
				m_isreadonly = value;
				base.Enabled = !m_isreadonly;
			}
			get { return m_isreadonly;}
		}

		/// <summary>
		/// Overridden so that Enabled reads and writes IsReadOnly rather than only the base flag.
		/// </summary>
		public override bool Enabled
		{
			set
			{
				IsReadOnly = !value;
			}
			get
			{
				return !IsReadOnly;
			}
		}

		/// <summary>
		/// Read in CreateChildControls, so this must be set before the children are built.
		/// </summary>
		public bool EditButtonVisible
		{
			set 
			{
				m_showimage = value;
			}
			get
			{
				return m_showimage;
			}
		}

		public string DialogUrl
		{
			set
			{
				m_dialogurl = value;
			}
			get
			{
				return m_dialogurl;
			}
		}

		public int DialogWidth
		{
			set
			{
				m_dialogwidth = value;
			}
			get
			{
				return m_dialogwidth;
			}
		}

		public int DialogHeight
		{
			set
			{
				m_dialogheight = value;
			}
			get
			{
				return m_dialogheight;
			}
		}

		public string ImageDisplay
		{
			set
			{
				m_imagedisplay = value;
			}
			get
			{
				return m_imagedisplay;
			}
		}

		public string ImagePath
		{
			set 
			{
				m_imagepath = value;
			}
			get
			{
				return m_imagepath;
			}
		}

		public string IncludePath
		{
			set 
			{
				m_includepath = value;
			}
			get
			{
				return m_includepath;
			}
		}

		public bool SingleSelect
		{
			set
			{
				m_singleselect = value;
			}
			get
			{
				return m_singleselect;
			}
		}

		/// <summary>
		/// Has an effect only while SelectedCollections is empty.
		/// </summary>
		public bool SelectAllIfEmpty
		{
			set
			{
				m_selectall = value;
			}
			get
			{
				return m_selectall;
			}
		}

		/// <summary>
		/// Changes take effect only if made before the child controls are built, because the query
		/// string is formed there.
		/// </summary>
		public GuidCollection RequiredPermissions
		{
			get
			{
				return m_requiredPermissions;
			}

			set
			{
				m_requiredPermissions = value;
			}
		}

		#endregion

		#region Private Helpers
		/// <summary>
		/// Builds the link text from up to m_maxinlist names of existing selected items, separated
		/// by commas. It appends " ...&amp;nbsp;" when more guids are selected than that limit, or
		/// "&amp;nbsp;" otherwise. For example, a limit of 3 and five guids whose items all exist
		/// give "A, B, C ...&amp;nbsp;". Guid.Empty and guids with no item are skipped and don't
		/// count toward the limit.
		/// </summary>
		private string SelectedCollectionString()
		{
			string result;
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			ArrayList names	= new ArrayList();

			// if it's empty, show the default text
			if ( m_selected == null || m_selected.Count == 0 )
			{
				sb.Append(m_emptydisplay);
			}

			// otherwise, show it the way we need to
			else
			{
				// prepare to loop
				int		index	= 0;

				// The inner loop moves index past skipped guids. Once index reaches the end, the
				// break below ends this loop, which otherwise could not finish when some guids
				// were skipped.
				while ( names.Count < m_maxinlist && names.Count < m_selected.Count )
				{
					string		sep		= string.Empty;
					System.Text.StringBuilder sb1	= new System.Text.StringBuilder();
					sb1.Append("(");

					// Break the loop if you've reached the end of the
					// list of selected collections
					if ( index >= m_selected.Count ) break;

					try
					{
						// Loop for the necessary criteria
						for ( ; names.Count < m_maxinlist && index < m_selected.Count; index++ )
						{
							sb1.Append(sep);
							// Get the guid
							Guid guid = (Guid) m_selected[index];
							// Skip if it's Guid.Empty
							if ( guid.CompareTo(Guid.Empty)!=0 && Brareza.NS.ItemManagement.Item.ItemExists(guid) )
							{
								Brareza.NS.ItemManagement.IItem item = Brareza.NS.ItemManagement.Item.GetItem(guid);
								// Only named items count, so a skipped guid lets a later one take
								// its place.
								names.Add(item.Name);
							}
						}
					}
						// Catch all of the exceptions that our function calls could throw
					catch (Exception e)
					{
						// Rethrow the exception for the layer above
						throw new Exceptions.BrireRenException("Failed to get the names of the selected collections.", e);
					}
				}

				// Now create the string by adding the beginning, then the
				// ending of our names indicator, and separate each item with
				// a comma
				int num = 0;
				string comma = string.Empty;
				foreach (string s in names)
				{
					if ( num < m_maxinlist )
					{
						sb.Append( comma );
						sb.Append(s);
						comma = ", ";
						num++;
					}
				}

				// If our list is larger than that ,add ellipsis
				if ( m_selected.Count > m_maxinlist )
				{
                    // This tests guids, not names: four guids with a limit of 3, two of them
                    // missing, show two names followed by the ellipsis.
                    sb.Append(" ...&nbsp;");
				}
				else
				{
					sb.Append("&nbsp;");
				}
			}
			// If every selected item was skipped, the empty text is used instead of a bare
			// "&nbsp;".
			if ( names.Count == 0 )
				result = NoCollectionsString;
			else
				result = sb.ToString();

			return result;
		}

		#endregion

		#region Event handlers
		/// <summary>
		/// Handles the dialog's Apply postback. A returned Collection element with selected="true"
		/// (in any letter case) adds its guid if absent, and any other selected value removes the
		/// guid if present. Guids not mentioned in the reply stay as they were. Elements that lack
		/// guid or selected are logged as warnings and skipped. Malformed XML or a malformed guid
		/// fails before m_selected is touched, and the exception is wrapped.
		/// </summary>
		void PickerApplied(object sender, EventArgs e)
		{
			try
			{
				string ret = string.Empty;
				ret = m_sender.DialogReturnValue as string;
				if ( ret != "" )
				{
					XmlDocument doc = new XmlDocument();
					// With no resolver, loading the reply fetches no external DTDs or entities.
					doc.XmlResolver = null;
					doc.LoadXml(ret);
					GuidCollection list = new GuidCollection();
					GuidCollection removelist = new GuidCollection();
					// "//Collection" matches elements at any depth, not only under the root.
					XmlNodeList nodes = doc.SelectNodes("//Collection");
					foreach ( XmlNode node in nodes )
					{
						if ( node.Attributes["guid"] != null )
						{
							Guid collectionGuid = new Guid(node.Attributes["guid"].Value);
							if (node.Attributes["selected"] != null)
							{
								if (node.Attributes["selected"].Value.ToLower() == "true")
								{
									list.Add(collectionGuid);
								}
								else
								{
									removelist.Add(collectionGuid);
								}
							}
							else
							{
								// Non-fatal error - log the warning
								EventLog.ReportWarning("Missing 'selected' attribute in the returned collection list from the Collection Picker dialog. The collection will be ignored.", MethodInfo.GetCurrentMethod().ReflectedType.FullName);
							}
						}
						else
						{
							// Non-fatal error - log the warning
							EventLog.ReportWarning("Missing 'guid' attribute in the returned collection list from the Collection Picker dialog. The collection will be ignored.", MethodInfo.GetCurrentMethod().ReflectedType.FullName);
						}
					}

					// Set only when m_selected really changes, so applying the same selection
					// again raises no event.
					bool bChange = false;
					foreach ( Guid rguid in list )
					{
						if ( !m_selected.Contains(rguid) )
						{
							m_selected.Add(rguid);
							bChange = true;
						}
					}

					foreach ( Guid rguid in removelist )
					{
						if ( m_selected.Contains(rguid) )
						{
							m_selected.Remove(rguid);
							bChange = true;
						}
					}

					// If anything changed, fire!
					if ( bChange )
						this.OnChange(this, e);
				}
			}
			catch (Exception ex)
			{
				throw new Exceptions.BrireRenException("Failed to apply the changes made from applying the dialog.", ex);
			}
		}

		/// <summary>
		/// Raises Change with the given sender, and does nothing when no handler is subscribed.
		/// </summary>
		protected void OnChange(object sender, EventArgs e)
		{
			if (Change != null)
			{
				Change(sender, e);
			}
		}
		#endregion

		#region Misc
		/// <summary>
		/// Sets the expiry to zero and to the current time and adds no-cache headers, so browsers
		/// and proxies don't reuse this page's response.
		/// </summary>
		private void NoCache()
		{
			Page.Response.Expires = 0;
            Page.Response.ExpiresAbsolute = DateTime.Now;
			Page.Response.AddHeader("Pragma", "no-cache");
			Page.Response.AddHeader("Cache-control", "private");
			Page.Response.CacheControl = "no-cache";
		}
		#endregion
	}
}
