/*
 * Base composite web control that detects callback requests by scanning request parameter keys
 * and, during prerender, injects client script as literal child controls. Each script block is
 * guarded by registering an empty client script block under its key, so the page-wide version and
 * awcList setup blocks come from the first control to prerender, while the property block is keyed
 * by ClientID. The property block is written only when the WebControls/AWCList section exists and
 * enables the list, and copies public property values onto a client object named by ClientID.
 */
using System;
using System.Text;

using System.Web.UI;
using System.Web.UI.WebControls;
using System.Reflection;

namespace Brareza.NS.UI.Controls
{
	/// <summary>
	/// Class for AWS controls that are based on custom composite controls
	/// </summary>
    [Obsolete( "This class will either be removed or made internal to the platform." )]
    [Brareza.WebControls.RenderCssAndJSFiles(false, true)]
    [System.Runtime.InteropServices.Guid("E483EE72-E9E6-498e-967D-793D96E6B871")]
	public class WebControlsCompositeControl : CompositeControl
	{
        /// <summary>
        /// Added to Controls at the end of OnPreRender, after any injected literal scripts.
        /// </summary>
        internal WebControlsScriptManager ScriptManager = new WebControlsScriptManager();
        internal bool EnableScriptManager;
        internal bool EnableClientSideObject = true;

        /// <summary>
        /// Is this a callback request
        /// </summary>
        public bool IsCallback
        {
            get
            {
                bool retVal = false;

                // Any non-null key starting with Cart_ and containing _Callback marks the request
                // as a callback, for example Cart_grid1_Sort_Callback; the check is not tied to
                // this control.
                foreach (string str in Context.Request.Params.AllKeys)
                {
                    if (str != null)
                    {
                        if ((str.StartsWith("Cart_")) && (str.IndexOf("_Callback") > 0))
                        {
                            retVal = true;
                            break;
                        }
                    }
                }

                return retVal;
            }
        }

        /// <summary>
        /// Did the callback party on this object
        /// </summary>
        public bool CausedCallback
        {
            get
            {
                if (IsCallback)
                {
                    bool retVal = false;

                    // The characters $, {, } and : become underscores, so ctl00$Grid gives the
                    // pattern Cart_ctl00_Grid_[a-zA-Z0-9]*_Callback, matching a key such as
                    // Cart_ctl00_Grid_Sort_Callback; IsMatch is unanchored, so the match may sit
                    // anywhere in the key.
                    string clientRef = ClientID.Replace("$", "_").Replace("{", "_").Replace("}", "_").Replace(":", "_");

                    string regEx = "Cart_" + clientRef + "_[a-zA-Z0-9]*_Callback";

                    System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(regEx);

                    foreach (string str in Context.Request.Params.AllKeys)
                    {
                        if (str != null)
                        {
                            if (r.IsMatch(str))
                            {
                                retVal = true;
                                break;
                            }
                        }
                    }

                    return retVal;
                }
                else
                {
                    return false;
                }

            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            StringBuilder Html = new StringBuilder();

            // The key uses typeof(string), so this check is shared by every control on the page
            // that uses the same key, not held per class.
            if (!Page.ClientScript.IsClientScriptBlockRegistered(typeof(string), "awcVersionNumber"))
            {
                try
                {
                    Html = new StringBuilder();
                    Html.AppendLine("<script type=\"text/javascript\">");
                    Html.AppendLine("\twindow.awcVersionNumber = '" + WebControlsResourceDealer.AssemblyVersion + "';");
                    Html.AppendLine("</script>");

                    Controls.Add(new LiteralControl(Html.ToString()));

                    // The empty block is only a marker; the script itself travels in the literal
                    // added above, and any exception in this block is swallowed.
                    Page.ClientScript.RegisterClientScriptBlock(typeof(string), "awcVersionNumber", "");
                }
                catch (Exception)	{ }
            }

            // A missing section, or one with EnableList false, skips both awcList blocks; the
            // version script and ScriptManager are still added.
            Brareza.WebControls.JavascriptControlList myConfig = (Brareza.WebControls.JavascriptControlList)System.Configuration.ConfigurationManager.GetSection("WebControls/AWCList");

            if (myConfig != null)
            {
                if (myConfig.EnableList == true)
                {
                    if (!Page.ClientScript.IsClientScriptBlockRegistered(typeof(string), "awcList"))
                    {
                        try
                        {
                            Html = new StringBuilder();
                            Html.AppendLine("<script type=\"text/javascript\">if(!window.awcList){window.awcList = new Array();}</script>");

                            Controls.Add(new LiteralControl(Html.ToString()));

                            Page.ClientScript.RegisterClientScriptBlock(typeof(string), "awcList", "");
                        }
                        catch (Exception) { }
                    }

                    // Only public instance properties declared on the runtime type itself are read
                    // here; inherited ones come from the extra level below.
                    PropertyInfo[] myPropInfo = GetType().GetProperties(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public);

                    if (!Page.ClientScript.IsClientScriptBlockRegistered(typeof(string), "awcList" + ClientID))
                    {
                        try
                        {
                            // The comparison is by exact type, so only TabControl itself is
                            // skipped and its subclasses still emit the block.
                            if (GetType() != typeof(Brareza.WebControls.TabControl))
                            {
                                Html = new StringBuilder();
                                Html.AppendLine("<script type=\"text/javascript\">");
                                // The generated function is named loadAWCProps plus ClientID and
                                // runs 1500 ms after the script is parsed; it pushes the client
                                // object named by ClientID onto awcList and sets ServerProp_
                                // fields on it.
                                Html.AppendLine("setTimeout(\"loadAWCProps" + ClientID + "()\",1500);");
                                Html.AppendLine("function loadAWCProps" + ClientID + "() {");
                                Html.AppendLine("window.awcList.push(" + ClientID + ");");
                                Html.AppendLine(ClientID + ".ServerProp_ControlType = '" + GetType() + "';");

                                foreach (PropertyInfo myInfo in myPropInfo)
                                {
                                    // A getter that throws, such as an indexed property read with
                                    // no index arguments, skips only that property.
                                    try
                                    {
                                        if (myInfo.GetValue(this, null) != null)
                                        {
                                            // Each value's ToString has double and single quotes
                                            // turned into backslash-double-quote, semicolons
                                            // backslash-escaped and script rewritten as xscript
                                            // before it is put between single quotes.
                                            Html.AppendLine(ClientID + ".ServerProp_" + myInfo.Name + " = '" + myInfo.GetValue(this, null).ToString().Replace("\"", "\\\"").Replace("'", "\\\"").Replace(";", "\\;").Replace("script", "xscript") + "';");
                                        }
                                    }
                                    catch (Exception) { }

                                }

                                // One extra level of inherited properties is added unless the
                                // direct base is named "BrarezaCompositeControl". Getter
                                // exceptions here are not caught per property, so one failure
                                // stops the whole block.
                                if (GetType().BaseType.Name != "BrarezaCompositeControl")
                                {
                                    PropertyInfo[] myPropInfo2 = GetType().BaseType.GetProperties(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public);

                                    foreach (PropertyInfo myInfo in myPropInfo2)
                                    {
                                        if (myInfo.GetValue(this, null) != null)
                                        {
                                            Html.AppendLine(ClientID + ".ServerProp_" + myInfo.Name + " = '" + myInfo.GetValue(this, null).ToString().Replace("\"", "\\\"").Replace("'", "\\\"").Replace(";", "\\;").Replace("script", "xscript") + "';");
                                        }
                                    }

                                }

                                Html.AppendLine("}</script>");

                                Controls.Add(new LiteralControl(Html.ToString()));

                                // Keyed by ClientID, so each control emits its property block at
                                // most once per page.
                                Page.ClientScript.RegisterClientScriptBlock(typeof(string), "awcList" + ClientID, "");
                            }
                        }
                        catch (Exception) { }
                    }
                }
            }

            // Added on every prerender regardless of configuration, and before base.OnPreRender
            // runs.
            Controls.Add(ScriptManager);

            base.OnPreRender(e);
        }
	}
}
