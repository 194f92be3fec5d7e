using System;
using System.ComponentModel;
using System.Xml;

using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using Brareza.NS.Logging;
using Brareza.Common;

namespace Brareza.AssetContractCommon.Controls
{
	[DefaultProperty("Text"), 
	 ToolboxData("<{0}:CreateResourceButton runat=server></{0}:CreateResourceButton>"),
	 DefaultEvent("ItemCreated")]
	public class CreateResourceButton : WebControl, INamingContainer
	{
		/// <summary>
		/// Kept only in a field, not ViewState, so a value set in code is lost on postback unless
		/// it is set again.
		/// </summary>
		private bool m_IsMultipleAllowed = false;
		private HtmlInputHidden hiddenValue;
		protected Button btnCreate= null;
		private HtmlInputHidden hiddenResourceTypeGuidToCreate;

		/// <summary>
		///		The item created event, thrown by the Create item button.
		///	</summary>
		public event ItemCreatedEventHandler ItemCreated;

		/// <summary>
		///		In the buttn, the text to display, such as "Create..."
		/// </summary>
		[DefaultValue("")]
		public string Text
		{
			get
			{
			    String s = (String)ViewState["Text"];
				return ((s == null) ? String.Empty : s);
			}
 
			set
			{
				ViewState["Text"] = value;
			}
		}

		/// <summary>
		///		The tool tip text to display.
		/// </summary>
		[DefaultValue("")]
		public override string ToolTip
		{
			get
			{
				// The tooltip lives on the inner button and not in this control's ViewState, so
				// the child controls must exist before it is read or set.
				EnsureChildControls();
				return btnCreate.ToolTip;
			}
 
			set
			{
				EnsureChildControls();
				btnCreate.ToolTip = value;
			}
		}

		/// <summary>
		/// 		After a create operation, a simple garaunteed list of guids that were created
		/// </summary>
		public GuidCollection CreatedItemGuidCollection
		{
			get
			{
				EnsureChildControls();
				GuidCollection col = new GuidCollection();
				// Before any create, or after the dialog is cancelled, the field is empty and an
				// empty collection is returned.
				if((hiddenValue.Value == null) || 
					(hiddenValue.Value.Length <= 0)) 
					return col;

				// create the Document to store the xml
				XmlDocument oXmlDocument = new XmlDocument();
				oXmlDocument.XmlResolver = null;
				// Expects XML written by the dialog into the hidden field; any element named Item
				// at any depth counts. An Item without a guid attribute is skipped, but a
				// malformed guid value throws FormatException.
				oXmlDocument.LoadXml(hiddenValue.Value);
				XmlNodeList oXmlItemNodes = oXmlDocument.SelectNodes("//Item");
				foreach(XmlNode node in oXmlItemNodes)
				{
					if(node.Attributes["guid"] != null)
					{
						col.Add(new System.Guid(node.Attributes["guid"].Value));
					}
				}
				return col;
			}
		}

		/// <summary>
		/// 		The resource type guid to create
		/// </summary>
		public Guid ResourceTypeGuidToCreate
		{
			get
			{
				EnsureChildControls();
				Guid rval = Guid.Empty;
				try
				{
					// An empty or unparsable field is logged and yields Guid.Empty instead of
					// throwing.
					rval = new Guid(hiddenResourceTypeGuidToCreate.Value);
				}
				catch
				{
					EventLog.ReportError("CreateResourceButton: Invalid ResourceTypeGuid property is assigned.");
				}
				return rval;
			}

			set
			{
				EnsureChildControls();
				hiddenResourceTypeGuidToCreate.Value = value.ToString();
			}
		}

		/// <summary>
		/// 		Whether multiple values are allowed to return from the resource
		/// </summary>
		[DefaultValue("false")]
		public bool IsMultipleAllowed 
		{
			get { return m_IsMultipleAllowed; }
			set { m_IsMultipleAllowed = value; }
		}

		protected override void CreateChildControls() 
		{
			// Initialize the controls
			btnCreate = new Button();
			hiddenValue = new HtmlInputHidden();
			// These IDs are referenced by the client script as ClientID + "_" + ID, so renaming
			// them here changes the script too; it assumes the naming container joins IDs with
			// "_".
			hiddenValue.ID = "ReturnValue";
			hiddenResourceTypeGuidToCreate = new HtmlInputHidden();
			hiddenResourceTypeGuidToCreate.ID = "ResourceTypeGuidToCreate";

			// Set the text
			btnCreate.Text = Text;
			// Returning false from the client handler cancels the postback, so Click fires only
			// when the dialog returned a value and it was stored in the hidden field.
			btnCreate.Attributes["OnClick"] = string.Format("javascript:return CreateResourceButton_LaunchEditCreateResource('{0}');", ClientID);
			btnCreate.Click += new EventHandler(this.btnCreate_Click);

			// Add the controls
			Controls.Add(this.hiddenValue);
			Controls.Add(this.hiddenResourceTypeGuidToCreate);
			Controls.Add(btnCreate);
		}
		
		protected override void OnPreRender(EventArgs e)
		{
			// Add the client script block
			if(!Page.IsClientScriptBlockRegistered("CreateNewResourceItem"))
			{
                // No id's are referenced as x.y.z because it causes problems with top level frames
                // in Firefox prior to 2.0.  There are some funky issues regarding eval and document.getElementById.

			    string	script = 
			        "\r\n<script>\r\n"+
			        "<!--\r\n" +
			        "function CreateResourceButton_LaunchEditCreateResource(buttonClientId) {{\r\n" +
			        "\t//debugger;\r\n" +
			        "\tvar objResourceTypeGuidToCreate = document.getElementById(buttonClientId+\"_{0}\");\r\n" +
			        "\tif(objResourceTypeGuidToCreate.isDisabled) return false;\r\n" +
			        "\tvar URL = \"/Brareza/AssetContractCommon/Manager/EditCreateResource.aspx?0=0&ResourceTypeGuid=\"+objResourceTypeGuidToCreate.value+\"&defaultsItem=8a163ec6-5c54-42f8-93b6-40a5a638c9ed\";\r\n" +
			        "\tvar base_opt = \"status: no; help: no; center: yes; resizable: yes; scroll: on;\";\r\n" +
			        "\tbase_opt = base_opt + \" dialogWidth:700px; dialogHeight:700px;\";\r\n" +
			        "\r\n" +
			        "\tvar strReturn = window.showModalDialog (URL,\"<Items singleSelect='true' />\", base_opt);\r\n" +
			        "\tif(strReturn != null && strReturn.length>0)\t{{\r\n" +
			        "\t\tvar obj = document.getElementById(buttonClientId+\"_{1}\");\r\n" +
			        "\t\tif ( obj != null) {{\r\n" +
			        "\t\t\tobj.value = strReturn;\r\n" +
			        "\t\t\treturn true;\r\n" +
			        "\t\t}}\r\n" +
			        "\t}}\r\n" +
			        "\treturn false;\r\n" +
			        "}}\r\n" +
			        "\r\n" +
			        "function CreateResourceButton_SetResourceTypeToCreate(buttonClientId, resourceTypeGuidToCreate) {{\r\n" +
			        "\t//debugger;\r\n" +
			        "\tvar objResourceTypeGuidToCreate = document.getElementById(buttonClientId+\"_{0}\");\r\n" +
			        "\tif(objResourceTypeGuidToCreate != null)\r\n" +
			        "\t\tobjResourceTypeGuidToCreate.value = resourceTypeGuidToCreate;\r\n" +
			        "}}\r\n" +
			        "//-->\r\n" +
			        "</script>\r\n";

				// Registered once per page under a fixed key, so several buttons share one script
				// and pass their own ClientID to it.
				Page.RegisterClientScriptBlock("CreateNewResourceItem",
					String.Format(script, hiddenResourceTypeGuidToCreate.ID, hiddenValue.ID));
			}
			base.OnPreRender(e);
		}

		/// <summary>
		///		Raises the ItemCreated event.
		/// </summary>
		protected virtual void OnItemCreated(EventArgs e)
		{
			if (ItemCreated != null)
				ItemCreated (this, e);
		}

		private void btnCreate_Click(Object sender, EventArgs e)
		{
			OnItemCreated(EventArgs.Empty);
		}
	}
}
