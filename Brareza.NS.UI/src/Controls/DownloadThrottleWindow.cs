/*
 * A server control that renders one table row for editing a download throttle window: a start
 * time, an end time, a throttle amount and its unit. Each value property stores its value in
 * ViewState and copies it into a hidden input. When ViewState has no entry, the getter reads the
 * hidden input instead, so values that client script writes there are picked up. The editors are
 * built lazily from those properties the first time they are read, and RenderBeginTag places them
 * into cells and wires them to client script. When a parent consumer is set, it supplies the
 * read-only state, and the client-side row object adds itself to the parent's array.
 */
namespace Brareza.NS.UI.Controls
{
	using System;
	using System.ComponentModel;
	using System.Data;
	using System.Drawing;
	using System.Resources;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;

	using Brareza.NS;
    using Brareza.Common;
    using Brareza.Common.UI;

	using Brareza.WebControls;
	
    #region DownloadThrottleWindow
	/// <summary>
	/// Rendered as a tr element because TagKey returns Tr; the td children it holds are created
	/// only during RenderBeginTag.
	/// </summary>
	[
    InternalReadOnlyHandling,
    ToolboxData("<{0}:DownloadThrottleWindow runat=\"server\" width=\"100%\"></{0}:DownloadThrottleWindow>"),
    Designer(typeof (DownloadThrottleWindowDesigner)),
    PersistChildren(true),
    ParseChildren(false),
    ToolboxItem(true),
    System.Runtime.InteropServices.Guid( "72784917-7A3A-416d-B943-E99D2A82DDE8" ),
	System.Obsolete("This class will be removed or made internal to the platform.")
	]
	public class DownloadThrottleWindow : Brareza.NS.UI.Controls.WebControlsCompositeControl, Brareza.WebControls.IHierarchy
	{
        #region defaults
			/// <summary>
			/// Local read-only flag, used only while no ParentControl is set.
			/// </summary>
			bool _readOnly = false;
			/// <summary>
			/// Consumer that owns this row; when set, it decides ReadOnly, and RenderBeginTag links
			/// it to this row on the client.
			/// </summary>
			IDownloadThrottleWindowConsumer _ParentControl;
			/// <summary>
			/// Backing fields for the lazily built editors; each stays null until its property
			/// getter first runs, and then keeps the control built at that moment.
			/// </summary>
			Control _StartTimeControl;
			Control _EndTimeControl;
			Control _AmountControl;
			Control _UnitControl;
        #endregion

        #region private members
			/// <summary>
			/// Resource manager for this class's type, taken as the reflected type of the
			/// constructor that runs the field initializer; it supplies the display texts of the
			/// unit list items.
			/// </summary>
			System.Resources.ResourceManager rm = new Brareza.NS.Utilities.BrarezaResourceManager( System.Reflection.MethodBase.GetCurrentMethod().ReflectedType );
            /// <summary>
            /// Hidden inputs for start hour, end hour, start minute, end minute, amount and unit;
            /// each property setter writes one of them, and each getter reads it when ViewState has
            /// no entry.
            /// </summary>
            private System.Web.UI.HtmlControls.HtmlInputHidden Slider1Hidden = new HtmlInputHidden();
            private System.Web.UI.HtmlControls.HtmlInputHidden Slider2Hidden = new HtmlInputHidden();
            private System.Web.UI.HtmlControls.HtmlInputHidden Slider1mHidden = new HtmlInputHidden();
            private System.Web.UI.HtmlControls.HtmlInputHidden Slider2mHidden = new HtmlInputHidden();
            private System.Web.UI.HtmlControls.HtmlInputHidden AmountHidden = new HtmlInputHidden();
            private System.Web.UI.HtmlControls.HtmlInputHidden UnitHidden = new HtmlInputHidden();
            internal bool EnableInnerSelectorRow = true;
            /// <summary>
            /// OnPreRender gives OuterTable collapsed borders, zero margin and this control's
            /// width.
            /// </summary>
            internal System.Web.UI.HtmlControls.HtmlTable OuterTable = new HtmlTable();
            internal System.Web.UI.HtmlControls.HtmlTableRow OuterRow = new HtmlTableRow();
            /// <summary>
            /// One cell per editor, in the order start, end, amount, unit; RenderBeginTag fills
            /// these cells and adds them as this row's children.
            /// </summary>
            private System.Web.UI.HtmlControls.HtmlTableCell StartTimeCell = new HtmlTableCell();
            private System.Web.UI.HtmlControls.HtmlTableCell EndTimeCell = new HtmlTableCell();
            private System.Web.UI.HtmlControls.HtmlTableCell AmountCell = new HtmlTableCell();
            private System.Web.UI.HtmlControls.HtmlTableCell UnitCell = new HtmlTableCell();
            private System.Web.UI.HtmlControls.HtmlTableCell MainRepeatCell = new HtmlTableCell();
            private System.Web.UI.HtmlControls.HtmlTableCell MainStartEndCell = new HtmlTableCell();
            private System.Web.UI.HtmlControls.HtmlTable BoxTable = new HtmlTable();
            private System.Web.UI.HtmlControls.HtmlTableRow BoxRow = new HtmlTableRow();
            /// <summary>
            /// Slider images, exposed to client script as slider1 and slider2.
            /// </summary>
            private System.Web.UI.WebControls.Image Slider = new System.Web.UI.WebControls.Image();
            private System.Web.UI.WebControls.Image Slider2 = new System.Web.UI.WebControls.Image();
        #endregion

        /// <summary>
        /// EnableScriptManager is turned on because RenderBeginTag registers client objects, events
        /// and scripts through ScriptManager; the defaults give a window from 00:00 to 00:01,
        /// written to both ViewState and the hidden inputs.
        /// </summary>
        public DownloadThrottleWindow()
		{
            this.EnableScriptManager = true;
            this.EnableInnerSelectorRow = true;
            this.StartHour = 0;
            this.StartMinute = 0;
            this.EndHour = 0;
            this.EndMinute = 1;

		}

        /// <summary>
        /// The parent's ReadOnly wins whenever a ParentControl is set; the setter still stores the
        /// local flag, but that flag has no effect while a parent is present.
        /// </summary>
        public bool ReadOnly
        {
            get
            {
                if( ParentControl != null )
                    return ParentControl.ReadOnly;
                return _readOnly;
            }
            set
            {
                _readOnly = value;
            }
        }

		#region Start Hour
		/// <summary>Allows the user to set the starting hour in the range of 0-23</summary>
		/// <remarks>This property is bound to the parent corresponding property, and can be initialized for testing</remarks>
        /// <value>The starting hour</value>
        [Category("Brareza")]
		[Bindable(true), 
		Description("The starting hour."), 
		Localizable(false), 
		DefaultValue("")
		]
		public int StartHour
		{
			// Looks in ViewState first, then the hidden input, then returns 0. Only the ViewState
			// path maps 24 to 0: after StartHour = 24 the getter returns 0, while the hidden input
			// keeps "24". A non-numeric hidden value makes int.Parse throw.
			get
			{
				if ( ViewState["StartHour"] != null )
				{
                   int startHour = (int) ViewState["StartHour"];
                    if (startHour == 24)
                            return 0;
                    return startHour;
				}
				if( Slider1Hidden.Value != string.Empty )
					return int.Parse( Slider1Hidden.Value );
				return 0;

			}

			// Writes both stores, so the value survives postback through ViewState and client
			// script can see it through the hidden input.
			set
			{
				ViewState["StartHour"] = value;
				Slider1Hidden.Value = value.ToString( );
			}

		}
		#endregion

		#region End Hour
		/// <summary>Allows the user to set the ending hour in the range of 0-23</summary>
		/// <remarks>This property is bound to the parent corresponding property, and can be initialized for testing</remarks>
        /// <value>The ending hour</value>
        [Category("Brareza"),
		Bindable(true), 
		Description("The ending hour."), 
		Localizable(false), 
		DefaultValue("")
		]
		public int EndHour
		{
			// Same lookup order as StartHour, but 24 is returned unchanged; EndTimeControl handles
			// that value as a special case.
			get
			{
				if ( ViewState["EndHour"] != null )
				{
                    int endHour = (int) ViewState["EndHour"];
                    return endHour;
				}
				if( Slider2Hidden.Value != string.Empty )
					return int.Parse( Slider2Hidden.Value );
				return 0;
			}
			set
			{
                ViewState["EndHour"] = (int)value;
				Slider2Hidden.Value = value.ToString( );
			}
		}
		#endregion

		#region Start Minute
		/// <summary>Allows the user to set the starting minutes in the range of 0-59</summary>
		/// <remarks>This property is bound to the parent corresponding property, and can be initialized for testing</remarks>
        /// <value>The starting minutes</value>
        [Category("Brareza"),
		Bindable(true), 
		Description("The minutes of the start time."), 
		Localizable(false), 
		DefaultValue("")
		]
		public int StartMinute
		{
			// ViewState, then the hidden input, then 0; nothing limits the result to 0-59.
			get
			{
				if ( ViewState["StartMinute"] != null )
				{
					return (int) ViewState["StartMinute"];
				}
				if( Slider1mHidden.Value != string.Empty )
					return int.Parse( Slider1mHidden.Value );
				return 0;

			}
			set
			{
				ViewState["StartMinute"] = value;
				Slider1mHidden.Value = value.ToString( );
			}

		}
		#endregion

		#region End Minute
		/// <summary>Allows the user to set the ending minutes in the range of 0-59</summary>
		/// <remarks>This property is bound to the parent corresponding property, and can be initialized for testing</remarks>
        /// <value>The ending minutes</value>
        [Category("Brareza"),
		Bindable(true), 
		Description("The Time the ending slider is set to in 24hr time with HH:MM format."), 
		Localizable(false), 
		DefaultValue("")
		]
		public int EndMinute
		{
			// Same lookup order as the other time parts; an empty hidden input gives 0.
			get
			{
				if ( ViewState["EndMinute"] != null )
				{
					return (int)ViewState["EndMinute"];
				}
				if( Slider2mHidden.Value != string.Empty )
					return int.Parse( Slider2mHidden.Value );
				return 0;
			}
			set
			{
				ViewState["EndMinute"] = value;
				Slider2mHidden.Value = value.ToString( );
			}
		}
		#endregion

		#region Amount
		/// <summary>Allows the user to set the amount to throttle the download speed to.</summary>
		/// <remarks>This property is bound to the parent corresponding property, and can be initialized for testing</remarks>
        /// <value>The amount.</value>
        [Category("Brareza"),
		Bindable(true), 
		Description("The amount of throttling."), 
		Localizable(false), 
		DefaultValue("")
		]
		public int Amount
		{
			// ViewState, then the hidden input, then 0; an empty string is skipped, but non-digit
			// text makes int.Parse throw.
			get
			{
				if ( ViewState["Amount"] != null )
				{
					return (int) ViewState["Amount"];
				}
				if( AmountHidden.Value != string.Empty )
					return int.Parse( AmountHidden.Value );
				return 0;
			}
			set
			{
				ViewState["Amount"] = value;
				AmountHidden.Value = value.ToString( );
			}

		}
		#endregion

		#region Unit
		/// <summary>Allows the user to set the unit to throttle the download speed to.</summary>
		/// <remarks>This property is bound to the parent corresponding property, and can be initialized for testing</remarks>
        [Category("Brareza"),
		Bindable(true), 
		Description("The throttling unit."), 
		Localizable(false), 
		DefaultValue("")
		]
		public ThrottlingUnits Unit
		{
			// The hidden input is parsed ignoring case, which matches the lowercase text the
			// setter writes. For example, Unit = ThrottlingUnits.Percents stores "percents", and
			// Enum.Parse turns that back into Percents. When neither source is set, the result is
			// Percents.
			get
			{
				if ( ViewState["Unit"] != null )
					return (ThrottlingUnits) ViewState["Unit"];
				if( UnitHidden.Value != string.Empty )
					return (ThrottlingUnits) (Enum.Parse(typeof(ThrottlingUnits), UnitHidden.Value, true ));
				return ThrottlingUnits.Percents;
			}
			set
			{
				ViewState["Unit"] = value;
				// Lowercased to match the lowercase style of the UnitControl item values.
				UnitHidden.Value = value.ToString().ToLower();
			}
		}
		#endregion

		#region Parent Control
		/// <summary>Gets or sets the parent control.</summary>
		/// <value>The parent control.</value>
		/// <remarks>This does not have ViewState, as it should not persist more than the lifespan of the parent control.</remarks>
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public IDownloadThrottleWindowConsumer ParentControl
		{
			get
			{
				return _ParentControl;
			}
			// Set this before the editors are first read and before rendering; both the inherited
			// read-only state and the client-side parent link depend on it.
			set
			{
				_ParentControl = value;
			}
		}
		#endregion

		#region OnPreRender
        /// <summary>
        /// Width.ToString() gives the unit string, for example "100%" from the toolbox markup; the
        /// styles are added before the base pre-render runs.
        /// </summary>
        protected override void OnPreRender( EventArgs e )
        {
            OuterTable.Style.Add( HtmlTextWriterStyle.BorderCollapse, "collapse" );
            OuterTable.Style.Add( HtmlTextWriterStyle.Margin, "0px" );
            OuterTable.Style.Add( HtmlTextWriterStyle.Width, this.Width.ToString() );
          
            base.OnPreRender( e );
        }
		#endregion

		#region Render
		/// <summary>
		/// Makes this control's own element a tr, so the cells added in RenderBeginTag render as
		/// its td children.
		/// </summary>
		protected override System.Web.UI.HtmlTextWriterTag TagKey
		{
			get
			{
				return System.Web.UI.HtmlTextWriterTag.Tr;
			}
		}
		#endregion

		#region StartTimeControl
		protected System.Web.UI.Control StartTimeControl
		{
			get
			{
				// Built once; StartHour, StartMinute and ReadOnly are read only on this first
				// access, so later changes do not reach an editor that already exists.
				if ( _StartTimeControl == null )
				{
					Brareza.WebControls.DateTimeControl ctl = new Brareza.WebControls.DateTimeControl();
					ctl.CssClassTimeSelector="TimeSelector";
					ctl.ShowDateSelector = false;
					ctl.ShowTimeSelectorLabel = false;
					// Only the end editor enables the 24th hour.
					ctl.Enable24thHour = false;
					ctl.ID = "StartTimeControl";

					// Builds an unpadded "H:M:00" string; for example, StartHour 9 and StartMinute
					// 5 give "9:5:00", which DateTime.Parse reads as today at 09:05.
					ctl.SelectedDate = DateTime.Parse( StartHour.ToString( ) + ":" + StartMinute.ToString( ) + ":00" );
					
					if ( ReadOnly == true )
					{
						ctl.Enabled = false;
					}
					_StartTimeControl = ctl;
				}
				return _StartTimeControl;
			}
		}
		#endregion

		#region EndTimeControl
		protected System.Web.UI.Control EndTimeControl
		{
			get
			{
				if ( _EndTimeControl == null )
				{
					Brareza.WebControls.DateTimeControl ctl = new Brareza.WebControls.DateTimeControl();
					ctl.CssClassTimeSelector = "TimeSelector";
					ctl.ShowDateSelector = false;
					ctl.ShowTimeSelectorLabel = false;
					ctl.Enable24thHour = true;
					ctl.ID = "EndTimeControl";

					// DateTime.Parse rejects hour 24, so an end hour of 24 takes its time from the
					// start instead; for example, StartHour 22, StartMinute 0 and EndHour 24 give
					// "22:0:00".
					if( this.EndHour == 24 )
						ctl.SelectedDate = DateTime.Parse( StartHour.ToString( ) + ":" + StartMinute.ToString( ) + ":00");
					else ctl.SelectedDate = DateTime.Parse( EndHour.ToString( ) + ":" + EndMinute.ToString( ) + ":00");
					
					if ( ReadOnly == true )
					{
						ctl.Enabled = false;
					}
					_EndTimeControl = ctl;
				}
				return _EndTimeControl;
			}
		}
		#endregion

		#region AmountControl
		protected System.Web.UI.Control AmountControl
		{
			get
			{
				if ( _AmountControl == null )
				{
					Brareza.WebControls.Secure.TextBoxControl ctl = new Brareza.WebControls.Secure.TextBoxControl();
					ctl.ID = "AmountControl";
                    ctl.EscapingMode = Brareza.WebControls.Secure.TextBoxEscapingMode.Normal;
                    ctl.Style.Add( HtmlTextWriterStyle.Width, "70px" );
					// At most five characters, so the largest amount that fits is 99999; each
					// keypress calls the page's CheckNumeric and marks the page dirty when a
					// pageDirtyCtrl exists.
					ctl.MaxLength = 5;
					ctl.Attributes.Add( "onkeypress", "CheckNumeric( ); if ( window.pageDirtyCtrl ) window.pageDirtyCtrl.setDirty( true );" );
					// Selects the current text on focus, so typing replaces it.
					ctl.Attributes.Add( "onfocus", "this.select();" );
					
					if ( ReadOnly == true )
					{
						ctl.Enabled = false;
					}
					_AmountControl = ctl;
				}
				return _AmountControl;
			}
		}
		#endregion

		#region UnitControl
		protected System.Web.UI.Control UnitControl
		{
			get
			{
				if ( _UnitControl == null )
				{
					DropDownList ctl = new DropDownList();
					ctl.ID = "UnitControl";
					// The item values are fixed lowercase keys; only the shown texts come from the
					// resource manager.
					ctl.Items.Add( new ListItem( rm.GetString( "percents" ), "percents" ) );
                    ctl.Items.Add(new ListItem(rm.GetString("kb"), "kb"));

					if ( ReadOnly == true )
					{
						ctl.Enabled = false;
					}
					_UnitControl = ctl;
				}
				return _UnitControl;
			}
		}
		#endregion

        #region RenderBeginTag
        public override void RenderBeginTag( System.Web.UI.HtmlTextWriter writer )
        {
            // Each hidden input goes into the cell of the editor whose value it carries.
            this.StartTimeCell.Controls.Add(this.Slider1Hidden);
            this.StartTimeCell.Controls.Add(this.Slider1mHidden);
            this.EndTimeCell.Controls.Add(this.Slider2Hidden);
            this.EndTimeCell.Controls.Add(this.Slider2mHidden);
            this.AmountCell.Controls.Add(this.AmountHidden);
            this.UnitCell.Controls.Add(this.UnitHidden);

            // Each time editor is wrapped in a one-cell table whose cell does not wrap, which
            // keeps the time selector on one line.
            HtmlTable BoxSpacer = new HtmlTable();
            HtmlTableRow BoxSpacer_row4 = new HtmlTableRow();
            HtmlTableCell BoxSpacer_row4_cell1 = new HtmlTableCell();
            BoxSpacer_row4_cell1.Style.Add(HtmlTextWriterStyle.WhiteSpace, "nowrap");
            BoxSpacer_row4_cell1.Controls.Add(this.StartTimeControl);
            BoxSpacer_row4.Cells.Add(BoxSpacer_row4_cell1);
            BoxSpacer.Rows.Add(BoxSpacer_row4);
            StartTimeCell.Controls.Add(BoxSpacer);
            StartTimeCell.Style.Add("border", "1px solid #dedede");

            // Cells are added to this row in the order start, end, amount, unit, which becomes the
            // column order.
            this.Controls.Add(this.StartTimeCell);

            HtmlTable BoxSpacer2 = new HtmlTable();
            HtmlTableRow BoxSpacer2_row4 = new HtmlTableRow();
            HtmlTableCell BoxSpacer2_row4_cell1 = new HtmlTableCell();
            BoxSpacer2_row4_cell1.Style.Add(HtmlTextWriterStyle.WhiteSpace, "nowrap");
            BoxSpacer2_row4_cell1.Controls.Add(this.EndTimeControl);
            BoxSpacer2_row4.Cells.Add(BoxSpacer2_row4_cell1);
            BoxSpacer2.Rows.Add(BoxSpacer2_row4);
            EndTimeCell.Controls.Add(BoxSpacer2);
            EndTimeCell.Style.Add("border", "1px solid #dedede");
            this.Controls.Add(this.EndTimeCell);

            this.AmountCell.Style.Add(HtmlTextWriterStyle.PaddingLeft, "5px");
            this.AmountCell.Style.Add(HtmlTextWriterStyle.PaddingRight, "5px");
            this.AmountCell.Style.Add("border", "1px solid #dedede");
            
            this.AmountCell.Controls.Add(this.AmountControl);
            this.Controls.Add(this.AmountCell);

            this.UnitCell.Style.Add(HtmlTextWriterStyle.PaddingLeft, "5px");
            this.UnitCell.Style.Add(HtmlTextWriterStyle.PaddingRight, "5px");
            this.UnitCell.Style.Add("border", "1px solid #dedede");
            this.UnitCell.Controls.Add(this.UnitControl);
            // The cells join the control tree before the next lines read ClientID, so the IDs
            // passed to TestPercentage from onblur and onchange include this control's naming
            // context.
            this.Controls.Add(this.UnitCell);

            ((Brareza.WebControls.Secure.TextBoxControl)AmountControl).Attributes.Add("onblur", "TestPercentage( '" + AmountControl.ClientID + "', '" + UnitControl.ClientID + "' );");
            ((DropDownList)UnitControl).Attributes.Add("onchange", "TestPercentage( '" + AmountControl.ClientID + "', '" + UnitControl.ClientID + "' ); if ( window.pageDirtyCtrl ) window.pageDirtyCtrl.setDirty( true );");
            // Only an editable row selects itself on mousedown; the element id uses the _dom
            // suffix that this control's ID carries while its begin tag is written.
            if (!this.ReadOnly)
            {
                this.ScriptManager.ClientEvents.Add("document.getElementById('" + this.ClientID + "_dom')", "mousedown", "#thisObj.selectRow()");
            }

            // Links the client objects both ways: the parent becomes this object's parentControl,
            // and this object is pushed onto the parent's DownloadThrottleControlsArray.
            if( ParentControl != null )
            {
                this.ScriptManager.ClientObjects.AddControl("parentControl", (Control) ParentControl, WebControlsScriptManager.ClientObject.ServerControlType.ClientObject);
                this.ScriptManager.ClientObjects.ExecuteScript("#thisObj.parentControl.DownloadThrottleControlsArray.push(#thisObj)");
            }

            // readOnly is set on the client object only when the row is read-only.
            if( this.ReadOnly )
                this.ScriptManager.ClientObjects.ModifyClientObject("readOnly", "true");

            // Registers the start hidden inputs and the start editor under fixed names that client
            // script reaches through #thisObj. The time editors are then given
            // ClientSideOnTimeChange handlers named after this.ClientID, so a time change calls
            // moveStartSliderListener or moveEndSliderListener on this row's client object.
            this.ScriptManager.ClientObjects.AddControl( "startHourHidden", this.Slider1Hidden, WebControlsScriptManager.ClientObject.ServerControlType.HtmlElement );
            this.ScriptManager.ClientObjects.AddControl("startMinuteHidden", this.Slider1mHidden, WebControlsScriptManager.ClientObject.ServerControlType.HtmlElement);
            this.ScriptManager.ClientObjects.AddControl("startTimeControl", this.StartTimeControl, WebControlsScriptManager.ClientObject.ServerControlType.ClientObject);

            ((DateTimeControl) this.StartTimeControl).ClientSideOnTimeChange = this.ClientID + ".moveStartSliderListener";
            ((DateTimeControl) this.EndTimeControl).ClientSideOnTimeChange = this.ClientID + ".moveEndSliderListener";

            this.ScriptManager.ClientObjects.AddControl("endHourHidden", this.Slider2Hidden, WebControlsScriptManager.ClientObject.ServerControlType.HtmlElement);
            this.ScriptManager.ClientObjects.AddControl("endMinuteHidden", this.Slider2mHidden, WebControlsScriptManager.ClientObject.ServerControlType.HtmlElement);

            // The slider images and hidden inputs are registered as plain HTML elements, and the
            // editors as client objects.
            this.ScriptManager.ClientObjects.AddControl("slider1", this.Slider, WebControlsScriptManager.ClientObject.ServerControlType.HtmlElement);
            this.ScriptManager.ClientObjects.AddControl("slider2", this.Slider2, WebControlsScriptManager.ClientObject.ServerControlType.HtmlElement);
            this.ScriptManager.ClientObjects.AddControl("endTimeControl", this.EndTimeControl, WebControlsScriptManager.ClientObject.ServerControlType.ClientObject);

            // Calls AssignObjectToWindow with the amount and unit ClientIDs, the same IDs that
            // TestPercentage receives.
            ScriptManager.ClientScripts.Add(string.Format("AssignObjectToWindow( '{0}' );", AmountControl.ClientID));
            ScriptManager.ClientScripts.Add(string.Format("AssignObjectToWindow( '{0}' );", UnitControl.ClientID));

            ScriptManager.ClientObjects.AddControl("amountHidden", AmountHidden, WebControlsScriptManager.ClientObject.ServerControlType.HtmlElement);
            ScriptManager.ClientObjects.AddControl("amountControl", AmountControl, WebControlsScriptManager.ClientObject.ServerControlType.ClientObject);

            ScriptManager.ClientObjects.AddControl("unitHidden", UnitHidden, WebControlsScriptManager.ClientObject.ServerControlType.HtmlElement);
            ScriptManager.ClientObjects.AddControl("unitControl", UnitControl, WebControlsScriptManager.ClientObject.ServerControlType.ClientObject);

            // A mouseup anywhere on the document calls mouseupHandler; initSliders is queued after
            // every client object above has been registered.
            this.ScriptManager.ClientEvents.Add("document", "mouseup", "#thisObj.mouseupHandler();");
            this.ScriptManager.ClientObjects.ExecuteScript("#thisObj.initSliders()");

            // ID carries the _dom suffix only while the base writes the tr tag, so the rendered id
            // matches the element the mousedown handler looks up; the original ID is restored
            // right after the tag is written.
            this.ID += "_dom";
            base.RenderBeginTag(writer);
            this.ID = this.ID.Replace("_dom", "");
        }
        #endregion
	}
    #endregion

}
