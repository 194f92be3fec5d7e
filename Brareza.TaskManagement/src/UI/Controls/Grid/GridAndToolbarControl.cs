using System;
using System.Runtime.InteropServices;
using System.Web.UI.WebControls;
using Brareza.WebControls;
using Brareza.NS.Utilities;

namespace Brareza.TaskManagement.UI.Controls.Grid
{
	/// <summary>
	/// Summary description for GridAndToolbarControl.
	/// </summary>
	[Guid( "10153314-46d7-4e43-b801-068fe4b1bec1" )]
	public class GridAndToolbarControl : Panel
	{
		public ToolbarControl Toolbar
		{
			get
			{
				EnsureChildControls();
				return m_toolbar;
			}
		}

        // Returns the toolbar without creating the child controls first.
        public ToolbarControl ToolbarNoEnsureChildControls
        {
            get
            {
                return m_toolbar;
            }
        }

		public BrarezaGridControl Grid
		{
			get
			{
				EnsureChildControls();
				return m_grid;
			}
		}

		public BrarezaGridControlOptions Options
		{
			get
			{
				EnsureChildControls();

				return m_grid.Options;
			}
			set
			{
				EnsureChildControls();

				m_grid.Options = value;
			}
		}

		public DropDownList DropGroupBy
		{
			get
			{
				EnsureChildControls();
				return m_dropGroupBy;
			}
		}

		public TimerTextBox TextSearch
		{
			get
			{
				EnsureChildControls();
				return m_textSearch;
			}
		}

		public GridRefreshToolbarControl RefreshControl
		{
			get
			{
				// Returns the field directly; it exists from construction, so no
				// EnsureChildControls call is needed.
				return m_refresh;
			}
		}

		public GridOptionsToolbarControl OptionsControl
		{
			get
			{
				return m_optionsControl;
			}
			set
			{
				m_optionsControl = value;
			}
		}

		public bool ShowGroupBy
		{
			get
			{
				EnsureChildControls();

				OptionsControl.ShowGroupByMenuItem = false;

				return m_dropGroupBy.Visible;
			}
			set
			{
				EnsureChildControls();

				m_dropGroupBy.Visible = value;
				OptionsControl.ShowGroupByMenuItem = false;
			}
		}

		/// <summary>
		/// Script name of the grid object. It needs the control tree because client IDs depend on
		/// the page.
		/// </summary>
		public string ClientSideGridObject
		{
			get
			{
				if( null == Page )
				{
					throw new Exception( "This control must have been added to the control tree and have a ClientID before you can access this property" );
				}

				// make sure children are built since the inner grid really determines this value
				EnsureChildControls();

				return m_grid.ClientSideGridObject;
			}
		}

		protected ToolbarControl m_toolbar = new ToolbarControl();
		protected BrarezaGridControl m_grid = new BrarezaGridControl();
		protected DropDownList m_dropGroupBy = new DropDownList();
		protected TimerTextBox m_textSearch = new TimerTextBox();
		protected GridRefreshToolbarControl m_refresh = new GridRefreshToolbarControl();
		protected GridOptionsToolbarControl m_optionsControl = new GridOptionsToolbarControl();

		private static readonly BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager( typeof( GridAndToolbarControl ) );

		public GridAndToolbarControl() : base()
		{
			m_dropGroupBy.CssClass = "AGridToolbarTextPrompt";
		}

		protected override void CreateChildControls()
		{
			base.CreateChildControls();

			// make sure these controls are set to ID The Grid Toolbar
			m_toolbar.ID = "t";
			Controls.Add( m_toolbar );
			// View state is kept so the toolbar's children restore their state on postback.
			m_toolbar.EnableViewState = true; // enable view state so we save and reload the state

			// create the grid
			m_grid.ID = "g";
			Controls.Add( m_grid );
			// When the grid applies personalization, the toolbar group-by list follows the new
			// GroupBy.
			m_grid.OnPersonalizationSet += new BrarezaGridControlPersonalizationSetDelgate( OnGridPersonalizationSet );

			// create the column selection control
			m_optionsControl.ID = "m_optionsControl";
			m_toolbar.RightControls.Add( m_optionsControl );
			m_optionsControl.ShowGroupBy = false;

			// create the drop down list that determines what column to group by
			m_dropGroupBy.ID = "m_dropGroupBy";
			m_toolbar.RightControls.Add( m_dropGroupBy );

			// create the search box
			m_textSearch.ID = "m_textSearch";
			m_toolbar.RightControls.Add( m_textSearch );
			m_textSearch.PromptText = _rm.GetString( "search" );

			// create the refresh control
			m_refresh.ID = "m_refresh";
			m_toolbar.RightControls.Add( m_refresh );
		}

		/// <summary>
		/// Selects the item whose value equals the grid's GroupBy ordinal. If none matches, the
		/// selection is left unchanged.
		/// </summary>
		private void OnGridPersonalizationSet( BrarezaGridControlOptions options )
		{
			for( int i = 0; i < m_dropGroupBy.Items.Count; ++i )
			{
				if( int.Parse( m_dropGroupBy.Items[ i ].Value ) == options.GroupBy )
				{
					// found it, select it and return
					m_dropGroupBy.SelectedIndex = i;
					return;
				}
			}
		}

		protected override void OnLoad( EventArgs e )
		{
			base.OnLoad( e );

			// make sure the child controls have been created
			EnsureChildControls();

			// send the grid to the options control
			m_optionsControl.GridObjectClientId = m_grid.ClientSideGridObject;

			// set the refresh command
			m_refresh.ClientSideRefreshScript = string.Format( "{0}.refresh()", ClientSideGridObject );
		}

		protected override void OnPreRender( EventArgs e )
		{
			base.OnPreRender( e );

			// set up the options window
			m_optionsControl.OptionsWindow.Options.Options = Options;

			// update the group by dropdown list
			UpdateGroupByDropDown();

			// enable the text search on server action
			m_textSearch.ClientSideOnProcess = string.Format( "{0}Search", ClientID );	

			// add onchange handler to apply the selected grouping
			m_dropGroupBy.Attributes[ "onchange" ] = string.Format( "{0}GroupBy(this)", ClientID );
		}

		public virtual void UpdateGroupByDropDown()
		{
			// fill the drop down list of groupable columns
			int selectedValue = -1;
			// Remembers the current selection before the list is rebuilt. An empty value means no
			// selection, which is treated as -1.
			if( string.Empty != m_dropGroupBy.SelectedValue )
			{
				selectedValue = int.Parse( m_dropGroupBy.SelectedValue );
			}
			m_dropGroupBy.Items.Clear();
			// The first item doubles as the prompt and as "no grouping" (-1).
			m_dropGroupBy.Items.Add( new ListItem( _rm.GetString( "groupBy" ), "-1" ) );

			if( null != m_grid.Options )
			{
				// Counting starts before the AllowGroupBy check, so ordinals always match the
				// grid's column positions.
				int ordinal = 0;
				foreach( BrarezaGridColumn column in m_grid.Options.Columns )
				{
					if( column.AllowGroupBy )
					{
						// Values are positions in the full column list, counting columns that
						// cannot be grouped. For example, the third column gets "2".
						m_dropGroupBy.Items.Add( new ListItem( column.Name, ordinal.ToString() ) );
					}

					// next index
					++ordinal;
				}
			}

			// look for the selected value
			for( int i = 0; i < m_dropGroupBy.Items.Count; ++i )
			{
				if( int.Parse( m_dropGroupBy.Items[ i ].Value ) == selectedValue )
				{
					// found it, select it and return
					m_dropGroupBy.SelectedIndex = i;
					return;
				}
			}
		}

		protected override void Render( System.Web.UI.HtmlTextWriter writer )
		{
			// sub-class control generation
			base.Render( writer );

			// decorate the control with some script
			writer.WriteLine( "<script type=\"text/javascript\">" );
			writer.WriteLine( @"
				function {0}Search( ctrl, value )
				{{
					// set the filter with the search text
					{1}.setFilter( value, true );
				}}

				function {0}GroupByStyle( ctrl )
				{{
					// this can be null if we aren't rendering the group-by drop-down list.
					if( ctrl )
					{{
						// adjust style based on selected value
						var value = parseInt( ctrl.value );
						if( -1 != value )
							ctrl.className = 'AGridToolbarText';
						else
							ctrl.className = 'AGridToolbarTextPrompt';
					}}
				}}

				function {0}GroupBy( ctrl )
				{{
					// set the style
					{0}GroupByStyle( ctrl );

					// see what option was selected
					var value = parseInt( ctrl.value );
					if( -1 != value )
						ctrl.className = 'AGridToolbarText';
					else
						ctrl.className = 'AGridToolbarTextPrompt';

					{1}.setGroupBy( value, true );
				}}

				// always call this once to initialize the style.
				{0}GroupByStyle( document.getElementById( '{2}' ) );

				",
				ClientID,
				ClientSideGridObject,
				m_dropGroupBy.ClientID );
			writer.WriteLine( "</script>" );
		}
	}
}
