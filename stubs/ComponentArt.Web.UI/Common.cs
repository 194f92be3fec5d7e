// Stand-in for the ComponentArt.Web.UI shared pieces (client events, client templates, enums, namespaces)
// that the web parts call; written from their callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ComponentArt.Web.UI.DesignTime { internal static class NamespaceMarker { } }
namespace ComponentArt.Web.UI.Extensions { internal static class NamespaceMarker { } }
namespace ComponentArt.Web.UI.Interfaces { internal static class NamespaceMarker { } }

namespace ComponentArt.Web.UI
{
    public enum InheritBool { Inherit, True, False }
    public enum TextAlign { Left, Center, Right }

    /// <summary>The name (or inline body) of a client-side function run on an event.</summary>
    public class ClientEvent
    {
        public ClientEvent() { }
        public ClientEvent(string eventHandler) { EventHandler = eventHandler; }
        public string EventHandler { get; set; }
    }

    /// <summary>The client events of a control, written to its client object as handler names.</summary>
    public class ClientEvents
    {
        private readonly Dictionary<string, ClientEvent> events = new Dictionary<string, ClientEvent>();
        private ClientEvent Get(string name) { ClientEvent e; events.TryGetValue(name, out e); return e; }
        private void Set(string name, ClientEvent e) { events[name] = e; }

        public ClientEvent CallbackComplete { get { return Get("CallbackComplete"); } set { Set("CallbackComplete", value); } }
        public ClientEvent BeforeCallback { get { return Get("BeforeCallback"); } set { Set("BeforeCallback", value); } }
        public ClientEvent CallbackError { get { return Get("CallbackError"); } set { Set("CallbackError", value); } }
        public ClientEvent ItemSelect { get { return Get("ItemSelect"); } set { Set("ItemSelect", value); } }
        public ClientEvent ItemUnSelect { get { return Get("ItemUnSelect"); } set { Set("ItemUnSelect", value); } }
        public ClientEvent ItemClick { get { return Get("ItemClick"); } set { Set("ItemClick", value); } }
        public ClientEvent ItemDoubleClick { get { return Get("ItemDoubleClick"); } set { Set("ItemDoubleClick", value); } }
        public ClientEvent ItemUpdate { get { return Get("ItemUpdate"); } set { Set("ItemUpdate", value); } }
        public ClientEvent ItemBeforeUpdate { get { return Get("ItemBeforeUpdate"); } set { Set("ItemBeforeUpdate", value); } }
        public ClientEvent ItemDelete { get { return Get("ItemDelete"); } set { Set("ItemDelete", value); } }
        public ClientEvent ItemBeforeDelete { get { return Get("ItemBeforeDelete"); } set { Set("ItemBeforeDelete", value); } }
        public ClientEvent ItemCheckChange { get { return Get("ItemCheckChange"); } set { Set("ItemCheckChange", value); } }
        public ClientEvent GroupExpand { get { return Get("GroupExpand"); } set { Set("GroupExpand", value); } }
        public ClientEvent GroupCollapse { get { return Get("GroupCollapse"); } set { Set("GroupCollapse", value); } }
        public ClientEvent ColumnResize { get { return Get("ColumnResize"); } set { Set("ColumnResize", value); } }
        public ClientEvent ColumnReorder { get { return Get("ColumnReorder"); } set { Set("ColumnReorder", value); } }
        public ClientEvent NodeSelect { get { return Get("NodeSelect"); } set { Set("NodeSelect", value); } }
        public ClientEvent NodeCheckChange { get { return Get("NodeCheckChange"); } set { Set("NodeCheckChange", value); } }
        public ClientEvent NodeExpand { get { return Get("NodeExpand"); } set { Set("NodeExpand", value); } }
        public ClientEvent NodeCollapse { get { return Get("NodeCollapse"); } set { Set("NodeCollapse", value); } }
        public ClientEvent NodeRename { get { return Get("NodeRename"); } set { Set("NodeRename", value); } }
        public ClientEvent NodeMove { get { return Get("NodeMove"); } set { Set("NodeMove", value); } }
        public ClientEvent NodeBeforeMove { get { return Get("NodeBeforeMove"); } set { Set("NodeBeforeMove", value); } }
        public ClientEvent NodeMouseDoubleClick { get { return Get("NodeMouseDoubleClick"); } set { Set("NodeMouseDoubleClick", value); } }
        public ClientEvent ContextMenu { get { return Get("ContextMenu"); } set { Set("ContextMenu", value); } }
        public ClientEvent TabSelect { get { return Get("TabSelect"); } set { Set("TabSelect", value); } }
        public ClientEvent Load { get { return Get("Load"); } set { Set("Load", value); } }
        public ClientEvent SelectionChanged { get { return Get("SelectionChanged"); } set { Set("SelectionChanged", value); } }

        /// <summary>The handler of an event set through a ClientSideOnXxx property.</summary>
        internal string Handler(string name) { ClientEvent e = Get(name); return e == null ? null : e.EventHandler; }
        internal void SetHandler(string name, string handler) { Set(name, string.IsNullOrEmpty(handler) ? null : new ClientEvent(handler)); }

        /// <summary>Writes "name:handler" pairs as a JavaScript object literal; a handler that is no function literal is evaluated (a name or script ending in one) and called.</summary>
        internal string ToScript()
        {
            StringBuilder sb = new StringBuilder("{");
            foreach (KeyValuePair<string, ClientEvent> pair in events)
            {
                if (pair.Value == null || string.IsNullOrEmpty(pair.Value.EventHandler)) continue;
                if (sb.Length > 1) sb.Append(',');
                string handler = pair.Value.EventHandler.TrimStart().StartsWith("function") ? pair.Value.EventHandler : "function(s,a){var h=eval(" + BaseControl.JsString(pair.Value.EventHandler) + ");return typeof h=='function'?h(s,a):h;}";
                sb.Append(pair.Key).Append(':').Append(handler);
            }
            return sb.Append('}').ToString();
        }
    }

    /// <summary>Markup whose ## expression ## parts are filled in on the client; kept as text.</summary>
    [ParseChildren(false), PersistChildren(true)]
    public class ClientTemplate : Control
    {
        private string text;
        public string Text
        {
            get
            {
                if (text != null) return text;
                StringBuilder sb = new StringBuilder();
                foreach (Control c in Controls)
                {
                    LiteralControl literal = c as LiteralControl;
                    if (literal != null) sb.Append(literal.Text);
                }
                return sb.ToString();
            }
            set { text = value; }
        }
        protected override void Render(HtmlTextWriter writer) { }
    }

    public class ClientTemplateCollection : CollectionBase
    {
        public ClientTemplate this[int index] { get { return (ClientTemplate)List[index]; } set { List[index] = value; } }
        public ClientTemplate this[string id]
        {
            get { foreach (ClientTemplate t in List) if (t.ID == id) return t; return null; }
        }
        public int Add(ClientTemplate template) { return List.Add(template); }
        public void Remove(ClientTemplate template) { List.Remove(template); }
    }

    /// <summary>Base of the stand-in controls: a div with the control's id plus a client object script.</summary>
    public abstract class BaseControl : WebControl
    {
        private ClientEvents clientEvents = new ClientEvents();
        protected BaseControl() : base(HtmlTextWriterTag.Div) { }
        public ClientEvents ClientEvents { get { return clientEvents; } }
        public string ClientObjectId { get { return ClientID; } }

        /// <summary>Declares window[ClientID] as a plain object holding the control's data and events.</summary>
        protected void RenderClientObject(HtmlTextWriter writer, string data)
        {
            writer.Write("<script type=\"text/javascript\">window['" + ClientID + "']={id:'" + ClientID + "',data:" + (data ?? "null") + ",events:" + clientEvents.ToScript() + "};</script>");
        }

        internal static string JsString(string s)
        {
            return "'" + HttpUtility.JavaScriptStringEncode(s ?? string.Empty) + "'";
        }
    }
}
