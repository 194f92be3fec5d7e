// Stand-in for the ComponentArt.Web.UI CallBack control: renders its content in a div and, when the
// client posts back to it (form field ca_cb = its UniqueID, parameters in ca_p), raises Callback and
// answers with the handler's output alone. Written from the web parts' callers.
using System;
using System.IO;
using System.Web;
using System.Web.UI;

namespace ComponentArt.Web.UI
{
    public class CallBackEventArgs : EventArgs
    {
        /// <summary>Joins several parameters into one string where a control takes only one.</summary>
        public const string ParameterSeparator = "\u001f";

        public CallBackEventArgs(HtmlTextWriter output) { Output = output; }
        public HtmlTextWriter Output { get; set; }
        public string Parameter { get; set; }
        public string[] Parameters { get; set; }
    }

    /// <summary>Holds the controls a CallBack shows until its first callback replaces them.</summary>
    [ParseChildren(false), PersistChildren(true)]
    public class CallBackContent : Control, INamingContainer
    {
    }

    [ParseChildren(true), PersistChildren(false)]
    public class CallBack : BaseControl
    {
        public delegate void CallbackEventHandler(object sender, CallBackEventArgs e);

        internal const string CallbackField = "ca_cb";
        internal const string ParameterField = "ca_p";

        private CallBackContent content;

        public event CallbackEventHandler Callback;

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public CallBackContent Content
        {
            get { return content; }
            set
            {
                if (content != null) Controls.Remove(content);
                content = value;
                if (content != null) Controls.Add(content);
            }
        }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public ClientTemplate LoadingPanelClientTemplate { get; set; }
        public bool Debug { get; set; }
        public string ClientSideOnCallbackComplete { get; set; }

        /// <summary>Whether the current request is a callback of any CallBack on the page.</summary>
        public bool IsCallback
        {
            get { return RequestedCallback(Context) != null; }
        }

        /// <summary>Whether the current request is a callback of this control.</summary>
        public bool CausedCallback
        {
            get { return RequestedCallback(Context) == UniqueID; }
        }

        internal static string RequestedCallback(HttpContext context)
        {
            if (context == null) return null;
            try { return context.Request.Params[CallbackField]; }
            catch (HttpException) { return null; }
        }

        internal static string[] RequestedParameters(HttpContext context)
        {
            string[] values = context.Request.Form.GetValues(ParameterField) ?? context.Request.QueryString.GetValues(ParameterField);
            return values ?? new string[0];
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (CausedCallback)
            {
                StringWriter sw = new StringWriter();
                HtmlTextWriter output = new HtmlTextWriter(sw);
                CallBackEventArgs args = new CallBackEventArgs(output);
                args.Parameters = RequestedParameters(Context);
                args.Parameter = string.Join(CallBackEventArgs.ParameterSeparator, args.Parameters);
                OnCallback(args);
                output.Flush();
                HttpResponse response = Context.Response;
                response.Clear();
                response.ContentType = "text/html";
                response.Write(sw.ToString());
                response.End();
            }
        }

        protected virtual void OnCallback(CallBackEventArgs args)
        {
            if (Callback != null) Callback(this, args);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            AddAttributesToRender(writer);
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            RenderChildren(writer);
            writer.RenderEndTag();
            if (!string.IsNullOrEmpty(ClientSideOnCallbackComplete) && ClientEvents.CallbackComplete == null)
                ClientEvents.CallbackComplete = new ClientEvent(ClientSideOnCallbackComplete);
            RenderClientObject(writer, JsString(UniqueID));
            // callback(p1, p2, ...) posts the parameters and puts the answer in the div.
            writer.Write("<script type=\"text/javascript\">(function(o){o.callback=o.Callback=function(){var f=new FormData(),i,x=new XMLHttpRequest();f.append('" + CallbackField + "',o.data);for(i=0;i<arguments.length;i++)f.append('" + ParameterField + "',arguments[i]);"
                + "var d=document.getElementById(o.id);" + (LoadingPanelClientTemplate != null ? "d.innerHTML=" + JsString(LoadingPanelClientTemplate.Text) + ";" : "")
                + "x.open('POST',location.href,true);x.onload=function(){d.innerHTML=x.responseText;if(o.events.CallbackComplete)o.events.CallbackComplete(o,null);};x.send(f);};})(window['" + ClientID + "']);</script>");
        }
    }
}
