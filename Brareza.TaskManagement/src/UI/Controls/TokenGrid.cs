/*
 * Grid control that lists tokens. Its rows come from TokensGridProvider, CreateChildControls sets
 * up the columns, sort order and toolbar, and a script block from the resource file is registered
 * before rendering. Row clicks and the create-new button call client-side functions, so the grid
 * relies on that script being on the page. The column keys match the DataTable columns built by
 * TokensGridProvider.
 */
using System;
using Brareza.NS.Utilities;
using Brareza.TaskManagement.UI.Controls.Grid;
using Brareza.WebControls;


namespace Brareza.TaskManagement.UI.Controls
{
    [System.Runtime.InteropServices.Guid("f21ab790-34c3-4687-9f21-c2f7e3656110")]
    public class TokenGrid : GridBasedControl
	{
		#region Static data members
        private static readonly BrarezaResourceManager _rm = BrarezaResourceManager.GetResourceManager(typeof(TokenGrid));
		#endregion

		#region Protected data members
        protected ToolbarButtonControl m_createNew = new ToolbarButtonControl();
		#endregion

		protected string ViewTokenFunction
		{
			// Client function name built from ClientID: ClientID "grid1" gives
			// "grid1ExecShowToken". Both row click and double click use it.
			get { return String.Format( "{0}ExecShowToken", ClientID ); }
		}

		private string DataTemplate
		{
			// The doubled braces are escapes, so formatting with "NameText" gives the column
			// template "{NameText}".
			get { return "{{{0}}}"; }
		}

	    #region Constructors
		public TokenGrid()
			: base()
		{
		}
        #endregion

		protected override void OnInit( EventArgs e )
		{
			base.OnInit( e );

			PreRender += new EventHandler( MostRecentlyUsedGrid_PreRender );
		}

        protected override IGridDataTableProvider GetDataProvider()
        {
            // A new provider is made for each call, and TokensGridProvider keeps no state between
            // calls.
            var dataProvider = new TokensGridProvider();
            return dataProvider;
        }

        protected override void CreateChildControls()
		{
			base.CreateChildControls();

			GridAndToolbar.ShowGroupBy = false;

            // hidden columns supporting search
			Options.AddColumn("TokenText", "TokenText", string.Format(DataTemplate, "TokenText")
				.Replace("&lt;", "<").Replace("&gt;", ">"), 1, false, true, false);

            Options.AddColumn("NameText", "NameText", string.Format(DataTemplate, "NameText"), 1, false, true, false);
            Options.AddColumn("Guid", "Guid", "{Guid}", 1, false, true, false);

            // display name
            Options.AddColumn(
                Resources.GetString( "name" ),
                "Name",
                String.Empty,
                200, true, true, false);

            // created date
            Options.AddColumn(
                Resources.GetString("tokenCreatedDate"),
                "CreatedDate",
                String.Empty,
                150, true, true, false);

            // Newest tokens are listed first by default.
            Options.SortColumn = "CreatedDate";
            Options.SortAscending = false;

            // Toolbar buttons
            Toolbar.ToolbarButtons.Clear();

            // create new
            m_createNew.ID = "m_createNew";
            m_createNew.LeftIconUrl = "/Brareza/TaskManagement/images/icn20new.gif";
            m_createNew.Text = Resources.GetString("createNewToken");
            m_createNew.ClientSideOnClick = "createNew();";
            Toolbar.ToolbarButtons.Add(m_createNew);

            // on item actions
            Grid.ClientSideOnRowClick = ViewTokenFunction;
            Grid.ClientSideOnRowDoubleClick = ViewTokenFunction;
        }

		#region Private methods
		private void MostRecentlyUsedGrid_PreRender( object sender, EventArgs e )
		{
			// Skipped on callbacks. On full requests, this type plus the key "pageScript"
			// registers one block per page, built from a resource format string that gets ClientID
			// as {0} and the grid's client object as {1}.
			if( !Page.IsCallback )
			{
				// the ids are passed in to this function for a reason.  YOU MUST NOT HARDCODE THESE!!!
				// these ids are dynamic and are assigned by a 'factory' and reassigned based on order of the controls loading
				Page.ClientScript.RegisterClientScriptBlock( GetType(),
					"pageScript", 
					string.Format( _rm.GetString( "TokenGrid_nonlocalized" ), ClientID, Grid.ClientSideGridObject ) );
			}
		}
		#endregion
	}
}
