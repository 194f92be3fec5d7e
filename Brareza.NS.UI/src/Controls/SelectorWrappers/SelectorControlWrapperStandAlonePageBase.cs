using System;
using System.Data;
using Brareza.Common;
using Brareza.NS.Exceptions;
using Brareza.NS.Utilities;
using Brareza.WebControls;
using System.Web;
using Brareza.NS.Security;
using System.Collections.Generic;
using System.Reflection;

namespace Brareza.NS.UI.Controls.SelectorWrappers
{
  /// <summary>
  /// Base class that should be implemented by all selector wrapper stand-alone pages.
  /// Contains common stand-alone page logic.
  /// </summary>
  [System.Runtime.InteropServices.Guid("C74C1A36-FBB5-49cd-B0FA-5CFE77F09B1B"),
  System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1501:AvoidExcessiveInheritance")]
  public abstract class SelectorControlWrapperStandAlonePageBase : System.Web.UI.Page
  {
    /// <summary>
    /// This is valid only after OnInit has read the query string. Reading it earlier throws.
    /// </summary>
    public bool FromWrapper
    {
      get
      {
        if (!_fromWrapperValueIsValid)
          throw new InvalidOperationException("The value has not been initialised yet.");
        return _fromWrapper;
      }
    }

    private bool _fromWrapper;
    private bool _fromWrapperValueIsValid;

    #region From Page User Controls

    //Client-side code - passed from the user controls on the page & this base class.
    private string clientSideMainScript = String.Empty;
    /// <summary>
    /// The script keys are page-wide. A second block registered under the same key is skipped.
    /// </summary>
    private string clientSideMainScript_Key = "clientSideMainScript";
    private string clientSideStringsScript = String.Empty;
    private string clientSideStringsScript_Key = "clientSideStringsScript";

    #endregion

    #region From Query String

    private string _wrapperID = string.Empty;
    private string _controlInstanceGuidString = string.Empty;

    #endregion

    #region Client-side script for user controls on the page

    private string clientSidePageSpecificScript_Key = "ClientSidePageSpecificScript";
    /// <summary>
    /// Gets client-side script relevant to the user controls on the page.
    /// If the script is relevant to this base class then do not include it here.
    /// </summary>
    public virtual string ClientSidePageSpecificScript
    {
      get { return null; }
    }

    #endregion

    /// <summary>
    /// SelectorControl.ClientID must already be final when this runs, because it is substituted
    /// into the script text. OnInit calls this only after SelectorControl.ID has been set.
    /// </summary>
    public void InitClientScript()
    {
      BrarezaResourceManager rm = BrarezaResourceManager.GetResourceManager();
      // The message is escaped as a JavaScript string literal, because it is placed inside double
      // quotes in the script.
      clientSideStringsScript = string.Format(
      @"
<script language=""javascript"" type=""text/javascript"">
g_strings_ErrorRefreshPage = ""{0}"";
</script>
",
      rm.GetString("SelectorControlWrapperStandAlonePage_ErrorRefreshPage", EscapeFor.JavaScriptStringLiteral));


      clientSideMainScript = @"
<script language=""javascript"" type=""text/javascript"">
g_SelectorWrapperInstance = null;

function SelectorControlStandAlone_ClientSideOnOkClick() {
  if (!checkWrapperInstanceRef()) {
    return;
  }

  //Set the selectedGuids property on the wrapper client-side object.
  g_SelectorWrapperInstance._setSelectedGuids(####ClientID####.selectedGuids);
  g_SelectorWrapperInstance._setSelectedNames(####ClientID####.selectedNames);

  //Run the wrapper client-side object's ""ClientSideOnClick"" callback.
  if (g_SelectorWrapperInstance.clientSideOnOkClick) {
    g_SelectorWrapperInstance.clientSideOnOkClick();
  }
}

function SelectorControlStandAlone_ClientSideOnCancelClick() {
  if (!checkWrapperInstanceRef()) {
    return;
  }

  //Run the wrapper client-side object's ""ClientSideCancelClick"" callback.
  if (g_SelectorWrapperInstance.clientSideOnCancelClick) {
    g_SelectorWrapperInstance.clientSideOnCancelClick();
  }
}

/*
 * Provides a means for the wrapper's client-side instance to be passed to the window hosting this document.
 */
function SelectorControlStandAlone_NotifyWrapperInstance(selectorWrapperInstance) {
  g_SelectorWrapperInstance = selectorWrapperInstance;
  setWrapperInstancesControlReference();
}

/*
 * Assigns a reference to the ComputerSelectorControl client-side object to the wrapper object.
 * Needs to make use of setTimeout() as 'sc' doesn't become available immediately.
 */
function setWrapperInstancesControlReference() {
  //Wait for the selectorControl client-side instance to become available.
  if (typeof(####ClientID####) == ""undefined"") {
    self.setTimeout(""setWrapperInstancesControlReference()"", 100);
    return;
  }

  g_SelectorWrapperInstance._selectorControlInstance = ####ClientID####;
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
</script>
".Replace("####ClientID####", SelectorControl.ClientID);
    }

    #region Page Event Handlers

    protected override void OnInit(EventArgs e)
    {
      base.OnInit(e);

      //Get the basic params from the query string.
      bool? getFromWrapper = StringToNullableBool(Request["FromWrapper"]);
      // A missing, empty or unparsable FromWrapper value counts as false.
      if (getFromWrapper != null && getFromWrapper.Value)
          _fromWrapper = true;
      _fromWrapperValueIsValid = true;

      if(!FromWrapper)
      {
        // Always clear the selector control's session cache when accessing this standalone
        // page directly from a browser since the user couldn't very well be making successive
        // selections on the same new selector control if they're accessing the standalone
        // page from a browser.
        if (!SelectorControl.IsCallback && ! Page.IsPostBack)
        {
          // These reset only on the first GET. Callbacks and postbacks keep the cached data the
          // user is working with.
          SelectorControl.ClearDataCache();
          SelectorControl.ClearPicklistDataCache();

          // Don't allow any item to be selected/included when directly accessing the standalone page from a browser:
          SelectorControl.SelectedItems.Clear();
        }
      }
      else
      {
        _controlInstanceGuidString = Request["ControlInstanceGuid"];
        _wrapperID = Request["WrapperID"];

        // The wrapper ID is required. It names the control and, together with the instance GUID,
        // forms the session keys.
        if (_wrapperID == null)
          throw new BrireRenException("WrapperID query string argument not found.");

        //The wrapper ID becomes part of a client-side identifier, so it may only hold identifier characters.
        if (!IsClientIdentifierPart(_wrapperID))
          throw new BrireRenException("WrapperID query string argument is not a valid identifier.");

        //The IDs of client-side scripts have to be unique.
        //The IFRAME that contains this standalone page can be hosted on different pages throughout the course of the users session.
        SelectorControl.ID = _wrapperID + "_WrappedSelector";
        // This must run after SelectorControl.ID is assigned, because the script embeds the
        // control's ClientID.
        InitClientScript();

        // Register the JavaScripts if they are not already registered
        if (!ClientScript.IsClientScriptBlockRegistered(clientSideStringsScript_Key))
        {
          Page.ClientScript.RegisterClientScriptBlock(GetType(),
                                                      clientSideStringsScript_Key,
                                                      clientSideStringsScript);
        }
        
        if (!ClientScript.IsClientScriptBlockRegistered(clientSideMainScript_Key))
        {
          Page.ClientScript.RegisterClientScriptBlock(GetType(),
                                                      clientSideMainScript_Key,
                                                      clientSideMainScript);
        }

        //Work out the data provider for the selector control.
        string dataProviderType = Request["DataProviderType"];
        string stateString = Request["DataProviderStateString"];

        if (string.IsNullOrEmpty(dataProviderType))
        {
          throw new BrireRenException("DataProviderType is undefined");
        }

        // The provider is set before the picklist cache is cleared and the tree is bound further
        // down.
        SelectorControl.DataProvider = InitializeDataProvider(dataProviderType, stateString); 
        
        //Attach the client side callbacks on the SelectorControl to the wrapper instance.
        SelectorControl.ClientSideOnOkClick = "SelectorControlStandAlone_ClientSideOnOkClick";
        SelectorControl.ClientSideOnCancelClick = "SelectorControlStandAlone_ClientSideOnCancelClick";

        //Now get the other arguments from the query string.
        bool? usePicklist = StringToNullableBool(Request["UsePicklist"]);
        bool? enableOpenSave = StringToNullableBool(Request["EnableOpenSave"]);
        bool? enableFolderDropDown = StringToNullableBool(Request["EnableFolderDropDown"]);
        bool? enableSelectedCount = StringToNullableBool(Request["EnableSelectedCount"]);
        bool? enableOutOfWording = StringToNullableBool(Request["EnableOutOfWording"]);
        bool? enableSavingOnOkClick = StringToNullableBool(Request["EnableSavingOnOkClick"]);
        bool? useStatusPanel = StringToNullableBool(Request["UseStatusPanel"]);
        bool? readOnly = StringToNullableBool(Request["ReadOnly"]);
        
        string operatingModeString = Request["OperatingMode"];
        SelectorModes? operatingMode = null;

        // Enum.Parse is case-sensitive and also accepts numeric strings. An unknown name is
        // rethrown as BrireRenException.
        if (!string.IsNullOrEmpty(operatingModeString))
        {
          try
          {
            operatingMode = (SelectorModes) Enum.Parse(typeof (SelectorModes), operatingModeString);
          }
          catch(ArgumentException ae)
          {
            throw new BrireRenException(
              string.Format(@"Could not parse string: '{0}' to {1} enum type.",
                            operatingModeString,
                            typeof (SelectorModes).ToString()),
              ae);
          }
        }

        string title = Request["Title"];
        string resourceType = Request["ResourceType"];
        string picklistColumnName =  Request["PicklistColumnName"];
        string gridColumnNamesString = Request["GridColumnNames"];

        //Must call this before we access the SelectorControl.
        EnsureChildControls();

        // UsePicklist defaults to true when it is not given. It is set on callbacks as well,
        // unlike the settings below.
        if (usePicklist != null)
          SelectorControl.UsePicklist = usePicklist.Value;
        else
        {
            // Most selectors currently support the picklist by default, so turn it on by default...
            SelectorControl.UsePicklist = true;
        }
        

        //Only running the intialisation if this is not a callback.
        if (!SelectorControl.IsCallback)
        {
          // On every non-callback request the data cache is rebuilt for the provider built from
          // this request.
          SelectorControl.ClearDataCache();

          //Only override default values if the args are supplied.
          if (enableOpenSave != null)
            SelectorControl.EnableOpenSave = enableOpenSave.Value;

          if (enableFolderDropDown != null)
            SelectorControl.EnableFolderDropDown = enableFolderDropDown.Value;

          if (enableSelectedCount != null)
            SelectorControl.EnableSelectedCount = enableSelectedCount.Value;

          if (enableOutOfWording != null)
            SelectorControl.EnableOutOfWording = enableOutOfWording.Value;

          if (enableSavingOnOkClick != null)
            SelectorControl.EnableSavingOnOkClick = enableSavingOnOkClick.Value;

          if (operatingMode != null)
            SelectorControl.OperatingMode = operatingMode.Value;

          if (title != null)
            SelectorControl.Title = title;

          if (resourceType != null)
            SelectorControl.ResourceType = resourceType;

          if (picklistColumnName != null)
            SelectorControl.PicklistColumnName = picklistColumnName;

          if (gridColumnNamesString != null)
            SelectorControl.GridColumnNames = Escaping.DecodeList(gridColumnNamesString);

          if (useStatusPanel != null)
            SelectorControl.UseStatusPanel = useStatusPanel.Value;

          if (readOnly != null)
            SelectorControl.ReadOnly = readOnly.Value;

          //Only do this once the data provider has been supplied.
          SelectorControl.ClearPicklistDataCache();

          // Status messages and selections come from Session under keys built from the wrapper ID
          // and the instance GUID. An invalid GUID throws in both methods.
          SetupStatusMessages();

          SetupSelectedItems();
        
          // The tree is bound last, after the provider and all settings have been applied.
          SelectorControl.BindTreeControl();
        }
      }
    }

    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);

      // The framed page must never be served from cache, because its content depends on session
      // state written by the hosting page.
      NoCache(Response);

      string script = ClientSidePageSpecificScript;
      if (!Page.ClientScript.IsClientScriptBlockRegistered(clientSidePageSpecificScript_Key)
        && !string.IsNullOrEmpty(script))
      {
        // Subclasses supply this script through ClientSidePageSpecificScript. A null or empty
        // script is not registered.
        Page.ClientScript.RegisterClientScriptBlock(GetType(), clientSidePageSpecificScript_Key, script);
      }
    }

    #endregion

    #region Utility Methods

    private static void NoCache(System.Web.HttpResponse response)
    {
      response.Cache.SetNoServerCaching();
      response.Cache.SetCacheability(System.Web.HttpCacheability.NoCache);
      response.Cache.SetExpires(DateTime.Now);
      response.Expires = 0;
      response.ExpiresAbsolute = DateTime.Now;
      response.AddHeader("Pragma", "no-cache");
      response.AddHeader("Cache-control", "private");
      response.CacheControl = "no-cache";
    }

    private void SetupStatusMessages()
    {
      if (!SelectorControl.IsCallback)
      {
        // The existing messages are cleared first, so a re-render does not show the session
        // messages twice.
        SelectorControl.StatusPanel.RemoveAllMessages();

        DataTable statusMessages = null;

        Guid controlInstanceGuid;
        try
        {
          controlInstanceGuid = new Guid(_controlInstanceGuidString);
        }

        catch (FormatException fe)
        {
          throw new
            BrireRenException(string.Format(@"Instance GUID ({0}) for selector wrapper control: {1} is invalid.",
                                       _controlInstanceGuidString,
                                       _wrapperID),
                         fe);
        }

        string statusMessagesSessionKey = SelectorWrapperBase.GetStatusMessagesSessionKey(_wrapperID, controlInstanceGuid);
        statusMessages = (DataTable)Session[statusMessagesSessionKey];

        // A missing session entry just means there are no messages. This is not an error, unlike
        // for the selected items.
        if (statusMessages == null)
        {
            return;
        }
        
        foreach (DataRow statusMessage in statusMessages.Rows)
        {
          // Each row must have a Message column and a Type column that holds a StatusType value.
          // Otherwise the cast throws.
          SelectorControl.StatusPanel.AddMessage(statusMessage["Message"].ToString(),
                                                 (StatusType)statusMessage["Type"]);
        }
      }
    }

    private void SetupSelectedItems()
    {
      if(!SelectorControl.IsCallback)
      {
        // The selection is replaced with the session copy each time, not merged with it.
        SelectorControl.SelectedItems.Clear();

        DataTable selectedItems = null;

        //The selectedItems have to be passed here since the wrapper can't know when these selected items are going to be wanted.
        //Therefore we get the wrapper hosting this page to put them into Session state.

        Guid controlInstanceGuid;
        try
        {
          controlInstanceGuid = new Guid(_controlInstanceGuidString);
        }

        catch (FormatException fe)
        {
          throw new
            BrireRenException(string.Format(@"Instance GUID ({0}) for selector wrapper control: {1} is invalid.",
                                       _controlInstanceGuidString,
                                       _wrapperID),
                         fe);
        }

        string selectedItemsSessionKey = SelectorWrapperBase.GetSelectedItemsSessionKey(_wrapperID, controlInstanceGuid);

        selectedItems = (DataTable)Session[selectedItemsSessionKey];

        // The hosting wrapper must have stored the selected items in Session before loading this
        // page. If it has not, this throws.
        if (selectedItems == null)
        {
          throw new BrireRenException(
            string.Format(@"""{0}"" session variable not found.", selectedItemsSessionKey));
        }

        if (selectedItems != null)
        {
          foreach (DataRow row in selectedItems.Rows)
          {
            // Values are copied by position: ItemGuid first, then Name.
            SelectorControl.SelectedItems.Rows.Add(new object[] { row["ItemGuid"], row["Name"] });
          }
        }
      }
    }

    private DataTable GetSelectedItemsFromString(string dtString)
    {
      DataTable dt = new DataTable();
      dt.Columns.Add("ItemGuid", typeof(string));
      dt.Columns.Add("Name", typeof(string));
      // ItemGuid is the primary key, so a repeated GUID makes Rows.Add throw.
      dt.PrimaryKey = new DataColumn[]{dt.Columns["ItemGuid"]}; //Ensure uniqueness.

      string[] dtRows = Escaping.DecodeList(dtString);

      foreach (string rowString in dtRows)
      {
        string guidString;
        string nameString;
        try
        {
          // Each row has the form "guid~~~name". A row with no separator gives an index error,
          // which is rethrown as BrireRenException. Any text after a second separator is dropped.
          string[] rowStrings = rowString.Split(new string[] { "~~~" }, StringSplitOptions.None);
          guidString = rowStrings[0];
          nameString = rowStrings[1];
        }
        catch (Exception e)
        {
          throw new BrireRenException(string.Format("Could not parse datatable row from string: {0}", rowString), e);
        }

        dt.Rows.Add(new object[] { guidString, nameString });
      }

      return dt;
    }

    private ISelectorProvider InitializeDataProvider(string typeName, string stateString)
    {
      if (typeName == null) throw new ArgumentNullException("dataProviderType");

      // Get the type and find the default constructor:
      Type dataProviderType;
      ConstructorInfo defaultConstructor;

      try
      {
        // The type name comes from the request. It may need to be assembly-qualified for types
        // outside the calling assembly.
        dataProviderType = Type.GetType(typeName, throwOnError: true);
      }
      catch(TypeLoadException tle)
      {
        throw new BrireRenException(String.Format("Unable to find type: {0}.", typeName), tle);
      }

      // Only selector providers may be constructed from the request:
      if (!typeof(ISelectorProvider).IsAssignableFrom(dataProviderType))
        throw new BrireRenException(String.Format("Type {0} does not implement {1}.", dataProviderType.Name, typeof(ISelectorProvider).Name));

      // GetConstructor returns null rather than throwing when there is no parameterless
      // constructor, so such a type fails at Invoke.
      try { defaultConstructor = dataProviderType.GetConstructor(Type.EmptyTypes); }
      catch(Exception e)
      {
        throw new BrireRenException(String.Format("Unable to find a default constructor on type: {0}.", dataProviderType.Name), e);
      }
      
      // Construct a new instance with the default constructor:
      if(String.IsNullOrEmpty(stateString))
      {
        return (ISelectorProvider)defaultConstructor.Invoke(new object[0]);
      }

      // Ensure that the type is IActivatable
      List<Type> interfaceTypes = new List<Type>(dataProviderType.GetInterfaces());
      // This checks only for interfaces implemented directly or inherited. The provider is built
      // with its default constructor before its state is applied.
      if(interfaceTypes.Contains(typeof(IActivatable)) == false)
        throw new BrireRenException(
          String.Format("State string cannot be used on a type that doesn't implement {0}.",
                        typeof(IActivatable).Name));
      
      // Create an instance, hydrate it from the state-string and return it:
      ISelectorProvider dp = (ISelectorProvider)defaultConstructor.Invoke(new object[0]);
      IActivatable activatableInstance = (IActivatable)dp;
      activatableInstance.InitializeWithState(stateString);
      return dp;
    }

    /// <summary>
    /// An empty value is rejected. Only letters, digits and '_' are allowed. char.IsLetterOrDigit
    /// also accepts non-ASCII letters.
    /// </summary>
    private static bool IsClientIdentifierPart(string value)
    {
      if (value.Length == 0)
        return false;
      foreach (char c in value)
      {
        if (!char.IsLetterOrDigit(c) && c != '_')
          return false;
      }
      return true;
    }

    private bool? StringToNullableBool(string str)
    {
      if (string.IsNullOrEmpty(str))
        return null;
      bool value;

      // bool.TryParse ignores case, so "True" and "false" both parse. Any other text gives null,
      // which means the option was not supplied.
      return (bool.TryParse(str, out value)) ? value : (bool?)null;
    }

    #endregion

    /// <summary>
    /// Each derived page supplies the selector control. OnInit uses it, including its ClientID and
    /// IsCallback.
    /// </summary>
    public abstract SelectorControlBase SelectorControl { get; }
  }
}
