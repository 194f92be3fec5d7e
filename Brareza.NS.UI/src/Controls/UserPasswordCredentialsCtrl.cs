/*
 * Adds two radio buttons in one group to the inherited user/password control, letting the user
 * pick application credentials or credentials typed into the inherited fields. Picking application
 * credentials disables the user, password and confirmation fields and empties both password boxes;
 * picking the other option enables them. CreateChildControls builds the base controls before the
 * radios, because the enabling helper works on the inherited fields. OnLoad then sets the client
 * onclick calls and applies the current choice, OnPreRender registers a per-instance script built
 * from a resource template, and Render writes the radio rows ahead of the base rows.
 */
namespace Brareza.NS.UI.Controls
{
	using System;
	using System.ComponentModel;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Resources;
	using System.Reflection;
	using System.Runtime.InteropServices;
	using Brareza.NS.Utilities;
	using Brareza.Common;

	/// <summary>
	///	Summary description for UserPasswordCredentialsCtrl.
	/// </summary>
	[ToolboxData("<{0}:UserPasswordCredentialsCtrl runat=server></{0}:UserPasswordCredentialsCtrl>")]
	[DefaultProperty("User"), Guid("0d38a46e-e3be-4190-8128-1da4e37b3a3e")]
	public class UserPasswordCredentialsCtrl : UserPasswordCtrl, INamingContainer
	{
		#region Fields
		/// <summary>
		/// Both radios are created in CreateChildControls with the same GroupName, so the browser
		/// lets only one be checked; they stay null until EnsureChildControls has run.
		/// </summary>
		public RadioButton rbUseApplicationCredentials;
		public RadioButton rbUseTheseCredentials;
		/// <summary>
		/// The label texts are kept here as well as on the radios, so a rebuild in
		/// CreateChildControls, which creates new radios, reuses the last assigned text.
		/// </summary>
		private string			m_useApplicationCredentialsLabel	= "";
		private string			m_useTheseCredentialsLabel			= "";
		/// <summary>
		/// Inserted verbatim as placeholder {9} of the client script template in RenderScriptBlock.
		/// </summary>
		private string			m_OnCredentialsTypeClickedFunction	= "";

		/// <summary>
		/// Created on first use by ResourceMgr; the constructor already reads it, so it is set
		/// before any child control exists.
		/// </summary>
		[NonSerialized] private BrarezaResourceManager m_resMgr		= null;
		#endregion

		#region Properties
		///<summary>Indicates if the application credentials should be used.</summary>
		[Bindable(true)]
		[DefaultValue(true)]
		[Category("Behavior")]
		public bool UseApplicationCredentials
		{
			get 
			{ 
				EnsureChildControls();
				// Reads the radio's checked state rather than a field, so the value is whatever
				// state the radio holds at the time of the call.
				return rbUseApplicationCredentials.Checked; 
			}
			set 
			{
				EnsureChildControls();

				// Set the appropriate controls
				rbUseApplicationCredentials.Checked = value;
				// Both radios are set because changing one on the server does not uncheck the
				// other in the same group.
				rbUseTheseCredentials.Checked = !value;

				// A true value here disables the inherited fields and clears the password boxes.
				EnableCredentialsControls(!value);
			}
		}

		[Bindable(true)]
		[DefaultValue("")]
		[Category("Appearance")]
		public string UseApplicationCredentialsLabel
		{
			get 
			{ 
				EnsureChildControls();
				return rbUseApplicationCredentials.Text; 
			}
			set 
			{
				EnsureChildControls();
				m_useApplicationCredentialsLabel = value;
				rbUseApplicationCredentials.Text = value;	
				// The access key is recomputed from the new text on each assignment; the getter
				// returns the radio text, not the stored field.
				rbUseApplicationCredentials.AccessKey = UIUtilities.GetAccessKey(rbUseApplicationCredentials.Text);
			}
		}

		[Bindable(true)]
		[DefaultValue("")]
		[Category("Appearance")]
		public string UseTheseCredentialsLabel
		{
			get 
			{ 
				EnsureChildControls();
				return rbUseTheseCredentials.Text; 
			}
			set 
			{
				EnsureChildControls();
				m_useTheseCredentialsLabel = value;
				rbUseTheseCredentials.Text = value;
				rbUseTheseCredentials.AccessKey = UIUtilities.GetAccessKey(rbUseTheseCredentials.Text);
			}
		}


		[Bindable(true)]
		[Category("Action")]
		[DefaultValue("")]
		public string OnCredentialsTypeClicked
		{
			get
			{
				EnsureChildControls();
				return m_OnCredentialsTypeClickedFunction;
			}
			set
			{
				EnsureChildControls();
				m_OnCredentialsTypeClickedFunction = value;
			}
		}
		#endregion
		//---------------------------------------------------------------------
		#region Constructors
		///<summary>Ctor.</summary>
		public UserPasswordCredentialsCtrl() : base()
		{
			// Initialize variables
			m_useApplicationCredentialsLabel	= this.ResourceMgr.GetString( "UseApplicationCredentialsLabel" );
			// These resource defaults are in place before CreateChildControls runs, which copies
			// them onto the new radios.
			m_useTheseCredentialsLabel			= this.ResourceMgr.GetString( "UseTheseCredentialsLabel" );
		}
		#endregion
		//---------------------------------------------------------------------
		#region Events
		///<summary>Occurs when credentials mode is change.</summary>
		public event EventHandler CredentialsTypeChange;

		///<summary>Triggered when the user click on rbUseApplicationCredentials.</summary>
		public void rbUseApplicationCredentials_Click( object sender, System.EventArgs e ) 
		{
			// Same effect as setting UseApplicationCredentials to true on the server, followed by
			// CredentialsTypeChange; the other handler does the reverse.
			EnableCredentialsControls( false );
			OnCredentialsTypeChange( new System.EventArgs() );
		}

		///<summary>Triggered when the user click on rbUseTheseCredentials radio button.</summary>
		public void rbUseTheseCredentials_Click( object sender, System.EventArgs e ) 
		{ 
			EnableCredentialsControls( true );
			OnCredentialsTypeChange( new System.EventArgs() );
		}
		#endregion
		//---------------------------------------------------------------------
		#region Methods
		protected override void CreateChildControls()
		{
			// Clearing lets the method run again without duplicate children; the base controls
			// must exist before the call at the end, which uses lblUser, txtPassword and the other
			// inherited fields.
			Controls.Clear();

			// Create the base class controls
			base.CreateChildControls();

			// Create the child controls
			this.rbUseApplicationCredentials				= new RadioButton();
			this.rbUseApplicationCredentials.Text			= m_useApplicationCredentialsLabel;
			this.rbUseApplicationCredentials.GroupName		= "Credentials";
			// Application credentials are the initial choice, matching the call at the end that
			// disables the credential fields.
			this.rbUseApplicationCredentials.Checked		= true;
			// Clicking causes no postback; the switch is handled by the onclick script calls set
			// in OnLoad.
			this.rbUseApplicationCredentials.AutoPostBack	= false;
			this.Controls.Add(this.rbUseApplicationCredentials);

			this.rbUseTheseCredentials				= new RadioButton();
			this.rbUseTheseCredentials.Text			= m_useTheseCredentialsLabel;
			this.rbUseTheseCredentials.GroupName	= "Credentials";
			this.rbUseTheseCredentials.Checked		= false;
			this.rbUseTheseCredentials.AutoPostBack	= false;
			this.Controls.Add(this.rbUseTheseCredentials);

			// Enable/disable controls
			this.EnableCredentialsControls( false );
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);

			// The script is registered on every request, so it is present in each page output.
			this.RenderScriptBlock();
		}

		protected override void Render(HtmlTextWriter writer)
		{
			// The radio rows from this class are written before the base class rows, both between
			// the top and bottom markup.
			RenderControlTop( writer );
			
			// Render the controls for this control
			RenderControlContents( writer );

			// Render the base class controls
			base.RenderControlContents( writer );
			
			RenderControlBottom( writer );
		}


		protected override void RenderControlContents(HtmlTextWriter writer)
		{
			// columns
			writer.RenderBeginTag(HtmlTextWriterTag.Tr);
			// Attributes added before RenderBeginTag land on that tag, so colspan and align go
			// onto the td and each radio gets its own row.
			writer.AddAttribute(HtmlTextWriterAttribute.Colspan, "3");
			writer.AddAttribute(HtmlTextWriterAttribute.Align, "left");
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			this.rbUseApplicationCredentials.RenderControl(writer);
			writer.RenderEndTag();
			writer.RenderEndTag();	// </tr>

			writer.RenderBeginTag(HtmlTextWriterTag.Tr);
			writer.AddAttribute(HtmlTextWriterAttribute.Colspan, "3");
			writer.RenderBeginTag(HtmlTextWriterTag.Td);
			this.rbUseTheseCredentials.RenderControl(writer);
			writer.RenderEndTag();
			writer.RenderEndTag();	// </tr>
		}




		#region Client-Side
		protected void RenderScriptBlock()
		{
			// The key includes ClientID, so each instance on a page registers its own block, while
			// a second registration for the same instance is skipped by the check below.
			string blockKey		= string.Empty;
			string blockScript	= string.Empty;

			#region Startup
			// Startup
			blockKey = string.Format(
				@"{0}_UserPasswordCredentials_StartupBlock",
				this.ClientID
			);
			blockScript = this.ResourceMgr.GetString( "ScriptBlock_nonlocalized" );
			if( blockScript == null || blockScript.Length == 0 )
			{
				// Rendering cannot go on without the template, so a missing or empty resource
				// stops it here.
				throw new InvalidOperationException( "ScriptBlock resource not found" );
			}
			// Placeholders {0} to {9} receive, in this order, the client IDs of the user label and
			// box, password label and box, confirmation label and box, the two radios and this
			// control, then OnCredentialsTypeClicked; reordering the arguments changes what each
			// placeholder refers to.
			blockScript = string.Format( 
				blockScript,
				this.lblUser.ClientID,
				this.txtUser.ClientID,
				this.lblPassword.ClientID,
				this.txtPassword.ClientID,
				this.lblConfirmPassword.ClientID,
				this.txtConfirmPassword.ClientID, 
				this.rbUseApplicationCredentials.ClientID,
				this.rbUseTheseCredentials.ClientID,
				this.ClientID,
				OnCredentialsTypeClicked);
			

			if( !this.Page.ClientScript.IsClientScriptBlockRegistered(typeof(UserPasswordCredentialsCtrl), blockKey) )
			{
				this.Page.ClientScript.RegisterClientScriptBlock( typeof(UserPasswordCredentialsCtrl), blockKey, blockScript );
			}
			#endregion
		}
		#endregion
		//---------------------------------------------------------------------
		#region Helper Methods
		public void EnableCredentialsControls( bool enable )
		{
			// enable/disable the controls
			this.lblUser.Enabled			= enable;
			// Called from the property setter, both click handlers, CreateChildControls and
			// OnLoad; it needs the inherited labels and boxes to exist.
			this.txtUser.Enabled			= enable;
			this.lblPassword.Enabled		= enable;
			this.txtPassword.Enabled		= enable;
			this.lblConfirmPassword.Enabled	= enable;
			this.txtConfirmPassword.Enabled	= enable;

			// if want application credentials, wipe out fields
			if( !enable )
			{
				// Only the password and confirmation boxes are emptied; the user name is kept.
				this.txtPassword.Text			= "";
				this.txtConfirmPassword.Text	= "";
			}
		}
								
		protected virtual void OnCredentialsTypeChange( System.EventArgs e ) 
		{
			if( CredentialsTypeChange != null ) CredentialsTypeChange( this, e );
		}
		
		protected override void OnLoad(EventArgs e)
		{
			// Handler names carry ClientID as a suffix, so each instance's radios call a function
			// name unique to that instance.
			base.OnLoad( e );

			// add handlers
			rbUseApplicationCredentials.Attributes.Add("onclick", String.Format("javascript: rbUseApplicationCredentials_Click_{0}()", this.ClientID));
			rbUseTheseCredentials.Attributes.Add("onclick", String.Format("javascript: rbUseTheseCredentials_Click_{0}()", this.ClientID));

			// Set properties to match matrix
			if( this.UseApplicationCredentials )
			{
				// PasswordRequired is only ever set to true here, never back to false, so choosing
				// the other option leaves its earlier value.
				this.PasswordRequired = true;
			}
			
			// enable/disable controls
			EnableCredentialsControls( !this.UseApplicationCredentials );
		}
		#endregion
		//---------------------------------------------------------------------
		#region Properties
		private BrarezaResourceManager ResourceMgr
		{
			get
			{
				lock(this)
				{
					// The lock makes the lazy creation happen once per instance; the reflected
					// type of the running getter is the class declaring it, so resources are
					// looked up for UserPasswordCredentialsCtrl.
					if( m_resMgr == null ) m_resMgr = new BrarezaResourceManager( MethodInfo.GetCurrentMethod().ReflectedType );

					return m_resMgr;
				}
			}
		}
		#endregion
		#endregion
	}
}
