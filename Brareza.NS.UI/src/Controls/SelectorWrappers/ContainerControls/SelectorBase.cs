/*
 * Base for a stand-alone page control that hosts a selector inside a dialog frame opened by a
 * selector wrapper, restoring the wrapper's settings and selection from the query string and
 * session. OnInit reads FromWrapper and, only when it is true, runs InitGeneric (help control,
 * wrapper id, instance GUID, client scripts) and builds the data provider from its type name and
 * session state. It then applies query-string overrides to SelectorControl and loads status
 * messages and selected items from session entries keyed by wrapper id and instance GUID. The
 * injected scripts take the wrapper's client object into this frame, keep it on the top window
 * across postbacks and relay OK and Cancel back to it. OnLoad turns off caching and registers any
 * page-specific script a subclass supplies.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.SessionState;
using System.Security;
using System.Security.Permissions;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using Brareza.Common;
using Brareza.NS.Utilities;
using Brareza.WebControls;
using Brareza.NS.Exceptions;
using Brareza.NS.Logging;

namespace Brareza.NS.UI.Controls.SelectorWrappers.ContainerControls
{
  #region Public classes

  [Guid("CD02D38F-F498-4be6-A608-E4C67310ABAE")]
  public abstract class SelectorBase : CompositeControl
  {
    #region General instance fields

    /// <summary>
    /// Filled by InitGeneric from the WrapperID and ControlInstanceGuid query values; together they
    /// build every session key and the client-side wrapper id used here.
    /// </summary>
    private string _wrapperID = string.Empty;
    private string _controlInstanceGuidString = string.Empty;
    private Guid _controlInstanceGuid;
    /// <summary>
    /// Key under which ClientSidePageSpecificScript is registered, at most once per page.
    /// </summary>
    private string clientSidePageSpecificScript_Key = "ClientSidePageSpecificScript";

    private BrarezaResourceManager _resMgr;

    /// <summary>
    /// _fromWrapper holds the parsed FromWrapper query value and _fromWrapperValueIsValid records
    /// that OnInit has computed it; the FromWrapper property throws until then.
    /// </summary>
    private bool _fromWrapper;
    private bool _fromWrapperValueIsValid;

    #endregion

    #region Constructors

    protected SelectorBase()
    {
    }

    #endregion

    #region Abstract members

    /// <summary>
    /// OnInit reads this many times while configuring it, so its settings persist only if each read
    /// returns the same instance.
    /// </summary>
    public abstract SelectorControlBase SelectorControl
    {
      get;
    }

    #endregion

    #region BrarezaResourceManager - encapsulated

    /// <summary>
    /// Created on first use, so a control that never needs localized text builds no resource
    /// manager.
    /// </summary>
    protected BrarezaResourceManager ResMgr
    {
      get
      {
        if (_resMgr == null)
        {
          _resMgr = new BrarezaResourceManager(typeof(Localized));
        }
        return _resMgr;
      }
    }

    #endregion

    #region Public static methods

    // This method is to be called by the container control. It initializes client-side bridge and callback scripts.
    public static void InitClientScript(BrarezaResourceManager resMgr, WebControl selectorControl,
      out string clientSideStringsScript, out string clientSideMainScript)
    {
      // Defines the global g_strings_ErrorRefreshPage that checkWrapperInstanceRef in the main
      // script alerts; the text is escaped for JavaScript because it sits inside a double-quoted
      // literal.
      clientSideStringsScript = String.Format(@"
<script language=""javascript"" type=""text/javascript"">
g_strings_ErrorRefreshPage = ""{0}"";
</script>
", resMgr.GetString("SelectorBase_ErrorRefreshPage", EscapeFor.Javascript));

      // Every ####ClientID#### token is replaced by the selector's ClientID, so the script reaches
      // that control's client-side object by name; InitGeneric sets the selector's ID before
      // calling this. OK copies selectedGuids and selectedNames into the wrapper unless passed
      // boolean true, then runs the wrapper's callback resolved in the parent window. A missing
      // wrapper reference, as after reloading the frame, shows the refresh message instead. On
      // load the script adds getDialogWindow and closeDialogWindow shims that call into top when
      // absent, and clears the dialog's loading message.
      clientSideMainScript = @"
<script language=""javascript"" type=""text/javascript"">
g_SelectorWrapperInstance = null;

function SelectorControlStandAlone_ClientSideOnOkClick(selectedItemsAlreadySet) {
  if (!checkWrapperInstanceRef()) {
    return;
  }

  if (selectedItemsAlreadySet == null ||
      (typeof(selectedItemsAlreadySet) != 'boolean') ||
      (typeof(selectedItemsAlreadySet) == 'boolean' && selectedItemsAlreadySet == false)) {
    //Set the selectedGuids property on the wrapper client-side object.
    g_SelectorWrapperInstance._setSelectedGuids(####ClientID####.selectedGuids);
    g_SelectorWrapperInstance._setSelectedNames(####ClientID####.selectedNames);
  }

  //Run the wrapper client-side object's ""ClientSideOnOkClick"" callback.
  if (g_SelectorWrapperInstance.clientSideOnOkClick != null) {
    var functionRef = g_SelectorWrapperInstance.resolveParentWindowFunction(g_SelectorWrapperInstance.clientSideOnOkClick);

    if (functionRef != null)
      functionRef();
  }
}

function SelectorControlStandAlone_ClientSideOnCancelClick() {
  if (!checkWrapperInstanceRef()) {
    return;
  }

  //Run the wrapper client-side object's ""ClientSideOnCancelClick"" callback.
  if (g_SelectorWrapperInstance.clientSideOnCancelClick != null) {
    var functionRef = g_SelectorWrapperInstance.resolveParentWindowFunction(g_SelectorWrapperInstance.clientSideOnCancelClick);

    if (functionRef != null)
      functionRef();
  }
}

/*
 * Provides a means for the wrapper's client-side instance to be passed to the window hosting this document.
 */
function SelectorControlStandAlone_NotifyWrapperInstance(selectorWrapperInstance) {
  g_SelectorWrapperInstance = selectorWrapperInstance;
  setWrapperInstancesControlReference();

  // Pass a wrapper object reference to the top-level window. This allows us to retrieve it if
  // the selector page (i.e. the one in the virtual window) undergoes a postback.
  var uniqueId = SelectorControlStandAlone_GetUniqueWrapperId(g_SelectorWrapperInstance._clientID, g_SelectorWrapperInstance._controlInstanceGuid);
  window.top[uniqueId] = g_SelectorWrapperInstance;
}

/*
 * Gets a string that uniquely identifies a selector wrapper. We will use this to store a
 * reference to the wrapper on the top-level window object.
 */
function SelectorControlStandAlone_GetUniqueWrapperId(clientID, controlInstanceGuid) {
  return clientID + '_' + controlInstanceGuid;
}

/*
 * Assigns a reference to the (WebControls) selector control client-side object to the wrapper object.
 * Needs to make use of setTimeout() as the client-side object doesn't become available immediately.
 */
function setWrapperInstancesControlReference() {
  //Wait for the selectorControl client-side instance to become available.
  if (typeof(####ClientID####) == ""undefined"") {
    self.setTimeout(""setWrapperInstancesControlReference()"", 100);
    return;
  }

  g_SelectorWrapperInstance._setSelectorControlInstance(####ClientID####);
}

/*
 * Checks that g_SelectorWrapperInstance is defined and not null.
 * Displays an error message telling the user to refresh the page if something is wrong.
 *
 * g_SelectorWrapperInstance will be null if the stand-alone page in the IFRAME is refreshed.
 * (E.g. by the user selecting 'Refresh' via the contextual menu.)
 */
function checkWrapperInstanceRef() {
  if (typeof(g_SelectorWrapperInstance) == ""undefined"" || !g_SelectorWrapperInstance) {
    alert(g_strings_ErrorRefreshPage);
    return false;
  }
  return true;
}

var __####ClientID####_Load = function() {{
    if (window.removeEventListener) {{
        window.removeEventListener(""load"", __####ClientID####_Load, false);
    }} else {{
        if (window.detachEvent)
            window.detachEvent(""onload"", __####ClientID####_Load);
    }}

    // This is an 'elegant workaround' for a condition that arises when wrapping the custom
    // selector control. The virtual window global methods do not get added to the IFRAME window,
    // so we need to create references for them.

    if (window.getDialogWindow == null) {
      window.getDialogWindow = function() { return top.getDialogWindow(window) };
    }
    if (window.closeDialogWindow == null) {
      window.closeDialogWindow = function() { top.getDialogWindow(window).close() };
    }


    window.returnValue = false; 
    var vwc = getDialogWindow(); 
    if(vwc && vwc.clearLoadingMessage) 
        vwc.clearLoadingMessage();
}}

if (window.addEventListener) {{
    window.addEventListener(""load"", __####ClientID####_Load, false);
}} else {{
    if (window.attachEvent)
        window.attachEvent(""onload"", __####ClientID####_Load);
}}
</script>
".Replace("####ClientID####", selectorControl.ClientID);

    }

    #endregion

    #region Protected sealed static/internal methods

    /// <summary>
    /// Order matters: the selector's ID must be set before InitClientScript reads its ClientID. All
    /// three out values are assigned before the session check, so they hold even when the method
    /// returns early. A WrapperID of Picker1 gives the selector the ID Picker1_WrappedSelector.
    /// </summary>
    internal static void InitGeneric(WebControl containerControl, Page page, out string controlInstanceGuidString, out Guid controlInstanceGuid, 
      out string wrapperID, WebControl selectorControl, BrarezaResourceManager resMgr)
    {
      RegisterHelpControl(containerControl, selectorControl);

      // Get data from the query string
      wrapperID = page.Request["WrapperID"];
      // A missing WrapperID and one with characters other than letters, digits and underscores are
      // both rejected, because the value becomes part of a control ID and of every session key.
      if (wrapperID == null)
      {
        throw new BrireRenException("WrapperID query string argument not found.");
      }
      if (!IsControlIdentifier(wrapperID))
      {
        throw new BrireRenException("WrapperID query string argument is not a valid control identifier.");
      }

      controlInstanceGuidString = page.Request["ControlInstanceGuid"];
      try
      {
        // A malformed value is rethrown as a BrireRenException that names the wrapper.
        controlInstanceGuid = new Guid(controlInstanceGuidString);
      }
      catch (FormatException e)
      {
        throw new BrireRenException(String.Format("Instance GUID ({0}) for selector wrapper control: {1} is invalid.",
          controlInstanceGuidString, wrapperID), e);

      }

      // Set wrapped control's ID. This enables us to uniquely point to its client-side instance.
      selectorControl.ID = wrapperID + "_WrappedSelector";

      string clientSideStringsScript = String.Empty;
      string clientSideMainScript = String.Empty;
      string clientSideStringsScript_Key = "clientSideStringsScript";
      string clientSideMainScript_Key = "clientSideMainScript";

      SelectorBase.InitClientScript(resMgr, selectorControl, out clientSideStringsScript,
        out clientSideMainScript);

      // If FromWrapper is true, we will assume that the wrapper data has been set in session.
      // Otherwise, we'll detect that and load this page without any data.

      string selectedItemsKey = SelectorWrapperBase.GetSelectedItemsSessionKey(wrapperID, controlInstanceGuid);

      // A missing selected-items table means the wrapper's data is gone from session. The selector
      // is then replaced by an error panel, and no scripts are registered, although the help
      // control was already added.
      if (page.Session[selectedItemsKey] == null)
      {
        StatusPanelControl statusPanel = new StatusPanelControl();
        statusPanel.AddMessage(resMgr.GetString("SelectorBase_SessionExpiredError"), StatusType.Error);

        containerControl.Controls.Add(statusPanel);
        containerControl.Controls.Remove(selectorControl);

        return;
      }

      // We need to handle the ClientSideStringsScript / ClientSideMainScript exceptions being registered more than once.
      if (!page.ClientScript.IsClientScriptBlockRegistered(clientSideStringsScript_Key))
      {
        page.ClientScript.RegisterClientScriptBlock(containerControl.GetType(), clientSideStringsScript_Key, clientSideStringsScript);
      }

      if (!page.ClientScript.IsClientScriptBlockRegistered(clientSideMainScript_Key))
      {
        page.ClientScript.RegisterClientScriptBlock(containerControl.GetType(), clientSideMainScript_Key, clientSideMainScript);
      }

    }

    /// <summary>
    /// Example: Sel_1 passes, while Sel-1 and an empty string fail; char.IsLetterOrDigit also
    /// admits non-ASCII letters and digits.
    /// </summary>
    private static bool IsControlIdentifier(string value)
    {
      if (string.IsNullOrEmpty(value))
      {
        return false;
      }
      foreach (char c in value)
      {
        if (!char.IsLetterOrDigit(c) && c != '_')
        {
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Emits an onload handler that fetches the wrapper object stored on window.top under
    /// wrapperID_guid by SelectorControlStandAlone_NotifyWrapperInstance and passes it back into
    /// this frame. This restores the reference that a postback reload cleared. The wrapper id is
    /// encoded for a JavaScript string literal and the GUID is written in hyphenated D format.
    /// </summary>
    internal static void RegisterPostPostbackScript(WebControl containerControl, string wrapperID, Guid controlInstanceID)
    {
      string clientScriptKey = "clientSidePostPostbackScript";
      string clientScript = String.Format(@"
<script language=""javascript"" type=""text/javascript"">
function CustomSelectorControlStandAlone_PostPostback() {{
  var uniqueId = SelectorControlStandAlone_GetUniqueWrapperId('{0}', '{1}');
  g_SelectorWrapperInstance = window.top[uniqueId];
  g_SelectorWrapperInstance._passInstanceToSelectorIFrameWindow();
}}

if (window.addEventListener) {{
    window.addEventListener(""load"", CustomSelectorControlStandAlone_PostPostback, false);
}} else {{
    if (window.attachEvent)
        window.attachEvent(""onload"", CustomSelectorControlStandAlone_PostPostback);
}}
</script>
", HttpUtility.JavaScriptStringEncode(wrapperID), controlInstanceID.ToString("D"));

      Page page = containerControl.Page;

      if (!page.ClientScript.IsClientScriptBlockRegistered(clientScriptKey) && !string.IsNullOrEmpty(clientScript))
      {
        page.ClientScript.RegisterClientScriptBlock(containerControl.GetType(), clientScriptKey, clientScript);
      }
    }

    #endregion

    #region OnInit

    /// <summary>
    /// Order matters: InitGeneric must fill _wrapperID and _controlInstanceGuid before the session
    /// keys below are built from them, and EnsureChildControls runs before any override is assigned
    /// to the selector.
    /// </summary>
    protected override void OnInit(EventArgs e)
    {
      base.OnInit(e);

      // Has this page been launched from the selector wrapper?
      bool? fromWrapper = StringToNullableBool(Page.Request["FromWrapper"]);
      // Only a value that bool.TryParse reads as true, such as true or True, enables wrapper mode;
      // a missing, empty or unparsable value leaves it false.
      if (fromWrapper != null && fromWrapper == true)
      {
        _fromWrapper = true;
      }
      _fromWrapperValueIsValid = true; // Set this so that the FromWrapper property doesn't throw exceptions on subsequent read access

      if (!FromWrapper)
      {
        return;
      }

      //DEPENDACY: instance guid and ID of the object that launched this window (must be passed into the initialization function)
      InitGeneric(this, Page, out _controlInstanceGuidString, out _controlInstanceGuid, out _wrapperID,
        SelectorControl, ResMgr);

      //Instantiate the data provider.
      string dataProviderTypeString = Page.Request["DataProviderType"];
      // The provider type is required in wrapper mode; its optional state comes from session
      // rather than the query string.
      if (string.IsNullOrEmpty(dataProviderTypeString))
      {
        throw new BrireRenException("DataProviderType is undefined");
      }

      //Get state for the data provider
      string dataProviderStateString = (string)Page.Session[SelectorWrapperBase.GetDataProviderStateStringSessionKey(_wrapperID, _controlInstanceGuid)];

      //Create instance of the data provider (using state if specified).
      SelectorControl.DataProvider = InitializeDataProvider(dataProviderTypeString, dataProviderStateString);

      //This link is important, because SelectorControlStandAlone_ClientSideOnOkClick checks
      //that it has a valid value before calling the wrapper client-side object's ClientSideOnOkClick
      //method.
      SelectorControl.ClientSideOnOkClick = "SelectorControlStandAlone_ClientSideOnOkClick";
      SelectorControl.ClientSideOnCancelClick = "SelectorControlStandAlone_ClientSideOnCancelClick";

      // After a postback the frame reloads without the wrapper reference set by
      // NotifyWrapperInstance, so a script restores it from window.top.
      if (Page.IsPostBack)
      {
        RegisterPostPostbackScript(this, _wrapperID, _controlInstanceGuid);
      }

      //Query string overrides
      bool? usePicklist = StringToNullableBool(Page.Request["UsePicklist"]);
      // Each override is tri-state: null, meaning absent or not a boolean, keeps the selector's
      // current value.
      bool? enableOpenSave = StringToNullableBool(Page.Request["EnableOpenSave"]);
      bool? enableFolderDropDown = StringToNullableBool(Page.Request["EnableFolderDropDown"]);
      bool? enableSelectedCount = StringToNullableBool(Page.Request["EnableSelectedCount"]);
      bool? enableOutOfWording = StringToNullableBool(Page.Request["EnableOutOfWording"]);
      bool? enableSavingOnOkClick = StringToNullableBool(Page.Request["EnableSavingOnOkClick"]);
      bool? allowMultipleSelect = StringToNullableBool(Page.Request["AllowMultipleSelect"]);
      bool? useStatusPanel = StringToNullableBool(Page.Request["UseStatusPanel"]);
      bool? readOnly = StringToNullableBool(Page.Request["ReadOnly"]);

      #region Resource results for SelectorTypes.Resources

      // These text values are ignored when empty, unlike Title, ResourceType and
      // PicklistColumnName below, where an empty string still replaces the selector's setting.
      string openSaveUrlVal = string.Empty;
      if (Page.Request.QueryString["OpenSaveUrl"] != null)
      {
        openSaveUrlVal = Page.Request.QueryString["OpenSaveUrl"];
      }

      string availableResTypeTxt = string.Empty;
      if (Page.Request.QueryString["AvailableResourceTypeText"] != null)
      {
        availableResTypeTxt = Page.Request.QueryString["AvailableResourceTypeText"];
      }

      string selectedResTypeTxt = string.Empty;
      if (Page.Request.QueryString["SelectedResourceTypeText"] != null)
      {
        selectedResTypeTxt = Page.Request.QueryString["SelectedResourceTypeText"];
      }

      string noResTypeFoundTxt = string.Empty;
      if (Page.Request.QueryString["NoResourceTypeFoundText"] != null)
      {
        noResTypeFoundTxt = Page.Request.QueryString["NoResourceTypeFoundText"];
      }

      string noResTypeSelectedTxt = string.Empty;
      if (Page.Request.QueryString["NoResourceTypeSelectedText"] != null)
      {
        noResTypeSelectedTxt = Page.Request.QueryString["NoResourceTypeSelectedText"];
      }

      #endregion

      string operatingModeString = Page.Request["OperatingMode"];
      SelectorModes? operatingMode = null;
      // An empty value leaves the mode unset, and a name Enum.Parse rejects becomes a
      // BrireRenException; matching is case-sensitive.
      if (!string.IsNullOrEmpty(operatingModeString))
      {
        try
        {
          operatingMode = (SelectorModes)Enum.Parse(typeof(SelectorModes), operatingModeString);
        }
        catch (ArgumentException ex)
        {
          throw new BrireRenException(string.Format("Could not parse string: '{0}' to {1} enum type.",
            operatingModeString, typeof(SelectorModes).ToString()), ex);
        }
      }

      string title = Page.Request["Title"];
      string resourceType = Page.Request["ResourceType"];
      string picklistColumnName = Page.Request["PicklistColumnName"];
      string gridColumnNames = Page.Request["GridColumnNames"];

      EnsureChildControls();

      // These four apply on every request, callbacks included; the remaining overrides apply only
      // outside a callback.
      if (usePicklist != null)
        SelectorControl.UsePicklist = (bool)usePicklist;

      if (allowMultipleSelect != null)
        SelectorControl.AllowMultipleSelect = (bool)allowMultipleSelect;

      if (useStatusPanel != null)
        SelectorControl.UseStatusPanel = (bool)useStatusPanel;

      if (readOnly != null)
        SelectorControl.ReadOnly = (bool)readOnly;

      //Do this stuff only if LL-NotInCallback
      if (!SelectorControl.IsCallback)
      {
        if (enableOpenSave != null)
          SelectorControl.EnableOpenSave = (bool)enableOpenSave;
        if (enableFolderDropDown != null)
          SelectorControl.EnableFolderDropDown = (bool)enableFolderDropDown;
        if (enableSelectedCount != null)
          SelectorControl.EnableSelectedCount = (bool)enableSelectedCount;
        if (enableOutOfWording != null)
          SelectorControl.EnableOutOfWording = (bool)enableOutOfWording;
        if (enableSavingOnOkClick != null)
          SelectorControl.EnableSavingOnOkClick = (bool)enableSavingOnOkClick;
        if (operatingMode != null)
          SelectorControl.OperatingMode = (SelectorModes)operatingMode;

        if (title != null)
          SelectorControl.Title = title;
        if (resourceType != null)
          SelectorControl.ResourceType = resourceType;
        if (picklistColumnName != null)
          SelectorControl.PicklistColumnName = picklistColumnName;
        if (gridColumnNames != null)
          SelectorControl.GridColumnNames = Escaping.DecodeList(gridColumnNames);

        if (!string.IsNullOrEmpty(openSaveUrlVal))
          SelectorControl.OpenSaveUrl = openSaveUrlVal;
        if (!string.IsNullOrEmpty(availableResTypeTxt))
          SelectorControl.AvailableResourceTypeText = availableResTypeTxt;
        if (!string.IsNullOrEmpty(selectedResTypeTxt))
          SelectorControl.SelectedResourceTypeText = selectedResTypeTxt;
        if (!string.IsNullOrEmpty(noResTypeFoundTxt))
          SelectorControl.NoResourceTypeFoundText = noResTypeFoundTxt;
        if (!string.IsNullOrEmpty(noResTypeSelectedTxt))
          SelectorControl.NoResourceTypeSelectedText = noResTypeSelectedTxt;

        // The steps run in order: clear cached picklist data, load status messages, load the
        // selected items or report an expired session, then bind the tree.
        SelectorControl.ClearPicklistDataCache();

        SetupStatusMessages();

        if (SelectedItemsTableSessionVariableExists)
        {
          SetupSelectedItems();
        }
        else
        {
          SelectorControl.StatusPanel.AddMessage(ResMgr.GetString("SelectorBase_SessionExpiredError"), StatusType.Error);
        }

        SelectorControl.BindTreeControl();
      }
    }

    #endregion

    #region OnLoad

    /// <summary>
    /// Runs on every request, wrapped or not, so caching is disabled even when OnInit returned
    /// early.
    /// </summary>
    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);

      //Turn off caching for this page.
      NoCache(Page.Response);

      // Registered only when a subclass overrides ClientSidePageSpecificScript with a non-empty
      // value.
      string clientSidePageSpecificScript = ClientSidePageSpecificScript;
      //Register the client-side page-specific script.
      //We need to handle the ClientSideStringsScript / ClientSideMainScript exceptions being registered more than once.
      if (!Page.ClientScript.IsClientScriptBlockRegistered(clientSidePageSpecificScript_Key) && !String.IsNullOrEmpty(clientSidePageSpecificScript))
      {
        Page.ClientScript.RegisterClientScriptBlock(this.GetType(), clientSidePageSpecificScript_Key, clientSidePageSpecificScript);
      }
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Valid only after OnInit has parsed the query string; reading it earlier throws
    /// InvalidOperationException.
    /// </summary>
    public bool FromWrapper
    {
      get
      { 
        if (!_fromWrapperValueIsValid)
        {
          throw new InvalidOperationException("The value has not been initialised yet.");
        }
        return _fromWrapper;
      }
    }

    /// <summary>
    /// Adds a help control with its button hidden and its page id set to the selector's runtime
    /// type name, so help content is picked per selector type.
    /// </summary>
    internal static void RegisterHelpControl(WebControl containerControl, WebControl selectorControl)
    {
      HelpControl helpControl = new HelpControl();
      helpControl.ID = "helpControl";
      helpControl.ProductID = "D0E33520-C160-11D2-8612-00104B74A9DF";
      helpControl.PageID = selectorControl.GetType().Name; // Use name of control
      helpControl.DataProviderType = "Brareza.WebControls.DataProviders.SimpleHelpProvider, Brareza";
      helpControl.ShowButton = false;

      containerControl.Controls.Add(helpControl);
    }

    internal static void NoCache(HttpResponse response)
    {
      // Need to set up specific items otherwise the page will still
      // be cached.
      response.Cache.SetNoServerCaching();
      response.Cache.SetCacheability(
        HttpCacheability.NoCache);
      response.Cache.SetExpires(System.DateTime.Now);
      response.Expires = 0;
      response.ExpiresAbsolute = System.DateTime.Now;
      response.AddHeader("Pragma", "no-cache");
      response.AddHeader("Cache-control", "private");
      response.CacheControl = "no-cache";
    }

    /// <summary>
    /// Replaces the panel's messages with the rows of the session DataTable under the
    /// status-messages key. Each row needs a Message column, converted with ToString, and a Type
    /// column whose value unboxes to StatusType. A missing table leaves the panel empty.
    /// </summary>
    private void SetupStatusMessages()
    {
      //Do this stuff only if LL-NotInCallback
      if (!SelectorControl.IsCallback)
      {
        //Clear out (just in case).
        SelectorControl.StatusPanel.RemoveAllMessages();

        DataTable statusMessageTable;

        //Get the status messages info from the session.
        string statusMessagesSessionKey = SelectorWrapperBase.GetStatusMessagesSessionKey(_wrapperID, _controlInstanceGuid);
        statusMessageTable = (DataTable)Page.Session[statusMessagesSessionKey];

        // If no status messages have been provided, there is no further work to be done here.
        if (statusMessageTable == null)
        {
          return;
        }

        //Add messages
        foreach (DataRow statusMessageRow in statusMessageTable.Rows)
        {
          SelectorControl.StatusPanel.AddMessage(
            (string)statusMessageRow["Message"].ToString(),
            (StatusType)(statusMessageRow["Type"])
          );
        }
      }
    }

    /// <summary>
    /// Copies ItemGuid and Name from the session selected-items table into SelectedItems in that
    /// column order; here a missing table throws, so OnInit checks
    /// SelectedItemsTableSessionVariableExists first.
    /// </summary>
    private void SetupSelectedItems()
    {
      //Do this stuff only if LL-NotInCallback
      if (!SelectorControl.IsCallback)
      {
        //Clear out (just in case).
        SelectorControl.SelectedItems.Clear();

        DataTable selectedItemsTable;
        
        //Get the selected items from the session.
        string selectedItemsSessionKey = SelectorWrapperBase.GetSelectedItemsSessionKey(_wrapperID, _controlInstanceGuid);
        selectedItemsTable = (DataTable)Page.Session[selectedItemsSessionKey];

        if (selectedItemsTable == null)
        {
          throw new InvalidOperationException(
            String.Format(@"""{0}"" session variable not found.",
            selectedItemsSessionKey));
        }

        if (selectedItemsTable != null)
        {
          //Add items
          foreach (DataRow row in selectedItemsTable.Rows)
          {
            SelectorControl.SelectedItems.Rows.Add(new object[] { row["ItemGuid"], row["Name"] });
          }
        }
      }
    }

    /// <summary>
    /// True when the session holds a DataTable under the selected-items key built from the current
    /// wrapper id and instance GUID.
    /// </summary>
    private bool SelectedItemsTableSessionVariableExists
    {
      get
      {
        string selectedItemsSessionKey = SelectorWrapperBase.GetSelectedItemsSessionKey(_wrapperID, _controlInstanceGuid);
        DataTable selectedItemsTable = (DataTable)Page.Session[selectedItemsSessionKey];

        return !(selectedItemsTable == null);
      }
    }

    /// <summary>
    /// Maps true and false, case-insensitively as bool.TryParse does, to a value and anything else,
    /// including null, empty, yes or 1, to null, which callers treat as no override.
    /// </summary>
    internal static bool? StringToNullableBool(string str)
    {
      if (string.IsNullOrEmpty(str))
      {
        return null;
      }
      else
      {
        bool result;
        if (!bool.TryParse(str, out result))
        {
          return null;
        }
        else
        {
          return result;
        }
      }
    }

    /// <summary>
    /// Each decoded entry must have the form "guid~~~name". For example "abc~~~Printer" gives
    /// ItemGuid "abc" and Name "Printer". An entry without the separator throws BrireRenException, and
    /// text after a second separator is ignored.
    /// </summary>
    internal static DataTable GetSelectedItemsFromString(string dtString)
    {
      DataTable table = new DataTable();
      table.Columns.Add("ItemGuid", typeof(string));
      table.Columns.Add("Name", typeof(string));
      // ItemGuid is the primary key, so a repeated GUID makes Rows.Add below throw
      // ConstraintException, which is not wrapped because it happens outside the try.
      table.PrimaryKey = new DataColumn[] { table.Columns["ItemGuid"] };

      string[] rows = Escaping.DecodeList(dtString);
      string itemGuidStr;
      string itemName;
      const string SEPARATOR = "~~~";

      foreach (string row in rows)
      {
        try
        {
          string[] rowSplit = row.Split(new string[] { SEPARATOR }, StringSplitOptions.None);
          itemGuidStr = rowSplit[0];
          itemName = rowSplit[1];
        }
        catch (Exception e)
        {
          throw new BrireRenException(string.Format("Could not parse datatable row from string: {0}", row), e);
        }

        table.Rows.Add(new object[] { itemGuidStr, itemName });
      }

      return table;
    }

    /// <summary>
    /// Type.GetType needs an assembly-qualified name for types outside the calling assembly and
    /// mscorlib. Without state the parameterless constructor is used directly; with state the type
    /// must also implement IActivatable and receives the state through InitializeWithState after
    /// construction.
    /// </summary>
    private ISelectorProvider InitializeDataProvider(string typeName, string stateString)
    {
      if (typeName == null)
      {
        throw new ArgumentNullException("dataProviderType");
      }

      //Get the data prov type.
      Type dataProvType;

      try
      {
        dataProvType = Type.GetType(typeName, true);
      }
      catch (TypeLoadException e)
      {
        throw new BrireRenException(String.Format("Unable to find type: {0}.", typeName), e);
      }

      // Only selector providers may be created from the requested type name.
      if (!typeof(ISelectorProvider).IsAssignableFrom(dataProvType))
      {
        throw new BrireRenException(String.Format("Type: {0} does not implement {1}.",
          typeName, typeof(ISelectorProvider).Name));
      }

      ConstructorInfo dataProvCtor;
      try
      {
        dataProvCtor = dataProvType.GetConstructor(Type.EmptyTypes);
      }
      catch (Exception e)
      {
        throw new BrireRenException(String.Format("Unable to find a default constructor on type: {0}.",
          dataProvType.Name), e);
      }

      // If no state string is specified, use the noarg constructor.
      if (String.IsNullOrEmpty(stateString))
      {
        return (ISelectorProvider)dataProvCtor.Invoke(new object[0]);
      }

      // If the data provider implements IActivatable, we will use it.
      {
        // GetInterfaces includes interfaces inherited from base types, so IActivatable implemented
        // on a base class passes this check.
        List<Type> interfaces = new List<Type>(dataProvType.GetInterfaces());
        if (!interfaces.Contains(typeof(IActivatable)))
        {
          throw new BrireRenException(String.Format("State string cannot be used on a type that doesn't implement {0}.",
            typeof(IActivatable).Name));
        }
      }

      ISelectorProvider selectorProv;
      try
      {
        selectorProv = (ISelectorProvider)dataProvCtor.Invoke(new object[0]);
      } 
      catch (NullReferenceException e)
      {
        // Will occur if no, 0-parameter constructor is found.
        throw new BrireRenException(String.Format("Could not create a new instance of type: {0} because it has no 0-parameter constructor.",
          typeName), e);
      }
      
      // Initilize the provider with the specified state.
      IActivatable activatable = (IActivatable)selectorProv;
      // State is applied only after construction, so the provider's parameterless constructor
      // always runs without it.
      activatable.InitializeWithState(stateString);

      return selectorProv;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Subclasses override this to supply a script block that OnLoad registers once per page; null
    /// or empty registers nothing.
    /// </summary>
    public virtual string ClientSidePageSpecificScript
    {
      get
      {
        return null;
      }
    }

    #endregion
  }

  #endregion

}
