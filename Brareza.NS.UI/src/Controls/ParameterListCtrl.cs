using System;
using System.Collections;
using System.Collections.Specialized;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Reflection;
using Brareza.NS;
using Brareza.NS.UI.Controls.ParamControls;
using Brareza.Resource;
using Brareza.NS.StandardItems.Query;
using Parameter = Brareza.NS.StandardItems.Query.Parameter;

namespace Brareza.NS.UI.Controls
{
    /// <summary>
    /// This class will be removed or made internal to the platform.
    /// </summary>
    [Obsolete("This class will be removed or made internal to the platform.")]
	public class ParameterListCtrl : WebControl, INamingContainer
	{
		private System.Guid m_baseGuid = System.Guid.Empty;
		/// <summary>
		/// The collection of type names for the presentation controls
		/// </summary>
        StringCollection parameterCtrlTypes = null;
		/// <summary>
		/// The assembly of the presentation controls
		/// </summary>
        StringCollection parameterCtrlAssemblies = null;
		private ParameterArray dataSource = null; //The collection of parameters for which UI to build

		/// <summary>
		/// Panel for the rows of Parameters
		/// </summary>
		private Panel rowPanel = null;

		//Controls to use...
		ArrayList parameterControls;

        /// <summary>
        /// If the control should be hidden if one of its parameters has a value already (filled)
        /// </summary>
        public bool HideFilled
        {
            get
            {
                return hideFilled;
            }
            set
            {
                hideFilled = value;
            }
        }
        private bool hideFilled;

        /// <summary>
        /// If the control should be hidden if one of its parameters is contained in the querystring.
        /// </summary>
        public bool HideContainedInQuerystring
        {
            get
            {
                return hideContainedInQuerystring;
            }
            set
            {
                hideContainedInQuerystring = value;
            }
        }
        private bool hideContainedInQuerystring;
        /// <summary>
		/// Obtains and loads the names of the parameter Ctrls
		/// </summary>
		private void FillParameterCtrlTypesAndAssemblies()
		{
			parameterCtrlTypes = new StringCollection();
			parameterCtrlAssemblies = new StringCollection();
			foreach(Parameter p in dataSource)
			{
				parameterCtrlTypes.Add(p.PresentationControl);
				parameterCtrlAssemblies.Add(p.PresentationControlAssembly);
			}
		}

        /// <summary>
        /// The base guid to use to name elements within the page.
        /// </summary>
        public virtual System.Guid BaseGuid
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

        [Obsolete]
        public virtual string BaseName
        {
            get
            {
                return m_baseGuid.ToString();
            }
            set
            {
                m_baseGuid = new Guid( value );
            }
        }

		/// <summary>
		/// Builds one control per stored type name, in order. Control i serves dataSource[i] and
		/// gets the ID "param"+i, so child IDs stay the same across postbacks only while the type
		/// list keeps its order.
		/// </summary>
		private void CreateParameterRows()
		{
			//clear
			rowPanel.Controls.Clear();

			parameterControls = new ArrayList();
			//need a table to hold these things together
			Literal startTable = new Literal();
			rowPanel.Controls.Add(startTable);
			startTable.Text = "<table>";;
			//add the rows
			if(parameterCtrlTypes!= null)
			{
				for(int i = 0; i < parameterCtrlTypes.Count; i ++)
				{
					Type pptype = null;
                    
					try
					{ 
						// A type name without an assembly qualifier is only found in the calling
						// assembly or mscorlib. A TypeLoadException is swallowed so the
						// named-assembly lookup below still runs.
						pptype = Type.GetType(parameterCtrlTypes[i]);
					}
					catch (TypeLoadException){}
				
					if(pptype == null) //try to find the assembly...
					{
						Assembly asm = Assembly.LoadWithPartialName(parameterCtrlAssemblies[i]);
						if(asm == null)
							throw new Brareza.NS.Exceptions.BrireRenException(string.Format("Unable to load presentation control assembly\"{0}\".", parameterCtrlAssemblies[i]));
						
						// With throwOnError true, a type missing from the loaded assembly throws
						// here instead of returning null. The match ignores case.
						pptype = asm.GetType(parameterCtrlTypes[i],true,true); //Load with reflection if we can.  Nothing else to do.
					}

					if(pptype == null)
						throw new Brareza.NS.Exceptions.BrireRenException(string.Format("Unable to load presentation control \"{0}\".", parameterCtrlTypes[i]));
				
					// The loaded type must implement IParameterCtrl and derive from WebControl, or
					// one of the two casts throws InvalidCastException.
					IParameterCtrl ppctrl = (IParameterCtrl)Activator.CreateInstance(pptype);
					(ppctrl).IsInTable = true;
					WebControl wpcntrl = (WebControl)ppctrl;
					
					wpcntrl.ID = "param"+i.ToString();
					// keycheck is defined in the closing literal below. Pressing Enter in a
					// parameter field clicks the element with id updateButton and stops the key
					// event from bubbling.
					wpcntrl.Attributes.Add("onkeypress","javascript:return keycheck(this);");
					rowPanel.Controls.Add(wpcntrl);
					parameterControls.Add(ppctrl);
				}
                
			}
			//close the table
			Literal endTable = new Literal();
			rowPanel.Controls.Add(endTable);
			endTable.Text = "</table>"+
				"<script language='javascript' type='text/javascript'>" +
				"function keycheck(el){" +
				"if (event.keyCode==13) { " +
				"event.cancelBubble=true;" +
				"document.all.updateButton.click();" +
				"return false;} " +
				"}" +
				"</script>";
		}

		private IParameterCtrl GetParameterCtrl(int index)
		{
            return (IParameterCtrl)(parameterControls[index]);    
		}

		/// <summary>
		/// Only promptable parameters are checked. If there are none, or the array is empty, this
		/// returns true.
		/// </summary>
		public bool AllParametersInQuerystring()
		{
            if (dataSource == null)
            {
                throw new Brareza.NS.Exceptions.BrireRenInvalidOperationException("Datasource needs to be set " +
                    "before this method can be called.");
            }

			foreach(Parameter p in dataSource)
			{
				if(p is PromptableParameter)
				{
					if(!IsParameterInQuerystring(p))
					{
						return false;
					}
				}				
			}
            return true;
		}

		private bool IsParameterInQuerystring(Parameter p)
		{
			HttpRequest req = HttpContext.Current.Request;
			
            // A parameter counts as given if either its bare name or its name with
            // Parameter.QueryGlobalPrefix appears in the querystring.
            return (req.QueryString[p.Name] != null || req.QueryString[Parameter.QueryGlobalPrefix + p.Name] != null);
		}

		/// <summary>
		/// Needs Page to be set, because HTTP variable parameters read its server variables.
		/// Parameters are pushed to existing controls only when the counts match; otherwise they
		/// are assigned during data binding.
		/// </summary>
		public ParameterArray DataSource
		{
			set
			{
				dataSource = value;
				for(int i = 0; i < dataSource.Count; i++)
				{
					if(dataSource[i] is HTTPVariableParameter)
					{
						HTTPVariableParameter httpParam = (HTTPVariableParameter)dataSource[i];
						httpParam.SetServerVariables(this.Page.Request.ServerVariables);
					}
				}

				if(parameterCtrlTypes!=null && dataSource.Count == parameterCtrlTypes.Count)
				{
					for(int i = 0; i< dataSource.Count;i++)
					{
						GetParameterCtrl(i).DataSource = dataSource[i];
					}
				}
			}
		}

		/// <summary>
		/// Parameters are matched to controls by index. An array longer than the control list
		/// throws ArgumentOutOfRangeException.
		/// </summary>
		public void DataUpdate(ParameterArray paramArray)
		{
			this.EnsureChildControls();
			for(int i = 0; i < paramArray.Count;i++)
			{
				IParameterCtrl parmCtrl = GetParameterCtrl(i);
				parmCtrl.DataUpdate(paramArray[i]);
			}
		}

		protected override void OnDataBinding(EventArgs e)
		{
			// Check Error Conditions
			if(dataSource == null)
			{
				Label l = new Label();
				l.Text += "error: Data Bound to null value.";
				this.Controls.Add(l);
				return;
			}

			// The type lists must be refilled before the rows are rebuilt, so the new controls
			// match the new data source.
			FillParameterCtrlTypesAndAssemblies();
            // We need to call CreateChildControls again because the data source was changed.
            // The CreateChildControls method handles this issue.
            CreateChildControls();

            // Everything starts hidden. Only Prompt below can show a control, and each later rule
            // can only hide it.
            foreach (WebControl ctl in parameterControls)
            {
                ctl.Visible = false;
            }

            for (int i = 0; i < parameterControls.Count; i++)
            {
                Parameter p = dataSource[i];
                IParameterCtrl parameterCtrl = GetParameterCtrl(i);
                WebControl wpcntrl = (WebControl)parameterCtrl;
                parameterCtrl.DataSource = dataSource[i];
                parameterCtrl.BaseGuid = BaseGuid;
                try
                {
                    wpcntrl.DataBind();
                }
                catch (BrireRenNullQueryException)
                {
                    //Some of the FilterParameters will throw an exceptions when DataBound due to 
                    //there being no FilterCollection.  There is nothing wrong with this, but 
                    //we need to catch it.
                }
                
                if (p is IPromptableParameter)
                {
                    wpcntrl.Visible = ((IPromptableParameter)p).Prompt;
                }
                else
                {
                    wpcntrl.Visible = false;
                }
                if (hideFilled && p.IsFilled)
                {
                    wpcntrl.Visible = false;
                }
                if (hideContainedInQuerystring && IsParameterInQuerystring(p))
                {
                    wpcntrl.Visible = false;
                }

                // Const and filter parameters are always hidden, whatever their Prompt value.
                if(p is ConstParameter)
                    wpcntrl.Visible = false;
                if(p is FilterParameter)
                    wpcntrl.Visible = false;
            }

			base.OnDataBinding (e);
		}

		/// <summary>
		/// The state layout is [types, assemblies, base state]. The types must be restored before
		/// EnsureChildControls so the child controls exist when the base state is loaded into them.
		/// </summary>
		protected override void LoadViewState(object savedState)
		{
			if(savedState != null)
			{
				object[] state = (object[])savedState;
				parameterCtrlTypes = (StringCollection)state[0];
				parameterCtrlAssemblies = (StringCollection)state[1];
				this.EnsureChildControls();
				base.LoadViewState(state[2]);
			}
		}

		/// <summary>
		/// The slot order must match LoadViewState.
		/// </summary>
		protected override object SaveViewState()
		{
			object[] SavedState = new object[3];
			SavedState[0] = parameterCtrlTypes;
			SavedState[1] = parameterCtrlAssemblies;
			SavedState[2] = base.SaveViewState();
			return SavedState;
		}

		protected override void CreateChildControls()
		{
			// The panel is created once, but its rows are cleared and rebuilt on every call.
			if(rowPanel == null)
			{
				rowPanel = new Panel();
				this.Controls.Add(rowPanel);
			}
			
			CreateParameterRows();
			this.ChildControlsCreated = true;
		}
	}
}
