/*
 * Builds a row made of a label, a searchable token list, an insert icon and an edit icon, tied to
 * a separate text area given through TextArea. Setting TextArea hooks caret-tracking calls onto
 * the text area's client events, and OnPreRender wires the icons' click handlers and registers a
 * startup script whose functions carry this control's ClientID as a prefix. In the browser,
 * choosing a token stores it wrapped in percent signs, and the insert icon places it at the saved
 * caret or appends it to the text area's value. Insertion and the token view dialog work only
 * while the script's active flag is true, which is the control's Enabled state after the privilege
 * and request checks.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Brareza.WebControls;
using Brareza.NS.Security;
using Brareza.NS.Security.Constructs;
using Brareza.DotNetLib.UI.Web;

namespace Brareza.TaskManagement.UI.Controls
{
    /// <summary>
    /// Binds a control that inserts TaskManagement tokens into the bound text ares
    /// </summary>
    public class TextAreaTokenInjector : CompositeControl
    {
        /// <summary>
        /// Scans the current user's effective privileges and returns true on the first whose
        /// identifier equals the GUID held in RetargetPermissionGuid; false when none match.
        /// </summary>
        public static bool HasPermission
        {
            get
            {
                bool hasPermission = false;
                Guid RetargetPermissionGuid = new Guid("a5c464a3-d8e5-4601-bed4-71133e0e1155");                
                foreach(Privilege privilege in SecurityTrusteeManager.GetEffectivePrivileges())
                {
                    if(privilege.Identifier == RetargetPermissionGuid)
                    {
                        hasPermission = true;
                        break;
                    }
                }
                return hasPermission;
            }
        }
        protected SearchSelectControl m_tokens = new SearchSelectControl();
        protected Label m_controlText = new Label();
        protected HtmlGenericControl m_addText = new HtmlGenericControl("div");
        protected HtmlGenericControl m_editText = new HtmlGenericControl("div");

        private string _pageDirtyFunction = "m_basePageDirtyCtrl.setDirty()";
        private WebControl _textArea = null;
        private HtmlGenericControl _containerDiv = new HtmlGenericControl("div");
        private bool _showEdit = true;
        private string _addImage = "/Brareza/TaskManagement/images/icn20Add.gif";
        private string _editImage = "/Brareza/TaskManagement/images/icn20Edit.gif";

        public string ClientSidePageDirtyFunction
        {
            set { _pageDirtyFunction = value; }
            get { return _pageDirtyFunction; }
        }

        /// <summary>
        /// TextArea must be set before the control renders, since OnPreRender reads its ClientID;
        /// setting it appends the caret-storing call at once.
        /// </summary>
        public WebControl TextArea
        {
            get { return _textArea; }
            set
            {
                _textArea = value;
                PrepareTextArea();
            } 
        }

        public bool ShowEdit
        {
            get { return _showEdit; }
            set { _showEdit = value; }
        }

        /// <summary>
        /// Style is redirected to the inner container div, so style entries land on that div rather
        /// than on the outer control.
        /// </summary>
        public new CssStyleCollection Style
        {
            get { return _containerDiv.Style; }
        }

        public override bool Enabled
        {
            get
            {
                return base.Enabled;
            }
            // Turning the control off switches to the disabled icon paths; those paths are read
            // only when CreateChildControls builds the icon markup.
            set
            {
                base.Enabled = value;
                if(!value)
                {
                    _addImage = "/Brareza/TaskManagement/images/icn20Add-disabled.gif";
                    _editImage = "/Brareza/TaskManagement/images/icn20Edit-disabled.gif";
                }
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            // The token list gets its data provider on each load, and on a postback its default
            // text is set again.
            m_tokens.DataProvider = new TokenSearchSelectProvider();
            if (Page.IsPostBack)
                m_tokens.DefaultText = Resources.GetString("selectToken");

            base.OnLoad(e);
        }

		protected override void CreateChildControls()
		{
			base.CreateChildControls ();

            // Adding width a second time replaces the first entry, so the container ends up 400px
            // wide.
            Style.Add("width", "100%");
            Style.Add("padding-right", "5px");
            Style.Add("width", "400px");

            // A table with four cells in row 0 holds, from left to right, the label, the token
            // list, the insert icon and the edit icon.
            Table tbl = TableHelper.Create("tblTokenInjector", 4, 1, _containerDiv.Controls);
            tbl.Rows[0].Cells[0].Style.Add("vertical-align", "middle");
            tbl.CellSpacing = 0;
            tbl.CellPadding = 0;

            m_tokens.ID = "m_tokenSearchSelectControl";
            m_addText.ID = "m_tokenAddText";
            m_editText.ID = "m_tokenEditText";
            m_controlText.ID = "m_tokenInjectorText";

            // Delayed population and MustMatch set to false let the list load its items later and
            // accept text that is not one of them.
            m_tokens.EnableDelayedListPopulation = true;
            m_tokens.MustMatch= false;
            m_tokens.DefaultText = Resources.GetString("selectToken");
            m_tokens.Width = Unit.Pixel(350);
            // nobr keeps the label on one line next to the list.
            m_controlText.Text = String.Format("<nobr>{0}&nbsp;</nobr>", Resources.GetString("insertToken"));
            m_controlText.CssClass = "BrarezaTMLabel";
            m_addText.Controls.Add(new LiteralControl(String.Format("&nbsp;<img style='vertical-align:middle' src='{0}' title='{1}'>", _addImage, Resources.GetString("insert"))));
            m_addText.Style.Add("cursor", "pointer");
            m_addText.Attributes.Add("class", "BrarezaTMLabel");
            m_editText.Controls.Add(new LiteralControl(String.Format("&nbsp;<img style='vertical-align:middle' src='{0}' title='{1}'>", _editImage, Resources.GetString("editToken"))));
            m_editText.Attributes.Add("class", "BrarezaTMLabel");
            m_editText.Style.Add("cursor", "pointer");

            tbl.Rows[0].Cells[0].Controls.Add(m_controlText);
            tbl.Rows[0].Cells[1].Controls.Add(m_tokens);
            tbl.Rows[0].Cells[2].Controls.Add(m_addText);
            tbl.Rows[0].Cells[3].Controls.Add(m_editText);

            Controls.Add(_containerDiv);
		}

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            
            if (!Enabled)
            {
                // Marks both icon containers disabled in the rendered markup when the control is
                // off.
                m_addText.Attributes.Add("disabled", "disabled");
                m_editText.Attributes.Add("disabled", "disabled");
            }

            // Points the list's selection handler at the script function of the same name defined
            // in WriteScripts.
            m_tokens.ClientSideOnSelectionChange = String.Format("{0}_tokenSearchOnChange", ClientID);
            // The insert handler receives the bound text area element by its ClientID.
            m_addText.Attributes.Add("onclick", String.Format("{0}_insertToken(document.getElementById('{1}'))", ClientID, _textArea.ClientID));
            // The edit icon is hidden with display:none when ShowEdit is false, and gets no click
            // handler.
            if( _showEdit)
            {
                m_editText.Style.Add("display", "block"); 
                m_editText.Attributes.Add("onclick", String.Format("{0}_viewToken()", ClientID));
            }
            else
            {
                m_editText.Style.Add("display", "none");
            }
            // This check runs before WriteScripts reads Enabled, so a user without the privilege,
            // or a request with a History or TaskViewReadOnly parameter, gets an inactive script
            // in which insert and view do nothing.
            if(!HasPermission ||
                Page.Request["History"] != null ||
                Page.Request["TaskViewReadOnly"] != null)
            {
                Enabled = false;
            }
            WriteScripts();
        }

        /// <summary>
        /// Each of the four events keeps any existing handler and has the caret-storing call
        /// appended after it, so the text area's own scripts still run.
        /// </summary>
        private void PrepareTextArea()
        {
            string clientMethodCall = String.Format("{0}_storeCaret(this);", ClientID);

            if (_textArea.Attributes["onselect"] == null)
                _textArea.Attributes.Add("onselect", clientMethodCall);
            else
                _textArea.Attributes["onselect"] = _textArea.Attributes["onselect"] + clientMethodCall;

            if (_textArea.Attributes["onclick"] == null)
                _textArea.Attributes.Add("onclick", clientMethodCall);
            else
                _textArea.Attributes["onclick"] = _textArea.Attributes["onclick"] + clientMethodCall;

            if (_textArea.Attributes["onkeyup"] == null)
                _textArea.Attributes.Add("onkeyup", clientMethodCall);
            else
                _textArea.Attributes["onkeyup"] = _textArea.Attributes["onkeyup"] + clientMethodCall;

            if (_textArea.Attributes["onchange"] == null)
                _textArea.Attributes.Add("onchange", clientMethodCall);
            else
                _textArea.Attributes["onchange"] = _textArea.Attributes["onchange"] + clientMethodCall;
        }
        
        private void WriteScripts()
        {
            // Placeholders: 0 is the ClientID prefix for every function and variable, 1 is Enabled
            // as the lowercase JavaScript literal true or false, 2 is the page-dirty call run
            // before a token is inserted, and 3 is the token list's ClientID used to restart its
            // search after the token dialog closes. Doubled braces are String.Format escapes for
            // literal braces. Insertion uses the saved caret range where createTextRange exists
            // and otherwise appends the token to the end of the text.
            string clientScript = 
                String.Format(@"
                <script language='javascript'>

		            var {0}_selectedToken = null;
                    var {0}_active = {1};

		            function {0}_storeCaret(text) 
                    {{
                        if (text.createTextRange) 
                        {{
                            text.caretPos = document.selection.createRange().duplicate();
                        }}
                    }}

                    function {0}_tokenSearchOnChange( value )
			        {{
                        if (value.firstChild != null && value.firstChild.firstChild != null) {{
			                var selected = value.firstChild.firstChild.getAttribute('value');
                            {0}_selectedToken = '%' + selected + '%';
                        }}
			        }}

                    function viewTokenClosed()
                    {{
                        {3}.startSearch()
                    }}

					function {0}_viewToken()
                    {{
                        if({0}_active)
                        {{
							top.windowManager.openDialog('/Brareza/TaskManagement/TokenView.aspx?DialogMode=true', '', '800x500', viewTokenClosed );
                        }}
                    }}

                    function {0}_insertToken(ctrl) 
                    {{
                        if({0}_active && {0}_selectedToken != null)
                        {{
                            {2}
                            if (ctrl.createTextRange && ctrl.caretPos) 
                            {{
                                var caretPos = ctrl.caretPos;
                                caretPos.text = {0}_selectedToken;
                                //ctrl.focus();
                            }}
                            else 
                            {{
                                ctrl.value += {0}_selectedToken;
                                //ctrl.focus();
                            }}
                        }}
                    }}
				</script>", ClientID, Enabled.ToString().ToLower(), ClientSidePageDirtyFunction, m_tokens.ClientID);

            // The script key includes the ClientID, so each instance registers its script once per
            // page.
            Page.ClientScript.RegisterStartupScript(typeof(string), String.Format("{0}_tokenInjector", ClientID), clientScript);
        }
    }
}
