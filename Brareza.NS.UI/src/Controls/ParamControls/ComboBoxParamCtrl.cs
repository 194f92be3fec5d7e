/*
 * Edits one combo-box query parameter. A text box holds the value and an auto-postback drop-down
 * offers choices that are copied into it. CreateChildControls builds a hidden name label, the
 * prompt, the text box and the list; IsInTable wraps them in table-row markup. The DataSource
 * setter must run before DataBind, because DataBind reads the stored parameter to fill the name,
 * prompt, value and list items. OnPreRender selects the item that matches the text, or inserts the
 * text as a new item. DataUpdate writes the text back into a parameter with the same name and
 * reports invalid values to the page's error control.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;

using Brareza.NS.Utilities;

namespace Brareza.NS.UI.Controls.ParamControls
{
	[Guid("2c033a46-34eb-4dc2-a982-ee2675cebfb8"), Obsolete("This class will be removed or made internal.")]
	public class ComboBoxParamCtrl : WebControl, IParameterCtrl, INamingContainer
	{
	    /// <summary>
	    /// This text box holds the parameter value. The drop-down only feeds it, and DataUpdate
	    /// reads from it.
	    /// </summary>
	    private TextBox Value;
		private Label Name;
		private Label Prompt;
		private DropDownList dropDownList;
	    
		private Brareza.NS.StandardItems.Query.ComboBoxParameter m_dataSource;

		private bool isInTable;

		public bool IsInTable
		{
			get
			{
				return isInTable;
			}
			set
			{
				isInTable = value;
			}
		}
		public ComboBoxParamCtrl()
		{
		}
		
		/// <summary>
		/// isInTable has to be set before the child controls are built, because it decides which
		/// markup the literals emit.
		/// </summary>
		public ComboBoxParamCtrl(bool IsInTable)
		{
			isInTable = IsInTable;
		}
		
        protected override void CreateChildControls()
		{
			// Clearing first stops a rebuild from adding the children a second time.
			this.Controls.Clear();

			//Hidden name control.
			Name = new Label();
            Name.ID = "name";
            Name.Visible = false;
			Name.Text = "Hidden Name";
			this.Controls.Add(Name);

			Literal tmp1 = new Literal();
			this.Controls.Add(tmp1);
			// In table mode the prompt goes in the first cell, and the text box and list share the
			// second cell. Otherwise a non-breaking space separates them.
			tmp1.Text = this.isInTable?"<tr><td nowrap>":"";

			//Prompt control.
			Prompt = new Label();
            Prompt.ID = "prompt";
			Prompt.Text = "Prompt";
			Prompt.CssClass = "txtFldLabel";
			this.Controls.Add(Prompt);

			//Value Control
			Literal tmp2 = new Literal();
			this.Controls.Add(tmp2);
			tmp2.Text = (this.isInTable ? "</td><td nowrap>":"&nbsp;");

			Value = new Brareza.Common.UI.Controls.FilteredTextBox();
            Value.ID = "value";
            Value.Text = "Value";
		    this.Controls.Add(Value);

			dropDownList = new DropDownList();
			dropDownList.ID = "ddl";
			// AutoPostBack sends a selection change to the server, where the handler copies it
			// into the text box.
			this.dropDownList.AutoPostBack = true;
			this.Controls.Add(dropDownList);

			Literal tmp4 = new Literal();
			this.Controls.Add(tmp4);
			tmp4.Text = ( this.isInTable ? "</td></tr>":"");

			// Fixed percentage widths apply only outside table mode.
			if (!this.isInTable)
			{
				Name.Width = Unit.Percentage(20);
				Prompt.Width = Unit.Percentage(20);
				Value.Width = Unit.Percentage(20);
			}
            this.ChildControlsCreated = true;
            this.dropDownList.SelectedIndexChanged += new System.EventHandler(DropDownList_SelectedIndexChanged);
		}

        private void DropDownList_SelectedIndexChanged(Object o, EventArgs e)
        {
            this.EnsureChildControls();
            // The chosen item's value replaces whatever was typed in the text box.
            this.Value.Text = this.dropDownList.SelectedItem.Value;  
        }

		private System.Guid m_baseGuid;
		public System.Guid BaseGuid
		{
			get
			{
				return m_baseGuid;
			}
			set
			{
				m_baseGuid = value;
			}
		}

		/// <summary>
		/// BaseName is the string form of BaseGuid. The setter throws if the text is not a valid
		/// Guid.
		/// </summary>
		[Obsolete()]
		public string BaseName
		{
			get
			{
				return m_baseGuid.ToString();
			}
			set
			{
				m_baseGuid = new Guid(value);
			}
		}

		public Brareza.NS.StandardItems.Query.Parameter DataSource
		{
			set
			{
				EnsureChildControls();
			
				// A null value also fails this type check, so it throws too.
				if( !( value is Brareza.NS.StandardItems.Query.ComboBoxParameter ) )
					throw new Brareza.NS.Exceptions.BrireRenException("ComboBoxParameter control can only be bound to a ComboBoxParameter");

				m_dataSource = (Brareza.NS.StandardItems.Query.ComboBoxParameter) value;
				this.Prompt.Text = BaseParameterCtrl.GetLocalisedPrompt(BaseGuid, m_dataSource.PromptValue);
			}

		}

		public override void DataBind()
		{
			EnsureChildControls();
			// m_dataSource is null unless DataSource was set first.
			this.Name.Text = m_dataSource.Name;
            this.Prompt.Text = BaseParameterCtrl.GetLocalisedPrompt(this.BaseGuid, m_dataSource.PromptValue);
			this.Value.Text = ((Brareza.NS.StandardItems.Query.Parameter) m_dataSource).Value;

			System.Collections.Specialized.NameValueCollection contents = ((Brareza.NS.StandardItems.Query.DropdownParameter) m_dataSource).Contents;

			this.dropDownList.Items.Clear();
			// A failed parameter query is only logged. Items added before the failure stay in the
			// list, and an empty list falls through to the no-results handling below.
			try
			{
				foreach( string key in contents )
				{
					// The display text is looked up from the key. The item value is the key's
					// value in Contents.
					string dispVal = BaseParameterCtrl.GetLocalisedValue( BaseGuid, BaseParameterCtrl.ListItemPrefix, key);

					this.dropDownList.Items.Add( new ListItem( dispVal, contents[key]));
				}
			}
			catch(Brareza.NS.StandardItems.Query.BrireRenParametersQueryFailed e)
			{
				Logging.EventLog.ReportInfo(string.Format("Parameter query for parameter '{0}' failed with exception: {1}", ((Brareza.NS.StandardItems.Query.Parameter) m_dataSource).Name, e.InnerException.ToString()));
			}
			//Notify the ErrorPage and disable dropdown list if no contents were returned

			if (this.dropDownList.Items.Count == 0)
			{
				// With no items, a status message naming the prompt goes to the page's error
				// control, and the list is disabled with a placeholder item. The page must
				// implement IErrorPage or the cast throws.
				BrarezaResourceManager rm = new BrarezaResourceManager(MethodBase.GetCurrentMethod().ReflectedType);
				string msg = rm.GetString("NoValuesInFilter") + " '" + ((Brareza.NS.StandardItems.Query.PromptableParameter)this.m_dataSource).PromptValue + "'";
				string blankmsg = rm.GetString("NoResults");
				((IErrorPage) this.Page).GetErrorControl().StatusMessages.Add(msg);
				this.dropDownList.Enabled = false;
				this.dropDownList.Items.Insert(0, blankmsg);
			}

			base.DataBind();
    	}

		protected override void OnPreRender(EventArgs e)
		{
			EnsureChildControls();

			bool matchedSelection = false;

			// The loop checks every item, so if several items share the value, the last one stays
			// selected.
			for(int i = 0; i < dropDownList.Items.Count; i++)
			{
				ListItem item = dropDownList.Items[i];
				if(item.Value == this.Value.Text)
				{
					matchedSelection = true;
					dropDownList.SelectedIndex = i;
				}
			}

			// Text that no item matches is inserted at the top and selected. For example, a value
			// "X" not in the list becomes item 0 with text and value "X".
			if(!matchedSelection)
			{
				dropDownList.Items.Insert(0,this.Value.Text);
				dropDownList.SelectedIndex = 0;
			}
		}

		public void DataUpdate(Brareza.NS.StandardItems.Query.Parameter outParam)
		{
			EnsureChildControls();

			// The name is checked before the type, so a parameter with the wrong name fails on the
			// name check first.
			if (this.Name.Text != outParam.Name)
			{
				throw new Brareza.NS.Exceptions.BrireRenException("Name of parameter to update does not match name on control.");
			}
			if( !(outParam is Brareza.NS.StandardItems.Query.ComboBoxParameter ) )
				throw new  Brareza.NS.Exceptions.BrireRenException("Can only update a ComboBoxParameter");

			// The value is stored even when it is invalid. The error message then lists the
			// parameter name and value type.
			outParam.Value = this.Value.Text;
			if (!outParam.IsValid)
			{
				string msgtmpl = ResMgr.GetString("FormattingError");
				string msg = String.Format(msgtmpl, outParam.Name, outParam.ValueType.ToString());
				((IErrorPage)this.Page).GetErrorControl().ErrorsMessages.Add(msg);
			}
		}

		private BrarezaResourceManager ResMgr
		{
			get
			{
				lock (this)
				{
					if (m_resMgr == null)
					{
						m_resMgr = (BrarezaResourceManager) BrarezaResourceManager.GetResourceManager();
					} 
				}
				return m_resMgr;
			}
		}

		[NonSerialized()] private BrarezaResourceManager m_resMgr;
	}
}
