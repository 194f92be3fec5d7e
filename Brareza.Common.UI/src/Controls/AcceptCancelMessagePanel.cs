using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace Brareza.Common.UI.Controls
{
	/// <summary>
	/// A panel that shows an <see cref="AcceptCancelPanel"/> next to a <see cref="MessagePanel"/>.
	/// </summary>
	/// <remarks>
	/// <para>This panel simply encapsulates an <see cref="AcceptCancelPanel"/> and a <see cref="MessagePanel"/>.</para>
	/// </remarks>
	[Designer( "Brareza.VSIntegration.Design.AcceptCancelMessagePanelDesigner, Brareza.VSIntegration.Design, Version=6.0.0.0, Culture=neutral, PublicKeyToken=d516cb311cfb6e4f" )]
	public class AcceptCancelMessagePanel : WebControl, INamingContainer
	{
		#region Fields
		/// <summary>
		/// Both children are created lazily by their property getters, so they exist even before
		/// CreateChildControls runs.
		/// </summary>
		private AcceptCancelPanel _acceptCancelPanel;
		private MessagePanel      _messagePanel;
		#endregion // Fields
		#region Constructors
		/// <summary>
		/// Default C-tor.
		/// </summary>
		public AcceptCancelMessagePanel()
		{
		}
		#endregion // Constructors
		#region Events
		/// <summary>
		/// Fired when the Accept button is clicked.
		/// </summary>
		public event EventHandler AcceptClicked
		{
			add
			{
				// This forwards to the nested panel's event. Handlers can be attached before child
				// controls are built because the getter creates the panel on first use.
				AcceptCancelPanel.AcceptClick += value;
			}
			remove
			{
				AcceptCancelPanel.AcceptClick -= value;
			}
		}
		/// <summary>
		/// Fired when the Cancel button is clicked.
		/// </summary>
		public event EventHandler CancelClicked
		{
			add
			{
				// Forwards the same way as AcceptClicked, subscribing straight on the nested
				// panel.
				AcceptCancelPanel.CancelClick += value;
			}
			remove
			{
				AcceptCancelPanel.CancelClick -= value;
			}
		}
		#endregion Events
		#region Methods
		/// <summary>
		/// Builds the layout table that holds the <see cref="AcceptCancelPanel"/> and the <see cref="MessagePanel"/>.
		/// </summary>
		protected override void CreateChildControls()
		{
			Table tableLayout = new Table();
			// The table joins the control tree before its rows are filled, so the children below
			// are added under a control that is already in the tree.
			Controls.Add( tableLayout );
			tableLayout.Width = Unit.Percentage( 100 );

			TableRow tr = new TableRow();
			tableLayout.Rows.Add( tr );

			TableCell buttonCell = new TableCell();
			tr.Cells.Add( buttonCell );

			buttonCell.VerticalAlign = VerticalAlign.Top;

			// This fixed ID, under this INamingContainer, gives the nested buttons stable client
			// names across postbacks. Changing it changes every rendered name beneath it.
			AcceptCancelPanel.ID = "acceptCancel";				
			buttonCell.Controls.Add( AcceptCancelPanel );
			buttonCell.Width = Unit.Percentage( 40 );

			TableCell messageCell = new TableCell();
			tr.Cells.Add( messageCell );
			messageCell.Width = Unit.Percentage( 60 );

			// Fixed for the same reason as "acceptCancel": it keeps the message panel's naming
			// stable.
			MessagePanel.ID = "messagePanel";
			messageCell.Controls.Add( MessagePanel );
		}

		/// <summary>
		/// Ensures the child controls exist before the control is initialized.
		/// </summary>
		/// <param name="e">The event data.</param>
		protected override void OnInit( EventArgs e )
		{
			// The children are built during Init, ahead of view state loading and postback event
			// handling, so the nested panels take part in both.
			EnsureChildControls();
			base.OnInit( e );
		}

		#endregion Methods
		#region Properties

		/// <summary>
		/// <para>The <see cref="AcceptCancelPanel"/> that is nested inside this panel.</para>
		/// </summary>
		/// <value>An instance of a <see cref="AcceptCancelPanel"/> object.</value>
		[Category( "Child Controls" )]
		[Description( "The AcceptCancelPanel which is nested inside this panel." )]
		public virtual AcceptCancelPanel AcceptCancelPanel
		{
			get
			{
				// Created on first access and reused after that. The same instance is the one
				// CreateChildControls places in the layout.
				if( null == _acceptCancelPanel )
				{
					_acceptCancelPanel = new AcceptCancelPanel();
				}
				return _acceptCancelPanel;
			}
		}

		/// <summary>
		/// <para>Gets or sets the <see cref="AcceptStyle"/> for this panel.</para>
		/// </summary>
		/// <remarks>
		/// <para>This property is used for shortcuts -- it is simply a pass-through to the same property on the
		/// <see cref="AcceptCancelPanel"/>.  See documentation on the <see cref="AcceptCancelPanel"/> for documentation
		/// on the <see cref="AcceptCancelPanel.AcceptStyle"/> property.</para>
		/// </remarks>
		/// <value>The <see cref="AcceptStyle"/> for this panel.</value>
		[Category( "Appearance" )]
		[Description( "The style of the accept button." )]
		public AcceptStyle AcceptStyle
		{
			get
			{
				// This is a pass-through only. No value is stored here, so the nested panel's own
				// rules for AcceptStyle apply.
				return AcceptCancelPanel.AcceptStyle;
			}
			set
			{
				AcceptCancelPanel.AcceptStyle = value;
			}
		}

		/// <summary>
		/// Gets or sets whether or not button resizing will occur.  This does not automatically turn on <see cref="MakeSameSize"/> and
		/// <see cref="MakeOptimalSize"/> properties.
		/// </summary>
		[Browsable( true )]
		[Category( "Appearance" )]
		[Description( "Automatically resize buttons?" )]
		[DefaultValue( false )]
		[RefreshProperties( RefreshProperties.Repaint )]
		public bool AutoResize
		{
			get
			{
				// Pass-through. The dependency rules between AutoResize and the two sizing flags
				// are enforced by the nested panel, not here.
				return AcceptCancelPanel.AutoResize;
			}
			set
			{
				AcceptCancelPanel.AutoResize = value;
			}
		}

		/// <summary>
		/// Gets or sets whether or not the buttons will be sized to the size of the largest button.  This requires
		/// <see cref="AutoResize"/> to be <see langword="true"/>.
		/// </summary>
		[Browsable( true )]
		[Category( "Appearance" )]
		[Description( "Automatically make the buttons on this panel the same size?" )]
		[DefaultValue( false )]
		[RefreshProperties( RefreshProperties.Repaint )]
		public bool MakeSameSize
		{
			get
			{
				// Pass-through. Whether this also switches AutoResize on depends on the nested
				// panel.
				return AcceptCancelPanel.MakeSameSize;
			}
			set
			{
				AcceptCancelPanel.MakeSameSize = value;
			}
		}

		/// <summary>
		/// Gets or sets whether or not the buttons will be sized by the longest text on all of the buttons.  This requires
		/// <see cref="AutoResize"/> to be <see langword="true"/>.
		/// </summary>
		[Browsable( true )]
		[Category( "Appearance" )]
		[Description( "Automatically make the buttons on this panel their optimal size?" )]
		[DefaultValue( false )]
		[RefreshProperties( RefreshProperties.Repaint )]
		public bool MakeOptimalSize
		{
			get
			{
				return AcceptCancelPanel.MakeOptimalSize;
			}
			set
			{
				AcceptCancelPanel.MakeOptimalSize = value;
			}
		}

		/// <summary>
		/// <para>The <see cref="MessagePanel"/> that is nested inside this panel.</para>
		/// </summary>
		/// <value>An instance of a <see cref="MessagePanel"/> object.</value>
		[Category( "Child Controls" )]
		[Description( "The MessagePanel which is nested inside this panel." )]
		public virtual MessagePanel MessagePanel
		{
			get
			{
				if( null == _messagePanel )
				{
					_messagePanel = new MessagePanel();
				}
				return _messagePanel;
			}
		}

		/// <summary>
		/// <para>Gets the <see cref="MessagePanel.StatusMessages"/> for this panel.</para>
		/// </summary>
		/// <remarks>
		/// <para>See the documentation on <see cref="MessagePanel"/> for more information on this property.</para>
		/// </remarks>
		/// <value>The <see cref="MessagePanel"/> collection of messages for this panel.</value>
		[Browsable( false )]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public StringCollection StatusMessages
		{
			get
			{
				// This returns the nested panel's live collection, so adding to it changes what
				// that panel shows.
				return MessagePanel.StatusMessages;
			}
		}

		/// <summary>
		/// Gets the <see cref="MessagePanel.WarningMessages"/> for this panel.
		/// </summary>
		/// <remarks>
		/// <para>See the documentation on <see cref="MessagePanel"/> for more information on this property.</para>
		/// </remarks>
		/// <value>The <see cref="MessagePanel"/> collection of messages for this panel.</value>
		[Browsable( false )]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public StringCollection WarningMessages
		{
			get
			{
				return MessagePanel.WarningMessages;
			}
		}

		/// <summary>
		/// Gets the <see cref="MessagePanel.ErrorMessages"/> for this panel.
		/// </summary>
		/// <remarks>
		/// <para>See the documentation on <see cref="MessagePanel"/> for more information on this property.</para>
		/// </remarks>
		/// <value>The <see cref="MessagePanel"/> collection of messages for this panel.</value>
		[Browsable( false )]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public StringCollection ErrorMessages
		{
			get
			{
				return MessagePanel.ErrorMessages;
			}
		}

		#endregion Properties
	}
}
