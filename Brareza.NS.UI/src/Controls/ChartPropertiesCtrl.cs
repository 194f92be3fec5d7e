using System;
using System.Security.Policy;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.ComponentModel;
using System.Drawing.Design;
using Brareza.NS.Exceptions;
using Brareza.NS.Logging;
using Brareza.NS.UI.Controls.ViewControls;

using System.Web.UI.WebControls.WebParts;


namespace Brareza.NS.UI.Controls
{
	/// <summary>
	/// This class displays a component that can bring up a properties page.
	/// This is specifically in this project as a commander/receiver role. This is not an independant control.
	/// It must be used in context of the ChartProperties Object as well.
	/// </summary>
	[DefaultProperty("Text"), System.Obsolete("This class will be made internal to the platform.")]
	[ToolboxData("<{0}:ChartPropertiesCtrl runat=server></{0}:ChartPropertiesCtrl>")]
	public class ChartPropertiesCtrl : System.Web.UI.WebControls.WebControl, INamingContainer
	{
		#region ViewState Operations
		/// <summary>
		///  Automatically returns the DefaultValue from the property attribute if its not in the viewstate.
		/// If its not specified, it returns a null
		/// </summary>
		/// <param name="Property">A string representing the name of the viewstate property</param>
		/// <returns></returns>
		private Object ViewState_Get( string Property )
		{
			try
			{
				System.ComponentModel.AttributeCollection Attributes;
				DefaultValueAttribute objDefaultValue;

				//check for empty.
				if( ViewState == null )
				{
					Attributes = TypeDescriptor.GetProperties( this )[Property].Attributes;
					objDefaultValue = (DefaultValueAttribute) Attributes[typeof( DefaultValueAttribute )];

					return objDefaultValue.Value;
				}

				//if the property is not defined in the viewstate yet add the default to the viewstate and return the value
				if( ViewState[Property] == null )
				{
					Attributes = TypeDescriptor.GetProperties( this )[Property].Attributes;
					objDefaultValue = (DefaultValueAttribute) Attributes[typeof( DefaultValueAttribute )];

					ViewState.Add( Property, objDefaultValue.Value );
					return objDefaultValue.Value;
				}
				return ViewState[Property];
			}
			catch( System.Exception exc )
			{
				throw new BrireRenException( "Failed to retrive the value of '" + Property + "' from the viewstate.", exc );
			}
		}

		/// <summary>
		/// Automatically does a check to see if the item is defined in the viewstate before setting it
		/// </summary>
		/// <param name="Property">A string representing the name of the viewstate property</param>
		/// <param name="Value">A object representing the value to set into the viewstate for the property specified.  This will always be of type object</param>
		private void ViewState_Set( string Property, Object Value )
		{
			try
			{
				if( ViewState == null ){ return; }	//invalid call because of viewstate not active
				if( ViewState[Property] == null )
					ViewState.Add( Property, Value );
				else
					ViewState[Property] = Value;
			}
			catch( System.Exception exc )
			{
				throw new BrireRenException( "Failed to set the value of '" + Property + "' into the viewstate", exc );
			}
		}

		#endregion

		#region Properties
		/// <summary>
		/// This will define the text tha will be shown for the push button of the control
		/// </summary>
		[
		Bindable( true ),
		Category( "Charting" ),
		DefaultValue( "Chart Style" )
		]
		public string Text
		{
			get{ return ViewState_Get( "Text" ).ToString(); }
			set { ViewState_Set( "Text", value ); }
		}

		/// <summary>
		/// This will define what kind of button to show for the Chart Properties Page event catcher.
		/// </summary>
		[
		Bindable( true ),
		Category( "Charting" ),
		DefaultValue( ChartPropertiesCtrlStyles.PushButton )
		]
		public ChartPropertiesCtrlStyles ButtonStyle
		{
			get{ return (ChartPropertiesCtrlStyles) ViewState_Get( "ButtonStyle" ); }
			set { ViewState_Set( "ButtonStyle", value ); }
		}

		/// <summary>
		/// This is required if its a clickable image button
		/// </summary>
		[
		Bindable( true ),
		Category( "Charting" ),
		DefaultValue( "" )
		]
		public string ImageUrl
		{
			get { return ViewState_Get( "ImageUrl" ).ToString(); }
			set { ViewState_Set( "ImageUrl", value ); }
		}

		/// <summary>
		/// This is the webpage that will be the actual chart properties page.
		/// This must be a web page.
		/// </summary>
		[Bindable( true ),
		Category( "Charting" ),
		DefaultValue( "" ),
		]
		public string PageUrl
		{
			get { return ViewState_Get( "PageUrl" ).ToString(); }
			set { ViewState_Set( "PageUrl", value ); }
		}

		/// <summary>
		/// This property sets up the datasubscription from a chart view control to this design time action
		/// </summary>
		[Bindable( true ),
		Category( "Charting" ),
		Browsable(false),
		DefaultValue( "abc" )
		]
		public ChartViewCtrl DataSource
		{
			get
			{
				string sProvider = "";
				Object objViewState = null;
				
				objViewState = ViewState_Get( "DataSource" );
				
				if (objViewState != null)
				{
					sProvider = objViewState.ToString();
				}
                
				if( sProvider == "" || sProvider == null )
                    return null;
                    
				Object PageProvider = null;
				
				PageProvider = Page.FindControl( sProvider );
				
				return (ChartViewCtrl) PageProvider;
			}

			set { ViewState_Set( "DataSource", value.ID ); }
		}

		#endregion

		#region Rendering Logic

		/// <summary>
		/// This step renders the client script that controls popping up the chart properties page
		/// </summary>
		private void RenderClientScript()
		{
			string StartScript = "";
			
			try
			{
				//if script is already been registered then don't so it again.
				if( !Page.ClientScript.IsClientScriptBlockRegistered( typeof( ChartPropertiesCtrl ), "ShowPropertiesPage" ) )
				{
					// create the client script responsible for popping up the properties page
					StartScript  = "<script language=\"javascript\">\n";
					StartScript += "function ShowPropertiesPage()\n";
					StartScript += "{\n";
					StartScript += "\tvar sValue;\n";
					StartScript += "\tsValue = showModalDialog(\"" + PageUrl + "\", CurrentViewDetails());\n";
					StartScript += "\tdocument.forms[0]." + m_GraphLayout.ClientID + ".value = sValue;\n";
					StartScript += "}\n";
					StartScript += "</script>";
					// register the client script
					Page.ClientScript.RegisterClientScriptBlock( typeof( ChartPropertiesCtrl ), "ShowPropertiesPage", StartScript );
				}
			}
			catch( Exception exc )
			{
				throw new BrireRenException( "Faield to render the client script block responsible for showing the chart properties page", exc );
			}
		}

		/// <summary>
		/// This method will render the push button that will control the chart properties.
		/// </summary>
		private void RenderPushButton()
		{
			m_PushButton = new Button();
			try
			{
				//add the button to the controls and intialize everything
				this.Controls.Add( m_PushButton );
				m_PushButton.Text = Text;
				m_PushButton.ID = "ChartProperties_PushButton";
				//attach the event handler for clicking the button
				m_PushButton.Click += new EventHandler( ChartProperties_PushButton_Click );
			}
			catch( Exception exc )
			{
				throw new BrireRenException( "Failed to render the push button of the chart properties control", exc );
			}
		}

		/// <summary>
		/// This button renders an image button that will controll the chart properties.
		/// </summary>
		private void RenderImageButton()
		{
			m_ImageButton = new ImageButton();
			try
			{
				//add the button to the controls and intialize everything
				this.Controls.Add( m_ImageButton );
				m_ImageButton.ImageUrl = ImageUrl;
				m_ImageButton.ID = "ChartProperties_ImageButton";
				//attach the event handler for clicking the button
				m_ImageButton.Click += new ImageClickEventHandler( ChartProperties_ImageButton_Click );
			}
			catch( Exception exc )
			{
				throw new BrireRenException( "Failed to render the image button of hte chart properties control", exc );
			}

		}

		/// <summary>
		/// This method does nothing for now.
		/// </summary>
		private void RenderNoButton()
		{
			//really just here to catch the none style and return an empty page.
		}

		/// <summary>
		/// This method creates the non-dynamic controls such as the hidden variables etc
		/// </summary>
		private void RenderStaticControls()
		{
			try
			{
				m_GraphLayout = new HtmlInputHidden();
				this.Controls.Add( m_GraphLayout );
				m_GraphLayout.ID = "GraphLayout";
			}
			catch( Exception exc )
			{
				throw new BrireRenException( "Failed to render the static controls required by the chart properties control", exc );
			}
		}

		#endregion

		#region Action Handlers

		/// <summary>
		/// This calls the event handler to do all the posting 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ChartProperties_PushButton_Click( object sender, EventArgs e )
		{
			ButtonPress();
		}
		//just pointing to the above control as everything is the same
		private void ChartProperties_ImageButton_Click( object sender, ImageClickEventArgs e )
		{
			ButtonPress();
		}

		public void Activate()
		{
			ButtonPress();
		}

		/// <summary>
		/// This function retrieves the chart properties and then generates the necessary event handling scripts to post it all back
		/// </summary>
		private void ButtonPress()
		{
			//get the chart properties first so we can assign them at all the different steps
			ChartViewCtrl Provider = DataSource;
			if( Provider == null )
				return;
			string Properties = Provider.RetrieveChartProperties();

			string StartScript = "";
			string AfterScript = "";

			#region Start Postback Scripts
			//setup the start script to post back the data as a URI string
			StartScript  = "<script language=\"javascript\">\n";
			StartScript += "function CurrentViewDetails()\n";
			StartScript += "{\n";
			StartScript += "\tvar sValue;\n";
			StartScript += "\tsValue = \"" + Properties + "\";\n";
			StartScript += "\treturn sValue;\n";
			StartScript += "}\n";
			StartScript += "</script>";

			//setup the actual client code to call the javascript function and then say it will submit a page
			AfterScript  = "<script language=\"javascript\">\n";
			AfterScript += "ShowPropertiesPage();\n";
			AfterScript += "document.forms[0].submit();\n";
			AfterScript += "</script>";
			#endregion

			// register the client script
			Page.ClientScript.RegisterClientScriptBlock( typeof( ChartPropertiesCtrl ), "CurrentView", StartScript );
			this.Page.ClientScript.RegisterStartupScript( typeof( ChartPropertiesCtrl ), "ShowPage", AfterScript );
		}

		#endregion

		#region Override Method Handlers

		/// <summary>
		/// This must intercept the creation of child controls to ensure that the control will render no matter what the state
		/// of the application is.
		/// </summary>
		protected override void CreateChildControls()
		{
			this.Controls.Clear();
			ClearChildViewState();
			base.CreateChildControls();

			// Render the child controls
			RenderStaticControls();
			RenderClientScript();
		
			switch( ButtonStyle )
			{
				case ChartPropertiesCtrlStyles.ImageButton:
					RenderImageButton();
					break;
				case ChartPropertiesCtrlStyles.PushButton:
					RenderPushButton();
					break;
				case ChartPropertiesCtrlStyles.NoButton:
					RenderNoButton();
					break;
				default:
					throw new Exception( "Invalid Style specified by the Chart Properties Control" );
			}

			this.ChildControlsCreated = true;
		}

		/// <summary>
		/// This method simply renders the html controls to the screen as well as catch the postback for updating the chart tags
		/// </summary>
		/// <param name="writer"></param>
		protected override void Render(HtmlTextWriter writer)
		{
			try
			{
				//if we are doing a postback and the m_GraphLayout exists
				if( Page.IsPostBack && m_GraphLayout != null && m_GraphLayout.Value != "" && m_GraphLayout.Value != null && m_GraphLayout.Value != "undefined" )
				{
					string GraphProperties = "";

					GraphProperties = m_GraphLayout.Value;

					//destroy the control
					m_GraphLayout.Value = "";
					m_GraphLayout = null;

					//just update the chart without the mash
					if( DataSource != null )
					{
						DataSource.UpdateChartProperties( GraphProperties );
					}
				}

				//show the controls on the screen
				base.Render( writer );
			}
			catch( Exception exc )
			{
				throw new BrireRenException( "Failed to render the chart properties control", exc );
			}
		}
		#endregion

		#region Variables

		private Button m_PushButton;
		private ImageButton m_ImageButton;
		
		/// <summary>
		/// This is the hidden variable we need for the new graphlayout.  Note the tag is already being read via the tag
		/// by the original graph.
		/// </summary>
		private HtmlInputHidden m_GraphLayout;
		#endregion
	}
}
