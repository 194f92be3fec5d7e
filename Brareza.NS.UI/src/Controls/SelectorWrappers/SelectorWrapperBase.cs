namespace Brareza.NS.UI.Controls.SelectorWrappers
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Data;
    using System.Text;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    using Brareza.Common;

    /// <summary>
    /// Base of the selector wrappers: a control on the caller's page that opens a selector in its stand-alone page
    /// and hands it the selected items, data provider and settings through the session and the query string.
    /// </summary>
    public abstract class SelectorWrapperBase : WebControl, INamingContainer, IPostBackDataHandler
    {
        private const string RowSeparator = "~~~";
        private static readonly string[] QuerySettings = { "Title", "ResourceType", "AllowMultipleSelect", "UsePicklist", "ReadOnly", "OpenSaveUrl",
            "PicklistColumnName", "EnableSavingOnOkClick", "EnableOpenSave", "EnableFolderDropDown", "EnableSelectedCount", "EnableOutOfWording", "UseStatusPanel" };
        private readonly Dictionary<string, string> m_extendedArgs = new Dictionary<string, string>();
        private DataTable m_selectedItems = NewSelectedItemsTable();

        protected abstract string StandAloneControlPageAbsolutePath { get; }

        public virtual string ClientSidePostInstantiationScript
        {
            get { return string.Empty; }
        }

        public virtual string DataProviderAssemblyName
        {
            get { return DataProviderType == null ? null : DataProviderType.Assembly.FullName; }
        }

        internal virtual bool RequiresDataProviderType
        {
            get { return true; }
        }

        #region Session keys

        public static string GetSelectedItemsSessionKey(string wrapperID, Guid controlInstanceGuid)
        {
            return string.Format("{0}_{1}_SelectedItems", wrapperID, controlInstanceGuid);
        }

        public static string GetDataProviderStateStringSessionKey(string wrapperID, Guid controlInstanceGuid)
        {
            return string.Format("{0}_{1}_DataProviderStateString", wrapperID, controlInstanceGuid);
        }

        public static string GetStatusMessagesSessionKey(string wrapperID, Guid controlInstanceGuid)
        {
            return string.Format("{0}_{1}_StatusMessages", wrapperID, controlInstanceGuid);
        }

        #endregion

        #region Settings

        public Type DataProviderType { get; set; }

        public string DataProviderStateString
        {
            get { return (string)ViewState["DataProviderStateString"]; }
            set { ViewState["DataProviderStateString"] = value; }
        }

        public string Title { get { return GetString("Title"); } set { ViewState["Title"] = value; } }
        public string ResourceType { get { return GetString("ResourceType"); } set { ViewState["ResourceType"] = value; } }
        public string OpenSaveUrl { get { return GetString("OpenSaveUrl"); } set { ViewState["OpenSaveUrl"] = value; } }
        public string PicklistColumnName { get { return GetString("PicklistColumnName"); } set { ViewState["PicklistColumnName"] = value; } }
        public string ClientSideOnOkClick { get { return GetString("ClientSideOnOkClick"); } set { ViewState["ClientSideOnOkClick"] = value; } }
        public string ClientSideOnCancelClick { get { return GetString("ClientSideOnCancelClick"); } set { ViewState["ClientSideOnCancelClick"] = value; } }
        public string NonReadableItemLabel { get { return GetString("NonReadableItemLabel"); } set { ViewState["NonReadableItemLabel"] = value; } }
        public string NonReadableItemsWarning { get { return GetString("NonReadableItemsWarning"); } set { ViewState["NonReadableItemsWarning"] = value; } }

        /// <summary>
        /// The column headings of the selector's grid.
        /// </summary>
        public List<string> GridColumnNames
        {
            get
            {
                if (ViewState["GridColumnNames"] == null)
                    ViewState["GridColumnNames"] = new List<string>();
                return (List<string>)ViewState["GridColumnNames"];
            }
        }

        public bool AllowMultipleSelect { get { return GetBool("AllowMultipleSelect", true); } set { ViewState["AllowMultipleSelect"] = value; } }
        public bool UsePicklist { get { return GetBool("UsePicklist", true); } set { ViewState["UsePicklist"] = value; } }
        public bool ReadOnly { get { return GetBool("ReadOnly", false); } set { ViewState["ReadOnly"] = value; } }
        public bool ReturnIdsOnly { get { return GetBool("ReturnIdsOnly", false); } set { ViewState["ReturnIdsOnly"] = value; } }
        public bool EnableSavingOnOkClick { get { return GetBool("EnableSavingOnOkClick", false); } set { ViewState["EnableSavingOnOkClick"] = value; } }
        public bool EnableOpenSave { get { return GetBool("EnableOpenSave", false); } set { ViewState["EnableOpenSave"] = value; } }
        public bool EnableFolderDropDown { get { return GetBool("EnableFolderDropDown", false); } set { ViewState["EnableFolderDropDown"] = value; } }
        public bool EnableSelectedCount { get { return GetBool("EnableSelectedCount", false); } set { ViewState["EnableSelectedCount"] = value; } }
        public bool EnableOutOfWording { get { return GetBool("EnableOutOfWording", false); } set { ViewState["EnableOutOfWording"] = value; } }
        public bool UseStatusPanel { get { return GetBool("UseStatusPanel", false); } set { ViewState["UseStatusPanel"] = value; } }

        /// <summary>
        /// Settings of a particular wrapper, handed to its selector page on the query string (a null value removes one).
        /// </summary>
        protected IDictionary<string, string> ExtendedArgs
        {
            get { return m_extendedArgs; }
        }

        protected string GetExtendedArgValue(string key)
        {
            string value;
            return m_extendedArgs.TryGetValue(key, out value) ? value : null;
        }

        private string GetString(string key)
        {
            return (string)ViewState[key] ?? string.Empty;
        }

        private bool GetBool(string key, bool defaultValue)
        {
            object value = ViewState[key];
            return value == null ? defaultValue : (bool)value;
        }

        /// <summary>
        /// Identifies this wrapper's entries in the session; kept across postbacks.
        /// </summary>
        protected Guid ControlInstanceGuid
        {
            get
            {
                if (ViewState["ControlInstanceGuid"] == null)
                    ViewState["ControlInstanceGuid"] = Guid.NewGuid();
                return (Guid)ViewState["ControlInstanceGuid"];
            }
        }

        #endregion

        #region Selected items

        /// <summary>
        /// The selected items: ItemGuid and Name columns.
        /// </summary>
        public DataTable SelectedItems
        {
            get { return m_selectedItems; }
        }

        public ICollection<Guid> SelectedItemGuids
        {
            get
            {
                List<Guid> guids = new List<Guid>();
                foreach (DataRow row in m_selectedItems.Rows)
                    guids.Add(new Guid(row["ItemGuid"].ToString()));
                return guids;
            }
        }

        public void AddSelectedItem(Guid itemGuid, string name)
        {
            if (m_selectedItems.Rows.Find(itemGuid.ToString()) == null)
                m_selectedItems.Rows.Add(itemGuid.ToString(), name);
        }

        public void ClearSelectedItems()
        {
            m_selectedItems.Rows.Clear();
        }

        /// <summary>
        /// Replaces the selection with the given items, named by the items they are; an item the user cannot read keeps NonReadableItemLabel as its name.
        /// </summary>
        public void SetSelectedItems(IEnumerable<Guid> itemGuids)
        {
            ClearSelectedItems();
            foreach (Guid guid in itemGuids)
            {
                string name = NonReadableItemLabel;
                try
                {
                    Brareza.NS.ItemManagement.IItem item = Brareza.NS.ItemManagement.Item.GetItem(guid);
                    if (item != null)
                        name = item.Name;
                }
                catch (System.Security.SecurityException)
                {
                }
                AddSelectedItem(guid, name);
            }
        }

        private static DataTable NewSelectedItemsTable()
        {
            DataTable table = new DataTable("SelectedItems");
            table.Columns.Add("ItemGuid", typeof(string));
            table.Columns.Add("Name", typeof(string));
            table.PrimaryKey = new DataColumn[] { table.Columns["ItemGuid"] };
            return table;
        }

        #endregion

        #region Postback and rendering

        protected override void LoadViewState(object savedState)
        {
            object[] state = (object[])savedState;
            base.LoadViewState(state[0]);
            ReadSelectedItems((string)state[1]);
        }

        protected override object SaveViewState()
        {
            return new object[] { base.SaveViewState(), WriteSelectedItems() };
        }

        /// <summary>
        /// The selector's client side posts the selection back in this control's hidden field as an encoded list of "guid~~~name".
        /// </summary>
        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            string posted = postCollection[postDataKey];
            if (posted == null || posted == WriteSelectedItems())
                return false;
            ReadSelectedItems(posted);
            return true;
        }

        public void RaisePostDataChangedEvent()
        {
        }

        private string WriteSelectedItems()
        {
            List<string> rows = new List<string>();
            foreach (DataRow row in m_selectedItems.Rows)
                rows.Add(row["ItemGuid"] + RowSeparator + row["Name"]);
            return Escaping.EncodeList(rows);
        }

        private void ReadSelectedItems(string encoded)
        {
            ClearSelectedItems();
            if (string.IsNullOrEmpty(encoded))
                return;
            foreach (string row in Escaping.DecodeList(encoded))
            {
                int at = row.IndexOf(RowSeparator, StringComparison.Ordinal);
                AddSelectedItem(new Guid(at < 0 ? row : row.Substring(0, at)), at < 0 ? string.Empty : row.Substring(at + RowSeparator.Length));
            }
        }

        /// <summary>
        /// The stand-alone selector page with this wrapper's settings on the query string.
        /// </summary>
        protected string GetSelectorUrl()
        {
            Dictionary<string, string> args = new Dictionary<string, string>();
            args["WrapperID"] = ClientID;
            args["ControlInstanceGuid"] = ControlInstanceGuid.ToString();
            args["FromWrapper"] = "true";
            if (RequiresDataProviderType && DataProviderType != null)
                args["DataProviderType"] = DataProviderAssemblyName == null ? DataProviderType.FullName : DataProviderType.FullName + ", " + DataProviderAssemblyName;
            // Only the settings given to this wrapper go on, so the selector page keeps its own defaults for the rest.
            foreach (string key in QuerySettings)
                if (ViewState[key] != null)
                    args[key] = Convert.ToString(ViewState[key]);
            if (GridColumnNames.Count > 0)
                args["GridColumnNames"] = Escaping.EncodeList(GridColumnNames);
            foreach (KeyValuePair<string, string> arg in m_extendedArgs)
                if (arg.Value != null)
                    args[arg.Key] = arg.Value;
            StringBuilder url = new StringBuilder(StandAloneControlPageAbsolutePath);
            foreach (KeyValuePair<string, string> arg in args)
            {
                if (string.IsNullOrEmpty(arg.Value))
                    continue;
                url.Append(url.ToString().IndexOf('?') < 0 ? '?' : '&');
                url.Append(Uri.EscapeDataString(arg.Key)).Append('=').Append(Uri.EscapeDataString(arg.Value));
            }
            return url.ToString();
        }

        /// <summary>
        /// Puts the selection and the data provider's state in the session, where the selector page reads them.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            Page.RegisterRequiresPostBack(this);
            if (Page.Session != null)
            {
                Page.Session[GetSelectedItemsSessionKey(ClientID, ControlInstanceGuid)] = m_selectedItems.Copy();
                Page.Session[GetDataProviderStateStringSessionKey(ClientID, ControlInstanceGuid)] = DataProviderStateString;
            }
        }

        /// <summary>
        /// Renders the hidden selection field and the client object whose show() opens the selector page.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "hidden");
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID + "_SelectedItems");
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            writer.AddAttribute(HtmlTextWriterAttribute.Value, WriteSelectedItems());
            writer.RenderBeginTag(HtmlTextWriterTag.Input);
            writer.RenderEndTag();
            writer.Write(string.Format(
@"<script language=""javascript"" type=""text/javascript"">
var {0} = {{ url: ""{1}"", enabled: {2}, onOk: ""{3}"", onCancel: ""{4}"",
  _setExtendedArg: function(key, value) {{ this.url += (this.url.indexOf(""?"") < 0 ? ""?"" : ""&"") + encodeURIComponent(key) + ""="" + encodeURIComponent(value); }},
  show: function() {{ if (this.enabled) window.open(this.url, ""{0}_Selector""); }} }};
</script>
", ClientID, Escaping.Escape(GetSelectorUrl(), EscapeFor.JavaScript), Enabled && !ReadOnly ? "true" : "false",
                Escaping.Escape(ClientSideOnOkClick, EscapeFor.JavaScript), Escaping.Escape(ClientSideOnCancelClick, EscapeFor.JavaScript)));
            writer.Write(ClientSidePostInstantiationScript);
        }

        #endregion
    }
}
