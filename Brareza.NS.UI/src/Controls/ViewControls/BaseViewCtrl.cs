/*
 * Base class for report view controls on Web Forms pages. It supplies a shared set of toolbar
 * buttons (refresh, copy, find, find again, grid right-click), two hidden inputs that carry a find
 * request, and postback handling for the "Search" and "RefreshButton" arguments. The host calls
 * OnAddButtonsToToolBar to create the buttons, a subclass enables those its view supports, and
 * OnPreRender shows them and, when a DataSource is set, registers the client find script. That
 * script posts back "Search", which RaisePostBackEvent routes through ReportSearch to the
 * overridable FindAndSelect; "RefreshButton" raises RefreshButtonClick. The button fields stay
 * null until OnAddButtonsToToolBar runs, so the helpers that touch them check for null first.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data;
using System.Resources;
using Brareza.Common;
using Brareza.NS.ContextManagement;
using Brareza.NS.Exceptions;
using Brareza.NS.Logging;
using Brareza.NS.Security;
using Brareza.NS.StandardItems.Query;
using Brareza.WebControls;
using Brareza.NS.Presentation;
using Brareza.NS;
using Brareza.NS.Utilities;
using Brareza.NS.UI.Controls;
using ResourceManager = System.Resources.ResourceManager;

namespace Brareza.NS.UI.Controls.ViewControls
{
    [Guid("2990afd1-51a6-481d-b79d-ecc14a18d9ce")]
    public abstract class BaseViewCtrl : PageCacheControl, IViewControl, INamingContainer, IPostBackEventHandler
    {
        /// <summary>
        /// Subclasses supply the storage for data source, view and index; PivotViewCtrl, for
        /// instance, casts assigned values to its own concrete types.
        /// </summary>
        public abstract IReport DataSource{get;set;}
        public abstract IView View{get;set;}
        public abstract int index{get;set;}
        /// <summary>
        /// Called by ViewButton only, on first access after the control is on a page; the result is
        /// cached in m_ToolBarButton.
        /// </summary>
        protected abstract ToolBarButton CreateToolBarButton();
        private ToolBarButton m_ToolBarButton;
        protected ToolBarButton m_copyButton;
        protected ToolBarButton m_findButton;
        protected GridToolBarButton m_gridRightClickButton;

        protected ToolBarButton m_refreshButton;
        protected ToolBarButton m_findAgainButton;

        /// <summary>
        /// Created in CreateChildControls; the client find script writes the searched text and a
        /// regex flag into these before posting back "Search".
        /// </summary>
        protected HtmlInputHidden searchString;
        protected HtmlInputHidden isRegExInput;

        private string m_reportID;

        protected ResourceManager resourceManager = BrarezaResourceManager.GetResourceManager();

        public ToolBarButton CopyButton
        {
            get { return m_copyButton; }
        }
        public ToolBarButton FindButton
        {
            get { return m_findButton; }
        }

        public ToolBarButton FindAgainButton
        {
            get { return m_findAgainButton; }
        }

        public GridToolBarButton RightClickButton
        {
            get { return m_gridRightClickButton; }
        }

        public ToolBarButton RefreshButton
        {
            get { return m_refreshButton; }
        }

        /// <summary>
        /// Raised by the "RefreshButton" postback; OnPreRender shows and enables the refresh button
        /// only when at least one handler is attached.
        /// </summary>
        public event EventHandler RefreshButtonClick;

        public virtual Guid BaseGuid
        {
            get { return m_baseGuid; }
            set { m_baseGuid = value; }
        }

        /// <summary>
        /// Builds a new collection on each call with BaseGuid first, then the fallback GUID, which
        /// is added only when it differs so it never appears twice. With the default BaseGuid the
        /// collection holds one entry; any other value gives two.
        /// </summary>
        public virtual GuidCollection BaseGuids
        {
            get
            {
                GuidCollection retVal = new GuidCollection();
                retVal.Add(BaseGuid);
                if (BaseGuid != Configuration.Core.NSLocalizationFallbackGuid)
                {
                    retVal.Add(Configuration.Core.NSLocalizationFallbackGuid);
                }

                return retVal;
            }
        }

        /// <summary>
        /// 5.7 sp2 The guid value is used not the name
        /// </summary>
        [Obsolete]
        public virtual string BaseName
        {
            // Round-trips through BaseGuid; the setter parses value with the Guid constructor, so
            // text not in a GUID format throws.
            get { return BaseGuid.ToString(); }
            set { BaseGuid = new Guid(value); }
        }
        /// <summary>
        /// Starts as the fallback GUID, so BaseGuids returns a single entry until BaseGuid is
        /// changed.
        /// </summary>
        private Guid m_baseGuid = Configuration.Core.NSLocalizationFallbackGuid;



        /// <summary>
        /// Created on first access and reused afterwards. Access before the control is on a page
        /// throws, and this also holds for setting Visible, because OnChangeVisibility reads this
        /// property.
        /// </summary>
        public virtual IToolBarButton ViewButton
        {
            get
            {
                if (this.Page == null)
                {
                    throw new BrireRenException("View control must be placed upon the page before requesting its tool bar button.");
                }

                if (m_ToolBarButton == null)
                {
                    m_ToolBarButton = CreateToolBarButton();
                }
                return m_ToolBarButton;
            }
        }

        /// <summary>
        /// Each assignment goes through OnChangeVisibility so the shared toolbar buttons follow the
        /// control's visibility.
        /// </summary>
        public override bool Visible
        {
            get
            {
                return base.Visible;
            }
            set
            {
                base.Visible = value;
                OnChangeVisibility();
            }
        }

        public virtual string ReportID
        {
            get { return m_reportID; }
            set { m_reportID = value; }
        }

        /// <summary>
        /// After load, ReportID is never null: a missing value is replaced by a new GUID string.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (ReportID == null)
            {
                // assume that this is a new search and it has not been executed yet.
                ReportID = System.Guid.NewGuid().ToString();
            }
        }
        /// <summary>
        /// Creates the five shared buttons, gives each an ID ending in this control type's GUID
        /// (the class's Guid attribute when present) so different view types on one toolbar get
        /// distinct IDs, and adds them to toolBar. It must run before OnPreRender, which tests
        /// m_copyButton to tell whether the buttons exist.
        /// </summary>
        public virtual void OnAddButtonsToToolBar(IToolBar toolBar)
        {
            m_copyButton = ToolBarButton.NewCopyButton(this.Page);
            m_copyButton.ImageUrl = "/Brareza/images/icn20Copy2.gif";
            m_copyButton.ID = "BaseCopy" + this.GetType().GUID;
            m_refreshButton = ToolBarButton.NewRefreshButton(this.Page);
            m_refreshButton.ID = "BaseRefresh" + this.GetType().GUID;
            m_findButton = ToolBarButton.NewSearchButton(this.Page);
            m_findButton.ID = "BaseFind" + this.GetType().GUID;
            // The cast assumes NewGridRightClickButton returns a GridToolBarButton; the button
            // keeps a reference back to this control.
            m_gridRightClickButton = (GridToolBarButton)ToolBarButton.NewGridRightClickButton(this.Page);
            m_gridRightClickButton.BaseViewCtrl = this;
            m_gridRightClickButton.ID = "BaseRightClick" + this.GetType().GUID;
            m_findAgainButton = ToolBarButton.NewSearchAgainButton(this.Page);
            m_findAgainButton.ID = "BaseFindButton" + this.GetType().GUID;
            toolBar.Add(RefreshButton);
            toolBar.Add(CopyButton);
            toolBar.Add(FindButton);
            toolBar.Add(FindAgainButton);
            toolBar.Add(RightClickButton);

            // Every button starts hidden and disabled; a subclass enables the buttons its view
            // supports. OnPreRender shows them, enables Refresh once it has a handler and keeps
            // Copy and the find buttons enabled only while there is data.
            SetEnabled(RefreshButton, false);
            SetEnabled(FindButton, false);
            SetEnabled(RightClickButton, false);
            SetEnabled(FindAgainButton, false);
            SetEnabled(CopyButton, false);
            SetVisible(RefreshButton, false);
            SetVisible(FindButton, false);
            SetVisible(RightClickButton, false);
            SetVisible(FindAgainButton, false);
            SetVisible(CopyButton, false);

            // The client functions are named after this control's ClientID, matching the find
            // script that OnPreRender formats with the same ClientID; "return false" keeps the
            // click from going on to its default action.
            FindButton.ClientScript = this.ClientID + "_ViewFind(); return false;";
            FindAgainButton.ClientScript = this.ClientID + "_ViewFindAgain(); return false;";
        }

        /// <summary>
        /// Adds the message to the page's error control, as an error when bError is true and as a
        /// status message otherwise; on a page that does not implement IErrorPage the message is
        /// dropped.
        /// </summary>
        protected void DisplayMessage(string message, bool bError)
        {
            if (this.Page is IErrorPage)
            {
                ErrorCtrl errorCtrl = ((IErrorPage)this.Page).GetErrorControl();
                if (bError)
                {
                    errorCtrl.ErrorsMessages.Add(message);
                }
                else
                {
                    errorCtrl.StatusMessages.Add(message);
                }
            }
        }


        /// <summary>
        /// Clearing first keeps a repeated call from adding duplicate children; the base children
        /// come before the two hidden inputs, and ChildControlsCreated stops EnsureChildControls
        /// from calling this again.
        /// </summary>
        protected override void CreateChildControls()
        {
            this.Controls.Clear();

            base.CreateChildControls();
            // This html hidden will contain the value of the searched string.
            searchString = new HtmlInputHidden();
            searchString.ID = "reportSearchString";
            this.Controls.Add(searchString);

            // This html hidden will be used to determine if the search string
            // will be treated as a regular expression.
            isRegExInput = new HtmlInputHidden();
            isRegExInput.ID = "isRegExInput";
            this.Controls.Add(isRegExInput);

            ChildControlsCreated = true;
        }
        /// <summary>
        /// Null-tolerant so it can run before OnAddButtonsToToolBar has created the buttons.
        /// </summary>
        protected void SetVisible(System.Web.UI.Control c, bool bVisible)
        {
            if (c != null)
            {
                c.Visible = bVisible;
            }
        }

        /// <summary>
        /// Null-tolerant for the same reason as SetVisible.
        /// </summary>
        protected void SetEnabled(ToolBarButton b, bool bEnable)
        {
            if (b != null)
            {
                b.Enabled = bEnable;
            }
        }
        protected override void OnPreRender(EventArgs e)
        {

            // Runs first because the find script below needs the client IDs of the hidden inputs.
            EnsureChildControls();
            if (m_copyButton != null)
            {
                SetVisible(FindButton, true);
                SetVisible(RightClickButton, true);
                SetVisible(FindAgainButton, true);
                SetVisible(CopyButton, true);
                // The refresh button posts back with argument "RefreshButton"; without a handler
                // it stays in the hidden, disabled state set by OnAddButtonsToToolBar.
                if (RefreshButtonClick != null)
                {
                    RefreshButton.ClientScript = Page.ClientScript.GetPostBackEventReference(this, "RefreshButton");
                    SetVisible(RefreshButton, true);
                    SetEnabled(RefreshButton, true);
                }
            }
            if (DataSource != null)
            {
                // Each button keeps its current Enabled value, so only buttons a subclass enabled
                // stay enabled; a FindButton never enabled by a subclass stays disabled even with
                // data.
                SetEnabled(FindButton, (FindButton != null) && FindButton.Enabled && DataSource != null);
                SetEnabled(FindAgainButton, (FindAgainButton != null) && FindAgainButton.Enabled && DataSource != null);
                SetEnabled(CopyButton, (m_copyButton != null) && CopyButton.Enabled && DataSource != null);
                string path = UIUtilities.BasePath(Page.Request.Url.ToString());
                string findPageURl = "/Brareza/NS/Admin/Reports/dlgReportFind.aspx";
                // The resource script is formatted with the find dialog URL, the two hidden
                // inputs' client IDs, a client postback call carrying "Search" that reaches
                // RaisePostBackEvent, and this ClientID; the key built from UniqueID registers it
                // once per control instance.
                string findButtonClick = Page.ClientScript.GetPostBackClientHyperlink(this, "Search");
                string findScript = string.Format(resourceManager.GetString("ScriptViewFind_nonlocalized"), findPageURl, searchString.ClientID, isRegExInput.ClientID, findButtonClick, this.ClientID);
                Page.ClientScript.RegisterStartupScript(typeof(BaseViewCtrl), this.UniqueID + "ViewCtrl_Find", findScript);
            }
            else
            {
                // With no data source the find, find-again and copy buttons are disabled whatever
                // a subclass set.
                SetEnabled(FindButton, false);
                SetEnabled(FindAgainButton, false);
                SetEnabled(CopyButton, false);
            }
            base.OnPreRender(e);
        }

        /// <summary>
        /// Handles the "Search" postback. An empty search string does nothing, and the search is a
        /// regular expression only when the hidden flag holds exactly "true", so "True" or "1" give
        /// a plain-text search.
        /// </summary>
        private void ReportSearch()
        {

            if (this.searchString.Value == string.Empty)
            {
                return;
            }

            bool regExSearch = isRegExInput.Value == "true";

            FindAndSelect(this.searchString.Value, regExSearch);
        }

        #region IViewControl Members

        /// <summary>
        /// Does nothing here; views that support finding override it.
        /// </summary>
        public virtual void FindAndSelect(string searchString, bool useRegex)
        {
        }
        #endregion

        #region IPostBackEventHandler Members

        /// <summary>
        /// Dispatches on the postback argument; any other argument is ignored, and a refresh with
        /// no handler attached does nothing.
        /// </summary>
        void IPostBackEventHandler.RaisePostBackEvent(string e)
        {
            switch (e)
            {
                case "Search":
                    ReportSearch();
                    break;
                case "RefreshButton":
                    if (RefreshButtonClick != null)
                        RefreshButtonClick(this, EventArgs.Empty);
                    break;
            }
        }

        #endregion

        /// <summary>
        /// Matches four shared buttons to the control's visibility and sets the view's own
        /// ViewButton to the opposite, so it is disabled while this view is visible and enabled
        /// while it is hidden; the refresh button is left as it is.
        /// </summary>
        protected virtual void OnChangeVisibility()
        {
            SetVisible(FindButton, Visible);
            SetVisible(RightClickButton, Visible);
            SetVisible(FindAgainButton, Visible);
            SetVisible(CopyButton, Visible);
            ViewButton.Enabled = !Visible;
        }
    }
}
