using System;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Specialized;
using System.Drawing;
using System.Globalization;
using System.Resources;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Runtime.InteropServices;
using Brareza.NS;
using Brareza.NS.StandardItems.Query;
using Brareza.NS.ContextManagement;
using Brareza.NS.Configuration;
using Brareza.NS.Utilities;
using Brareza.NS.Exceptions;
using Brareza.NS.Logging;
using Brareza.Common.UI.Controls;
using Parameter = Brareza.NS.StandardItems.Query.Parameter;


namespace Brareza.NS.UI.Controls.ParamControls
{
    #pragma warning disable 612	// Type or member is obsolete

	/// <summary>
	///		Summary description for ParameterCtrl.
	/// </summary>
	[ ObsoleteAttribute( "This class will be removed or made internal to the platform." ),
	 DefaultProperty( "Text" ),
	 ToolboxData( "<{0}:ParameterCtrl runat=server></{0}:ParameterCtrl>" ),
	 Guid( "097a9caa-7ca0-4548-adfd-82db8ccb059f" ) ]
	public class ParameterCtrl : WebControl, INamingContainer, IParameterCtrl
	{
		#region Instance variables
		private Guid m_baseGuid = Guid.Empty;

		private TextBox Value;
		private Label Name;
		private Label Prompt;
		private DropDownList dropDownList;
		private Parameter dataSource;
		private bool m_isInTable;

		// Do not serialize the resource manager.  ResMgr handles this on-demand.
		[ NonSerialized ]
		private BrarezaResourceManager m_resMgr;
		#endregion


		#region Constructor
		/// <summary>
		/// The parameterless constructor leaves IsInTable false, so the children render inline with
		/// fixed percentage widths instead of as a table row.
		/// </summary>
		public ParameterCtrl()
			: base()
		{}
		public ParameterCtrl( bool isInTable )
			: base()
		{
			m_isInTable = isInTable;
		}
		#endregion
		#region Overrides/Event handlers
		/// <SUMMARY>
		///		Builds the necessary child controls.
		/// </SUMMARY>
		protected override void CreateChildControls()
		{
			
			// clear old controls
			Controls.Clear();

			base.CreateChildControls();

			// Name stays hidden and only carries the parameter name, which DataUpdate compares
			// against the parameter being written back.
			Name = new Label();
			Name.ID = "name";
			Name.Visible = false;
			Name.Text = "Hidden Name";
			Controls.Add( Name );

			// The literals l1, l2 and l3 wrap the prompt and the inputs in one table row when
			// IsInTable is set; otherwise only a non-breaking space separates the prompt from the
			// input.
			Literal l1 = new Literal();
			Controls.Add(l1);
			l1.Text = IsInTable ? "<tr><td nowrap>" : "";
			
			Prompt = new Label();
			Prompt.ID = "prompt";
			Prompt.Text = "Prompt";
			Prompt.CssClass = "txtFldLabel";
			Controls.Add( Prompt );

			Literal l2 = new Literal();
			Controls.Add(l2);
			l2.Text = IsInTable ? "</td><td nowrap>" : "&nbsp;";
			
			Value = new FilteredTextBox();
			Value.ID = "value";
			Value.Text = "Value";
			Controls.Add( Value );

			// Both the text box and the drop-down are always created, and OnDataBinding decides
			// which one is visible for the bound parameter type.
			dropDownList = new DropDownList();
			dropDownList.ID = "ddl"; 
			Controls.Add(dropDownList);
			
			Literal l3 = new Literal();
			Controls.Add(l3);
			l3.Text = IsInTable ? "</td></tr>" : "";


			if (!IsInTable)
			{
				Name.Width = Unit.Percentage(20);
				Prompt.Width = Unit.Percentage(20);
				Value.Width = Unit.Percentage(20);
			}

			ChildControlsCreated = true;
		}
		/// <SUMMARY> 
		///		Render this control to the output parameter specified.
		/// </SUMMARY>
		/// <PARAM name="writer"> 
		///		The HTML writer to write out to
		/// </PARAM>
		protected override void Render(HtmlTextWriter writer)
		{
			
			base.Render(writer);		
		}

		protected override void OnPreRender(EventArgs e) 
		{
			base.OnPreRender(e);

			// Install client side parsing protection to make sure that only
			// numeric values are provided for numeric parameters.
			if (        (null != dataSource)
					&&  (dataSource.ValueType == SqlDbType.Decimal)
					&& (!Page.ClientScript.IsClientScriptBlockRegistered(typeof(PageChangeCtrl), "NumericParameterInputParser")) )
			{
				string script = 
					@"
								<script language='javascript'>
									function NumericParameterInputParser( )
									{
										var key = window.event.keyCode;

										if ( key > 47 && key < 58 )
											return;
										else
											window.event.returnValue = null;
									}
								</script>";

				Page.ClientScript.RegisterClientScriptBlock(typeof(PageChangeCtrl), "NumericParameterInputParser", script);
			}
		}
		
		/// <summary>
		/// The drop-down is filled and the messages are set before base.OnDataBinding runs, while
		/// visibility and selection are applied after it.
		/// </summary>
		protected override void OnDataBinding(EventArgs e)
		{

			// Copy external data into BaseParameter
			if( null != dataSource )
            {
                string sPromptValue;
				bool ForceEmptyState = false;

                Name.Text = dataSource.Name;
				Prompt.Text = dataSource.Description ;

				if( dataSource is PromptableParameter )
				{
					sPromptValue = ((PromptableParameter)dataSource).PromptValue;

					if( ( null != sPromptValue ) && ( sPromptValue.Trim().Length > 0 ) )
					{
						Prompt.Text = BaseParameterCtrl.GetLocalisedPrompt( BaseGuid, sPromptValue );
					}
					else
					{
						Prompt.Text = string.Empty;
					}
				}

                Value.Text = dataSource.Value;

				if( dataSource is DropdownParameter )
				{
					NameValueCollection contents = ((DropdownParameter) dataSource).Contents;
					BrarezaResourceManager rm = ResourceMgr;

					// clear old items in the drop down list
					dropDownList.Items.Clear();

					try
					{
						// A single entry keyed by the localized "NoResults" text with the value
						// "NS_Internal_Null" is the marker for an empty result, so it is shown as
						// disabled rather than as a real choice.
						if ( contents.Count == 1 )
						{
							ResourceManager rMgr = new Brareza.NS.Utilities.BrarezaResourceManager( this.GetType() );
							
							object v = contents[ rMgr.GetString( "NoResults" ) ];
							if( null != v )
							{
								if( v.ToString() == "NS_Internal_Null" )
								{
									dropDownList.Items.Add( rm.GetString("NoResults") );
									ForceEmptyState = true;
								}
							}
							else
							{
								foreach ( string s in contents )
								{
									string displayValue = BaseParameterCtrl.GetLocalisedValue( BaseGuid, BaseParameterCtrl.ListItemPrefix, s );
									dropDownList.Items.Add( new ListItem( displayValue, contents[s] ) );
								}
							}
						}
						else if ( contents.Count == 0 )
						{
							dropDownList.Items.Add( rm.GetString( "NoResults" ) );
							ForceEmptyState = true;
						}
						// cache all localized prompts so that we don't get them individually
						else
						{
							// When there are more than ten entries, the fallback strings are
							// loaded in one batch; otherwise any entry not found in the first
							// batch is looked up one row at a time with the command below.
							NameValueCollection localizedDropdownStrings = GetLocalizedDropdownStrings( BaseGuid );

							NameValueCollection NSDropdownStrings = null;
							if ( contents.Count > 10)
							{
								NSDropdownStrings = GetLocalizedDropdownStrings( Brareza.NS.Configuration.Core.NSLocalizationFallbackGuid );
							}

							using ( DatabaseContext context = DatabaseContext.GetContext() )
							{
								string sqlText = "select String from StringCache where BaseGuid = @BaseGuid and Culture = @Culture and StringRef = @StringRef";
								IDbCommand cmd = context.CreateCommand( sqlText );

								context.AddParameter( cmd, "@BaseGuid", DbType.Guid ).Value = Configuration.Core.NSLocalizationFallbackGuid;

								IDataParameter param = context.AddParameter( cmd, "@Culture", DbType.String ); 
								((SqlParameter)param).Size = 20;

								param.Value = CultureInfo.CurrentUICulture.Name;

								IDataParameter spectrlmParam = context.AddParameter( cmd, "@StringRef", DbType.String );
								((SqlParameter)spectrlmParam).Size = 255;

								// Loop through the list items and determine what the display value should be.  If there is
								// a value in the localized list then that takes precedence.  Otherwise, query the string cache
								// for the NetSol components.  If nothing is found (or the strings aren't localized),
								// then just take the list item value itself.
								foreach ( string listValue in contents )
								{
									// Lookups use the lower-cased value because
									// GetLocalizedDropdownStrings keys its results by the
									// StringRef with the prefix removed. The item value stays the
									// original contents entry.
									string          displayValue = listValue;
									string          listValueLower = listValue.ToLower();

									// Known parameter prompt localization.
									if( localizedDropdownStrings[listValueLower] != null )
									{
										displayValue = localizedDropdownStrings[listValueLower];
									}
									else if( NSDropdownStrings != null )
									{
										if(NSDropdownStrings[listValueLower] != null)
										{
											displayValue = NSDropdownStrings[listValueLower];
										}
									}
									else
									{
										// Attempt to get localization from the database.
										spectrlmParam.Value = BaseParameterCtrl.ListItemPrefix + listValueLower;
										object o = cmd.ExecuteScalar();

										if( (o != null) && (o != DBNull.Value) )
										{
											displayValue = o.ToString();
										}
									}

									dropDownList.Items.Add( new ListItem( displayValue, contents[listValue] ) );
								}
							}
						}
					}
					catch ( BrireRenParametersQueryFailed e1 )
					{
						// A failed parameter query is only logged. The list can then be empty,
						// which the block below handles by disabling it and adding a status
						// message.
						EventLog.ReportInfo(
							string.Format("Parameter query for parameter '{0}' failed with exception: {1}",	dataSource.Name,
							e1.InnerException.ToString()), "ParameterCtrl/OnDataBinding");
					}

					{
						// Mark as invalid if we don't have any values (no resource targets
						// were selected) and is a required parameter.  Or, if there are
						// results, but they are meaningless as a collection of result.
						if ( ( dropDownList.Items.Count == 0 ) || ForceEmptyState )
						{
							string message = "";
							if (  dataSource is PromptableParameter )
							{
								message = rm.GetString( "NoValuesInFilter" ) + " '" + ((PromptableParameter)dataSource).PromptValue + "'";
							}
							else
							{
								message = rm.GetString( "NoValuesInFilter" ) + " '" + dataSource.Name + "'";
							}

							String noResultsString = rm.GetString("NoResults");

							// Bug git Issue 8544 - Adding if to check to see if error status message is already set.
							// If already set, do not set again, another error status message will cause e200 error.
							if (Page is IErrorPage && ! ((IErrorPage)Page).GetErrorControl().StatusMessages.Contains(message))
							{
								((IErrorPage)Page).GetErrorControl().StatusMessages.Add( message );
							}
							dropDownList.Enabled = false;
						}
					}
				}

				// Except where explicitly noted, all parameters are derived from a text box so enforce max number of characters
				// for the data type if applicable.
				else if( dataSource.ValueType == SqlDbType.Decimal )
				{
					// Only digit keystrokes, key codes 48 to 57, are accepted, so a decimal point
					// or a minus sign cannot be typed. Input is also capped at 8 characters.
					Value.Attributes.Add( "onkeypress", "NumericParameterInputParser()" );
					Value.Attributes.Add( "maxlength", "8" );
				}
			}

			base.OnDataBinding (e);
			if( null != dataSource )
			{
				Value.Visible       = (dataSource is PromptableParameter) && !(dataSource is DropdownParameter);
				dropDownList.Visible = (dataSource is DropdownParameter);
				Prompt.Visible      = (dataSource is PromptableParameter);

				// Mark a prompt as readonly (grayed out if it is a const or a dropdown).
				Value.Enabled = !(dataSource is ConstParameter) && !(dataSource is DropdownParameter);
				
				// Always be sure to highlight a selection if one is present in the drop down list.
				if ( (dataSource is DropdownParameter) && (dataSource.IsFilled) && dataSource.Value != null )
				{
					// The SelectedIndex is reset first so that a stale selection is cleared when
					// no item matches. If several items match, the last one wins.
					dropDownList.SelectedIndex = -1;
					for ( int i = 0; i < dropDownList.Items.Count; i++ )
					{
						ListItem item = dropDownList.Items[i];
						if ( item.Value == dataSource.Value )
						{
							dropDownList.SelectedIndex = i;
						}
					}
				}
			}
		}
		/// <summary>
		/// This method will retrieve the dropdown list entries only for those contents that are localized.  Others,
		/// will be retrieved in a one-by-one mannner in OnDataBinding for performance reasons.
		/// </summary>
		private NameValueCollection GetLocalizedDropdownStrings( Guid baseGuid )
		{
			// This returns a map from the lower-part StringRef, with ListItemPrefix removed, to
			// the localized string for the given base GUID and the current UI culture.
			NameValueCollection localizedDropdownStrings = new NameValueCollection();

			using ( DatabaseContext context = DatabaseContext.GetContext() )
			{
				string sqlText = "select StringRef, String from StringCache where BaseGuid = @BaseGuid and Culture = @Culture and StringRef like @StringRef and String is not null";
				IDbCommand cmd = context.CreateCommand( sqlText );
		
				context.AddParameter( cmd, "@BaseGuid", DbType.Guid ).Value = baseGuid;

				IDataParameter paramCulture = context.AddParameter( cmd, "@Culture", DbType.String ); 
				((SqlParameter)paramCulture).Size = 20;
				paramCulture.Value = CultureInfo.CurrentUICulture.Name;

				IDataParameter paramStringRef = context.AddParameter( cmd, "@StringRef", DbType.String );
				((SqlParameter)paramStringRef).Size = 255;
				paramStringRef.Value = BaseParameterCtrl.ListItemPrefix + "%";

                int listItemPrefixLength = BaseParameterCtrl.ListItemPrefix.Length;

				using ( IDataReader dr = cmd.ExecuteReader() )
				{
					while ( dr.Read() )
					{
						// Substring assumes every returned StringRef starts with ListItemPrefix,
						// which the LIKE pattern prefix% ensures.
						string key = dr.GetString( 0 ).Substring( listItemPrefixLength );
						string val = dr.GetString( 1 );
						localizedDropdownStrings.Add( key, val );
					}
				}
			}

			return localizedDropdownStrings;
		}

		/// <SUMMARY>
		///		Summary description for OnInit.
		/// </SUMMARY>
		/// <PARAM name="e">
		///		The e to act on.
		/// </PARAM>
		/// <RETURNS>
		///		None.
		/// </RETURNS>
		protected override void OnInit(EventArgs e)
		{
			// The children must exist before the DataSource setter or DataUpdate touches Prompt,
			// Name or the drop-down.
			EnsureChildControls();
			base.OnInit( e );

		}
		#endregion
		#region Public interface
        /// <summary>
		/// This method is to bind the source data to control.
		/// </summary>
		public Parameter DataSource
		{
			// The setter writes to Prompt, so EnsureChildControls must have run first, which
			// OnInit does.
			set
			{
				dataSource = value;
				if( dataSource is PromptableParameter )
				{
					string sPromptValue = ((PromptableParameter)dataSource).PromptValue;

					Prompt.Text = string.Empty;

					if( ( null != sPromptValue ) && ( sPromptValue.Trim().Length > 0 ) )
					{
						Prompt.Text = BaseParameterCtrl.GetLocalisedPrompt( BaseGuid, sPromptValue );
					}
				}
			}
		}
		/// <SUMMARY>
		///		The base name of the object being edited.
		/// </SUMMARY>
		public Guid BaseGuid
		{
			get { return m_baseGuid; }
			set { m_baseGuid = value; }
		}

		[ Obsolete ]
		public string BaseName
		{
			get	{ return m_baseGuid.ToString(); }
			set	{ m_baseGuid = new Guid( value ); }
		}
    
        /// <summary>
        /// Copies the user's input back into outParam. It throws if outParam's name differs from
        /// the bound name. Const parameters are left unchanged.
        /// </summary>
        public void DataUpdate( Parameter outParam )
        {
			if ( Name.Text != outParam.Name )
			{
				throw new BrireRenException("Name of parameter to update does not match name on control.");
			}

			if ( outParam is ConstParameter )
			{
				return;
			}

			else if ( outParam is DropdownParameter )
			{
				bool emulateEmpty = false;

				// With the empty-result marker, the placeholder item is removed so it cannot be
				// stored as the selection, and outParam.Value becomes null. It is added back
				// afterwards so the rendered list still shows it.
				if ( dropDownList.Items.Count == 1 && outParam.Value == "NS_Internal_Null" ) 
				{
					((DropdownParameter) outParam).Contents = null;
					dropDownList.Items.Clear();
					emulateEmpty = true;
				}

				// if has a selected value
				if ( dropDownList.SelectedIndex > -1 )
				{
					// set the control value 
					outParam.Value = dropDownList.SelectedItem.Value;
				}
				else
				{
					// set the control value the the base parameter value
					outParam.Value = null; 
				}

				if ( emulateEmpty )
				{
					dropDownList.Items.Add( new ListItem( ResourceMgr.GetString( "NoResults" ), "NS_Internal_Null") );
				}
			}
			else if ( outParam is QueryParameter )
			{
				((QueryParameter) outParam).Run();
			}
			else
			{
				outParam.Value = Value.Text;
			}

			// For a visible query parameter, text the user typed overrides the value that Run
			// produced.
			if( ( outParam is QueryParameter ) && ( Value.Visible ) )
			{
				if ( Value.Text != outParam.Value )
				{
					outParam.Value = Value.Text;
				}
			}
        }



		/// <summary>
		/// Class stores whether class will be displayed in a table or not.
		/// </summary>
		public bool IsInTable
		{
			get { return m_isInTable; }
			set { m_isInTable = value; }
		}

		#endregion

		#region Private Methods
		/// <SUMMARY>
		///		Encapsulates a read-only resource manager.
		/// </SUMMARY>
		private BrarezaResourceManager ResourceMgr
		{
			get 
			{
				// The resource manager is created lazily because the field is not serialized and
				// can be null after deserialization.
				lock(this)
				{
					if (m_resMgr == null)
					{
						m_resMgr = (BrarezaResourceManager)BrarezaResourceManager.GetResourceManager();
					}
					return m_resMgr;
				}
			}
		}
		#endregion
    }
    #pragma warning restore 612
}
