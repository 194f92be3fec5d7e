/*
 * Emits, for one parent composite control, a script element that loads the JavaScript and CSS of
 * every type from the parent's class up to WebControlsCompositeControl, then builds the parent's
 * client-side object. OnInit records the parent's type. OnLoad reads its RenderCssAndJSFiles
 * attribute to choose JS, CSS or both, and hands the files to the script writer with the Page.
 * RenderBeginTag can write the same references inline. RenderEndTag turns the client objects,
 * events and raw scripts held in the three internal collections into a createObject_ function that
 * waits until every needed constructor and element exists, then creates and wires the object.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Brareza.WebControls;
using Brareza.NS.UI;
using Brareza.Profiling.CodeProfiling;
using System.Configuration;

namespace Brareza.NS.UI.Controls
{
    /// <summary>
    /// Renders as a script element, so everything RenderEndTag writes lands inside that element.
    /// The parent must be a WebControlsCompositeControl, because RenderEndTag casts it and the type
    /// walk stops only at that class.
    /// </summary>
    internal class WebControlsScriptManager : CompositeControl
    {
        #region Fields
        /// <summary>
        /// Both flags start on and are turned off only by the parent's RenderCssAndJSFiles
        /// attribute in OnLoad; with both off, no file is written.
        /// </summary>
        private bool renderCss = true;
        private bool renderJS = true;
        /// <summary>
        /// Every type visited by the walk, base first and without duplicates; each one becomes a
        /// window.Brareza_WebControls_ check in the generated guard.
        /// </summary>
        private IList<Type> controlTypes = new List<Type>();
        /// <summary>
        /// These three lists are read only in RenderEndTag, so entries added after it has run are
        /// never emitted.
        /// </summary>
        internal ClientObjectCollection ClientObjects = new ClientObjectCollection();
        internal ClientEventCollection ClientEvents = new ClientEventCollection();
        internal IList<string> ClientScripts = new List<string>();
        private Button btn1 = new Button();
        private bool isCallback = true;// do this so that control is rerendered</script> must be rendered as a part of the control
        #endregion

        #region Properties
        /// <summary>
        /// Set in OnInit and used by OnLoad and RenderBeginTag, so OnInit must run before both.
        /// </summary>
        private Type parentType;
        /// <summary>
        /// The class directly below WebControlsCompositeControl in the parent's chain; its name
        /// picks the client constructor, Brareza_WebControls_ plus that name.
        /// </summary>
        private Type firstType;
        #endregion

        #region Overrides
        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Script; }
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            // Added before the base call so it is written with the other attributes on the opening
            // script tag.
            Attributes.Add("type", "text/javascript");
            base.AddAttributesToRender(writer);
        }

        protected override void OnLoad(EventArgs e)
        {
            using (CodeProfiler.StartProfiling(this.GetType().FullName, "OnLoad"))
            {
                // Only attributes declared on the parent's own class are read, since inherit is
                // false. Matching is by the attribute class's short name, followed by a cast.
                object[] attrs = parentType.GetCustomAttributes(false);
                foreach (object attr in attrs)
                {
                    if (attr.GetType().Name == "RenderCssAndJSFiles")
                    {
                        if (!((RenderCssAndJSFiles)attr).RenderCssFile)
                        { renderCss = false; }
                        if (!((RenderCssAndJSFiles)attr).RenderJSFile)
                        { renderJS = false; }
                    }
                }//end foreach
                // Uses the overload without a writer, which passes only the Page to
                // WebControlsScriptWriter; it also fills controlTypes and firstType before
                // rendering needs them.
                RenderJSAndCss(parentType);
                base.OnLoad(e);
            }
        }

        /// <summary>
        /// This is called first
        /// </summary>
        /// <param name="e"></param>
        protected override void OnInit(EventArgs e)
        {
            parentType = Parent.GetType();
            base.OnInit(e);
        }

        public override void RenderBeginTag(HtmlTextWriter writer)
        {
            using (CodeProfiler.StartProfiling(this.GetType().FullName, "RenderBeginTag"))
            {
                if (!isCallback)//check to see in this is a callback
                {
                    foreach (string param in Page.Request.Params.AllKeys)
                    {
                        if (param != null
                            && param.StartsWith("Cart_")
                            && param.IndexOf("_Callback") > 0
                            )
                        {
                            isCallback = true;
                        }
                    }
                }
                // Each of the three cases makes the same call, writing the file references
                // straight into the output ahead of the opening script tag.
                if (isCallback)
                { RenderJSAndCss(parentType, writer); }
                else if (Page.IsCallback)
                { RenderJSAndCss(parentType, writer); }
                else if (Page.Header == null)// the page doesn not have a head. do this so the js gets included
                { RenderJSAndCss(parentType, writer); }
                base.RenderBeginTag(writer);
            }
        }

        public override void RenderEndTag(HtmlTextWriter writer)
        {
            using (CodeProfiler.StartProfiling(this.GetType().FullName, "RenderEndTag"))
            {
                // The JavascriptLogging section is optional; when it is absent or logging is off,
                // no log window code is emitted.
                JavascriptLogHandler settings = (JavascriptLogHandler)ConfigurationManager.GetSection("WebControls/JavascriptLogging");

                if (settings != null && settings.EnableLogging)
                {
                    writer.WriteLine("if(!window.aliSMLog && window.createAliSMLogWindow){createAliSMLogWindow();}");
                }

                //
                //We create our object here automatically if the control is using this to create 
                //all of it's client side objects.
                //
                if (((WebControlsCompositeControl)Parent).EnableScriptManager
                    && ((WebControlsCompositeControl)Parent).EnableClientSideObject)
                {
                    // Both parent switches must be on to get the object builder. The function name
                    // carries the parent's ClientID, so each control on a page gets its own
                    // builder, e.g. createObject_ctl00_Grid.
                    writer.WriteLine("function createObject_" + Parent.ClientID + "(){");
                    // The guard is a chain of expressions joined by && and closed by a final true,
                    // so it stays valid script even with no checks, e.g.
                    // if(window.Brareza_WebControls_WebControlsCompositeControl &&
                    // window.Brareza_WebControls_Grid && true).
                    writer.Write("if(");

                    foreach (Type type in controlTypes)
                    {
                        writer.Write("window.Brareza_WebControls_" + type.Name);
                        writer.Write(" && ");
                    }

                    // A client control of the ClientObject kind must exist as a window global
                    // named by its ClientID. An HTML element must be found by id, and is left out
                    // of the guard when its ClientID is null or empty.
                    foreach (ClientObject cos in ClientObjects.ClientObjects)
                    {
                        if (cos.type == ClientObject.ClientObjectType.ClientControl)
                        {
                            if (cos.controlType == ClientObject.ServerControlType.ClientObject)
                            {
                                writer.Write("window." + cos.serverControl.ClientID);
                                writer.Write(" && ");
                            }
                            else if (cos.controlType == ClientObject.ServerControlType.HtmlElement
                                && cos.serverControl.ClientID != string.Empty
                                && cos.serverControl.ClientID != null)
                            {
                                writer.Write("document.getElementById('" + cos.serverControl.ClientID + "')");
                                writer.Write(" && ");
                            }
                        }

                        if (cos.type == ClientObject.ClientObjectType.ClientDependancy)
                        {
                            // A dependency string is inserted as written, so it must be a valid
                            // JavaScript expression such as a global name.
                            writer.Write(cos.dependancyName);
                            writer.Write(" && ");
                        }
                    }

                    // Events bound to a server control wait for its element; events bound by a
                    // name string are not checked.
                    foreach (ClientEvent cevt in ClientEvents.ClientEvents)
                    {
                        if (cevt.control != null
                            && cevt.control.ClientID != string.Empty
                            && cevt.control.ClientID != null)
                        {
                            writer.Write("document.getElementById('" + cevt.control.ClientID + "')");
                            writer.Write(" && ");
                        }
                    }

                    writer.Write("true){\r\n");
                    // Writes a creation entry only when a log window exists on the page.
                    writer.WriteLine("if(window.aliSMLog) aliSMLog.innerHTML += \"<span style='font-weight: bold;'><span style='color: green;'>Creating: </span>" + Parent.GetType().ToString() + ":</span> " + Parent.ClientID + "<br />\";");

                    {
                        string param2 = string.Empty;

                        // The form's ClientID becomes a second constructor argument only when the
                        // page has a form; otherwise the constructor gets just the parent's
                        // ClientID.
                        if (Page.Form != null)
                            param2 += ", '" + Page.Form.ClientID + "'";

                        // Stores the new object in a window global named by the parent's ClientID,
                        // which is the same name another builder's guard checks for a ClientObject
                        // control.
                        writer.WriteLine("window." + Parent.ClientID + " = new Brareza_WebControls_" + firstType.Name + "('" + Parent.ClientID + "'" + param2 + ");");

                        // Entries are emitted in the order they were added, after the object
                        // exists. #thisObj in functions and member scripts becomes the parent's
                        // ClientID. A control member is assigned its window global or its element.
                        // Dependencies only feed the guard.
                        foreach (ClientObject cobj in ClientObjects.ClientObjects)
                        {
                            switch (cobj.type)
                            {
                                case ClientObject.ClientObjectType.ClientControl:
                                    if (cobj.controlType == ClientObject.ServerControlType.ClientObject)
                                        writer.WriteLine("window." + Parent.ClientID + "." + cobj.clientSideName + " = " + cobj.serverControl.ClientID + ";");
                                    else
                                        writer.WriteLine("window." + Parent.ClientID + "." + cobj.clientSideName + " = document.getElementById('" + cobj.serverControl.ClientID + "');");
                                    break;
                                case ClientObject.ClientObjectType.ClientFunction:
                                    writer.WriteLine(cobj.clientFunction.Replace("#thisObj", Parent.ClientID) + ";");
                                    break;
                                case ClientObject.ClientObjectType.ClientMember:
                                    writer.WriteLine("window." + Parent.ClientID + "." + cobj.clientSideName + " = " + cobj.clientScript.Replace("#thisObj", Parent.ClientID) + ";");
                                    break;
                                case ClientObject.ClientObjectType.ClientDependancy:
                                    break;
                            }//end switch
                        }//end foreach

                        // Holds the JavaScript expression for the target: a getElementById call
                        // for a server control, or the given name string as it is.
                        string elementName;
                        foreach (ClientEvent cevt in ClientEvents.ClientEvents)
                        {
                            if (cevt.control != null)
                            {
                                // A server control without an ID throws while rendering, with the
                                // type, event and action in the message.
                                if (cevt.control.ID == null)
                                {
                                    throw new Exception("To attach an event to an element it must have an ID assigned. Type = " + cevt.control.ToString() + ", Event = " + cevt.eventName + ", Action = " + cevt.action);
                                }
                                else
                                {
                                    elementName = "document.getElementById('" + cevt.control.ClientID + "')";
                                }
                            }
                            else
                            {
                                elementName = cevt.controlName;
                            }

                            // A handle with startAttached stores what addEvent returns in the
                            // handle. A handle without startAttached stores the bare function so
                            // it can be attached later. No handle with startAttached just calls
                            // addEvent. An event with neither writes nothing. In actions, #thisObj
                            // becomes the parent's ClientID and #element the element expression.
                            if (cevt.actionHandle != null
                                && cevt.startAttached)
                            {
                                writer.Write(cevt.actionHandle.Replace("#thisObj", Parent.ClientID) + " = ");
                                writer.Write("addEvent(" + elementName + ", '" + cevt.eventName + "', ");
                                writer.Write("function(e){" + cevt.action.Replace("#thisObj", Parent.ClientID).Replace("#element", elementName) + "}");
                                writer.WriteLine(");");
                            }
                            else if (cevt.actionHandle != null
                                && !cevt.startAttached)
                            {
                                writer.Write(cevt.actionHandle.Replace("#thisObj", Parent.ClientID) + " = ");
                                writer.Write("function(e){" + cevt.action.Replace("#thisObj", Parent.ClientID).Replace("#element", elementName) + "}");
                                writer.WriteLine(";");
                            }
                            else if (cevt.startAttached)
                            {
                                writer.Write("addEvent(" + elementName + ", '" + cevt.eventName + "', ");
                                writer.Write("function(e){" + cevt.action.Replace("#thisObj", Parent.ClientID).Replace("#element", elementName) + "}");
                                writer.WriteLine(");");
                            }
                        }
                        // When any check fails, the builder logs a retry and schedules itself
                        // again after 300 ms, repeating for as long as the guard fails.
                        writer.WriteLine("}else{");
                        writer.WriteLine("if(window.aliSMLog) aliSMLog.innerHTML += \"<span style='font-weight: bold;'><span style='color: darkorange;'>Retrying</span>: " + Parent.GetType().ToString() + ":</span> " + Parent.ClientID + "<br/>\";");
                        writer.WriteLine("window.setTimeout('createObject_" + Parent.ClientID + "()', 300);}");
                        writer.WriteLine("}");
                        // The builder is called once right away. The raw client scripts follow it
                        // and run once, whether or not the object was created on that first try.
                        writer.WriteLine("createObject_" + Parent.ClientID + "();");

                        foreach (string cScripts in ClientScripts)
                        {
                            writer.WriteLine(cScripts);
                        }
                    }
                }//end if
                base.RenderEndTag(writer);
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Writes the file references inline. Recursion on BaseType happens before writing, so base
        /// classes come first. E.g. for Grid : ListBase : WebControlsCompositeControl, the order is
        /// WebControlsCompositeControl, ListBase, Grid; controlTypes holds those three and
        /// firstType becomes ListBase.
        /// </summary>
        private void RenderJSAndCss(Type type, HtmlTextWriter writer)
        {
            //This will call all JS and CSS in the right order.
            if (type != typeof(WebControlsCompositeControl))
            {
                RenderJSAndCss(type.BaseType, writer);
            }

            // With both flags on, JS and CSS are written together; with one on, the matching
            // writer is used. With both off nothing is written, but the type is still recorded.
            if (renderCss && renderJS)
            {
                WebControlsScriptWriter.WriteJSAndCSS(type, writer, Page);
            }
            else if (renderJS)
            {
                WebControlsScriptWriter.WriteJS(type, writer, Page);
            }
            else if (renderCss)
            {
                WebControlsScriptWriter.WriteCSS(type, writer, Page);
            }

            // The walk runs both in OnLoad and during rendering, so the Contains check keeps each
            // type once.
            if (!controlTypes.Contains(type))
            {
                controlTypes.Add(type);
            }

            if (type.BaseType == typeof(WebControlsCompositeControl))
            {
                firstType = type;
            }
        }

        /// <summary>
        /// Same walk and recording as the overload above, but it passes only the Page to
        /// WebControlsScriptWriter instead of a writer.
        /// </summary>
        private void RenderJSAndCss(Type type)
        {
            //This will call all JS and CSS in the right order.
            if (type != typeof(WebControlsCompositeControl))
            {
                RenderJSAndCss(type.BaseType);
            }

            if (renderCss && renderJS)
            {
                WebControlsScriptWriter.WriteJSAndCSS(type, Page);
            }
            else if (renderJS)
            {
                WebControlsScriptWriter.WriteJS(type, Page);
            }
            else if (renderCss)
            {
                WebControlsScriptWriter.WriteCSS(type, Page);
            }
            if (!controlTypes.Contains(type))
            {
                controlTypes.Add(type);
            }

            if (type.BaseType == typeof(WebControlsCompositeControl))
            {
                firstType = type;
            }
        }
        #endregion

        #region Nested Classes
        /// <summary>
        /// Every entry goes into one list tagged with its kind, so RenderEndTag emits controls,
        /// members and functions in the order they were added.
        /// </summary>
        internal class ClientObjectCollection
        {
            internal IList<ClientObject> ClientObjects = new List<ClientObject>();

            internal int Count { get { return ClientObjects.Count; } }

            internal void AddControl(string clientSideName, Control serverControl, ClientObject.ServerControlType controlType)
            {
                ClientObject clientControlObj = new ClientObject(clientSideName, serverControl, controlType);
                clientControlObj.type = ClientObject.ClientObjectType.ClientControl;
                ClientObjects.Add(clientControlObj);
            }

            /// <summary>
            /// The script becomes the value of the named member on the client object; #thisObj in
            /// it is replaced by the parent's ClientID.
            /// </summary>
            internal void ModifyClientObject(string clientSideMember, string clientScript)
            {
                ClientObject clientControlObj = new ClientObject(clientSideMember, clientScript);
                clientControlObj.type = ClientObject.ClientObjectType.ClientMember;
                ClientObjects.Add(clientControlObj);
            }

            /// <summary>
            /// The script is emitted as its own statement after the object is created.
            /// </summary>
            internal void ExecuteScript(string clientScript)
            {
                ClientObject clientControlObj = new ClientObject(clientScript);
                clientControlObj.type = ClientObject.ClientObjectType.ClientFunction;
                ClientObjects.Add(clientControlObj);
            }

            /// <summary>
            /// The expression is only added to the guard and is never emitted as a statement.
            /// </summary>
            internal void AddDependancy(string dependancy)
            {
                ClientObject clientControlObj = new ClientObject(dependancy);
                clientControlObj.type = ClientObject.ClientObjectType.ClientDependancy;
                ClientObjects.Add(clientControlObj);
            }
        }

        /// <summary>
        /// A Control overload waits for the element by its client id, while a string overload uses
        /// the string as a JavaScript expression. Three arguments give an attached event with no
        /// handle, four add a handle with startAttached true, and five set both.
        /// </summary>
        internal class ClientEventCollection
        {
            internal IList<ClientEvent> ClientEvents = new List<ClientEvent>();

            internal int Count { get { return ClientEvents.Count; } }

            internal void Add(Control element, string eventName, string script)
            {
                ClientEvent cEvent = new ClientEvent(element, eventName, script);

                ClientEvents.Add(cEvent);
            }

            internal void Add(string element, string eventName, string script)
            {
                ClientEvent cEvent = new ClientEvent(element, eventName, script);

                ClientEvents.Add(cEvent);
            }

            internal void Add(Control element, string eventName, string script, string scriptHandle)
            {
                ClientEvent cEvent = new ClientEvent(element, eventName, script, scriptHandle, true);

                ClientEvents.Add(cEvent);
            }

            internal void Add(string element, string eventName, string script, string scriptHandle)
            {
                ClientEvent cEvent = new ClientEvent(element, eventName, script, scriptHandle, true);

                ClientEvents.Add(cEvent);
            }

            internal void Add(Control element, string eventName, string script, string scriptHandle, bool startAttached)
            {
                ClientEvent cEvent = new ClientEvent(element, eventName, script, scriptHandle, startAttached);

                ClientEvents.Add(cEvent);
            }

            internal void Add(string element, string eventName, string script, string scriptHandle, bool startAttached)
            {
                ClientEvent cEvent = new ClientEvent(element, eventName, script, scriptHandle, startAttached);

                ClientEvents.Add(cEvent);
            }
        }

        /// <summary>
        /// One class serves all four kinds. Which fields are read depends on type, which the
        /// collection sets after construction.
        /// </summary>
        internal class ClientObject
        {
            internal enum ClientObjectType
            {
                ClientControl,
                ClientMember,
                ClientFunction,
                ClientDependancy
            }

            internal enum ServerControlType
            {
                ClientObject,
                HtmlElement
            }

            internal Control serverControl;
            internal string clientSideName;
            internal string clientScript;
            internal string clientFunction;
            internal string dependancyName;
            internal ClientObjectType type;
            internal ServerControlType controlType;

            internal ClientObject(string clientSideName, Control serverControl, ServerControlType controlType)
            {
                this.serverControl = serverControl;
                this.clientSideName = clientSideName;
                this.controlType = controlType;
            }

            internal ClientObject(string clientSideMember, string clientScript)
            {
                this.clientScript = clientScript;
                this.clientSideName = clientSideMember;
            }

            /// <summary>
            /// Fills both fields from one string because this constructor serves both functions and
            /// dependencies; the type set afterwards decides which field is read.
            /// </summary>
            internal ClientObject(string theString)
            {
                this.clientFunction = theString;
                this.dependancyName = theString;
            }
        }

        /// <summary>
        /// These constructors set either control or controlName. RenderEndTag uses control when it
        /// is present.
        /// </summary>
        internal class ClientEvent
        {
            internal Control control;
            internal string eventName;
            internal string action;
            internal string controlName;
            internal string actionHandle;
            /// <summary>
            /// Defaults to true so the three-argument constructors attach the handler immediately.
            /// </summary>
            internal bool startAttached = true;

            internal ClientEvent(Control control, string eventName, string action)
            {
                this.control = control;
                this.eventName = eventName;
                this.action = action;
            }

            internal ClientEvent(string controlName, string eventName, string action)
            {
                this.controlName = controlName;
                this.eventName = eventName;
                this.action = action;
            }

            internal ClientEvent(Control control, string eventName, string action, string actionHandle, bool startAttached)
            {
                this.control = control;
                this.eventName = eventName;
                this.action = action;
                this.actionHandle = actionHandle;
                this.startAttached = startAttached;
            }

            internal ClientEvent(string controlName, string eventName, string action, string actionHandle, bool startAttached)
            {
                this.controlName = controlName;
                this.eventName = eventName;
                this.action = action;
                this.actionHandle = actionHandle;
                this.startAttached = startAttached;
            }
        }
        #endregion
    }
}
