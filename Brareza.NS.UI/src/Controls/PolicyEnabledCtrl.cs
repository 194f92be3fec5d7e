/*
 * Renders a checkbox and a label inside a div, showing and editing whether a policy item is
 * enabled. Assigning Policy records the item's guid and enabled flag and, for created securable
 * items, whether the user may toggle it. The guid, the CSS classes, the change script and that
 * permission are kept in view state across postbacks. The checkbox value travels in a hidden field
 * registered in OnLoad, and LoadViewState reads it back from the posted form into PolicyEnabled.
 * Set or the Policy getter then applies that flag to the item identified by the stored guid.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Runtime.InteropServices;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.Utilities;
using Brareza.NS.Security;
using Brareza.Common;
using System.Reflection;

namespace Brareza.NS.UI.Controls
{
	[Guid("640d80cb-d45e-4fdd-93b3-2973ae6c89d8")]
	[ToolboxData("<{0}:PolicyEnabledCtrl runat=\"server\" />")]
	public class PolicyEnabledCtrl : WebControl
	{
		private string disabledCssClass;
		private string enabledCssClass;
		private Guid itemGuid ;
		private string onChange ;
		private bool policyEnabled ;
		private bool m_bCanEnable;
		[NonSerialized]
		private BrarezaResourceManager m_resMgr;

		/// <summary>
		/// Created on first use while holding a lock on the control. The resource set is keyed on
		/// PolicyEnabledCtrl, the type that declares this property.
		/// </summary>
		private BrarezaResourceManager ResMgr
		{
			get
			{
				// if instance is null, create it for the first time
				lock(this)
				{
					if (m_resMgr == null)
						m_resMgr = new BrarezaResourceManager(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType);
					return m_resMgr;
				}
			}
		}
		
		public PolicyEnabledCtrl()
		{
			disabledCssClass = "frameEnabledFalse";
			enabledCssClass = "frameEnabledTrue";
			itemGuid = System.Guid.Empty;
			onChange = "";
			policyEnabled = false;
			m_bCanEnable = true;
		}

		#region Public Methods

		[DefaultValue("frameEnabledFalse")]
		[Bindable(false)]
		[Category]
		[Description("The CSS Class to display the frame with when the policy is disabled")]
		[Browsable(true)]
		public string DisabledCssClass
		{
			get { return this.disabledCssClass; }
			set { this.disabledCssClass = value; }
		}
		
		[DefaultValue("frameEnabledTrue")]
		[Bindable(false)]
		[Category]
		[Description("The CSS Class to display the frame with when the policy is enabled")]
		[Browsable(true)]
		public string EnabledCssClass
		{
			get { return this.enabledCssClass; }
			set { this.enabledCssClass = value; }
		}
		
		[Category("Data")]
		[DefaultValue("wibble")]
		[Description("Client-side code to run when the user checks/unchecks the check box")]
		[Browsable(true)]
		public string OnChange
		{
			get { return this.onChange; }
			set { this.onChange = value; }
		}
		
		/// <summary>
		/// Writes the current flag onto the given item, but only after checking that it is the same
		/// item whose guid the Policy setter stored. For securable items, the write and
		/// policy-enable permission demands are both made before Enabled is assigned.
		/// </summary>
		public void Set(IItemActive itemActive)
		{
			IItem item = (IItem)itemActive;
			if (!item.Guid.Equals(itemGuid))
			{
				throw new BrireRenException("Item provided is not the same item that is being edited");
			}
			
			IItemSecurable securable = itemActive as IItemSecurable;
			if (securable != null)
			{
				securable.DemandPermission(SecurityPermissionConstant.Write, ItemAttributes.Normal);
				securable.DemandPermission(SecurityPermissionConstant.PolicyEnable);
			}
			itemActive.Enabled = policyEnabled;
		}
		
		[Browsable(false)]
		[Bindable(false)]
		public IItemActive Policy
		{
			// Loads the item by the stored guid on every read. When the item is not securable, or
			// the user holds the policy-enable permission, its Enabled is set to the current flag;
			// otherwise the item is returned unchanged.
			get
			{
				IItem item = Item.GetItem(itemGuid);
				
				IItemSecurable securable = item as IItemSecurable;
				if ( securable == null || securable.CheckPermission(SecurityPermissionConstant.PolicyEnable) )
				{
					try
					{
						((IItemActive)item).Enabled = policyEnabled;
					}
					catch (Exception e)
					{
						throw new BrireRenException("Item does not support the IItemActive interface", e);
					}
				}
				
				return (IItemActive)item;
			}
			set 
			{
				// Starts from true each time, so an item that is not created or not securable
				// always leaves the checkbox editable.
				m_bCanEnable = true;

				Guid policyID;
				bool isCreated;
				try
				{
					policyID = ((IItem)value).Guid;
					isCreated = ((IItem)value).IsCreated;					
				}
				catch (Exception e)
				{
					throw new BrireRenException("Item does not support the IItem interface", e);
				}

				// Only created items are checked: read permission is demanded, and the
				// policy-enable check then decides whether the checkbox is disabled.
				if ( isCreated )  // If Created then we can do a few more tests
				{
					IItemSecurable securable = value as IItemSecurable;
					if (securable != null)
					{
						securable.DemandPermission(SecurityPermissionConstant.Read);
						m_bCanEnable = securable.CheckPermission(SecurityPermissionConstant.PolicyEnable);
					}
				}

				// The flag and guid are stored last, so a failed cast above leaves the previous
				// values in place.
				policyEnabled = value.Enabled ;
				itemGuid = policyID;
			}
		}
		
		[Bindable(false)]
		[Browsable(true)]
		[Description("Is the policy enabled?")]
		public bool PolicyEnabled
		{
			get { return this.policyEnabled; }
			set { this.policyEnabled = value; }
		}
		
		#endregion
		
		#region Protected Methods
		
		/// <summary>
		/// Slot order must match SaveViewState: 0 base, 1 disabled class, 2 enabled class, 3 change
		/// script, 4 item guid, 5 can-enable. PolicyEnabled comes instead from the hidden field
		/// posted as "0" or "1", and a missing field converts to 0, meaning false.
		/// </summary>
		protected override void LoadViewState(object savedState)
		{
			object[] state = (object[])savedState;
			base.LoadViewState(state[0]);

			this.disabledCssClass = (string)state[1];
			this.enabledCssClass = (string)state[2];
			this.onChange = (string)state[3];
			this.itemGuid = (Guid)state[4];
			this.m_bCanEnable = (bool)state[5];
			this.policyEnabled = Convert.ToBoolean(Convert.ToInt32(this.Page.Request.Form[CheckBoxValueClientId]));
		}
		
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			
			// The hidden field is named ClientID plus "_value" and holds 1 or 0, giving
			// LoadViewState a value to read on the next post.
			this.Page.ClientScript.RegisterHiddenField(CheckBoxValueClientId, Convert.ToInt32(this.policyEnabled).ToString());		
		}
		
		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			// Keyed by the full type name, so the click script from the "ScriptBlock_nonlocalized"
			// resource is emitted only once per page, however many of these controls it holds.
			this.Page.ClientScript.RegisterClientScriptBlock(typeof(PolicyEnabledCtrl), this.GetType().FullName, this.ResMgr.GetString("ScriptBlock_nonlocalized"));
		}

		protected override void Render(HtmlTextWriter writer)
		{
			writer.WriteLine("<!-- Start of PolicyEnabledCtrl -->");
			writer.WriteLine();

			// point to the class
			writer.AddAttribute(HtmlTextWriterAttribute.Class, this.PolicyEnabled ? this.EnabledCssClass : this.DisabledCssClass);
			writer.AddAttribute(HtmlTextWriterAttribute.Id, this.ClientID);
			writer.AddAttribute(HtmlTextWriterAttribute.Name, this.ID);
			writer.RenderBeginTag(HtmlTextWriterTag.Div);

			// add checkbox
			writer.AddAttribute(HtmlTextWriterAttribute.Type, "checkbox");
			// These attributes apply to the input tag opened below, because HtmlTextWriter
			// collects added attributes until the next RenderBeginTag.
			if (this.policyEnabled)
			{
				writer.AddAttribute(HtmlTextWriterAttribute.Checked, "");
			}
			writer.AddAttribute(HtmlTextWriterAttribute.Width, "100%");
			writer.AddAttribute(HtmlTextWriterAttribute.Id, this.CheckBoxClientId);
			// The checkbox is disabled when the Policy setter found the user lacks the
			// policy-enable permission.
			if (!this.m_bCanEnable)
			{
				writer.AddAttribute(HtmlTextWriterAttribute.Disabled, "");
			}
			if (this.onChange.Length > 0)
			{
				writer.AddAttribute(HtmlTextWriterAttribute.Onchange, this.onChange);
			}
			// The click handler receives the div's ClientID; the checkbox id is that ClientID plus
			// "_checkbox".
			writer.AddAttribute(HtmlTextWriterAttribute.Onclick, string.Format("javascript:PolicyEnabledCtrl_OnClick(\"{0}\")", this.ClientID));
			writer.RenderBeginTag(HtmlTextWriterTag.Input);
			writer.RenderEndTag();
			writer.WriteLine();

			// add the label
			string labelText = (this.PolicyEnabled ? this.ResMgr.GetString("Enabled") : this.ResMgr.GetString("Disabled"));
			// The label text and its access key both come from the localized Enabled or Disabled
			// string, chosen from the flag at render time.
			writer.AddAttribute(HtmlTextWriterAttribute.For, this.CheckBoxClientId);
			writer.AddAttribute(HtmlTextWriterAttribute.Accesskey, Brareza.Common.UIUtilities.GetAccessKey(labelText));
			writer.RenderBeginTag(HtmlTextWriterTag.Label);
			writer.Write(labelText);
			writer.RenderEndTag();
			writer.WriteLine();
			writer.RenderEndTag();
			writer.WriteLine();
			writer.WriteLine("<!-- End of PolicyEnabledCtrl -->");
		}

		/// <summary>
		/// Six slots, in the order LoadViewState reads them. PolicyEnabled is left out because it
		/// is rebuilt from the posted hidden field.
		/// </summary>
		protected override object SaveViewState()
		{
			object[] state = new object[6];
			state[0] = base.SaveViewState();
			state[1] = disabledCssClass;
			state[2] = enabledCssClass;
			state[3] = onChange;
			state[4] = itemGuid;
			state[5] = m_bCanEnable;

			return state;
		}
		
		#endregion	
		
		#region Private Methods
		/// <summary>
		/// Both ids derive from ClientID; for example, "ctl00_pe" gives "ctl00_pe_checkbox" here
		/// and "ctl00_pe_value" below.
		/// </summary>
		private string CheckBoxClientId
		{
			get { return this.ClientID + "_checkbox"; }
		}
		
		private string CheckBoxValueClientId
		{
			get { return this.ClientID + "_value"; }
		}

		#endregion
	}
}
