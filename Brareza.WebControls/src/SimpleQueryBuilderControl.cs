/*
 * Renders an editable list of query rules, each a row of three search-select pickers joined by
 * AND, OR or NOT, and keeps the rule list across postbacks as XML in a hidden field.
 * CreateChildControls builds the fixed first row, the hidden field, the add-rule menu and the
 * callback controls. OnInit reads the posted XML back into the private rule list. OnPreRender
 * copies the first rule into the fixed row, builds one extra row per further rule through
 * CreateRuleRow, and writes the list back into the hidden field. Rows requested from the browser
 * arrive through AddRule_Callback, which also uses CreateRuleRow but renders the row straight into
 * the callback response and raises RuleAdded. Page code reads and edits the same list through
 * GetRule, AddRule, InsertRule and DeleteRule, and edits made before OnPreRender appear in the
 * rendered rows and XML.
 */
namespace Brareza.WebControls
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Text;
    using System.Reflection;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using System.Drawing;
    using System.Resources;
    using System.Runtime.InteropServices;
    using System.Xml;
    using System.Collections;
    using System.Text.RegularExpressions;
    using Image = System.Web.UI.WebControls.Image;

    /// <summary>
    /// Browser-side behaviour is reached through a script object named by this control's ClientID:
    /// the markup built here calls its addRule, moveRule, removeRule, searchSelectControlChanged
    /// and addRuleComplete members by name, so those names must stay in step with the client
    /// script.
    /// </summary>
    [
    Guid("6582ACF8-768D-4391-828C-5E28CBA8BAB8"),
    ToolboxData("<{0}:SimpleQueryBuilderControl runat=server></{0}:SimpleQueryBuilderControl>"),
    DefaultProperty("Name"),
    ToolboxBitmap(typeof(SimpleQueryBuilderControl), "SimpleQueryBuilderControl.SimpleQueryBuilderControl.bmp"),
    RenderCssAndJSFiles(true, true),
    System.ComponentModel.Designer(typeof(SimpleQueryBuilderControlDesigner))
    ]
    public class SimpleQueryBuilderControl : BrarezaCompositeControl
    {
        /// <summary>
        /// Suffix of the hidden field's ID. OnInit accepts a posted key only if it is UniqueID, one
        /// separator character and this suffix, so renaming it changes which posted value is read
        /// back.
        /// </summary>
        private const string ToXmlFieldName = "ToXml";
        /// <summary>
        /// These are the pickers of the fixed first rule, created in CreateChildControls.
        /// CreateRuleRow copies their width, default text, matching and item settings into every
        /// later rule's pickers. Items added to SearchSelectControl1, or to SearchSelectControl2
        /// when no provider is set, therefore appear in all rules built afterwards.
        /// </summary>
        public SearchSelectControl SearchSelectControl1, SearchSelectControl2, SearchSelectControl3;
        /// <summary>
        /// Pickers of the row being built in AddRule_Callback; they are replaced on every callback
        /// and are set before RuleAdded is raised, so its handlers can fill them.
        /// </summary>
        public SearchSelectControl NewRuleSearchSelectControl1, NewRuleSearchSelectControl2, NewRuleSearchSelectControl3;
        public ArrayList SearchSelectControlsList = new ArrayList();
        protected Table ContainerTable;
        protected System.Web.UI.HtmlControls.HtmlGenericControl ContainerDiv;
        protected System.Web.UI.HtmlControls.HtmlGenericControl NewRuleCallbackContainerDiv;
        protected Table NewRuleCallbackContainerTable;
        /// <summary>
        /// Carries the serialized rule list between requests: OnPreRender fills it from GenerateXml
        /// and OnInit reads it back on the next postback.
        /// </summary>
        private HtmlInputHidden inHiddenXml = new HtmlInputHidden();
        /// <summary>
        /// One callback control per picker column, shared by every row. CreateRuleRow points each
        /// new second and third picker at these same instances instead of making one per row.
        /// </summary>
        protected CallbackControl SearchSelectControlCallback2 = new CallbackControl();
        protected CallbackControl SearchSelectControlCallback3 = new CallbackControl();
        /// <summary>
        /// Serves browser requests for a new rule row through AddRule_Callback. OnPreRender hands
        /// its client ID to the browser as addRuleCallBackID.
        /// </summary>
        protected ComponentArt.Web.UI.CallBack AddRuleCallback = new ComponentArt.Web.UI.CallBack();
        /// <summary>
        /// Resources are looked up by this class's full type name. In a field initializer the
        /// current method is the constructor, whose ReflectedType is SimpleQueryBuilderControl.
        /// </summary>
        private ResourceManager rm = new ResourceManager(MethodInfo.GetCurrentMethod().ReflectedType);
        /// <summary>
        /// Private wrapper around _Rules; the methods of this class read and write _Rules directly.
        /// </summary>
        private List<SimpleQueryBuilderRule> Rules
        {
            get { return _Rules; }
            set { _Rules = value; }
        }
        /// <summary>
        /// Rules in display order, where index 0 is the fixed first row. The list is rebuilt from
        /// the posted XML in OnInit and is rendered and serialized again in OnPreRender.
        /// </summary>
        private List<SimpleQueryBuilderRule> _Rules = new List<SimpleQueryBuilderRule>();
        /// <summary>
        /// The constructor's call to CreateChildControls replaces this instance with the one
        /// GenerateMenuButtonAddRule builds, so menu settings apply to that later instance.
        /// </summary>
        private MenuButtonControl MenuButtonAddRule = new MenuButtonControl();
        private Brareza.WebControls.Secure.LabelControl Rule1WhereText = new Brareza.WebControls.Secure.LabelControl();
        /// <summary>
        /// Created in CreateChildControls. OnPreRender sets its URL and visibility again from
        /// IconUrl and ShowIcon, so changes made after the children exist still render.
        /// </summary>
        private Image Rule1IconImage;

        #region Public Properties
        /// <summary>
        /// The event is raised when a new rule is added to the SimpleQueryBuilderControl.
        /// </summary>
        /// <param name="sender">This refers to the sender of the event, in this case the SimpleQueryBuilderControl.</param>
        /// <param name="e">Event data holding the number of the added rule.</param>
        public delegate void RuleAddedEventHandler(object sender, SimpleQueryBuilderEventArgs e);

        /// <summary>
        /// Raised only from AddRule_Callback. It fires after the new row's pickers are built and
        /// laid out and before the row is rendered into the callback response.
        /// </summary>
        public event RuleAddedEventHandler RuleAdded;

        [
        Category("Brareza"),
        Bindable(true),
        Localizable(false),
        DefaultValue("awc.axd?r=iconComputer1.gif&d=SimpleQueryBuilderControl"),
        Description("Gets and sets the resource type icon that can be shown on the first row of the query builder.")
        ]
        public string IconUrl
        {
            get { return _IconUrl; }
            set
            {
                // Every setter here calls EnsureChildControls first. The constructor has already
                // built the children, so this normally returns at once. A null URL is ignored and
                // the previous icon is kept.
                EnsureChildControls();
                if (value != null)
                    if (value != _IconUrl) _IconUrl = value;
            }
        }
        /// <summary>
        /// Default icon link is built from the same resource helper used for the arrow, delete and
        /// connector images.
        /// </summary>
        private string _IconUrl = ResourceDealer.GetResourceLink("iconComputer1.gif", "SimpleQueryBuilderControl");

        [
        Category("Brareza"),
        Bindable(true),
        Localizable(false),
        DefaultValue("true"),
        Description("Gets and sets a boolean value that determines whether to show the resource type icon on the first row of the query builder.")
        ]
        public bool ShowIcon
        {
            // Read in OnPreRender to show or hide the first row's icon; later rows have no icon.
            get { return _ShowIcon;}
            set
            {
                EnsureChildControls();
                if (_ShowIcon != value) _ShowIcon = value;
            }
        }
        private bool _ShowIcon = true;

        [
        Category("Brareza"),
        Bindable(true),
        Localizable(false),
        DefaultValue("true"),
        Description("Gets and sets a boolean value that determines whether to show the 'NOT' condition in the new rule MenuButtonControl.")
        ]
        public bool EnableNotCondition
        {
            get { return _EnableNotCondition; }
            set 
            {
                EnsureChildControls();
                // Applied in OnPreRender: when false, the NOT item is removed from the add-rule
                // menu before rendering.
                if (_EnableNotCondition != value) _EnableNotCondition = value;
            }
        }
        private bool _EnableNotCondition = true;

        [
        Category("Brareza"),
        Bindable(true),
        Localizable(false),
        DefaultValue("true"),
        Description("Gets and sets a boolean value that determines whether to show the 'OR' condition in the new rule MenuButtonControl.")
        ]
        public bool EnableOrCondition
        {
            get { return _EnableOrCondition; }
            set 
            {
                EnsureChildControls();
                // Applied in OnPreRender: when false, the OR item is removed from the add-rule
                // menu.
                if (_EnableOrCondition != value) _EnableOrCondition = value;
            }
        }
        private bool _EnableOrCondition = true;

        [
        Category("Brareza"),
        Bindable(true),
        Localizable(false),
        DefaultValue(""),
        Description("Gets and sets the text for each rule. The default is Where:.")
        ]
        public string RuleText
        {
            get { return _RuleText; }
            set 
            {
                EnsureChildControls();
                // Text that is empty or only whitespace falls back to the localized Where string
                // in OnPreRender and CreateRuleRow. Other text is trimmed, so "  If: " shows as
                // "If:".
                _RuleText = value; 
            }
        }
        private string _RuleText = "";

        [
        Category("Brareza"),
        Bindable(true),
        Localizable(false),
        DefaultValue(""),
        Description("Gets and sets the name of a client-side javascript method to be fired after a rule has been added.")
        ]
        public string ClientSideOnRuleAdded
        {
            get { return _ClientSideOnRuleAdded;}
            set 
            {
                EnsureChildControls();
                // OnPreRender sends this to the browser wrapped in single quotes, so it arrives as
                // a string holding the function's name. An empty value still arrives as ''.
                _ClientSideOnRuleAdded = value; 
            }
        }
        private string _ClientSideOnRuleAdded = "";

        [
        Category("Brareza"),
        Bindable(true),
        Localizable(false),
        DefaultValue(""),
        Description("Gets and sets the name of a client-side javascript method to be fired after any of the SimpleQueryBuilder's SearchSelectControls has changed.")
        ]
        public string ClientSideOnSearchSelectChanged
        {
            get { return _ClientSideOnSearchSelectChanged;}
            set
            {
                EnsureChildControls();
                // Unlike the rule-added and rule-deleted names, this one is passed without quotes
                // and only when non-empty, so the browser receives it as a script expression.
                _ClientSideOnSearchSelectChanged = value;
            }
        }
        private string _ClientSideOnSearchSelectChanged = "";

        [
        Category("Brareza"),
        Bindable(true),
        Localizable(false),
        DefaultValue(""),
        Description("Gets and sets the name of a client-side javascript method to be fired whenever a rule is deleted.")
        ]
        public string ClientSideOnRuleDeleted
        {
            get { return _ClientSideOnRuleDeleted;}
            set
            {
                EnsureChildControls();
                // Sent quoted as clientSideOnRuleDeleted in OnPreRender, in the same form as
                // ClientSideOnRuleAdded.
                _ClientSideOnRuleDeleted = value;
            }
        }
        private string _ClientSideOnRuleDeleted = "";

        [
        Category("Brareza"),
        Bindable(true),
        Localizable(false),
        DefaultValue(""),
        Description("Gets and sets the data provider to be used for populating the SearchSelect2 control for each of the rules in the SimpleQueryBuilder.  If this is null, then individual items should be added to the SearchSelectControl2 member, which will be automatically copied to additional rules as they are created.")
        ]
        public ISearchSelectProvider SearchSelect2DataProvider
        {
            get { return _SearchSelect2DataProvider; }
            set 
            {
                EnsureChildControls();
                // The provider is stored both here and on the shared SearchSelectControlCallback2,
                // so callbacks from any rule's second picker use the new provider. Whether it is
                // null also decides, in OnPreRender and CreateRuleRow, between filtering through
                // the callback and copying SearchSelectControl2's fixed items.
                if (_SearchSelect2DataProvider != value)
                {
                    _SearchSelect2DataProvider = value; 
                    this.SearchSelectControlCallback2.DataProvider = _SearchSelect2DataProvider;
                }
            }
        }
        private ISearchSelectProvider _SearchSelect2DataProvider;
        [
        Category("Brareza"),
        Bindable(true),
        Localizable(false),
        DefaultValue(""),
        Description("Gets and sets the data provider to be used for populating the SearchSelect3 control for each of the rules in the SimpleQueryBuilder.")
        ]
        public ISearchSelectProvider SearchSelect3DataProvider
        {
            get { return _SearchSelect3DataProvider; } 
            set 
            {
                EnsureChildControls();
                // Required: OnPreRender throws while this is still null. Every rule's third picker
                // uses SearchSelectControlCallback3, which receives the provider here.
                if(_SearchSelect3DataProvider != value)
                {
                    _SearchSelect3DataProvider = value; 
                    this.SearchSelectControlCallback3.DataProvider = _SearchSelect3DataProvider;
                }
            }
        }
        private ISearchSelectProvider _SearchSelect3DataProvider;


        #endregion  Public Properties

        /// <summary>
        /// The children are built during construction, so the public picker fields exist before any
        /// page code configures them and later EnsureChildControls calls normally return at once.
        /// </summary>
        public SimpleQueryBuilderControl()
        {
            this.EnableScriptManager = true;
            EnsureChildControls();
        }
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // The posted XML is read during OnInit, which runs before page load and event
            // handlers, so _Rules already holds the browser's rules when page code runs.
            EnsureChildControls();

            // Only postbacks carry the hidden field. A first load starts with an empty list unless
            // page code adds rules.
            if (Page.IsPostBack)
            {
                foreach (string key in Page.Request.Form.Keys)
                {
                    // The key must start with UniqueID, end with the suffix, and be exactly one
                    // character longer than both together. For UniqueID "ctl00$qb" (8 characters),
                    // only "ctl00$qb$ToXml" (14 = 8 + 1 + 5) matches, while a longer key that
                    // merely ends in ToXml is skipped.
                    if (key.StartsWith(UniqueID) && key.EndsWith(ToXmlFieldName) && key.Length == UniqueID.Length + 1 + ToXmlFieldName.Length)
                    {
                        string xml = Page.Request.Form[key];
                        // An empty or missing value leaves _Rules unchanged; a malformed value
                        // makes LoadFromXml throw during OnInit.
                        if (!string.IsNullOrEmpty(xml))
                        {
                            LoadFromXml(xml);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Builds the fixed parts in this order: the outer div with the hidden add-rule callback
        /// and the two picker callbacks, the first rule's pickers, the first-rule row, the hidden
        /// XML field, the rule table and, last, the add-rule menu. Later rules are not built here;
        /// OnPreRender or AddRule_Callback adds them.
        /// </summary>
        protected override void CreateChildControls()
        {
            this.ContainerDiv = new HtmlGenericControl("div");


            #region create the main query builder table
            this.ContainerTable = new Table();
            this.ContainerTable.CssClass = "SimpleQueryBuilderTable";
            this.ContainerTable.ID = "ContainerTable";
            this.ContainerTable.Width = new Unit("100%");
            this.ContainerTable.CellPadding = 0;
            this.ContainerTable.CellSpacing = 0;
            #endregion 

            // The callback control is hidden and only carries requests and responses.
            this.AddRuleCallback.Style.Add(HtmlTextWriterStyle.Display, "none");
            this.AddRuleCallback.Callback += new ComponentArt.Web.UI.CallBack.CallbackEventHandler(this.AddRule_Callback);
            this.AddRuleCallback.ID = "AddRule";
            this.ContainerDiv.Controls.Add(this.AddRuleCallback);

            // IDs here are fixed strings, and the first-row picker IDs follow the SSC_RuleN_M
            // pattern that later rows continue with N from 2 upward.
            this.SearchSelectControlCallback2.ID = "SearchSelectCallbackControl2";
            this.ContainerDiv.Controls.Add(this.SearchSelectControlCallback2);

            this.SearchSelectControlCallback3.ID = "SearchSelectCallbackControl3";
            this.ContainerDiv.Controls.Add(this.SearchSelectControlCallback3);

            this.SearchSelectControl1 = new SearchSelectControl();
            this.SearchSelectControl1.Width = 160;
            // Text shown before a choice is made, read from this control's resources;
            // CreateRuleRow copies it to every later first picker.
            this.SearchSelectControl1.DefaultText = this.rm.GetString("Choose");
            this.SearchSelectControl1.ID = "SSC_Rule1_1";
            this.SearchSelectControl1.EnableDynamicListFiltering = false;

            // search select 2 will be added to select 1 during on prerender because it is generally a list, if the data provider is not null that is.
            this.SearchSelectControl2 = new SearchSelectControl();
            this.SearchSelectControl2.Width = 90;
            this.SearchSelectControl2.DefaultText = this.rm.GetString("Equals");
            this.SearchSelectControl2.ID = "SSC_Rule1_2";
        
            this.SearchSelectControl3 = new SearchSelectControl();
            this.SearchSelectControl3.Width = 160; 
            this.SearchSelectControl3.DefaultText = this.rm.GetString("Choose");
            this.SearchSelectControl3.ID = "SSC_Rule1_3";
            this.SearchSelectControl3.ShowDropDownArrow = true;
            this.SearchSelectControl3.EnableDynamicListFiltering = true;
            // Only the third picker is wired to its callback here. The second picker joins
            // SearchSelectControl1's ClientControls in OnPreRender, and only when
            // SearchSelect2DataProvider is set.
            this.SearchSelectControl3.CallbackControl = this.SearchSelectControlCallback3;
            this.SearchSelectControl1.ClientControls.Add(this.SearchSelectControl3);

            #region add rule 1 to main table

            TableRow Rule1Row = new TableRow();
            Rule1Row.ID = "Rule1Row";
            Rule1Row.VerticalAlign = VerticalAlign.Middle;
            Rule1Row.CssClass = "SimpleQueryBuilderNormalRow";

            #region LeftCell
            TableCell Rule1LeftCell = new TableCell();
            Rule1LeftCell.ID = "Rule1LeftCell";
            Rule1LeftCell.CssClass = "SimpleQueryBuilderCell";

            Table Rule1LeftCellTable = new Table();
            Rule1LeftCellTable.ID = "Rule1LeftCellTable";
            Rule1LeftCellTable.CssClass = "SimpleQueryBuilderTable";
            Rule1LeftCellTable.Style.Add("Width", "1px"); 


            TableRow Rule1LeftCellTableRow = new TableRow();
            Rule1LeftCellTableRow.ID = "Rule1LeftCellTableRow";

            TableCell Rule1IconCell = new TableCell();
            Rule1IconCell.CssClass = "SimpleQueryBuilderCell";
            Rule1IconCell.ID = "Rule1IconCell";

            this.Rule1IconImage = new Image();
            Rule1IconImage.BorderWidth = 0;
            Rule1IconImage.ImageAlign = ImageAlign.AbsMiddle;
            // Uses the IconUrl value current at creation time; OnPreRender sets it again to pick
            // up later changes.
            Rule1IconImage.ImageUrl = this._IconUrl;
            Rule1IconImage.Style.Add(HtmlTextWriterStyle.PaddingRight, "10px");
            Rule1IconCell.Controls.Add(Rule1IconImage);

            TableCell Rule1WhereCell = new TableCell();
            Rule1WhereCell.ID = "Rule1WhereCell";
            Rule1WhereCell.CssClass = "SimpleQueryBuilderCell";
            this.Rule1WhereText.Style.Add(HtmlTextWriterStyle.PaddingRight, "5px");
            Rule1WhereCell.Controls.Add(this.Rule1WhereText);


            // create the left cell table
            Rule1LeftCellTableRow.Cells.Add(Rule1IconCell);
            Rule1LeftCellTableRow.Cells.Add(Rule1WhereCell);
            Rule1LeftCellTable.Rows.Add(Rule1LeftCellTableRow);

            Rule1LeftCell.Controls.Add(Rule1LeftCellTable);
            #endregion

            #region Select1And2Cell
            TableCell Rule1SelectCell = new TableCell();
            Rule1SelectCell.ID = "Rule1SelectCell";
            Rule1SelectCell.CssClass = "SimpleQueryBuilderCell";

            Table Rule1SelectTable = new Table();
            Rule1SelectTable.ID = "Rule1SelectTable";
            Rule1SelectTable.CssClass = "SimpleQueryBuilderTable";
            Rule1SelectTable.Style.Add("Width", "1px");
            Rule1SelectTable.CellPadding = 0;
            Rule1SelectTable.CellSpacing = 0;

            TableRow Rule1SelectTableRow = new TableRow();
            Rule1SelectTableRow.ID = "Rule1SelectTableRow";

            TableCell Rule1Select1Cell = new TableCell();
            Rule1Select1Cell.Controls.Add(this.SearchSelectControl1);
            Rule1Select1Cell.ID = "Rule1Select1Cell";
            Rule1Select1Cell.CssClass = "SimpleQueryBuilderCell";

            TableCell Rule1Select2Cell = new TableCell();
            Rule1Select2Cell.Controls.Add(this.SearchSelectControl2);
            Rule1Select2Cell.ID = "Rule1Select2Cell";
            Rule1Select2Cell.CssClass = "SimpleQueryBuilderCell";

            TableCell Rule1Select3Cell = new TableCell();
            Rule1Select3Cell.Controls.Add(this.SearchSelectControl3);
            Rule1Select3Cell.ID = "Rule1Select3Cell";
            Rule1Select3Cell.CssClass = "SimpleQueryBuilderCell";

            Rule1SelectTableRow.Cells.Add(Rule1Select1Cell);
            Rule1SelectTableRow.Cells.Add(Rule1Select2Cell);
            Rule1SelectTableRow.Cells.Add(Rule1Select3Cell);
            Rule1SelectTable.Rows.Add(Rule1SelectTableRow);

            Rule1SelectCell.Controls.Add(Rule1SelectTable);


            #endregion
            #region FillerCell
            // create the cell that will absorb the exta width that the IE layout bug gives to Rule1LeftCell
            TableCell Rule1FillerCell = new TableCell();
            Rule1FillerCell.ID = "Rule1FillerCell";
            Rule1FillerCell.Width = new Unit("100%");
            #endregion
            #region ControlsCell
            // The first row's controls cell is left empty, so unlike rows made by CreateRuleRow it
            // has no move or delete buttons.
            TableCell Rule1ControlsCell = new TableCell();
            Rule1ControlsCell.Width = new Unit("100%");
            Rule1ControlsCell.ID = "Rule1ControlsCell";
            Rule1ControlsCell.CssClass = "SimpleQueryBuilderCell";
            #endregion

            Rule1Row.Cells.Add(Rule1LeftCell);
            Rule1Row.Cells.Add(Rule1SelectCell);
            Rule1Row.Cells.Add(Rule1FillerCell);
            Rule1Row.Cells.Add(Rule1ControlsCell);


            // The first rule's row is the only row in ContainerTable at this point. Rows that
            // CreateRuleRow appends outside a callback follow it.
            ContainerTable.Rows.Add(Rule1Row);
            #endregion

            // This ID forms the end of the posted key that OnInit looks for, so it must stay equal
            // to ToXmlFieldName.
            this.inHiddenXml.ID = ToXmlFieldName;
            this.inHiddenXml.Name = this.inHiddenXml.ID;
            ContainerDiv.Controls.Add(this.inHiddenXml);

            this.ContainerDiv.Attributes.Add("style", "border: 0px solid #f5f5f7; text-align: left;");
            this.ContainerDiv.ID = "SimpleQueryBuilderMainDiv"; 
            this.ContainerDiv.Controls.Add(ContainerTable);

            // The menu is added to ContainerDiv after ContainerTable, so it renders below the
            // rules.
            Controls.Add(ContainerDiv);

            ContainerDiv.Controls.Add(GenerateMenuButtonAddRule());
            base.CreateChildControls();


        }
        /// <summary>
        /// Runs on every request after event handling, so property and rule changes made by page
        /// code are in place. It refreshes the first row from the properties, serializes _Rules,
        /// wires the second picker when a provider exists, checks for the third provider and trims
        /// the menu. It then sends settings to the client object and builds rows for the second and
        /// later rules.
        /// </summary>
        protected override void  OnPreRender(EventArgs e)
        {
            // The font styles are added to the control's own style each time it renders.
            this.Style.Add(HtmlTextWriterStyle.FontSize, "11px");
            this.Style.Add(HtmlTextWriterStyle.FontFamily, "Verdana, arial, Sans-serif");

            // add all the event handlers to the rule1 search select controls
            SearchSelectControl1.ClientSideOnSelectionChange = this.ClientID + ".searchSelectControlChanged";
            // All pickers, including those built later, report changes to the same client method.
            SearchSelectControl2.ClientSideOnSelectionChange = this.ClientID + ".searchSelectControlChanged";
            SearchSelectControl3.ClientSideOnSelectionChange = this.ClientID + ".searchSelectControlChanged";

            Rule1WhereText.Text = ((this.RuleText == null || this.RuleText.Trim().Length == 0) ? this.rm.GetString("Where") : this.RuleText.Trim());

            this.Rule1IconImage.ImageUrl = this._IconUrl;
            this.Rule1IconImage.Visible = this.ShowIcon;

            // The XML reflects _Rules as it stands here, and nothing later in this method changes
            // the list.
            this.inHiddenXml.Value = this.GenerateXml().OuterXml;

            // Without a provider the second picker shows only its own fixed items. With one it
            // filters through SearchSelectControlCallback2 and is added to SearchSelectControl1's
            // ClientControls, the same arrangement CreateRuleRow uses for later rows.
            if (this.SearchSelect2DataProvider == null)
            {
                this.SearchSelectControl2.EnableDynamicListFiltering = false;
            }
            else
            {
                this.SearchSelectControl2.EnableDynamicListFiltering = true;
                this.SearchSelectControl1.ClientControls.Add(this.SearchSelectControl2);
                this.SearchSelectControl2.CallbackControl = this.SearchSelectControlCallback2;
            }

            if (SearchSelect3DataProvider == null)
            {
                // Checked only at render time, so a control without a third-column provider fails
                // when the page renders, not when it is built.
                throw new Exception("SimpleQueryBuilder: You must assign a data provider to SearchSelect3DataProvider property.");
            }

            if (!EnableNotCondition)
            {
                // Items are removed by their localized text, which is the same string
                // GenerateMenuButtonAddRule used as item text, so both must read the same resource
                // keys.
                this.MenuButtonAddRule.RemoveMenuItem(this.rm.GetString("NOT"));
            }
            if (!EnableOrCondition)
            {
                this.MenuButtonAddRule.RemoveMenuItem(this.rm.GetString("OR"));
            }

            // Choosing a menu item calls the client object's addRule with that item. Clicking the
            // button itself calls the global ClientID_addRule function that RenderBeginTag writes.
            this.MenuButtonAddRule.ClientSideOnMenuButtonItemSelect = "function(item){" + this.ClientID + ".addRule(item);}";
            this.MenuButtonAddRule.ClientSideOnMenuButtonClick = this.ClientID + "_addRule";

            if (!string.IsNullOrEmpty(this.ClientSideOnSearchSelectChanged))
            {
                this.ScriptManager.ClientObjects.ModifyClientObject("clientSideOnSearchSelectControlChanged", this.ClientSideOnSearchSelectChanged);
            }

            // The callback's client ID and the two handler names are wrapped in single quotes so
            // the client object receives them as string literals.
            this.ScriptManager.ClientObjects.ModifyClientObject("addRuleCallBackID", "'" + this.AddRuleCallback.ClientObjectId + "'");
            this.ScriptManager.ClientObjects.ModifyClientObject("clientSideOnRuleAdded", "'" + this.ClientSideOnRuleAdded + "'");
            this.ScriptManager.ClientObjects.ModifyClientObject("clientSideOnRuleDeleted", "'" + this.ClientSideOnRuleDeleted + "'");

            this.ScriptManager.ClientObjects.ExecuteScript("#thisObj.resetColorsAndConnectors();");
             

            // rowCount numbers rules from 1 to match the Rule1 IDs of the fixed row. The rule at
            // index 1 becomes row 2, with pickers SSC_Rule2_1 to SSC_Rule2_3.
            int rowCount = 1;
            SearchSelectControl s1, s2, s3;

            foreach (SimpleQueryBuilderRule rule in this._Rules)
            {
                // The first rule reuses the fixed row's pickers and only sets their selected
                // values. The fixed row has no condition cell, so this rule's condition is not
                // displayed.
                if (rowCount == 1)
                {
                    this.SearchSelectControl1.SelectedValue = rule.SearchSelectControl1SelectedItem.Value;
                    this.SearchSelectControl2.SelectedValue = rule.SearchSelectControl2SelectedItem.Value;
                    this.SearchSelectControl3.SelectedValue = rule.SearchSelectControl3SelectedItem.Value;
                }
                else
                {
                    // render the selection row

                    s1 = new SearchSelectControl();
                    // Each picker ID encodes row and column, e.g. SSC_Rule3_2 for the second
                    // picker of row 3.
                    s1.ID = "SSC_Rule" + rowCount.ToString() + "_1";
                    s1.ClientSideOnSelectionChange = this.ClientID + ".searchSelectControlChanged";

                    s2 = new SearchSelectControl();
                    s2.ID = "SSC_Rule" + rowCount.ToString() + "_2";
                    s2.ClientSideOnSelectionChange = this.ClientID + ".searchSelectControlChanged";

                    s3 = new SearchSelectControl();
                    s3.ID = "SSC_Rule" + rowCount.ToString() + "_3";
                    s3.ClientSideOnSelectionChange = this.ClientID + ".searchSelectControlChanged";


                    // These pickers are recreated from _Rules on every request, so view state is
                    // switched off for them.
                    s1.EnableViewState = false;
                    s2.EnableViewState = false;
                    s3.EnableViewState = false;

                    // rowCount is passed as text, and CreateRuleRow parses it back for the row
                    // colour. The condition is the enum name, which LoadRuleFromXml reads as AND,
                    // OR or NOT.
                    this.CreateRuleRow(rowCount.ToString(), s1, s2, s3,
                        ((SimpleQueryBuilderRuleCondition)rule.Condition).ToString(),
                        rule.SearchSelectControl1SelectedItem.Value,
                        rule.SearchSelectControl2SelectedItem.Value,
                        rule.SearchSelectControl3SelectedItem.Value);
                    this.Controls.Add(this.NewRuleCallbackContainerDiv);

                    // Selections are set after CreateRuleRow, which has already copied the items
                    // from the first row's pickers.
                    s1.SelectedValue = rule.SearchSelectControl1SelectedItem.Value;

                    s2.SelectedValue = rule.SearchSelectControl2SelectedItem.Value;

                    // s3.MustMatch was copied from SearchSelectControl3 in CreateRuleRow. A picker
                    // that must match a listed item is restored by value; a free-text picker is
                    // restored by its text.
                    if (s3.MustMatch)
                    {
                        s3.SelectedValue = rule.SearchSelectControl3SelectedItem.Value;
                    }
                    else
                    {
                        s3.SelectedText = rule.SearchSelectControl3SelectedItem.Text;
                    }
                }
                rowCount++;
            }

            base.OnPreRender(e);
        }
        /// <summary>
        /// Writes a script block just before the control's opening tag that defines the global
        /// function the menu button's click handler names. With ClientID "qb" this becomes:
        /// function qb_addRule(stringA, stringB){qb.addRule(stringA, stringB);}
        /// </summary>
        public override void RenderBeginTag(HtmlTextWriter writer)
        {
            writer.WriteLine("<script type='text/javascript'>");
            writer.WriteLine("function " + this.ClientID + "_addRule(stringA, stringB){" + this.ClientID + ".addRule(stringA, stringB);}");
            writer.WriteLine("</script>");
            base.RenderBeginTag(writer);
        }

        /// <summary>
        /// Handles the browser's request for one new row. It parses the parameter, builds three
        /// fresh pickers, lets CreateRuleRow lay out the row in NewRuleCallbackContainerDiv because
        /// IsCallback is true, raises RuleAdded and renders the div into the callback response.
        /// Nothing is added to _Rules here.
        /// </summary>
        private void AddRule_Callback(object sender, ComponentArt.Web.UI.CallBackEventArgs e)
        {
            // The row is built only when the request is not a postback.
            if (!Page.IsPostBack)
            {
                // e.Parameter contains the index of the new rule and its condition, separated by @@@
                string eParams = e.Parameter;
                // Example: "3@@@OR" splits into "3" and "OR", giving IDs SSC_Rule3_1 to
                // SSC_Rule3_3 and an OR row. A parameter without "@@@" has no second part, so
                // indexing escapee[1] throws. A number above 32767 is outside the Int16 range and
                // throws while parsing.
                string[] escapee = Regex.Split(eParams, "@@@");
                string count = escapee[0];
                int iCount = Int16.Parse(count);
                string condition = escapee[1]; // this is a string containing "AND", "OR" or "NOT"

                this.NewRuleSearchSelectControl1 = new SearchSelectControl();
                this.NewRuleSearchSelectControl2 = new SearchSelectControl();
                this.NewRuleSearchSelectControl3 = new SearchSelectControl();

                // IDs follow the same SSC_RuleN_M pattern as rows built in OnPreRender, so a row
                // keeps the same picker IDs after the next postback rebuilds it.
                this.NewRuleSearchSelectControl1.ID = "SSC_Rule" + count + "_1";
                this.NewRuleSearchSelectControl2.ID = "SSC_Rule" + count + "_2";
                this.NewRuleSearchSelectControl3.ID = "SSC_Rule" + count + "_3";

                this.NewRuleSearchSelectControl1.ClientSideOnSelectionChange = this.ClientID + ".searchSelectControlChanged";
                this.NewRuleSearchSelectControl2.ClientSideOnSelectionChange = this.ClientID + ".searchSelectControlChanged";
                this.NewRuleSearchSelectControl3.ClientSideOnSelectionChange = this.ClientID + ".searchSelectControlChanged";

                this.CreateRuleRow(
                    count,
                    this.NewRuleSearchSelectControl1,
                    this.NewRuleSearchSelectControl2,
                    this.NewRuleSearchSelectControl3,
                    condition,
                    "",
                    "",
                    "");

                // RuleNumber equals the parsed count, which is the 1-based row number the browser
                // sent.
                if (RuleAdded != null)
                {
                    SimpleQueryBuilderEventArgs args = new SimpleQueryBuilderEventArgs();
                    args.RuleNumber = iCount;
                    RuleAdded(this, args);
                }

                // a redundant check as this callback isn't really necessary on postback - it has the potential to add the same callback control twice
                if (!Page.IsPostBack)
                {
                    // The div's HTML is written to e.Output, which forms the body of the callback
                    // response.
                    this.Controls.Add(this.NewRuleCallbackContainerDiv);
                    NewRuleCallbackContainerDiv.RenderControl(e.Output);
                }
            }
        }
        /// <summary>
        /// Builds the row for rule number rowCount from the given pickers, copying settings from
        /// the first row's pickers. The row goes into the callback container during an add-rule
        /// callback and to the end of ContainerTable otherwise, so calls outside a callback must
        /// come in rule order.
        /// </summary>
        private void CreateRuleRow(string rowCount, SearchSelectControl s1, SearchSelectControl s2, SearchSelectControl s3, string condition, string selectedItemIndex1, string selectedItemIndex2, string selectedItemIndex3)
        {
            // This local ResourceManager shadows the field; both read the resources of this class.
            ResourceManager rm = new ResourceManager(MethodInfo.GetCurrentMethod().ReflectedType);


            // Each call replaces the container fields, so afterwards only the most recent row's
            // container is reachable through them.
            this.NewRuleCallbackContainerDiv = new HtmlGenericControl("div");

            this.NewRuleCallbackContainerTable = new Table();
            this.NewRuleCallbackContainerTable.CssClass = "SimpleQueryBuilderTable";
            this.NewRuleCallbackContainerTable.ID = "NewRuleCallbackContainerTable";

            // s1 copies the first picker's settings and, with filtering off, gets a copy of each
            // of its current items. Items added to SearchSelectControl1 after this call do not
            // reach this row.
            s1.ShowDropDownArrow = SearchSelectControl1.ShowDropDownArrow;
            s1.ShowBrowseButton = SearchSelectControl1.ShowBrowseButton;
            s1.DefaultText = SearchSelectControl1.DefaultText;
            s1.MustMatch = SearchSelectControl1.MustMatch;
            s1.MaxItemCount = SearchSelectControl1.MaxItemCount;
            s1.Width = SearchSelectControl1.Width;
            s1.EnableDynamicListFiltering = false;
            foreach (SearchSelectItem item in SearchSelectControl1.menuItems)
            {
                s1.Add(item.Text, item.Value);
            }

            s2.ShowDropDownArrow = SearchSelectControl2.ShowDropDownArrow;
            s2.ShowBrowseButton = SearchSelectControl2.ShowBrowseButton;
            s2.DefaultText = SearchSelectControl2.DefaultText;
            s2.MustMatch = SearchSelectControl2.MustMatch;
            s2.MaxItemCount = SearchSelectControl2.MaxItemCount;
            s2.Width = SearchSelectControl2.Width;
            // With no provider, the second picker gets fixed copies of SearchSelectControl2's
            // items. With a provider, it filters through the shared callback and is linked to s1
            // the same way the fixed row's pickers are.
            if (this.SearchSelect2DataProvider == null)
            {
                s2.EnableDynamicListFiltering = false;
                foreach (SearchSelectItem item in SearchSelectControl2.menuItems)
                {
                    s2.Add(item.Text, item.Value);
                }
            }
            else
            {
                s2.EnableDynamicListFiltering = true;
                s2.CallbackControl = SearchSelectControlCallback2;
                s2.DataProvider = this.SearchSelect2DataProvider;
                s1.ClientControls.Add(s2);
            }

            // The third picker always filters through the shared SearchSelectControlCallback3 and
            // joins s1's ClientControls.
            s3.ShowDropDownArrow = this.SearchSelectControl3.ShowDropDownArrow;
            s3.ShowBrowseButton = this.SearchSelectControl3.ShowBrowseButton;
            s3.DefaultText = this.SearchSelectControl3.DefaultText;
            s3.MustMatch = this.SearchSelectControl3.MustMatch;
            s3.MaxItemCount = this.SearchSelectControl3.MaxItemCount;
            s3.CallbackControl = this.SearchSelectControlCallback3;
            s3.Width = this.SearchSelectControl3.Width;
            s3.EnableDynamicListFiltering = true;
            s1.ClientControls.Add(s3);

            
            
            #region create the rule table

            TableRow NewTableRow = new TableRow();
            NewTableRow.ID = "Rule" + rowCount + "Row";
            NewTableRow.VerticalAlign = VerticalAlign.Middle;
             

             
            // Even row numbers get alternatingRow: rows 2 and 4 alternate, rows 3 and 5 are
            // normal. rowCount must parse as an int or this line throws.
            NewTableRow.CssClass = int.Parse(rowCount) % 2 == 0 ? "alternatingRow" : "normalRow";

            #region LeftCell
            TableCell NewTableLeftCell = new TableCell();
            NewTableLeftCell.ID = "Rule" + rowCount + "LeftCell";
            NewTableLeftCell.CssClass = "SimpleQueryBuilderCell";


            // OR and NOT rows show the condition word and the Where text in the left cell. AND, an
            // empty value or any other value gets a connector image there instead, and the AND
            // word goes into the select table.
            if (condition == "OR" || condition == "NOT") // condition can be "", "AND", "OR", or "NOT"
            {
                #region Create LeftCount
                Table Rule1LeftCellTable = new Table();
                Rule1LeftCellTable.ID = "Rule" + rowCount + "LeftCellTable";
                Rule1LeftCellTable.CssClass = "SimpleQueryBuilderTable";
                Rule1LeftCellTable.Style.Add("Width", "1px"); 


                TableRow Rule1LeftCellTableRow = new TableRow();
                Rule1LeftCellTableRow.ID = "Rule" + rowCount + "LeftCellTableRow";

                TableCell Rule1ConditionCell = new TableCell();
                Rule1ConditionCell.ID = "Rule" + rowCount + "ConditionCell";
                Rule1ConditionCell.CssClass = "SimpleQueryBuilderCell";
                HtmlGenericControl Rule1ConditionText = new HtmlGenericControl("strong");
                // The condition string doubles as a resource key, so OR and NOT must exist in the
                // resources.
                Rule1ConditionText.InnerHtml = rm.GetString(condition);
                Rule1ConditionCell.Controls.Add(Rule1ConditionText);

                TableCell Rule1WhereCell = new TableCell();
                Rule1WhereCell.ID = "Rule" + rowCount + "WhereCell";
                Rule1WhereCell.CssClass = "SimpleQueryBuilderCell";
                Brareza.WebControls.Secure.LabelControl Rule1WhereTextControl = new Brareza.WebControls.Secure.LabelControl();
                Rule1WhereTextControl.Text = ((this.RuleText == null || this.RuleText.Trim().Length == 0) ? rm.GetString("Where") : this.RuleText.Trim());
                Rule1WhereTextControl.Style.Add(HtmlTextWriterStyle.PaddingRight, "5px");
                Rule1WhereCell.Controls.Add(Rule1WhereTextControl);

                // create the left cell table
                Rule1LeftCellTableRow.Cells.Add(Rule1ConditionCell);
                Rule1LeftCellTableRow.Cells.Add(Rule1WhereCell);
                Rule1LeftCellTable.Rows.Add(Rule1LeftCellTableRow);

                NewTableLeftCell.Controls.Add(Rule1LeftCellTable);
                #endregion
            }
            else
            {
                // for AND rows, just put a true connector gif in LeftCell
                Image Rule1ConnectorImage = new Image();
                Rule1ConnectorImage.ImageUrl = ResourceDealer.GetResourceLink("connectorEnd.gif", "SimpleQueryBuilderControl");
                Rule1ConnectorImage.ID = "Rule" + rowCount + "ConnectorImage";
                NewTableLeftCell.Controls.Add(Rule1ConnectorImage);
            }

            NewTableRow.Cells.Add(NewTableLeftCell);

            #endregion

            #region Select1And2Cell
            TableCell NewTableSelectCell = new TableCell();
            NewTableSelectCell.CssClass = "SimpleQueryBuilderCell";
            NewTableSelectCell.ID = "Rule" + rowCount + "SelectCell";

            Table NewTableSelectTable = new Table();
            NewTableSelectTable.ID = "Rule" + rowCount + "SelectTable";
            NewTableSelectTable.CssClass = "SimpleQueryBuilderTable";
            NewTableSelectTable.Style.Add("Width", "1px"); 
            NewTableSelectTable.CellPadding = 0;
            NewTableSelectTable.CellSpacing = 0;

            TableRow NewTableSelectTableRow = new TableRow();
            NewTableSelectTableRow.ID = "Rule" + rowCount + "SelectTableRow";


            // Mirrors the test above, so exactly one of the two places shows the row's condition.
            if (condition != "OR" && condition != "NOT")
            {
                TableCell NewTableAndCell = new TableCell();
                NewTableAndCell.ID = "Rule" + rowCount + "AndCell";
                NewTableAndCell.CssClass = "SimpleQueryBuilderCell";
                HtmlGenericControl Rule1AndCondition = new HtmlGenericControl("strong");
                Rule1AndCondition.InnerHtml = rm.GetString("AND") + " ";
                NewTableAndCell.Controls.Add(Rule1AndCondition);

                Brareza.WebControls.Secure.LabelControl Rule1WhereText = new Brareza.WebControls.Secure.LabelControl();
                Rule1WhereText.Text = ((this.RuleText == null || this.RuleText.Trim().Length == 0) ? rm.GetString("Where") : this.RuleText.Trim());
                Rule1WhereText.Style.Add(HtmlTextWriterStyle.PaddingRight, "5px");
                NewTableAndCell.Controls.Add(Rule1WhereText);

                NewTableSelectTableRow.Cells.Add(NewTableAndCell);
            }

            TableCell NewTableSelect1Cell = new TableCell();
            NewTableSelect1Cell.ID = "Rule" + rowCount + "Select1Cell";
            NewTableSelect1Cell.CssClass = "SimpleQueryBuilderCell";
            NewTableSelect1Cell.Controls.Add(s1);

            TableCell NewTableSelect2Cell = new TableCell();
            NewTableSelect2Cell.ID = "Rule" + rowCount + "Select2Cell";
            NewTableSelect2Cell.CssClass = "SimpleQueryBuilderCell";
            NewTableSelect2Cell.Controls.Add(s2);

            TableCell NewTableSelect3Cell = new TableCell();
            NewTableSelect3Cell.ID = "Rule" + rowCount + "Select3Cell";
            NewTableSelect3Cell.CssClass = "SimpleQueryBuilderCell";
            NewTableSelect3Cell.Controls.Add(s3);

            NewTableSelectTableRow.Cells.Add(NewTableSelect1Cell);
            NewTableSelectTableRow.Cells.Add(NewTableSelect2Cell);
            NewTableSelectTableRow.Cells.Add(NewTableSelect3Cell);

            NewTableSelectTable.Rows.Add(NewTableSelectTableRow);

            NewTableSelectCell.Controls.Add(NewTableSelectTable);

            NewTableRow.Cells.Add(NewTableSelectCell);
            #endregion
            #region Create FillerCell
            // creating a filler cell to accomodate messed up controls widths and get the RuleControlsCell to be up on the right side without collapsing into SelectField3Cell
            TableCell NewTableFillerCell = new TableCell();
            NewTableFillerCell.ID = "Rule" + rowCount + "FillerCell";
            NewTableFillerCell.Width = new Unit("100%");
            NewTableRow.Cells.Add(NewTableFillerCell);
            #endregion
            #region ControlsCell
            TableCell NewTableControlsCell = new TableCell();
            NewTableControlsCell.ID = "Rule" + rowCount + "ControlsCell";
            NewTableControlsCell.CssClass = "SimpleQueryBuilderCell";
            NewTableControlsCell.HorizontalAlign = HorizontalAlign.Right;

            // Keeps the row's raw condition string in the rendered HTML under the ID
            // RuleNRowCondition.
            HtmlInputHidden inHidCondition = new HtmlInputHidden();
            inHidCondition.ID = "Rule" + rowCount + "RowCondition";
            inHidCondition.Value = condition;
            NewTableControlsCell.Controls.Add(inHidCondition);

            Table NewTableControlsCellTable = new Table();
            NewTableControlsCellTable.ID = "Rule" + rowCount + "RowControlsLayoutTable";
            NewTableControlsCellTable.CssClass = "SimpleQueryBuilderTable";
            NewTableControlsCellTable.Style.Add("Width", "1px");
            NewTableControlsCellTable.CellPadding = 0;
            NewTableControlsCellTable.CellSpacing = 0;

            TableRow NewTableControlsCellTableRow = new TableRow();
            NewTableControlsCellTableRow.ID = "Rule" + rowCount + "RowControlsLayoutTableRow";

            TableCell NewRuleControlsCell_Arrows = new TableCell();
            NewRuleControlsCell_Arrows.ID = "Rule" + rowCount + "RowControlsArrowsCell";
            NewRuleControlsCell_Arrows.CssClass = "SimpleQueryBuilderCell";
            Image UpButtonImage = new Image();
            UpButtonImage.ID = "Rule" + rowCount + "UpButtonImage";
            UpButtonImage.ImageUrl = ResourceDealer.GetResourceLink("uparrow.gif", "SimpleQueryBuilderControl");
            // The row number is written into the handler as a literal, e.g. qb.moveRule('up',3);
            // for row 3.
            UpButtonImage.Attributes.Add("onClick", this.ClientID + ".moveRule('up'," + rowCount + ");");
            UpButtonImage.Style.Add(HtmlTextWriterStyle.Display, "block");
            UpButtonImage.Style.Add(HtmlTextWriterStyle.Cursor, "pointer");
            UpButtonImage.Attributes.Add("tabIndex", "0");
            // Enter (13) and Space (32) trigger the same move as a click, and tabIndex 0 lets the
            // keyboard reach the image. The doubled braces are escapes for string.Format.
            UpButtonImage.Attributes.Add("onkeypress", string.Format("if(getKeyCode(event) == 13 || getKeyCode(event) == 32){{ {0}.moveRule('up', {1}); }}", this.ClientID, rowCount));
            NewRuleControlsCell_Arrows.Controls.Add(UpButtonImage);

            Image DownButtonImage = new Image();
            DownButtonImage.ID = "Rule" + rowCount + "DownButtonImage";
            DownButtonImage.ImageUrl = ResourceDealer.GetResourceLink("downarrow.gif", "SimpleQueryBuilderControl");
            DownButtonImage.Attributes.Add("onClick", this.ClientID + ".moveRule('down'," + rowCount + ");");
            DownButtonImage.Style.Add(HtmlTextWriterStyle.Display, "block");
            DownButtonImage.Style.Add(HtmlTextWriterStyle.Cursor, "pointer");
            DownButtonImage.Attributes.Add("tabIndex", "0");
            DownButtonImage.Attributes.Add("onkeypress", string.Format("if(getKeyCode(event) == 13 || getKeyCode(event) == 32){{ {0}.moveRule('down', {1}); }}", this.ClientID, rowCount));
            NewRuleControlsCell_Arrows.Controls.Add(DownButtonImage);
            NewTableControlsCellTableRow.Cells.Add(NewRuleControlsCell_Arrows);

            TableCell NewRuleControlsCell_Delete = new TableCell();
            NewRuleControlsCell_Delete.ID = "Rule" + rowCount + "RowControlsDeleteCell";
            NewRuleControlsCell_Delete.CssClass = "SimpleQueryBuilderCell";
            Image DeleteButtonImage = new Image();
            DeleteButtonImage.ImageUrl = ResourceDealer.GetResourceLink("delete.gif", "SimpleQueryBuilderControl");
            // Delete passes the same 1-based row number as the move buttons.
            DeleteButtonImage.Attributes.Add("onClick", this.ClientID + ".removeRule(" + rowCount + ");");
            DeleteButtonImage.Attributes.Add("onkeypress", "if (getKeyCode(event) == 13 || getKeyCode(event) == 32) " + this.ClientID + ".removeRule(" + rowCount + ");");
            DeleteButtonImage.Attributes.Add("tabindex", "0");
            DeleteButtonImage.Style.Add(HtmlTextWriterStyle.Cursor, "pointer");
            NewRuleControlsCell_Delete.Controls.Add(DeleteButtonImage);
            NewTableControlsCellTableRow.Cells.Add(NewRuleControlsCell_Delete);

            NewTableControlsCellTable.Rows.Add(NewTableControlsCellTableRow);

            NewTableControlsCell.Controls.Add(NewTableControlsCellTable);

            NewTableRow.Cells.Add(NewTableControlsCell);
            #endregion

            // During an add-rule callback the row goes into its own table in
            // NewRuleCallbackContainerDiv, followed by a script that calls addRuleComplete with
            // the row number. Otherwise it is appended to ContainerTable after the rows already
            // there.
            if (this.AddRuleCallback.IsCallback)
            {
                this.NewRuleCallbackContainerTable.Rows.Add(NewTableRow);
                this.NewRuleCallbackContainerDiv.Controls.Add(this.NewRuleCallbackContainerTable);

                // javascript to return to the newly rendered row, AS SEEN IN THE CALLBACK's EventArgs's Output.Write()
                Label callBackCompleteScript = new Label();
                // The row number is inlined as a script argument, e.g. qb.addRuleComplete(3); for
                // row 3.
                callBackCompleteScript.Text = "<script type=\"text/javascript\">" + this.ClientID + ".addRuleComplete(" + rowCount + ");</script>";
                this.NewRuleCallbackContainerDiv.Controls.Add(callBackCompleteScript);
            }
            else
            {
                // belongs to HTML page if this is an original page load
                this.ContainerTable.Rows.Add(NewTableRow);
            }
            #endregion

        }

        /// <summary>
        /// Serializes one rule as
        /// &lt;rule&gt;&lt;condition&gt;OR&lt;/condition&gt;&lt;values&gt;&lt;selected1 text=".."
        /// value=".."/&gt;, then selected2 and selected3, closed by &lt;/values&gt;&lt;/rule&gt;.
        /// The element belongs to a document created per call, so callers use its OuterXml. An
        /// index outside 0 to Count-1 throws IndexOutOfRangeException.
        /// </summary>
        private XmlElement GenerateRuleXml(int ruleIndex)
        {
            if (ruleIndex < 0 || ruleIndex >= this._Rules.Count)
            {
                throw new IndexOutOfRangeException("Rule index is invalid");
            }

            XmlDocument xmlDoc = new XmlDocument();
            SimpleQueryBuilderRule rule = this._Rules[ruleIndex];

            XmlElement xmlRule = xmlDoc.CreateElement("rule");
            XmlElement xmlCond = xmlDoc.CreateElement("condition");
            // The enum name is written, and LoadRuleFromXml maps it back; any text other than AND,
            // OR or NOT reads back as AND.
            xmlCond.InnerText = ((SimpleQueryBuilderRuleCondition)rule.Condition).ToString();
            xmlRule.AppendChild(xmlCond);

            XmlElement xmlValues = xmlDoc.CreateElement("values");
            XmlElement xmlValue1 = xmlDoc.CreateElement("selected1");
            // SetAttribute stores the raw text, and OuterXml escapes quotes, ampersands and angle
            // brackets, so these values parse back unchanged in LoadRuleFromXml.
            xmlValue1.SetAttribute("text", rule.SearchSelectControl1SelectedItem.Text);
            xmlValue1.SetAttribute("value", rule.SearchSelectControl1SelectedItem.Value);
            XmlElement xmlValue2 = xmlDoc.CreateElement("selected2");
            xmlValue2.SetAttribute("text", rule.SearchSelectControl2SelectedItem.Text);
            xmlValue2.SetAttribute("value", rule.SearchSelectControl2SelectedItem.Value);
            XmlElement xmlValue3 = xmlDoc.CreateElement("selected3");
            xmlValue3.SetAttribute("text", rule.SearchSelectControl3SelectedItem.Text);
            xmlValue3.SetAttribute("value", rule.SearchSelectControl3SelectedItem.Value);
            xmlValues.AppendChild(xmlValue1);
            xmlValues.AppendChild(xmlValue2);
            xmlValues.AppendChild(xmlValue3);
            xmlRule.AppendChild(xmlValues);

            xmlDoc.AppendChild(xmlRule);
            // The rule element is the document's only child, so FirstChild is that element.
            return (XmlElement)xmlDoc.FirstChild;
        }
        /// <summary>
        /// Puts each rule's OuterXml inside a &lt;rules&gt; root, one per line, and parses the
        /// result so the returned document holds every rule in list order. With no rules it is just
        /// an empty rules element with line breaks.
        /// </summary>
        private XmlDocument GenerateXml()
        {
            StringBuilder xmlString = new StringBuilder();
            xmlString.AppendLine("<rules>");
            for (int i = 0; i < this._Rules.Count; i++)
                xmlString.AppendLine(this.GenerateRuleXml(i).OuterXml);
            xmlString.AppendLine("</rules>");
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xmlString.ToString());
            return xmlDoc;
        }
        /// <summary>
        /// Reads the condition and values children and skips any other elements. A missing child
        /// leaves that part of the new rule as the constructor set it. A selectedN element without
        /// a text or value attribute throws NullReferenceException, since Attributes[...] returns
        /// null for a missing name.
        /// </summary>
        private SimpleQueryBuilderRule LoadRuleFromXml(XmlNode ruleNode)
        {
            SimpleQueryBuilderRule rule = new SimpleQueryBuilderRule();
            foreach (XmlNode node in ruleNode.ChildNodes)
            {
                switch (node.Name)
                {
                    case "condition":
                        switch (node.InnerText)
                        {
                            case "AND":
                                rule.Condition = SimpleQueryBuilderRuleCondition.AND;
                                break;
                            case "OR":
                                rule.Condition = SimpleQueryBuilderRuleCondition.OR;
                                break;
                            case "NOT":
                                rule.Condition = SimpleQueryBuilderRuleCondition.NOT;
                                break;
                            // Any other condition text, including empty, becomes AND.
                            default:
                                rule.Condition = SimpleQueryBuilderRuleCondition.AND;
                                break;
                        }
                        break;
                    case "values":
                        foreach (XmlNode valueNode in node.ChildNodes)
                        {
                            switch (valueNode.Name)
                            {
                                case "selected1":
                                    rule.SearchSelectControl1SelectedItem.Text = valueNode.Attributes["text"].Value;
                                    rule.SearchSelectControl1SelectedItem.Value = valueNode.Attributes["value"].Value;
                                    break;
                                case "selected2":
                                    rule.SearchSelectControl2SelectedItem.Text = valueNode.Attributes["text"].Value;
                                    rule.SearchSelectControl2SelectedItem.Value = valueNode.Attributes["value"].Value;
                                    break;
                                case "selected3":
                                    rule.SearchSelectControl3SelectedItem.Text = valueNode.Attributes["text"].Value;
                                    rule.SearchSelectControl3SelectedItem.Value = valueNode.Attributes["value"].Value;
                                    break;
                            }
                        }
                        break;
                }
            }

            return rule;
        }
        /// <summary>
        /// Parses the posted XML and replaces _Rules with one rule per rule element, in document
        /// order, wherever it sits, since GetElementsByTagName searches the whole tree. Parsing
        /// comes before Clear, so malformed XML throws and leaves the old list in place.
        /// </summary>
        private void LoadFromXml(string xml)
        {
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, external DTDs and entities named in the posted text are not
            // fetched.
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(xml);
            XmlNodeList ruleNodes = xmlDoc.GetElementsByTagName("rule");
            this._Rules.Clear();
            foreach (XmlNode ruleNode in ruleNodes)
            {
                SimpleQueryBuilderRule rule = this.LoadRuleFromXml(ruleNode);
                this._Rules.Add(rule);
            }
        }

        public int GetRuleCount()
        {
            return this._Rules.Count;
        }
        /// <summary>
        /// Returns null instead of throwing when the index is outside 0 to Count-1.
        /// </summary>
        public SimpleQueryBuilderRule GetRule(int ruleIndex)
        {
            if (ruleIndex < 0 || ruleIndex >= this._Rules.Count)
                return null;
            return this._Rules[ruleIndex];
        }
        /// <summary>
        /// A null rule is ignored. The added rule gets a row the next time OnPreRender runs.
        /// </summary>
        public void AddRule(SimpleQueryBuilderRule newRule)
        {
            if (newRule != null)
                this._Rules.Add(newRule);
        }
        /// <summary>
        /// Null is ignored. index must lie between 0 and Count inclusive, or List.Insert throws
        /// ArgumentOutOfRangeException; index 0 makes the new rule the fixed first row.
        /// </summary>
        public void InsertRule(SimpleQueryBuilderRule newRule, int index)
        {
            if (newRule != null)
                this._Rules.Insert(index, newRule);
        }
        /// <summary>
        /// ruleNumber is a zero-based list index, not the 1-based row number used in IDs and
        /// RuleAdded. Values outside the list throw ArgumentOutOfRangeException.
        /// </summary>
        public void DeleteRule(int ruleNumber)
        {
            this._Rules.RemoveAt(ruleNumber);
        }


        /// <summary>
        /// Creates the add-rule menu with three items whose values are AND, OR and NOT, the same
        /// strings CreateRuleRow and LoadRuleFromXml compare conditions against. The item texts are
        /// localized, and OnPreRender uses those texts to remove OR or NOT.
        /// </summary>
        protected Control GenerateMenuButtonAddRule()
        {
            ResourceManager rm = new ResourceManager(MethodInfo.GetCurrentMethod().ReflectedType);
            this.MenuButtonAddRule = new MenuButtonControl();
            this.MenuButtonAddRule.ID = "AddRuleMenu";
            this.MenuButtonAddRule.Text = rm.GetString("AddRule");
            this.MenuButtonAddRule.AddMenuItem(rm.GetString("AND"), "AND");
            this.MenuButtonAddRule.AddMenuItem(rm.GetString("OR"), "OR");
            this.MenuButtonAddRule.AddMenuItem(rm.GetString("NOT"), "NOT");
            this.MenuButtonAddRule.Style.Add(HtmlTextWriterStyle.Margin, "2px");
            this.MenuButtonAddRule.IconUrl = ResourceDealer.GetResourceLink("Add.gif", "MenuButtonControl");
            return this.MenuButtonAddRule;
        }
    }
}
