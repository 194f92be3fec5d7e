/*
 * Tracks whether the page has unsaved changes in a hidden field that posts back with the form, and
 * hands that state to a client-side object. CreateChildControls must run before the field is used,
 * which is why the properties call EnsureChildControls. OnPreRender registers a submit statement
 * that flags the client object as submitted. RenderBeginTag then adds a MessagingControl and
 * passes ScriptManager the hidden field, the callbacks, the prompt message and the resource
 * strings.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Resources;
using System.Reflection;

namespace Brareza.WebControls
{
	[ToolboxData("<{0}:PageDirtyControl runat=server></{0}:PageDirtyControl>")]
	[ToolboxBitmap(typeof(PageDirtyControl),"PageDirtyControl.PageDirtyControl.bmp")]
    [Guid("97C8B624-4343-4a5d-9D0A-85A60FDCAC02")]
    [Designer(typeof(PageDirtyControlDesigner))]
    [RenderCssAndJSFiles(false, true)]
    public class PageDirtyControl : BrarezaCompositeControl
    {
        /// <summary>
        /// The field initializer runs inside the constructor, so ReflectedType is this control's
        /// type, and the resources are looked up by that type.
        /// </summary>
        private ResourceManager rm = new ResourceManager(MethodInfo.GetCurrentMethod().ReflectedType);
        /// <summary>
        /// Holds "true" or "false" as text, so the dirty state survives a postback.
        /// </summary>
        private HiddenField dirtyState = new HiddenField();
        /// <summary>
        /// Replaced by the NavigationPrompt resource when the child controls are created.
        /// </summary>
        private string message = string.Empty;

        public PageDirtyControl() 
        {
            EnableScriptManager = true;
        }

        #region Properties

        [Description("Gets or sets a flag that indiciates if a page been modified since it was saved."), Localizable(false), Category("Brareza"), Bindable(true), DefaultValue("")]
        public bool Dirty
        {
            // The comparison ignores case, so "True" reads as dirty, while an empty or any other
            // value reads as clean.
            get { EnsureChildControls(); return dirtyState.Value.ToLower() == "true" ? true : false; }
            set { EnsureChildControls(); dirtyState.Value = value.ToString().ToLower(); }
        }

        [Description("Gets or sets the message to display to users when the user navigates away from the page when it is dirty."), Category("Brareza"), Bindable(true), DefaultValue(""), Localizable(false)]
        private string Message
        {
            get { return message; }
            set { message = value; }
        }

        [Description("Gets or sets the client-side command to execute when the page is flagged as dirty."), Category("Brareza"), Bindable(true), DefaultValue(""), Localizable(false)]
        public string ClientSideOnDirty
        {
            get { EnsureChildControls(); return _ClientSideOnDirty; }
            set { EnsureChildControls(); _ClientSideOnDirty = value; }
        }
        /// <summary>
        /// While null, RenderBeginTag sends nothing, so the client object keeps its own value.
        /// </summary>
        string _ClientSideOnDirty = null;
        [Description("Gets or sets the client-side command to execute when the page is flagged as clean."), Category("Brareza"), Bindable(true), DefaultValue(""), Localizable(false)]
        public string ClientSideOnClean
        {
            get { EnsureChildControls(); return _ClientSideOnClean; }
            set { EnsureChildControls(); _ClientSideOnClean = value; }
        }
        string _ClientSideOnClean = null;

        #endregion Properties

        #region Methods

        #region Framework Overrides

        protected override void CreateChildControls()
        {
            message = rm.GetString("NavigationPrompt");
            // A fixed ID keeps the hidden field's name stable across requests, so its posted value
            // restores Dirty.
            dirtyState.ID = "DirtyState";
  			Controls.Add(dirtyState);
            
			base.CreateChildControls();
		}

        protected override void OnPreRender(EventArgs e)
        {
            // The key is built from ClientID, so each control instance registers once. The window
            // check stops the statement from failing when the client object is absent.
            Page.ClientScript.RegisterOnSubmitStatement(typeof(string), ClientID+"_onsubmit", "if(window."+ClientID+") window."+ClientID+".submitted = true;");

            base.OnPreRender(e);
        }

        public override void RenderBeginTag(HtmlTextWriter writer)
        {
            // Create the messaging control instance
            MessagingControl messaging = new MessagingControl();
            // The control is created and added during rendering, after PreRender has run.
            messaging.ID = "msg1";
            Controls.Add(messaging);

            // Define the "overriding function" for managing the message
            writer.WriteLine("<script type='text/javascript'>function "+ClientID+"_manualPrompt(){return "+ClientID+".manualPrompt();}</script>");
            // Registration is guarded, so nothing happens on pages where window.messagingControl
            // is undefined.
            ScriptManager.ClientObjects.ExecuteScript("if(window.messagingControl) window.messagingControl.registerHandler(\"NavigateRequest\", #thisObj_manualPrompt)");

            // Inform the client object of the hidden field
            ScriptManager.ClientObjects.AddControl("dirtyBox", dirtyState, Brareza.WebControls.ScriptManager.ClientObject.ServerControlType.HtmlElement);
            
            // Inform the client object of the prompt message
            ScriptManager.ClientObjects.ModifyClientObject("dirty", this.Dirty.ToString().ToLower());

            // The value is wrapped in double quotes, so the client object receives a string
            // literal rather than code to evaluate.
            if(ClientSideOnDirty != null) ScriptManager.ClientObjects.ModifyClientObject("clientSideOnDirty", "\""+ClientSideOnDirty+"\"");
            if(ClientSideOnClean != null) ScriptManager.ClientObjects.ModifyClientObject("clientSideOnClean", "\""+ClientSideOnClean+"\"");

            ScriptManager.ClientObjects.ModifyClientObject("message", "\""+message+"\"");

            // If a postback arrives with the hidden field at "true", the client object is switched
            // to dirty as soon as the page loads.
            if(Dirty) ScriptManager.ClientObjects.ExecuteScript("#thisObj.setDirty()");

            // Get the messaging control on the client
            ScriptManager.ClientObjects.AddControl("messagingControl", messaging,Brareza.WebControls.ScriptManager.ClientObject.ServerControlType.ClientObject);
                
            // These resource strings are passed as quoted literals.
            ScriptManager.ClientObjects.ModifyClientObject("okToCloseString1", "\""+rm.GetString("okToClose1")+"\"");
            ScriptManager.ClientObjects.ModifyClientObject("okToCloseString2", "\""+rm.GetString("okToClose2")+"\"");
            ScriptManager.ClientObjects.ModifyClientObject("okToCloseString3", "\""+rm.GetString("okToClose3")+"\"");

            // Add this control to the client-side environment
            ScriptManager.ClientObjects.ExecuteScript("window.awc_pageDirtyControl = #thisObj");

            // While the begin tag is written, the element's id becomes ClientID plus "_dom", which
            // leaves the bare ClientID for the script object the submit statement reads as
            // window.ClientID. The ID is restored right afterwards.
            this.ID += "_dom";
            base.RenderBeginTag(writer);
            this.ID =  this.ID.Replace("_dom","");
        }
        #endregion Framework Overrides

        #endregion Methods
    }
}
