using System;
using Brareza.WebControls;
using Brareza.NS.Utilities;
using Brareza.NS.Presentation;
using System.Web.UI;
using Brareza.NS;

namespace Brareza.NS.UI.Controls
{
/**********************************************************************
 *
 * NOTE: This control has been added as a helper to bridge PageTitleControls with the Tree Control.
 *
 **********************************************************************/

[System.Runtime.InteropServices.Guid("09C76EF6-4E32-4691-9823-B577039C18B2")]
public class PageTitleTreeHookupControl : System.Web.UI.WebControls.WebControl, INamingContainer
{
    // These are the names of the Javascript functions that get called when
    // the page title changes.  The jsFunctionName base gets prefixed onto
    // this if ChainExistingClientSideHandler is true.
    private const string jsFunctionNameBase = "PageTitleTreeHookupControl_PageTitleChanged";

    #region Script Vars/Templates

    // The script template we use to create the javascript callback code OnPreRender
    private const string clientSideObjectScript_Key = "PageTitleTreeHookupControl_Script";
    /// <summary>
    /// {0} is the chained call to the previous handler, or empty. {1} is the function name. Literal
    /// braces are doubled for String.Format.
    /// </summary>
    private const string clientSideObjectScriptTemplate = @"
<script language=""javascript"" type=""text/javascript"">
<!-- PageTitleTreeHookupControl -->
<!--

/*
 * Handler to be called when the PageTitleControl has its name changed.
 */
var {1} = function(newName) {{
  if (typeof(top.MessagingCtrl_SendMessage) != 'undefined' && top.MessagingCtrl_SendMessage != null) {{
    top.MessagingCtrl_SendMessage('refreshnode', null);
  }}

{0}

}}

// -->
<!-- End PageTitleTreeHookupControl -->
</script>
";

    /// <summary>
    /// Calls the previous handler only if that global is truthy. The name is pasted into script as
    /// is.
    /// </summary>
    private const string clientSideChainedFunctionScriptTemplate = @"
if({0}) {0}(newName);
";

    #endregion

    public PageTitleTreeHookupControl ()
    {
    }

    #region Properties
    /// <summary>
    /// The ID (NOT the ClientID) of the PageTitleControl you want to bridge..
    /// </summary>
    public string PageTitleControlID
    {
        get
        {
            return this._pageTitleControlID;
        }
        set
        {
            if (this.PageTitleControl != null)
            {
                throw new InvalidOperationException ("Can't set PageTitleControlID if PageTitleControl has already been assigned a value.");
            }
            this._pageTitleControlID = value;
        }
    }

    /// <summary>
    /// The PageTitleControl instance you want to bridge..
    /// </summary>
    public PageTitleControl PageTitleControl
    {
        get
        {
            return this._pageTitleControl;
        }
        set
        {
            if (this.PageTitleControlID != null)
            {
                throw new InvalidOperationException ("Can't set PageTitleControl if PageTitleControlID has already been assigned a value.");
            }
            this._pageTitleControl = value;
        }
    }

    /// <summary>
    /// Chains the existing client side handler.  But ONLY if the ClientSideOnTitleChanged has already been set.
    /// Otherwise, we replace with our original handler default.
    /// </summary>
    public bool ChainExistingClientSideHandler
    {
        get
        {
            return this.chainExistingClientSideHandler;
        }
        set
        {
            if (value != this.chainExistingClientSideHandler)
            {
                this.chainExistingClientSideHandler = value;
                if (value)
                {
                    string postfix = Guid.NewGuid ().ToString ("N");
                    this.localJsFunctionNameTitle = jsFunctionNameBase + "_Title_" + postfix;
                    this.localJsFunctionNameDescription = jsFunctionNameBase + "_Description_" + postfix;
                }
                else
                {
                    this.localJsFunctionNameTitle = jsFunctionNameBase;
                    this.localJsFunctionNameDescription = jsFunctionNameBase;
                }
            }
        }
    }
    #endregion


    #region Subscription
    /// <summary>
    /// Subscribes to control updates.
    /// </summary>
    /// <param name="controlToSubscribeTo">The control to subscribe to.</param>
    public void SubscribeToControlUpdates (PageTitleControl controlToSubscribeTo)
    {
        SubscribeToControlUpdates (controlToSubscribeTo, true); // Default to true to maintain backwards compatibility.
    }

    /// <summary>
    /// Subscribes to control updates.
    /// </summary>
    /// <param name="controlToSubscribeTo">The control to subscribe to.</param>
    /// <param name="subscribeToDescriptionChanged">Subscribe to the client-side description event.</param>
    public void SubscribeToControlUpdates (PageTitleControl controlToSubscribeTo, bool subscribeToDescriptionChanged)
    {
        // The check skips re-subscribing to our own name, so the old handler is not replaced by
        // ourselves, which would make it call itself.
        if (controlToSubscribeTo.ClientSideOnTitleChanged != this.localJsFunctionNameTitle)
        {
            this.chainedClientSideTitleChangedHandler = controlToSubscribeTo.ClientSideOnTitleChanged;
            controlToSubscribeTo.ClientSideOnTitleChanged = this.localJsFunctionNameTitle;
        }

        if (subscribeToDescriptionChanged && controlToSubscribeTo.ClientSideOnDescriptionChanged != this.localJsFunctionNameDescription)
        {
            this.chainedClientSideDescriptionChangedHandler = controlToSubscribeTo.ClientSideOnDescriptionChanged;
            controlToSubscribeTo.ClientSideOnDescriptionChanged = this.localJsFunctionNameDescription;
        }
    }
    #endregion

    #region OnPreRender
    /// <summary>
    /// Raises the PreRender event.
    /// </summary>
    /// <param name="e">The e.</param>
    protected override void OnPreRender (EventArgs e)
    {
        if (this.PageTitleControlID == null && this.PageTitleControl == null)
        {
            throw new InvalidOperationException ("No PageTitleControl (ID or instance) has been given.");
        }

        // Grab the PageTitleControl that we want to bridge with the Tree
        PageTitleControl pageTitleControl;
        if (this.PageTitleControl == null)
        {
            Control foundControl = this.Page.FindControl (this.PageTitleControlID);
            if (foundControl == null)
            {
                throw new InvalidOperationException (string.Format ("Control with ID: {0} was not found.", PageTitleControlID));
            }
            pageTitleControl = foundControl as PageTitleControl;
            if (pageTitleControl == null)
            {
                throw new InvalidOperationException (string.Format ("Control with ID: {0} is not a PageTitleControl.", PageTitleControlID));
            }
        }
        else
        {
            pageTitleControl = this.PageTitleControl;
        }

        // Subscribe to the PageTitleControl's updated event.
        bool subscribeToDescriptionChanged = false;
        this.SubscribeToControlUpdates(pageTitleControl, subscribeToDescriptionChanged);

        // Register our client side js callback function.
        string chainedFunctionScript;
        if (this.chainExistingClientSideHandler)
        {
            // Handle title (name) changed.
            if (!string.IsNullOrEmpty(this.chainedClientSideTitleChangedHandler))
            {
                chainedFunctionScript = string.Format(PageTitleTreeHookupControl.clientSideChainedFunctionScriptTemplate, this.chainedClientSideTitleChangedHandler);
            }
            else
            {
                chainedFunctionScript = string.Empty;
            }
            RegisterClientScriptBlock(
                this.GetType (),
                this.localJsFunctionNameTitle,
                string.Format(PageTitleTreeHookupControl.clientSideObjectScriptTemplate, chainedFunctionScript, localJsFunctionNameTitle));

            // Handle Description changed.
            if(subscribeToDescriptionChanged)
            {
                if (!string.IsNullOrEmpty(this.chainedClientSideDescriptionChangedHandler))
                {
                    chainedFunctionScript = string.Format(PageTitleTreeHookupControl.clientSideChainedFunctionScriptTemplate, this.chainedClientSideDescriptionChangedHandler);
                }
                else
                {
                    chainedFunctionScript = string.Empty;
                }
                RegisterClientScriptBlock(
                    this.GetType(),
                    this.localJsFunctionNameDescription,
                    string.Format(PageTitleTreeHookupControl.clientSideObjectScriptTemplate, chainedFunctionScript, localJsFunctionNameDescription));
            }
        }
        else
        {
            // Without chaining, every instance shares one key and function name, so only the first
            // registration is emitted.
            RegisterClientScriptBlock (
                this.GetType (),
                clientSideObjectScript_Key,
                string.Format (PageTitleTreeHookupControl.clientSideObjectScriptTemplate, string.Empty, jsFunctionNameBase));
        }

        // Set the control Display=none.
        this.Style[HtmlTextWriterStyle.Display] = "none";

        base.OnPreRender (e);
    }
    #endregion

    #region Client Registration Support
    /// <summary>
    /// Registers the client script block.
    /// </summary>
    /// <param name="type">The type.</param>
    /// <param name="key">The key.</param>
    /// <param name="script">The script.</param>
    protected void RegisterClientScriptBlock (Type type, string key, string script)
    {
        if (!Page.ClientScript.IsClientScriptBlockRegistered (key))
        {
            Page.ClientScript.RegisterClientScriptBlock (type, key, script);
        }
    }
    #endregion

    #region Member Vars
    private string _pageTitleControlID;
    private PageTitleControl _pageTitleControl;
    private bool chainExistingClientSideHandler;

    // These are set when the ChainExistingClientSideHandler = true;
    private string chainedClientSideTitleChangedHandler;
    private string chainedClientSideDescriptionChangedHandler;
    private string localJsFunctionNameTitle = jsFunctionNameBase;
    private string localJsFunctionNameDescription = jsFunctionNameBase;
    #endregion
}

}
