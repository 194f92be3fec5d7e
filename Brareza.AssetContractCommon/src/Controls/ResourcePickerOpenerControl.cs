using System;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Brareza.NS.UI.Controls;

using System.Xml;
using Brareza.NS.Exceptions;
using Brareza.Common;
using Brareza.AssetContractCommon.Utilities;

namespace Brareza.AssetContractCommon.Controls
{
	/// <summary>
	/// Opens a modal resource picker in the browser and posts back to apply the chosen resources,
	/// raising Change2 only when the selection differs from before.
	/// </summary>
	public class ResourcePickerOpenerControl  : GenericItemPickerCtrl, IPostBackEventHandler, INamingContainer
	{
		/// <summary>
		/// Format arguments: {0} is the resource type list, {1} the lowercase "true"/"false"
		/// single-select flag, {2} the ClientID that prefixes the function name.
		/// </summary>
		private const string callingScriptTemplate = "{2}_OpenResourcePicker('{0}', {1})";

		/// <summary>
		/// The function name is prefixed with the ClientID so several pickers on one page each get
		/// their own function; the dialog result goes into the hidden field and then the postback
		/// script runs.
		/// </summary>
		private const string callingFunctionTemplate = @"
				<script language=""javascript"">
					//{0} hidden return value
					//{1} Postbackstring
					//{2} ClientID Name
					function {2}_OpenResourcePicker(resourceTypeList, singleSelect)
					{{
						var base_opt = ""status: no; help: no; center: yes; resizable: yes; scroll: off;"";
						base_opt = base_opt;
						var strReturn = window.showModalDialog (
							""/brareza/assetcontractcommon/dialogs/AssetResourcePickerDlg.aspx?resourcetype="" +
							resourceTypeList + ""&singleSelect="" + singleSelect, """", base_opt);				

						if(strReturn != null && strReturn.length >0)
						{{
							var obj = document.getElementById(""{0}"");
							if ( obj != null)
							{{
								obj.value = strReturn;
								{1};
							}}

						}}
						return true;
					}}
				</script>
			";

		private const string SINGLE_SELECT_VIEW_STATE = "ResourcePickerOpenerControl.SingleSelect";
		private const string PICKER_RESOURCE_TYPES_VIEW_STATE = "ResourcePickerOpenerControl.PickerResourceTypes";

		private string m_callingScript;
	    
		private string m_callingFunction;

		private HtmlInputHidden m_hiddenReturnValue2;
		private GuidCollection m_selected = new GuidCollection();
		private GuidCollectionUnique m_pickerResourceTypes = new GuidCollectionUnique();

		public GuidCollectionUnique PickerResourceTypes
		{
			get{ return m_pickerResourceTypes; }
			set{ m_pickerResourceTypes = value; }
		}
        
		private bool m_singleSelect;
		/// <summary>Allows or disallows multiple selection</summary>
		public bool SingleSelect
		{
			get{ return m_singleSelect;	}
			set{ m_singleSelect = value; }
		}

		/// <summary>
		/// Called when the Control loads
		/// </summary>
		/// <param name="e">Argument that lets us know the control is loading</param>
		protected override void OnLoad(EventArgs e)
		{
			EnsureChildControls();
			base.OnLoad(e);
		}

		/// <summary>Creates all of the child controls for this control</summary>
		protected override void CreateChildControls ()
		{
			base.CreateChildControls ();	

			// The hidden field carries the dialog's return value back to the server;
			// SetupBrowserFunctions needs its ClientID to build the script.
			m_hiddenReturnValue2 = new HtmlInputHidden();
			m_hiddenReturnValue2.ID = "ReturnValue2";
			Controls.Add(m_hiddenReturnValue2);

			// Set here so later EnsureChildControls calls do not build the controls a second time.
			ChildControlsCreated = true;
		}

		/// <summary>Event that is called on PreRender</summary>
		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			// The script is registered at PreRender so that the ClientIDs and the postback
			// reference are final.
			SetupBrowserFunctions();	
		}

		public string CallingScript
		{
            get{return m_callingScript;}
		}

		/// <summary>Performs the actual Postback if a Picker caused the Postback</summary>
		/// <param name="eventArgument">Arguments from this event</param>
		public void RaisePostBackEvent(string eventArgument)
		{
			// ReturnValue must be copied from the hidden field before PickerApplied reads it.
			PopulateReturnValue();
			// Apply the picker
			PickerApplied(this, null);
		}

		/// <summary>Event that is called when the Picker has successfully returned</summary>
		/// <param name="sender">The object that raised the event</param>
		/// <param name="e">Arguments from the event</param>
		private void PickerApplied(object sender, EventArgs e)
		{		
			try
			{
				bool bChanged = false;
				// An empty return value leaves the current selection and raises no event.
				if(ReturnValue != "")
				{
					XmlDocument xDoc = new XmlDocument();
					// With no resolver, the posted XML cannot pull in external entities or DTDs.
					xDoc.XmlResolver = null;
					xDoc.LoadXml(ReturnValue);

					GuidCollectionUnique guidCol = new GuidCollectionUnique();
					XmlNodeList resourceNodes = xDoc.SelectNodes("//Item");

					if(resourceNodes==null)
					{
						return;
					}

					foreach(XmlNode node in resourceNodes)
					{
						// Every Item element must have a guid attribute; if it is missing or
						// malformed, the exception is wrapped below as an BrireRenException.
						Guid tempGuid = new Guid(node.Attributes["guid"].Value);
						guidCol.Add(tempGuid);
					}
					// The comparison runs before SelectedItems is reassigned, so Change2 fires
					// only for a real change.
					if(!SelectedItems.SequenceEqual(guidCol))
					{
						bChanged = true;
					}
					SelectedItems = guidCol;
					if(bChanged)
					{
						OnChange2(sender, null);
					}
				}
			}

			catch (Exception ex)
			{
				throw new BrireRenException("Failed to apply the changes made from applying the dialog.", ex);
			}
		}

		protected void PopulateReturnValue()
		{
			string tempReturnvalue = m_hiddenReturnValue2.Value;
			ReturnValue = tempReturnvalue;
		}

		/// <summary>Raises the Change2 event when the selection has changed</summary>
		/// <param name="sender">The object that raised the event</param>
		/// <param name="e">Arguments from the event</param>
		protected void OnChange2(System.Object sender, EventArgs e) 
		{
			if(Change2 != null)
				Change2(sender, e);
		}

		// The event we declare that clients can subscribe to
		public event System.EventHandler Change2;

		protected override void LoadViewState(object savedState) 
		{
			// Run the base load behavior
			base.LoadViewState (savedState);
			// This key is the literal text "PICKER_RESOURCE_TYPES_VIEW_STATE", not the constant's
			// value, and SaveViewState must use the same text.
			m_pickerResourceTypes = (GuidCollectionUnique) ViewState["PICKER_RESOURCE_TYPES_VIEW_STATE"];
			// The unboxing cast requires SaveViewState to have stored the flag on the previous
			// request.
			m_singleSelect = (bool) ViewState[SINGLE_SELECT_VIEW_STATE];
		}

		protected override object SaveViewState()
		{
			ViewState["PICKER_RESOURCE_TYPES_VIEW_STATE"] = m_pickerResourceTypes;
			ViewState[SINGLE_SELECT_VIEW_STATE] = m_singleSelect;
			return base.SaveViewState ();	
		}

		public string GetFunctionCallScript()
		{
			// Builds the call that opens the picker for the configured resource types, e.g.
			// "ctl00_p_OpenResourcePicker('...', true)".
			m_callingScript = string.Format(callingScriptTemplate, GuidHelper.GetGuidCollectionString(PickerResourceTypes), SingleSelect.ToString().ToLower(), this.ClientID);
			return m_callingScript;
		}

		/// <summary>Sets up the browser functions (for opening the picker)</summary>
		private void SetupBrowserFunctions ()
		{
			EnsureChildControls ();

			// Create the callback script
			string callBack = Page.GetPostBackClientEvent(this, "");

			m_callingFunction = string.Format(callingFunctionTemplate, m_hiddenReturnValue2.ClientID, callBack, this.ClientID);
				
			// Register the client scripts
			string	scriptId = ClientID + "_OpenResourcePicker";
			// The key includes the ClientID, so each control instance registers its function once.
			if (!Page.IsClientScriptBlockRegistered(scriptId))
			{
				Page.RegisterClientScriptBlock(scriptId, m_callingFunction);
			}
		}
	}
}
