/*
 * Wraps a single item picker child control, choosing its concrete type from ClassGuid and
 * forwarding its settings and selection. The six settings live in plain fields that are saved and
 * restored through control state, so they survive postbacks without view state. OnInit registers
 * for control state, ASP.NET restores that state before OnLoad, and OnLoad then copies the
 * settings onto the picker and hooks its SelectionChanged so the picker's event is re-raised from
 * this control. Members that touch the picker call EnsureChildControls first.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using Brareza.NS.Security;
using Brareza.NS.ItemManagement;
using Brareza.NS.Security.DataAccessLayer;
using Brareza.Common;
using Brareza.NS.Utilities;

using Brareza.AssetContractCommon.DataAccessLayer;
using Brareza.AssetContractCommon.Controls.Pickers;
using System.Runtime.InteropServices;

namespace Brareza.AssetContractCommon.Controls.Pickers
{
	/// <summary>
	/// Summary description for ItemPickerFactory.
	/// </summary>
	[Guid("3CC0B4A0-6A78-40D5-A50E-AB411BC170B1")]
	public class ItemPickerFactory : WebControl
	{
		/// <summary>
		/// Settings copied onto the picker in OnLoad; each one is also one slot of the
		/// control-state array.
		/// </summary>
		private Guid m_ClassGuid = Guid.Empty;
		private bool m_IncludeDerivedClasses = false;
		private bool m_ControlVisible = false;
		private bool m_SingleSelect = false;
		private bool m_ReadOnly = false;
		private string m_ClientSideOnChangeFunction = string.Empty;

		public bool IncludeDerivedClasses
		{
			get
			{
				return m_IncludeDerivedClasses;
			}
			set
			{
				m_IncludeDerivedClasses = value;
			}
		}

		public Guid ClassGuid
		{
			get
			{
				return m_ClassGuid;
			}
			set
			{
				m_ClassGuid = value;
			}
		}

		public bool ControlVisible
		{
			get
			{
				return m_ControlVisible;
			}
			set
			{
				m_ControlVisible = value;
			}
		}

		public bool SingleSelect
		{
			get
			{
				return m_SingleSelect;
			}
			set
			{
				m_SingleSelect = value;
			}
		}

		public bool ReadOnly
		{
			get
			{
				return m_ReadOnly;
			}
			set
			{
				m_ReadOnly = value;
			}
		}

		/// <summary>
		/// Reading or writing the selection may create the child picker, whose type is fixed by
		/// ClassGuid at that moment, so ClassGuid should already be set before the first access.
		/// </summary>
		public GuidCollection SelectedGuids
		{
			get 
			{ 
				EnsureChildControls();
				return m_ItemPicker.SelectedGuids;
			}
			set
			{
				EnsureChildControls();
				m_ItemPicker.SelectedGuids = value;
			}
		}

		public string ShowPickerFunction
		{
			get
			{
				EnsureChildControls();
				return m_ItemPicker.ShowPickerDialogFunction;
			}
		}

		public string ClientSideOnChangeFunction
		{
			get
			{
				return m_ClientSideOnChangeFunction;
			}
			set
			{
				m_ClientSideOnChangeFunction = value;
			}
		}

		/// <summary>
		/// Builds a postback call with this control's ClientID as the event target; for a ClientID
		/// of "ctl00_Picker" it yields "__doPostBack('ctl00_Picker', null);".
		/// </summary>
		public string PostBackReference
		{
			get
			{
				EnsureChildControls();
				return string.Format("__doPostBack('{0}', null);", ClientID);
			}
		}

		protected GenericItemPickerBase m_ItemPicker;

		public event EventHandler SelectionChanged;

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);

			// Without this registration ASP.NET would not call SaveControlState and
			// LoadControlState, and the settings would fall back to their defaults on postback.
			Page.RegisterRequiresControlState(this);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			EnsureChildControls();

			m_ItemPicker.ClassGuid = ClassGuid;
			m_ItemPicker.IncludeDerivedClasses = IncludeDerivedClasses;
			m_ItemPicker.ReadOnly = ReadOnly;
			m_ItemPicker.SingleSelect = SingleSelect;

			// The picker is a new instance on each request, so the handler is attached again on
			// each load.
			m_ItemPicker.SelectionChanged += new EventHandler(Picker_SelectionChanged);
			m_ItemPicker.ClientSideOnChangeFunction = ClientSideOnChangeFunction;

			// A picker that is not visible is still rendered, only hidden with a display:none
			// style.
			if(!ControlVisible)
			{
				m_ItemPicker.Style.Add("display", "none");
			}

			if(ReadOnly)
			{
				m_ItemPicker.Enabled = false;
			}
		}

		protected override void CreateChildControls()
		{
			base.CreateChildControls();

			// Two specific class GUIDs, compared in upper-case string form, get a FilterSelector;
			// every other class gets a GenericItemPicker, and both receive the same ID.
			switch(ClassGuid.ToString().ToUpper())
			{
				case "B8B666E1-FED3-4482-8D5A-0895658317B2":
				case "36F5962C-32CA-4959-9163-A5179EDA55AA":
				{
					m_ItemPicker = new FilterSelector();
					break;
				}
				default:
				{
					m_ItemPicker = new GenericItemPicker();
					break;
				}
			}

			m_ItemPicker.ID = "DCItemFKPicker";
			this.Controls.Add(m_ItemPicker);

			ChildControlsCreated = true;
		}

		protected override void LoadControlState(object savedState)
		{
			// Indices must match SaveControlState: 0 base state, 1 ClassGuid, 2
			// IncludeDerivedClasses, 3 ControlVisible, 4 SingleSelect, 5 ReadOnly, 6 the
			// client-side function name; a new setting needs the same slot in both methods.
			Object[] viewState = savedState as Object[];
			base.LoadControlState(viewState[0]);
			this.ClassGuid = (Guid)(viewState[1]);
			this.IncludeDerivedClasses = (bool)(viewState[2]);
			this.ControlVisible = (bool)(viewState[3]);
			this.SingleSelect = (bool)(viewState[4]);
			this.ReadOnly = (bool)(viewState[5]);
			this.ClientSideOnChangeFunction = viewState[6] as string;
		}

		protected override object SaveControlState()
		{
			Object[] viewState = new Object[7];
			viewState[0] = base.SaveControlState();
			viewState[1] = ClassGuid;
			viewState[2] = IncludeDerivedClasses;
			viewState[3] = ControlVisible;
			viewState[4] = SingleSelect;
			viewState[5] = ReadOnly;
			viewState[6] = ClientSideOnChangeFunction;

			return viewState;
		}

		/// <summary>
		/// Passes the picker, not this control, as sender; nothing happens when there are no
		/// subscribers.
		/// </summary>
		protected virtual void Picker_SelectionChanged(Object sender, EventArgs e)
		{
			if (SelectionChanged != null)
			{
				SelectionChanged(sender, e);
			}
		}
	}
}
