/*
 * Serves as a base composite control that spots callback posts by scanning request keys, refuses
 * IDs containing '<', and injects client script during pre-render. The script covers a page-wide
 * version number and, when a configuration section enables it, a browser-side registry to which
 * each control adds an object holding its public property values. Each script is added as a
 * LiteralControl child. An empty client-script block registered under the same key only marks that
 * script as already emitted, so later controls on the page skip it. The ScriptManager field is
 * added last, just before the base pre-render runs.
 */
using System;
using System.ComponentModel.Design;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Brareza.Common;

namespace Brareza.WebControls
{
    [Guid("955E7E44-4C19-4734-A893-8D2302D1CF34"), RenderCssAndJSFiles(false, true)]
    public class BrarezaCompositeControl : CompositeControl
    {
        internal bool EnableScriptManager = false;
        System.Resources.ResourceManager rm;

        public BrarezaCompositeControl() : base()
        {
            // GetCurrentMethod here is this constructor, so the resource manager is always keyed
            // to BrarezaCompositeControl, even for derived controls.
            rm = new ResourceManager(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType);            
        }

        /// <summary>
        /// True when any request parameter key (query string, form, cookies or server variables)
        /// starts with "Cart_" and contains "_Callback", for example "Cart_Grid1_Sort_Callback";
        /// null keys are skipped.
        /// </summary>
        public bool IsCallback
        {
            get
            {
                bool isCallback = false;
                string[] keys = this.Context.Request.Params.AllKeys;
                foreach (string testKey in keys)
                {
                    if (testKey != null && testKey.StartsWith("Cart_") && testKey.IndexOf("_Callback") > 0)
                    {
                        isCallback = true;
                        break;
                    }
                }

                return isCallback;
            }
        }

        /// <summary>
        /// Gets or sets the server control identifier.
        /// </summary>
        /// <returns>The server control identifier. The default is <see cref="F:System.String.Empty"></see>.</returns>
        public override string ID
        {
            get
            {
                return base.ID;
            }
            set
            {
                if (value.IndexOf('<') >= 0)
                {
                    throw new Exception("IDs cannot contain '<' characters.");
                }
                base.ID = value;
            }
        }

        internal ScriptManager ScriptManager = new ScriptManager();
        internal bool EnableClientSideObject = true;
        /// <summary>
        /// Narrows IsCallback to this control: the ClientID has '$', '{', '}' and ':' turned into
        /// underscores and must appear as "Cart_&lt;id&gt;_&lt;letters or digits&gt;_Callback". For
        /// example, ClientID "ctl00$Cart1" matches the key "Cart_ctl00_Cart1_Refresh_Callback".
        /// </summary>
        public bool CausedCallback
        {
            get
            {
                if (IsCallback)
                {
                    bool isCallback = false;
                    string searchKey = this.ClientID.Replace("$", "_").Replace("{", "_").Replace("}", "_").Replace(":", "_");
                    // The pattern is unanchored and the ClientID is not regex-escaped, so the
                    // match can fall anywhere inside a longer key.
                    System.Text.RegularExpressions.Regex callbackFilter = new System.Text.RegularExpressions.Regex("Cart_" + searchKey + "_[a-zA-Z0-9]*_Callback");
                    string[] keys = this.Context.Request.Params.AllKeys;
                    foreach (string testKey in keys)
                    {
                        if (testKey != null && callbackFilter.IsMatch(testKey))
                        {
                            isCallback = true;
                            break;
                        }
                    }

                    return isCallback;
                }
                return false;
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            ClientScriptManager cs = this.Page.ClientScript;

            // HTML and JScript escaping helpers are registered on every pre-render, whether or not
            // the property list below is enabled.
            Escaping.RegisterEscapingFunctions(cs, new EscapeFor[] { EscapeFor.Html, EscapeFor.JScript });

            // Only the first control on the page that reaches this point emits the version script;
            // any failure is swallowed so pre-render continues.
            if (!this.Page.ClientScript.IsClientScriptBlockRegistered(typeof(string), "awcVersionNumber"))
            {
                try
                {
                    StringBuilder mb = new StringBuilder();
                    mb.AppendLine("<script type=\"text/javascript\">");
                    mb.AppendLine("	window.awcVersionNumber = '" + ResourceDealer.AssemblyVersion + "';");
                    mb.AppendLine("</script>");
                    Controls.Add(new LiteralControl(mb.ToString()));

                    this.Page.ClientScript.RegisterClientScriptBlock(typeof(string), "awcVersionNumber", "");
                }
                catch (Exception)
                {
                }
            }

            // Yields null when the WebControls/AWCList section is absent, which turns off the
            // whole property-publishing block.
            JavascriptControlList controlList = (JavascriptControlList)System.Configuration.ConfigurationManager.GetSection("WebControls/AWCList");
            if (controlList != null && controlList.EnableList)
            {
                


                if (!this.Page.ClientScript.IsClientScriptBlockRegistered(typeof(string), "awcList"))
                {
                    try
                    {
                        StringBuilder mb = new StringBuilder();
                        // The script guard keeps an existing awcList array from being replaced if
                        // this block appears more than once.
                        mb.AppendLine("<script type=\"text/javascript\">if(!window.awcList){window.awcList = new Array();}</script>");
                        Controls.Add(new LiteralControl(mb.ToString()));

                        this.Page.ClientScript.RegisterClientScriptBlock(typeof(string), "awcList", "");
                    }
                    catch (Exception)
                    {
                    }
                }


                // DeclaredOnly limits this to properties declared on the concrete type; inherited
                // ones are handled by the base-type pass below.
                PropertyInfo[] properties = this.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);

                if (!this.Page.ClientScript.IsClientScriptBlockRegistered(typeof(string), "awcList" + this.ClientID))
                {
                    try
                    {
                        // This is an exact type test, so classes derived from TabControl still
                        // emit the script.
                        if (this.GetType() != typeof(TabControl))
                        {
                            StringBuilder mb = new StringBuilder();
                            mb.AppendLine("<script type=\"text/javascript\">");
                            // The generated function first runs after 3000 ms and retries every
                            // 500 ms until window.awcList exists. It then ensures a window object
                            // named after the ClientID, pushes it onto awcList and sets string
                            // fields such as ServerProp_Width.
                            mb.AppendLine("setTimeout(\"loadAWCProps" + this.ClientID + "()\",3000);");
                            mb.AppendLine("function loadAWCProps" + this.ClientID + "() {");
                            mb.AppendLine("if (typeof(window.awcList) == 'undefined') { setTimeout(\"loadAWCProps" + this.ClientID + "()\",500);\r\nreturn; }\r\n");
                            mb.AppendLine("if (typeof(" + this.ClientID + ") == 'undefined') { window." + this.ClientID + " = new Object(); }\r\nwindow." + this.ClientID + ".clientId = '" + this.ClientID + "';\r\n");
                            mb.AppendLine("window.awcList.push(" + this.ClientID + ");");
                            mb.AppendLine(this.ClientID + ".ServerProp_ControlType = '" + this.GetType().ToString() + "';");
                            foreach (PropertyInfo pi in properties)
                            {
                                try
                                {
                                    // Properties whose value is null are left out. Getters that
                                    // throw, including indexed properties read without an index,
                                    // are skipped silently by the catch.
                                    if (pi.GetValue(this, null) != null)
                                    {
                                        mb.AppendLine(this.ClientID + ".ServerProp_" + pi.Name + " = '" + HttpUtility.JavaScriptStringEncode(pi.GetValue(this, null).ToString()) + "';");
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }

                            // Names are compared by their simple name. When the direct base is
                            // neither class, only that one base level adds its declared
                            // properties; properties from higher ancestors are not emitted.
                            if (this.GetType().BaseType.Name != "BrarezaCompositeControl" && this.GetType().BaseType.Name != "SelectorControlBase")
                            {
                                PropertyInfo[] baseTypeProperties = this.GetType().BaseType.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                                foreach (PropertyInfo pi in baseTypeProperties)
                                {
                                    try
                                    {
                                        if (pi.GetValue(this, null) != null)
                                        {
                                            mb.AppendLine(this.ClientID + ".ServerProp_" + pi.Name + " = '" + HttpUtility.JavaScriptStringEncode(pi.GetValue(this, null).ToString()) + "';");
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        // Here a failing getter leaves its name inside a script
                                        // comment instead of being hidden.
                                        mb.AppendLine("/*");
                                        mb.AppendLine(pi.Name);
                                        mb.AppendLine(" */");
                                    }
                                }
                            }

                            mb.AppendLine("}</script>");
                            Controls.Add(new LiteralControl(mb.ToString()));

                            this.Page.ClientScript.RegisterClientScriptBlock(typeof(string), "awcList" + this.ClientID, "");
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            // Added after the literal scripts, so it renders after them among this control's
            // children.
            Controls.Add(ScriptManager);

            base.OnPreRender(e);
        }
    }
}
