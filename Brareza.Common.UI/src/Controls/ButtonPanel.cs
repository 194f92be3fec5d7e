using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Brareza.Common.UI.Controls
{
	/// <summary>
	/// The collection of all of the generic buttons that appear on dialogs.  This class encapsulates buttons like [OK] [Cancel] and [Help].
	/// </summary>
	/// <remarks>
	/// <para>The <see cref="ButtonPanel"/> is the entire collection of buttons that will appear on the panel.  It
	/// holds a <see cref="Button"/> for each <see cref="PanelButton"/>, separated by spacers of non-breaking spaces.
	/// The buttons can be set visible or not, as well as enabled or not.</para>
	/// <para>
	/// When used as a panel for a dialog, this control has several more features.
	/// </para>
	/// <list type="bullet">
	/// <item>
	/// <term>AutoResizing</term>
	/// <description>
	/// Numerous operations can be performed to automatically resize the buttons in the panel.  These operations include making all
	/// of the button's texts the same width and giving all of the buttons the same width.
	/// </description>
	/// </item>
	/// </list>
	/// <para>The following properties control the resizing of the buttons:</para>
	/// <list type="table">
	///		<listheader>
	///			<term>Name</term>
	///			<description>Description</description>
	///		</listheader>
	///		<item>
	///			<term>autoresize</term>
	///			<description>
	///				Indicates if the callbacks that cause reseizing the buttons will be registered or not.
	///				<para>
	///				This property will always be true if either of the following properties is true.  See those for more information.
	///				</para>
	///			</description>
	///		</item>
	///		<item>
	///			<term>makesamesize</term>
	///			<description>
	///				Indicates the buttons all need to be the same size as the largest button.
	///				<para>
	///				Setting makesamesize to true will automatically set autoresize to true.  See <see cref="MakeSameSize"/> for more information.
	///				</para>
	///			</description>
	///		</item>
	///		<item>
	///			<term>makeoptimalsize</term>
	///			<description>
	///				Indicates the buttons need to be the minimum size possible, but all buttons are the same size.
	///				<para>
	///				Setting makeoptimal size to true will automatically set autoresize to true.  See <see cref="MakeOptimalSize"/> for more information.
	///				</para>
	///			</description>
	///		</item>
	///	</list>
	/// </remarks>
	[
	ControlBuilder(typeof(ButtonPanelBuilder)),
	Designer( "Brareza.VSIntegration.Design.ButtonPanelDesigner, Brareza.VSIntegration.Design, Version=6.0.0.0, Culture=neutral, PublicKeyToken=d516cb311cfb6e4f" ),
	ParseChildren(false),
	ToolboxData("<{0}:ButtonPanel runat=\"server\"><Button ID=\"cancelButton\" Text=\"Cancel\"/><Button ID=\"applyButton\" Text=\"Apply\"/><Button ID=\"okButton\" Text=\"Ok\"/></{0}:ButtonPanel>")
	]
	public class ButtonPanel : WebControl, INamingContainer
	{
		#region DefaultPropertyValues
		/// <summary>
		/// Stores all of the default values for the properties that appear in the <see cref="ButtonPanel"/>.
		/// </summary>
		public class DefaultPropertyValues
		{
			/// <summary>
			/// The default value for <see cref="ButtonPanel.Padding"/>.
			/// </summary>
			public const int          Padding    = 1;
			/// <summary>
			/// The default value for <see cref="ButtonPanel.Height"/>.
			/// </summary>
			public static readonly Unit      Height     = Unit.Pixel( 25 );
			/// <summary>
			/// The default value for <see cref="ButtonPanel.Width"/>.
			/// </summary>
			public static readonly Unit      Width      = Unit.Pixel( 50 );
		}
		#endregion DefaultPropertyValues

		#region Constants
		/// <summary>
		/// <para>The tool box data associated with this control the <see cref="ButtonPanel"/> class; this constant is used to configure the Visual Studio Designer.</para>
		/// </summary>
		public const string ToolBoxData = "<{0}:ButtonPanel runat=\"server\"><Button ID=\"cancelButton\" Text=\"Cancel\"/><Button ID=\"applyButton\" Text=\"Apply\"/><Button ID=\"okButton\" Text=\"Ok\"/></{0}:ButtonPanel>";
		/// <summary>
		/// <para>The name of the client-side script which sizes buttons.</para>
		/// </summary>
		public const string ButtonResizeScript_Name  = "ButtonResizeScript";
		#endregion Constants

		#region Fields
		/// <summary>
		/// The sizing flags are plain fields and are not kept in view state. They must be set again
		/// on every request, from markup or code.
		/// </summary>
		private bool                   _autoResize;
		private bool                   _makeSameSize;
		private bool                   _makeOptimalSize;
		private PanelButtonCollection  _buttons;
		/// <summary>
		/// Maps each generated Button to the spacer literal that follows it, so removing a button
		/// also removes its spacer.
		/// </summary>
		private System.Collections.IDictionary _spacers;
		private int                    _padding;
		private string                 _padString;
		#endregion Fields

		#region ResizeAction flags
		/// <summary>
		/// Flags used to pass size information down to the client
		/// </summary>
		[System.Flags]
		public enum ResizeAction
		{
			None = 0x0000,
			/// <summary>Width should only be expanded.</summary>
			EnsureMinWidth = 0x0001,
			/// <summary>Width should be expanded or collaped.</summary>
			MakeSameWidth = 0x0002,
			/// <summary>Width should be set to the widest text in the button collection.</summary>
			MakeOptimalWidth = 0x0004,
		}
		#endregion ResizeAction flags

		#region Constructors
		/// <summary>
		/// Default C-tor.
		/// </summary>
		public ButtonPanel()
		{
			// This must come before Buttons is assigned. The Buttons setter calls ReloadButtons,
			// which adds entries to _spacers.
			_spacers = new System.Collections.Hashtable();
			Buttons = new PanelButtonCollection();
			Height = DefaultPropertyValues.Height;
			Width = DefaultPropertyValues.Width;
			// Padding is set last and builds _padString. Spacers created earlier by the Buttons
			// assignment pick up the new text through the loop in the Padding setter.
			Padding = DefaultPropertyValues.Padding;
		}
		#endregion Constructors
		#region Events
		/// <summary>
		/// <para>The event that gets fired when a button gets clicked on a <see cref="ButtonPanel"/></para>
		/// </summary>
		/// <example>To listen for a the <see cref="ButtonClicked"/> event your dialog:</example>
		/// <para>First declare a handler for the event:</para>
		/// <code>
		/// protected void _ButtonPanel_ButtonClicked( object sender, PanelButtonEventArgs e );
		/// </code>
		/// <para>Next, add the event fire to the constructor of the control:</para>
		/// <code>
		/// ButtonPanel.ButtonClicked += new PanelButtonEventHandler( _ButtonPanel_ButtonClicked );
		/// </code>
		public event PanelButtonEventHandler ButtonClicked;
		#endregion Events
		#region Properties
		/// <summary>
		/// <para>Gets or sets the buttons in the ButtonPanel.</para>
		/// </summary>
		/// <value>The <see cref="Buttons"/> property specifies the collection of buttons on the <see cref="ButtonPanel"/>.
		/// </value>
		/// <seealso cref="PanelButton"/>
		[Category( "Appearance" )]
		[NotifyParentProperty( true )]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		[Description( "The buttons for this ButtonPanel." )]
		public PanelButtonCollection Buttons
		{
			get
			{
				return _buttons;
			}
			set
			{
				// A null collection is rejected because the handlers below, and ReloadButtons,
				// would dereference it.
				if( null == value )
				{
					throw new ArgumentNullException( "value" );
				}

				_buttons = value;
				// Handlers are attached to every collection assigned here, including the one
				// LoadViewState builds, so later changes to the collection keep the child controls
				// in sync.
				_buttons.ButtonAdded   += new PanelButtonEventHandler( buttons_ButtonAdded );
				_buttons.ButtonRemoved += new PanelButtonEventHandler( buttons_ButtonRemoved );
				_buttons.Cleared       += new EventHandler( buttons_Cleared );
				// Child controls are rebuilt from the new collection, so assigning Buttons
				// replaces every generated Button.
				ReloadButtons();
			}
		}

		/// <summary>
		/// Gets or sets the number of non-breaking spaces between buttons.
		/// </summary>
		[Category( "Appearance" )]
		[Description( "The number of non-breaking spaces between buttons on this ButtonPanel." )]
		[Browsable( true )]
		public int Padding
		{
			get
			{
				return _padding;
			}
			set
			{
				// Zero is accepted and gives an empty spacer. Only negative values throw.
				if( 0 > value )
				{
					throw new ArgumentOutOfRangeException( "Padding", value, "Value must be a positive integer." );
				}

				_padding = value;
				StringBuilder sb = new StringBuilder();
				for( int i = 0; i < _padding; i++ )
				{
					// Example: Padding 3 gives "&nbsp;&nbsp;&nbsp;".
					sb.Append( "&nbsp;" );
				}

				_padString = sb.ToString();
				// Spacers that already exist are updated in place, so changing Padding after
				// buttons were added still takes effect.
				foreach( LiteralControl spacer in _spacers.Values )
				{
					spacer.Text = _padString;
				}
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
				return _autoResize;
			}
			set
			{
				// Turning AutoResize off also clears MakeSameSize. MakeOptimalSize keeps its
				// value, but it has no effect in GetResizeFlags while AutoResize is false.
				_autoResize = value;

				// Deal with the dependent properties
				if( AutoResize == false )
				{
					if( MakeSameSize )
					{
						MakeSameSize = false;
					}
				}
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
				return _makeSameSize;
			}
			set
			{
				// Setting this to true switches AutoResize on. That does not recurse, because
				// AutoResize only touches MakeSameSize when it is set to false.
				_makeSameSize = value;
				if( MakeSameSize )
				{
					if( AutoResize == false )
					{
						AutoResize = true;
					}
				}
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
				return _makeOptimalSize;
			}
			set
			{
				// Like MakeSameSize, setting this to true forces AutoResize on.
				_makeOptimalSize = value;
				if( MakeOptimalSize )
				{
					if( AutoResize == false )
					{
						AutoResize = true;
					}
				}
			}
		}
		#endregion
		#region Methods
		#region Serialization

		#region ShouldSerialize
		private bool ShouldSerializePadding()
		{
			// Used by the designer so Padding is written to markup only when it differs from the
			// default of 1.
			return Padding != DefaultPropertyValues.Padding;
		}
		#endregion
		#endregion Serialization
		#region Web Page Processing
		/// <summary>
		/// <para>Processes the parsed subobjects (designer-declared) for this ButtonPanel.</para>
		/// </summary>
		/// <param name="obj">Objects parsed from the declared tags.</param>
		protected override void AddParsedSubObject( object obj )
		{
			// Button tags are mapped to PanelButton by ButtonPanelBuilder. Such tags go into the
			// collection, and its ButtonAdded handler creates the real Button; they are never
			// added to Controls directly.
			if( obj is PanelButton )
			{
				Buttons.Add((PanelButton)obj);
				return;
			}
			base.AddParsedSubObject (obj);
		}

		/// <summary>
		/// <para>Initializes this control.</para>
		/// </summary>
		/// <param name="args">The event data.</param>
		protected override void OnInit( EventArgs args )
		{
			base.OnInit( args );

			// The parsed-subobject framework doesn't set the Page properly, so we reset the page here.
			foreach( Control child in Controls )
			{
				Button button;
				if( child is Button )
				{
					button = (Button)child;
					// Each generated Button gets the page here so it can take part in postback
					// handling.
					button.Page = Page;
				}
			}

			if( AutoResize )
			{
				string script;

				// The shared script file is registered once per page, keyed by type and name, even
				// when several panels enable AutoResize.
				if( false == Page.ClientScript.IsClientScriptBlockRegistered( typeof( ButtonPanel ), ButtonResizeScript_Name ) )
				{
					script = @"<script language=""javascript"" src=""/Brareza/NS/includes/ButtonPanel.js""></script>";
					Page.ClientScript.RegisterClientScriptBlock( typeof( ButtonPanel ), ButtonResizeScript_Name, script );
				}

				// Make sure we only register the script once
				string startupScriptName = ClientID + "." + ButtonResizeScript_Name;
				if( false == Page.ClientScript.IsStartupScriptRegistered( typeof( ButtonPanel ), startupScriptName ) )
				{
					StringBuilder sb = new StringBuilder();
					sb.AppendFormat( @"<script language=""javascript"" id=""{0}"">", startupScriptName );
					sb.Append( '\n' );
					// The flags are passed as an integer. For example, AutoResize with
					// MakeSameSize gives 1 | 2 = 3, and adding MakeOptimalSize gives 7.
					sb.AppendFormat( @"resizeButtons(""{0}"", {1});", ClientID, (int)GetResizeFlags() );
					sb.Append( '\n' );
					sb.Append( "</script>" );
					sb.Append( '\n' );

					Page.ClientScript.RegisterStartupScript( typeof( ButtonPanel ), startupScriptName, sb.ToString() );
				}
			}
		}

		/// <summary>
		/// <para>Saves the state of the page accross postbacks.</para>
		/// </summary>
		/// <returns>Returns an <see cref="object"/> that represents the saved state.</returns>
		protected override object SaveViewState()
		{
			// First, we build an array that holds all of the button information.
			PanelButton[] buttons = Buttons.ToArray();
			// The element order (ID, Text, Enabled, Visible) must match the indices read in
			// LoadViewState.
			object[] buttonData = new object[ Buttons.Count ];
			for( int i = 0; i < Buttons.Count; i++ )
			{
				buttonData[ i ] = new object[]
					{
						buttons[ i ].ID,
						buttons[ i ].Text,
						buttons[ i ].Enabled,
						buttons[ i ].Visible
					};
			}

			// Slot 0 holds the base state and slot 1 holds the button data. LoadViewState depends
			// on this layout.
			return new object[]
				{
					base.SaveViewState(),
					buttonData
				};
		}

		/// <summary>
		/// <para>Loads the state of the page accross postbacks.</para>
		/// </summary>
		/// <param name="savedState">
		/// An <see cref="object"/> that is the same object returned by <see cref="SaveViewState"/>.
		/// This method is used to reset all of the state for this page post-postback.
		/// </param>
		protected override void LoadViewState( object savedState )
		{
			object[] state = savedState as object[];

			// Load base state (Controls collection, etc.)
			base.LoadViewState( state[ 0 ] );

			// Load the button state.
			object[] buttonStates = (object[])state[ 1 ];
			PanelButton[] buttons = new PanelButton[ buttonStates.Length ];
			for( int i = 0; i < buttonStates.Length; i++ )
			{
				object[] buttonState = (object[])buttonStates[ i ];
				string id      = (string)buttonState[ 0 ];
				string text    = (string)buttonState[ 1 ];
				bool   enabled = (bool)buttonState[ 2 ];
				bool   visible = (bool)buttonState[ 3 ];
			
				// Attributes are not restored. Only the four saved values are carried across
				// postbacks.
				buttons[ i ] = new PanelButton( id, text, enabled, visible );
			}

			// Assigning through the setter rebuilds the Button controls from the restored data.
			Buttons = new PanelButtonCollection( buttons );
		}
		#endregion Web Page Processing
		#region Private Methods
		private void NotifyButtonsChanged()
		{
			// Outside the designer there is no site or change service, so this does nothing.
			if( false == DesignMode )
			{
				return;
			}

			IDesignerHost host = (IDesignerHost) Site.GetService( typeof ( IDesignerHost ) );
			IComponentChangeService changeService = (IComponentChangeService) host.GetService( typeof ( IComponentChangeService ) );
			changeService.OnComponentChanged( this, null, null, null );
		}

		/// <summary>
		/// <para>Raises the <see cref="ButtonClicked"/> event.</para>
		/// </summary>
		/// <param name="args">The arguments for this event.</param>
		protected virtual void OnButtonClicked( PanelButtonEventArgs args )
		{
			if( null != ButtonClicked )
			{
				ButtonClicked( this, args );
			}
		}

		private void buttons_Cleared( object sender, EventArgs args )
		{
			// Spacers are cleared along with the controls so the map never refers to controls that
			// were removed.
			Controls.Clear();
			_spacers.Clear();
		}

		private void buttons_ButtonAdded( object sender, PanelButtonEventArgs args )
		{
			PanelButton panelButton = args.Button;
			// Changes to a PanelButton after it is added are reflected on its Button through
			// panelButton_Changed.
			panelButton.Changed += new EventHandler( panelButton_Changed );

			Button button;
			button = FindButton( panelButton );

			// If a Button with the same ID already exists, it is reused and no second spacer is
			// added. IDs act as unique keys.
			if( null == button )
			{
				// If a button doesn't exist for this panel button, create it.
				button = new Button();
				button.ID = panelButton.ID;
				button.Text = panelButton.Text;
				button.Visible = panelButton.Visible;
				button.Enabled = panelButton.Enabled;
				foreach( string key in panelButton.Attributes.Keys )
				{
					button.Attributes[ key ] = panelButton.Attributes[ key ];
				}
				// A fixed left margin is applied to every button, in addition to the
				// non-breaking-space spacers.
				button.Style[ "margin-left" ] = "4px";
				button.Click += new EventHandler( button_Clicked );
				Controls.Add( button );

				// Add a spacer after the button and notify the designer
				LiteralControl spacer = new LiteralControl( _padString );
				// The spacer is keyed by the Button instance, and buttons_ButtonRemoved looks it
				// up the same way.
				_spacers.Add( button, spacer );
				Controls.Add( spacer );
				NotifyDesignerButtonsChanged();
			}
		}

		private void buttons_ButtonRemoved( object sender, PanelButtonEventArgs args )
		{
			PanelButton panelButton = args.Button;
			// Passing a new delegate still unsubscribes, because delegates to the same method on
			// the same target compare equal.
			panelButton.Changed -= new EventHandler( panelButton_Changed );

			Button button;
			button = FindButton( panelButton );

			if( null != button )
			{
				LiteralControl spacer = (LiteralControl) _spacers[ button ];
				_spacers.Remove( button );
				Controls.Remove( button );
				Controls.Remove( spacer );
			}

			// Notify the designer as well
			NotifyDesignerButtonsChanged();
		}

		private void button_Clicked( object sender, EventArgs e )
		{
			Button button = (Button)sender;

			// Find the panel button
			foreach( PanelButton panelButton in Buttons )
			{
				// Clicks are matched to panel buttons by ID, and only the first match raises
				// ButtonClicked.
				if( button.ID == panelButton.ID )
				{
					OnButtonClicked( new PanelButtonEventArgs( panelButton ) );
					break;
				}
			}
		}

		private void panelButton_Changed( object sender, EventArgs args )
		{
			PanelButton panelButton = (PanelButton)sender;
			Button button;

			button = FindButton( panelButton );

			// If no Button is found, for example because the ID changed, all buttons are rebuilt
			// from the collection.
			if( null == button )
			{
				// No button found for this panel - reload buttons and return.
				ReloadButtons();
				return;
			}

			// If a button was found, update it.
			button.Text    = panelButton.Text;
			button.Enabled = panelButton.Enabled;
			button.Visible = panelButton.Visible;
			foreach( string key in panelButton.Attributes.Keys )
			{
				button.Attributes[ key ] = panelButton.Attributes[ key ];
			}
		}
		#endregion Private Methods
		#region Protected Methods
		/// <summary>
		/// <para>Given a <see cref="PanelButton"/> this function gets the client-side ID associated with the button.</para>
		/// </summary>
		/// <remarks>
		/// <para>
		/// This method is designed to be called by the programmer as a way to adjust parts of the button panel on 
		/// client-side.  This allows the programmer manipulate the <see cref="WebControl.Attributes"/> property of the
		/// resulting control (the <see cref="Button"/>).
		/// </para>
		/// </remarks>
		/// <param name="button">The <see cref="PanelButton"/> associated with the clied-side button.</param>
		/// <returns>
		/// <para>A <see cref="string"/> that represents the ID of the button on the client-side as it will be rendered.</para>
		/// </returns>
		public string GetClientSideButtonID( PanelButton button )
		{
			// Example: a panel with ClientID "panel1" and button ID "okButton" gives
			// "panel1_okButton".
			return string.Format( "{0}{1}{2}", ClientID, ClientIDSeparator, button.ID );
		}

		private Table CreateLayoutTable( out TableRow buttonRow )
		{
			Table table = new Table();
			buttonRow = new TableRow();
			table.Rows.Add( buttonRow );
			return table;
		}

		private string GetButtonCellName( PanelButton button )
		{
			return button.ID + "Cell";
		}
		#endregion Protected Methods
		#region Private Methods
		private void NotifyDesignerButtonsChanged()
		{
			if (!DesignMode) 
				return;

			IDesignerHost host = (IDesignerHost)Site.GetService(typeof(IDesignerHost));
			IComponentChangeService compChangeSvc = (IComponentChangeService)host.GetService(typeof(IComponentChangeService));
			compChangeSvc.OnComponentChanged(this, TypeDescriptor.GetProperties(this)["Buttons"], Buttons, Buttons);
		}

		/// <summary>
		/// <para>Given a <see cref="PanelButton"/>, this method finds the <see cref="Button"/> corresponding to it.</para>
		/// </summary>
		/// <param name="panelButton">A <see cref="PanelButton"/> used to reference a <see cref="Button"/> control.</param>
		/// <returns>The <see cref="Button"/> that corresponds to <paramref name="panelButton"/> or <see langword="null"/> if one cannot be found.</returns>
		private Button FindButton( PanelButton panelButton )
		{
			Button button = null;
			foreach( Control control in Controls )
			{
				button = control as Button;
				if( null != button )
				{
					// Matching is by ID only, so the first Button with that ID wins.
					if( button.ID == panelButton.ID )
					{
						return button;
					}
				}
			}
			return null;
		}

		private void ReloadButtons()
		{
			// All child controls are removed, including spacers, before every button in the
			// collection is added again.
			Controls.Clear();
			foreach( PanelButton button in Buttons )
			{
				buttons_ButtonAdded( this, new PanelButtonEventArgs( button ) );
			}
		}

		private ResizeAction GetResizeFlags()
		{
			// With AutoResize off the result is 0, whatever the other flags are set to.
			ResizeAction flags = 0;
			if( AutoResize )
			{
				flags |= ResizeAction.EnsureMinWidth;
				if( MakeSameSize )
				{
					flags |= ResizeAction.MakeSameWidth;
				}
				if( MakeOptimalSize )
				{
					flags |= ResizeAction.MakeOptimalWidth;
				}
			}
			return flags;
		}
		#endregion Private Methods
		#endregion
	}

	/// <summary>
	/// Maps the Button tags inside a <see cref="ButtonPanel"/> to <see cref="PanelButton"/> objects.
	/// </summary>
	public class ButtonPanelBuilder : ControlBuilder
	{
		public override bool AllowWhitespaceLiterals()
		{
			// Whitespace between the tags is not added as literal controls.
			return false;
		}

		public override Type GetChildControlType( string tagName, System.Collections.IDictionary attribs )
		{
			// Tag names are compared case-insensitively, so <Button>, <button> and <BUTTON> all
			// become PanelButton.
			if( tagName.ToLower() == "button" )
			{
				return typeof( PanelButton );
			}

			return base.GetChildControlType( tagName, attribs );
		}
	}
}
