/*
 * A multi-page wizard web control that shows one page at a time inside a three-row table made of a
 * header, a page area, and a footer with navigation buttons. Pages are held in a separate
 * collection and placed into the page panel when child controls are built. The active page index
 * is kept in view state. The Next and Previous handlers raise their events and then move the index
 * if the page validated. OnPreRender then shows only the active page and refreshes the buttons,
 * progress text, labels and images from the properties. Finish and Cancel raise their events and
 * register a script that closes the browser window.
 */
using System;
using System.Runtime.InteropServices;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Resources;
using Brareza.Common;
using Brareza.Common.UI.Controls.Design;
using Brareza.SV.Resources;


namespace Brareza.Common.UI.Controls.WizardControls
{
    [GuidAttribute("BB1570A7-2B1D-4f0f-82B5-1533B2517FFE")]
    [ToolboxData("<{0}:WizardCtrl runat=server></{0}:WizardCtrl>")]
    [Designer(typeof(WizardCtrlDesigner))]
    public class WizardCtrl: WebControl, INamingContainer
    {
		/// <summary>
		/// Wizard pages, kept apart from Controls and owned by this control;
		/// CreateWizardPagesControls and AddWizardPage move them into the page panel.
		/// </summary>
		private ControlCollection	m_wizardPages = null;
		
		/// <summary>
		/// -1 means not set yet; the ActivePage getter reports 0 for it, and OnPreRender stores 0
		/// before using it.
		/// </summary>
		private	int                 m_nActivePage   = -1;
        private string m_strWizardTitle;
        private string m_strWizardName;


        private string m_strWizardSubTitle;
    /// <summary>
    /// Default image URLs; OnPreRender copies these to the footer and header images on every
    /// request.
    /// </summary>
    private string m_strWizardFooterImageUrl = "/Brareza/images/brareza_wizard_logo.gif";
    private string m_strWizardHeaderImageUrl = "/Brareza/Images/Wiz_Img_Small.gif";


        /// <summary>
        /// Composite format string used in OnPreRender, where {0} receives the 1-based active page
        /// number and {1} the page count.
        /// </summary>
        private string m_strProgressDisplayFormat;


        private Panel m_headerPanel;
        private Panel m_wizardPagesPanel;
        private Panel m_footerPanel;

        private Label       m_headerLabel;
        private Label       m_subtitleLabel;
        private Label       m_progressDisplayFormatLabel;
        private Label       m_wizardNameLabel;

        private Image m_imgWizardFooter;
        private Image m_imgWizardHeader;

    

        private ValidationSummaryStatusCtrl	m_validationSummary;

        private ButtonArrayControl	        m_btnsWizard;
        private Button				        m_btnPrevious;
        private Button				        m_btnNext;
        private Button				        m_btnCancel;
        private Button				        m_btnFinish;
        /// <summary>
        /// -1 leaves the page panel height unset; any other value is applied in pixels when child
        /// controls are built.
        /// </summary>
        private int m_wizardPanelHeight = -1; 



		public WizardCtrl():base()
        {
			this.m_wizardPages						= new ControlCollection( this );

            // The resource manager supplies the button captions in CreateFooterControls, so it
            // must exist before child controls are created.
            rm = new ResourceManagerEx(this.GetType());
        }

        #region Public Properties
        [Localizable(true), Bindable(true)]
        public string WizardTitle
        {
            get
            {
                return m_strWizardTitle;
            }
            set
            {
                m_strWizardTitle = value;
            }
        }

    [Bindable(true), Localizable(true)]
    public string ProgressDisplayFormat
        {
            get
            {
                return m_strProgressDisplayFormat;
            }
            set
            {
                m_strProgressDisplayFormat = value;
            }
        }

    [Bindable(true), Localizable(true)]
    public string WizardName
        {
            get
            {
                return m_strWizardName;
            }
            set
            {
                m_strWizardName = value;
            }
        }

    [Localizable(true), Bindable(true)]
    public string WizardSubTitle
        {
            get
            {
                return m_strWizardSubTitle;
            }
            set
            {
                m_strWizardSubTitle = value;
            }
        }

    [Bindable(true), Localizable(true)]
    public string WizardFooterImageUrl
        {
            get
            {
                return m_strWizardFooterImageUrl;
            }
            set
            {
                m_strWizardFooterImageUrl = value;
            }
        }

    [Localizable(true), Bindable(true)]
    public string WizardHeaderImageUrl
        {
            get
            {
                return m_strWizardHeaderImageUrl;
            }
            set
            {
                m_strWizardHeaderImageUrl = value;
            }
        }

        /// <summary>
        /// Always records the page in the wizard collection, but only adds it to the panel if the
        /// panel already exists; otherwise CreateWizardPagesControls adds it later.
        /// </summary>
        public void AddWizardPage( Control wizPage )
		{
			this.m_wizardPages.Add( wizPage );
			
            if (this.ChildControlsCreated)
			{
				this.m_wizardPagesPanel.Controls.Add( wizPage );
			}		
		}


		public ControlCollection WizardPages
        {
			get 
			{
				return this.m_wizardPages;
			}
		}

		/// <summary>
		/// Zero-based index of the shown page.
		/// </summary>
		public int ActivePage
        {
			get 
			{
                if (this.m_nActivePage < 0)
                {
                    return 0;
                }
                return this.m_nActivePage;
			}
			set 
			{
                // Accepts only 0 to Count-1. With 3 pages, 0, 1 and 2 are valid and 3 throws; with
                // no pages every value throws.
                if ((value >= this.m_wizardPages.Count) || (value < 0) )
                {
					throw new ArgumentOutOfRangeException("ActivePage");
				}
                this.m_nActivePage = value;
				
			}
		}

        #endregion
        #region WebControl

        /// <summary>
        /// Read only inside CreateWizardPagesControls, so it must be set before child controls are
        /// created to have any effect.
        /// </summary>
        [DefaultValue(-1)]
        public int WizardPanelHeight
        {
            get
            {
                return m_wizardPanelHeight;
            }
            set
            {
                m_wizardPanelHeight = value;
            }
        }

        /// <summary>
        /// Raised from the button click handlers; Next and Previous fire before the index changes,
        /// so a handler still sees the page being left.
        /// </summary>
        public event EventHandler WizardFinish;
        public event EventHandler WizardCancel;
        public event EventHandler WizardNext;
        public event EventHandler WizardPrevious;

		/// <summary>
		/// Builds a full-size borderless table with a 50px header row, a page row and a 50px footer
		/// row, and lets one helper fill each row's cell.
		/// </summary>
		protected override void CreateChildControls()
		{
            Unit	max100	= new Unit(100, UnitType.Percentage);
            Unit	size50	= new Unit(50, UnitType.Pixel);
            Unit	size0	= new Unit(0, UnitType.Pixel);

			Table wizTable	= new Table();
			wizTable.BorderWidth	= size0;
			wizTable.CellPadding	= 0;
			wizTable.CellSpacing	= 0;
			wizTable.Width			= max100;
			wizTable.Height			= max100;
			this.Controls.Add( wizTable );

			TableRow	row  = new TableRow();
			row.VerticalAlign	= VerticalAlign.Top;
			row.Height			= size50;
			wizTable.Controls.Add( row );
			TableCell	cell = new TableCell();
			cell.VerticalAlign		= VerticalAlign.Top;
			cell.BorderWidth		= size0;
			cell.HorizontalAlign	= HorizontalAlign.Center;
			row.Controls.Add( cell );

			CreateHeaderControls( cell );


			row		= new TableRow();
			row.VerticalAlign = VerticalAlign.Top;
			wizTable.Controls.Add( row );
			cell	= new TableCell();
			cell.BorderWidth = size0;
			row.Controls.Add( cell );

			CreateWizardPagesControls( cell );

			row		= new TableRow();
			row.VerticalAlign	= VerticalAlign.Top;
			row.Height			= size50;
			wizTable.Controls.Add( row );
			cell	= new TableCell();
			cell.VerticalAlign		= VerticalAlign.Bottom;
			cell.BorderWidth		= size0;
			cell.HorizontalAlign	= HorizontalAlign.Center;
			row.Controls.Add( cell );

			CreateFooterControls( cell );
		}

        /// <summary>
        /// Builds the header panel with a nested table: title and subtitle labels on the left, the
        /// header image on the right. Their text and URL are set later in OnPreRender.
        /// </summary>
        private void CreateHeaderControls( TableCell pageCell )
		{
            Unit	max100	= new Unit( 100, UnitType.Percentage );

			// create Header panel
			this.m_headerPanel				= new Panel();
			this.m_headerPanel.ID			= "headerPanel";
			this.m_headerPanel.CssClass		= "wizTopBottomBackground";
			this.m_headerPanel.Width		= max100;
			pageCell.Controls.Add( this.m_headerPanel );


			m_headerLabel					= new Label();
			m_headerLabel.CssClass			= "wizTitle";
            m_subtitleLabel                 = new Label();
            m_subtitleLabel.ID              = "subtitleLabel";
            m_subtitleLabel.CssClass        = "wizSubTitle";
			m_imgWizardHeader				= new Image();
			m_imgWizardHeader.ID			= "imgHeader";	

			Table headerTable =	new Table();
			headerTable.Width				= max100;
			this.m_headerPanel.Controls.Add( headerTable );
			
			TableRow	tableRow			= new TableRow();
			headerTable.Controls.Add( tableRow );
			TableCell	headerCell			= new TableCell();
			headerCell.VerticalAlign		= VerticalAlign.Top;
			headerCell.HorizontalAlign		= HorizontalAlign.Left;
			tableRow.Controls.Add( headerCell );

			Table innerHeaderTable			= new Table();
			innerHeaderTable.Width			= max100;
			headerCell.Controls.Add( innerHeaderTable );

			TableRow	innerRow			= new TableRow();
			innerRow.VerticalAlign			= VerticalAlign.Top;
			innerHeaderTable.Controls.Add( innerRow );
			headerCell						= new TableCell();
			headerCell.HorizontalAlign		= HorizontalAlign.Left;
			innerRow.Controls.Add( headerCell );

			m_headerLabel.Width				= max100;
			headerCell.Controls.Add( m_headerLabel );

            m_subtitleLabel.Width           = max100;
            headerCell.Controls.Add(m_subtitleLabel);

			headerCell						= new TableCell();
			headerCell.VerticalAlign		= VerticalAlign.Middle;
			headerCell.HorizontalAlign		= HorizontalAlign.Right;
			tableRow.Controls.Add( headerCell );
			headerCell.Controls.Add( m_imgWizardHeader );
		}

		public void OnResizeControl( int windowHeight )
		{			
		}

		/// <summary>
		/// Creates the panel that hosts the pages and adds every page already in the wizard
		/// collection.
		/// </summary>
		private void CreateWizardPagesControls( TableCell pageCell )
		{
            Unit	max100			= new Unit( 100, UnitType.Percentage );
			this.m_wizardPagesPanel		= new Panel();
			this.m_wizardPagesPanel.ID	= "wizardPagesPanel";			
			this.m_wizardPagesPanel.CssClass	= "Page";
            if (m_wizardPanelHeight != -1)
            {
                // The int converts implicitly to a pixel Unit.
                m_wizardPagesPanel.Height = m_wizardPanelHeight;
            }
			pageCell.Controls.Add( this.m_wizardPagesPanel );

			foreach ( Control wizpage in this.m_wizardPages ) 
            {
				m_wizardPagesPanel.Controls.Add( wizpage );		
			}
		}

		/// <summary>
		/// Builds the footer: image, wizard name and button bar in the first row, progress label in
		/// the second, then the validation summary below the table.
		/// </summary>
		private void CreateFooterControls( TableCell pageCell )
		{
            Unit	max100	= new Unit(100, UnitType.Percentage);


			// create footer panel
			this.m_footerPanel				= new Panel();
			this.m_footerPanel.ID			= "footerPanel";
			this.m_footerPanel.Width		= max100;
			this.m_footerPanel.CssClass		= "wizTopBottomBackground";
			pageCell.Controls.Add( this.m_footerPanel );

			Table footerTable				= new Table();
			footerTable.Width				= max100;
			this.m_footerPanel.Controls.Add( footerTable );

			TableRow	tableRow			= new TableRow();
			footerTable.Rows.Add( tableRow );
			TableCell	tableCell			= new TableCell();
            // The footer image spans both rows, so the second row's single cell sits under the
            // name and buttons.
            tableCell.RowSpan               = 2;
			tableRow.Cells.Add( tableCell );
			
			this.m_imgWizardFooter			= new Image();											
			tableCell.Controls.Add( this.m_imgWizardFooter );

			tableCell						= new TableCell();
			tableCell.Width					= max100;
			tableCell.HorizontalAlign		= HorizontalAlign.Center;
			tableCell.VerticalAlign			= VerticalAlign.Middle;
			tableRow.Cells.Add( tableCell );
			
			this.m_wizardNameLabel			= new Label();
			this.m_wizardNameLabel.ForeColor= System.Drawing.Color.White;
            
			tableCell.Controls.Add( this.m_wizardNameLabel );


			tableCell						= new TableCell();
			tableCell.HorizontalAlign		= HorizontalAlign.Right;
			tableCell.VerticalAlign			= VerticalAlign.Middle;
			tableRow.Cells.Add( tableCell );

			this.m_btnsWizard				= new ButtonArrayControl();
			this.m_btnsWizard.ButtonSpacing	= new Unit( "4px" );
			tableCell.Controls.Add( this.m_btnsWizard );

			this.m_btnPrevious				= new Button();
			this.m_btnPrevious.Text			= rm.GetString("btnPrevious");
			this.m_btnPrevious.Click		+= new System.EventHandler( m_btnPrevious_Click );
			// Previous and Next trigger validation, so their handlers can check Page.IsValid;
			// Finish keeps the Button default, while Cancel opts out so the user can leave with
			// invalid input.
			this.m_btnPrevious.CausesValidation = true;
			this.m_btnsWizard.Buttons.Add( this.m_btnPrevious );

			this.m_btnNext					= new Button();
			this.m_btnNext.Text				= rm.GetString("btnNext");
			this.m_btnNext.Click			+= new System.EventHandler( m_btnNext_Click );
			this.m_btnNext.CausesValidation = true;
			this.m_btnsWizard.Buttons.Add( this.m_btnNext );

			this.m_btnFinish				= new Button();
			this.m_btnFinish.Text			= rm.GetString("btnFinish");
			this.m_btnFinish.Click			+= new System.EventHandler( m_btnFinish_Click );
			this.m_btnsWizard.Buttons.Add( this.m_btnFinish );

			this.m_btnCancel				= new Button();
			this.m_btnCancel.Text			= rm.GetString("btnCancel");
			this.m_btnCancel.Click			+= new System.EventHandler( m_btnCancel_Click );	
			this.m_btnCancel.CausesValidation = false;
			this.m_btnsWizard.Buttons.Add( this.m_btnCancel );
			

			tableRow						= new TableRow();
			footerTable.Rows.Add( tableRow );
			tableCell						= new TableCell();
			tableCell.VerticalAlign			= VerticalAlign.Middle;
			tableCell.HorizontalAlign		= HorizontalAlign.Center;
			tableRow.Controls.Add( tableCell );

			this.m_progressDisplayFormatLabel	= new Label();
			this.m_progressDisplayFormatLabel.ForeColor = System.Drawing.Color.White;
			
			tableCell.Controls.Add( this.m_progressDisplayFormatLabel );

			// Added to the footer panel after the table, so validation messages appear beneath the
			// buttons.
			this.m_validationSummary		= new ValidationSummaryStatusCtrl();
			this.m_footerPanel.Controls.Add( this.m_validationSummary );
		}

		/// <summary>
		/// Creates child controls before data binding, so the header, page and footer controls
		/// exist while binding runs.
		/// </summary>
		protected override void OnDataBinding(EventArgs e)
		{
			
			this.EnsureChildControls();
			
			base.OnDataBinding (e);
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender (e);

			//===============================================//
			// make sure active page is in range
			//===============================================//
			if ( this.m_nActivePage < 0 )
            {
				// Fixes an unset index so the visibility loop and button checks below all work
				// with a real page number.
				this.m_nActivePage = 0;
			}

			//===============================================//
			// make active page visible, and all other pages
			// hidden
			//===============================================//
			for ( int i=0; i<this.m_wizardPages.Count; i++ )
            {
				// Exactly one page stays visible when the index is in range.
				this.m_wizardPages[ i ].Visible = ( i == this.m_nActivePage );

			}

			//===============================================//
			// If over last page, then hide Next button and show Finish,
			// otherwise, show Next and hide Finish
			//===============================================//
			if ( this.m_nActivePage < ( this.m_wizardPages.Count - 1 ) )
            {
				this.m_btnNext.Visible		= true;
				this.m_btnFinish.Visible	= false;
			}
            else
            {
				this.m_btnNext.Visible		= false;
				this.m_btnFinish.Visible	= true;

			}

			//=============================================//
			// write out a progress-display string
			//=============================================//
            try
			{
                // The index is converted to a 1-based number. For example, the format "Step {0} of
                // {1}" at index 1 of 3 pages gives "Step 2 of 3".
                int intActivePage = this.m_nActivePage + 1;
                this.m_progressDisplayFormatLabel.Text	= string.Format( this.ProgressDisplayFormat, intActivePage.ToString(),this.m_wizardPages.Count.ToString() );
			}
            catch (System.Exception e1)
			{
                    // A bad or null format does not stop rendering; the exception message is shown
                    // in the progress label instead.
                    this.m_progressDisplayFormatLabel.Text = "Error : "+e1.Message;
			}

			//=============================================//
			// write out a header title
			//=============================================//
			this.m_headerLabel.Text				= this.m_strWizardTitle;
            this.m_subtitleLabel.Text           = this.m_strWizardSubTitle;
			this.m_wizardNameLabel.Text			= this.WizardName;
			this.m_imgWizardHeader.ImageUrl		= this.m_strWizardHeaderImageUrl;
			this.m_imgWizardFooter.ImageUrl		= this.m_strWizardFooterImageUrl;
			
			// Previous is disabled on the first page.
			this.m_btnPrevious.Enabled			= this.m_nActivePage > 0;
			this.m_btnNext.Enabled				= true;
			this.m_btnFinish.Enabled			= true;
		}

		/// <summary>
		/// Stores the base state and the active index in a two-slot array that LoadViewState reads
		/// back.
		/// </summary>
		protected override object SaveViewState()
		{
			object[] state	= new object[2];
			state[ 0 ]		= base.SaveViewState ();
			state[ 1 ]		= this.m_nActivePage;

			return state;
		}

		/// <summary>
		/// Restores the index first, then builds child controls, then loads the base state, so the
		/// child controls exist when their state is applied.
		/// </summary>
		protected override void LoadViewState(object savedState)
		{
			if ( savedState != null )
            {
				object[]	state	= (object[])savedState;
				if ( state[ 1 ] != null )
                {
					this.m_nActivePage = (int)state[ 1 ];
				}

				this.EnsureChildControls();

				base.LoadViewState( state[ 0 ] );
			}
		}

		#endregion
		#region EVENT HANDLER

		protected virtual void OnWizardFinish( EventArgs e )
		{
			if (  this.WizardFinish != null )
            {
				this.WizardFinish( this, e );
			}
		}

		protected virtual void OnWizardCancel( EventArgs e )
		{
			if ( this.WizardCancel != null )
            {
				this.WizardCancel( this, e );
			}
		}
		
		protected virtual void OnWizardNext( EventArgs e )
		{
			if ( this.WizardNext != null )
            {
				this.WizardNext( this, e );
			}
		}

		protected virtual void OnWizardPrevious( EventArgs e )
		{
			if ( this.WizardPrevious != null )
            {
				this.WizardPrevious( this, e );
			}
		}

        private void m_btnFinish_Click(object sender, System.EventArgs e)
        {
            // When validation fails, no Finish event is raised and the window stays open.
            if (!this.Page.IsValid)
            {
                return;
            }
            OnWizardFinish(e);
            // Watch out - this is done to close the popup window upon successful completion 
            this.Page.ClientScript.RegisterStartupScript(typeof(WizardCtrl), "CloseDialog", "<script language=\"javascript\">window.close();</script>");
        }

        private void m_btnCancel_Click(object sender, System.EventArgs e)
        {
            OnWizardCancel(e);
            // Watch out - this is done to close the popup window upon successful cancel
            this.Page.ClientScript.RegisterStartupScript(typeof(WizardCtrl), "CloseDialog", "<script language=\"javascript\">window.close();</script>");
        }

        /// <summary>
        /// The event fires before Page.IsValid is checked, so a handler can mark a validator
        /// invalid to keep the wizard on the current page.
        /// </summary>
        private void m_btnNext_Click(object sender, System.EventArgs e)
        {
            OnWizardNext(e);
            if (this.Page.IsValid)
            {
                m_nActivePage++;
            }
        }

        private void m_btnPrevious_Click(object sender, System.EventArgs e)
		{
			OnWizardPrevious( e );
            // Same order as Next: the event runs first, and the index moves back only if the page
            // is valid.
            if (this.Page.IsValid)
            {
                m_nActivePage--;
            }
        }
        #endregion

        /// <summary>
        /// Set in the constructor and read while the footer buttons are built.
        /// </summary>
        private ResourceManager rm;

    }



}
