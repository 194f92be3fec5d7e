/*
 * Renders one table row for a download blockout window: a start time selector, an end time
 * selector and a unit drop-down, each in its own bordered cell. Start and end hour, start and end
 * minute, and the unit are kept in ViewState and mirrored into hidden inputs; the getters read the
 * hidden inputs when ViewState holds nothing. The selectors and the drop-down are built on first
 * access and then cached, so they take their initial values from the properties at that moment.
 * RenderBeginTag assembles the cells and registers client objects, events and start-up script with
 * the script manager. When a parent consumer is set, ReadOnly comes from it and it receives this
 * row's client object.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Brareza.WebControls;
using System.Resources;
using System.Reflection;

using Brareza.NS.Utilities;

using System.Runtime.InteropServices;
using ResourceManager = System.Resources.ResourceManager;

namespace Brareza.NS.UI.Controls
{
    /// <summary>
    /// TagKey makes the control's own element a tr, so the three cells added in RenderBeginTag form
    /// a single table row.
    /// </summary>
    [PersistChildren(true)]
    [Designer(typeof(DownloadBlockoutWindowDesigner))]
    [ToolboxData("<{0}:DownloadBlockoutWindow runat=\"server\" width=\"100%\"></{0}:DownloadBlockoutWindow>")]
    [ToolboxItem(true)]
    [Guid("72784917-7A3A-416d-B943-E99D2A82DDE8")]
    [ParseChildren(false), Brareza.WebControls.InternalReadOnlyHandling]
    [Obsolete("This class will be removed or made internal to the platform.", false)]
    public class DownloadBlockoutWindow : Brareza.NS.UI.Controls.WebControlsCompositeControl, Brareza.WebControls.IHierarchy
    {
        /// <summary>
        /// Field initializers run inside the constructor, so GetCurrentMethod returns the
        /// constructor and ReflectedType is this class. The labels for the unit drop-down are
        /// therefore looked up against this type.
        /// </summary>
        ResourceManager rm = new BrarezaResourceManager(MethodInfo.GetCurrentMethod().ReflectedType);

        /// <summary>
        /// Local flag, returned only while ParentControl is null.
        /// </summary>
        bool _readOnly = false;

        public bool ReadOnly
        {
            // While ParentControl is set, a value written through the setter is stored but not
            // returned; the parent's flag wins.
            get
            {
                if (ParentControl != null)
                {
                    return ParentControl.ReadOnly;
                }
                else
                {
                    return _readOnly;
                }
            }
            set
            {
                _readOnly = value;
            }
        }

        //DownloadBlockout.ascx.cs will need to implement this interface so that this class can consume the controler
        private IDownloadBlockoutWindowConsumer _ParentControl = null;


        [Description("The starting hour."), Category("Brareza"), Bindable(true), DefaultValue(""), Localizable(false)]
        public int StartHour
        {
            get
            {
                // Lookup order is ViewState, then the posted hidden input, then 0.
                if (ViewState["StartHour"] != null)
                {
                    int returnValue = (int)(ViewState["StartHour"]);
                    // A stored 24 is read back as 0, so StartHour stays in 0 to 23. EndHour has no
                    // such mapping and can return 24.
                    if (returnValue == 24)
                        return 0;
                    else
                        return returnValue;
                }
                else
                {
                    // With no ViewState entry, the hidden input's text is parsed. Non-numeric text
                    // makes int.Parse throw.
                    if (Slider1Hidden.Value != String.Empty)
                    {
                        return int.Parse(Slider1Hidden.Value);
                    }
                    else
                    {
                        return 0;
                    }
                }
            }
            set
            {
                // The setter writes both stores: ViewState keeps the value across post-backs, and
                // the hidden input carries it to the client script, which can change it and post
                // it back.
                ViewState["StartHour"] = value;
                Slider1Hidden.Value = value.ToString();
            }
        }
        [Bindable(true), Localizable(false), Description("The ending hour."), Category("Brareza"), DefaultValue("")]
        public int EndHour
        {
            get
            {
                if (ViewState["EndHour"] != null)
                {
                    int returnValue = (int)(ViewState["EndHour"]);
                    return returnValue;
                }
                else
                {
                    // Same fallback as StartHour, but without the 24-to-0 mapping.
                    if (Slider2Hidden.Value != String.Empty)
                    {
                        return (int.Parse(Slider2Hidden.Value));
                    }
                    else
                    {
                        return int.Parse("0");
                    }
                }
            }
            set
            {
                ViewState["EndHour"] = value;
                Slider2Hidden.Value = value.ToString();
            }
        }
        [Category("Brareza"), Description("The minutes of the start time."), Bindable(true), DefaultValue(""), Localizable(false)]
        public int StartMinute
        {
            get
            {
                if (ViewState["StartMinute"] != null)
                {
                    return (int)ViewState["StartMinute"];
                }
                else
                {
                    if (Slider1mHidden.Value != String.Empty)
                        return int.Parse(Slider1mHidden.Value);
                    else
                        return 0;
                }
            }
            set
            {
                ViewState["StartMinute"] = value;
                Slider1mHidden.Value = value.ToString();
            }       
        }
        /// <summary>
        /// Slider1Hidden and Slider1mHidden carry the start hour and minute; Slider2Hidden and
        /// Slider2mHidden carry the end hour and minute. RenderBeginTag places them in the start
        /// and end cells and registers them as startHourHidden, startMinuteHidden, endHourHidden
        /// and endMinuteHidden.
        /// </summary>
        private HtmlInputHidden Slider1Hidden = new HtmlInputHidden();
        private HtmlInputHidden Slider2Hidden = new HtmlInputHidden();
        private HtmlInputHidden Slider1mHidden = new HtmlInputHidden();
        private HtmlInputHidden Slider2mHidden = new HtmlInputHidden();

        [Bindable(true), Localizable(false), Description("The Time the ending slider is set to in 24hr time with HH:MM format."), Category("Brareza"), DefaultValue("")]
        public int EndMinute
        {
            get
            {
                if (ViewState["EndMinute"] != null)
                {
                    return (int)ViewState["EndMinute"];
                }
                else
                {
                    if (Slider2mHidden.Value != "")
                        return int.Parse(Slider2mHidden.Value);
                    else
                        return 0;
                }
            }
            set
            {
                ViewState["EndMinute"] = value;
                Slider2mHidden.Value = value.ToString();
            }      
        }
        [Bindable(true), Description("The throttling unit."), Category("Brareza"), DefaultValue(""), Localizable(false)]
        public BlockoutUnits Unit
        {
            get
            {
                if (ViewState["Unit"] != null)
                {
                    return (BlockoutUnits)ViewState["Unit"];
                }
                else
                {
                    // The setter writes the lower-case enum name, so parsing ignores case. A name
                    // that is not a BlockoutUnits member makes Enum.Parse throw.
                    if (UnitHidden.Value != "")
                        return (BlockoutUnits)Enum.Parse(typeof(BlockoutUnits), UnitHidden.Value, true);
                    else
                        return BlockoutUnits.Download;
                }
            }
            set
            {
                ViewState["Unit"] = value;
                // The lower-case text matches the values of the drop-down items, download and
                // total.
                UnitHidden.Value = value.ToString().ToLower();
            }
        }
        private HtmlInputHidden UnitHidden = new HtmlInputHidden();

        /// <summary>
        /// The defaults give a window from 00:00 to 00:01. The setters can write the hidden inputs
        /// here because field initializers run before the constructor body.
        /// </summary>
        public DownloadBlockoutWindow() : base()
        {
            this.EnableScriptManager = true;
            this.EnableInnerSelectorRow = true;
            this.StartHour = 0;
            this.StartMinute = 0;
            this.EndHour = 0;
            this.EndMinute = 1;
        }

        internal bool EnableInnerSelectorRow = true;

        /// <summary>
        /// OnPreRender sets OuterTable's collapse, margin and width styles.
        /// </summary>
        internal HtmlTable OuterTable = new HtmlTable();
        internal HtmlTableRow OuterRow = new HtmlTableRow();
        HtmlTableCell StartTimeCell = new HtmlTableCell();
        HtmlTableCell EndTimeCell = new HtmlTableCell();
        HtmlTableCell UnitCell = new HtmlTableCell();

        HtmlTableCell MainRepeatCell = new HtmlTableCell();
        HtmlTableCell MainStartEndCell = new HtmlTableCell();

        HtmlTable BoxTable = new HtmlTable();
        HtmlTableRow BoxRow = new HtmlTableRow();

        /// <summary>
        /// Both images are registered with the script manager as slider1 and slider2.
        /// </summary>
        Image Slider = new Image();
        Image Slider2 = new Image();

        [Browsable(false),EditorBrowsable(EditorBrowsableState.Never)]
        public IDownloadBlockoutWindowConsumer ParentControl
        {
            get
            {
                return _ParentControl;
            }
            set
            {
                _ParentControl = value;
            }
        }

        /// <summary>
        /// The outer table takes its width from this control's Width, converted to its string form.
        /// </summary>
        protected override void OnPreRender( EventArgs e )
        {
            OuterTable.Style.Add(HtmlTextWriterStyle.BorderCollapse, "collapse");
            OuterTable.Style.Add(HtmlTextWriterStyle.Margin, "0px");
            OuterTable.Style.Add(HtmlTextWriterStyle.Width, this.Width.ToString());
            
            base.OnPreRender(e);
        }

        protected override HtmlTextWriterTag TagKey
        {
            get
            {
                return HtmlTextWriterTag.Tr;
            }
        }

        /// <summary>
        /// Built once and cached. The time is parsed from a string built from the properties:
        /// StartHour 9 and StartMinute 5 give "9:5:00". Later changes to StartHour or StartMinute
        /// do not reach the cached selector.
        /// </summary>
        protected Control StartTimeControl
        {
            get
            {
                if (this._StartTimeControl == null)
                {
                    DateTimeControl StartTimeControl = new DateTimeControl();
                    StartTimeControl.CssClassTimeSelector = "TimeSelector";
                    StartTimeControl.ShowDateSelector = false;
                    StartTimeControl.ShowTimeSelectorLabel = false;
                    // The start selector has Enable24thHour off, while the end selector below has
                    // it on.
                    StartTimeControl.Enable24thHour = false;
                    StartTimeControl.ID = "StartTimeControl";
                    StartTimeControl.SelectedDate = DateTime.Parse(this.StartHour.ToString() + ":" + this.StartMinute.ToString() + ":00");
                    // ReadOnly is checked only when the selector is created.
                    if (ReadOnly)
                        StartTimeControl.Enabled = false;
                    _StartTimeControl = StartTimeControl;
                }
                return this._StartTimeControl;
            }
        }
        protected Control EndTimeControl
        {
            get
            {
                if (this._EndTimeControl == null)
                {
                    DateTimeControl EndTimeControl = new DateTimeControl();

                    EndTimeControl.CssClassTimeSelector = "TimeSelector";
                    EndTimeControl.ShowDateSelector = false;
                    EndTimeControl.ShowTimeSelectorLabel = false;
                    EndTimeControl.Enable24thHour = true;
                    EndTimeControl.ID = "EndTimeControl";
                    // When EndHour is 24, the end selector is seeded with the start hour and
                    // minute, so the string given to DateTime.Parse never carries hour 24.
                    if (this.EndHour == 24)
                    {
                        EndTimeControl.SelectedDate = DateTime.Parse(this.StartHour.ToString() + ":" + this.StartMinute.ToString() + ":00");
                    }
                    else
                    {
                        EndTimeControl.SelectedDate = DateTime.Parse(this.EndHour.ToString() + ":" + this.EndMinute.ToString() + ":00");
                    }
                    if (ReadOnly)
                        EndTimeControl.Enabled = false;
                    _EndTimeControl = EndTimeControl;

                }
                return this._EndTimeControl;
            }
        }
        /// <summary>
        /// Built once and cached. The item values download and total match the lower-case names
        /// that the Unit setter writes to UnitHidden.
        /// </summary>
        protected Control UnitControl
        {
            get
            {
                if (this._UnitControl == null)
                {
                    DropDownList UnitControl = new DropDownList();
                    UnitControl.ID = "UnitControl";
                    UnitControl.Items.Add(new ListItem(rm.GetString("download"), "download"));
                    UnitControl.Items.Add(new ListItem(rm.GetString("total"), "total"));
                    // Changing the unit on the client sets the page's dirty flag, but only when a
                    // window.pageDirtyCtrl object exists.
                    UnitControl.Attributes.Add("onchange", "if ( window.pageDirtyCtrl ) window.pageDirtyCtrl.setDirty( true );");
                    if (ReadOnly)
                        UnitControl.Enabled = false;
                    _UnitControl = UnitControl;
                }
                return this._UnitControl;
            }
        }

        /// <summary>
        /// These stay null until the matching property is first read; that is normally in
        /// RenderBeginTag unless other code reads the property earlier.
        /// </summary>
        private Control _StartTimeControl = null;
        private Control _EndTimeControl = null;
        private Control _UnitControl = null;

        /// <summary>
        /// Builds the row's cells and then registers the client-side wiring before writing the
        /// opening tr.
        /// </summary>
        public override void RenderBeginTag( HtmlTextWriter writer )
        {
            #region Setup Controls

            // Putting the hidden inputs inside the cells renders them within the row, so their
            // values post back with the form.
            StartTimeCell.Controls.Add(Slider1Hidden);
            StartTimeCell.Controls.Add(Slider1mHidden);
            EndTimeCell.Controls.Add(Slider2Hidden);
            EndTimeCell.Controls.Add(Slider2mHidden);
            UnitCell.Controls.Add(UnitHidden);


            // Each selector sits in its own one-cell inner table, and the white-space nowrap style
            // keeps its parts on one line.
            HtmlTable InnerStartTable = new HtmlTable();            
            HtmlTableRow InnerStartRow = new HtmlTableRow();
            HtmlTableCell InnerStartCell = new HtmlTableCell();
            InnerStartCell.Style.Add(HtmlTextWriterStyle.WhiteSpace, "nowrap");
            InnerStartCell.Controls.Add(StartTimeControl);
            InnerStartRow.Cells.Add(InnerStartCell);
            InnerStartTable.Rows.Add(InnerStartRow);

            StartTimeCell.Controls.Add(InnerStartTable);
            StartTimeCell.Style.Add("border", "1px solid #dedede");
            Controls.Add(StartTimeCell);

            HtmlTable InnerEndTable = new HtmlTable();
            HtmlTableRow InnerEndRow = new HtmlTableRow();
            HtmlTableCell InnerEndCell = new HtmlTableCell();
            InnerEndCell.Style.Add(HtmlTextWriterStyle.WhiteSpace, "nowrap");
            InnerEndCell.Controls.Add(EndTimeControl);
            InnerEndRow.Cells.Add(InnerEndCell);
            InnerEndTable.Rows.Add(InnerEndRow);

            EndTimeCell.Controls.Add(InnerEndTable);
            EndTimeCell.Style.Add("border", "1px solid #dedede");
            Controls.Add(EndTimeCell);

            // The unit cell gets horizontal padding and the same light border as the two time
            // cells.
            UnitCell.Style.Add(HtmlTextWriterStyle.PaddingLeft, "5px");
            UnitCell.Style.Add(HtmlTextWriterStyle.PaddingRight, "5px");
            UnitCell.Style.Add("border", "1px solid #dedede");
            UnitCell.Controls.Add(UnitControl);
            Controls.Add(UnitCell);

            #endregion

            //JavaScript Enabled

            if (!ReadOnly)
                ScriptManager.ClientEvents.Add("document.getElementById('" + this.ClientID + "_dom')", "mousedown", "#thisObj.selectRow()");
            


            // With a parent consumer, the parent's client object is registered as parentControl,
            // and this row's client object is pushed onto the parent's
            // DownloadBlockoutControlsArray.
            if (this.ParentControl != null)
            {
                ScriptManager.ClientObjects.AddControl("parentControl", (Control)ParentControl, WebControlsScriptManager.ClientObject.ServerControlType.ClientObject);
                ScriptManager.ClientObjects.ExecuteScript("#thisObj.parentControl.DownloadBlockoutControlsArray.push(#thisObj)");
            }

            // The read-only state is also passed to the client object, so the client script can
            // see it.
            if (this.ReadOnly)
                ScriptManager.ClientObjects.ModifyClientObject("readOnly", "true");


            //Client-side Slider 1 controls
            ScriptManager.ClientObjects.AddControl("startHourHidden", Slider1Hidden, WebControlsScriptManager.ClientObject.ServerControlType.HtmlElement);
            ScriptManager.ClientObjects.AddControl("startMinuteHidden", Slider1mHidden, WebControlsScriptManager.ClientObject.ServerControlType.HtmlElement);
            // After registration, the time selectors are set to report changes to
            // moveStartSliderListener and moveEndSliderListener on the client object named by this
            // control's ClientID.
            ScriptManager.ClientObjects.AddControl("startTimeControl", StartTimeControl, WebControlsScriptManager.ClientObject.ServerControlType.ClientObject);
            
            ((DateTimeControl)StartTimeControl).ClientSideOnTimeChange = this.ClientID + ".moveStartSliderListener";
            ((DateTimeControl)EndTimeControl).ClientSideOnTimeChange = this.ClientID + ".moveEndSliderListener";


            //Client-side Slider 2 controls
            ScriptManager.ClientObjects.AddControl("endHourHidden", Slider2Hidden, WebControlsScriptManager.ClientObject.ServerControlType.HtmlElement);
            ScriptManager.ClientObjects.AddControl("endMinuteHidden", Slider2mHidden, WebControlsScriptManager.ClientObject.ServerControlType.HtmlElement);
            // The slider images and the end-time selector are registered alongside the end hidden
            // inputs.
            ScriptManager.ClientObjects.AddControl("slider1", Slider, WebControlsScriptManager.ClientObject.ServerControlType.HtmlElement);
            ScriptManager.ClientObjects.AddControl("slider2", Slider2, WebControlsScriptManager.ClientObject.ServerControlType.HtmlElement);
            ScriptManager.ClientObjects.AddControl("endTimeControl", EndTimeControl, WebControlsScriptManager.ClientObject.ServerControlType.ClientObject);

            //Assigns the old style dropdown to the window so that it can be acsessed from the DownloadBlockout.ascx.cs
            ScriptManager.ClientScripts.Add(string.Format("AssignObjectToWindow( '{0}' );", UnitControl.ClientID));

            
            // Both the hidden unit value and the drop-down are exposed to the client object.
            ScriptManager.ClientObjects.AddControl("unitHidden", UnitHidden, WebControlsScriptManager.ClientObject.ServerControlType.HtmlElement);        
            ScriptManager.ClientObjects.AddControl("unitControl", UnitControl, WebControlsScriptManager.ClientObject.ServerControlType.ClientObject);
            
            // mouseup is handled on the whole document rather than on the row, so releasing the
            // mouse anywhere reaches mouseupHandler.
            ScriptManager.ClientEvents.Add("document", "mouseup", "#thisObj.mouseupHandler();");
            
            // initSliders is queued after every client object above has been added.
            ScriptManager.ClientObjects.ExecuteScript("#thisObj.initSliders()");
               
            // The ID gets a temporary _dom suffix, so the tr is written with the element ID that
            // the mousedown handler above looks up (ClientID plus _dom). The plain ID is restored
            // right after the tag is written.
            this.ID = this.ID + "_dom";
            base.RenderBeginTag(writer);
            this.ID = this.ID.Replace("_dom","");
        }
    }
}
