/*
 * Renders a check box, a drop-down of schedules and a description link, so a user can enable a
 * schedule and choose no schedule, a shared schedule, or a custom schedule edited in a pop-up
 * dialog. CreateChildControls builds the child controls and fills the list. The list's Load
 * handler registers the client script, which finds elements by the control's ClientID plus a child
 * suffix such as '_rtnSC'. Values live in ViewState-backed properties and hidden inputs. On
 * postback OnLoad calls ApplyChanges, which reads the posted check box, selection and custom XML
 * back into those properties and into the item whose Guid is kept in ViewState["ItemGuid"].
 * Assigning ScheduleItem stores that Guid and fills the properties and selection from the item.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Text;
using System.Xml;

using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using Brareza.NS;
using Brareza.NS.Utilities;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Scheduling;
using Brareza.NS.UI.Controls.DataAccessLayer;

using Brareza.Common;
using Brareza.Common.UI;
using Brareza.Common.Scheduling;
using Schedule = Brareza.Common.Scheduling.Schedule;

namespace Brareza.NS.UI.Controls {

	/// <summary>
	/// ScheduleControl.
	/// </summary>
	#region Class - SchedulingControl

	[System.Runtime.InteropServices.Guid("e0abde96-c370-4512-a935-58231a7c80e0")]
	[ToolboxData("<{0}:SchedulingControl runat=server></{0}:SchedulingControl>")]
	[PersistChildren(false)]
	[ParseChildren(true)]
	public class SchedulingControl : WebControl, INamingContainer	{
		#region #######Web Controls#########################################################################
		//--------Web Controls---------------
		protected CheckBox chkEnabled = new CheckBox();
		/// <summary>
		/// Shown after the check box with the Text caption. The check box's own text is kept empty
		/// so the caption can carry markup such as the underlined access key.
		/// </summary>
		protected Label lblSchedule = new Label();
		/// <summary>
		/// Entries are "SelectSchedule" with value "none", then shared schedules whose values are
		/// braced Guids, then the localized "CustomSchedule" entry whose value is the empty braced
		/// Guid.
		/// </summary>
		protected DropDownList ddSchedules = new DropDownList();
		protected HyperLink lnkDescription = new HyperLink();		
		/// <summary>
		/// Holds the custom schedule XML with localized trigger descriptions. Client script reads
		/// and replaces it as cid + '_rtnSC' when the editor returns, and ApplyChanges reads the
		/// posted value back into ScheduleXml.
		/// </summary>
		protected HtmlInputHidden rtnSchedule = new HtmlInputHidden();
		/// <summary>
		/// Holds the localized XML of all shared schedules; the client getDescription function
		/// searches it for the item whose guid matches the selected value.
		/// </summary>
		protected HtmlInputHidden sharedScheduleXML = new HtmlInputHidden();
		/// <summary>
		/// Holds the absolute URL of the schedule editor. Client script uses it as the dialog URL,
		/// and getAllSchedCtrlIDs finds every instance on the page by hidden inputs whose id ends
		/// in 'hdnRelativePath'.
		/// </summary>
		protected HtmlInputHidden hiddenRelativePath = new HtmlInputHidden();
		/// <summary>
		/// Client code that is passed to eval after the editor returns a schedule; keeping it in a
		/// hidden input lets it survive postback.
		/// </summary>
		protected HtmlInputHidden hiddenOnChange = new HtmlInputHidden();	
		/// <summary>
		/// Set to 'true' or 'false' by the client description functions, depending on whether the
		/// shown schedule has at least one Trigger. It starts as "false".
		/// </summary>
		protected HtmlInputHidden bValidState = new HtmlInputHidden();
		#endregion
		#region #######Private Variables#######################################################################
		//--------Private Variables---------------
		private string m_scheduleName = string.Empty;
		/// <summary>
		/// Cache of the ViewState value; the property getters re-read ViewState on every call, so
		/// these fields only mirror the last read or write.
		/// </summary>
		private Guid m_scheduleGuid = Guid.Empty;
		private string m_scheduleDescription = string.Empty;
		private bool m_scheduleEnabled;
		private bool m_allowUIEnable = true;
		/// <summary>
		/// Used by the ScheduleXml getter only when ViewState has no "m_scheduleXml" entry, so it
		/// starts as an empty schedule.
		/// </summary>
		private string m_scheduleXml = string.Empty;
		private string m_text = "<u>E</u>nable Schedule";
		/// <summary>
		/// Path appended to the request's scheme, host and port by ResolvedRelativeUri to build the
		/// editor URL.
		/// </summary>
		private string m_relativePath = "/Brareza/NS/Admin/Schedules/scheduler.aspx";

		/// <summary>
		/// Item whose schedule is edited. It is reloaded from ViewState["ItemGuid"] by
		/// UpdateScheduleItem and ApplyChanges, so across postbacks only the Guid is kept.
		/// </summary>
		private ItemManagement.IItemScheduling m_scheduleItem;
		private BrarezaResourceManager m_resMgr;

		private string m_OnChange = "";
		
		#endregion
		
		#region Constructors
		//--------Constructors---------------
		public SchedulingControl() 			
		{
			// Supplies localized strings. Some of them, such as "CustomSchedule", also identify
			// list entries by their text, so display and matching use the same resource.
			m_resMgr	= new BrarezaResourceManager(typeof(Brareza.NS.UI.Controls.SchedulingControl));	
		}
		#endregion

		#region #######Properties##############################################################################
		//--------Properties---------------
		#region ScheduleName
		/// <summary>
		/// Gets or sets the sechedule Name
		/// </summary>
		[Browsable(false),Category("SchedulingControl"),Description("The name of the shared schedule if it's a shared schedule, or custom schedule if it's a custom schedule. This is the text of the selected item in the dropdown list.")]
		public string ScheduleName
		{
			get
			{
				// Returns "" rather than null when the name was never set.
				m_scheduleName = (string) ViewState["m_scheduleName"];
				if(m_scheduleName == null)
				{
					return "";
				}
				else
				{
					return m_scheduleName;					
				}
			}
			set
			{
				ViewState["m_scheduleName"] = value;
				m_scheduleName = value;
			}
		}
		#endregion
		
		#region ScheduleGuid
		/// <summary>
		/// Gets or sets the GUID associated with the shared schedule.
		/// </summary>
		///
		[Browsable(false),Category("SchedulingControl"),Description("The Guid of the schedule if it's a shared schedule. Custom schedules don't have guids (and so return Guid.Empty if the Name property is custom schedule).")]
		public Guid ScheduleGuid
		{
			get
			{
				object temp = null;
				// The Guid is boxed in ViewState; when absent the getter returns Guid.Empty, which
				// callers treat as "custom or none".
				temp = (object) ViewState["m_scheduleGuid"];
				if(temp != null)
				{
					m_scheduleGuid = (Guid) temp;
					return m_scheduleGuid;
				}
				else
				{
					return new Guid();
				}
			}
			set
			{
				ViewState["m_scheduleGuid"] = value;
				m_scheduleGuid = value;				
				// Only a non-empty Guid changes the selection. It selects the entry whose value is
				// the braced form, e.g. "{xxxxxxxx-...}", as written by CreateChildControls. If no
				// entry matches, the selection is left as it was. Setting Guid.Empty only stores
				// the value.
				if (value != Guid.Empty)
				{
					EnsureChildControls();		
					string temp = value.ToString("B");
					ListItem tempListItem = new ListItem();
					if (value != Guid.Empty)
					{
						tempListItem = ddSchedules.Items.FindByValue(temp);
					}
					else if (value == Guid.Empty)
					{
						tempListItem = ddSchedules.Items.FindByText(m_resMgr.GetString("SelectSchedule"));
					}
					if(tempListItem != null)
					{
						ddSchedules.SelectedIndex = ddSchedules.Items.IndexOf(tempListItem);					
					}
				}
			}
		}
		#endregion

		#region ScheduleDescription
		/// <summary>
		/// Gets or sets the descriptions of current schedule.
		/// </summary>
		///
		[Browsable(false),Category("SchedulingControl"),Description("The descriptive string of the schedule.")]
		public string ScheduleDescription
		{
			get
			{
				m_scheduleDescription = (string) ViewState["m_scheduleDescription"];
				if(m_scheduleDescription == null)
				{
					return "";
				}
				else
				{
					return m_scheduleDescription;					
				}
			}
			set
			{
				ViewState["m_scheduleDescription"] = value;
				m_scheduleDescription = value;
			}
		}
		#endregion
		
		#region ScheduleEnabled
		/// <summary>
		/// Gets or sets the schedule check box state
		/// </summary>
		[Browsable(false),Category("SchedulingControl"),Description("State of the Schedule.")]
		public bool ScheduleEnabled
		{
			get
			{
				// Children are created first because the setter mirrors the value into chkEnabled.
				EnsureChildControls();
				if(ViewState["m_scheduleEnabled"] == null)
				{
					return false;
				}
				else
				{
					m_scheduleEnabled = (bool)ViewState["m_scheduleEnabled"];
					return m_scheduleEnabled;					
				}
			}
			set
			{
				EnsureChildControls();
				m_scheduleEnabled = value;
				ViewState["m_scheduleEnabled"] = value;
				chkEnabled.Checked = value;
			}
		}
		#endregion

		#region AllowUIEnable
		/// <summary>
		/// Gets or sets the m_allowUIEnable state
		/// </summary>
		[Category("SchedulingControl"),Browsable(false),DefaultValue("true"),Description("Determines if this schedule can be enabled or disabled from the UI")]
		public bool AllowUIEnable
		{
			get
			{
				EnsureChildControls();
				if(ViewState["m_allowUIEnable"] == null)
				{
					// Defaults to true, so the check box is visible unless a caller turns it off.
					return true;
				}
				else
				{
					m_allowUIEnable = (bool)ViewState["m_allowUIEnable"];
					return m_allowUIEnable;					
				}
			}
			set
			{
				EnsureChildControls();
				m_allowUIEnable = value;
				ViewState["m_allowUIEnable"] = value;
				// Hiding the check box only affects display; ApplyChanges still reads
				// chkEnabled.Checked on postback.
				chkEnabled.Visible = value;
			}
		}
		#endregion

		#region DropDownSchedules
		/// <summary>
		/// Gets the DropDownList that holds the currently set schedule.
		/// </summary>
		///
		[Category("SchedulingControl"),Description("Gets the DropDownList used to populate the names of schedules(shared and custom).")]
		public DropDownList DropDownSchedules
		{
			get { return ddSchedules;}
		}
		#endregion

		#region Text
		/// <summary>
		/// Gets or sets the m_text of the checkbox
		/// </summary>
		[Category("SchedulingControl"),Description("Sets the label that is after the check box with the text value. e.g. text '<u>E</u>nable'")]
		public string Text
		{
			get
			{
				return m_text;
			}
			set
			{
				EnsureChildControls();
				m_text = value;
				// The caption moves to lblSchedule so the check box renders without text of its
				// own.
				chkEnabled.Text = "";
				lblSchedule.Text = m_text;
			}
		}
		#endregion

		#region ScheduleXml
		/// <summary>
		/// Gets or sets the XML defining the custom schedule's triggers using aeXNS schema
		/// </summary>
		[Browsable(false),Category("SchedulingControl"),Description("Gets or sets the shared schedules trigger data")]
		public string ScheduleXml
		{			
			get
			{
				EnsureChildControls();
				if(ViewState["m_scheduleXml"] != null)
				{
					m_scheduleXml = (string)ViewState["m_scheduleXml"];
				}	
				
				// The stored XML is converted to the AeXNS format on every read, so callers such
				// as GetCustomScheduleDescription and UpdateScheduleItem always see that format.
				return Schedule.ConvertScheduleXml(m_scheduleXml, Schedule.XmlFormat.AeXNS);
			}
			set
			{
				EnsureChildControls();
				// value must not be null, since its Length is read first; an empty string clears
				// the custom schedule.
				if(value.Length > 0)
				{
					XmlDocument temp = new XmlDocument();
					// With no resolver, external entities and DTDs referenced by the XML are not
					// fetched while parsing.
					temp.XmlResolver = null;
					temp.LoadXml(value);
					// Only a root element named lowercase "schedule" gets its name attribute set
					// to the localized "CustomSchedule" text and causes the custom entry to be
					// selected; other roots are stored unchanged.
					XmlElement xmlSchedNode = temp.SelectSingleNode("/schedule") as XmlElement;
					if(xmlSchedNode != null)
					{
						xmlSchedNode.SetAttribute("name", m_resMgr.GetString("CustomSchedule"));
						value = temp.OuterXml;

						ListItem tempListItem = null;
						foreach(ListItem item in ddSchedules.Items)
						{
							// The custom entry is matched by both its localized text and its
							// empty-Guid value, the same test used in
							// ddSchedules_SelectedIndexChanged.
							if(item.Text == m_resMgr.GetString("CustomSchedule") && item.Value == System.Guid.Empty.ToString("B"))
							{
								tempListItem = item;
								break;
							}	
						}
						if(tempListItem != null)
						{
							ddSchedules.SelectedIndex = ddSchedules.Items.IndexOf(tempListItem);	
						}	
					}
				}
				// The hidden field receives a copy with localized trigger descriptions for the
				// client, while ViewState keeps the XML as given, including the renamed root.
				rtnSchedule.Value = LocalizeStrings(value);
				m_scheduleXml = value;
				ViewState["m_scheduleXml"] = value;
				// Setting the XML always clears ScheduleName. Callers that need a name must set it
				// after this property, as ApplyChanges does.
				ScheduleName = "";
				if(value.Length > 0)
				{
					// Must run after ViewState is written at the line above, because
					// GetCustomScheduleDescription reads the XML back through the ScheduleXml
					// getter.
					ScheduleDescription = GetCustomScheduleDescription();
					lnkDescription.Enabled = Enabled;
				}
				else
				{
					ScheduleDescription = "";
				}
			}
		}
		#endregion

		#region ItemProperty
		/// <summary>
		/// Gets or sets the IItemScheduling of the Item that is being scheduled.
		/// </summary>
		///
		[Browsable(false),Category("SchedulingControl"),Description("Gets or sets IItemScheduling of the Item that is being scheduled.")]
		public ItemManagement.IItemScheduling ScheduleItem
		{
			get
			{ 		
				// Reading the property first copies the current control state onto the item
				// through UpdateScheduleItem. The result is null if no item was ever assigned and
				// no ItemGuid is in ViewState.
				if(ScheduleGuid == Guid.Empty)
				{
					UpdateScheduleItem(ScheduleType.None);
				}
                else
                {
                    UpdateScheduleItem(ScheduleType.Shared);     
                }

				return m_scheduleItem; 
			}
			set
			{ 
				EnsureChildControls();
				
				ListItem tempListItem;
				if(value == null)
				{
					// A null item is rejected before anything is stored.
					throw new BrireRenNullReferenceException(m_resMgr.GetString("ScheduleItemNullReference"));
				}
 
				// The item must exist; otherwise the message combines the "InValidItem" and
				// "ItemNotExists" resources around the item's Guid.
				if(!ItemManagement.Item.ItemExists(value.Guid))
				{
					string tempItem = value.Guid.ToString();
					string exceptionMsg = m_resMgr.GetString("InValidItem") + tempItem +m_resMgr.GetString("ItemNotExists");
					throw new BrireRenException(exceptionMsg);
				}
				m_scheduleItem = value;
				
				// Only the Guid is persisted, so later requests reload the item from the store
				// instead of keeping the object.
				ViewState["ItemGuid"] = value.Guid;
				ScheduleEnabled = value.ScheduleEnabled;
				if (value.ScheduleXml.Length > 0)
				{
					// Empty item XML is not assigned, so any custom XML already held by the
					// control stays until ApplyChanges or the "none" selection clears it.
					ScheduleXml = value.ScheduleXml;				
				}
				ScheduleGuid = value.SharedScheduleGuid;
				string tempGuid = value.SharedScheduleGuid.ToString("B");
				tempListItem = new ListItem();
				// When exactly one of custom XML or shared Guid is present, the entry is found by
				// the braced Guid. A custom item has Guid.Empty and so finds the custom entry,
				// whose value is the empty braced Guid. When neither is present, the
				// "SelectSchedule" entry is used.
				if ((value.ScheduleXml.Length > 0 && value.SharedScheduleGuid == Guid.Empty) || (value.ScheduleXml.Length == 0 && value.SharedScheduleGuid != Guid.Empty ))
				{
					tempListItem = ddSchedules.Items.FindByValue(tempGuid);
				}
				else if (value.SharedScheduleGuid == Guid.Empty && value.ScheduleXml.Length == 0 )
				{
					tempListItem = ddSchedules.Items.FindByText(m_resMgr.GetString("SelectSchedule"));
				}
				if(tempListItem != null)
				{
					ddSchedules.SelectedIndex = ddSchedules.Items.IndexOf(tempListItem);
					// Calls the change handler directly, so the link text, ScheduleName,
					// ScheduleDescription and the link's click handler match the new selection.
					ddSchedules_SelectedIndexChanged(new object(),new EventArgs());
				}
			}
		}
		#endregion
		
		#region RelativePath
		/// <summary>
		/// Gets or sets the folder path of the scheduler.aspx page in Admin/Schedules
		/// </summary>
		[Editor(typeof(System.Web.UI.Design.UrlEditor), typeof(System.Drawing.Design.UITypeEditor)),Browsable(false),Category("SchedulingControl"),Bindable(true),DefaultValue("")]
		public string RelativePath
		{
			get
			{ 				
				return m_relativePath; 
			}
			set
			{ 
				EnsureChildControls();
				// A value containing "schedules/scheduler.aspx" in any letter case is not stored,
				// so the current path is kept. The hidden URL is refreshed either way.
				if(value.ToLower().IndexOf(@"schedules/scheduler.aspx") < 0)
				{
					m_relativePath = value;
				}
				hiddenRelativePath.Value = ResolvedRelativeUri.AbsoluteUri;
			}
		} 
		#endregion

		#region ResolvedRelativeUri
		/// <summary>
		/// Gets the absolute pathname of the RelativePath property.
		/// </summary>
		protected Uri ResolvedRelativeUri
		{
			get 
			{ 
				// GetLeftPart(UriPartial.Authority) keeps only the scheme, host and port of the
				// current request. This needs Page to be set and m_relativePath to start with '/'
				// for the result to be a rooted path.
				return new Uri(Page.Request.Url.GetLeftPart(UriPartial.Authority) + m_relativePath);
			}
		}
		#endregion

		#region OnChange
		/// <summary>
		/// Gets or sets the client-side code to be executed when the control is changed.
		/// This provides a way to listen for changes in the control.
		/// </summary>
		public string OnChange
		{
			get
			{
				// The hidden input is the store, so a value set on an earlier request is read back
				// after postback.
				m_OnChange = hiddenOnChange.Value;
				return m_OnChange;
			}
			set
			{
				hiddenOnChange.Value = value;
				m_OnChange = value;
			}
		}
		#endregion

		#region ValidStateJavaScriptFunc 
		/// <summary>
		/// Gets the JavaScript function that is used to determine the control's client side validation state.
		/// The value of the validation state is set as client-side javascript function, so not known at the server
		/// until after postback.
		/// </summary>
		public string ValidStateJavaScriptFunc
		{
			// Passes the client ID. The client function treats an ID containing "ddSchedules" as a
			// child ID and strips its suffix.
			get
			{
				// The client function adds '_validState' to this ID to find the bValidState input.
				return string.Format( "getValidState( '{0}' )", this.ClientID );
			}
		}
		#endregion
		#endregion
 
		protected override void CreateChildControls()		
		{
			#region Initialize Child Controls
			// The caption is replaced by the Text setter if Text is assigned later.
			lblSchedule.Text = m_resMgr.GetString("EnableScheduleLabelText");
			lblSchedule.Attributes.Add("class","txtFldLabel");
			chkEnabled.Text = String.Empty;
			// The access key is derived from the same localized caption, so both stay consistent
			// across languages.
			chkEnabled.AccessKey = UIUtilities.GetAccessKey(m_resMgr.GetString("EnableScheduleLabelText"));
			chkEnabled.Attributes.Add("class","txtFldLabel");
 
			if(!AllowUIEnable)
			{
				chkEnabled.Visible = false;
			}
  
			// Wires the handler that copies Enabled onto the drop-down just before rendering.
			PreRender += new EventHandler(ScheduleControl_PreRender);
			#region ddlSchedules
			ddSchedules.Attributes.Add("runat","server");
			ddSchedules.ID = "ddSchedules";
			// The value "none" is the marker that ApplyChanges, the change handler and client
			// setDescription use for "not scheduled".
			ListItem tempListItem = new ListItem(m_resMgr.GetString("SelectSchedule"),"none");
			ddSchedules.Items.Add(tempListItem);
			
			// In a designer no data is read; one placeholder shared entry is shown instead.
			if(Site != null && Site.DesignMode)
			{
				tempListItem = new ListItem("Shared Schedule","shared");
				ddSchedules.Items.Add(tempListItem);
			}
			else
			{
				// Outside design mode the list is cleared and rebuilt from the shared schedules
				// for the current UI culture. The "SelectSchedule" entry added above is kept
				// first.
				List<ScheduleItem> scheduleItems = SchedulingControlDAL.Instance.spGetSharedSchedules(System.Threading.Thread.CurrentThread.CurrentUICulture.Name);

				ddSchedules.Items.Clear();
				ddSchedules.Items.Add(tempListItem);
				foreach (ScheduleItem schedule in scheduleItems)
				{
					ddSchedules.Items.Add(new ListItem(schedule.Name, schedule.Guid.ToString("B")));
				}
			}
			string tempDesc = m_resMgr.GetString("CustomSchedule");
			// The custom entry is added last; ddSchedules_Load relies on this by selecting
			// Items.Count - 1 for custom XML.
			tempListItem = new ListItem(tempDesc,System.Guid.Empty.ToString("B"));
			ddSchedules.Items.Add(tempListItem);
			// The Load handler fills the list on first requests and registers all client script.
			ddSchedules.Load+= new EventHandler(ddSchedules_Load);
			#endregion
			#region lnkDescription
			lnkDescription.Enabled = false;
			lnkDescription.Text = m_resMgr.GetString("ScheduleName");
			lnkDescription.Attributes.Add("runat","server");	
			StringBuilder onLoadScript = new StringBuilder();
			onLoadScript.Append("<script language='javascript'>");
			onLoadScript.Append("document.onreadystatechange=function (){ " );
			onLoadScript.Append("if(document.readyState=='complete'){ var scIds = getAllSchedCtrlIDs(); " );
			onLoadScript.Append("for (m=0;m<scIds.length;m++){setDescription(scIds[m]);}}}");
			onLoadScript.Append("</script>");
			// Runs when the document finishes loading and calls setDescription for every instance
			// on the page. Registration is keyed by type and "onload", so several instances
			// register it only once.
			Page.ClientScript.RegisterStartupScript(typeof(SchedulingControl), "onload", onLoadScript.ToString());
			lnkDescription.ID = "lnkDescription";
			#endregion
			#region hiddenControls
			// Child IDs form the client IDs the script relies on, e.g. ClientID + '_rtnSC' and
			// ClientID + '_hdnRelativePath'; renaming one breaks the matching script.
			sharedScheduleXML.ID = "sharedSchedXML";
			hiddenRelativePath.ID = "hdnRelativePath";
			hiddenRelativePath.Value = hiddenRelativePath.Value = ResolvedRelativeUri.AbsoluteUri;
			hiddenOnChange.ID = "hdnOnChange";
			bValidState.ID = "validState";
			rtnSchedule.ID = "rtnSC";

			WebControl spaceLabel = new WebControl(HtmlTextWriterTag.Span);
			spaceLabel.Width = 20;

			// Starts invalid until client script finds at least one trigger.
			bValidState.Value = "false";
			#endregion
			// Literal table markup places the check box, label and list on the first row, and a
			// 20-pixel spacer and the description link on the second.
			Controls.Add(new LiteralControl("<table border='0' cellpadding='0' cellspacing='0'><tr><td colspan='2' nowrap>"));
			Controls.Add(chkEnabled);
			Controls.Add(lblSchedule);
			Controls.Add(new LiteralControl("&nbsp;&nbsp;"));
			Controls.Add(ddSchedules);
			Controls.Add(new LiteralControl("</td></tr><tr><td>"));
			Controls.Add(spaceLabel);
			Controls.Add(new LiteralControl("</td><td>"));
			Controls.Add(lnkDescription);
			Controls.Add(new LiteralControl("</td></tr></table>"));
			Controls.Add(rtnSchedule);
			Controls.Add(sharedScheduleXML);	
			Controls.Add(hiddenRelativePath);
			Controls.Add(hiddenOnChange);
			Controls.Add(bValidState);
		}

		#endregion
		
		#region OnLoad
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			 
			if (Page.IsPostBack)
			{   
				// Pulls the posted check box, selection and custom XML into the properties and the
				// stored item on every postback.
				ApplyChanges();
			} 	
		}
		#endregion

		#region Event Handlers - Methods
		#region Render
		protected override void Render(HtmlTextWriter writer)
		{
			// Ensures the children exist even if no property access created them before rendering.
			EnsureChildControls();
			base.Render(writer);
		} 
		#endregion

		#region ScheduleControl_PreRender
		protected void ScheduleControl_PreRender(object sender,EventArgs e)
		{
			//makes sure that if the control is disabled, our enableable controls are also disabed.
			ddSchedules.Enabled = Enabled;
		}
		#endregion

		#region OnPreRender
		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
		}
		#endregion

		#region LocalizeStrings
		private string LocalizeStrings(string scheduleCollection)
		{
			// An empty collection returns "" without parsing.
			if (scheduleCollection == "") return "";
			XmlDocument xmlScheduleCollection = new XmlDocument();
			xmlScheduleCollection.XmlResolver = null;
			xmlScheduleCollection.LoadXml(scheduleCollection);
			// Converts the document in place to AeXNS so the "//Trigger" query below finds the
			// trigger elements.
			Schedule.ConvertScheduleXmlInDocument(ref xmlScheduleCollection, Schedule.XmlFormat.AeXNS);
			XmlNodeList xmlNodeListTrigger = xmlScheduleCollection.SelectNodes("//Trigger");
			foreach (XmlNode xmlTrigger in xmlNodeListTrigger)
			{
				// Each Trigger must carry a Description attribute; when it is missing the indexer
				// returns null and this assignment throws.
				xmlTrigger.Attributes["Description"].Value =
					Brareza.NS.Scheduling.ScheduleManager.LocalizeTriggerDescription(xmlTrigger);
			}
			return xmlScheduleCollection.OuterXml ;
		}
		#endregion

		#region ddSchedules_Load
		private void ddSchedules_Load(object sender, EventArgs e)
		{
			string strSchedules = "";
			// Calling the ScheduleItem getter here also runs UpdateScheduleItem. On a first
			// request with no assigned item, the list is rebuilt from the ScheduleManager XML
			// instead of the data-access list built in CreateChildControls.
			if (!Page.IsPostBack && ScheduleItem == null)
			{
				//make sure these are available
				EnsureChildControls();

				ddSchedules.Items.Clear();

				ListItem tempListItem = new ListItem(m_resMgr.GetString("SelectSchedule"),"none");
				ddSchedules.Items.Add(tempListItem);
				
				strSchedules = Brareza.NS.Scheduling.ScheduleManager.GetAllSharedSchedules();

				sharedScheduleXML.Value = LocalizeStrings(strSchedules);
				
				XmlDocument xmlSchedules = new XmlDocument();
				xmlSchedules.LoadXml(strSchedules);				

				XmlNodeList xmlScheduleItems = xmlSchedules.SelectNodes("//item");
				
				foreach (XmlNode xmlItem in xmlScheduleItems)
				{
					tempListItem = new ListItem();			
					tempListItem.Value = xmlItem.SelectSingleNode("@guid").InnerText;
					// The entry text is looked up through StringManager by the item's Guid, while
					// the value is the raw @guid attribute.
					tempListItem.Text = Brareza.NS.Utilities.StringManager.GetString(new Guid(xmlItem.SelectSingleNode("@guid").InnerText), "item.name");
					ddSchedules.Items.Add(tempListItem);
				}
				string customText = m_resMgr.GetString("CustomSchedule");
				tempListItem = new ListItem(customText,System.Guid.Empty.ToString("B"));
				ddSchedules.Items.Add(tempListItem);

				// With custom XML present, the last entry, the custom entry, is selected and its
				// name, description and link click handler are set.
				if (ScheduleXml.Length > 0)
				{
					ddSchedules.SelectedIndex = ddSchedules.Items.Count-1;
					lnkDescription.Text = GetCustomScheduleDescription();
					ScheduleName = GetCustomScheduleName();
					ScheduleDescription =  lnkDescription.Text;
					ScheduleGuid = System.Guid.Empty;
					RegisterScript();
				}
			}
			// On postbacks, or when an item is assigned, strSchedules is still "", so the shared
			// schedules are fetched here to fill the hidden field the client reads.
			if (strSchedules == "")
			{
				strSchedules = Brareza.NS.Scheduling.ScheduleManager.GetAllSharedSchedules();
				sharedScheduleXML.Value = LocalizeStrings(strSchedules);
			}
			string basePath = UIUtilities.BasePath(Page.Request.Url.ToString());
			StringBuilder sbJSInclude = new StringBuilder();
			sbJSInclude.Append("<script language='javascript' src='");
			sbJSInclude.Append("/Brareza/NS/includes/aexsg.js' type='text/javascript'>");
			sbJSInclude.Append("</script>");
			// Startup scripts use fixed keys, so one include and one function block serve every
			// instance; the functions take the instance's client ID as an argument.
			Page.ClientScript.RegisterStartupScript(typeof(SchedulingControl),"ScriptFile", sbJSInclude.ToString());
			
			//Register client-side script for getting description in cut-down XML
			StringBuilder sb = new StringBuilder();
			sb.Append("<script language='javascript'>");			
			// getCustomScheduleDescription joins trigger descriptions with ';' and stops after
			// three. For five triggers A to E the loop adds "A;", "B;", "C;", then "..." at i = 3,
			// giving "A;B;C;...". With no XML it clears rtnSC and returns the "CustomScheduleLink"
			// text. getScheduleGuid enables the link only when the selected value is the empty
			// braced Guid.
			sb.Append
			(
			"\r\nfunction getCustomScheduleDescription(cid)\r\n"
			+"{\r\n"
			+"    var cusDesc='';\r\n"
			+"    var validState = document.getElementById(cid +'_validState');\r\n"
			+"    validState.value = 'false';\r\n"
			+"    var scheduleXML = document.getElementById(cid +'_rtnSC').value;\r\n"
			+"    if(scheduleXML != '')\r\n"
			+"    {\r\n"
			+"        var oReqXML = new ActiveXObject('Microsoft.XMLDOM');\r\n"
			+"        oReqXML.loadXML(scheduleXML);\r\n"
			+"        var oTrigger = oReqXML.getElementsByTagName('Trigger');\r\n"
			+"        cusDesc='';\r\n"
			+"        validState.value = ( oTrigger.length > 0 ) ? 'true' : 'false' ;\r\n"
			+"        for (i=0; i < oTrigger.length; i++)\r\n"
			+"        {\r\n"
			+"            if (i > 2)\r\n"
			+"            {\r\n"
			+"                cusDesc+='...';\r\n"
			+"                break;\r\n"
			+"            }\r\n"
			+"            cusDesc += oTrigger[i].getAttribute('Description');\r\n"
			+"            if (i != oTrigger.length - 1)\r\n"
			+"            {\r\n"
			+"                cusDesc+=';';\r\n"
			+"            }\r\n"
			+"        }\r\n"
			+"\r\n"
			+"        if (cusDesc == '') \r\n"
			+"            cusDesc = '" + EscapeForJavaScript(m_resMgr.GetString("CustomSchedule")) + "'; \r\n"
			+"        return cusDesc;\r\n"
			+"    }\r\n"
			+"    else\r\n"
			+"    {\r\n"
			+"        document.getElementById(cid +'_rtnSC').value ='';\r\n"
			+"        return '" + EscapeForJavaScript(m_resMgr.GetString("CustomScheduleLink")) +"';\r\n"
			+"    }\r\n"
			+"}"
			);

			//Register client-side script to test if selected sec is custom			
			sb.Append
			(
			"\r\nfunction getScheduleGuid(cid)\r\n"
			+"{\r\n"
			+"    var sGuid = document.getElementById(cid + '_ddSchedules').options[document.getElementById(cid +'_ddSchedules').selectedIndex].value;\r\n"
			+"    if(sGuid=='{00000000-0000-0000-0000-000000000000}')\r\n"
			+"    {\r\n"
			+"        document.getElementById(cid + '_lnkDescription').disabled = false;\r\n"
			+"        document.getElementById(cid + '_lnkDescription').setAttribute('href','#');\r\n"
			+"    }\r\n"
			+"    else \r\n"
			+"    {\r\n"
			+"        document.getElementById(cid + '_lnkDescription').clearAttributes();\r\n"
			+"        document.getElementById(cid + '_lnkDescription').disabled=true;\r\n"
			+"    }\r\n"
			+"    return sGuid;\r\n"
			+"}"
			);
			
			//Register client-side script for getting description in shared and custom schedules 
			sb.Append
			(
			"\r\nfunction getDescription(cid)\r\n"
			+"{\r\n"
			+"    var desc='';\r\n"
			+"    var sharedxml = document.getElementById(cid + '_sharedSchedXML').value;\r\n"
			+"    var validState = document.getElementById(cid +'_validState');\r\n"
			+"    validState.value = 'false';\r\n"
			+"    var oReqXML = new ActiveXObject('Microsoft.XMLDOM');\r\n"
			+"    oReqXML.loadXML(sharedxml);\r\n"
			+"    \r\n"
			+"    var oNodes = oReqXML.getElementsByTagName(\"item[@guid='\" + document.getElementById(cid + '_ddSchedules').options[document.getElementById(cid + '_ddSchedules').selectedIndex].value + \"']\");\r\n"
			+"    if(oNodes.length <= 0)\r\n"
			+"    {\r\n"
			+"        desc='';\r\n"
			+"        return desc;\r\n"
			+"    }\r\n"
			+"\r\n"
			+"    var oTrigger = oNodes[0].selectNodes('./scheduling/Schedule/Trigger|./scheduling/schedule/Trigger');\r\n"
			+"\r\n"
			+"    desc='';\r\n"
			+"    validState.value = ( oTrigger.length > 0 ) ? 'true' : 'false' ;\r\n"
			+"    for (i=0; i<oTrigger.length; i++)\r\n"
			+"    {\r\n"
			+"        desc+=oTrigger[i].getAttribute('Description');\r\n"
			+"        if (i != oTrigger.length-1)\r\n"
			+"        {\r\n"
			+"            desc+=';';\r\n"
			+"        }\r\n"
			+"    }\r\n"
			+"    return desc;\r\n"
			+"}"
			);

			//Register client-side function that sets the description label for the selected schedule. 
			sb.Append
			(
			"\r\n// Function:\r\n"
			+"//   setDescription(string objID)\r\n"
			+"// Summary:\r\n"
			+"//   Set the description label for the selected schedule.\r\n"
			+"function setDescription(objID)\r\n"
			+"{\r\n"
			+"    if(objID.indexOf('ddSchedules')>=0)\r\n"
			+"    {\r\n"
			+"        cid = getScheduleControlID(objID);\r\n"
			+"    }\r\n"
			+"    else\r\n"
			+"    {\r\n"
			+"        cid = objID;\r\n"
			+"    }\r\n"
			+"\r\n"
			+"    if(getScheduleGuid(cid) == '{00000000-0000-0000-0000-000000000000}')\r\n"
			+"    {\r\n"
			+"        var objSc = document.getElementById( cid + '_ddSchedules');\r\n"
			+"        if (objSc != null && !objSc.disabled)\r\n"
			+"        {\r\n"
			+"            registerLinkClick(cid);\r\n"
			+"        } \r\n"
			+"        else\r\n"
			+"        {\r\n"
			+"            removeLinkClick(cid);\r\n"
			+"        }\r\n"
			+"    }\r\n"
			+"    else\r\n"
			+"    {\r\n"
			+"        removeLinkClick(cid);\r\n"
			+"    }\r\n"
			+"\r\n"
			+"    if(document.getElementById( cid + '_ddSchedules').options[document.getElementById(cid +'_ddSchedules').selectedIndex].value=='none')\r\n"
			+"    {\r\n"
			+"        document.getElementById(cid +'_lnkDescription').innerText='" + EscapeForJavaScript(m_resMgr.GetString("NotScheduled")) + "';\r\n"
			+"        document.getElementById( cid +'_lnkDescription').disabled=true;\r\n"
			+"    }\r\n"
			+"    else if(getScheduleGuid(cid)!='{00000000-0000-0000-0000-000000000000}')\r\n"
			+"    {\r\n"
			+"        document.getElementById(cid +'_lnkDescription').innerText=getDescription(cid);\r\n"
			+"    } \r\n"
			+"    else \r\n"
			+"    {\r\n"
			+"        document.getElementById(cid + '_lnkDescription').innerText=getCustomScheduleDescription(cid);\r\n"
			+"    }\r\n"
			+"}"
			);
			
			// register client-side function for determining client side validation state
			sb.Append
			(
			"\r\nfunction getValidState(objID)\r\n"
			+"{\r\n"
			+"    var cid ='';\r\n"
			+"    if(objID.indexOf('ddSchedules') >= 0)\r\n"
			+"    {\r\n"
			+"        cid = getScheduleControlID(objID);\r\n"
			+"    }\r\n"
			+"    else\r\n"
			+"    {\r\n"
			+"        cid=objID;\r\n"
			+"    }\r\n"
			+"    return document.getElementById(cid +'_validState').value == 'true';\r\n"
			+"}"
			);
			 
			//Register client-side function that sets the onclick for the label link. 
			sb.Append
			(
			"\r\nfunction registerLinkClick(cid)\r\n"
			+"{\r\n"
			+"    document.getElementById(cid + '_lnkDescription').onclick = function(){ popupEditor(cid); return false; };\r\n"
			+"}"
			); 

			//Register client-side function that removes the onclick for the label link. 
			sb.Append
			(
			"\r\nfunction removeLinkClick(cid)\r\n"
			+"{\r\n"
			+"    document.getElementById(cid + '_lnkDescription').onclick = null;\r\n"
			+"}"
			); 


			//Register client-side function that uses openMDB to open the schedule editor in a modal dialog
			sb.Append
			(
			"\r\n// Function:\r\n"
			+"//   popupEditorMdb(string cid)\r\n"
			+"// Summary:\r\n"
			+"//   Opens the schedule editor dialog in a modal dialog window\r\n"
			+"//   This is a fallback for when the current window does not\r\n"
			+"//   have a virtual manager control\r\n"
			+"function popupEditorMdb(cid) \r\n"
			+"{\r\n"
			+"    var dialogUrl = document.getElementById(cid +'_hdnRelativePath').value;\r\n"
			+"    var dialogArgs = document.getElementById(cid + '_rtnSC').value;\r\n"
			+"    \r\n"
			+"    rtnSchedule = openMDB(dialogUrl,dialogArgs,'500x580');\r\n"
			+"    if(rtnSchedule!='')\r\n"
			+"    {\r\n"
			+"        document.getElementById( cid + '_rtnSC').value = rtnSchedule; \r\n"
			+"        setDescription(cid); \r\n"
			+"        try\r\n"
			+"        {\r\n"
			+"            eval(document.getElementById( cid + '_hdnOnChange').value);\r\n"
			+"        }\r\n"
			+"        catch(e)\r\n"
			+"        {\r\n"
			+"        }\r\n"
			+"    }\r\n"
			+"}\r\n"
			);
			
			// Register client-side variables used by the schedule editor dialog
			sb.Append("\r\nvar scheduleDialog; // The virtual window opened for the schedule edit dialog\r\n");
			// popupEditor uses top.windowManager when present and otherwise falls back to the
			// openMDB modal dialog. Only one dialog is tracked through the page-level variables
			// scheduleDialog and lastScheduleCid. OnScheduleDialogClose ignores null, '', 'cancel'
			// and 'undefined' results. getScheduleControlID cuts at the last '_', e.g.
			// "ctl00_sc_ddSchedules" becomes "ctl00_sc".
			sb.Append("var lastScheduleCid; // The schedule control's clientID that has the schedeul edit dialog opened\r\n");
			
			// Register client-side function to open the schedule editor dialog
			// using virtual modal windows
			sb.Append
			(
			"\r\n// Function:\r\n"
			+"//   popupEditor(string cid)\r\n"
			+"// Summary:\r\n"
			+"//   Opens the schedule editor dialog\r\n"
			+"function popupEditor(cid) \r\n"
			+"{\r\n"
			+"    if (top == null || top.windowManager == null)\r\n"
			+"    {\r\n"
			+"        // Virtual window manager does not seem to be available\r\n"
			+"        // open the schedule in a modal dialog window\r\n"
			+"        popupEditorMdb(cid);\r\n"
			+"    }\r\n"
			+"    else\r\n"
			+"    {\r\n"
			+"        var dialogUrl = document.getElementById(cid +'_hdnRelativePath').value;\r\n"
			+"        var dialogArgs = document.getElementById(cid + '_rtnSC').value;\r\n"
			+"        scheduleDialog = top.windowManager.openDialog(dialogUrl, dialogArgs, '500x580', OnScheduleDialogClose);\r\n"
			+"        lastScheduleCid = cid;\r\n"
			+"    }\r\n"
			+"}\r\n"
			);
			
			// Register client-side function to handle closing of the schedule editor dialog
			// using virtual modal windows
			sb.Append
			(
			"\r\n"
			+"// Function:\r\n"
			+"//   OnScheduleDialogClose(object result)\r\n"
			+"// Summary:\r\n"
			+"//   Called when the schedule edit dialog closes.\r\n"
			+"function OnScheduleDialogClose(result)\r\n"
			+"{\r\n"
			+"    if (scheduleDialog != null && result != null && result != '' && result != 'cancel' && result != 'undefined')\r\n"
			+"    {\r\n"
			+"\t\tdocument.getElementById(lastScheduleCid + '_rtnSC').value = result; \r\n"
			+"        setDescription(lastScheduleCid);\r\n"
			+"        try{\r\n"
			+"            eval(document.getElementById(lastScheduleCid + '_hdnOnChange').value);\r\n"
			+"        }\r\n"
			+"        catch(e){}\r\n"
			+"    }\r\n"
			+"}\r\n"
			);		

			//Register client-side function that returns the Schedule Control ID (actual ASP.NET control ID) based on client ID
			sb.Append
			(
			"\r\n"
			+"function getScheduleControlID(objID)\r\n"
			+"{\r\n"
			+"    var val = objID;\r\n"
			+"    for ( i=objID.length; i>0; i-- )\r\n"
			+"    {\r\n"
			+"        if ( objID.charAt(i) == '_' )\r\n"
			+"        {\r\n"
			+"            val = objID.substring( i, 0 );\r\n"
			+"            break;\r\n"
			+"        }\r\n"
			+"    } \r\n"
			+"    return val;\r\n"
			+"}"
			);

			//Register client-side function that returns an array containing all of client IDs of all 
			//Schedule Controls sharing the same parent naming container.
			sb.Append
			(
			"\r\n"
			+"function getAllSchedCtrlIDs()\r\n"
			+"{\r\n"
			+"    var str = new Array();\r\n"
			+"    var i = 0;\r\n"
			+"    var obj = document.getElementsByTagName('INPUT');\r\n"
			+"    for ( j=0; j< obj.length; j++ )\r\n"
			+"    {\r\n"
			+"        if ( obj[j].type == 'hidden' && (obj[j].id.substring(obj[j].id.length - 15, obj[j].id.length) == 'hdnRelativePath'))\r\n"
			+"        {\r\n"
			+"            str[i] = getScheduleControlID( obj[j].id );\r\n"
			+"            i++;\r\n"
			+"        } \r\n"
			+"    }\r\n"
			+"    return str;\r\n"
			+"}"
			);
			// getAllSchedCtrlIDs compares the last 15 characters of each hidden input's id, the
			// length of 'hdnRelativePath', and strips that suffix to get each control's ID.
			sb.Append("</script>");

			// The OnChange text is embedded into the eval call, so it is evaluated as an
			// expression when the box is clicked, and errors are swallowed.
			chkEnabled.Attributes.Add("onclick","javascript:try {eval(" + OnChange + ");}catch(e){}");
			// The event source is the list itself, whose id contains 'ddSchedules', so
			// setDescription strips the child suffix to get the control ID.
			ddSchedules.Attributes.Add("onchange","javascript:setDescription(window.event.srcElement.id);try{eval(" + OnChange + ");}catch(e){}");
			// Left empty on the server; the onload script fills it on the client through
			// setDescription.
			lnkDescription.Text = "";
			Page.ClientScript.RegisterStartupScript(typeof(SchedulingControl),"javascript",sb.ToString());
		}
		#endregion

		#region ddSchedules_SelectedIndexChanged
		private void ddSchedules_SelectedIndexChanged(object sender, EventArgs e)
		{
			EnsureChildControls();

			// The custom entry is recognized by both the empty braced Guid value and the localized
			// "CustomSchedule" text.
			if (ddSchedules.SelectedItem.Value == System.Guid.Empty.ToString("B") && 
				ddSchedules.SelectedItem.Text == m_resMgr.GetString("CustomSchedule"))
			{	
				lnkDescription.Enabled = Enabled;
				lnkDescription.Text = ddSchedules.SelectedItem.Text;
				if(GetCustomScheduleDescription().Length > 0)
				{
					lnkDescription.Text = GetCustomScheduleDescription();
					ScheduleName = GetCustomScheduleName();
				}				
				else if (GetCustomScheduleDescription().Length <= 0)
				{
					// When the XML has no usable triggers, the link invites the user to create a
					// custom schedule.
					lnkDescription.Text = EscapeForJavaScript(m_resMgr.GetString("CustomScheduleLink"));
					ScheduleName = EscapeForJavaScript(m_resMgr.GetString("CustomSchedule"));					
				}
				ScheduleGuid = System.Guid.Empty;
				ScheduleDescription = lnkDescription.Text;
				//just used to update item schedule with all the changes are made... not going to be applied until save
				UpdateScheduleItem(ScheduleType.Custom);				
			}
			else if (ddSchedules.SelectedItem.Value != "none")
			{
				lnkDescription.Enabled = false;
				ScheduleName = ddSchedules.SelectedItem.Text;
				lnkDescription.Text = GetSharedScheduleDescription();
				ScheduleDescription = lnkDescription.Text;
				// Shared entry values are braced Guid strings, so they parse directly.
				ScheduleGuid = new Guid(ddSchedules.SelectedItem.Value);
				//just used to update item schedule with all the changes are made... not going to be applied until save
				UpdateScheduleItem(ScheduleType.Shared);				 
			}
			else if (ddSchedules.SelectedItem.Value == "none")
			{
				//set schedule to empty
				lnkDescription.Text = m_resMgr.GetString("NotScheduled");
				ScheduleName = m_resMgr.GetString("NotScheduled");
				ScheduleDescription = lnkDescription.Text;
				ScheduleGuid = System.Guid.Empty;
				// The ScheduleXml setter also resets ScheduleName and ScheduleDescription, so
				// after this branch both read back as empty strings.
				ScheduleXml = "";
				//just used to update item schedule with all the changes are made... not going to be applied until save
				UpdateScheduleItem(ScheduleType.None);
				lnkDescription.Enabled = false;
			}
			
			// A disabled link loses its click handler; an enabled one gets the editor pop-up
			// through RegisterScript.
			if (!lnkDescription.Enabled)
			{
				lnkDescription.Attributes.Remove("onclick");
			}
			else
			{
				RegisterScript();
			}
		}
		#endregion
		#endregion

		#region Internal Methods
		#region GetCustomScheduleDescription
		private string GetCustomScheduleDescription()
		{
			XmlDocument xmlRequest = new XmlDocument();			
			xmlRequest.XmlResolver = null;
			StringBuilder names = new StringBuilder();
			
			// Returns "" for an empty schedule, a parse error or any failure while localizing.
			if(ScheduleXml.Length > 0)
			{
				try
				{	
					xmlRequest.LoadXml(ScheduleXml);				
					// Triggers whose Type attribute is "-1" are skipped. For two remaining
					// triggers D1 and D2 the result is "D1;D2".
					XmlNodeList trigs = xmlRequest.SelectNodes("//Trigger[ @Type != \"-1\" ]");					
					foreach(XmlElement trig in trigs)
					{
						if(names.Length > 0)
						{
							names.AppendFormat(";{0}", Brareza.NS.Scheduling.ScheduleManager.LocalizeTriggerDescription(trig));
						}
						else
						{
							names.Append(Brareza.NS.Scheduling.ScheduleManager.LocalizeTriggerDescription(trig));
						}
					}
				}
				catch (Exception ex)
				{ 
					return "";
				}
			}
			return names.ToString();
		}
		#endregion

		#region GetSharedScheduleDescription
		private string GetSharedScheduleDescription()
		{
			string descriptionString = "";
			// Fetches all shared schedules again on each call instead of reading the hidden field.
			string sharedSchedules = Brareza.NS.Scheduling.ScheduleManager.GetAllSharedSchedules();
			XmlDocument xmlSchedules = new XmlDocument();
			XmlNode xmlItem = null;
			XmlNodeList triggerNodes = null;
			XmlNodeList xmlItemList = null;
			
			try
			{
				xmlSchedules.LoadXml(sharedSchedules);

				// Converts from the flat format to AeXNS so the trigger paths below match both
				// "Schedule" and "schedule" elements.
				Schedule.ConvertScheduleXmlInDocument(ref xmlSchedules, Schedule.XmlFormat.Flat, Schedule.XmlFormat.AeXNS);

				xmlItemList = xmlSchedules.SelectNodes("//item");
		
				foreach (XmlNode item in xmlItemList)
				{
					// Plain string comparison: the @guid text must match the entry value exactly,
					// including braces and letter case. No match leaves the result "".
					if (ddSchedules.SelectedItem.Value == item.SelectSingleNode("@guid").InnerText)
					{
						triggerNodes = item.SelectNodes("scheduling/Schedule/Trigger|scheduling/schedule/Trigger");
						
						// One trigger gives its description alone; several are joined with ';',
						// e.g. three give "A;B;C".
						if (triggerNodes.Count == 1)
						{
							xmlItem = triggerNodes[0];
							descriptionString = Brareza.NS.Scheduling.ScheduleManager.LocalizeTriggerDescription(xmlItem);
						}
						else
						{
							descriptionString = "";
							foreach (XmlNode trigger in triggerNodes)
							{
								descriptionString += Brareza.NS.Scheduling.ScheduleManager.LocalizeTriggerDescription(trigger);
								if (trigger != triggerNodes[triggerNodes.Count-1])
								{
									descriptionString +=";";
								}
							}
						}
					}
				}
			}
			catch (BrireRenXmlSchemaException)
			{
				throw;
			}
			catch (BrireRenException)
			{
				throw;
			}
			return descriptionString;
		} 
		#endregion

		#region GetCustomScheduleName
		private string GetCustomScheduleName()
		{
			try
			{
				XmlDocument temp = new XmlDocument();
				temp.XmlResolver = null;
				temp.LoadXml(ScheduleXml);
				// Takes the first NSName element anywhere in the XML. If none exists, the null
				// access throws and the catch returns "".
				XmlNode schedName = temp.SelectSingleNode("//NSName");
				return schedName.InnerText;
			}
			catch(Exception ex)
			{
				return "";
			}
		}
		#endregion

		#region RegisterScript
		private void RegisterScript()
		{
			// Only an enabled control gets the click handler. It opens the editor with the URL and
			// current XML from the hidden inputs, writes a non-empty result back to rtnSC,
			// refreshes the description and evaluates OnChange.
			if(Enabled)
			{
				StringBuilder tempStartup = new StringBuilder();
				tempStartup.Append("javascript: rtnSchedule = openMDB( document.forms[0].elements('");
				tempStartup.Append(ClientID + ":hdnRelativePath').value,document.forms[0].elements('");
				tempStartup.Append(ClientID+ ":rtnSC').value , '500x580'); if(rtnSchedule!=''){document.forms[0].elements('");
				tempStartup.Append(ClientID + ":rtnSC').value = rtnSchedule; setDescription(window.event.srcElement.id); try{eval(" + OnChange + ");}catch(e){}}");
				lnkDescription.Attributes.Add("onclick",tempStartup.ToString());
			}
			else
			{
				lnkDescription.Attributes.Remove("onclick");
			}
		}
		#endregion

		#region UpdateScheduleItem 
		private void UpdateScheduleItem(ScheduleType type)
		{
			// Without a stored item Guid, nothing is updated.
			if(ViewState["ItemGuid"] != null)
			{
				// The item is reloaded only when none is cached or the cached one has a different
				// Guid.
				if ((m_scheduleItem == null) || (m_scheduleItem.Guid != (Guid) ViewState["ItemGuid"]))
				{
					m_scheduleItem = (ItemManagement.IItemScheduling) ItemManagement.Item.GetItem((Guid)ViewState["ItemGuid"]);
				}

				m_scheduleItem.ScheduleEnabled = ScheduleEnabled;
				// A shared schedule clears the item's custom XML. The custom and none cases copy
				// ScheduleXml, which is "" after a "none" selection. Only item properties are
				// assigned here; nothing is saved.
				if(type == ScheduleType.Shared)
				{
					m_scheduleItem.ScheduleXml = "";
					m_scheduleItem.SharedScheduleGuid = ScheduleGuid;
				}
				else
				{
					m_scheduleItem.ScheduleXml = ScheduleXml;
					m_scheduleItem.SharedScheduleGuid = ScheduleGuid;
				}				
			}
		}
		#endregion
		
		#region EscapeForJavaScript
		public string EscapeForJavaScript(string s)
		{
			try
			{
				if (s == null) return null;
				if (s == "") return "";
			
				// A single quote is escaped only when it has a non-quote character on both sides:
				// "it's" becomes "it\'s". A quote at the start or end, and a doubled "''", are
				// left unchanged.
				return Regex.Replace(s, @"(?<=[^'])'(?=[^'])", @"\'", RegexOptions.IgnoreCase);
			}
			catch
			{
				// If the replacement fails, the input is returned unchanged.
				return s;
			}
		} 
		#endregion

		#region removeScheduleNode
		private string removeScheduleNode(string schedxml)
		{
			XmlDocument xmlSched = new XmlDocument();
			xmlSched.XmlResolver = null;
			xmlSched.LoadXml(schedxml);

			// When any "schedule" element exists, the inner XML of the document's root is
			// returned; otherwise the input is returned unchanged.
			if(xmlSched.SelectSingleNode("//schedule") != null)
			{
				return xmlSched.DocumentElement.InnerXml;
			}
			else
			{
				return schedxml;
			}
		}
		#endregion 		

		#region ApplyChanges 
		public void ApplyChanges()
		{
			ScheduleEnabled = chkEnabled.Checked;
			
			// Any value other than "none" is parsed as a Guid; the custom entry yields Guid.Empty.
			if(ddSchedules.SelectedItem.Value != "none")
			{
				ScheduleGuid = new Guid(ddSchedules.SelectedItem.Value);
			}
			else if (ddSchedules.SelectedItem.Value == "none")
			{
				ScheduleGuid = System.Guid.Empty;
			}

			if(ScheduleGuid == System.Guid.Empty)
			{
				
				if(ddSchedules.SelectedItem.Value != "none")
				{
					// For a custom schedule, the posted rtnSC value written by the client editor
					// becomes the schedule XML.
					ScheduleXml = rtnSchedule.Value.ToString();			
				}
				else if(ddSchedules.SelectedItem.Value == "none")
				{
					ScheduleXml = "";			
					ScheduleDescription = "";			
				}
			}
			else
			{
				ScheduleXml = "";
				// Set after ScheduleXml, because the ScheduleXml setter clears ScheduleName.
				ScheduleName = ddSchedules.SelectedItem.Text;
				ScheduleDescription = GetSharedScheduleDescription();
			}
			if(ViewState["ItemGuid"] != null)
			{
				// Reloads the item with the Shallow flag on every postback, replacing any cached
				// instance, and copies the three schedule values onto it.
				m_scheduleItem = (ItemManagement.IItemScheduling) ItemManagement.Item.GetItem((Guid)ViewState["ItemGuid"],ItemManagement.ItemLoadFlags.Shallow);
				m_scheduleItem.ScheduleEnabled = ScheduleEnabled;
				m_scheduleItem.ScheduleXml = ScheduleXml;
				m_scheduleItem.SharedScheduleGuid = ScheduleGuid;				
			}
		}
		#endregion 

		#region ApplyChanges(Item)
		public void ApplyChanges(ItemManagement.IItemScheduling ItemSchedule)
		{
			// Copies the current values onto a caller's item; ScheduleXml is read in AeXNS format.
			ItemSchedule.ScheduleEnabled = ScheduleEnabled;
			ItemSchedule.ScheduleXml = ScheduleXml;
			ItemSchedule.SharedScheduleGuid = ScheduleGuid;		 
		}
		#endregion 

		#region CancelChanges
		public void CancelChanges()
		{
			// Reloads the stored item and assigns it through the ScheduleItem setter, which
			// re-checks it and restores the selection. ViewState["ItemGuid"] must be set; unboxing
			// a missing entry to Guid throws.
			ScheduleItem = (ItemManagement.IItemScheduling) ItemManagement.Item.GetItem((Guid)ViewState["ItemGuid"]);
			return;
		}
		#endregion 

		#endregion
	}//End SchedulingControl class

	#endregion 
}
