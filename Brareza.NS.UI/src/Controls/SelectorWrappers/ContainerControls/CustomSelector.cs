/*
 * Hosts a custom selector control on a stand-alone page and configures it from request parameters.
 * During OnInit it runs the shared selector initialisation and creates a plugin web control from
 * the assembly-qualified type named in PluginType, optionally restored from PluginStateString. It
 * then wires the plugin's client-side hooks, applies the title, picklist and cache options, builds
 * the child control, and copies in the selected items that the opening wrapper left in session
 * state. OnLoad disables caching and registers any page script a subclass supplies.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Resources;
using System.Web.UI;
using System.Web.UI.WebControls;
using Brareza.NS;
using Brareza.NS.Utilities;
using Brareza.WebControls;
using Brareza.Resource;
using Brareza.NS.Exceptions;

namespace Brareza.NS.UI.Controls.SelectorWrappers.ContainerControls
{
	[System.Runtime.InteropServices.GuidAttribute("71AE0019-6EA2-4659-9BCC-ED4D56D33FCB")]
	public class CustomSelector : CompositeControl
	{
        /// <summary>
        /// Filled by SelectorBase.InitGeneric and combined with _wrapperID to form the session key
        /// for the selected items.
        /// </summary>
        private Guid _controlInstanceGuid;

        #region Resource Mgmt
        private BrarezaResourceManager _resMgr;
        protected BrarezaResourceManager ResMgr
        {
            get 
            {
                // Created on first use against the Localized resource type, so OnInit can use it
                // before anything else sets it up.
                if (_resMgr == null)
                {
                    _resMgr = new BrarezaResourceManager(typeof(Localized));
                }

                return _resMgr;
            }
        }
        #endregion

		/// <summary>
		/// Order matters here. InitGeneric fills the wrapper ID and instance Guid that the postback
		/// script and session lookup need. The plugin must exist before its hooks are attached.
		/// Child controls are built before the selected items are copied in.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);

            string wrapperIdSessionKey;
            SelectorBase.InitGeneric(this, Page, out wrapperIdSessionKey, out _controlInstanceGuid, out _wrapperID, SelectorControl, ResMgr);

            // A missing or empty PluginType parameter stops the page with an exception.
            string pluginTypeName = Page.Request["PluginType"];
            if (string.IsNullOrEmpty(pluginTypeName))
            {
                throw new BrireRenException("PluginType is undefined");
            }

            string pluginStateString = Page.Request["PluginStateString"];

            // sc and SelectorControl refer to the same instance.
            sc.Plugin = InitializePlugin(pluginTypeName, pluginStateString);
            HookupClientSideEvents(sc.Plugin, sc);

			// These are the default OK and Cancel handler names; OverrideClientSideOnOkClick may
			// later replace the OK handler.
			SelectorControl.ClientSideOnOkClick = "SelectorControlStandAlone_ClientSideOnOkClick";
			SelectorControl.ClientSideOnCancelClick = "SelectorControlStandAlone_ClientSideOnCancelClick";
            

            if (Page.IsPostBack)
            {
                SelectorBase.RegisterPostPostbackScript(this, _wrapperID, _controlInstanceGuid);
            }

			SelectorControl.EnableAddAllButton = false;

			// The cache is left untouched during callbacks. Otherwise it is cleared only when
			// ClearDataCacheOnLoad converts to true; a null result leaves the cache alone.
			if (!SelectorControl.IsCallback)
			{
                bool? clearDataCacheOnLoad = SelectorBase.StringToNullableBool(Page.Request["ClearDataCacheOnLoad"]);
                if (clearDataCacheOnLoad != null && clearDataCacheOnLoad.Value == true)
                {
                    SelectorControl.ClearDataCache();
                }
			}

            string title = Page.Request["Title"];
            // A Title parameter replaces the selector title even when empty; only its absence
            // keeps the default.
            if (title != null)
			{
				SelectorControl.Title = title;
			}

            // When the picklist is off, a grid plugin is forced to single selection and the OK
            // handler is swapped for one that reads the plugin's own selection.
            bool? usePicklist = SelectorBase.StringToNullableBool(Page.Request["UsePicklist"]);
            if (usePicklist != null)
            {
                SelectorControl.UsePicklist = (bool)usePicklist;
                
                // Allowing multiple selects when the picklist is not used can cause unexpected behavior, so
                // change AllowMultipleSelect and override the client side event.

                if (usePicklist == false)
                {
                    if (sc.Plugin is ICustomSelectorPluginGridControl)
                    {
                        ICustomSelectorPluginGridControl gridPlugin = (ICustomSelectorPluginGridControl)sc.Plugin;
                        gridPlugin.AllowMultipleSelect = false;
                    }

                    OverrideClientSideOnOkClick(sc.Plugin);
                }
            }

            // Construct child controls.
            EnsureChildControls();

            // Set up the control to show the selected items.
            SetupSelectedItems();
		}

        /// <summary>
        /// Initializes the plugin. The plugin type must have no parameter constructor and implement
        /// IActivatable (needed only if state string is specified).
        /// </summary>
        /// <param name="pluginTypeName"></param>
        /// <param name="stateString"></param>
        private WebControl InitializePlugin(string pluginTypeName, string stateString)
        {
            // Each failure raises BrireRenException naming the type: a name that cannot be
            // resolved, a type that is not a concrete WebControl, or an instance that cannot be
            // created.
            Type pluginType;

            // Get the type (from the assembly-qualified name).
            try
            {
                pluginType = Type.GetType(pluginTypeName);
            }
            catch (Exception ex)
            {
                throw new BrireRenException(string.Format(
                    "Could not load plugin type: {0}.", pluginTypeName), ex);
            }

            if (pluginType == null)
            {
                throw new BrireRenException(string.Format(
                    "Could not load plugin type: {0}. Ensure that the type name is assembly-qualified.", pluginTypeName));
            }

            if (!typeof(WebControl).IsAssignableFrom(pluginType) || pluginType.IsAbstract)
            {
                throw new BrireRenException(string.Format(
                    "Plugin type: {0} must be a non-abstract type derived from {1}.", pluginTypeName, typeof(WebControl).Name));
            }

            // Get the default constructor.
            ConstructorInfo constructorInfo;
            try
            {
                // GetConstructor returns null rather than throwing when no parameterless
                // constructor exists. On the state path, invoking that null yields the
                // NullReferenceException that is rewrapped below.
                constructorInfo = pluginType.GetConstructor(Type.EmptyTypes);
            }
            catch (Exception ex)
            {
                throw new BrireRenException(string.Format(
                    "Unable to find a default constructor on type: {0}.", pluginType.Name), ex);
            }

            if (string.IsNullOrEmpty(stateString))
            {
                // Do a simple instantiation and return.
                return (WebControl)constructorInfo.Invoke(new object[0]);
            }

            List<Type> interfaces = new List<Type>(pluginType.GetInterfaces());
            // A state string requires IActivatable, because the new instance is cast to it and
            // given the string.
            if (!interfaces.Contains(typeof(IActivatable)))
            {
                throw new BrireRenException(string.Format(
                    "State string cannot be used on a type that doesn't implement {0}.", typeof(IActivatable).Name));
            }

            WebControl newPlugin;
            try
            {
                newPlugin = (WebControl)constructorInfo.Invoke(new object[0]);
            }
            catch (NullReferenceException ex)
            {
                throw new BrireRenException(string.Format(
                    "Could not create a new instance of type: {0} because it has no 0-parameter constructor.", pluginTypeName), ex);
            }

            IActivatable activatablePlugin = (IActivatable)newPlugin;
            activatablePlugin.InitializeWithState(stateString);
            return newPlugin;
        }

        /// <summary>
        /// Only plugins that implement ICustomSelectorPluginControl and name a non-empty add-button
        /// handler change the wrapped selector's add-button callback.
        /// </summary>
        private void HookupClientSideEvents(WebControl plugin, CustomSelectorControl wrappedSelector)
        {
            // Hook up client-side events based on what's defined in the plugin.
            if (plugin is ICustomSelectorPluginControl)
            {
                ICustomSelectorPluginControl customPlugin = (ICustomSelectorPluginControl)plugin;

                if (!string.IsNullOrEmpty(customPlugin.CustomSelectorControlOnAddButtonClick))
                {
                    wrappedSelector.ClientSideOnAddButtonClick = customPlugin.CustomSelectorControlOnAddButtonClick;
                }
            }
        }
        
        /// <summary>
        /// When OnLoad() is called the control tree is built. Use this method to set properties of the controls based upon their type
		/// (such as databinding, navigate urls, assign values) because control's on Page are already defined.
        /// </summary>
		/// <param name="e"></param>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			// Turns off response caching before the subclass script is registered once under a
			// fixed key. A null or empty script registers nothing.
			SelectorBase.NoCache(Page.Response);

            string jsscript = ClientSidePageSpecificScript;
            if ((!Page.ClientScript.IsClientScriptBlockRegistered(clientSidePageSpecificScript_Key)) && (!string.IsNullOrEmpty(jsscript)))
            {
                Page.ClientScript.RegisterClientScriptBlock(GetType(), clientSidePageSpecificScript_Key, jsscript);
            }
		}

        /// <summary>
        /// Applies only when the plugin names a selection getter. The generated wrapper calls that
        /// getter, which must return objects with guid and name fields, copies them into the
        /// wrapper instance's Guid and name lists, and then calls the standard OK handler. The
        /// selector is then pointed at this wrapper function.
        /// </summary>
        private void OverrideClientSideOnOkClick(WebControl plugin)
        {
            if (plugin is ICustomSelectorPluginControl)
            {
                ICustomSelectorPluginControl customPlugin = (ICustomSelectorPluginControl)plugin;

                if (!string.IsNullOrEmpty(customPlugin.CustomSelectorControlGetSelection))
                {
                    string clientSideCustomSelectorScriptKey = "clientSideCustomSelectorScript";

                    // Reformat selection items from custom plugin to fit what selector expects (getSelectedGuids() and getSelectedNames()).
                    string clientSideCustomSelectorScript = string.Format(@"
<script language=""javascript"" type=""text/javascript"">
function CustomSelectorControlStandAlone_ClientSideOnOkClick() {{
  // Get selection from the plugin control and then call the base class's OK click handler.
  var selectedItems = {0}();
  var selectedGuids = [];
  var selectedNames = [];
  for (var i = 0; i < selectedItems.length; i++) {{
    selectedGuids.push(selectedItems[i]['guid']);
    selectedNames.push(selectedItems[i]['name']);
  }}

  g_SelectorWrapperInstance._setSelectedGuids(selectedGuids);
  g_SelectorWrapperInstance._setSelectedNames(selectedNames);
  SelectorControlStandAlone_ClientSideOnOkClick(true);
}}
</script>
",
                    customPlugin.CustomSelectorControlGetSelection);


                    SelectorControl.ClientSideOnOkClick = "CustomSelectorControlStandAlone_ClientSideOnOkClick";

                    if ((!Page.ClientScript.IsClientScriptBlockRegistered(clientSideCustomSelectorScriptKey)) && 
                        (!string.IsNullOrEmpty(clientSideCustomSelectorScript)))
                    {
                        Page.ClientScript.RegisterClientScriptBlock(GetType(), clientSideCustomSelectorScriptKey, clientSideCustomSelectorScript);
                    }
                }
            }
        }

        private string _wrapperID = string.Empty;
        private string _controlInstanceGuidString = string.Empty;
        /// <summary>
        /// Created along with this control, so SelectorControl can be used in OnInit before
        /// CreateChildControls adds it under the ID sc.
        /// </summary>
        private CustomSelectorControl sc = new CustomSelectorControl();

        private string clientSidePageSpecificScript_Key = "ClientSidePageSpecificScript"; 

        public CustomSelectorControl SelectorControl
        {
            get 
            { 
                return sc; 
            }
        }

        /// <summary>
        /// Subclasses override this to supply page script. The base returns null, so OnLoad
        /// registers nothing.
        /// </summary>
        public virtual string ClientSidePageSpecificScript
        {
            get { return null; }
        }

        protected override void CreateChildControls()
		{
            // Clearing first keeps a rebuild from adding sc twice.
            this.Controls.Clear();
            base.CreateChildControls();
            sc.ID = "sc";
            this.Controls.Add(sc);
            this.ChildControlsCreated = true;
		}

        /// <summary>
        /// Skipped during callbacks. Otherwise the selector's items are rebuilt from the DataTable
        /// stored in session under a key built from the wrapper ID and instance Guid, with each row
        /// supplying ItemGuid and Name.
        /// </summary>
        private void SetupSelectedItems()
        {
            if (!SelectorControl.IsCallback)
            {
                // Clear the initial selected items
                SelectorControl.SelectedItems.Clear();
                
                DataTable modifiedSelectedItems = null;
                string key = SelectorWrapperBase.GetSelectedItemsSessionKey(_wrapperID, _controlInstanceGuid);
                modifiedSelectedItems = (DataTable)Page.Session[key];
                // A missing table, such as after the session expires, puts an error status panel
                // in place of the selector and ends setup.
                if (modifiedSelectedItems == null)
                {
                    StatusPanelControl statusPanel = new StatusPanelControl();
                    statusPanel.AddMessage(ResMgr.GetString("SelectorBase_SessionExpiredError"), StatusType.Error);
                    this.Controls.Add(statusPanel);
                    this.Controls.Remove(sc);
                    return;
                }

                foreach (DataRow row in modifiedSelectedItems.Rows)
                {
                    SelectorControl.SelectedItems.Rows.Add(
                        new object[] { row["ItemGuid"], row["Name"] });
                }
            }
        }
	}
}
