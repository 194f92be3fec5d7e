/*
 * A user control that edits how a program runs: its command line, estimated disk space in KB,
 * estimated run time and terminate-after time in minutes. On the first request Page_Load fills
 * localized labels, tooltips and access keys, then picks which panels show and which client
 * handlers apply from PackageUIMode, WizardType and wizPage, so the host must set these before
 * Load. A registered script fills Terminate After from the run time when the run-time box loses
 * focus. The host reads and writes the values through string properties, locks editing with
 * UpdateUI, and checks input either with validate, which throws, or Validate, which collects
 * messages.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Resources;
using System.Collections.Specialized;

using Brareza.Common;
using Brareza.SV;
using Brareza.SV.Web;
using Brareza.SV.Resources;
using Brareza.NS.Logging;
using Brareza.NS.Exceptions;
using Brareza.NS.UI.Controls;
using Brareza.NS.Utilities;

namespace Brareza.SV.Web.Controls
{
	/// <summary>
	///		Summary description for Property Page "ProgramExecution".
	/// </summary>
	public class ctrlProgramExecutionProperty : System.Web.UI.UserControl
	{
		protected System.Web.UI.WebControls.TextBox tbCommandLine;
		protected System.Web.UI.WebControls.Panel pnlAdvWiz;
		protected System.Web.UI.WebControls.Panel pnlAdvWiz1;
		protected System.Web.UI.WebControls.Panel div_cmdline;
		protected System.Web.UI.HtmlControls.HtmlInputButton btnCmdLine;
		protected System.Web.UI.HtmlControls.HtmlGenericControl spBrowse;

		protected Brareza.SV.Resources.ResourceManagerEx m_resMgr = new ResourceManagerEx( typeof( ctrlProgramExecutionProperty ) );
		protected Brareza.SV.Constants.UIMode m_PackageUIMode;
		protected Brareza.SV.Constants.Platforms m_Platforms;
		/// <summary>
		/// Defaults to Advanced, so when the host sets nothing and the mode is not AdvancedJob, the
		/// Advanced branch of RegisterClientScript applies.
		/// </summary>
		private WizardMode m_wizMode = WizardMode.Advanced;
		protected String m_wizPage = string.Empty;

		protected System.Web.UI.WebControls.Label lblEstDiskSpace;
		protected System.Web.UI.WebControls.TextBox tbEstDiskSpace;
		protected System.Web.UI.WebControls.Label lblKb;
		protected System.Web.UI.WebControls.Label lblEstRunTime;
		protected System.Web.UI.WebControls.Label lblMinutes1;
		protected System.Web.UI.WebControls.Label lblTerminateAfter;
		protected System.Web.UI.WebControls.Label lblMinutes2;
		/// <summary>
		/// These two are plain HTML inputs, not server TextBoxes, so their text is read through
		/// Value, they are locked through Disabled, and tooltips and access keys go in as raw
		/// attributes.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlInputText tbEstRunTime;
		protected System.Web.UI.HtmlControls.HtmlInputText tbTerminateAfter;
		protected System.Web.UI.WebControls.Label lblCommandLine;

		public delegate void btnCmdLineEventHandler();
		/// <summary>
		/// Raised with no arguments when btnCmdLine posts back; the host subscribes to react to the
		/// command-line button.
		/// </summary>
		public event btnCmdLineEventHandler CmdLineButtonClick;

		/// <summary>
		/// Starts as true until UpdateUI changes it; RegisterClientScript reads it on the first
		/// load, so UpdateUI must run before Load for a read-only user's browse span to be blocked.
		/// </summary>
		private bool m_bWrite = true;

		private void Page_Load(object sender, EventArgs e)
		{
			// Setup runs only on the first request. Later postbacks rely on view state to keep the
			// visibility, labels and attributes set here; the script block is registered again.
			if( !IsPostBack )
			{
				// The command-line button area starts hidden and disabled; no branch of
				// RegisterClientScript shows it again, so a host that wants it uses
				// BtnCommandPanel and BtnCommand.
				div_cmdline.Visible = false;
				btnCmdLine.Disabled = true;

				SetLocalisedStrings();
				RegisterClientScript();
			}
			else if( PackageUIMode.Equals( Constants.UIMode.AdvancedJob )
				|| ( WizardType.Equals( WizardMode.Simple ) && !wizPage.Equals( "Pkg" ) ) )
			{
				// Script blocks are not kept in view state, so on postback the blur script is
				// registered again; these conditions match the branches of RegisterClientScript
				// that call ClientScript.
				ClientScript();
			}
		}

		private void btnCmdLine_ServerClick( object sender, EventArgs e )
		{
			// With no subscriber the click does nothing.
			if( CmdLineButtonClick != null )
				CmdLineButtonClick();
		}

		public Constants.UIMode PackageUIMode
		{
			get{ return m_PackageUIMode; }
			set{ m_PackageUIMode = value; }
		}

		public Constants.Platforms PackagePlatforms
		{
			get{ return m_Platforms; }
			set{ m_Platforms = value; }
		}

		/// <summary>
		/// Get/Set the Command Line
		/// </summary>
		public String CommandLine
		{
			get
			{
				return tbCommandLine.Text;
			}
			set
			{
				tbCommandLine.Text = value;
			}
		}

		/// <summary>
		/// Get/Set Estimated Disk space
		/// </summary>
		public String EstDiskSpace
		{
			get
			{
				return tbEstDiskSpace.Text;
			}
			set
			{
				tbEstDiskSpace.Text = value;
			}
		}

		/// <summary>
		/// Get/Set Estimated RunTime
		/// </summary>
		public String EstRunTime
		{
			get
			{
				return tbEstRunTime.Value;
			}
			set
			{
				tbEstRunTime.Value = value;
			}
		}

		/// <summary>
		/// Get/Set Terminate After
		/// </summary>
		public String TerminateAfter
		{
			get
			{
				return tbTerminateAfter.Value;
			}
			set
			{
				tbTerminateAfter.Value = value;
			}
		}

		/// <summary>
		/// Get/Set the wizard mode
		/// </summary>
		public WizardMode WizardType
		{
			get
			{
				return m_wizMode;
			}
			set
			{
				m_wizMode = value;
			}
		}

		/// <summary>
		/// Set the Command Line Label
		/// </summary>
		public String CommandLineLabelText
		{
			set
			{
				lblCommandLine.Text = value;
			}
		}


		/// <summary>
		/// Set the Estimated Disk space Label
		/// </summary>
		public String EstDiskSpaceLabelText
		{
			set
			{
				lblEstDiskSpace.Text = value;
			}
		}

		/// <summary>
		/// Set the Estimated Run Time Label
		/// </summary>
		public String EstRunTimeLabelText
		{
			set
			{
				lblEstRunTime.Text = value;
			}
		}

		/// <summary>
		/// Set the Terminate afetr Label
		/// </summary>
		public String TerminateAfterLabelText
		{
			set
			{
				lblTerminateAfter.Text = value;
			}
		}

		/// <summary>
		/// Set Command Line tooltip 
		/// </summary>
		public String CommandLineToolTipText
		{
			set
			{
				tbCommandLine.ToolTip = value;
			}
		}

		/// <summary>
		/// Set Esimate Disk Space Tooltio
		/// </summary>
		public String EstDiskSpaceToolTipText
		{
			set
			{
				tbEstDiskSpace.ToolTip = value;
			}
		}

		/// <summary>
		/// Set the EST Run time tooltip
		/// </summary>
		public String EstRunTimeToolTipText
		{
			set
			{
				string strTTip = value;	
				// HtmlInputText has no ToolTip property, so the tooltip is written as the HTML
				// title attribute.
				tbEstRunTime.Attributes.Add("title", strTTip);
			}
		}

		/// <summary>
		/// sets the wizard page type - Pkg, Job and AssignSW
		/// </summary>
		public String wizPage
		{
			// Compared exactly with "Pkg"; any other value, including the empty default, is
			// treated as a page other than the package page.
			get
			{
				return m_wizPage;
			}
			set
			{
				m_wizPage = value;
			}
		}

		public Panel BtnCommandPanel
		{
			get
			{
				return div_cmdline;
			}
		}

		public HtmlInputButton BtnCommand
		{
			get
			{
				return btnCmdLine;
			}
		}

		/// <summary>
		/// Get comamandlien client id
		/// </summary>
		public String CommandlineClientID
		{
			get
			{
				return tbCommandLine.ClientID;
			}
		}

		private bool HaveWritePermission
		{
			get{ return m_bWrite; }
			set{ m_bWrite = value; }
		}

		#region Web Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		protected override void OnInit( EventArgs e )
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// InitializeComponent runs before base.OnInit so the click and Load handlers are
			// attached before those events can fire.
			base.OnInit( e );
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{	
			this.btnCmdLine.ServerClick += new System.EventHandler( this.btnCmdLine_ServerClick );
			this.Load += new System.EventHandler( this.Page_Load );
		}
		#endregion


		/// <summary>
		/// Any exception, such as a missing resource key, is logged and swallowed, so the page
		/// still loads, but every step after the failing one is skipped.
		/// </summary>
		private void SetLocalisedStrings()
		{
			try
			{
				lblCommandLine.Text = m_resMgr.GetString( "lblCommandLine" );
				lblEstDiskSpace.Text = m_resMgr.GetString( "lblEstDiskSpace" );
				lblEstRunTime.Text = m_resMgr.GetString( "lblEstRunTime" );
				lblKb.Text = m_resMgr.GetString( "lblKb" );
				lblMinutes1.Text = m_resMgr.GetString ( "minutes" );
				lblMinutes2.Text = m_resMgr.GetString ( "minutes" );
				lblTerminateAfter.Text = m_resMgr.GetString( "lblTerminateAfter" );

				// Access keys are derived from the label text, so the labels must be filled first.
				tbCommandLine.AccessKey = Brareza.Common.UIUtilities.GetAccessKey( lblCommandLine.Text );
				tbEstDiskSpace.AccessKey = Brareza.Common.UIUtilities.GetAccessKey( lblEstDiskSpace.Text );
				tbEstRunTime.Attributes.Add( "AccessKey", Brareza.Common.UIUtilities.GetAccessKey( lblEstRunTime.Text ) );
				tbTerminateAfter.Attributes.Add( "AccessKey", Brareza.Common.UIUtilities.GetAccessKey( lblTerminateAfter.Text ) );
				
				tbCommandLine.ToolTip = m_resMgr.GetString( "tbCommandLineTT" );
				tbEstDiskSpace.ToolTip = m_resMgr.GetString( "tbEstDiskSpaceTT" );
				tbEstRunTime.Attributes.Add( "title", m_resMgr.GetString( "EstRunTime" ) );
			}
			catch( Exception ex )
			{
				// The log entry is the message and stack trace run together, then a comma and the
				// method tag.
				EventLog.ReportError( string.Format(
					"{0}{1},{2}",
					ex.Message,
					ex.StackTrace,
					"ctrlProgramExecutionProperty:SetLocalisedStrings" ) );
			}
		}

		/// <summary>
		/// AdvancedJob wins over WizardType. AdvancedJob shows both panels, adds dirty-marking and
		/// keypress handlers and registers the script. Simple with "Pkg" shows pnlAdvWiz only;
		/// Simple on another page shows pnlAdvWiz1 only and registers the script. Advanced with
		/// "Pkg" shows pnlAdvWiz only; Advanced on another page hides both.
		/// </summary>
		private void RegisterClientScript()
		{
			if( PackageUIMode.Equals( Constants.UIMode.AdvancedJob ) )
			{
				pnlAdvWiz.Visible = true;
				pnlAdvWiz1.Visible = true;
				// These handlers call page-level script functions by name, so the hosting page
				// must provide PageDirtyCtrl_SetDirty and KeyPress.
				tbCommandLine.Attributes.Add( "onchange", "javascript:PageDirtyCtrl_SetDirty(true);" );
				tbCommandLine.Attributes.Add( "onKeyPress", "KeyPress();" );
				tbEstDiskSpace.Attributes.Add( "onchange", "javascript:PageDirtyCtrl_SetDirty(true);" );
				tbEstDiskSpace.Attributes.Add( "onKeyPress", "KeyPress();" );
				tbEstRunTime.Attributes.Add( "onchange", "javascript:PageDirtyCtrl_SetDirty(true);" );
				tbEstRunTime.Attributes.Add( "onKeyPress", "KeyPress();" );
				tbTerminateAfter.Attributes.Add( "onchange", "javascript:PageDirtyCtrl_SetDirty(true);" );
				tbTerminateAfter.Attributes.Add( "onKeyPress", "KeyPress();" );

				ClientScript();
			}
			else if( WizardType.Equals( WizardMode.Simple ) )
			{
				div_cmdline.Visible = false;
				btnCmdLine.Disabled = true;
				// Both wizard modes hide the browse span.
				spBrowse.Visible = false;

				if( wizPage.Equals("Pkg") )
				{
					pnlAdvWiz.Visible = true;
					pnlAdvWiz1.Visible = false;
				}
				else
				{
					pnlAdvWiz.Visible = false;
					pnlAdvWiz1.Visible = true;
					ClientScript();
				}
			}
			else if( WizardType.Equals( WizardMode.Advanced ) )
			{
				div_cmdline.Visible = false;
				btnCmdLine.Disabled = true;
				spBrowse.Visible = false;

				if( wizPage.Equals("Pkg") )
				{
					pnlAdvWiz.Visible = true;
					pnlAdvWiz1.Visible = false;
				}
				else
				{
					pnlAdvWiz.Visible = false;
					pnlAdvWiz1.Visible = false;
				}
			}

			// Write permission is checked only in AdvancedJob mode; returning false from onclick
			// cancels the browse span's click.
			if( PackageUIMode.Equals( Constants.UIMode.AdvancedJob ) && !HaveWritePermission )
			{
				spBrowse.Attributes.Add( "onclick", "return false;" );
			}
		}

		/// <summary>
		/// The script block is bound to the run-time input's onblur through its for and event
		/// attributes, using the rendered client IDs. If the run time does not parse as an integer
		/// it stops. If Terminate After is empty or "0" and the run time is positive, it becomes
		/// twice the run time plus 2: 10 gives 22.
		/// </summary>
		protected void ClientScript()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.AppendFormat("<script language='javascript' for='{0}' event='onblur'>\r\n",this.tbEstRunTime.ClientID);
			sb.AppendFormat("var nEstRunTime = document.getElementById( '{0}' ).value;\r\n", this.tbEstRunTime.ClientID);
			sb.Append(	"if( isNaN( parseInt( nEstRunTime ) ) )\r\nreturn;\r\n" );
			sb.AppendFormat("var tbTerminate = document.getElementById( '{0}' );\r\n",this.tbTerminateAfter.ClientID);
			sb.Append("if( ( tbTerminate.value == '0' || tbTerminate.value == '' ) && nEstRunTime > 0 )\r\n");
			sb.Append("tbTerminate.value = nEstRunTime * 2 + 2;\r\n");
			sb.Append("</script>\r\n");
			// ASP.NET keeps only the first block registered under a key per page, so repeated
			// calls within one request add nothing.
			this.Page.RegisterClientScriptBlock("UIPkgCtrl1", sb.ToString());
		}

		#region Control update code
		/// <summary>
		/// Server TextBoxes use Enabled while HTML inputs use Disabled, hence the inverted value
		/// for the last two. The stored permission is also what RegisterClientScript checks.
		/// </summary>
		public void UpdateUI( bool bHaveWritePermission )
		{
			HaveWritePermission = bHaveWritePermission;

			tbCommandLine.Enabled = HaveWritePermission;
			tbEstDiskSpace.Enabled = HaveWritePermission;
			tbEstRunTime.Disabled = !HaveWritePermission;
			tbTerminateAfter.Disabled = !HaveWritePermission;
		}

		/// <summary>
		/// Terminate After is left as it is.
		/// </summary>
		public void SetDefaults()
		{
			tbCommandLine.Text = "";
			tbEstDiskSpace.Text = "0";
			tbEstRunTime.Value = "0";
		}
		#endregion

		/// <summary>
		/// Throws on the first failing check, in this order: command line, disk space, run time,
		/// terminate time. Run time and terminate time may be blank; disk space has no blank
		/// exception.
		/// </summary>
		public void validate()
		{
			//Command line a mandatory field
			if( tbCommandLine.Text.Trim().Length <= 0 )
			{
				throw new BrireRenException( string.Format(
					m_resMgr.GetString( "errEmptyField" ),
					m_resMgr.GetString( "lblCommandLine" ) ) );
			}
			//EstDiskspace should be numeric (can only be zero digit)
			if( !StringUtils.IsNumeric( tbEstDiskSpace.Text.Trim() ) )
			{
				throw new BrireRenException( string.Format(
					m_resMgr.GetString( "errNonNumeric" ),
					m_resMgr.GetString( "lblEstDiskSpace" ) ) );
			}
			//EsttimatedrunTime should be +ve Numeric
			if( !StringUtils.IsNumeric( tbEstRunTime.Value.Trim() )
				&& tbEstRunTime.Value.Trim().Length > 0 )
			{
				throw new BrireRenException( string.Format(
					m_resMgr.GetString( "errNonNumeric" ),
					m_resMgr.GetString( "lblEstRunTime" ) ) );
			}
			//Terminate after should be numeric if given
			if( !StringUtils.IsNumeric( tbTerminateAfter.Value.Trim() ) )
			{
				if( tbTerminateAfter.Value.Trim().Length > 0 )
				{
					throw new BrireRenException( string.Format(
						m_resMgr.GetString( "errNonNumeric" ),
						m_resMgr.GetString( "lblTerminateAfter" ) ) );
				}
			}
			else
			{
				//Terminate after should not be less than est runtime
				if( StringUtils.IsNumeric(tbEstRunTime.Value.Trim()) && Convert.ToInt32( tbTerminateAfter.Value ) < Convert.ToInt32( tbEstRunTime.Value ) )
				{
					// Reached only when both values are numeric; a run time of 30 with Terminate
					// After 20 ends here.
					throw new BrireRenException( m_resMgr.GetString( "errTerminateToSmall" ) );
				}
			}
		}

		/// <summary>
		/// Collects messages into the caller's collection instead of throwing. The package page
		/// checks only the command line; any other page checks only the numeric fields, so each
		/// page validates its own set.
		/// </summary>
		public bool Validate( StringCollection CollError )
		{
			string strError=string.Empty;   
			if( wizPage.Equals( "Pkg" ) )
			{
				//Command line a mandatory field
				if( tbCommandLine.Text.Trim().Length <= 0 )
				{
					strError =  string.Format(
						m_resMgr.GetString( "errEmptyField" ),
						m_resMgr.GetString( "lblCommandLine" ) );
					CollError.Add(strError);
				}
			}
			else
			{
				//EstDiskspace should be numeric (can only be zero digit)
				if( !StringUtils.IsNumeric( tbEstDiskSpace.Text.Trim() ) )
				{
					strError =string.Format(
						m_resMgr.GetString( "errNonNumeric" ),
						m_resMgr.GetString( "lblEstDiskSpace" ) );
					CollError.Add(strError);
				}
				//EsttimatedrunTime should be +ve Numeric
				if( !StringUtils.IsNumeric( tbEstRunTime.Value.Trim() ) && 
					tbEstRunTime.Value.Trim().Length > 0 )
				{
					strError =string.Format(
						m_resMgr.GetString( "errNonNumeric" ),
						m_resMgr.GetString( "lblEstRunTime" ) );
					CollError.Add(strError);
				}
			
				//Terminate after should be numeric if given
				if( !StringUtils.IsNumeric( tbTerminateAfter.Value.Trim() ) )
				{
					if( tbTerminateAfter.Value.Trim().Length > 0 )
					{
						strError =string.Format(
							m_resMgr.GetString( "errNonNumeric" ),
							m_resMgr.GetString( "lblTerminateAfter" ) );
						CollError.Add(strError);
					}
				}
				else
				{
					//Terminate after should not be less than est runtime
					if( StringUtils.IsNumeric(tbEstRunTime.Value.Trim()) && 
						Convert.ToInt32( tbTerminateAfter.Value ) < Convert.ToInt32( tbEstRunTime.Value ) )
					{
						strError = m_resMgr.GetString( "errTerminateToSmall" );
						CollError.Add(strError);
					}
				}
			}
			// Counts the whole collection, so entries the caller added before this call also make
			// the result false.
			if( CollError.Count !=0)
				return false;
			else
				return true;
		}
	}
}
