using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Web.UI;
using System.Web.UI.WebControls;
using Brareza.WebControls;
using Brareza.NS.Utilities;

namespace Brareza.TaskManagement.UI.Controls.Grid
{
	/// <summary>
	/// Summary description for BrarezaGridOptionsControl.
	/// </summary>
	[Guid( "18efc61b-d3c3-4a59-98f7-723acf475199" )]
	public class BrarezaGridOptionsControl : Panel, INamingContainer
	{
		public BrarezaGridControlOptions Options
		{
			get
			{
				return m_options;
			}
			set
			{
				// Child controls must exist before the check boxes are rebuilt, and the bottom
				// panel they go into is made there.
				EnsureChildControls();

				// Setting the options rebuilds the check boxes at once, so each assignment
				// replaces the previous set.
				m_options = value;

				BuildControlsForOptions();
			}
		}

		public bool ShowGroupBy
		{
			get
			{
				EnsureChildControls();

				return m_dropGroup.Visible;
			}
			set
			{
				EnsureChildControls();

				// The label and the list always share one visibility, and the rendered script
				// reports it as g_<ClientID>UpdateGroupBy.
				m_labelGroup.Visible = m_dropGroup.Visible = value;
			}
		}

		protected BrarezaGridControlOptions m_options;

		protected Panel m_panelTop = new Panel();
		protected Panel m_panelBottom = new Panel();

		protected Table m_tableChecks = new Table();

		protected Label m_labelMax = new Label();
		protected DropDownList m_dropMax = new DropDownList();

		protected Label m_labelGroup = new Label();
		protected DropDownList m_dropGroup = new DropDownList();

		protected Dictionary<string, CheckBox> m_checks = new Dictionary<string, CheckBox>();

		private static readonly BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager( typeof( BrarezaGridOptionsControl ) );

		public BrarezaGridOptionsControl( ) : base()
		{
			Style[ "padding" ] = "8px";
		}

		protected override void CreateChildControls()
		{
			// create the top panel
			m_panelTop.ID = "m_panelTop";
			Controls.Add( m_panelTop );

			// create additional controls in the top panel
			m_labelMax.ID = "m_labelMax";
			m_panelTop.Controls.Add( m_labelMax );

			m_dropMax.ID = "m_dropMax";
			m_panelTop.Controls.Add( m_dropMax );

			m_labelGroup.ID = "m_labelGroup";
			m_panelTop.Controls.Add( m_labelGroup );

			m_panelTop.Style[ "padding-left" ] = "3px";

			m_dropGroup.ID = "m_dropGroup";
			m_panelTop.Controls.Add( m_dropGroup );

			// create the bottom panel
			m_panelBottom.ID = "m_panelBottom";
			Controls.Add( m_panelBottom );

			// build the column checks
			if( null != m_options )
			{
				BuildControlsForOptions();
			}
		}

		protected override void OnLoad( EventArgs e )
		{
			base.OnLoad( e );

			EnsureChildControls();

			// Items survive postbacks through view state, so the list is only filled on a first
			// load. A non-empty list also keeps the label text and styles.
			if( 0 == m_dropMax.Items.Count )
			{
				m_labelMax.Text = _rm.GetString( "maxRecords" );
				m_labelGroup.Text = _rm.GetString( "groupBy" );

				m_dropMax.Items.Add( new ListItem( "100", "100" ) );
				m_dropMax.Items.Add( new ListItem( "500", "500" ) );
				m_dropMax.Items.Add( new ListItem( "1000", "1000" ) );
				// The "all" choice stands for an effectively unlimited count, so it can still be
				// compared as a number like the other items.
				m_dropMax.Items.Add( new ListItem( _rm.GetString( "all" ), "1000000" ) );

				// set up some styling hints on these controls
				m_labelMax.Style[ "font-family" ] = "verdana";
				m_labelMax.Style[ "font-size" ] = "11px";

				m_dropMax.Style[ "font-family" ] = "verdana";
				m_dropMax.Style[ "font-size" ] = "11px";
			}		
		}

		protected override object SaveViewState( )
		{
			// The options object goes into view state with the control's own state, so it must be
			// serializable. The order must match LoadViewState: options first, base state second.
			return new object[] {
				m_options,
				base.SaveViewState( ) };
		}

		protected override void LoadViewState( object savedState )
		{
			object[] states = ( object[] )savedState;

			// Check boxes are not rebuilt here; only the stored options come back.
			m_options = ( BrarezaGridControlOptions )states[ 0 ];

			base.LoadViewState( states[ 1 ] );
		}

		/// <summary>
		/// Rebuilds the column check boxes and the group-by list from m_options. m_options must not
		/// be null.
		/// </summary>
		protected virtual void BuildControlsForOptions()
		{
			// clear the bottom panel
			m_panelBottom.Controls.Clear();
			m_checks.Clear();

			// create the table that will contain the checkboxes
			Table table = new Table();
			table.ID = "t";
			m_panelBottom.Controls.Add( table );

			// create the first row of the table
			table.Rows.Add( new TableRow() );
			table.Rows[ 0 ].Cells.Add( new TableCell() );
			// The heading row spans both check box columns.
			table.Rows[ 0 ].Cells[ 0 ].ColumnSpan = 2;

			// create the heading above the table
			SectionHeadingControl heading = new SectionHeadingControl();
			heading.ID = "h";
			table.Rows[ 0 ].Cells[ 0 ].Controls.Add( heading );
			heading.Text = _rm.GetString( "selectColumns" );

			// fill the drop down list of groupable columns
			m_dropGroup.Items.Clear();
			// Value -1 means no grouping; OnPreRender compares it with GroupBy.
			m_dropGroup.Items.Add( new ListItem( _rm.GetString( "none" ), "-1" ) );

			// add a check box for each column
			int colIndex = 0;
			foreach( BrarezaGridColumn column in m_options.Columns )
			{
				// append a check box for the column.  skip columns with no name
				if( string.Empty != column.Name )
				{
					// create a new check box for the column
					CheckBox check = new CheckBox();
					check.ID = string.Format( "Check{0}", colIndex );

					// set up some styling hints on these controls
					check.Style[ "font-family" ] = "verdana";
					check.Style[ "font-size" ] = "11px";

					// Check boxes are laid out two per row below the heading row. For example,
					// colIndex 3 goes to row 2, second cell.
					int rowIndex = colIndex / 2 + 1;
					int halfIndex = colIndex % 2;

					// Adds rows, each with two cells, until the target row exists.
					while( rowIndex >= table.Rows.Count )
					{
						table.Rows.Add( new TableRow() );
						table.Rows[ table.Rows.Count - 1 ].Cells.Add( new TableCell() );
						table.Rows[ table.Rows.Count - 1 ].Cells.Add( new TableCell() );
					}
					table.Rows[ rowIndex ].Cells[ halfIndex ].Controls.Add( check );

					check.Text = column.Name;
					// Keyed by data column. Two columns with the same DataColumn make Add throw.
					m_checks.Add( column.DataColumn, check );

					if( column.AllowGroupBy )
					{
						m_dropGroup.Items.Add( new ListItem( column.Name, m_options.Columns.IndexOf( column ).ToString() ) );
					}

					// next column
					++colIndex;
				}
			}
		}

		protected override void OnPreRender( EventArgs e )
		{
			base.OnPreRender( e );

			// set the selected index of the drop-down list
			try
			{
				for( int i = 0; i < m_dropGroup.Items.Count; ++i )
				{
					if( int.Parse( m_dropGroup.Items[ i ].Value ) == m_options.GroupBy )
					{
						m_dropGroup.SelectedIndex = i;
						break;
					}
				}
			}
			catch( Exception )
			{
				m_dropGroup.SelectedIndex = 0;
			}

			// select the max rows item we want to set
			for( int i = m_dropMax.Items.Count - 1; i >= 0 ; --i )
			{
				if( int.Parse( m_dropMax.Items[ i ].Value ) <= m_options.MaxRows )
				{
					m_dropMax.SelectedIndex = i;
					break;
				}
			}

			// select the "All" item if we didn't find anything else
			if( m_options.MaxRows <= 0 )
			{
				m_dropMax.SelectedIndex = m_dropMax.Items.Count - 1;
			}

			// set the checked state of the column check boxes
			foreach( string columnName in m_checks.Keys )
			{
				// Check box state follows the options on every render, replacing whatever was
				// posted back.
				m_checks[ columnName ].Checked = m_options.Columns[ columnName ].Visible;
			}

			// create the script block for the control
			System.IO.StringWriter writer = new System.IO.StringWriter();
			writer.WriteLine( "<script type=\"text/javascript\">" );
			writer.WriteLine( "var g_{0}UpdateGroupBy = {1};", ClientID, m_dropGroup.Visible.ToString().ToLower() );
			// Lists pairs of data column and check box client ID so browser script can read the
			// visibility choices.
			writer.Write( "var g_{0}DataFields = [ ", ClientID );
			
			// iterate through all the column names
			{
				// Writes a comma before every pair except the first.
				bool skipComma = true;
				foreach( string columnName in m_checks.Keys )
				{
					if( !skipComma )
					{
						writer.Write( ", " );
					}
					else
					{
						skipComma = false;
					}

					writer.Write( "[ '{0}', '{1}' ]", columnName, m_checks[ columnName ].ClientID );
				}
			}
			writer.WriteLine( " ];" );

			writer.WriteLine( "</script>" );

			// insert the script block need for the control to work
			Page.ClientScript.RegisterClientScriptBlock( typeof( BrarezaGridOptionsControl ), ClientID, writer.ToString() );
		}
	}
}
