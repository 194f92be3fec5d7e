using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using Brareza.SV.Resources;
using ResizeAction = Brareza.Common.UI.Controls.ButtonPanel.ResizeAction;

namespace Brareza.Common.UI.Controls
{	
	/// <summary>
	/// Summary description for AcceptCancelPanel.
	/// </summary>
	[System.ComponentModel.Designer("Brareza.VSIntegration.Design.AcceptCancelPanelDesigner, Brareza.VSIntegration.Design, Version=6.0.0.0, Culture=neutral, PublicKeyToken=d516cb311cfb6e4f")]
	public class AcceptCancelPanel : WebControl, INamingContainer
	{
		private Button						_acceptButton;
		private LiteralControl				_buttonSpacer;
		private Button						_cancelButton;
		private ResourceManagerEx			_resources;
		private AcceptStyle					_style	= AcceptStyle.Apply;
		private bool						_autoResize;
		private bool						_makeSameSize;
		private bool						_makeOptimalSize;

		/// <summary>
		/// AcceptCancelPanel
		/// </summary>
		public AcceptCancelPanel()
		{
			_resources = new ResourceManagerEx( typeof( AcceptCancelPanel ) );
		}

		#region Protected Methods
		/// <summary>
		/// CreateChildControls
		/// </summary>
		protected override void CreateChildControls()
		{
			//create the accept button
			AcceptButton.ID = "acceptButton";
			// Same text rule as the AcceptStyle setter: Ok uses the OK resource, any other style
			// uses Apply.
			if( AcceptStyle == AcceptStyle.Ok )
			{
				AcceptButton.Text = _resources.GetString( ResourceNames.OkButtonText );
			}
			else
			{
				AcceptButton.Text = _resources.GetString( ResourceNames.ApplyButtonText );
			}
			Controls.Add( AcceptButton );

			//create space to separate accept and cancel
			_buttonSpacer = new LiteralControl( PadString );
			Controls.Add( _buttonSpacer );

			//create the cancel button
			CancelButton.ID = "cancelButton";
			CancelButton.Text = _resources.GetString( ResourceNames.CancelButtonText );
			Controls.Add( CancelButton );
		}

		/// <summary>
		/// OnInit
		/// </summary>
		/// <param name="e"></param>
		protected override void OnInit(System.EventArgs e)
		{
			// Children are created in OnInit so the buttons are in the tree before view state and
			// postback events are processed, which lets Click handlers fire.
			EnsureChildControls();
			base.OnInit (e);
		}

		/// <summary>
		/// OnPreRender
		/// </summary>
		/// <param name="args"></param>
		protected override void OnPreRender(System.EventArgs args)
		{
			base.OnPreRender (args);

			if( AutoResize )
			{
				//include auto resize script if necessary
				if( !Page.ClientScript.IsClientScriptBlockRegistered(typeof(AcceptCancelPanel), "ButtonResize_nonlocalized" ) )
				{
					string script = Scripts.GetScript( "ButtonResize_nonlocalized" );
					Page.ClientScript.RegisterClientScriptBlock(typeof(AcceptCancelPanel), "ButtonResize_nonlocalized", script );
				}
				// set a flag on the page indicating that we already have rendered this button panel
				string ack = ClientID + ".ButtonResizeScript";
				if ( !Page.ClientScript.IsStartupScriptRegistered( typeof(AcceptCancelPanel), ack ) )
				{
					string script = Scripts.GetTemplateScript(	"CallResizeButtons_nonlocalized",
						ack,
						ClientID,
						(int)GetResizeFlags() );
					Page.ClientScript.RegisterStartupScript( typeof(AcceptCancelPanel), ack, script );
				}
			}

			// Widths are cleared after the scripts are registered, so the server never sends a
			// fixed width and sizing is left to the client script.
			ResetButtonSize();
		}

		/// <summary>
		/// Reset the current button size
		/// </summary>
		private void ResetButtonSize()
		{
			// put back to default - necessary to prevent
			// buttons inheriting width property
			AcceptButton.Width = Unit.Empty;
			CancelButton.Width = Unit.Empty;
		}
		#endregion

		#region Properties
		/// <summary>
		/// AcceptStyle
		/// </summary>
		[Category("Appearance"),
		Description("The style of the accept button.")]
		public AcceptStyle AcceptStyle
		{
			get
			{
				return _style;
			}
			set
			{
				_style = value;
				if( _style == AcceptStyle.Ok )
				{
					AcceptButton.Text = _resources.GetString( ResourceNames.OkButtonText );
				}
				else
				{
					AcceptButton.Text = _resources.GetString( ResourceNames.ApplyButtonText );
				}
			}
		}

		/// <summary>
		/// AcceptButton
		/// </summary>
		[Category("Child Controls"),
		NotifyParentProperty(true),
		Description("The accept Button which is nested inside this panel.")]
		public Button AcceptButton
		{
			get
			{
				// Created lazily so that AcceptStyle and the events can be used before
				// CreateChildControls runs.
				if( null == _acceptButton)
				{
					_acceptButton = new Button();
				}
				return _acceptButton;
			}
		}

		/// <summary>
		/// CancelButton
		/// </summary>
		[Category("Child Controls"),
		NotifyParentProperty(true),
		Description("The cancel Button which is nested inside this panel.")]
		public Button CancelButton
		{
			get
			{
				if( null == _cancelButton)
				{
					_cancelButton = new Button();
				}
				return _cancelButton;
			}
		}

		/// <summary>
		/// Automatically resize buttons?
		/// </summary>
		[Category("Appearance"),
		Browsable(true),
		RefreshProperties(RefreshProperties.Repaint ),
		DefaultValue(false),
		Description("Automatically resize buttons?")]
		public bool AutoResize
		{
			get
			{
				return _autoResize;
			}
			set
			{
				_autoResize = value;

				// uncheck set to same size	when auto resize goes off
				if( !AutoResize && MakeSameSize )
					MakeSameSize = false;
			}
		}

		/// <summary>
		/// Automatically make the size of all the accept buttons the same?
		/// </summary>
		[Category("Appearance"),
		Browsable(true),
		RefreshProperties(RefreshProperties.Repaint ),
		DefaultValue(false),
		Description("Automatically make the buttons on this panel the same size?")]
		public bool MakeSameSize
		{
			get
			{
				return _makeSameSize;
			}
			set
			{
				_makeSameSize = value;

				// ensure if set to same size checked, that
				// automatic resizing is also checked
				if( MakeSameSize && !AutoResize )
					AutoResize = true;
			}
		}

		/// <summary>
		/// Optimal size
		/// </summary>
		[Category("Appearance"),
		Browsable(true),
		DefaultValue(false),
		RefreshProperties(RefreshProperties.Repaint ),
		Description("Automatically make the buttons on this panel their optimal size?")]
		public bool MakeOptimalSize
		{
			get
			{
				return _makeOptimalSize;
			}
			set
			{
				_makeOptimalSize = value;

				// ensure if set to optimal width checked, that
				// automatic resizing is also checked
				if( MakeOptimalSize && !AutoResize )
					AutoResize = true;
			}
		}

		/// <summary>
		/// Space between the buttons
		/// </summary>
		protected string PadString
		{
			get
			{
				return "&nbsp;";
			}
		}

		/// <summary>
		/// Properies that are set that define the way the buttons are resized
		/// </summary>
		/// <returns></returns>
		private ResizeAction GetResizeFlags()
		{
			// Each flag is one bit; with AutoResize and MakeSameSize set, the result is
			// EnsureMinWidth|MakeSameWidth. With AutoResize off it stays 0 whatever the others
			// are.
			ResizeAction resizeResult = 0;	// defaults to all false(0 == none)

            if (this.AutoResize)
            {
                resizeResult |= ResizeAction.EnsureMinWidth;

                if (this.MakeSameSize)
                {
                    resizeResult |= ResizeAction.MakeSameWidth;
                }

                if (this.MakeOptimalSize)
                {
                    resizeResult |= ResizeAction.MakeOptimalWidth;
                }
            }

			return resizeResult;
		}

		#endregion

		#region Events
		/// <summary>
		/// AcceptClick
		/// </summary>
		public event System.EventHandler AcceptClick
		{
			// Handlers go straight onto the child button, so subscribers receive the Button as
			// sender, not the panel.
			add		{ AcceptButton.Click += value; }
			remove	{ AcceptButton.Click -= value; }
		}

		/// <summary>
		/// CancelClick
		/// </summary>
		public event System.EventHandler CancelClick
		{
			add		{ CancelButton.Click += value; }
			remove	{ CancelButton.Click -= value; }
		}
		#endregion

		#region ResourceNames
		/// <summary>
		/// Resource names
		/// </summary>
		private class ResourceNames
		{
			/// <summary>
			/// OkButtonText
			/// </summary>
			public const string			OkButtonText	= "OkButtonText";

			/// <summary>
			/// ApplyButtonText
			/// </summary>
			public const string			ApplyButtonText	= "ApplyButtonText";

			/// <summary>
			/// CancelButtonText
			/// </summary>
			public const string			CancelButtonText= "CancelButtonText";
		}
		#endregion
	}
}
