/*
 * Emits the client script that lets a page call a web service method, and renders only its Text
 * value as visible output. During pre-render it loads four script templates from a lazily created
 * resource manager. It fills each template with the method name and related values and registers
 * it under a key prefixed by WebServiceMethod. Two go in as client script blocks and two as
 * startup scripts, plus a fixed pair of include tags registered once per page. A second control
 * using the same method adds nothing new.
 */
namespace Brareza.NS.UI.Controls
{
	using System;
	using System.Resources;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.ComponentModel;
    using Threading = System.Threading;
    using System.Xml.Serialization;
    using Brareza.NS.Logging;
    using Brareza.Common;
    using Brareza.NS.Utilities;



    /// <summary>
    /// This is the control used for all calls to the Brareza Web service.
    /// </summary>    
	[ToolboxData("<{0}:WebServiceUtilityCtrl runat=server></{0}:WebServiceUtilityCtrl>"), System.Runtime.InteropServices.Guid("c2811ea0-f551-401c-ac77-d06c8d5dbae9"), Obsolete("This class will either be removed or made internal to the platform."), DefaultProperty("Text")]

    public class WebServiceUtilityCtrl : WebControl
    {         
        [NonSerialized]BrarezaResourceManager m_resMgr;
        
        /// <summary>
        /// Passed as argument {1} to the web-service block template.
        /// </summary>
        public string WebServiceIncludes="/Brareza/NS/Includes/";
        /// <summary>
        /// Argument {0} of every template and the prefix of every registration key, so controls
        /// need distinct values to get their own scripts.
        /// </summary>
        public string WebServiceMethod;
        /// <summary>
        /// Appended after a slash to either the application path or "/Brareza/NS" to form the
        /// service address in the script block.
        /// </summary>
        public string WebServicePath = "Console.asmx?WSDL";
        
        private string text;

        
        /// <summary>
        /// For method "GetItems" this yields "GetItems_IsReady", which is passed to the script
        /// block template as argument {2}.
        /// </summary>
        public string ClientSideTestFunc
        {
            get
            {
                return WebServiceMethod + "_" + "IsReady";
            }
        }

        /// <summary>
        /// Returns JavaScript source text ending in a semicolon, not an object, e.g.
        /// document.getElementById("GetItems_WebService");
        /// </summary>
        public string ClientSideWebServiceObject
        {
            get
            {
                return string.Format("document.getElementById(\"{0}\");", WebServiceMethod + "_WebService");
            }
        }
        #region extra - Publics
        [Category("Appearance"), DefaultValue(""), Bindable(true)]
        public string Text
        {
            get
            {
                return text;
            }
            set
            {
                text = value;
            }
        }
        #endregion

        /// <summary>
        /// Registering during pre-render puts the blocks in place before the page renders. The
        /// startup script is queued before the web-service block, and both are startup scripts.
        /// </summary>
        protected override void OnPreRender(System.EventArgs e)            
        {
            RenderScriptVarsBlock(this.ResourceMgr);
            RenderScriptBlock(this.ResourceMgr);
            RenderStartupScriptBlock(this.ResourceMgr); 
            RenderWebServiceBlock(this.ResourceMgr);
            
            base.OnPreRender(e);
        }

        protected void RenderScriptVarsBlock(ResourceManager rm)
        {
            string scriptVarBlock = rm.GetString("ScriptVarsBlock_nonlocalized");

            // A missing or empty template throws InvalidOperationException out of pre-render; the
            // other three render methods apply the same check.
            if (scriptVarBlock == null || scriptVarBlock.Length == 0)
            {
                throw new InvalidOperationException("ScriptVarsBlock resource not found"); 
            }

            scriptVarBlock = string.Format(scriptVarBlock, WebServiceMethod);

            string key = WebServiceMethod + "_" + "ScriptVarsBlock"; 

            if (!Page.ClientScript.IsClientScriptBlockRegistered(typeof(WebServiceUtilityCtrl), key))
            {
                this.Page.ClientScript.RegisterClientScriptBlock(
                    typeof(WebServiceUtilityCtrl),
                    key,
                    scriptVarBlock
                );
            }
        }

        protected void RenderScriptBlock(ResourceManager rm)
        {
            string scriptBlock = rm.GetString("ScriptBlock_nonlocalized");

            if (scriptBlock == null || scriptBlock.Length == 0)
            {
                throw new InvalidOperationException("Script resource not found"); 
            }

            // The address depends on UseLocalWebServices. With application path "/app/" it is
            // "/app/Console.asmx?WSDL", and a root path "/" trims to empty, giving
            // "/Console.asmx?WSDL". Otherwise the address is "/Brareza/NS/Console.asmx?WSDL".
            scriptBlock = string.Format(scriptBlock, WebServiceMethod, ((Common.UIUtilities.UseLocalWebServices())?Page.Request.ApplicationPath.TrimEnd('/'): "/Brareza/NS") + "/" + WebServicePath, ClientSideTestFunc);

            string key = WebServiceMethod + "_" + "ScriptBlockt"; 

            if (!Page.ClientScript.IsClientScriptBlockRegistered(typeof(WebServiceUtilityCtrl), key))
            {
                this.Page.ClientScript.RegisterClientScriptBlock(
                    typeof(WebServiceUtilityCtrl),
                    key,
                    scriptBlock
                );
            }
        }


        protected void RenderWebServiceBlock(ResourceManager rm)
        {
            string webServiceBlock = rm.GetString("WebServiceBlock_nonlocalized");

            if (webServiceBlock == null || webServiceBlock.Length == 0)
            {
                throw new InvalidOperationException("WebServiceBlock resource not found"); 
            }

            webServiceBlock = string.Format(webServiceBlock, WebServiceMethod, WebServiceIncludes);

            string key = WebServiceMethod + "_" + "WebServiceBlock"; 

            // Startup scripts form a separate registration list from client script blocks, which
            // is why this check uses IsStartupScriptRegistered.
            if (!Page.ClientScript.IsStartupScriptRegistered(typeof(WebServiceUtilityCtrl), key))
            {
                this.Page.ClientScript.RegisterStartupScript(
                    typeof(WebServiceUtilityCtrl),
                    key,
                    webServiceBlock
                );
            }
            // These include paths are fixed and use neither WebServiceIncludes nor the application
            // path. Their constant key registers them once per page, whatever the method.
            string associatedScript = 
                "\r\n<script language=\"javascript\" src=\"/Brareza/NS/includes/XMLHttpRequest.js\" type=\"text/javascript\"></script>" + "\r\n" + 			
                                                @"<script language=""javascript"" src=""/Brareza/NS/includes/webservicecall.js"" type=""text/javascript""></script>";

            // Register the associated script if not already registered
            if (!Page.ClientScript.IsClientScriptBlockRegistered(typeof(WebServiceUtilityCtrl), "_JSWebServiceBlock"))
            {
                this.Page.ClientScript.RegisterClientScriptBlock(
                    typeof(WebServiceUtilityCtrl),
                    "_JSWebServiceBlock",
                    associatedScript
                );
            }
        }


        protected void RenderStartupScriptBlock(ResourceManager rm)
        {
            string startupScriptBlock = rm.GetString("StartupScriptBlock_nonlocalized");

            if (startupScriptBlock == null || startupScriptBlock.Length == 0)
            {
                throw new InvalidOperationException("StartupScript resource not found"); 
            }

            startupScriptBlock = string.Format(startupScriptBlock, WebServiceMethod);

            string key = WebServiceMethod + "_" + "StartupScriptBlock"; 

            if (!Page.ClientScript.IsStartupScriptRegistered(typeof(WebServiceUtilityCtrl), key))
            {
                this.Page.ClientScript.RegisterStartupScript(
                    typeof(WebServiceUtilityCtrl),
                    key,
                    startupScriptBlock
                );
            }
        }


		protected override void Render(HtmlTextWriter output)			
		{
            // Writes the raw Text with no surrounding tag. Text is a plain field rather than view
            // state, so it must be set on every request to appear.
            output.Write(this.Text); 
		}

        
        private BrarezaResourceManager ResourceMgr {
            get {
				// The lock stops concurrent callers from each creating a manager; the one instance
				// is then reused for all four templates.
				lock(this) {
					if (m_resMgr == null) {
						m_resMgr = (BrarezaResourceManager)BrarezaResourceManager.GetResourceManager();
                    }
	            }

                return m_resMgr;
			}
        }
    }

    /// <summary>
    /// Plain holder for a tab's URL, name and id, each defaulting to an empty string.
    /// </summary>
    [Obsolete("Please use the tab containers available in Brareza.WebControls.")]
    public class TabItem
	{
        public string url = string.Empty;
        public string tabName = string.Empty;
        public string tabId = string.Empty;
	}
}
