/*
 * A server control that shows checkable entries grouped under collapsible headings, and keeps its
 * whole model in one XmlDocument: a root "display" element holding the filter settings, with
 * "heading" children that hold "entry" children. Callers build the model with AddHeading and then
 * AddEntry, and read it back as GUID collections. OnLoad creates the two child filter controls,
 * OnPreRender fills them from the model and writes the XML into a hidden field, and Render emits
 * the HTML. On postback, LoadViewState restores the saved XML and then merges in the hidden field,
 * whose XML the client script may have edited. A reset through Clear rebuilds the document but
 * keeps the client change handler.
 */
using System;
using Brareza.Common;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Xml;
using System.Resources;
using System.ComponentModel;
using System.Web.UI.WebControls;
using Brareza.SV.Resources;

namespace Brareza.Common.UI.Controls
{
	/// <summary>
	/// INamingContainer scopes the UniqueIDs of the two child controls under this control, so
	/// several instances can share one page.
	/// </summary>
	public class SectionedDisplay : Control, INamingContainer
	{
		/// <summary>
		/// Both child controls are created in OnLoad and stay null until then, so OnPreRender and
		/// Render depend on OnLoad having run.
		/// </summary>
		protected HtmlSelect displayHeadingList;
		protected RadioButtonList displayCheckedRadioButtons;
		protected string m_collapsedImage;
		protected string m_cssClass;
		protected string m_expandedImage;
		protected Unit m_height;
		protected bool m_enabled;

		/// <summary>
		/// The single source of truth for headings, entries, filter mode, displayed heading and the
		/// client change handler. It is replaced by Clear and reloaded by LoadViewState.
		/// </summary>
		protected XmlDocument m_rendering;

		protected bool m_showDisplayHeadingDropdown;
		protected bool m_showDisplayCheckedRadioButtons;
		protected Unit m_width;

		/// <summary>
		/// The "N" format writes 32 hex digits without hyphens. Every guid attribute written by
		/// AddHeading and AddEntry uses it, and every XPath lookup formats its GUID the same way,
		/// so a lookup formatted any other way would find nothing.
		/// </summary>
		private readonly string guidFormat = "N";

		public SectionedDisplay()
		{
			m_collapsedImage = "/Brareza/images/icn20RndDown.gif";
			m_cssClass = "";
			m_enabled = true;
			m_expandedImage = "/Brareza/images/icn20RndUp.gif";
			m_height = Unit.Percentage(100.0);
			m_showDisplayHeadingDropdown = true;
			m_showDisplayCheckedRadioButtons = true;
			m_width = Unit.Percentage(100.0);

			// Clear builds the root element, so it must run before anything reads m_rendering,
			// including the OnClientSideChange property.
			Clear();
		}

		public void AddHeading(string name, Guid guid, string description, bool expanded)
		{
			// Guid.Empty is rejected because it stands for "show all headings" in
			// DisplayedHeading, in RenderSection and in the first dropdown item.
			if (guid == Guid.Empty)
				throw new ArgumentException("Guid cannot be guid.Empty", "guid");

			// Headings are appended in call order, and the dropdown and the rendered sections
			// follow that order. A repeated heading GUID is not checked here, and lookups by GUID
			// then return the first match.
			XmlElement headingElement = (XmlElement)m_rendering.DocumentElement.AppendChild(
				m_rendering.CreateElement("heading"));
			// Attributes.Append returns the appended attribute, which lets its Value be set on the
			// same line.
			headingElement.Attributes.Append(m_rendering.CreateAttribute("name")).Value = name;
			headingElement.Attributes.Append(m_rendering.CreateAttribute("guid")).Value = guid.ToString(guidFormat);
			headingElement.Attributes.Append(m_rendering.CreateAttribute("description")).Value = description;
			// Booleans are stored as "1" and "0" because the XPath filters in GetEntries and
			// GetHeadingEntries and the render code compare against those exact strings.
			headingElement.Attributes.Append(m_rendering.CreateAttribute("expanded")).Value = expanded ? "1" : "0";
		}

		public void AddEntry(string name, Guid guid, string description, bool ticked, bool enabled, Guid headingGuid)
		{
			// The lookup is relative to the root, so only top-level headings match, and an entry
			// can only be added under a heading that already exists.
			XmlElement headingElement = (XmlElement)m_rendering.DocumentElement.SelectSingleNode(String.Format("heading[@guid = '{0}']", headingGuid.ToString(guidFormat)));
			if (headingElement == null)
				throw new ArgumentException(String.Format("Heading '{0}' not found", headingGuid), "headingGuid");

			if (guid == Guid.Empty)
				throw new ArgumentException("Guid cannot be guid.Empty", "guid");

			// EntryExists searches every heading, so entry GUIDs must be unique across the whole
			// control, not just within one heading.
			if (EntryExists(guid))
				throw new InvalidOperationException(String.Format("An entry with the GUID '{0}' already exists", guid));

			if (!HeadingExists(headingGuid))
				throw new ArgumentException(String.Format("An heading with the GUID '{0}' does not exist", guid), "headingGuid");

			// Entries render in the order they were added under their heading.
			XmlElement entryElement = (XmlElement)headingElement.AppendChild(
				m_rendering.CreateElement("entry"));
			entryElement.Attributes.Append(m_rendering.CreateAttribute("name")).Value = name;
			entryElement.Attributes.Append(m_rendering.CreateAttribute("guid")).Value = guid.ToString(guidFormat);
			entryElement.Attributes.Append(m_rendering.CreateAttribute("checked")).Value = ticked ? "1" : "0";
			entryElement.Attributes.Append(m_rendering.CreateAttribute("description")).Value = description;
			entryElement.Attributes.Append(m_rendering.CreateAttribute("enabled")).Value = enabled ? "1" : "0";
		}

		public void Clear()
		{
			// The onClientSideChange value lives inside the document, so it is read before the
			// document is replaced. On the first call, from the constructor, there is no document
			// yet and the handler starts empty.
			string oldOnClientSideChange;
			if (m_rendering != null)
				oldOnClientSideChange = this.OnClientSideChange;
			else
				oldOnClientSideChange = "";

			m_rendering = new XmlDocument();
			// With no resolver, loading XML into this document (as LoadViewState does) does not
			// fetch external DTDs or entities.
			m_rendering.XmlResolver = null;
			XmlElement displayElement = (XmlElement)m_rendering.AppendChild(m_rendering.CreateElement("display"));
			// The defaults show all entries and no particular heading. displayedHeading is written
			// in the default hyphenated format, which the Guid constructor used by
			// DisplayedHeading also accepts.
			displayElement.Attributes.Append(m_rendering.CreateAttribute("displayChecked")).Value = DisplayChecked.All.ToString();
			displayElement.Attributes.Append(m_rendering.CreateAttribute("displayedHeading")).Value = Guid.Empty.ToString();
			displayElement.Attributes.Append(m_rendering.CreateAttribute("onClientSideChange")).Value = oldOnClientSideChange;
		}

		#region Properties
		[
		Category("Appearance"),
		Description("URL of the image to display next to a section heading for a collapsed section."),
		DefaultValue("/Brareza/images/icn20RndDown.gif"),
		Browsable(true)
		]
		public string CollapsedImage
		{
			get { return m_collapsedImage; }
			set { m_collapsedImage = value; }
		}

		[
		Browsable(true),
		DefaultValue(""),
		Category("Appearance"),
		Description("The CSS class used for the control.")
		]
		public string CssClass
		{
			get { return m_cssClass; }
			set { m_cssClass = value; }
		}


		/// <summary>
		/// This property is read-only. The value changes only through a postback merge in
		/// ApplyPostedState or a reset by Clear. Parsing ignores case and throws if the attribute
		/// holds a name the enum does not define.
		/// </summary>
		public DisplayChecked DisplayChecked
		{
			get { return (DisplayChecked)Enum.Parse(typeof(DisplayChecked), m_rendering.DocumentElement.Attributes["displayChecked"].Value, true); }
		}

		/// <summary>
		/// Guid.Empty here means that every section is displayed.
		/// </summary>
		public Guid DisplayedHeading
		{
			get { return new Guid(m_rendering.DocumentElement.Attributes["displayedHeading"].Value); }
		}

		[
		Browsable(true),
		DefaultValue(true),
		Category("Behavior"),
		Description("Is the control m_enabled?")
		]
		public bool Enabled
		{
			get { return m_enabled; }
			set { m_enabled = value; }
		}

		/// <summary>
		/// The "//entry" path searches under every heading.
		/// </summary>
		public bool EntryExists(Guid entryGuid)
		{
			return (XmlElement)m_rendering.DocumentElement.SelectSingleNode(String.Format("//entry[@guid = '{0}']", entryGuid.ToString(guidFormat))) != null;
		}

		[
		Browsable(true),
		Category("Appearance"),
		Description("URL of the image to display next to a section heading for an expanded section."),
		DefaultValue("/Brareza/images/icn20RndUp.gif")
		]
		public string ExpandedImage
		{
			get { return m_expandedImage; }
			set { m_expandedImage = value; }
		}

		public GuidCollection GetEntries(DisplayChecked ticked, bool enabledOnly)
		{
			string xpathString;
			switch (ticked)
			{
				case DisplayChecked.All:
					xpathString = "//entry";
					break;
				case DisplayChecked.Checked:
					xpathString = "//entry[@checked = '1']";
					break;
				case DisplayChecked.Unchecked:
					xpathString = "//entry[@checked = '0']";
					break;
				default:
					throw new ArgumentException("Invalid or unknown DisplayChecked value", "ticked");
			}

			if (enabledOnly)
				xpathString += "[@enabled = '1']";

			GuidCollection guids = new GuidCollection();
			foreach (XmlNode node in m_rendering.DocumentElement.SelectNodes(xpathString))
				guids.Add(new Guid(node.Attributes["guid"].Value));
			return guids;
		}

		public GuidCollection GetHeadings()
		{
			GuidCollection guids = new GuidCollection();
			foreach (XmlNode node in m_rendering.DocumentElement.SelectNodes("heading"))
				guids.Add(new Guid(node.Attributes["guid"].Value));
			return guids;
		}

		/// <summary>
		/// Unlike GetEntries, this uses relative paths, so only the given heading's entries are
		/// searched. An unknown heading throws before any filtering is done.
		/// </summary>
		public GuidCollection GetHeadingEntries(Guid heading, DisplayChecked ticked, bool enabledOnly)
		{
			XmlNode headingElement = m_rendering.DocumentElement.SelectSingleNode(String.Format("heading[@guid = '{0}']", heading.ToString(guidFormat)));
			if (headingElement == null)
				throw new ArgumentException("Unknown heading", "heading");

			string xpathString;
			switch (ticked)
			{
				case DisplayChecked.All:
					xpathString = "entry";
					break;
				case DisplayChecked.Checked:
					xpathString = "entry[@checked = '1']";
					break;
				case DisplayChecked.Unchecked:
					xpathString = "entry[@checked = '0']";
					break;
				default:
					throw new ArgumentException("Invalid or unknown DisplayChecked value", "ticked");
			}

			if (enabledOnly)
				xpathString += "[@enabled = '1']";

			GuidCollection guids = new GuidCollection();
			foreach (XmlNode node in headingElement.SelectNodes(xpathString))
				guids.Add(new Guid(node.Attributes["guid"].Value));
			return guids;
		}

		public bool HeadingExists(Guid headingGuid)
		{
			return (XmlElement)m_rendering.DocumentElement.SelectSingleNode(
				String.Format("heading[@guid = '{0}']", headingGuid.ToString(guidFormat))) != null;
		}

		[
		Category("Layout"),
		DefaultValue("100%"),
		Browsable(true),
		Description("The height of the control")
		]
		public Unit Height
		{
			get { return m_height; }
			set { m_height = value; }
		}

		[
		Browsable(true),
		Category("Behavior"),
		Description("Client side changed event raised from the DIV surrounding the control."),
		DefaultValue("")
		]
		public string OnClientSideChange
		{
			// The value is kept as an XML attribute so that it travels with the model through view
			// state and the hidden field, and survives Clear.
			get { return m_rendering.DocumentElement.Attributes["onClientSideChange"].Value; }
			set { m_rendering.DocumentElement.Attributes["onClientSideChange"].Value = value; }
		}

		/// <summary>
		/// The entry is changed whatever its enabled flag says. An unknown GUID throws.
		/// </summary>
		public void CheckEntry(Guid entryGuid, bool ticked)
		{
			XmlElement entryElement = (XmlElement)m_rendering.DocumentElement.SelectSingleNode(String.Format("//entry[@guid = '{0}']", entryGuid.ToString(guidFormat)));
			if (entryElement == null)
				throw new ArgumentException(String.Format("Entry '{0}' not found", entryGuid), "headingGuid");

			entryElement.Attributes["checked"].Value = ticked ? "1" : "0";
		}

		[
		Category("Behavior"),
		DefaultValue(true),
		Description("Display the drop down combo box to allow the user to select a particular heading to display?"),
		Browsable(true)
		]
		public bool ShowDisplayHeadingDropdown
		{
			get { return m_showDisplayHeadingDropdown; }
			set { m_showDisplayHeadingDropdown = value; }
		}

		[
		Category("Behavior"),
		Description("Display the radio buttons to allow the user to show entries based on their checked status?"),
		DefaultValue(true),
		Browsable(true)
		]
		public bool ShowDisplayCheckedRadioButtons
		{
			get { return m_showDisplayCheckedRadioButtons; }
			set { m_showDisplayCheckedRadioButtons = value; }
		}

		[
		Category("Layout"),
		DefaultValue("100%"),
		Browsable(true),
		Description("The width of the control")
		]
		public Unit Width
		{
			get { return m_width; }
			set { m_width = value; }
		}
		#endregion

		#region Protected methods
		/// <summary>
		/// All element IDs follow the pattern ClientID + "_" + guid + suffix. The heading-entries
		/// ID and the single-entry ID share the "_entry" suffix and differ only by the GUID they
		/// embed.
		/// </summary>
		protected string GetHeadingImageClientId(string headingGuid)
		{
			return ClientID + "_" + headingGuid + "_img";
		}

		protected string GetEntriesClientId(string headingGuid)
		{
			return ClientID + "_" + headingGuid + "_entry";
		}

		protected string GetEntryCheckBoxClientId(string entryGuid)
		{
			return ClientID + "_" + entryGuid + "_checkbox";
		}

		protected string GetEntryClientId(string entryGuid)
		{
			return ClientID + "_" + entryGuid + "_entry";
		}

		protected string GetSectionClientId(string headingGuid)
		{
			return ClientID + "_" + headingGuid + "_section";
		}

		/// <summary>
		/// This is the name of the hidden field that OnPreRender registers with the model XML, and
		/// the key LoadViewState reads the posted XML from.
		/// </summary>
		protected string XmlFieldName
		{
			get { return ClientID + "_xml"; }
		}

		/// <summary>
		/// The slot indexes must match SaveViewState: 0 is the XML, 1 to 8 are the fields, and 9 is
		/// the base state. m_rendering already exists here because the constructor called Clear.
		/// </summary>
		protected override void LoadViewState(object savedState)
		{
			object[] values = (object[])savedState;
			m_rendering.LoadXml((string)values[0]);

			m_collapsedImage = (string)values[1];
			m_cssClass = (string)values[2];
			m_expandedImage = (string)values[3];
			m_height = (Unit)values[4];
			m_enabled = (bool)values[5];
			m_showDisplayHeadingDropdown = (bool)values[6];
			m_showDisplayCheckedRadioButtons = (bool)values[7];
			m_width = (Unit)values[8];

			// Posted values are applied after the saved XML is loaded, so client-side changes
			// override the state saved at the last render.
			if (Page.Request[XmlFieldName] != null)
				ApplyPostedState(Page.Request[XmlFieldName]);

			base.LoadViewState(values[9]);
		}

		/// <summary>
		/// Only the filter mode, the displayed heading, each heading's expanded flag and each
		/// enabled entry's checked flag are taken from the post. Names, descriptions, enabled
		/// flags, and any headings or entries missing from the server document are never taken from
		/// it. For example, a posted entry with checked="1" is copied only if the same GUID is an
		/// enabled entry here and the control is enabled.
		/// </summary>
		private void ApplyPostedState(string postedXml)
		{
			XmlDocument posted = new XmlDocument();
			posted.XmlResolver = null;
			posted.LoadXml(postedXml);

			XmlElement postedDisplay = posted.DocumentElement;
			XmlElement displayElement = m_rendering.DocumentElement;
			// DocumentElement is null for a document that has no root element; the merge is then
			// skipped.
			if (postedDisplay == null || displayElement == null)
				return;

			CopyAttribute(postedDisplay, displayElement, "displayChecked");
			CopyAttribute(postedDisplay, displayElement, "displayedHeading");

			// Iteration runs over the server's headings, so extra headings in the posted XML are
			// ignored.
			foreach (XmlElement heading in displayElement.SelectNodes("heading"))
			{
				XmlElement postedHeading = (XmlElement)postedDisplay.SelectSingleNode(
					String.Format("heading[@guid = '{0}']", heading.GetAttribute("guid")));
				if (postedHeading != null)
					CopyAttribute(postedHeading, heading, "expanded");

				// A disabled control still accepts expand and collapse changes but keeps every
				// checked state as it was.
				if (!m_enabled)
					continue;

				foreach (XmlElement entry in heading.SelectNodes("entry[@enabled = '1']"))
				{
					// The posted entry is found by GUID anywhere in the posted XML, not only under
					// the heading with the matching GUID.
					XmlElement postedEntry = (XmlElement)postedDisplay.SelectSingleNode(
						String.Format("//entry[@guid = '{0}']", entry.GetAttribute("guid")));
					if (postedEntry != null)
						CopyAttribute(postedEntry, entry, "checked");
				}
			}
		}

		/// <summary>
		/// When the source lacks the attribute, the target keeps its current value.
		/// </summary>
		private static void CopyAttribute(XmlElement source, XmlElement target, string attributeName)
		{
			if (source.HasAttribute(attributeName))
				target.SetAttribute(attributeName, source.GetAttribute(attributeName));
		}


		/// <summary>
		/// The child controls are rebuilt on every request. Their selections are set later from the
		/// model in OnPreRender, not from the controls' own posted values.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			ResourceManagerEx resourceManager = new ResourceManagerEx(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType);
			base.OnLoad(e);

			displayHeadingList = new HtmlSelect();
			displayHeadingList.ID = "displayHeadingList";
			this.Controls.Add(displayHeadingList);

			displayCheckedRadioButtons = new RadioButtonList();
			displayCheckedRadioButtons.ID = "displayCheckedRadioButtons";
			this.Controls.Add(displayCheckedRadioButtons);
			displayCheckedRadioButtons.Items.Clear();
			// The item values are the enum names, matching the strings that
			// DisplayChecked.ToString writes into the model.
			displayCheckedRadioButtons.Items.Add(new ListItem(resourceManager.GetString("All"), DisplayChecked.All.ToString()));
			displayCheckedRadioButtons.Items.Add(new ListItem(resourceManager.GetString("Checked"), DisplayChecked.Checked.ToString()));
			displayCheckedRadioButtons.Items.Add(new ListItem(resourceManager.GetString("Unchecked"), DisplayChecked.Unchecked.ToString()));
			displayCheckedRadioButtons.RepeatLayout = RepeatLayout.Flow;
			displayCheckedRadioButtons.RepeatDirection = RepeatDirection.Horizontal;
			// The handler gets the control's ClientID and the hidden-field name, which lets the
			// script locate the XML it edits.
			displayCheckedRadioButtons.Attributes.Add("onclick", 
				String.Format("javascript:_SD_OnDisplayModeClick('{0}', '{1}')", this.ClientID, this.XmlFieldName));
		}

		/// <summary>
		/// This runs after the postback merge and after page code has changed the model, so the
		/// dropdown, the radio selection and the hidden field all reflect the final model.
		/// </summary>
		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			ResourceManagerEx resourceManager = new ResourceManagerEx(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType);

			string script = "<script language=\"javascript\" type=\"text/javascript\" src=\"/Brareza/NS/includes/SectionedDisplay.js\"></script>";
			// Registering with a fixed type and key emits the script include once per page,
			// however many instances there are.
			this.Page.ClientScript.RegisterClientScriptBlock(typeof(SectionedDisplay),GetType().FullName + "_ScriptBlock", script);

			displayHeadingList.Items.Clear();
			// The first option carries Guid.Empty in "N" format, which is the "show all" value
			// that RenderSection recognises.
			displayHeadingList.Items.Add(new ListItem(resourceManager.GetString("Show All"), Guid.Empty.ToString(guidFormat)));
			
			foreach (XmlNode heading in m_rendering.DocumentElement.SelectNodes("heading"))
			{
				displayHeadingList.Items.Add(new ListItem(
					String.Format(resourceManager.GetString("Show {0}"), heading.Attributes["name"].Value), 
					heading.Attributes["guid"].Value));
			}

			// Heading option values are the "N"-formatted guid attributes, so the comparison
			// formats the same way. If nothing matches, SelectedIndex is left unchanged.
			Guid displayedHeading = this.DisplayedHeading;
			for (int index = 0; index < this.displayHeadingList.Items.Count; index++)
			{
				if (displayedHeading.ToString(guidFormat) == displayHeadingList.Items[index].Value)
				{
					displayHeadingList.SelectedIndex = index;
					break;
				}
			}
			displayHeadingList.Attributes.Add("onchange", 
				String.Format("javascript:_SD_OnChangeDisplayedHeading('{0}', '{1}')", this.ClientID, this.XmlFieldName));

			// The indexes follow the item order added in OnLoad: All = 0, Checked = 1, Unchecked =
			// 2.
			switch (this.DisplayChecked)
			{
				case DisplayChecked.All:
					this.displayCheckedRadioButtons.SelectedIndex = 0;
					break;
				case DisplayChecked.Checked:
					this.displayCheckedRadioButtons.SelectedIndex = 1;
					break;
				case DisplayChecked.Unchecked:
					this.displayCheckedRadioButtons.SelectedIndex = 2;
					break;
				default:
					throw new InvalidOperationException("Invalid display mode");
			}

			// The field holds the XML as it stands now. SaveViewState runs after PreRender, so a
			// later change would reach view state but not this field.
			Page.ClientScript.RegisterHiddenField(XmlFieldName, m_rendering.OuterXml);
		}

		/// <summary>
		/// The output is a sized outer div holding a three-row table: the heading dropdown, a
		/// scrolling container with one section per heading, and the checked-filter radio buttons.
		/// </summary>
		protected override void Render(HtmlTextWriter writer)
		{
			ResourceManagerEx resourceManager = new ResourceManagerEx(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType);
			writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
			writer.AddAttribute(HtmlTextWriterAttribute.Name, ID);
			writer.AddAttribute("runat", "server");
			writer.AddAttribute(HtmlTextWriterAttribute.Class, this.CssClass);
			writer.AddStyleAttribute(HtmlTextWriterStyle.Height, Height.ToString());
			writer.AddStyleAttribute(HtmlTextWriterStyle.Width, Width.ToString());
			writer.RenderBeginTag(HtmlTextWriterTag.Div);

			// Top level table
			writer.AddAttribute(HtmlTextWriterAttribute.Width, Unit.Percentage(100.0).ToString());
			writer.AddAttribute(HtmlTextWriterAttribute.Height, Unit.Percentage(100.0).ToString());
			writer.RenderBeginTag(HtmlTextWriterTag.Table);

			// Drop down row
			writer.AddAttribute(HtmlTextWriterAttribute.Width, Unit.Percentage(100.0).ToString());
			writer.AddAttribute(HtmlTextWriterAttribute.Height, Unit.Percentage(1.0).ToString());
			writer.RenderBeginTag(HtmlTextWriterTag.Tr);

			// Drop down cell
			writer.AddAttribute(HtmlTextWriterAttribute.Align, "right");
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			// When hidden, the dropdown is simply not rendered; it stays in Controls.
			if (this.ShowDisplayHeadingDropdown)
				displayHeadingList.RenderControl(writer);
			writer.RenderEndTag();

			// End of Drop down row
			writer.RenderEndTag();


			// Display container row
			writer.AddAttribute(HtmlTextWriterAttribute.Height, Unit.Percentage(98.0).ToString());
			writer.RenderBeginTag(HtmlTextWriterTag.Tr);
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			// Display container div
			writer.AddStyleAttribute(HtmlTextWriterStyle.Height, Unit.Percentage(100.0).ToString());
			writer.AddStyleAttribute(HtmlTextWriterStyle.Width, Unit.Percentage(100.0).ToString());
			writer.AddStyleAttribute(HtmlTextWriterStyle.BackgroundColor, "white");
			writer.AddStyleAttribute(HtmlTextWriterStyle.BorderWidth, "1");
			writer.AddStyleAttribute(HtmlTextWriterStyle.BorderColor, "black");
			writer.AddStyleAttribute("padding", "5px");
			writer.AddStyleAttribute("overflow", "auto");
			writer.RenderBeginTag(HtmlTextWriterTag.Div);
			// The display state is read once and passed to every section.
			Guid displayedHeading = this.DisplayedHeading;
			DisplayChecked displayChecked = this.DisplayChecked;
			foreach (XmlNode headingNode in m_rendering.DocumentElement.SelectNodes("heading"))
			{
				RenderSection(writer, headingNode, displayedHeading, displayChecked, resourceManager);
			}
			writer.RenderEndTag();
			// End of Display container div
			writer.RenderEndTag();
			// End of Display container row
			writer.RenderEndTag();


			// Show drop down row
			writer.AddAttribute(HtmlTextWriterAttribute.Height, Unit.Percentage(1.0).ToString());
			writer.RenderBeginTag(HtmlTextWriterTag.Tr);
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			if (ShowDisplayCheckedRadioButtons)
			{
				writer.Write(resourceManager.GetString("Show:") + "&nbsp;");
				this.displayCheckedRadioButtons.RenderControl(writer);
			}
			writer.RenderEndTag();
			// End of Show drop down row
			writer.RenderEndTag();


			// End of top level table
			writer.RenderEndTag();

			writer.RenderEndTag();
		}
		#endregion

		#region Private methods
		/// <summary>
		/// Each entry is a span about half the container wide, holding a checkbox and its label.
		/// Entries filtered out are still emitted, with display none.
		/// </summary>
		protected void RenderEntry(HtmlTextWriter writer, 
			XmlNode entryNode, DisplayChecked displayChecked, string divName, ResourceManager rm)
		{
			string name = (string)entryNode.Attributes["name"].Value;
			string guid = (string)entryNode.Attributes["guid"].Value;
			bool ticked = (string)entryNode.Attributes["checked"].Value == "1";
			string description = (string)entryNode.Attributes["description"].Value;
			bool entryEnabled = (string)entryNode.Attributes["enabled"].Value == "1";

			writer.AddAttribute(HtmlTextWriterAttribute.Id, this.GetEntryClientId(guid));
			writer.AddStyleAttribute(HtmlTextWriterStyle.Width, Unit.Percentage(47.0).ToString());
			// For example, with the filter set to Unchecked, a ticked entry gets display none,
			// while an unticked one gets inline-block.
			if (displayChecked == DisplayChecked.All ||
				(displayChecked == DisplayChecked.Checked && ticked == true) ||
				(displayChecked == DisplayChecked.Unchecked && ticked == false))
			{
				writer.AddStyleAttribute("display", "inline-block");
			}
			else
				writer.AddStyleAttribute("display", "none");

			writer.RenderBeginTag(HtmlTextWriterTag.Span);

			writer.AddAttribute(HtmlTextWriterAttribute.Type, "checkbox");
			writer.AddAttribute(HtmlTextWriterAttribute.Title, description);
			// The checkbox is disabled if either the whole control or this entry is disabled.
			if (this.Enabled == false || entryEnabled == false)
				writer.AddAttribute(HtmlTextWriterAttribute.Disabled, "");
			// The custom guid attribute carries the entry's "N"-formatted GUID in the markup.
			writer.AddAttribute("guid", guid);
			writer.AddAttribute(HtmlTextWriterAttribute.Id, this.GetEntryCheckBoxClientId(guid));
			writer.AddAttribute("onclick", 
				String.Format("javascript:_SD_OnEntryClick('{0}', '{1}');", this.ClientID, this.XmlFieldName));
			if (ticked)
				writer.AddAttribute(HtmlTextWriterAttribute.Checked, "");
			writer.RenderBeginTag(HtmlTextWriterTag.Input);
			writer.RenderEndTag();

			writer.AddAttribute(HtmlTextWriterAttribute.For, this.GetEntryCheckBoxClientId(guid));
			writer.AddAttribute(HtmlTextWriterAttribute.Title, description);
			writer.RenderBeginTag(HtmlTextWriterTag.Label);
			// The name is HTML-encoded before it is written as label text.
			writer.WriteEncodedText(name);
			writer.RenderEndTag();

			writer.RenderEndTag();
		}

		protected void RenderSection(HtmlTextWriter writer, 
			XmlNode headingNode, Guid displayedHeading, 
			DisplayChecked displayChecked, ResourceManager rm)
		{
			string name = (string)headingNode.Attributes["name"].Value;
			string onclick;
			string guid = (string)headingNode.Attributes["guid"].Value;
			string description = (string)headingNode.Attributes["description"].Value;
			bool expanded = (string)headingNode.Attributes["expanded"].Value == "1";

			string entriesClientIdJs = this.GetEntriesClientId(guid);
			string headingImageClientIdJs = GetHeadingImageClientId(guid);

			// Every value is embedded inside single quotes in the handler call, and the same
			// string is used on both the image and the heading text.
			onclick = String.Format("javascript:_SD_OnHeadingClick('{0}', '{1}', '{2}', '{3}', '{4}', '{5}', '{6}');",
				this.ClientID, guid, headingImageClientIdJs, entriesClientIdJs, this.XmlFieldName, 
				this.ExpandedImage, this.CollapsedImage);

			writer.AddAttribute(HtmlTextWriterAttribute.Width, Unit.Percentage(100.0).ToString());
			writer.AddAttribute(HtmlTextWriterAttribute.Id, GetSectionClientId(guid));
			// The section is shown when all headings are displayed or when this heading is the
			// displayed one.
			if (displayedHeading == Guid.Empty || new Guid(guid) == displayedHeading)
				writer.AddStyleAttribute("display", "block");
			else
				writer.AddStyleAttribute("display", "none");

			writer.RenderBeginTag(HtmlTextWriterTag.Div);


			// Section table
			writer.AddAttribute(HtmlTextWriterAttribute.Width, Unit.Percentage(100.0).ToString());
			writer.RenderBeginTag(HtmlTextWriterTag.Table);
			writer.RenderBeginTag(HtmlTextWriterTag.Tr);


			// Row with heading
			writer.AddAttribute(HtmlTextWriterAttribute.Width, "25");
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
				writer.AddStyleAttribute("cursor", "hand");
				writer.AddStyleAttribute("border", "white 1px solid");
				// The icon shows the current expanded state: ExpandedImage when expanded and
				// CollapsedImage otherwise.
				writer.AddAttribute(HtmlTextWriterAttribute.Src, expanded ? ExpandedImage : CollapsedImage);
				writer.AddAttribute(HtmlTextWriterAttribute.Height, "20");
				writer.AddAttribute(HtmlTextWriterAttribute.Width, "20");
				writer.AddAttribute(HtmlTextWriterAttribute.Bgcolor, "white");
				writer.AddAttribute("onmouseover", "javascript:_SD_ImgMouseOver(this);");
				writer.AddAttribute("onclick", onclick);
				writer.AddAttribute("onmouseout", "javascript:_SD_ImgMouseOut(this, 'white');");
				writer.AddAttribute(HtmlTextWriterAttribute.Title, rm.GetString("Expand/Collapse"));
				writer.AddAttribute(HtmlTextWriterAttribute.Id, GetHeadingImageClientId(guid));
				writer.RenderBeginTag(HtmlTextWriterTag.Img);
				writer.RenderEndTag();
			writer.RenderEndTag();

			writer.AddAttribute(HtmlTextWriterAttribute.Align, "left");
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
				writer.AddStyleAttribute("cursor", "hand");
				writer.AddAttribute("onclick", onclick);
				writer.AddAttribute("title", description);
				writer.AddAttribute(HtmlTextWriterAttribute.Class, "txtSubTitle");
				writer.RenderBeginTag(HtmlTextWriterTag.Span);
					writer.WriteEncodedText(name);
				writer.RenderEndTag();
			writer.RenderEndTag();

			writer.AddAttribute(HtmlTextWriterAttribute.Align, "right");
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			// The Check All and Clear All links appear only when the control is enabled. The last
			// argument, '1' or '0', selects check or clear, and "return false" stops the empty
			// href from navigating.
			if (Enabled)
			{
				writer.AddStyleAttribute("cursor", "hand");
				writer.AddAttribute("onclick", String.Format("javascript:_SD_OnCheckClick('{0}', '{1}', '{2}', '1'); return false;", 
					this.ClientID, guid, this.XmlFieldName));
				writer.AddAttribute("href", "");
				writer.RenderBeginTag(HtmlTextWriterTag.A);
				writer.Write(rm.GetString("Check All"));
				writer.RenderEndTag();
				writer.Write("&nbsp;&nbsp;&nbsp;");

				writer.AddStyleAttribute("cursor", "hand");
				writer.AddAttribute("onclick", String.Format("javascript:_SD_OnCheckClick('{0}', '{1}', '{2}', '0'); return false;", 
					this.ClientID, guid, this.XmlFieldName));
				writer.AddAttribute("href", "");
				writer.RenderBeginTag(HtmlTextWriterTag.A);
				writer.Write(rm.GetString("Clear All"));
				writer.RenderEndTag();
			}
			writer.RenderEndTag();

			writer.RenderEndTag();


			// Row with repeated entries
			writer.RenderBeginTag(HtmlTextWriterTag.Tr);
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
				writer.RenderEndTag();
				writer.AddAttribute(HtmlTextWriterAttribute.Colspan, "2");
				writer.RenderBeginTag(HtmlTextWriterTag.Td);

					writer.AddAttribute(HtmlTextWriterAttribute.Id, GetEntriesClientId(guid));
					// A collapsed heading still renders all its entries, inside a div with display
					// none.
					if (expanded)
						writer.AddStyleAttribute("display", "inline-block");
					else
						writer.AddStyleAttribute("display", "none");
					writer.AddAttribute(HtmlTextWriterAttribute.Width, Unit.Percentage(100.0).ToString());
					writer.RenderBeginTag(HtmlTextWriterTag.Div);
						foreach (XmlNode entryNode in headingNode.SelectNodes("entry"))
						{
							RenderEntry(writer, entryNode, displayChecked, entriesClientIdJs, rm);
						}
					writer.RenderEndTag();
				writer.RenderEndTag();
			writer.RenderEndTag();


			// End of section table
			writer.RenderEndTag();
			writer.RenderBeginTag(HtmlTextWriterTag.Hr);
			writer.RenderEndTag();
			// End of section container
			writer.RenderEndTag();
		}

		/// <summary>
		/// The full model XML is saved, so the model survives a postback even when the hidden field
		/// is absent. The slot order must match LoadViewState.
		/// </summary>
		protected override object SaveViewState()
		{
			object[] values = new object[10];
			values[0] = m_rendering.OuterXml;
			values[1] = m_collapsedImage;
			values[2] = m_cssClass;
			values[3] = m_expandedImage;
			values[4] = m_height;
			values[5] = m_enabled;
			values[6] = m_showDisplayHeadingDropdown;
			values[7] = m_showDisplayCheckedRadioButtons;
			values[8] = m_width;
			values[9] = base.SaveViewState();
			return values;
		}
		#endregion
	}
}
