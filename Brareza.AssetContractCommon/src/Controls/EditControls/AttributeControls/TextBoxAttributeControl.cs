using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections;
using Brareza.NS.Utilities;
using Brareza.NS.ItemManagement;
using Brareza.NS.StandardItems;
using Brareza.Resource;
using Brareza.Common.UI.Controls;
using System.Runtime.InteropServices;

namespace Brareza.AssetContractCommon.Controls.EditControls.AttributeControls
{
	/// <summary>
	/// Represents a dataclass attribute edit control  a textboxt
	/// Used in the DataClassEdit edit page to edit single-row dataclass attributes
	/// </summary>
	[Guid("0B8DF8A0-42B9-4893-8937-3475E62C5187")]
	public class TextBoxAttributeControl : System.Web.UI.Control, INamingContainer, IDataClassAttributeCtrl
	{
		#region Local Storage

		/// <summary>
		/// Edit control for one single-row data class attribute, with optional auto-generate, URL
		/// browse and look-up list buttons.
		/// </summary>
		protected System.Web.UI.WebControls.Unit m_attributeWidth = EditControlHelper.constStdFieldValueWidth;
		protected System.Web.UI.WebControls.TextBox m_attributeTxt;
		private Guid m_dataClassGuid;   // key column for the dataclass whose rows can be displayed
		private DataClassColumnPresentation m_dcColumnPres;	// dataclass column presentation information
		private bool m_bReadOnly;    // indicates if this attribute is read-only
		private bool m_bIsNullable;
		private bool m_bShowPromptList;
		private string m_columnSqlType;
		private string m_columnName;
		private string m_description;
		private string m_dataClassName;
		private string m_dataMask;
		private Panel m_promptListPanel;
		private ListBox m_promptList;
		private Label m_attributeTxtRO;
		private ImageButton m_browseUrlButton;
		private ImageButton m_autoGenButton;
		private BrarezaResourceManager m_resMgr;

		/// <summary>
		/// The resource manager is created on first use.
		/// </summary>
		private BrarezaResourceManager ResMgr
		{
			get
			{
				if (m_resMgr == null)
				{
					m_resMgr = new BrarezaResourceManager(typeof(TextBoxAttributeControl));
				}
				return m_resMgr;
			}
		}

		#endregion

		#region constructor
		/// <summary>
		/// Initializes a new instance of the TextBoxAttributeControl class
		/// </summary>
		/// <param name="dataClassGuid">dataclass guid</param>
		/// <param name="dataClassName">dataclass name</param>
		/// <param name="dcColumnPres">dataclass column presentation information</param>
		/// <param name="columnName">dataclass column name</param>
		/// <param name="columnSqlType">sql type of the tdataclass column name</param>
		/// <param name="bAllowNulls">indicates if nulls are allows</param>
		/// <param name="bReadOnly">indicates if this is read only</param>
		/// <param name="description">description of this attribute</param>
		/// <param name="dataMask">tdataclass column datamask</param>
		public TextBoxAttributeControl(Guid dataClassGuid, string dataClassName, DataClassColumnPresentation dcColumnPres, string columnName, string columnSqlType, bool bAllowNulls, bool bReadOnly, string description, string dataMask)
		{
			// Set the variables
			m_dcColumnPres = dcColumnPres;
			m_dataClassGuid = dataClassGuid;
			m_bReadOnly = bReadOnly;
			m_columnSqlType = columnSqlType;
			m_bIsNullable = bAllowNulls;
			m_description = description;
			m_columnName = columnName;
			m_dataClassName = dataClassName;
			m_dataMask = dataMask;
		}
		#endregion

		#region protected methods
		/// <summary>
		/// OnPreRender event handler
		/// </summary>
		/// <param name="e">system event</param>
		protected override void OnPreRender(System.EventArgs e)
		{
			// Hide read-only text box (if any)
			m_attributeTxtRO.Visible = false;

			// See if we have to generate the url
			if (m_bReadOnly && m_dcColumnPres != null && m_dcColumnPres.IsUrl)
			{
				// A read-only URL field shows a link only when there is a value; when empty, the
				// plain box stays visible.
				if (m_attributeTxt.Text != string.Empty)
				{
					// The text box is hidden with CSS, not removed, because the link's script
					// finds it by its ClientID.
					m_attributeTxt.Style.Add("display", "none");

					// Get the text string
					m_attributeTxtRO.Text = string.Format("<a href=\"#\" onclick=\"return SingleRowDataClass_BrowseUrl('{0}')\">{1}</a>", 
						m_attributeTxt.ClientID, HttpUtility.HtmlEncode(m_attributeTxt.Text));
					m_attributeTxtRO.Visible = true;
				}
				m_browseUrlButton.Visible = false;
			}

			if (m_bShowPromptList)
			{
				// The prompt scripts are registered once per page, shared by every instance that
				// shows a list.
				if (!Page.ClientScript.IsClientScriptBlockRegistered("promptDropdownCode"))
				{
					string appRoot = "/Brareza/AssetContractCommon";

					Page.ClientScript.RegisterClientScriptBlock(this.GetType(), "promptDropdownCode",
						string.Format(@"
						<script src='{0}/Include/TextBoxAttributeControl.vbs' type='text/vbs'></script>
						<script src='{0}/Include/TextBoxAttributeControl.js' type='text/javascript'></script>
						", appRoot)
						);
				}
			}
		}
		protected override void Render(HtmlTextWriter output)
		{
			base.Render(output);

			if (m_bShowPromptList)
			{

				// output the main generic part
				string generic = ResMgr.GetString("promptDropdown_InstanceActivate_nonlocalized");
				// Hyphens are replaced so the ClientID can be used as a script function name.
				string funcName = "hideCurrentPromptList_" + ClientID.Replace("-", "_");

				// check our parent and grandparents for a panel
				Control parentControl = this;
				string parentID = String.Empty;
				// Looks at most five ancestors up for a Panel; if none is found the parent ID
				// stays empty.
				for (int i = 0; i < 5; i++)
				{
					Control candidateParent = parentControl.Parent;
					if (candidateParent == null)
						break;
					if (candidateParent is Panel)
					{
						parentID = candidateParent.ClientID;
						break;
					}
					else
						parentControl = candidateParent;
				}

				string[] args = new string[]{
												m_promptListPanel.ClientID,
												m_promptList.ClientID,
												m_attributeTxt.ClientID,
												funcName,
												parentID
											};

				// The resource string is a format string; its placeholders 0 to 4 take the args in
				// this order.
				output.Write(generic, args);
			}
		}

		/// <summary>
		/// Setting child controls
		/// </summary>
		protected override void CreateChildControls()
		{
			// Clearing first keeps Controls[0] the text box, which AttribValue depends on.
			this.Controls.Clear();

			base.CreateChildControls();

			// need the text field "raw" value length in case it has HTML character escapes
			int localisedMaxLength = ResourceUtility.getLengthFromSqlType(m_columnSqlType);
			// A negative length from the SQL type is clamped to 0, which leaves MaxLength
			// unlimited.
			if (localisedMaxLength < 0)
			{
				localisedMaxLength = 0;
			}

			// Create the appropriate text box
			m_attributeTxt = new FilteredTextBox();	// make sure it supports data mask
			m_attributeTxt.MaxLength = localisedMaxLength;
			// Columns longer than 100 characters get a four-row multi-line box; this also rules
			// out the auto-generate button below.
			if (localisedMaxLength > 100)
			{
				// multiple-line text box
				m_attributeTxt.TextMode = TextBoxMode.MultiLine;
				m_attributeTxt.Rows = 4;
			}
			if (m_bReadOnly)
			{
				m_attributeTxt.ReadOnly = true;
			}
			m_attributeTxt.Width = m_attributeWidth;
			m_attributeTxt.ToolTip = m_description;
			m_attributeTxt.ID = "TBAC_TextBox";

			string displayName = ((m_dcColumnPres != null) ? m_dcColumnPres.LocalisedDisplayName : m_columnName);

			// Client-side validation and change tracking read these attributes, so read-only
			// fields are left out of them.
			if (!m_bReadOnly)
			{
				m_attributeTxt.Attributes.Add("DataClassField", "true");
				m_attributeTxt.Attributes.Add("SqlType", m_columnSqlType);
				m_attributeTxt.Attributes.Add("Nullable", m_bIsNullable.ToString().ToLower());
				m_attributeTxt.Attributes.Add("onchange", "_singleRowDataClass_checkAttributeChange(\"\"); attributeChange();");
				m_attributeTxt.Attributes.Add("DataClassName", m_dataClassName);
				m_attributeTxt.Attributes.Add("FieldName", m_columnName);
				m_attributeTxt.Attributes.Add("DisplayName", displayName);
				if (!string.IsNullOrEmpty(m_dataMask))
				{
					m_attributeTxt.Attributes.Add("DataMask", m_dataMask);
				}
			}
			this.Controls.Add(m_attributeTxt);

			// need an auto-generate button if necessary
			if (!m_bReadOnly &&
				m_attributeTxt.TextMode == TextBoxMode.SingleLine &&
				m_dcColumnPres != null &&
				m_dcColumnPres.AutoGenerate)
			{
				// need to auto generate the value
				m_autoGenButton = new ImageButton();
				m_autoGenButton.ToolTip = string.Format(ResMgr.GetString("fmtstr_autogentip"), displayName);
				m_autoGenButton.ImageUrl = "/Brareza/Images/icn20New.gif";
				m_autoGenButton.Attributes.Add("onclick", string.Format("_singleRowDataClass_AutoGenerateValue('{0}', '{1}', '{2}'); return false;",
					m_attributeTxt.ClientID, m_dataClassGuid, m_columnName));
				this.Controls.Add(m_autoGenButton);
			}

			// if this is a look-up list
			if (!m_bReadOnly &&
				m_dcColumnPres != null &&
				m_dcColumnPres.DisplayListType == DataClassColumnPresentation.DisplayList.prompt)
			{
				ImageButton btnLookUp = new ImageButton();
				btnLookUp.ToolTip = ResMgr.GetString("txtstr_lookuptip");
				btnLookUp.ImageUrl = "/Brareza/AssetContractCommon/Images/ResourceTypes/mag_glass16.png";
				// The list is built on the server click postback, not on the client.
				btnLookUp.Click += new ImageClickEventHandler(btnLookUp_Click);
				this.Controls.Add(btnLookUp);
			}

			// read-only version of the control
			m_attributeTxtRO = new Label();
			m_attributeTxtRO.Text = String.Empty;
			this.Controls.Add(m_attributeTxtRO);

			// Make sure it is a url atribute
			if (m_dcColumnPres != null && m_dcColumnPres.IsUrl)
			{
				m_browseUrlButton = new ImageButton();
				m_browseUrlButton.ToolTip = ResMgr.GetString("txtstr_browsetip");
				m_browseUrlButton.ImageUrl = "/Brareza/AssetContractCommon/Images/ResourceTypes/mag_glass16.png";
				m_browseUrlButton.Attributes.Add("onclick", string.Format("return SingleRowDataClass_BrowseUrl('{0}')", m_attributeTxt.ClientID));
				this.Controls.Add(m_browseUrlButton);
			}

			ChildControlsCreated = true;
		}
		#endregion

		#region Private methods
		/// <summary>
		/// Show the prompt list in the get_event
		/// </summary>
		/// <param name="sender">System construct</param>
		/// <param name="e">System event</param>
		public void btnLookUp_Click(object sender, ImageClickEventArgs e)
		{
			try
			{
				// Show the prompt list
				m_bShowPromptList = true;

				// organise the AJAX list in new div element
				m_promptListPanel = new Panel();
				// The panel is absolutely positioned so the list floats over the form instead of
				// moving it.
				m_promptListPanel.ID = "TBAC_DroplistDiv";
				m_promptListPanel.Style.Add("position", "absolute");
				this.Controls.Add(m_promptListPanel);

				// Now create the prompt listbox on that panel
				m_promptList = new ListBox();
				m_promptList.Rows = 10;
				m_promptList.Style.Add("background-color", "lightyellow");
				m_promptList.Style.Add("display", "block");
				m_promptList.ID = "TBAC_DropList";
				m_promptList.Attributes.Add("onclick", "selectPromptItem(\"" + m_attributeTxt.ClientID + "\", \"" + m_promptListPanel.ClientID + "\"); return false;");
				m_promptListPanel.Controls.Add(m_promptList);

				m_promptList.Items.Clear();

				// Get the array list of items
				System.Collections.ArrayList items = DataClassColumnPresentation.getPromptListItems(m_dataClassGuid, m_columnName, m_attributeTxt.Text);
				foreach (string item in items)
				{
					ListItem li = new ListItem(item);
					m_promptList.Items.Add(li);
				}
			}
			catch (System.Exception xx)
			{
				// Errors are shown as a list entry, not thrown to the page.
				ListItem li = new ListItem(xx.ToString());
				m_promptList.Items.Add(li);
			}
		}

		#endregion

		#region Public methods
		/// <summary>
		/// Gets/Sets the attribute value
		/// </summary>
		public object AttribValue
		{
			get
			{
				EnsureChildControls();
				object attrValue;
				string textValue = ((TextBox)(Controls[0])).Text;

				// Parsing goes by the column's SQL type and the localisation helper, the same pair
				// used to format the value in the setter.
				attrValue = LocalisationHelper.ParseAttribValue(textValue, m_columnSqlType);

				return attrValue;
			}
			set
			{
				EnsureChildControls();
				TextBox tb = (Controls[0] as TextBox);
				tb.Text = LocalisationHelper.GenerateAttributeValue(value, m_columnSqlType);
			}
		}
		#endregion
	}
}
