using System;
using System.Collections;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using Brareza.Common;
using Brareza.Resource;
using Brareza.NS.UI.Controls.SelectorWrappers;
using Brareza.NS;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.UI;
using Brareza.NS.Security;

using GuidCollection = Brareza.Common.GuidCollection;
using ListItem = System.Web.UI.WebControls.ListItem;
using TextBox = System.Web.UI.WebControls.TextBox;
using Brareza.NS.Scoping;

namespace Brareza.AssetContractCommon.Controls.ComboPicker
{
	/// <summary>
	/// Hosts the resource combo picker dialog in an iframe, with a drop down list to choose the resource type.
	/// </summary>
	[GuidAttribute("1BF2D906-8B6D-422A-BB59-25725F87A2C8")]
	public class ComboPickerWrapperCtrl : CompositeControl, IActivatable, ICustomSelectorPluginControl, ICustomSelectorPluginGridControl
	{
		#region CustomControl Members

		/// <summary>
		/// {0} is the resource type Guid and {1} is the SingleSelect flag, the inverse of
		/// AllowMultipleSelect.
		/// </summary>
		protected const string COMBOPICKERURL = "/Brareza/AssetContractCommon/dialogs/ComboPicker/dlgComboPickerResource.aspx?ResourceType={0}&SingleSelect={1}";
		protected HtmlGenericControl m_iframe = new HtmlGenericControl("iframe");
		protected Panel m_div = new Panel();

		protected DropDownList ddlResourceType = new DropDownList();

		private GuidCollection m_resourceTypeGuids = new GuidCollection();
		private Guid m_SelectedResourceTypeGuid = Guid.Empty;
		private bool allowMultipleSelect = false;

		/// <summary>
		/// Width for this control.  Only used on the outside div element!!!!
		/// </summary>
		public override Unit Width
		{
			get
			{
				// Width is read back from the outer div, not from the base control.
				return m_div.Width;
			}
			set
			{
				base.Width = value;
				m_div.Width = value;
			}
		}

		public GuidCollection ResourceTypeGuids
		{
			get
			{
				return m_resourceTypeGuids;
			}
			set
			{
				m_resourceTypeGuids = value;
			}
		}

		/// <summary>
		/// Resolution order: an explicit value, then none (Empty) when there are no types, the only
		/// type when there is one, and otherwise the drop-down selection or its first item.
		/// </summary>
		public Guid SelectedResourceTypeGuid
		{
			get
			{
				if (m_SelectedResourceTypeGuid != Guid.Empty)
				{
					return m_SelectedResourceTypeGuid;
				}
				else if (ResourceTypeGuids.Count == 0)
				{
					return Guid.Empty;
				}
				else if (ResourceTypeGuids.Count == 1)
				{
					return ResourceTypeGuids[0];
				}
				else
				{
					// The drop-down must exist before it is read; with two or more types it holds
					// at least one item once populated.
					this.EnsureChildControls();
					//default to the first on if one hasn't already been selected
					if (ddlResourceType.SelectedIndex != -1)
						return new Guid(ddlResourceType.SelectedValue);
					else
						return new Guid(ddlResourceType.Items[0].Value);
				}
			}
			set
			{
				m_SelectedResourceTypeGuid = value;
			}
		}

		#endregion CustomControl Members

		#region ASP.NET Page Life Cycle Methods

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);

			ddlResourceType.AutoPostBack = true;
			ddlResourceType.CausesValidation = true;
			ddlResourceType.SelectedIndexChanged += new EventHandler(ddlResourceType_SelectedIndexChanged);

			// Control state keeps the type list, selection mode and width even when view state is
			// disabled.
			this.Page.RegisterRequiresControlState(this);	//this forces OnSaveControlState and OnLoadControlState to fire every time!
		}

		protected override void OnLoad(EventArgs e)
		{
			this.EnsureChildControls();
			if (!Page.IsPostBack)
			{
				//populate the dropdownlist with only the types we want to support
				PopulateResourceTypeSelection();
				// base.OnLoad runs only on the first request and is skipped on postbacks.
				base.OnLoad(e);
			}
		}

		protected override void OnPreRender(EventArgs e)
		{
			if (Page.IsPostBack)
			{
				// On postback the list is rebuilt here, after the change event has set the
				// selected Guid, so the new selection is kept.
				PopulateResourceTypeSelection();
			}

			base.OnPreRender(e);

			// "SingleSelect" is the negation of AllowMultipleSelect.
			m_iframe.Attributes["src"] = String.Format(COMBOPICKERURL, SelectedResourceTypeGuid, AllowMultipleSelect ? "false" : "true");
		}

		protected override void Render(HtmlTextWriter writer)
		{
			base.Render(writer);

			string js = @"
<script language=""javascript"">
function GetComboPickerSelected()
{{
	var retVal = [];
	var comboIframe = document.getElementById('{0}');
	if(comboIframe == null) return retVal;
	
	return comboIframe.contentWindow.Return_Selected();
}}
</script>
";

			StringBuilder sb = new StringBuilder();
			// The iframe client ID is escaped before it goes into the script. The doubled braces
			// in the script text are String.Format escapes for literal braces.
			sb.AppendLine(String.Format(js, Escaping.Escape(m_iframe.ClientID, EscapeFor.JavaScript)));

			writer.Write(sb.ToString());
		}

		#endregion ASP.NET Page Life Cycle Methods

		# region CompositeControl Other Methods

		/// <summary>
		/// Creates and lays out the child controls in the space provided in the CSE.
		/// </summary>
		// This method overrides the CompositeControl.CreateChildControls method.
		protected override void CreateChildControls()
		{
			this.Attributes["style"] = "Display:inline;";

			ddlResourceType.ID = "ddlResourceType";
			this.Controls.Add(ddlResourceType);

			base.CreateChildControls();

			m_div.ID = "ComboPickerIframeDIV";
			m_div.Height = Unit.Percentage(100);
			m_div.Attributes["style"] = "Display:block;";

			m_iframe.ID = "ComboPickerIframe";
			m_iframe.Attributes["height"] = "100%";
			m_iframe.Attributes["width"] = "100%";
			m_iframe.Attributes["frameborder"] = "0";
			m_iframe.Attributes["scrolling"] = "no";

			m_div.Controls.Add(m_iframe);
			this.Controls.Add(m_div);

			ChildControlsCreated = true;
		}

		/// <summary>
		/// Saves state for this control to be restored during postback.
		/// </summary>
		/// <returns>Returns an object that contains changes made on the client that must be updated in the control state.</returns>
		// This method overrides the CompositeControl.SaveControlState method.
		protected override object SaveControlState()
		{
			// The slot order here must match LoadControlState.
			return new object[] { base.SaveControlState(), ResourceTypeGuids, AllowMultipleSelect, Width, m_SelectedResourceTypeGuid };
		}

		/// <summary>
		/// Restores state to this control after postback.
		/// </summary>
		/// <param name="savedState">An object that represents the saved state to be restored.</param>
		// This method overrides the CompositeControl.LoadControlState method.
		protected override void LoadControlState(object savedState)
		{
			object[] stateArray = (object[]) savedState;

			base.LoadControlState(stateArray[0]);
			ResourceTypeGuids = (GuidCollection) stateArray[1];
			AllowMultipleSelect = (bool) stateArray[2];
			Width = (Unit) stateArray[3];
			m_SelectedResourceTypeGuid = (Guid) stateArray[4];
		}

		/// <summary>
		/// Handles the SelectedIndexChanged event of the resource type drop down list.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void ddlResourceType_SelectedIndexChanged(object sender, EventArgs e)
		{
			SelectedResourceTypeGuid = new Guid(ddlResourceType.SelectedValue);
			if (selectedResourceTypeChanged != null)
			{
				selectedResourceTypeChanged(sender, e);
			}
		}

		/// <summary>
		/// Populates the resource selection drop down box.
		/// </summary>
		private void PopulateResourceTypeSelection()
		{
			// Clearing first avoids duplicates, since this runs on every request.
			ddlResourceType.Items.Clear();

			foreach (Guid guid in ResourceTypeGuids)
			{
				ListItem li = new ListItem(Item.GetName(guid), guid.ToString());
				ddlResourceType.Items.Add(li);
			}

			//select the appropriate one based on the selectedResourceType
			for (int i = 0; i < ddlResourceType.Items.Count; i++)
			{
				ListItem li = ddlResourceType.Items[i];
				// Matches only the explicitly set Guid; if nothing matches, the drop-down keeps
				// its default selection.
				if (li.Value == m_SelectedResourceTypeGuid.ToString())
				{
					ddlResourceType.SelectedIndex = i;
					break;
				}
			}
		}

		#endregion CompositeControl Methods

		#region IActivatable Members

		/// <summary>
		/// Called when control is instantiated to allow for serialized args from selector CSE
		/// </summary>
		/// <param name="stateString">	The state string passed to this plugin's activate act.  This string
		/// holds an object array where object[0] = Guid[] of resource types,
		/// object[1] = bool AllowMultipleSelect.</param>
		public void InitializeWithState(String stateString)
		{
			// The state must be a Base64-serialized object array holding a Guid[] and a bool, in
			// that order; any other shape raises BrireRenException.
			object[] argumentArray = null;
			try
			{
				argumentArray = (object[]) ActivationHelper.DeserializeStateDataFromBase64String(stateString);
			}
			catch (InvalidCastException e)
			{
				throw new BrireRenException(
					"Could not cast state data to an object array.", e);
			}
			try
			{
				// Entries beyond the first two are ignored.
				if (argumentArray.Length >= 2)
				{
					this.EnsureChildControls();
					ResourceTypeGuids = new GuidCollection();
					ResourceTypeGuids.AddRange((Guid[])argumentArray[0]);
					AllowMultipleSelect = (bool)argumentArray[1];
				}
				else
				{
					throw new BrireRenException("Did not find the expected number of arguments in the state string.");
				}
			}
			catch (InvalidCastException e)
			{
				throw new BrireRenException(
					"Unable to cast a state string value to its expected type.", e);
			}
		}



		#endregion

		#region ICustomSelectorPluginControl Members

		public string CustomSelectorControlOnAddButtonClick
		{
			get { return "GetComboPickerSelected"; }
		}

		public string CustomSelectorControlGetSelection
		{
			get { return "GetComboPickerSelected"; }
		}

		#endregion

		#region ICustomSelectorPluginGridControl Members

		public bool AllowMultipleSelect
		{
			get
			{
				return allowMultipleSelect;
			}
			set
			{
				allowMultipleSelect = value;
			}
		}
		private EventHandler selectedResourceTypeChanged;
		public event EventHandler SelectedResourceTypeChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				selectedResourceTypeChanged += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				selectedResourceTypeChanged -= value;
			}
		}
		#endregion

	}
}
